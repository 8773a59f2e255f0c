/*
 * Web service endpoints for a POS back end: food-court card payments, merchant, brand and shop
 * listings, buffet item lists and quantity changes, device license lookup, and bill and
 * order-summary print data. Each web method opens its own MySQL connection through ClassLibPOS,
 * runs SQL through a new CDBUtil, closes the connection, and returns a JSON string. Several
 * methods wrap their outcome in a WS_ResultInfo whose iResultID carries a WS_ResultID code and
 * whose szResultData holds either a serialized payload or an error text. Nothing is kept in fields
 * between calls; the three print methods clear the table entry held by ClassLibTableTrans when
 * they finish normally. The order-summary print flow takes two calls: fetch the data, then report
 * success with the group number returned in szExtraString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Xml.Serialization;

using Newtonsoft.Json;

using MySql.Data;
using MySql.Data.MySqlClient;

using POSMySQL;
using POSMySQL.POSControl;
using POSControl = POSMySQL.POSControl;
using WebManageTransaction;
using POSTypeClass;
using pRoMiSeUtil;
using pRoMiSeProgramProperty;
using POSPrepaidCardModule;

using AMS.Profile;

using System.Reflection;

namespace WebService_mPOS
{
    /// <summary>
    /// Summary description for WebService_mPOS
    /// </summary>
    public partial class WebService_mPOS : System.Web.Services.WebService
    {
        /// <summary>
        /// Charges several food-court cards in one call. Each card gets one negative FC_CardHistory
        /// row tied to its open front transaction, and the JSON result carries a balance computed
        /// from the history. Any exception rolls back every insert already made and is returned as
        /// an ERROR result holding the exception message.
        /// </summary>
        [WebMethod]
        public string WSiFoodCourt_FC_PayAmountMultiCardNo(int iShopID, int iComputerID, int iStaffID, string szListCardNo, string szListPayAmount, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiFoodCourt_FC_PayAmountMultiCardNo : iShopID={0}, iComputerID={1}, iStaffID={2}, szListCardNo={3}, szListPayAmount={4}, szDeviceCode={5}",
                iShopID, iComputerID, iStaffID, szListCardNo, szListPayAmount, szDeviceCode));

            // The connection and the CDBUtil are created before the try block, so the catch block
            // can roll back and close the same connection that the transaction used.
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil dbFunc = new POSControl.CDBUtil();
            WS_ResultInfo result = new WS_ResultInfo();

            DateTime saleDate = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
            // A MinValue sale date means no current sale date was found for the shop, so today's
            // date is used for both the transaction lookup and the history row.
            if (saleDate == DateTime.MinValue)
                saleDate = DateTime.Today;

            try
            {
                // The two lists are matched by position. For example, "C1,C2" with "50,20" charges
                // C1 50 and C2 20. If the amount list is shorter than the card list, indexing it
                // throws, and the catch rolls back.
                string[] szArrListCardNo = szListCardNo.Split(',');
                string[] szArrListPayAmount = szListPayAmount.Split(',');

                // The cards are paid together or not at all.
                dbFunc.sqlExecute("START TRANSACTION", conn);

                for (int i = 0; i < szArrListCardNo.Length; i++)
                {
                    // Finds the front transaction with TranStatus=1 that holds this card on the
                    // sale date. If no row matches, Rows[0] throws and the whole batch is rolled
                    // back.
                    string szSqlString = "SELECT * FROM FC_TransactionFront A " +
                        "JOIN FC_TranDetailFront B ON A.TransactionID=B.TransactionID AND A.ComputerID=B.ComputerID " +
                        "WHERE A.TranStatus=1 AND B.CardNo='{0}' AND A.SaleDate={1}";
                    szSqlString = String.Format(szSqlString, MySqlHelper.EscapeString(szArrListCardNo[i]), POSFuncLib.FormatDate(saleDate));
                    DataTable dt = dbFunc.List(szSqlString, conn);
                    // TranUUID links every history row of that transaction, and the balance sum
                    // below is computed over it.
                    string szTranUUID = dt.Rows[0]["TranUUID"].ToString();

                    // The next HistoryID is one more than the current maximum, and it is read
                    // inside the open database transaction. An empty table gives MAX of NULL,
                    // which becomes 0, so the first ID is 1.
                    int iHistoryID = this.GetMaxHistoryID(conn, dbFunc) + 1;

                    // A card number not found in FC_CardInfo is recorded with CardID 0 rather than
                    // failing.
                    int iCardID = this.GetCardIdFromCardNo(conn, dbFunc, szArrListCardNo[i]);

                    decimal fPreviousBalance = ClassLibPOS.GetBalaceAmountFromCardNo(conn, dbFunc, szArrListCardNo[i], saleDate);

                    szSqlString = "INSERT INTO FC_CardHistory (HistoryID, TranUUID, CardID, CardNo, TransactionID, ComputerID, ShopID, SaleDate, ReceiptNo, PreviousBalance, TranAmount, DocType, StaffID, InsertDate) " +
                        "VALUES ({0}, '{1}', {2}, '{3}', {4}, {5}, {6}, {7}, '{8}', {9}, {10}, {11}, {12}, {13})";
                    // The pay amount is negated, so "50" is stored as TranAmount -50.
                    // TransactionID is written as 0, ReceiptNo as empty, and DocType as the
                    // literal 3. decimal.Parse uses the server's current culture to read the
                    // amount text.
                    szSqlString = String.Format(szSqlString, iHistoryID, MySqlHelper.EscapeString(szTranUUID), iCardID, MySqlHelper.EscapeString(szArrListCardNo[i]), 0, iComputerID, iShopID,
                        POSFuncLib.FormatDate(saleDate), "", fPreviousBalance, -decimal.Parse(szArrListPayAmount[i]), 3, iStaffID, POSFuncLib.FormatDateTime(DateTime.Now));
                    dbFunc.sqlExecute(szSqlString, conn);


                    // The balance is the sum of every TranAmount under the TranUUID, including the
                    // row just inserted on this connection. For example, rows of +200 and -50 give
                    // 150. A sum of NULL is treated as 0.
                    szSqlString = "SELECT SUM(TranAmount) FROM FC_CardHistory WHERE TranUUID='{0}'";
                    szSqlString = String.Format(szSqlString, MySqlHelper.EscapeString(szTranUUID));
                    dt = dbFunc.List(szSqlString, conn);
                    decimal fBalance = (dt.Rows[0][0] == DBNull.Value) ? 0 : decimal.Parse(dt.Rows[0][0].ToString());

                    // These fields are overwritten on each pass, so the returned balance belongs
                    // to the last card in the list.
                    result.iResultID = (int)WS_ResultID.SUCCESS;
                    result.szResultData = JsonConvert.SerializeObject(fBalance);
                }
                // COMMIT runs only after every card has been inserted, so a failure on a later
                // card also undoes the earlier ones.
                dbFunc.sqlExecute("COMMIT", conn);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                // ROLLBACK runs before the connection is closed, because the transaction belongs
                // to this connection.
                dbFunc.sqlExecute("ROLLBACK", conn);
                dbFunc.CloseConnection(conn);
                conn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.Message;
                return JsonConvert.SerializeObject(result);
            }
        }

        /// <summary>
        /// Returns the highest HistoryID in FC_CardHistory, or 0 when the table has no rows.
        /// </summary>
        private int GetMaxHistoryID(MySqlConnection conn, POSControl.CDBUtil dbFunc)
        {
            string szSqlString = "SELECT MAX(HistoryID) FROM FC_CardHistory";
            DataTable dt = dbFunc.List(szSqlString, conn);
            return (dt.Rows[0][0] == DBNull.Value) ? 0 : int.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Looks up the CardID for a card number, returning 0 when no FC_CardInfo row matches. The
        /// first matching row is used.
        /// </summary>
        private int GetCardIdFromCardNo(MySqlConnection conn, POSControl.CDBUtil dbFunc, string szCardNo)
        {
            string szSqlString = "SELECT * FROM FC_CardInfo WHERE CardNo='{0}'";
            string szConfirmSqlString = String.Format(szSqlString, MySqlHelper.EscapeString(szCardNo));
            DataTable dtCard = dbFunc.List(szConfirmSqlString, conn);
            return (dtCard.Rows.Count == 0) ? 0 : int.Parse(dtCard.Rows[0]["CardID"].ToString());
        }

        /// <summary>
        /// Builds a DataSet with three related tables: merchants, brands linked by MerchantID, and
        /// shops linked by BrandID. Json.NET serializes it as one object keyed by table name, each
        /// holding an array of rows. There is no catch, so a query error reaches the SOAP caller
        /// after the finally block closes the connection.
        /// </summary>
        [WebMethod]
        public string WSCloud_JSON_GetMerchantShopData(string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSCenter_JSON_GetMerchantShopData : szDeviceCode={0}", szDeviceCode));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil dbFunc = new POSControl.CDBUtil();

            try
            {
                DataSet ds = new DataSet("MerchantShopData");

                DataTable dtMerchant = new DataTable("MerchantData");
                dtMerchant.Columns.Add("MerchantID", typeof(int));
                dtMerchant.Columns.Add("MerchantCode", typeof(string));
                dtMerchant.Columns.Add("MerchantName", typeof(string));
                dtMerchant.Columns.Add("MerchantLicense", typeof(string));
                // MerchantLicense is filled from MerchantCode, and MerchantPassword is always sent
                // empty.
                dtMerchant.Columns.Add("MerchantPassword", typeof(string));

                string szSqlString = "SELECT * FROM Merchant_Profile WHERE Deleted=0 ORDER BY MerchantID";
                DataTable dt = dbFunc.List(szSqlString, conn);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dtMerchant.NewRow();
                    dr["MerchantID"] = dt.Rows[i]["MerchantID"];
                    dr["MerchantCode"] = dt.Rows[i]["MerchantCode"];
                    dr["MerchantName"] = (dt.Rows[i]["MerchantName"] == null) ? "" : dt.Rows[i]["MerchantName"].ToString();
                    dr["MerchantLicense"] = dt.Rows[i]["MerchantCode"];
                    dr["MerchantPassword"] = "";
                    dtMerchant.Rows.Add(dr);
                }
                ds.Tables.Add(dtMerchant);

                DataTable dtBrand = new DataTable("BrandData");
                dtBrand.Columns.Add("BrandID", typeof(int));
                dtBrand.Columns.Add("MerchantID", typeof(int));
                dtBrand.Columns.Add("BrandCode", typeof(string));
                dtBrand.Columns.Add("BrandName", typeof(string));

                szSqlString = "SELECT * FROM Brand_Profile WHERE Deleted=0 ORDER BY BrandID";
                dt = dbFunc.List(szSqlString, conn);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dtBrand.NewRow();
                    dr["BrandID"] = dt.Rows[i]["BrandID"];
                    dr["MerchantID"] = dt.Rows[i]["MerchantID"];
                    dr["BrandCode"] = dt.Rows[i]["BrandCode"];
                    dr["BrandName"] = (dt.Rows[i]["BrandName"] == null) ? "" : dt.Rows[i]["BrandName"].ToString();
                    dtBrand.Rows.Add(dr);
                }
                ds.Tables.Add(dtBrand);

                DataTable dtShop = new DataTable("ShopData");
                dtShop.Columns.Add("ShopID", typeof(int));
                dtShop.Columns.Add("BrandID", typeof(int));
                dtShop.Columns.Add("ShopCode", typeof(string));
                dtShop.Columns.Add("ShopName", typeof(string));

                // Shops come from ProductLevel rows that are both not deleted and activated,
                // renamed to ShopID, ShopCode and ShopName for the client.
                szSqlString = "SELECT * FROM ProductLevel WHERE Deleted=0 AND Activate=1";
                dt = dbFunc.List(szSqlString, conn);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dtShop.NewRow();
                    dr["ShopID"] = dt.Rows[i]["ProductLevelID"];
                    dr["BrandID"] = dt.Rows[i]["BrandID"];
                    dr["ShopCode"] = dt.Rows[i]["ProductLevelCode"];
                    dr["ShopName"] = dt.Rows[i]["ProductLevelName"];
                    dtShop.Rows.Add(dr);
                }
                ds.Tables.Add(dtShop);

                return JsonConvert.SerializeObject(ds);
            }
            finally
            {
                dbFunc.CloseConnection(conn);
                conn.Close();
            }
        }

        /// <summary>
        /// Returns one ShopData table of ProductLevel rows flagged IsShop=1. Unlike the merchant
        /// listing, it has no Activate filter and no try block.
        /// </summary>
        [WebMethod]
        public string WSCloud_JSON_GetAllShopData(string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSCloud_JSON_GetAllShopData : szDeviceCode={0}", szDeviceCode));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil dbFunc = new POSControl.CDBUtil();

            DataSet ds = new DataSet("AllShopData");

            DataTable dtShop = new DataTable("ShopData");
            dtShop.Columns.Add("ShopID", typeof(int));
            dtShop.Columns.Add("ShopCode", typeof(string));
            dtShop.Columns.Add("ShopName", typeof(string));

            string szSqlString = "SELECT * FROM ProductLevel WHERE IsShop=1 AND Deleted=0";
            DataTable dt = dbFunc.List(szSqlString, conn);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dtShop.NewRow();
                dr["ShopID"] = dt.Rows[i]["ProductLevelID"];
                dr["ShopCode"] = dt.Rows[i]["ProductLevelCode"];
                dr["ShopName"] = dt.Rows[i]["ProductLevelName"];
                dtShop.Rows.Add(dr);
            }
            ds.Tables.Add(dtShop);

            string JsonString = JsonConvert.SerializeObject(ds);

            dbFunc.CloseConnection(conn);
            conn.Close();

            return JsonString;
        }

        /// <summary>
        /// Lists the buffet items on the open transaction of a table as Data_OrderDetail objects
        /// inside a SUCCESS result. A nonzero return from the table lookup is reported as ERROR
        /// with "Not found this table".
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_GetBuffetMenuFromTableID(int iShopID, int iComputerID, int iStaffID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_GetBuffetMenuFromTableID : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szDeviceCode={4}",
                iShopID, iComputerID, iStaffID, iTableID, szDeviceCode));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil dbFunc = new POSControl.CDBUtil();
            WS_ResultInfo result = new WS_ResultInfo();

            string szSqlString = "";
            int iDbTransactionID = 0;
            int iDbComputerID = 0;
            // The lookup fills the transaction and computer IDs by ref; a return value of 0 means
            // an open transaction was found.
            int iRetValue = POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbFunc, conn, iShopID, iTableID, ref iDbTransactionID, ref iDbComputerID, ref szSqlString);
            if (iRetValue != 0)
            {
                dbFunc.CloseConnection(conn);
                conn.Close();

                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = "Not found this table";
                return JsonConvert.SerializeObject(result);
            }

            List<Data_OrderDetail> listItems = new List<Data_OrderDetail>();

            // The inner join on ProductBuffetSetting keeps only products that have a buffet
            // setting. OrderStatusID<3 limits which order lines are returned, and MenuName_0 is
            // exposed as MenuName.
            szSqlString = "SELECT A.OrderDetailID, B.ProductID, C.MenuName_0 AS MenuName, B.ProductSet, A.Amount, A.Price " +
                "FROM OrderDetailFront A JOIN Products B ON A.ProductID=B.ProductID JOIN MenuItem C ON B.ProductID=C.ProductID " +
                "JOIN ProductBuffetSetting E ON B.ProductID=E.ProductBuffetID " +
                "WHERE A.TransactionID={0} AND A.ComputerID={1} AND A.OrderStatusID<3 ORDER BY OrderDetailID";
            szSqlString = String.Format(szSqlString, iDbTransactionID, iDbComputerID);
            DataTable dt = dbFunc.List(szSqlString, conn);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Data_OrderDetail item = new Data_OrderDetail();
                item.iOrderID = int.Parse(dt.Rows[i]["OrderDetailID"].ToString());
                item.iItemID = int.Parse(dt.Rows[i]["ProductID"].ToString());
                item.szItemName = dt.Rows[i]["MenuName"].ToString();
                item.fItemQty = decimal.Parse(dt.Rows[i]["Amount"].ToString());
                item.fItemPrice = decimal.Parse(dt.Rows[i]["Price"].ToString());
                listItems.Add(item);
            }

            dbFunc.CloseConnection(conn);
            conn.Close();

            result.iResultID = (int)WS_ResultID.SUCCESS;
            result.szResultData = JsonConvert.SerializeObject(listItems);

            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Sets new quantities for buffet order lines and then calls
        /// Buffet_SetNoCustomerByBuffetProduct for the transaction. Unlike most methods here, it
        /// returns a plain string: "Success" or the message from that call, not a WS_ResultInfo.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_ChangeBuffetItemQtyV2(int iShopID, int iComputerID, int iStaffID, int iDbTransID, int iDbCompID, string szJSonListBuffetItems, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_ChangeBuffetItemQtyV2 : iShopID={0}, iComputerID={1}, iStaffID={2}, iDbTransID={3}, iDbCompID={4}, szJSonListBuffetItems={5}, szDeviceCode={6}",
                iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, szJSonListBuffetItems, szDeviceCode));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil dbFunc = new POSControl.CDBUtil();

            try
            {
                // Only iOrderID and fItemQty of each deserialized item are used; the transaction
                // and computer come from the method parameters.
                List<Data_OrderDetail> listItems = JsonConvert.DeserializeObject<List<Data_OrderDetail>>(szJSonListBuffetItems);
                foreach (Data_OrderDetail item in listItems)
                {
                    // Each updated line also gets PrintStatus=1. The updates are not wrapped in a
                    // database transaction, so they stay in place even if the later step fails.
                    string szSqlString = "UPDATE OrderDetailFront SET PrintStatus=1, Amount={3} WHERE TransactionID={0} AND ComputerID={1} AND OrderDetailID={2}";
                    szSqlString = String.Format(szSqlString, iDbTransID, iDbCompID, item.iOrderID, item.fItemQty);
                    dbFunc.sqlExecute(szSqlString, conn);
                }

                string szRetMessage = "";
                // This call comes after the update loop, so it runs against the order lines as
                // already changed.
                if (!POSWebManageTransaction.Buffet_SetNoCustomerByBuffetProduct(dbFunc, conn, DateTime.Now, iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, ref szRetMessage))
                {
                    return szRetMessage;
                }

                return "Success";
            }
            finally
            {
                dbFunc.CloseConnection(conn);
                conn.Close();
            }
        }

        /// <summary>
        /// Looks up the license registered for a device UUID in the database reached through
        /// GetCallenorDbConnection. It returns an empty string when that connection is null or when
        /// no license row matches, and otherwise returns a serialized RegisterLicenseInfo.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_GetRegisterLicense(string szDeviceUUID)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_GetRegisterLicense : szDeviceUUID={0}",
                szDeviceUUID));

            MySqlConnection conn = ClassLibPOS.GetCallenorDbConnection();
            POSControl.CDBUtil dbFunc = new POSControl.CDBUtil();
            if (conn == null)
                return "";

            string szSqlString = "SELECT * FROM Job_Module_License_List A " +
                "JOIN Job_Module_List B ON A.JobModuleID=B.JobModuleID " +
                "JOIN Job_Info C ON B.JobID=C.JobID " +
                "JOIN Merchant_Profile D ON C.MerchantID=D.MerchantID " +
                "JOIN Brand_Profile E ON C.BrandID=E.BrandID " +
                "JOIN ProductLevel F ON C.ProductLevelID=F.ProductLevelID " +
                "WHERE A.DeviceUUID='{0}'";
            szSqlString = String.Format(szSqlString, MySqlHelper.EscapeString(szDeviceUUID));

            DataTable dt = dbFunc.List(szSqlString, conn);
            if (dt.Rows.Count == 0)
            {
                dbFunc.CloseConnection(conn);
                conn.Close();
                return "";
            }

            RegisterLicenseInfo info = new RegisterLicenseInfo();
            info.szLicenseCode = dt.Rows[0]["LicenseCode"].ToString();
            info.szDeviceKeyCode = dt.Rows[0]["DeviceKeyCode"].ToString();
            info.szRegisterCode = dt.Rows[0]["RegisterCode"].ToString();
            // Codes and names come from the first row, but iTotalLicense counts every license row
            // joined for this device. For example, three matching rows give 3.
            info.iTotalLicense = dt.Rows.Count;
            info.szMerchantName = (dt.Rows[0]["MerchantName"] == DBNull.Value) ? "" : dt.Rows[0]["MerchantName"].ToString();
            info.szBrandName = (dt.Rows[0]["BrandName"] == DBNull.Value) ? "" : dt.Rows[0]["BrandName"].ToString();
            info.szShopName = (dt.Rows[0]["ProductLevelName"] == DBNull.Value) ? "" : dt.Rows[0]["ProductLevelName"].ToString();
            string szJsonString = JsonConvert.SerializeObject(info);

            dbFunc.CloseConnection(conn);
            conn.Close();

            return szJsonString;
        }

        /// <summary>
        /// Resolves the table's transaction, builds the bill print layout from the shop resource
        /// XML, and returns the print lines in a WS_ResultInfo.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_GetFormatPrintBillDetail(int iShopID, int iComputerID, int iStaffID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_GetFormatPrintBillDetail : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szDeviceCode={4}",
                iShopID, iComputerID, iStaffID, iTableID, szDeviceCode));

            WS_ResultInfo result = new WS_ResultInfo();

            MySql.Data.MySqlClient.MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil dbFunc = new POSControl.CDBUtil();
            try
            {
                Data_TransactionDetail transInfo = new Data_TransactionDetail();
                Data_TableDetail tableInfo = new Data_TableDetail();
                string szRetMessage = "";

                // A return of 0 means the table's transaction was found and transInfo now holds
                // its IDs. Any other value sends back szRetMessage as an ERROR.
                if (POSWebManageTransaction.GetTransactionDetailFromTableID(
                    dbFunc,
                    conn,
                    DateTime.Now,
                    iShopID,
                    iComputerID,
                    iStaffID,
                    iTableID,
                    ref transInfo,
                    ref tableInfo,
                    ref szRetMessage) == 0)
                {
                    // CodeBase is a file URI to the executing assembly. Taking the directory twice
                    // moves from the assembly's folder to its parent, where the Resources folder
                    // is expected.
                    string szApplicationDirPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
                    string szConfigFileName = szApplicationDirPath + "\\Resources\\Shop\\pRoMiSeFrontRes.xml";
                    // The directory string taken from the URI still begins with the file scheme
                    // prefix, so its first six characters are dropped to leave a plain file path.
                    szConfigFileName = szConfigFileName.Remove(0, 6);
                    LogInfo.WriteLogInfo("+ Config FileName : " + szConfigFileName);

                    List<PrintDataListToPrinter_Data> bfPrintList = new List<PrintDataListToPrinter_Data>();
                    int iRet = POSWebManageTransaction.RetrievePrintBillDetailList(
                        dbFunc,
                        conn,
                        DateTime.Now,
                        iShopID,
                        iComputerID,
                        iStaffID,
                        szConfigFileName,
                        transInfo.TransactionID,
                        transInfo.ComputerID,
                        "",
                        null,
                        ref bfPrintList,
                        ref szRetMessage);

                    if (iRet == 0)
                    {
                        result.iResultID = (int)WS_ResultID.SUCCESS;
                        result.szResultData = JsonConvert.SerializeObject(bfPrintList);
                        LogInfo.WriteLogInfo("+ Success Get Format Print Data : TableID=" + transInfo.TableID + "\r\nResult : " + szRetMessage);
                    }
                    else
                    {
                        result.iResultID = (int)WS_ResultID.ERROR;
                        result.szResultData = szRetMessage;
                        LogInfo.WriteLogInfo("- Fail RetrievePrintBillDetailList : " + szRetMessage);
                    }
                }
                else
                {
                    result.iResultID = (int)WS_ResultID.ERROR;
                    result.szResultData = szRetMessage;
                    LogInfo.WriteLogInfo("- Fail RetrievePrintBillDetailList : " + szRetMessage);
                }

                // The table entry is cleared on both result branches. It is not reached when an
                // exception is thrown.
                ClassLibTableTrans.ClearCurrentAccessTable(iTableID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error WebManageTransaction.POSWebManageTransaction.RetrievePrintBillDetailList : " + ex);
                dbFunc.CloseConnection(conn);
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.ToString();
                return JsonConvert.SerializeObject(result);
            }
        }

        /// <summary>
        /// First step of the order-summary print flow. It returns the print job lists for the
        /// table's transaction, together with the group number the client must pass to
        /// WSiOrder_JSON_SuccessPrintOrderSummary once printing is done.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_GetPrintOrderSummaryData(int iShopID, int iComputerID, int iStaffID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_GetPrintOrderSummaryData : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szDeviceCode={4}",
                iShopID, iComputerID, iStaffID, iTableID, szDeviceCode));

            WS_ResultInfo result = new WS_ResultInfo();

            MySql.Data.MySqlClient.MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil dbFunc = new POSControl.CDBUtil();
            try
            {
                Data_TransactionDetail transInfo = new Data_TransactionDetail();
                Data_TableDetail tableInfo = new Data_TableDetail();
                string szRetMessage = "";

                if (POSWebManageTransaction.GetTransactionDetailFromTableID(
                    dbFunc,
                    conn,
                    DateTime.Now,
                    iShopID,
                    iComputerID,
                    iStaffID,
                    iTableID,
                    ref transInfo,
                    ref tableInfo,
                    ref szRetMessage) == 0)
                {
                    string szApplicationDirPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
                    string szConfigFileName = szApplicationDirPath + "\\Resources\\Shop\\pRoMiSeFrontRes.xml";
                    szConfigFileName = szConfigFileName.Remove(0, 6);
                    LogInfo.WriteLogInfo("+ Config FileName : " + szConfigFileName);

                    List<PrintDataListToPrinter_Data>[] orderPrintList = null;
                    string szGroupOfPrintNo = "";
                    int iRet = POSWebManageTransaction.JobOrder_RetrievePrintJobOrderSummaryList(
                        dbFunc,
                        conn,
                        DateTime.Now,
                        iShopID,
                        iComputerID,
                        iStaffID,
                        szConfigFileName,
                        transInfo.TransactionID,
                        transInfo.ComputerID,
                        ref orderPrintList,
                        ref szGroupOfPrintNo,
                        ref szRetMessage);

                    if (iRet == 0)
                    {
                        // An empty list is reported with result code -2 instead of SUCCESS or
                        // ERROR, so the client can tell "nothing to print" apart from a failure.
                        if (orderPrintList.Length == 0)
                        {
                            result.iResultID = -2;
                            result.szResultData = "No found print data.";
                            LogInfo.WriteLogInfo("- Fail - No found print data.");
                        }
                        else
                        {
                            result.iResultID = (int)WS_ResultID.SUCCESS;
                            result.szResultData = JsonConvert.SerializeObject(orderPrintList);
                            // szExtraString carries the print group number back to the client for
                            // the follow-up success call.
                            result.szExtraString = szGroupOfPrintNo;
                            LogInfo.WriteLogInfo("+ Success Get Print Order Summary Data : GroupOfPrintNo=" + szGroupOfPrintNo + "\r\nResult : " + szRetMessage);
                        }
                    }
                    else
                    {
                        result.iResultID = (int)WS_ResultID.ERROR;
                        result.szResultData = szRetMessage;
                        // This branch runs when the summary retrieval returns nonzero, although
                        // the log text names the table lookup.
                        LogInfo.WriteLogInfo("- Fail GetTransactionDetailFromTableID : " + szRetMessage);
                    }
                }
                else
                {
                    result.iResultID = (int)WS_ResultID.ERROR;
                    result.szResultData = szRetMessage;
                    LogInfo.WriteLogInfo("- Fail GetTransactionDetailFromTableID : " + szRetMessage);
                }

                ClassLibTableTrans.ClearCurrentAccessTable(iTableID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error WebManageTransaction.POSWebManageTransaction.JobOrder_RetrievePrintJobOrderSummaryList : " + ex);
                dbFunc.CloseConnection(conn);
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.ToString();
                return JsonConvert.SerializeObject(result);
            }
        }

        /// <summary>
        /// Second step of the order-summary print flow. Given the group number from the data call,
        /// it asks JobOrder_MoveJobOrderSummaryAfterFinishPrint to move that printed summary for
        /// the table's transaction, and it returns an empty SUCCESS result or an ERROR holding the
        /// message.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SuccessPrintOrderSummary(int iShopID, int iComputerID, int iStaffID, int iTableID, string szGroupOfPrintNo, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_SuccessPrintOrderSummary : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szGroupOfPrintNo={4}, szDeviceCode={5}",
                iShopID, iComputerID, iStaffID, iTableID, szGroupOfPrintNo, szDeviceCode));

            WS_ResultInfo result = new WS_ResultInfo();

            MySql.Data.MySqlClient.MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil dbFunc = new POSControl.CDBUtil();
            try
            {
                Data_TransactionDetail transInfo = new Data_TransactionDetail();
                Data_TableDetail tableInfo = new Data_TableDetail();
                string szRetMessage = "";

                if (POSWebManageTransaction.GetTransactionDetailFromTableID(
                    dbFunc,
                    conn,
                    DateTime.Now,
                    iShopID,
                    iComputerID,
                    iStaffID,
                    iTableID,
                    ref transInfo,
                    ref tableInfo,
                    ref szRetMessage) == 0)
                {
                    // The config path is built the same way as in the other print methods: the
                    // assembly's parent folder, the resource XML under it, then the scheme prefix
                    // stripped.
                    string szApplicationDirPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
                    string szConfigFileName = szApplicationDirPath + "\\Resources\\Shop\\pRoMiSeFrontRes.xml";
                    szConfigFileName = szConfigFileName.Remove(0, 6);
                    LogInfo.WriteLogInfo("+ Config FileName : " + szConfigFileName);

                    int iRet = POSWebManageTransaction.JobOrder_MoveJobOrderSummaryAfterFinishPrint(
                        dbFunc,
                        conn,
                        DateTime.Now,
                        iShopID,
                        iComputerID,
                        iStaffID,
                        szConfigFileName,
                        transInfo.TransactionID,
                        transInfo.ComputerID,
                        szGroupOfPrintNo,
                        ref szRetMessage);

                    if (iRet == 0)
                    {
                        result.iResultID = (int)WS_ResultID.SUCCESS;
                        result.szResultData = "";
                        LogInfo.WriteLogInfo("+ Success JobOrder_MoveJobOrderSummaryAfterFinishPrint : TableID=" + transInfo.TableID);
                    }
                    else
                    {
                        result.iResultID = (int)WS_ResultID.ERROR;
                        result.szResultData = szRetMessage;
                        LogInfo.WriteLogInfo("- Fail JobOrder_MoveJobOrderSummaryAfterFinishPrint : " + szRetMessage);
                    }
                }
                else
                {
                    result.iResultID = (int)WS_ResultID.ERROR;
                    result.szResultData = szRetMessage;
                    LogInfo.WriteLogInfo("- Fail GetTransactionDetailFromTableID : " + szRetMessage);
                }

                // The table entry is cleared whether or not the move succeeded, but not when an
                // exception is thrown.
                ClassLibTableTrans.ClearCurrentAccessTable(iTableID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                // As in the other print methods, the catch returns the full exception text and
                // leaves the table entry uncleared.
                LogInfo.WriteLogInfo("- Error WebManageTransaction.POSWebManageTransaction.JobOrder_MoveJobOrderSummaryAfterFinishPrint : " + ex);
                dbFunc.CloseConnection(conn);
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.ToString();
                return JsonConvert.SerializeObject(result);
            }
        }
    }
}
