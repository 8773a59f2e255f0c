/*
 * Static helpers that load shop, computer, staff and global settings from the POS MySQL database
 * into named DataTables for callers to return. Most methods build an empty table with fixed
 * columns, run one query through dbFunc.List on the caller's connection, and copy each result row
 * across, turning NULL text into "" and leaving other NULLs as DBNull. The methods share no state
 * except the connection they are given, and the caller owns and opens it. The order of calls
 * matters only in GetComputerInfo, which calls GetDocumentTypeHeaderOfComputer for the matched
 * computer and returns that computer's ID through its ref parameter. Most entry points write a "+
 * Name." line to LogInfo first.
 */
using System;
using System.Data;
using System.Globalization;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace WebService_mPOS
{
    public static partial class ClassLibPOS
    {
        /// <summary>
        /// Returns a ShopProperty table with at most one row, built from ProductLevel and
        /// CompanyProfile for the given shop. If the query finds nothing, the table keeps its
        /// columns but has no rows, so callers must check Rows.Count before reading Rows[0].
        /// </summary>
        public static DataTable GetShopInfo(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ GetShopInfo.");
            DataTable dataTable = new DataTable("ShopProperty");
            dataTable.Columns.Add("ShopID", typeof(int));
            dataTable.Columns.Add("ShopCode", typeof(string));
            dataTable.Columns.Add("ShopName", typeof(string));
            dataTable.Columns.Add("ShopType", typeof(int));
            dataTable.Columns.Add("FastFoodType", typeof(int));
            dataTable.Columns.Add("TableType", typeof(int));
            dataTable.Columns.Add("VatType", typeof(int));
            dataTable.Columns.Add("ServiceCharge", typeof(decimal));
            dataTable.Columns.Add("ServiceChargeType", typeof(int));
            dataTable.Columns.Add("OpenHour", typeof(string));
            dataTable.Columns.Add("CloseHour", typeof(string));
            dataTable.Columns.Add("CalculateServiceChargeWhenFreeBill", typeof(int));
            dataTable.Columns.Add("CommentType", typeof(int));
            dataTable.Columns.Add("CompanyName", typeof(string));
            dataTable.Columns.Add("CompanyAddress1", typeof(string));
            dataTable.Columns.Add("CompanyAddress2", typeof(string));
            dataTable.Columns.Add("CompanyCity", typeof(string));
            dataTable.Columns.Add("CompanyProvince", typeof(int));
            dataTable.Columns.Add("CompanyZipCode", typeof(string));
            dataTable.Columns.Add("CompanyTelephone", typeof(string));
            dataTable.Columns.Add("CompanyFax", typeof(string));
            dataTable.Columns.Add("CompanyTaxID", typeof(string));
            dataTable.Columns.Add("CompanyRegisterID", typeof(string));
            dataTable.Columns.Add("CompanyVat", typeof(decimal));
            dataTable.Columns.Add("PrintVatInReceipt", typeof(int));
            dataTable.Columns.Add("ReqReasonMoveTable", typeof(int));
            dataTable.Columns.Add("ReqReasonReprintTrans", typeof(int));
            dataTable.Columns.Add("ReqReasonVoidTrans", typeof(int));
            dataTable.Columns.Add("ReqReasonVoidOrder", typeof(int));
            dataTable.Columns.Add("ReqReasonPrintBillDetail", typeof(int));

            // The en-US culture fixes how OpenHour and CloseHour are formatted, so the output text
            // does not follow the server's current culture.
            CultureInfo usCulture = new CultureInfo("en-US");

            // The join pairs CompanyProfile.CompanyID with ProductLevelID, so a shop that has no
            // CompanyProfile row with the same ID gives zero rows and an empty table.
            string szProc = "SELECT ProductLevelID, ProductLevelCode, ProductLevelName, ShopType, FastFoodType, TableType, DisplayReceiptVATableType, ServiceCharge, ServiceChargeType, OpenHour, CloseHour, CalculateServiceChargeWhenFreeBill, CompanyName, CompanyAddress1, CompanyAddress2, CompanyCity, CompanyProvince, CompanyZipCode, CompanyTelephone, CompanyFax, CompanyTaxID, CompanyRegisterID, CompanyVAT, PrintVATInReceipt, RequiredNoteMoveTableAndOrder, RequiredNoteForReprintTransaction, RequiredNoteForVoidTransaction, RequiredNoteForVoidOrder, RequiredNoteForPrintBillDetail FROM ProductLevel A JOIN CompanyProfile B ON A.ProductLevelID=B.CompanyID WHERE A.ProductLevelID={0}";
            string szSQL = string.Format(szProc, iShopID);
            LogInfo.WriteLogInfo(szSQL);

            DataTable dt = dbFunc.List(szSQL, conn);
            // Returning here keeps the full schema, so a caller that reads columns by name on an
            // unknown shop still finds them.
            if (dt.Rows.Count == 0) return dataTable;
            DataRow dr = dataTable.NewRow();
            // Fields without a DBNull check, such as ShopType or ServiceCharge, pass a NULL
            // through as DBNull; this works because new DataColumns allow DBNull by default.
            dr["ShopID"] = dt.Rows[0]["ProductLevelID"];
            dr["ShopCode"] = dt.Rows[0]["ProductLevelCode"] == DBNull.Value ? "" : dt.Rows[0]["ProductLevelCode"];
            dr["ShopName"] = dt.Rows[0]["ProductLevelName"] == DBNull.Value ? "" : dt.Rows[0]["ProductLevelName"];
            dr["ShopType"] = dt.Rows[0]["ShopType"];
            dr["FastFoodType"] = dt.Rows[0]["FastFoodType"];
            dr["TableType"] = dt.Rows[0]["TableType"];
            // VatType is read from the DisplayReceiptVATableType column, not from a column named
            // like the output.
            dr["VatType"] = dt.Rows[0]["DisplayReceiptVATableType"];
            dr["ServiceCharge"] = dt.Rows[0]["ServiceCharge"];
            dr["ServiceChargeType"] = dt.Rows[0]["ServiceChargeType"];
            // The value is turned into its string form, parsed back with Convert.ToDateTime under
            // the current culture, and then reformatted with POSFuncLib.szFmtDateTime. A NULL
            // gives "" from DBNull.ToString, and Convert.ToDateTime("") throws a FormatException.
            dr["OpenHour"] = Convert.ToDateTime(dt.Rows[0]["OpenHour"].ToString()).ToString(POSFuncLib.szFmtDateTime, usCulture);
            dr["CloseHour"] = Convert.ToDateTime(dt.Rows[0]["CloseHour"].ToString()).ToString(POSFuncLib.szFmtDateTime, usCulture);
            dr["CalculateServiceChargeWhenFreeBill"] = dt.Rows[0]["CalculateServiceChargeWhenFreeBill"];
            // CommentType is not read from the database; it is always 0 in this table.
            dr["CommentType"] = 0;
            dr["CompanyName"] = dt.Rows[0]["CompanyName"] == DBNull.Value ? "" : dt.Rows[0]["CompanyName"];
            dr["CompanyAddress1"] = dt.Rows[0]["CompanyAddress1"] == DBNull.Value ? "" : dt.Rows[0]["CompanyAddress1"];
            dr["CompanyAddress2"] = dt.Rows[0]["CompanyAddress2"] == DBNull.Value ? "" : dt.Rows[0]["CompanyAddress2"];
            dr["CompanyCity"] = dt.Rows[0]["CompanyCity"] == DBNull.Value ? "" : dt.Rows[0]["CompanyCity"];
            dr["CompanyProvince"] = dt.Rows[0]["CompanyProvince"];
            dr["CompanyZipCode"] = dt.Rows[0]["CompanyZipCode"] == DBNull.Value ? "" : dt.Rows[0]["CompanyZipCode"];
            dr["CompanyTelephone"] = dt.Rows[0]["CompanyTelephone"] == DBNull.Value ? "" : dt.Rows[0]["CompanyTelephone"];
            dr["CompanyFax"] = dt.Rows[0]["CompanyFax"] == DBNull.Value ? "" : dt.Rows[0]["CompanyFax"];
            dr["CompanyTaxID"] = dt.Rows[0]["CompanyTaxID"] == DBNull.Value ? "" : dt.Rows[0]["CompanyTaxID"];
            dr["CompanyRegisterID"] = dt.Rows[0]["CompanyRegisterID"] == DBNull.Value ? "" : dt.Rows[0]["CompanyRegisterID"];
            // The output columns are declared as "CompanyVat" and "PrintVatInReceipt". These
            // assignments still reach them because a DataRow name lookup falls back to a
            // case-insensitive match when there is no exact match. Adding a column that differs
            // only in case would make the lookup ambiguous.
            dr["CompanyVAT"] = dt.Rows[0]["CompanyVAT"];
            dr["PrintVATInReceipt"] = dt.Rows[0]["PrintVATInReceipt"];
            dr["ReqReasonMoveTable"] = dt.Rows[0]["RequiredNoteMoveTableAndOrder"];
            dr["ReqReasonReprintTrans"] = dt.Rows[0]["RequiredNoteForReprintTransaction"];
            dr["ReqReasonVoidTrans"] = dt.Rows[0]["RequiredNoteForVoidTransaction"];
            dr["ReqReasonVoidOrder"] = dt.Rows[0]["RequiredNoteForVoidOrder"];
            dr["ReqReasonPrintBillDetail"] = dt.Rows[0]["RequiredNoteForPrintBillDetail"];

            dataTable.Rows.Add(dr);

            // This sets the same name again that the constructor set. The name is what identifies
            // the table when the DataTable is serialized.
            dataTable.TableName = "ShopProperty";

            return dataTable;
        }

        /// <summary>
        /// Returns the ShopType of one shop. There is no empty-result check, so an unknown shop ID
        /// throws on Rows[0], and a NULL ShopType throws in int.Parse because it becomes "".
        /// </summary>
        public static int GetShopType(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string szSQL = "SELECT ShopType FROM ProductLevel WHERE ProductLevelID=" + iShopID;
            DataTable dt = dbFunc.List(szSQL, conn);
            return int.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Finds a computer of ComputerType 2 by its device code and returns its ComputerID, or 0
        /// if there is none. With several matches the first row returned is used, since the query
        /// has no ORDER BY.
        /// </summary>
        public static int GetComputerIDFromDeviceCode(MySqlConnection conn, CDBUtil dbFunc, string szDeviceCode)
        {
            LogInfo.WriteLogInfo("+ GetComputerIDFromDeviceCode.");
            string szProc = "SELECT ComputerID FROM ComputerName WHERE ComputerType=2 AND DeviceCode='{0}'";
            // The code is escaped before it goes into the quoted literal. For example, AB'1
            // becomes AB\'1, so the quote stays part of the value.
            string szSQL = string.Format(szProc, MySqlHelper.EscapeString(szDeviceCode));
            DataTable dt = dbFunc.List(szSQL, conn);
            return dt.Rows.Count == 0 ? 0 : int.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Looks up a computer of ComputerType 2 or 4 with the given device code that has a
        /// ComputerAccess row for the shop. On a match it fills one row and sets iComputerID. On no
        /// match it returns an empty table and leaves iComputerID exactly as the caller passed it
        /// in, so callers should set it to a sentinel such as 0 first.
        /// </summary>
        public static DataTable GetComputerInfo(MySqlConnection conn, CDBUtil dbFunc, int iShopID, string szDeviceCode, ref int iComputerID)
        {
            LogInfo.WriteLogInfo("+ GetComputerInfo.");
            DataTable dataTable = new DataTable("ComputerProperty");
            dataTable.Columns.Add("ComputerID", typeof(int));
            dataTable.Columns.Add("ComputerName", typeof(string));
            dataTable.Columns.Add("DeviceCode", typeof(string));
            dataTable.Columns.Add("RegistrationNumber", typeof(string));
            dataTable.Columns.Add("IsMainComputer", typeof(int));
            dataTable.Columns.Add("IsQueueOrder", typeof(int));
            dataTable.Columns.Add("DocumentTypeHeader", typeof(string));
            dataTable.Columns.Add("PrintReceiptHasCopy", typeof(int));

            string szProc = "SELECT * FROM ComputerName A JOIN ComputerAccess B ON A.ComputerID=B.ComputerID WHERE A.ComputerType IN (2,4) AND B.ProductLevelID={0} AND A.DeviceCode='{1}'";
            // A null device code is passed to string.Format as a null argument, which formats as
            // empty text. The query then matches DeviceCode = '' rather than failing.
            string szSQL = string.Format(szProc, iShopID, szDeviceCode == null ? null : MySqlHelper.EscapeString(szDeviceCode));
            LogInfo.WriteLogInfo(szSQL);

            DataTable dt = dbFunc.List(szSQL, conn);
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dataTable.NewRow();
                dr["ComputerID"] = dt.Rows[0]["ComputerID"];
                dr["ComputerName"] = dt.Rows[0]["ComputerName"];
                dr["DeviceCode"] = dt.Rows[0]["DeviceCode"] == DBNull.Value ? "" : dt.Rows[0]["DeviceCode"];
                dr["RegistrationNumber"] = dt.Rows[0]["RegistrationNumber"] == DBNull.Value ? "" : dt.Rows[0]["RegistrationNumber"];
                dr["IsMainComputer"] = dt.Rows[0]["IsMainComputer"];
                // This runs a second query, keyed on the matched ComputerID, to fill
                // DocumentTypeHeader. It uses the same connection.
                dr["DocumentTypeHeader"] = GetDocumentTypeHeaderOfComputer(conn, dbFunc, int.Parse(dt.Rows[0]["ComputerID"].ToString()));
                // int.Parse works on the string form, so a NULL PrintReceiptHasCopy ("" after
                // ToString) throws here.
                int iPrintCopy = int.Parse(dt.Rows[0]["PrintReceiptHasCopy"].ToString());
                // Copy counts below 1 are raised to 1. For example, -1 or 0 becomes 1, and 2 stays
                // 2, so consumers always see at least one copy.
                dr["PrintReceiptHasCopy"] = iPrintCopy <= 0 ? 1 : iPrintCopy;

                dataTable.Rows.Add(dr);

                // This logs the value from the new output row, which equals the source ComputerID
                // parsed on the next line.
                LogInfo.WriteLogInfo("ComputerID = " + dataTable.Rows[0]["ComputerID"]);
                // The ref value is set only after the row is added, so an exception in the steps
                // above leaves the caller's iComputerID unchanged.
                iComputerID = int.Parse(dt.Rows[0]["ComputerID"].ToString());
            }
            else
            {
                LogInfo.WriteLogInfo("- Not founf ComputerID");
            }

            dataTable.TableName = "ComputerProperty";

            return dataTable;
        }

        /// <summary>
        /// Returns the DocumentTypeHeader for one computer, filtered by the fixed DocumentTypeID 8,
        /// LangID 1 and ShopID 0. It returns "" when no row exists, and also when the header is
        /// NULL, because DBNull.ToString gives an empty string.
        /// </summary>
        private static string GetDocumentTypeHeaderOfComputer(MySqlConnection conn, CDBUtil dbFunc, int iComputerID)
        {
            string szSQL = "SELECT DocumentTypeHeader FROM DocumentType WHERE DocumentTypeID=8 AND LangID=1 AND ShopID=0 AND ComputerID=" + iComputerID;
            DataTable dt = dbFunc.List(szSQL, conn);
            return dt.Rows.Count == 0 ? "" : dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// Returns "first last" for a staff ID, or "" when no staff row exists. A NULL name part
        /// adds nothing to the concatenation. For example, a first name of Ann with a NULL last
        /// name gives "Ann " with a trailing space.
        /// </summary>
        public static string GetStaffNameByStaffID(MySqlConnection conn, CDBUtil dbFunc, int iStaffID)
        {
            string szSQL = "SELECT * FROM Staffs WHERE StaffID=" + iStaffID;
            DataTable dt = dbFunc.List(szSQL, conn);
            if (dt.Rows.Count == 0)
                return "";
            else
                return dt.Rows[0]["StaffFirstName"] + " " + dt.Rows[0]["StaffLastName"];
        }

        /// <summary>
        /// Lists staff at a shop who are not deleted and are activated, linked through
        /// StaffShopData, in StaffID order. An empty result gives a table with columns and no rows.
        /// StaffPassword is copied exactly as it is stored in the database.
        /// </summary>
        public static DataTable GetStaffInfo(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ GetStaffInfo.");
            DataTable dataTable = new DataTable("Staffs");
            dataTable.Columns.Add("StaffID", typeof(int));
            dataTable.Columns.Add("StaffCode", typeof(string));
            dataTable.Columns.Add("StaffName", typeof(string));
            dataTable.Columns.Add("StaffPassword", typeof(string));
            dataTable.Columns.Add("StaffRoleID", typeof(int));

            string szProc = "SELECT * FROM Staffs A JOIN StaffShopData B ON A.StaffID=B.StaffID WHERE A.Deleted=0 AND A.Activated=1 AND B.ProductLevelID={0} ORDER BY A.StaffID";
            string szSQL = string.Format(szProc, iShopID);

            DataTable dt = dbFunc.List(szSQL, conn);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dataTable.NewRow();
                dr["StaffID"] = dt.Rows[i]["StaffID"];
                dr["StaffCode"] = dt.Rows[i]["StaffCode"];
                // This builds the name the same way GetStaffNameByStaffID does, so the two methods
                // agree for the same staff.
                dr["StaffName"] = dt.Rows[i]["StaffFirstName"] + " " + dt.Rows[i]["StaffLastName"];
                dr["StaffPassword"] = dt.Rows[i]["StaffPassword"];
                dr["StaffRoleID"] = dt.Rows[i]["StaffRoleID"];

                dataTable.Rows.Add(dr);
            }

            dataTable.TableName = "Staffs";

            return dataTable;
        }

        /// <summary>
        /// Returns (StaffRoleID, PermissionItemID) pairs for five fixed permission items. Only
        /// roles held by at least one activated, non-deleted staff member at the shop are included.
        /// </summary>
        public static DataTable GetStaffPermissionInfo(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ GetStaffPermissionInfo.");
            DataTable dataTable = new DataTable("StaffPermission");
            dataTable.Columns.Add("StaffRoleID", typeof(int));
            dataTable.Columns.Add("PermissionItemID", typeof(int));

            // In MySQL's default mode, || means OR here. The GROUP BY folds the duplicates the
            // join produces. For example, two staff at the shop who share role 3 would give two
            // rows for item 30 after the join, but only one row here.
            string szProc = "SELECT * FROM StaffPermission A JOIN Staffs B ON A.StaffRoleID=B.StaffRoleID JOIN StaffShopData C ON B.StaffID=C.StaffID WHERE B.Deleted=0 AND B.Activated=1 AND C.ProductLevelID={0} AND (A.PermissionItemID=155 || A.PermissionItemID=188 || A.PermissionItemID=36 || A.PermissionItemID=134 || A.PermissionItemID=30) GROUP BY A.StaffRoleID, A.PermissionItemID ORDER BY A.StaffRoleID, A.PermissionItemID";
            string szSQL = string.Format(szProc, iShopID);

            DataTable dt = dbFunc.List(szSQL, conn);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dataTable.NewRow();
                dr["StaffRoleID"] = dt.Rows[i]["StaffRoleID"];
                dr["PermissionItemID"] = dt.Rows[i]["PermissionItemID"];

                dataTable.Rows.Add(dr);
            }

            dataTable.TableName = "StaffPermission";

            return dataTable;
        }

        /// <summary>
        /// Builds a one-row GlobalProperty table from the Property table, plus prefix settings from
        /// SaleMode 2. It reads Rows[0] without a check, so an empty Property table throws instead
        /// of returning an empty result.
        /// </summary>
        public static DataTable GetGlobalProperty(MySqlConnection conn, CDBUtil dbFunc)
        {
            LogInfo.WriteLogInfo("+ GetGlobalProperty.");
            DataTable dataTable = new DataTable("GlobalProperty");
            dataTable.Columns.Add("CurrencySymbol", typeof(string));
            dataTable.Columns.Add("CurrencyCode", typeof(string));
            dataTable.Columns.Add("CurrencyName", typeof(string));
            dataTable.Columns.Add("CurrencyFormat", typeof(string));
            dataTable.Columns.Add("DateFormat", typeof(string));
            dataTable.Columns.Add("TimeFormat", typeof(string));
            dataTable.Columns.Add("QtyFormat", typeof(string));
            dataTable.Columns.Add("PrefixTextTW", typeof(string));
            dataTable.Columns.Add("PositionPrefix", typeof(int));
            dataTable.Columns.Add("TotalDiscountRoundType", typeof(int));

            string szSQL = "SELECT * FROM Property";
            DataTable dt = dbFunc.List(szSQL, conn);

            // One output row is filled from two separate queries. dt is replaced at the second
            // query, so every Property field must be copied before that point.
            DataRow dr = dataTable.NewRow();
            dr["CurrencySymbol"] = dt.Rows[0]["CurrencySymbol"] == DBNull.Value ? "" : dt.Rows[0]["CurrencySymbol"];
            dr["CurrencyCode"] = dt.Rows[0]["CurrencyCode"] == DBNull.Value ? "" : dt.Rows[0]["CurrencyCode"];
            dr["CurrencyName"] = dt.Rows[0]["CurrencyName"] == DBNull.Value ? "" : dt.Rows[0]["CurrencyName"];
            dr["CurrencyFormat"] = dt.Rows[0]["CurrencyFormat"] == DBNull.Value ? "" : dt.Rows[0]["CurrencyFormat"];
            dr["DateFormat"] = dt.Rows[0]["DateFormat"] == DBNull.Value ? "" : dt.Rows[0]["DateFormat"];
            dr["TimeFormat"] = dt.Rows[0]["TimeFormat"] == DBNull.Value ? "" : dt.Rows[0]["TimeFormat"];
            dr["QtyFormat"] = dt.Rows[0]["QtyFormat"] == DBNull.Value ? "" : dt.Rows[0]["QtyFormat"];
            // TotalDiscountRoundType is parsed from its string form, so a NULL value throws
            // instead of defaulting to a number.
            dr["TotalDiscountRoundType"] = int.Parse(dt.Rows[0]["TotalDiscountRoundType"].ToString());

            szSQL = "SELECT * FROM SaleMode WHERE SaleModeID=2";
            dt = dbFunc.List(szSQL, conn);
            // If SaleMode 2 is missing, the prefix falls back to "" and the position to 0. The
            // table is still returned with its one row.
            if (dt.Rows.Count > 0)
            {
                dr["PrefixTextTW"] = dt.Rows[0]["PrefixText"] == DBNull.Value ? "" : dt.Rows[0]["PrefixText"];
                dr["PositionPrefix"] = int.Parse(dt.Rows[0]["PositionPrefix"].ToString());
            }
            else
            {
                dr["PrefixTextTW"] = "";
                dr["PositionPrefix"] = 0;
            }

            dataTable.Rows.Add(dr);

            dataTable.TableName = "GlobalProperty";

            return dataTable;
        }

        /// <summary>
        /// Lists languages where IsAvailable=1, in the order the server returns them, because the
        /// query has no ORDER BY. A NULL name or code becomes "".
        /// </summary>
        public static DataTable GetLanguageInfo(MySqlConnection conn, CDBUtil dbFunc)
        {
            LogInfo.WriteLogInfo("+ GetLanguageInfo.");
            DataTable dataTable = new DataTable("Language");
            dataTable.Columns.Add("LangID", typeof(int));
            dataTable.Columns.Add("LangName", typeof(string));
            dataTable.Columns.Add("LangCode", typeof(string));

            string szSQL = "SELECT * FROM Language WHERE IsAvailable=1";

            DataTable dt = dbFunc.List(szSQL, conn);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dataTable.NewRow();
                dr["LangID"] = dt.Rows[i]["LangID"];
                dr["LangName"] = dt.Rows[i]["LangName"] == DBNull.Value ? "" : dt.Rows[i]["LangName"];
                dr["LangCode"] = dt.Rows[i]["LangCode"] == DBNull.Value ? "" : dt.Rows[i]["LangCode"];

                dataTable.Rows.Add(dr);
            }

            dataTable.TableName = "Language";

            return dataTable;
        }

        /// <summary>
        /// Lists the welcome images configured for a shop. There is no ORDER BY, so the fallback
        /// Ordering values follow the order the server returns the rows.
        /// </summary>
        public static DataTable GetWelcomeImage(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ GetWelcomeImage.");
            DataTable dataTable = new DataTable("WelcomeImage");
            dataTable.Columns.Add("WelcomeImageID", typeof(int));
            dataTable.Columns.Add("ImageFileName", typeof(string));
            dataTable.Columns.Add("ImageFileName2", typeof(string));
            dataTable.Columns.Add("ProductIDList", typeof(string));
            dataTable.Columns.Add("Ordering", typeof(int));
            dataTable.Columns.Add("UpdateDate", typeof(string));

            string szSQL = "SELECT * FROM WelcomeImage WHERE ProductLevelID=" + iShopID;

            DataTable dt = dbFunc.List(szSQL, conn);
            CultureInfo usCulture = new CultureInfo("en-US");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dataTable.NewRow();
                dr["WelcomeImageID"] = dt.Rows[i]["WelcomeImageID"];
                dr["ImageFileName"] = dt.Rows[i]["ImageFileName"] == DBNull.Value ? "" : dt.Rows[i]["ImageFileName"];
                dr["ImageFileName2"] = dt.Rows[i]["ImageFileName2"] == DBNull.Value ? "" : dt.Rows[i]["ImageFileName2"];
                dr["ProductIDList"] = dt.Rows[i]["ProductIDList"] == DBNull.Value ? "" : dt.Rows[i]["ProductIDList"];
                // A NULL Ordering is replaced by the row's 1-based position. For example, the
                // third row returned with a NULL Ordering gets 3, which can equal a stored
                // Ordering value on another row.
                dr["Ordering"] = dt.Rows[i]["Ordering"] == DBNull.Value ? i + 1 : dt.Rows[i]["Ordering"];
                // UpdateDate is not read from the database. It is the server's current time at
                // this call, formatted like the shop hours, so it changes with every request.
                dr["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, usCulture);

                dataTable.Rows.Add(dr);
            }

            dataTable.TableName = "WelcomeImage";

            return dataTable;
        }

        /// <summary>
        /// Returns seat IDs and names from SeatNoMapping. It first checks with SHOW TABLES that the
        /// table exists, so a database without SeatNoMapping gives an empty table instead of a
        /// query error.
        /// </summary>
        public static DataTable GetSeatNo(MySqlConnection conn, CDBUtil dbFunc)
        {
            LogInfo.WriteLogInfo("+ GetSeatNo.");
            DataTable dataTable = new DataTable("SeatNo");
            dataTable.Columns.Add("SeatID", typeof(int));
            dataTable.Columns.Add("SeatName", typeof(string));

            string szProc = "SHOW TABLES LIKE '{0}'";
            // The LIKE pattern contains no % or _ wildcards, so it only matches a table with
            // exactly this name, allowing for any case folding the server does.
            string szSQL = string.Format(szProc, "SeatNoMapping");

            DataTable dt = dbFunc.List(szSQL, conn);
            if (dt.Rows.Count != 0)
            {
                szSQL = "SELECT * FROM SeatNoMapping";
                dt = dbFunc.List(szSQL, conn);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dataTable.NewRow();
                    dr["SeatID"] = dt.Rows[i]["SeatID"];
                    dr["SeatName"] = dt.Rows[i]["SeatName"] == DBNull.Value ? "" : dt.Rows[i]["SeatName"];

                    dataTable.Rows.Add(dr);
                }
            }

            dataTable.TableName = "SeatNo";

            return dataTable;
        }

        /// <summary>
        /// Returns course entries from OrderGroupNoMapping, after the same existence check used in
        /// GetSeatNo. Without the table, the method returns an empty CourseInfo table.
        /// </summary>
        public static DataTable GetCourseInfo(MySqlConnection conn, CDBUtil dbFunc)
        {
            LogInfo.WriteLogInfo("+ GetCourseInfo");
            DataTable dataTable = new DataTable("CourseInfo");
            dataTable.Columns.Add("CourseID", typeof(int));
            dataTable.Columns.Add("CourseName", typeof(string));
            dataTable.Columns.Add("CourseShortName", typeof(string));

            string szProc = "SHOW TABLES LIKE '{0}'";
            string szSQL = string.Format(szProc, "OrderGroupNoMapping");

            DataTable dt = dbFunc.List(szSQL, conn);
            if (dt.Rows.Count != 0)
            {
                szSQL = "SELECT * FROM OrderGroupNoMapping";
                dt = dbFunc.List(szSQL, conn);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dataTable.NewRow();

                    // The source GroupNo, GroupNoName and GroupNoShortName columns are renamed to
                    // CourseID, CourseName and CourseShortName in the output.
                    dr["CourseID"] = dt.Rows[i]["GroupNo"];
                    dr["CourseName"] = dt.Rows[i]["GroupNoName"] == DBNull.Value ? "" : dt.Rows[i]["GroupNoName"];
                    dr["CourseShortName"] = dt.Rows[i]["GroupNoShortName"] == DBNull.Value ? "" : dt.Rows[i]["GroupNoShortName"];

                    dataTable.Rows.Add(dr);
                }
            }

            dataTable.TableName = "CourseInfo";

            return dataTable;
        }

        /// <summary>
        /// Returns the receipt header and footer lines for a shop, sorted by LineType and then
        /// LineOrder, so consumers can print them in row order. TextInLine is copied without a
        /// DBNull check, so an empty stored line can arrive as DBNull instead of "".
        /// </summary>
        public static DataTable GetReceiptHeaderFooter(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ GetReceiptHeaderFooter");
            DataTable dataTable = new DataTable("HeaderFooterReceipt");
            dataTable.Columns.Add("TextInLine", typeof(string));
            dataTable.Columns.Add("LineType", typeof(int));
            dataTable.Columns.Add("LineOrder", typeof(int));

            string szProc = "SELECT * FROM ReceiptHeaderFooter WHERE ProductLevelID={0} ORDER BY LineType, LineOrder";
            string szSQL = string.Format(szProc, iShopID);

            DataTable dt = dbFunc.List(szSQL, conn);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dataTable.NewRow();
                dr["TextInLine"] = dt.Rows[i]["TextInLine"];
                dr["LineType"] = dt.Rows[i]["LineType"];
                dr["LineOrder"] = dt.Rows[i]["LineOrder"];

                dataTable.Rows.Add(dr);
            }

            dataTable.TableName = "HeaderFooterReceipt";

            return dataTable;
        }
    }
}
