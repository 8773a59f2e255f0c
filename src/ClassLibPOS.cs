/*
 * Reads point-of-sale master data and session state from MySQL for a web service. It covers
 * connection helpers, working out the current sale date, a device registration lookup, and exports
 * of product groups, departments, items and set components as DataTables with fixed columns. The
 * query methods take a connection and a CDBUtil from the caller and run every statement through
 * dbFunc.List. The group, department and item exports share one shop rule: if the group link table
 * exists and has rows for the shop, they filter by that list of group IDs, otherwise by
 * ProductLevelID. GetCurrentSaleDate builds on GetSaleDate, and both connection helpers return
 * null instead of throwing.
 */
using System;
using System.Web;
using System.Data;
using System.Configuration;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace WebService_mPOS
{
    public static partial class ClassLibPOS
    {
        /// <summary>
        /// Integer command codes kept in numeric blocks. As public const fields, their values are
        /// compiled into every assembly that references them, so changing a value means rebuilding
        /// those callers too.
        /// </summary>
        public const int CMD_PRINTORDER = 100;
        public const int CMD_REPEAT_PRINTORDER = 101;
        public const int CMD_PRINT_BILLDETAIL = 102;
        public const int CMD_PRINT_QUEUENO = 111;
        public const int CMD_REPRINT_QUICKENORDER = 112;
        public const int CMD_PRINT_QUEUENO_TOPRINTER = 113;

        public const int CMD_TABLET_PRINTLONGBILL = 114;
        public const int CMD_TABLET_MANUAL_PRINTSUMMARY = 115;

        public const int CMD_PRINT_KDSORDER = 201;

        public const int CMD_QUEUE_UPDATEQUEUE = 600;

        
        //// Function for get database connection
        public static MySqlConnection GetDatabaseConnection()
        {
            string szDbName = "";
            string szDbServer = "";
            string szDbPort = "";

            // The helper is created outside the try, but EstablishConnection runs inside it, so
            // any failure to connect is logged and turned into a null return.
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                // These settings are read only so the catch block can name the configured server
                // and database. EstablishConnection takes no arguments, so the connection is built
                // entirely inside CDBUtil.
                szDbName = ConfigurationManager.AppSettings["DBName"];
                szDbServer = ConfigurationManager.AppSettings["DBServer"];
                szDbPort = ConfigurationManager.AppSettings["DBPort"];
                if (szDbPort == null) szDbPort = "3307";

                return dbFunc.EstablishConnection();
            }
            catch (Exception e)
            {
                // Any exception is logged in two lines and becomes a null return, so every caller
                // must check for null before using the connection.
                LogInfo.WriteLogInfo("- Connect database fail! : " + e);
                LogInfo.WriteLogInfo("- Database Server : " + szDbServer + ", Database Name : " + szDbName);
                return null;
            }
        }

        public static MySqlConnection GetCallenorDbConnection()
        {
            string szDbName = "";
            string szDbServer = "";

            CDBUtil dbFunc = new CDBUtil();
            try
            {
                // The database name is fixed here, while server, user and password come from the
                // Register* app settings.
                szDbName = "promiseregister";
                szDbServer = ConfigurationManager.AppSettings["RegisterDBServer"];
                // Pooling is on with up to 200 pooled connections, and Connect Timeout is 200
                // seconds. The port slot is filled with a fixed 3307, not read from configuration.
                string szParam = "database={0}; server={1}; user id={2}; password={3}; pooling=true; Port={4}; Max Pool Size=200;Connect Timeout=200";
                // The MySqlConnection constructor only parses the connection string and does not
                // open it, so the caller must call Open. A malformed string throws here and lands
                // in the catch below.
                return new MySqlConnection(string.Format(szParam, szDbName, szDbServer,
                    ConfigurationManager.AppSettings["RegisterDBUser"], ConfigurationManager.AppSettings["RegisterDBPassword"], 3307));
            }
            catch (Exception e)
            {
                LogInfo.WriteLogInfo("- Connect database fail! : " + e);
                LogInfo.WriteLogInfo("- Database Server : " + szDbServer + ", Database Name : " + szDbName);
                return null;
            }
        }

        public static DateTime GetCurrentSaleDate2(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            // Takes the latest session date among sessions not yet ended for this shop. For
            // example, open sessions on the 3rd and 4th give the 4th.
            string szSQL = "SELECT MAX(SessionDate) FROM SessionEndDayDetail WHERE IsEndDay=0 " +
                            "AND ProductLevelID=" + iShopID;
            DataTable dtData = dbFunc.List(szSQL, conn);
            // MAX always returns exactly one row, holding NULL when no session matches. That case
            // is reported as DateTime.MinValue instead of a date.
            if (dtData.Rows[0][0] == DBNull.Value) return DateTime.MinValue;
            else return Convert.ToDateTime(dtData.Rows[0][0].ToString());
        }

        private static DateTime GetSaleDate(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            bool bAutoEndDayStatus = false;
            // Reads one numeric program property for the shop. A positive value turns on the
            // session-table path below; anything else uses opening and closing hours.
            string szSQL = "Select PropertyValue From ProgramPropertyValue Where ProgramTypeID = 1 AND PropertyID = 1049 AND KeyID = " + iShopID.ToString();
            DataTable dtData = dbFunc.List(szSQL, conn);

            // With no property row the setting counts as off.
            if (dtData.Rows.Count == 0)
            {
                bAutoEndDayStatus = false;
            }
            else
            {
                // Int32.Parse throws a FormatException if the stored value is not an integer, so a
                // malformed property aborts the whole lookup.
                if (Int32.Parse(dtData.Rows[0]["PropertyValue"].ToString()) > 0)
                    bAutoEndDayStatus = true;
                else
                    bAutoEndDayStatus = false;
            }

            if (bAutoEndDayStatus)
            {
                // On this path the latest session date is used whether or not it has been ended.
                // With no sessions at all, today is used.
                szSQL = "SELECT MAX(SessionDate) FROM SessionEndDayDetail WHERE ProductLevelID=" + iShopID;
                dtData = dbFunc.List(szSQL, conn);
                return dtData.Rows[0][0] == DBNull.Value ? DateTime.Today : Convert.ToDateTime(dtData.Rows[0][0].ToString());
            }
            else
            {
                // CloseHour and OpenHour are read as date-time values, and only their time parts
                // matter. If either is missing, the sale date is simply today.
                szSQL = "SELECT CloseHour FROM ProductLevel WHERE ProductLevelID=" + iShopID;
                DataTable dtCloseTime = dbFunc.List(szSQL, conn);
                if (dtCloseTime.Rows.Count == 0) return DateTime.Today;
                if (dtCloseTime.Rows[0][0] == DBNull.Value) return DateTime.Today;
                DateTime dtClose = Convert.ToDateTime(dtCloseTime.Rows[0][0]);

                szSQL = "SELECT OpenHour FROM ProductLevel WHERE ProductLevelID=" + iShopID;
                DataTable dtOpenTime = dbFunc.List(szSQL, conn);
                if (dtOpenTime.Rows[0][0] == DBNull.Value) return DateTime.Today;
                // When the opening hour is at or after the closing hour, the trading day runs past
                // midnight, so any time before the close time belongs to the previous day. For
                // example, with open 10:00 and close 02:00, 01:59:59 gives yesterday and 02:00:00
                // gives today. Only the hour of OpenHour is compared. A shop open 08:00 to 22:00
                // always gets today.
                if (Convert.ToDateTime(dtOpenTime.Rows[0][0]).Hour >= dtClose.Hour)
                {
                    if (DateTime.Now.Hour < dtClose.Hour) return DateTime.Today.AddDays(-1);
                    // Hour, minute and second are checked in turn so the switch to today happens
                    // exactly at the close time, not at the start of its hour.
                    if (DateTime.Now.Hour == dtClose.Hour)
                    {
                        if (DateTime.Now.Minute < dtClose.Minute) return DateTime.Today.AddDays(-1);
                        if (DateTime.Now.Minute == dtClose.Minute)
                        {
                            if (DateTime.Now.Second < dtClose.Second) return DateTime.Today.AddDays(-1);
                        }
                    }
                }
                return DateTime.Today;
            }
        }

        //// Function for get current sale date
        public static DateTime GetCurrentSaleDate(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            // GetSaleDate supplies a candidate date, which is then checked against the session
            // table so that only a sale day that exists and is still open is returned.
            DateTime dtSaleDate = GetSaleDate(conn, dbFunc, iShopID);

            if (dtSaleDate == DateTime.MinValue)
            {
                return dtSaleDate;
            }
            else
            {

                DataTable dtSdSet;
                // Looks for a session row for that exact date and shop.
                string szSQL = "Select * From SessionEndDayDetail Where ProductLevelID = " + iShopID + " AND SessionDate = " + POSFuncLib.FormatDate(dtSaleDate);
                dtSdSet = dbFunc.List(szSQL, conn);

                // No session row for the candidate date means no sale day has been opened, and
                // MinValue tells callers so.
                if (dtSdSet.Rows.Count == 0)
                {
                    return DateTime.MinValue;
                }
                else
                {
                    // Only the first matching row is checked. An IsEndDay of 1 means that day is
                    // already closed, which is also reported as MinValue.
                    if (int.Parse(dtSdSet.Rows[0]["IsEndDay"].ToString()) == 1)
                    {
                        return DateTime.MinValue;
                    }
                    else
                    {
                        return dtSaleDate;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a device by UUID, together with its shop and brand profiles, and returns the
        /// service address, the expiry dates and the newest software details. As a side effect it
        /// records the version the device reports and the time of contact.
        /// </summary>
        public static RegisterDevice GetRegisterServiceUrl(MySqlConnection conn, CDBUtil dbFunc, string szDeviceCode, string szSwVersion, string szDbVersion)
        {
            LogInfo.WriteLogInfo("+ Start Call GetRegisterServiceUrl");
            //// Query code from here
            RegisterDevice oRstData = new RegisterDevice();

            string szSQL = "SELECT * FROM Profile_Device A "
                        + "JOIN Profile_Shop B ON A.ShopID=b.ShopID "
                        + "JOIN Profile_Brand C ON B.BrandID=C.BrandID "
                        + "WHERE A.DeviceUUID='{0}'";
            // The device code is passed through EscapeString before it is put between quotes. A
            // null code becomes an empty string, so it looks for a device with an empty UUID
            // instead of throwing.
            string szSQLnew = string.Format(szSQL, MySqlHelper.EscapeString(szDeviceCode ?? ""));
            DataTable dtResult = dbFunc.List(szSQLnew, conn);
            string szRegisterServiceUrl = "";
            string szSoftwareExpireDate = "";
            string szLockExpireDate = "";
            string szSoftwareVersion = "";
            string szSoftwareDownloadUrl = "";

            // If several rows match, only the first is used. An unknown device leaves every output
            // field as an empty string and skips the update below.
            if (dtResult.Rows.Count > 0)
            {
                // The address is ServerIP and ServerVirtualDir joined by a slash, each NULL read
                // as empty. For example, "host" and "pos" give "host/pos", and two NULLs give just
                // "/".
                szRegisterServiceUrl = string.Concat(
                                                    dtResult.Rows[0]["ServerIP"] == DBNull.Value ? "" : dtResult.Rows[0]["ServerIP"],
                                                    "/",
                                                    dtResult.Rows[0]["ServerVirtualDir"] == DBNull.Value ? "" : dtResult.Rows[0]["ServerVirtualDir"]);
                // Each expiry date is converted to text, parsed back into a DateTime, and
                // reformatted as yyyy-MM-dd. A NULL date gives an empty string instead.
                szSoftwareExpireDate = dtResult.Rows[0]["SubscribeExpireDate"] == DBNull.Value ? "" : Convert.ToDateTime(dtResult.Rows[0]["SubscribeExpireDate"].ToString()).ToString("yyyy-MM-dd");
                szLockExpireDate = dtResult.Rows[0]["LockExpireDate"] == DBNull.Value ? "" : Convert.ToDateTime(dtResult.Rows[0]["LockExpireDate"].ToString()).ToString("yyyy-MM-dd");
                szSoftwareVersion = dtResult.Rows[0]["NewSwVersion"] == DBNull.Value ? "" : dtResult.Rows[0]["NewSwVersion"].ToString();
                szSoftwareDownloadUrl = dtResult.Rows[0]["NewSwDownloadUrl"] == DBNull.Value ? "" : dtResult.Rows[0]["NewSwDownloadUrl"].ToString();

                //// Update device profile to latest sw version
                szSQL = "UPDATE Profile_Device SET CurrentSwVersion='{1}', CurrentDbVersion='{2}', LastConnection={3} WHERE DeviceUUID='{0}'";
                // All three reported values are escaped the same way as the UUID. LastConnection
                // takes the web server's local clock, formatted by POSFuncLib.FormatDateTime.
                szSQLnew = string.Format(szSQL, MySqlHelper.EscapeString(szDeviceCode ?? ""), MySqlHelper.EscapeString(szSwVersion ?? ""), MySqlHelper.EscapeString(szDbVersion ?? ""), POSFuncLib.FormatDateTime(DateTime.Now));
                // List is used to run the UPDATE, and its returned table is ignored.
                dbFunc.List(szSQLnew, conn);
            }

            // The result object is always returned, even when no device matched, so callers must
            // tell "not registered" apart by its empty fields.
            oRstData.szRegisterServiceUrl = szRegisterServiceUrl;
            oRstData.szSoftwareExpireDate = szSoftwareExpireDate;
            oRstData.szLockExpireDate = szLockExpireDate;
            oRstData.szSoftwareVersion = szSoftwareVersion;
            oRstData.szSoftwareDownloadUrl = szSoftwareDownloadUrl;

            return oRstData;
        }

        private static bool ChkProductGroupLinkShop(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            // SHOW TABLES LIKE returns no rows when the link table does not exist. Checking this
            // first keeps the COUNT query from failing on databases without that table.
            string szSQL = "SHOW TABLES LIKE '{0}'";
            string szSQLnew = string.Format(szSQL, "ProductLevelLinkProductGroup");
            DataTable dtResult = dbFunc.List(szSQLnew, conn);
            if (dtResult.Rows.Count == 0) return false;

            szSQL = "SELECT COUNT(*) FROM ProductLevelLinkProductGroup WHERE ProductLevelID=" + iShopID;
            dtResult = dbFunc.List(szSQL, conn);
            // COUNT(*) always returns one row, so reading row 0 is valid even when the shop has no
            // links.
            int iCount = int.Parse(dtResult.Rows[0][0].ToString());

            return iCount > 0;
        }

        /// <summary>
        /// Turns the shop's linked group IDs into a bracketed list ready to follow SQL IN. The
        /// result is empty when there are no links.
        /// </summary>
        private static string GetProductGroupOfShopID(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string szSQL = "SELECT ProductGroupID FROM ProductLevelLinkProductGroup WHERE ProductLevelID=" + iShopID;
            DataTable dtResult = dbFunc.List(szSQL, conn);
            if (dtResult.Rows.Count == 0) return "";

            // For rows 3 and 7 the loop builds "(3,7," and Remove drops the final comma, leaving
            // "(3,7)". The early return above means there is always at least one comma to remove.
            string szIDList = "(";
            for (int i = 0; i < dtResult.Rows.Count; i++)
                szIDList += dtResult.Rows[i][0] + ",";
            szIDList = szIDList.Remove(szIDList.Length - 1);
            szIDList += ")";

            return szIDList;
        }

        public static DataTable GetProductGroupData(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            // A fixed en-US culture makes the UpdateDate text the same whatever culture the server
            // runs under.
            System.Globalization.CultureInfo oCultureInfo = new System.Globalization.CultureInfo("en-US");
            DataTable dtProductGroup = new DataTable("ProductGroup");
            dtProductGroup.Columns.Add("ProductGroupID", typeof(int));
            dtProductGroup.Columns.Add("ProductGroupCode", typeof(string));
            dtProductGroup.Columns.Add("ProductGroupName", typeof(string));
            dtProductGroup.Columns.Add("IsComment", typeof(int));
            dtProductGroup.Columns.Add("ProductGroupType", typeof(int));
            dtProductGroup.Columns.Add("ProductGroupOrdering", typeof(int));
            dtProductGroup.Columns.Add("Activate", typeof(int));
            dtProductGroup.Columns.Add("UpdateDate", typeof(string));

            // A true result means at least one link row exists, so the IN list below is never
            // empty when it is used.
            bool bCheckShop = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szIDList = (bCheckShop) ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";
            string szSQL = "";
            if (bCheckShop)
            {
                // Groups come from the link list when the shop has one, otherwise from groups
                // owned by the shop. In both cases deleted groups are left out and rows are sorted
                // by stored ordering, then by name.
                szSQL = "SELECT * FROM ProductGroup WHERE ProductGroupID IN " + szIDList + " AND Deleted=0 ORDER BY ProductGroupOrdering, ProductGroupName";
            }
            else
            {
                szSQL = "SELECT * FROM ProductGroup WHERE Deleted=0 AND ProductLevelID=" + iShopID + " ORDER BY ProductGroupOrdering, ProductGroupName";
            }
            LogInfo.WriteLogInfo(szSQL);
            DataTable dtResult = dbFunc.List(szSQL, conn);
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                DataRow drData = dtProductGroup.NewRow();
                drData["ProductGroupID"] = dtResult.Rows[i]["ProductGroupID"];
                drData["ProductGroupCode"] = dtResult.Rows[i]["ProductGroupCode"];
                drData["ProductGroupName"] = dtResult.Rows[i]["ProductGroupName"];
                drData["IsComment"] = dtResult.Rows[i]["IsComment"];
                drData["ProductGroupType"] = dtResult.Rows[i]["ProductGroupType"];
                // Activate comes from the ProductGroupActivate column. Inactive groups are still
                // sent, unlike in the department export.
                drData["Activate"] = dtResult.Rows[i]["ProductGroupActivate"];
                // Ordering is renumbered 1 to n by position after the SQL sort, so the stored
                // values are not sent. For example, stored orderings 5, 5 and 9 become 1, 2 and 3,
                // with the two 5s ordered by name.
                drData["ProductGroupOrdering"] = i + 1;
                // Every row gets the time of this export, not a stored modification time.
                drData["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, oCultureInfo);
                dtProductGroup.Rows.Add(drData);
            }

            dtProductGroup.TableName = "ProductGroup";
            LogInfo.WriteLogInfo("+ GetProductGroupData");
            return dtProductGroup;
        }

        public static DataTable GetProductDeptData(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            System.Globalization.CultureInfo oCultureInfo = new System.Globalization.CultureInfo("en-US");
            DataTable dtProductDept = new DataTable("ProductDept");
            dtProductDept.Columns.Add("ProductDeptID", typeof(int));
            dtProductDept.Columns.Add("ProductGroupID", typeof(int));
            dtProductDept.Columns.Add("ProductDeptCode", typeof(string));
            dtProductDept.Columns.Add("ProductDeptName", typeof(string));
            dtProductDept.Columns.Add("ProductDeptOrdering", typeof(int));
            dtProductDept.Columns.Add("Activate", typeof(int));
            dtProductDept.Columns.Add("UpdateDate", typeof(string));

            bool bCheckShop = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szIDList = (bCheckShop) ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";
            string szSQL = "";
            if (bCheckShop)
            {
                // Only departments of active, undeleted groups are returned, and deleted
                // departments are dropped too. Rows are sorted by group ordering first, so
                // departments arrive grouped by their group.
                szSQL = "SELECT * FROM ProductDept A "
                            + "JOIN ProductGroup B ON A.ProductGroupID=B.ProductGroupID "
                            + "WHERE B.ProductGroupActivate=1 "
                            + "AND B.Deleted=0 "
                            + "AND A.Deleted=0 "
                            + "AND B.ProductGroupID IN " + szIDList
                            + " ORDER BY B.ProductGroupOrdering, A.ProductDeptOrdering";
            }
            else
            {
                szSQL = "SELECT * FROM ProductDept A "
                            + "JOIN ProductGroup B ON A.ProductGroupID=B.ProductGroupID "
                            + "WHERE B.ProductGroupActivate=1 "
                            + "AND B.Deleted=0 "
                            + "AND A.Deleted=0 "
                            + "AND B.ProductLevelID=" + iShopID
                            + " ORDER BY B.ProductGroupOrdering, A.ProductDeptOrdering";
            }
            LogInfo.WriteLogInfo(szSQL);
            DataTable dtResult = dbFunc.List(szSQL, conn);
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                DataRow drData = dtProductDept.NewRow();
                drData["ProductDeptID"] = dtResult.Rows[i]["ProductDeptID"];
                drData["ProductGroupID"] = dtResult.Rows[i]["ProductGroupID"];
                drData["ProductDeptCode"] = dtResult.Rows[i]["ProductDeptCode"];
                drData["ProductDeptName"] = dtResult.Rows[i]["ProductDeptName"];
                drData["Activate"] = dtResult.Rows[i]["ProductDeptActivate"];
                // The sequence runs across all groups and does not restart for each group. For
                // example, two departments in the first group and one in the second get 1, 2 and
                // 3.
                drData["ProductDeptOrdering"] = i + 1;
                drData["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, oCultureInfo);
                dtProductDept.Rows.Add(drData);
            }

            dtProductDept.TableName = "ProductDept";
            LogInfo.WriteLogInfo("+ GetProductDeptData");
            return dtProductDept;
        }

        /// <summary>
        /// The shop ID is used as the CompanyID key. With no matching company row the rate is 0,
        /// and a non-numeric stored value makes decimal.Parse throw.
        /// </summary>
        private static decimal GetCompanyVatRate(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string szSQL = "SELECT CompanyVAT FROM CompanyProfile WHERE CompanyID=" + iShopID;
            DataTable dtResult = dbFunc.List(szSQL, conn);
            return (dtResult.Rows.Count == 0) ? 0 : decimal.Parse(dtResult.Rows[0][0].ToString());
        }

        /// <summary>
        /// Builds the item list sent to devices. It combines one or three SQL branches, per row,
        /// with the company VAT rate, and fills fixed columns for five sale modes.
        /// </summary>
        public static DataTable GetProductItemData(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ Start Call GetProductItemData");
            System.Globalization.CultureInfo oCultureInfo = new System.Globalization.CultureInfo("en-US");
            DataTable dtProduct = new DataTable("Products");
            dtProduct.Columns.Add("ProductID", typeof(int));
            dtProduct.Columns.Add("ProductDeptID", typeof(int));
            dtProduct.Columns.Add("ProductGroupID", typeof(int));
            dtProduct.Columns.Add("ProductCode", typeof(string));
            dtProduct.Columns.Add("ProductBarCode", typeof(string));
            dtProduct.Columns.Add("ProductTypeID", typeof(int));
            dtProduct.Columns.Add("ProductPricePerUnit", typeof(decimal));
            dtProduct.Columns.Add("ProductUnitName", typeof(string));
            dtProduct.Columns.Add("ProductDesc", typeof(string));
            dtProduct.Columns.Add("DiscountAllow", typeof(int));
            dtProduct.Columns.Add("VatType", typeof(int));
            dtProduct.Columns.Add("VatRate", typeof(decimal));
            dtProduct.Columns.Add("HasServiceCharge", typeof(int));
            dtProduct.Columns.Add("ProductShow", typeof(int));
            dtProduct.Columns.Add("Activate", typeof(int));
            dtProduct.Columns.Add("IsOutOfStock", typeof(int));
            dtProduct.Columns.Add("SaleMode1", typeof(int));
            dtProduct.Columns.Add("ProductPricePerUnit1", typeof(decimal));
            dtProduct.Columns.Add("SaleMode2", typeof(int));
            dtProduct.Columns.Add("ProductPricePerUnit2", typeof(decimal));
            dtProduct.Columns.Add("SaleMode3", typeof(int));
            dtProduct.Columns.Add("ProductPricePerUnit3", typeof(decimal));
            dtProduct.Columns.Add("SaleMode4", typeof(int));
            dtProduct.Columns.Add("ProductPricePerUnit4", typeof(decimal));
            dtProduct.Columns.Add("SaleMode5", typeof(int));
            dtProduct.Columns.Add("ProductPricePerUnit5", typeof(decimal));
            dtProduct.Columns.Add("UpdateDate", typeof(string));

            bool bCheckShop = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szIDList = (bCheckShop) ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";
            // The query is a UNION of three branches. The first sends products whose ProductSet is
            // in the first list as shown items. The second sends ProductSet 0 or 1 products with
            // ProductSet forced to 0 and ProductShow 0. The third sends those same products again
            // as extra shown entries. UNION also removes rows that are exactly alike.
            string szSQL = "";
            if (bCheckShop)
            {
                // The LEFT JOIN on ProductPrice keeps products with no sale-mode-1 price valid
                // today; their price comes back as NULL and is sent as 0.
                szSQL = "SELECT * "
                    + "FROM ( "
                    + "SELECT A.ProductID, A.ProductDeptID, B.ProductGroupID, A.ProductCode, A.ProductBarCode, A.ProductName, A.ProductSet,D.ProductPrice,  "
                    + "A.ProductUnitName, A.ProductDesp, A.DiscountAllow, A.VATType, A.HasServiceCharge,  "
                    + "1 AS ProductShow,  A.ProductActivate, A.SaleMode1, A.SaleMode2, A.SaleMode3, A.SaleMode4, A.SaleMode5, A.ProductOrdering, B.ProductDeptOrdering, C.ProductGroupOrdering "
                    + "FROM Products A "
                    + "  JOIN ProductDept B ON A.ProductDeptID=B.ProductDeptID  "
                    + "  JOIN ProductGroup C ON B.ProductGroupID=C.ProductGroupID "
                    + "  LEFT JOIN ProductPrice D ON A.ProductID=D.ProductID AND D.SaleMode=1 AND (FromDate<=DATE(NOW()) AND ToDate>=DATE(NOW())) "
                    + "  WHERE C.Deleted=0 "
                    + "  AND B.Deleted=0 "
                    + "  AND A.Deleted=0 "
                    + "  AND A.ProductSet IN (2,7,14,15) "
                    + " AND C.ProductGroupID IN " + szIDList
                    + " UNION "
                    + "SELECT A.ProductID, A.ProductDeptID, B.ProductGroupID,  "
                    + "  A.ProductCode, A.ProductBarCode, A.ProductName, 0 As ProductSet,D.ProductPrice,  "
                    + "  A.ProductUnitName, A.ProductDesp, A.DiscountAllow, A.VATType, A.HasServiceCharge, "
                    + "0 AS ProductShow, A.ProductActivate,  "
                    + "A.SaleMode1, A.SaleMode2, A.SaleMode3, A.SaleMode4, A.SaleMode5, A.ProductOrdering, B.ProductDeptOrdering, C.ProductGroupOrdering    "
                    + "FROM Products A "
                    + "  JOIN ProductDept B ON A.ProductDeptID=B.ProductDeptID "
                    + "  JOIN ProductGroup C ON B.ProductGroupID=C.ProductGroupID "
                    + "  LEFT JOIN ProductPrice D ON A.ProductID=D.ProductID AND D.SaleMode=1 AND (FromDate<=DATE(NOW()) AND ToDate>=DATE(NOW())) "
                    + "  WHERE C.Deleted=0 "
                    + "  AND B.Deleted=0 "
                    + "  AND A.Deleted=0 "
                    + "  AND A.ProductSet IN (0,1)"
                    + " AND C.ProductGroupID IN " + szIDList
                    + " UNION "
                    + "SELECT A.ProductID+1000000, A.ProductDeptID, B.ProductGroupID,  "
                    + "  CONCAT(A.ProductCode,'-M') As ProductCode, CONCAT(A.ProductBarCode,'-M') As ProductBarCode, A.ProductName, 2 As ProductSet,0 As ProductPrice,  "
                    + "  A.ProductUnitName, A.ProductDesp, A.DiscountAllow, A.VATType, A.HasServiceCharge,  "
                    + "  1 AS ProductShow, A.ProductActivate, A.SaleMode1, A.SaleMode2, A.SaleMode3, A.SaleMode4, A.SaleMode5, A.ProductOrdering, B.ProductDeptOrdering, C.ProductGroupOrdering    "
                    + "FROM Products A "
                    + "  JOIN ProductDept B ON A.ProductDeptID=B.ProductDeptID "
                    + "  JOIN ProductGroup C ON B.ProductGroupID=C.ProductGroupID "
                    + "  WHERE C.Deleted=0 "
                    + "  AND B.Deleted=0 "
                    + "  AND A.Deleted=0 "
                    + "  AND A.ProductSet IN (0,1)"
                    + " AND C.ProductGroupID IN " + szIDList
                    + " AND A.ProductID NOT IN (SELECT MaterialID FROM Products p, ProductComponent pp where p.ProductID=pp.ProductID AND p.ProductSet=2) "
                    + ") AA "
                    + "ORDER BY ProductGroupOrdering, ProductDeptOrdering, ProductOrdering, ProductName";
            }
            else
            {
                // This branch matches the one above line for line. The only difference is that
                // groups are selected by ProductLevelID instead of the linked group ID list.
                szSQL = "SELECT * "
                    + "FROM ( "
                    + "SELECT A.ProductID, A.ProductDeptID, B.ProductGroupID, A.ProductCode, A.ProductBarCode, A.ProductName, A.ProductSet, D.ProductPrice,  "
                    + "A.ProductUnitName, A.ProductDesp, A.DiscountAllow, A.VATType, A.HasServiceCharge,  "
                    + "1 AS ProductShow, A.ProductActivate, A.SaleMode1, A.SaleMode2, A.SaleMode3, A.SaleMode4, A.SaleMode5, A.ProductOrdering, B.ProductDeptOrdering, C.ProductGroupOrdering "
                    + "FROM Products A "
                    + "  JOIN ProductDept B ON A.ProductDeptID=B.ProductDeptID  "
                    + "  JOIN ProductGroup C ON B.ProductGroupID=C.ProductGroupID "
                    + "  LEFT JOIN ProductPrice D ON A.ProductID=D.ProductID AND D.SaleMode=1 AND (FromDate<=DATE(NOW()) AND ToDate>=DATE(NOW())) "
                    + "  WHERE C.Deleted=0 AND B.Deleted=0 AND A.Deleted=0 "
                    + "  AND A.ProductSet IN (2,7,14,15) "
                    + " AND C.ProductLevelID=" + iShopID
                    + " UNION "
                    + "SELECT A.ProductID, A.ProductDeptID, B.ProductGroupID,  "
                    + "  A.ProductCode, A.ProductBarCode, A.ProductName, 0 As ProductSet,D.ProductPrice,  "
                    + "  A.ProductUnitName, A.ProductDesp, A.DiscountAllow, A.VATType, A.HasServiceCharge, "
                    + "0 AS ProductShow, A.ProductActivate,  "
                    + "A.SaleMode1, A.SaleMode2, A.SaleMode3, A.SaleMode4, A.SaleMode5, A.ProductOrdering, B.ProductDeptOrdering, C.ProductGroupOrdering    "
                    + "FROM Products A "
                    + "  JOIN ProductDept B ON A.ProductDeptID=B.ProductDeptID "
                    + "  JOIN ProductGroup C ON B.ProductGroupID=C.ProductGroupID "
                    + "  LEFT JOIN ProductPrice D ON A.ProductID=D.ProductID AND D.SaleMode=1 AND (FromDate<=DATE(NOW()) AND ToDate>=DATE(NOW())) "
                    + "  WHERE C.Deleted=0 "
                    + "  AND B.Deleted=0 "
                    + "  AND A.Deleted=0 "
                    + "  AND A.ProductSet IN (0,1)"
                    + " AND C.ProductLevelID=" + iShopID
                    + " UNION "
                    + "SELECT A.ProductID+1000000, A.ProductDeptID, B.ProductGroupID,  "
                    + "  CONCAT(A.ProductCode,'-M') As ProductCode, CONCAT(A.ProductBarCode,'-M') As ProductBarCode, A.ProductName, 2 As ProductSet,0 As ProductPrice,  "
                    + "  A.ProductUnitName, A.ProductDesp, A.DiscountAllow, A.VATType, A.HasServiceCharge,  "
                    + "  1 AS ProductShow, A.ProductActivate, A.SaleMode1, A.SaleMode2, A.SaleMode3, A.SaleMode4, A.SaleMode5, A.ProductOrdering, B.ProductDeptOrdering, C.ProductGroupOrdering    "
                    + "FROM Products A "
                    + "  JOIN ProductDept B ON A.ProductDeptID=B.ProductDeptID "
                    + "  JOIN ProductGroup C ON B.ProductGroupID=C.ProductGroupID "
                    + "  WHERE C.Deleted=0 "
                    + "  AND B.Deleted=0 "
                    + "  AND A.Deleted=0 "
                    + "  AND A.ProductSet IN (0,1)"
                    + " AND C.ProductLevelID=" + iShopID
                    + " AND A.ProductID NOT IN (SELECT MaterialID FROM Products p, ProductComponent pp where p.ProductID=pp.ProductID AND p.ProductSet=2) "
                    + ") AA "
                    + "ORDER BY ProductGroupOrdering, ProductDeptOrdering, ProductOrdering, ProductName";
            }
            LogInfo.WriteLogInfo(szSQL);

            // One company-wide VAT rate is read once and copied to every item row.
            decimal dCompanyVatRate = GetCompanyVatRate(conn, dbFunc, iShopID);

            // The third branch re-sends a product with its ID raised by 1000000, its code and
            // barcode suffixed with -M, ProductSet 2, price 0 and ProductShow 1. For example,
            // product 42 with code A1 also appears as 1000042 with code A1-M. It is skipped when
            // the product is a MaterialID of any component belonging to a ProductSet 2 product.
            DataTable dtResult = dbFunc.List(szSQL, conn);
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                DataRow drData = dtProduct.NewRow();
                drData["ProductID"] = dtResult.Rows[i]["ProductID"];
                drData["ProductDeptID"] = dtResult.Rows[i]["ProductDeptID"];
                drData["ProductGroupID"] = dtResult.Rows[i]["ProductGroupID"];
                drData["ProductCode"] = dtResult.Rows[i]["ProductCode"] == DBNull.Value ? "" : dtResult.Rows[i]["ProductCode"];
                drData["ProductBarCode"] = dtResult.Rows[i]["ProductBarCode"] == DBNull.Value ? "" : dtResult.Rows[i]["ProductBarCode"];
                // ProductTypeID holds ProductSet as the branch produced it, so rows from the
                // second branch always carry 0 and rows from the third always carry 2.
                drData["ProductTypeID"] = dtResult.Rows[i]["ProductSet"];
                // A product with no sale-mode-1 price valid today gets 0. The same value is
                // repeated in ProductPricePerUnit1.
                drData["ProductPricePerUnit"] = dtResult.Rows[i]["ProductPrice"] == DBNull.Value ? 0 : dtResult.Rows[i]["ProductPrice"];
                drData["ProductUnitName"] = dtResult.Rows[i]["ProductUnitName"] == DBNull.Value ? 0 : dtResult.Rows[i]["ProductUnitName"];
                drData["ProductDesc"] = dtResult.Rows[i]["ProductDesp"] == DBNull.Value ? 0 : dtResult.Rows[i]["ProductDesp"];
                drData["DiscountAllow"] = dtResult.Rows[i]["DiscountAllow"];
                drData["VatType"] = dtResult.Rows[i]["VatType"];
                drData["VatRate"] = dCompanyVatRate;
                drData["HasServiceCharge"] = dtResult.Rows[i]["HasServiceCharge"];
                drData["Activate"] = dtResult.Rows[i]["ProductActivate"];
                // ProductShow is 1 for rows from the first and third branches and 0 for rows from
                // the second.
                drData["ProductShow"] = dtResult.Rows[i]["ProductShow"];
                // Stock is not read, so every item goes out as in stock.
                drData["IsOutOfStock"] = 0;
                drData["SaleMode1"] = dtResult.Rows[i]["SaleMode1"];
                drData["ProductPricePerUnit1"] = dtResult.Rows[i]["ProductPrice"] == DBNull.Value ? 0 : dtResult.Rows[i]["ProductPrice"];
                drData["SaleMode2"] = dtResult.Rows[i]["SaleMode2"];
                // Only the sale-mode-1 price is queried. The price columns for modes 2 to 5 are
                // always 0, while their SaleMode flags are copied from the product.
                drData["ProductPricePerUnit2"] = 0;
                drData["SaleMode3"] = dtResult.Rows[i]["SaleMode3"];
                drData["ProductPricePerUnit3"] = 0;
                drData["SaleMode4"] = dtResult.Rows[i]["SaleMode4"];
                drData["ProductPricePerUnit4"] = 0;
                drData["SaleMode5"] = dtResult.Rows[i]["SaleMode5"];
                drData["ProductPricePerUnit5"] = 0;
                // As in the other exports, UpdateDate is the export time formatted with the en-US
                // culture.
                drData["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, oCultureInfo);

                dtProduct.Rows.Add(drData);
            }

            dtProduct.TableName = "Products";
            LogInfo.WriteLogInfo("+ GetProductItemData");
            return dtProduct;
        }

        /// <summary>
        /// Returns set-component groups that started by today and have no end date. Rows are not
        /// filtered by iShopID.
        /// </summary>
        public static DataTable GetPComponentGroup(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            DataTable dt = new DataTable("PComponentGroup");
            dt.Columns.Add("PGroupID", typeof(int));
            dt.Columns.Add("ProductID", typeof(int));
            dt.Columns.Add("SaleMode", typeof(int));
            dt.Columns.Add("SetGroupNo", typeof(int));
            dt.Columns.Add("SetGroupName", typeof(string));
            dt.Columns.Add("RequireAmount", typeof(int));
            dt.Columns.Add("RequireMinAmount", typeof(int));

            // A group is included once its StartDate is today or earlier, and only while EndDate
            // is NULL. A group with any end date set is left out, even one in the future.
            string szSQL = "SELECT * FROM PComponentGroup WHERE StartDate<=" + POSFuncLib.FormatDate(DateTime.Today) + " AND EndDate IS NULL";
            DataTable dtResult = dbFunc.List(szSQL, conn);
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                DataRow drData = dt.NewRow();
                drData["PGroupID"] = dtResult.Rows[i]["PGroupID"];
                drData["ProductID"] = dtResult.Rows[i]["ProductID"];
                drData["SaleMode"] = dtResult.Rows[i]["SaleMode"];
                drData["SetGroupNo"] = dtResult.Rows[i]["SetGroupNo"];
                drData["SetGroupName"] = dtResult.Rows[i]["SetGroupName"] == DBNull.Value ? "" : dtResult.Rows[i]["SetGroupName"];
                // Negative required amounts are clamped to 0, so -1 is sent as 0. A NULL value
                // turns into an empty string, and int.Parse throws on it.
                drData["RequireAmount"] = int.Parse(dtResult.Rows[i]["RequireAddAmountForProduct"].ToString()) < 0 ? 0 : dtResult.Rows[i]["RequireAddAmountForProduct"];
                // The minimum-amount column is optional. When the table has no such column, every
                // row gets 0 instead of failing.
                drData["RequireMinAmount"] = dtResult.Columns.Contains("RequireAddMinimumAmountForProduct") ? int.Parse(dtResult.Rows[i]["RequireAddMinimumAmountForProduct"].ToString()) : 0;
                dt.Rows.Add(drData);
            }

            dt.TableName = "PComponentGroup";
            return dt;
        }

        public static DataTable GetPComponentSet(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            DataTable dt = new DataTable("PComponentSet");
            dt.Columns.Add("PGroupID", typeof(int));
            dt.Columns.Add("ProductID", typeof(int));
            dt.Columns.Add("SaleMode", typeof(int));
            dt.Columns.Add("ChildProductID", typeof(int));
            dt.Columns.Add("ChildProductAmount", typeof(int));
            dt.Columns.Add("FlexibleProductPrice", typeof(decimal));
            dt.Columns.Add("FlexibleIncludePrice", typeof(int));
            dt.Columns.Add("Ordering", typeof(int));

            // Every ProductComponent row is returned, whatever the shop, start date or end date.
            string szSQL = "SELECT * FROM ProductComponent";
            DataTable dtResult = dbFunc.List(szSQL, conn);
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                DataRow drData = dt.NewRow();
                drData["PGroupID"] = dtResult.Rows[i]["PGroupID"];
                drData["ProductID"] = dtResult.Rows[i]["ProductID"];
                drData["SaleMode"] = dtResult.Rows[i]["SaleMode"];
                // MaterialID and MaterialAmount are renamed ChildProductID and ChildProductAmount
                // in the output.
                drData["ChildProductID"] = dtResult.Rows[i]["MaterialID"];
                drData["ChildProductAmount"] = dtResult.Rows[i]["MaterialAmount"];
                drData["FlexibleProductPrice"] = dtResult.Rows[i]["FlexibleProductPrice"];
                // The FlexibleProductIncludePrice column is sent under the shorter name
                // FlexibleIncludePrice. The values are copied as they are, so a NULL in any copied
                // column stays null in the output row.
                drData["FlexibleIncludePrice"] = dtResult.Rows[i]["FlexibleProductIncludePrice"];
                drData["Ordering"] = dtResult.Rows[i]["Ordering"];
                dt.Rows.Add(drData);
            }

            dt.TableName = "PComponentSet";
            return dt;
        }

    }
}
