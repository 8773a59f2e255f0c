/*
 * Exposes ASMX web methods that a point-of-sale client calls to check whether a device is
 * authorized, get registration and license status, read the database server's clock, and download
 * product, menu, shop, table, payment and reason master data as JSON strings. Most methods follow
 * the same pattern. They log the call, open a MySQL connection through
 * ClassLibPOS.GetDatabaseConnection, run ClassLibPOS helpers or CDBUtil.List queries on that
 * connection, collect the resulting DataTables into a named DataSet or a WS_ResultInfo wrapper,
 * serialize with Newtonsoft.Json, and close the connection. Each request opens its own connection
 * and passes it, with a fresh CDBUtil, into every helper it calls. Tables are serialized in the
 * order of their Add calls, so a client that reads them by position depends on that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;
using POSTypeClass;
using WebManageTransaction;
using Newtonsoft.Json;

namespace WebService_mPOS
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class WebService_mPOS : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns a fixed version record as compact JSON. DefaultValueHandling.Ignore drops any
        /// WS_VersionInfo member still at its type default, so unset fields are left out of the
        /// output rather than written as null or zero.
        /// </summary>
        [WebMethod]
        public string WS_JSON_GetVersionInfo()
        {
            WS_VersionInfo objData = new WS_VersionInfo();
            // The numeric WS_Version and the three text fields are set independently, so changing
            // one does not update the others.
            objData.WS_Version = 1.800314;
            objData.szWS_BuildVersion = "Version 1.80.03.14";
            objData.szFrontBuildVersion = "Version 7.0.0.00";
            objData.dtBuildVersion = "2019-03-14 09:00";

            string szData = JsonConvert.SerializeObject(objData, Formatting.None, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
            return szData;
        }

        #region New WebService 897

        /// <summary>
        /// Returns 0 when no ComputerName row joined to ComputerAccess has this device code.
        /// Returns -1 when the shop type assigned to that computer differs from the ShopType of its
        /// ProductLevel. Otherwise it returns the ProductLevelID. Example: ShopTypeForThisComputer
        /// 2 with ProductLevelID 5, where ProductLevel 5 has ShopType 2, returns 5; if that
        /// ShopType were 1 it would return -1.
        /// </summary>
        [WebMethod]
        public int WSmPOS_CheckAuthenShopDevice(string szDeviceCode)
        {
            LogInfo.WriteLogInfo("+ Call Method - WSmPOS_CheckAuthenShopDevice : szDeviceCode=" + szDeviceCode);
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();

            string szSQL = "SELECT * FROM ComputerName A JOIN ComputerAccess B ON A.ComputerID=B.ComputerID WHERE A.DeviceCode='{0}'";
            // The device code is passed through MySqlHelper.EscapeString before it is placed
            // inside the quoted literal of the format string.
            szSQL = string.Format(szSQL, MySqlHelper.EscapeString(szDeviceCode));
            DataTable dt1 = objMySQL.List(szSQL, conn);

            if (dt1.Rows.Count == 0)
            {
                objMySQL.CloseConnection(conn);
                return 0;
            }

            // Only the first joined row is used when several ComputerAccess rows match the device.
            // int.Parse throws if either column holds an empty or non-numeric value.
            int iShopType_ForThisComputer = int.Parse(dt1.Rows[0]["ShopTypeForThisComputer"].ToString());
            int iProductLevel_ID = int.Parse(dt1.Rows[0]["ProductLevelID"].ToString());

            // iProductLevel_ID was already parsed as an int, so concatenating it can only put a
            // number into the SQL text.
            szSQL = "SELECT ShopType FROM ProductLevel WHERE ProductLevelID=" + iProductLevel_ID;
            dt1 = objMySQL.List(szSQL, conn);

            // ShopType is read by position. If no ProductLevel row exists for the id, Rows[0]
            // throws.
            int iShopType = int.Parse(dt1.Rows[0][0].ToString());
            // The connection is closed before the comparison because no further queries are needed
            // on either result path.
            objMySQL.CloseConnection(conn);

            if (iShopType_ForThisComputer != iShopType)
            {
                // Not authen ShopType
                return -1;
            }

            return iProductLevel_ID;
        }

        /// <summary>
        /// Delegates the lookup to ClassLibPOS.GetRegisterServiceUrl using the device, software and
        /// database version strings. It serializes the returned RegisterDevice with default
        /// settings, so, unlike the version info, null and default members are included.
        /// </summary>
        [WebMethod]
        public string WSmPOS_GetRegisterServiceUrl(string szDeviceCode, string szSwVersion, string szDbVersion)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_GetRegisterServiceUrl : szDeviceCode={0}, SoftwareVersion={1}, DatabaseVersion={2}",
                szDeviceCode, szSwVersion, szDbVersion));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();

            RegisterDevice objRegister = ClassLibPOS.GetRegisterServiceUrl(conn, objMySQL, szDeviceCode, szSwVersion, szDbVersion);

            // Both the helper's CloseConnection and MySqlConnection.Close are called. Closing an
            // already closed MySqlConnection has no effect, so the second call is harmless either
            // way.
            objMySQL.CloseConnection(conn);
            conn.Close();

            return JsonConvert.SerializeObject(objRegister);
        }

        [WebMethod]
        public string WSmPOS_UpdateDeviceInfoData(string szDeviceCode, string szJSonDeviceInfo)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_UpdateDeviceInfoData : szDeviceCode={0}, szJSonDeviceInfo={1}",
                szDeviceCode, szJSonDeviceInfo));

            return "";
        }

        /// <summary>
        /// Takes the time from the database server's NOW() rather than the web server's clock, so
        /// every client gets the same reference time from the database.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_GetCurrentServerDateTime()
        {
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            string szSQL = "SELECT NOW() AS CURRENT_DATETIME";
            DataTable dt1 = objMySQL.List(szSQL, conn);

            // The value goes through ToString and Convert.ToDateTime, both using the web server's
            // current culture, so the round trip relies on those two using matching formats.
            DateTime dtCurrentTime = System.Convert.ToDateTime(dt1.Rows[0][0].ToString());

            objMySQL.CloseConnection(conn);
            conn.Close();

            // The invariant culture and a fixed 24-hour pattern always give a 19-character string
            // such as year-month-day hours:minutes:seconds, whatever the server's regional
            // settings.
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
            return dtCurrentTime.ToString("yyyy-MM-dd HH:mm:ss", provider);
        }

        /// <summary>
        /// Wraps the bool from ClassLibPOS.CheckShopLicenseSoftware in a WS_ResultInfo. Success
        /// gives SUCCESS with empty data. Failure gives ERROR with the helper's message, which is
        /// passed back through the ref string.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_CheckLicenseSoftware(int iShopID)
        {

            LogInfo.WriteLogInfo("+ Call Method - WSmPOS_JSON_CheckLicenseSoftware");

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();

            WS_ResultInfo objResult = new WS_ResultInfo();
            try
            {
                // Initialised to an empty string so that a failed check which sets no message
                // still serializes as an empty string rather than null.
                string szErrData = "";
                bool bResult = ClassLibPOS.CheckShopLicenseSoftware(conn, objMySQL, iShopID, ref szErrData);
                if (bResult)
                {
                    objResult.iResultID = (int)WS_ResultID.SUCCESS;
                    objResult.szResultData = "";
                    LogInfo.WriteLogInfo("+ Success Check Shop License");
                }
                else
                {
                    objResult.iResultID = (int)WS_ResultID.ERROR;
                    objResult.szResultData = szErrData;
                    LogInfo.WriteLogInfo("- Fail Check Shop License : " + szErrData);
                }

                objMySQL.CloseConnection(conn);
                conn.Close();

                return JsonConvert.SerializeObject(objResult);
            }
            catch (Exception ex)
            {
                // The full exception text from ToString, including the stack trace, is both logged
                // and returned to the caller in szResultData.
                LogInfo.WriteLogInfo("- Error CheckShopLicenseSoftware : " + ex);
                objResult.iResultID = (int)WS_ResultID.ERROR;
                objResult.szResultData = ex.ToString();
                return JsonConvert.SerializeObject(objResult);
            }
        }

        /// <summary>
        /// Builds a DataSet named ProductData from seven ClassLibPOS helper tables, each queried
        /// with the shop id; the device code is only logged. Json.NET writes a DataSet as an object
        /// with one property per table name. DataSet.Tables.Add throws if two helpers return tables
        /// with the same non-empty name.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadProductData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadProductData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("ProductData");

            DataTable dt = ClassLibPOS.GetProductGroupData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt);

            DataTable dt2 = ClassLibPOS.GetProductDeptData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt2);

            DataTable dt3 = ClassLibPOS.GetProductItemData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt3);

            DataTable dt4 = ClassLibPOS.GetPComponentGroup(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt4);

            DataTable dt5 = ClassLibPOS.GetPComponentSet(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt5);

            DataTable dt6 = ClassLibPOS.GetProductComponent(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt6);

            DataTable dt7 = ClassLibPOS.GetCommentProduct(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt7);

            // The DataSet is serialized before the connection closes. This order does not matter,
            // because every table was fully filled by its helper call.
            string szData = JsonConvert.SerializeObject(ds1);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        /// <summary>
        /// Extends the product download to fifteen tables. It uses the V2 helpers for items,
        /// component groups and components, and adds transaction comments, sale modes, the
        /// question, question group and answer option tables, and two promotion tables.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadProductDataV2(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadProductDataV2 : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("ProductData");

            DataTable dt = ClassLibPOS.GetProductGroupData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt);

            DataTable dt2 = ClassLibPOS.GetProductDeptData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt2);

            DataTable dt3 = ClassLibPOS.GetProductItemDataV2(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt3);

            DataTable dt4 = ClassLibPOS.GetPComponentGroupV2(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt4);

            DataTable dt5 = ClassLibPOS.GetPComponentSet(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt5);

            DataTable dt6 = ClassLibPOS.GetProductComponentV2(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt6);

            DataTable dt7 = ClassLibPOS.GetCommentProduct(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt7);

            DataTable dt8 = ClassLibPOS.GetCommentTransDept(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt8);

            DataTable dt9 = ClassLibPOS.GetCommentTransItem(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt9);

            DataTable dt10 = ClassLibPOS.GetSaleMode(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt10);

            DataTable dt11 = ClassLibPOS.GetQuestionGroup(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt11);

            DataTable dt12 = ClassLibPOS.GetQuestions(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt12);

            DataTable dt13 = ClassLibPOS.GetAnswerOption(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt13);


            // Both variables start as empty tables and are passed by ref. Whatever they refer to
            // after GetPromotionDetail returns is added as the last two tables of the DataSet.
            DataTable dtPromotion = new DataTable();
            DataTable dtPromotionGetFree = new DataTable();

            ClassLibPOS.GetPromotionDetail(conn, objMySQL, iShopID, ref dtPromotion, ref dtPromotionGetFree);
            ds1.Tables.Add(dtPromotion);
            ds1.Tables.Add(dtPromotionGetFree);

            string szData = JsonConvert.SerializeObject(ds1);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        /// <summary>
        /// Returns a DataSet named MenuData with four tables in this order: menu groups,
        /// departments, items and menu comments, all queried by shop id.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadMenuData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadMenuData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("MenuData");

            DataTable dt = ClassLibPOS.GetMenuGroupData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt);

            DataTable dt2 = ClassLibPOS.GetMenuDeptData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt2);

            DataTable dt3 = ClassLibPOS.GetMenuItemData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt3);

            DataTable dt4 = ClassLibPOS.GetMenuCommentData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt4);

            string szData = JsonConvert.SerializeObject(ds1, Formatting.None);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        /// <summary>
        /// Like LoadMenuData, but takes items from GetMenuItemDataV2 and adds a comment-group table
        /// before the comments and a fixed-comment table after them, six tables in all.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadMenuDataV2(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadMenuDataV2 : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("MenuData");

            DataTable dt = ClassLibPOS.GetMenuGroupData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt);

            DataTable dt2 = ClassLibPOS.GetMenuDeptData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt2);

            DataTable dt3 = ClassLibPOS.GetMenuItemDataV2(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt3);

            DataTable dtMenuCommentGroup = ClassLibPOS.GetMenuCommentGroup(conn, objMySQL, iShopID);
            ds1.Tables.Add(dtMenuCommentGroup);

            DataTable dt4 = ClassLibPOS.GetMenuCommentData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt4);

            DataTable dtMenuFixComment = ClassLibPOS.GetMenuFixComment(conn, objMySQL, iShopID);
            ds1.Tables.Add(dtMenuFixComment);

            string szData = JsonConvert.SerializeObject(ds1, Formatting.None);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        /// <summary>
        /// Adds a computer id, so menu groups come from GetMenuGroupDataV2 filtered by both shop
        /// and computer. Comment groups and comments use the V2 helpers; departments, items and
        /// fixed comments use the same helpers as LoadMenuDataV2.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadMenuDataV3(int iShopID, int iComputerID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadMenuDataV3 : iShopID={0}, iComputerID={1}, szDeviceCode={2}", iShopID, iComputerID, szDeviceCode));
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("MenuData");

            DataTable dt = ClassLibPOS.GetMenuGroupDataV2(conn, objMySQL, iShopID, iComputerID);
            ds1.Tables.Add(dt);

            DataTable dt2 = ClassLibPOS.GetMenuDeptData(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt2);

            DataTable dt3 = ClassLibPOS.GetMenuItemDataV2(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt3);

            DataTable dtMenuCommentGroup = ClassLibPOS.GetMenuCommentGroupV2(conn, objMySQL, iShopID);
            ds1.Tables.Add(dtMenuCommentGroup);

            DataTable dt4 = ClassLibPOS.GetMenuCommentDataV2(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt4);

            DataTable dtMenuFixComment = ClassLibPOS.GetMenuFixComment(conn, objMySQL, iShopID);
            ds1.Tables.Add(dtMenuFixComment);

            string szData = JsonConvert.SerializeObject(ds1, Formatting.None);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        /// <summary>
        /// Assembles eighteen tables of shop configuration, covering shop, computer, staff,
        /// permissions, global properties, languages, images, seats, courses, receipt text, banks,
        /// cards, EDC mapping, payment buttons, pay types, cash in/out and program features. Some
        /// tables are queried by shop id and some with no filter.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadShopData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadShopData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("ShopData");

            DataTable dt1 = ClassLibPOS.GetShopInfo(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt1);

            // Passed by ref so that GetComputerInfo can report which computer matched the device
            // code. The value is used only by GetPayTypeFinishWasteInfo further down.
            int ComputerID = 0;
            DataTable dt2 = ClassLibPOS.GetComputerInfo(conn, objMySQL, iShopID, szDeviceCode, ref ComputerID);
            ds1.Tables.Add(dt2);

            DataTable dt3 = ClassLibPOS.GetStaffInfo(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt3);

            DataTable dt5 = ClassLibPOS.GetStaffPermissionInfo(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt5);

            // These helpers take no shop id, so every shop receives the same rows from them.
            DataTable dt6 = ClassLibPOS.GetGlobalProperty(conn, objMySQL);
            ds1.Tables.Add(dt6);


            DataTable dt7 = ClassLibPOS.GetLanguageInfo(conn, objMySQL);
            ds1.Tables.Add(dt7);

            DataTable dt8 = ClassLibPOS.GetWelcomeImage(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt8);

            DataTable dt9 = ClassLibPOS.GetSeatNo(conn, objMySQL);
            ds1.Tables.Add(dt9);

            DataTable dt10 = ClassLibPOS.GetCourseInfo(conn, objMySQL);
            ds1.Tables.Add(dt10);

            DataTable dt11 = ClassLibPOS.GetReceiptHeaderFooter(conn, objMySQL, iShopID);
            ds1.Tables.Add(dt11);

            DataTable dt12 = ClassLibPOS.GetBankInfo(conn, objMySQL);
            ds1.Tables.Add(dt12);

            DataTable dt13 = ClassLibPOS.GetCreditCardTypeInfo(conn, objMySQL);
            ds1.Tables.Add(dt13);

            DataTable dt14 = ClassLibPOS.GetEdcMappingBankDetail(conn, objMySQL);
            ds1.Tables.Add(dt14);

            DataTable dt15 = ClassLibPOS.GetPaymentAmountButton(conn, objMySQL);
            ds1.Tables.Add(dt15);

            DataTable dt16 = ClassLibPOS.GetPayTypeInfo(conn, objMySQL);
            ds1.Tables.Add(dt16);

            DataTable dt17 = ClassLibPOS.GetPayTypeFinishWasteInfo(conn, objMySQL, iShopID, ComputerID);
            ds1.Tables.Add(dt17);

            DataTable dt18 = ClassLibPOS.GetCashInOutInfo(conn, objMySQL);
            ds1.Tables.Add(dt18);

            // Program features use the ComputerID read from the first row of the computer table
            // rather than the ref value. If that table has no rows, Rows[0] throws and no data is
            // returned.
            int iComputerID = int.Parse(dt2.Rows[0]["ComputerID"].ToString());
            DataTable dt19 = ClassLibPOS.GetProgramFeature(conn, objMySQL, iShopID, iComputerID);
            ds1.Tables.Add(dt19);


            string szData = JsonConvert.SerializeObject(ds1);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        #endregion

        #region Rewrite Code

        /// <summary>
        /// Reads mykitchenconfig rows for one shop and computer. The result is a WS_ResultInfo
        /// whose szResultData holds, on success, the table serialized as a JSON string nested
        /// inside the outer JSON, so clients must decode it twice; on failure it holds only the
        /// exception message.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_GetThirdPartyConfig(int iShopID, int iComputerID)
        {
            WS_ResultInfo objResult = new WS_ResultInfo();
            DataTable dt = new DataTable();

            MySqlConnection objMySQLConnection = null;

            try
            {
                objMySQLConnection = ClassLibPOS.GetDatabaseConnection();
                // The ids are bound as command parameters with AddWithValue instead of being
                // formatted into the SQL text.
                string szSQL = @"select * from mykitchenconfig where ShopID=@shopId  and ComputerID=@computerId";
                MySqlCommand cmd = new MySqlCommand(szSQL, objMySQLConnection);
                cmd.Parameters.AddWithValue("@shopId", iShopID);
                cmd.Parameters.AddWithValue("@computerId", iComputerID);

                // ExecuteReader needs an open connection, and this method never opens one, so it
                // relies on GetDatabaseConnection returning it open.
                var reader = cmd.ExecuteReader();
                dt.Load(reader);
                reader.Close();

                objResult.iResultID = (int)WS_ResultID.SUCCESS;
            }
            catch (Exception ex)
            {
                objResult.iResultID = (int)WS_ResultID.ERROR;
                objResult.szResultData = ex.Message;
            }
            finally
            {
                // The finally block closes the connection on both the success and error paths. The
                // null check covers GetDatabaseConnection throwing before the variable is
                // assigned.
                if (objMySQLConnection != null)
                    objMySQLConnection.Close();
            }

            dt.TableName = "MyKitchenConfig";

            // Json.NET writes a DataTable as an array of row objects. The table is serialized only
            // when the query succeeded, so an error result keeps the exception message instead.
            if (objResult.iResultID == (int)WS_ResultID.SUCCESS) objResult.szResultData = JsonConvert.SerializeObject(dt);

            return JsonConvert.SerializeObject(objResult);
        }

        #region V 636
        /// <summary>
        /// Asks POSWebManageTransaction.GetTableList for the tables of a shop as seen by one
        /// computer and staff member at the web server's current time. A return of 0 means success,
        /// and the filled list of Data_TableDetail is serialized into szResultData; any other
        /// return passes the error text back.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadAllTableDataV2(int iShopID, int iComputerID, int iStaffID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadAllTableDataV2 : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            WS_ResultInfo objResult = new WS_ResultInfo();
            try
            {
                string szErrData = "";
                List<Data_TableDetail> lstTable = new List<Data_TableDetail>();
                // The table statuses to request, passed unchanged to GetTableList.
                TableStatus[] iTableStatus_RequestList = new TableStatus[]{
                    TableStatus.Available, TableStatus.WaitOrderForIns, TableStatus.NotAvailable, TableStatus.ChkBillInPOS2, (TableStatus)3, TableStatus.ChkBill };
                int iResult = POSWebManageTransaction.GetTableList(objMySQL, conn, System.DateTime.Now, iShopID, iComputerID, iStaffID, ref lstTable, -1, iTableStatus_RequestList, ref szErrData);
                if (iResult == 0)
                {
                    objResult.iResultID = (int)WS_ResultID.SUCCESS;
                    objResult.szResultData = JsonConvert.SerializeObject(lstTable);
                    // On success the whole serialized table list is written to the log, so the log
                    // entry grows with the number of tables.
                    LogInfo.WriteLogInfo("+ Success GetTableListV2" + objResult.szResultData);
                }
                else
                {
                    objResult.iResultID = (int)WS_ResultID.ERROR;
                    objResult.szResultData = szErrData;
                    LogInfo.WriteLogInfo("- Fail GetTableListV2 : " + szErrData);
                }

                objMySQL.CloseConnection(conn);
                conn.Close();

                return JsonConvert.SerializeObject(objResult);
            }
            catch (Exception ex)
            {
                objMySQL.CloseConnection(conn);
                // Exceptions return ERROR with the full exception text from ToString, as in the
                // license check.
                LogInfo.WriteLogInfo("- Error GetTableListV2 : " + ex);
                objResult.iResultID = (int)WS_ResultID.ERROR;
                objResult.szResultData = ex.ToString();
                return JsonConvert.SerializeObject(objResult);
            }
        }
        #endregion

        /// <summary>
        /// Returns a DataSet named TableData holding the shop's TableZone and TableName tables. It
        /// first looks up a ProductLevel row whose id equals the shop id. Both branches run the
        /// same filters and return the same two tables; the second SELECT differs only in how
        /// columns are qualified.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadAllTableData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadAllTableData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("TableData");

            string szSQL = "SELECT * FROM ProductLevel WHERE ProductLevelID={0}";
            // iShopID is an int, so string.Format can insert only a number into the SQL.
            string szSQL1 = string.Format(szSQL, iShopID);
            DataTable dt1 = objMySQL.List(szSQL1, conn);

            if (dt1.Rows.Count > 0)
            {
                szSQL = "SELECT ZoneID, ZoneName FROM TableZone WHERE Deleted=0 AND ShopID={0}";
                szSQL1 = string.Format(szSQL, iShopID);

                DataTable dt2 = objMySQL.List(szSQL1, conn);
                // Naming the table sets its JSON key, giving output shaped as an object with
                // TableZone and TableName arrays.
                dt2.TableName = "TableZone";
                ds1.Tables.Add(dt2);

                // The join with TableZone drops tables whose zone is deleted. Ordering is always
                // the constant 0, and rows are sorted by zone and then TableNumber.
                szSQL = "SELECT A.TableID, A.ZoneID, A.TableName, A.Capacity, A.STATUS, 0 AS Ordering FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID={0} ORDER BY A.ZoneID, A.TableNumber";
                szSQL1 = string.Format(szSQL, iShopID);

                LogInfo.WriteLogInfo(szSQL1);

                DataTable dt3 = objMySQL.List(szSQL1, conn);
                dt3.TableName = "TableName";
                ds1.Tables.Add(dt3);
            }
            else
            {
                szSQL = "SELECT ZoneID, ZoneName FROM TableZone WHERE Deleted=0 AND ShopID={0}";
                szSQL1 = string.Format(szSQL, iShopID);

                DataTable dt2 = objMySQL.List(szSQL1, conn);
                dt2.TableName = "TableZone";
                ds1.Tables.Add(dt2);

                szSQL = "SELECT TableID, A.ZoneID, TableName, Capacity, STATUS, 0 AS Ordering FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID={0} ORDER BY A.ZoneID, A.TableNumber";
                szSQL1 = string.Format(szSQL, iShopID);

                LogInfo.WriteLogInfo(szSQL1);

                DataTable dt3 = objMySQL.List(szSQL1, conn);
                dt3.TableName = "TableName";
                ds1.Tables.Add(dt3);
            }

            string szData = JsonConvert.SerializeObject(ds1);

            objMySQL.CloseConnection(conn);
            conn.Close();

            LogInfo.WriteLogInfo("+ Success GetTableList");

            return szData;
        }

        /// <summary>
        /// If the shop id matches a ProductLevel row with ShopType 1 and TableType 3, only tables
        /// linked to this device's computer through ComputerAccessTable are returned. Otherwise
        /// every non-deleted table in the shop's non-deleted zones is returned, as in
        /// LoadAllTableData.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadTableData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadTableData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("TableData");

            string szSQL = "SELECT * FROM ProductLevel WHERE ShopType=1 AND TableType=3 AND ProductLevelID={0}";
            string szSQL1 = string.Format(szSQL, iShopID);
            DataTable dt1 = objMySQL.List(szSQL1, conn);

            if (dt1.Rows.Count > 0)
            {
                // The computer id is looked up from the device code only in this branch, because
                // only the ComputerAccessTable filter needs it.
                int ComputerID = ClassLibPOS.GetComputerIDFromDeviceCode(conn, objMySQL, szDeviceCode);

                szSQL = "SELECT ZoneID, ZoneName FROM TableZone WHERE Deleted=0 AND ShopID={0}";
                szSQL1 = string.Format(szSQL, iShopID);

                DataTable dt2 = objMySQL.List(szSQL1, conn);
                dt2.TableName = "TableZone";
                ds1.Tables.Add(dt2);

                // The inner join with ComputerAccessTable drops tables not assigned to the
                // computer. A table with several access rows for the same computer appears once
                // per row. TableID is the last sort key, so tables with equal zone and number come
                // back in a fixed order.
                szSQL = "SELECT A.TableID, A.ZoneID, A.TableName, A.Capacity, A.STATUS, 0 AS Ordering FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID JOIN ComputerAccessTable C ON A.TableID=C.TableID WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID={0} AND C.ComputerID={1} ORDER BY A.ZoneID, A.TableNumber, A.TableID";
                szSQL1 = string.Format(szSQL, iShopID, ComputerID);

                LogInfo.WriteLogInfo(szSQL1);

                DataTable dt3 = objMySQL.List(szSQL1, conn);
                dt3.TableName = "TableName";
                ds1.Tables.Add(dt3);
            }
            else
            {
                szSQL = "SELECT ZoneID, ZoneName FROM TableZone WHERE Deleted=0 AND ShopID={0}";
                szSQL1 = string.Format(szSQL, iShopID);

                DataTable dt2 = objMySQL.List(szSQL1, conn);
                dt2.TableName = "TableZone";
                ds1.Tables.Add(dt2);

                szSQL = "SELECT TableID, A.ZoneID, TableName, Capacity, STATUS, 0 AS Ordering FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID={0} ORDER BY A.ZoneID, A.TableNumber";
                szSQL1 = string.Format(szSQL, iShopID);

                LogInfo.WriteLogInfo(szSQL1);

                DataTable dt3 = objMySQL.List(szSQL1, conn);
                dt3.TableName = "TableName";
                ds1.Tables.Add(dt3);
            }

            string szData = JsonConvert.SerializeObject(ds1);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        /// <summary>
        /// Resolves the computer id from the device code, then returns pay types for that computer
        /// followed by the payment amount buttons. The shop id is only logged here.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadPaymentData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadPaymentData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("PaymentData");

            int ComputerID = ClassLibPOS.GetComputerIDFromDeviceCode(conn, objMySQL, szDeviceCode);

            DataTable dt1 = ClassLibPOS.GetPayTypeInfo(conn, objMySQL, ComputerID);
            ds1.Tables.Add(dt1);

            DataTable dt2 = ClassLibPOS.GetPaymentAmountButton(conn, objMySQL);
            ds1.Tables.Add(dt2);

            string szData = JsonConvert.SerializeObject(ds1);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        /// <summary>
        /// Returns reason groups and then reason details from helpers that take no shop or device
        /// filter. Both parameters are used only in the log line.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadReasonData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadReasonData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("ReasonData");

            DataTable dt1 = ClassLibPOS.GetReasonGroup(conn, objMySQL);
            ds1.Tables.Add(dt1);

            DataTable dt2 = ClassLibPOS.GetReasonDetail(conn, objMySQL);
            ds1.Tables.Add(dt2);

            string szData = JsonConvert.SerializeObject(ds1);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        [WebMethod]
        public string WSmPOS_JSON_LoadPromotionData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadPromotionData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("PromotionData");

            string szData = JsonConvert.SerializeObject(ds1);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        [WebMethod]
        public string WSmPOS_JSON_LoadMemberData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadMemberData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));


            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objMySQL = new CDBUtil();
            DataSet ds1 = new DataSet("MemberData");

            string szData = JsonConvert.SerializeObject(ds1);

            objMySQL.CloseConnection(conn);
            conn.Close();

            return szData;
        }

        #endregion
    }
}
