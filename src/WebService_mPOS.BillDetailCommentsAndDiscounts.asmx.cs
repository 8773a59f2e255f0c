/*
 * Exposes SOAP web methods for a mobile POS client and a kitchen display. Each method follows the
 * same pattern: open a MySQL connection from ClassLibPOS, create a CDBUtil for queries, do its
 * work, close both, and return a JSON string. Read methods copy selected columns from query
 * results into small DataTables or lists before serializing. Write and print methods first resolve
 * the open transaction (transaction ID plus computer ID) for a table and then pass it to
 * POSWebManageTransaction or ClassLibPOS. Most methods wrap their outcome in WS_ResultInfo, a
 * result code plus a data or message string. Some return bare JSON, a plain message or an empty
 * string.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Web.Services;
using WebManageTransaction;
using FrontCenterObjectLib;
using POSControl = POSMySQL.POSControl;
using POSTypeClass;
using pRoMiSeProgramProperty;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using pRoMiSeUtil;
using Ionic.Zip;
using AMS.Profile;


namespace WebService_mPOS
{
    public partial class WebService_mPOS : System.Web.Services.WebService
    {

        #region 09-11-2015 Start for use new POSWebtransaction call."111"

        // Return staff's permission.
        [WebMethod]
        public String WSiOrder_JSON_GetStaffPermission(int iShopID, int iStaffID, string szDeviceCode)
        {
            // The log label differs from the method name, so search the log for
            // "CheckStaffPermission" when tracing calls to this method.
            LogInfo.WriteLogInfo(String.Format("+ WSiOrder_JSON_CheckStaffPermission : ShopID={0}, StaffID={1}, szDeviceCode={2}", iShopID, iStaffID, szDeviceCode));

            // The connection and CDBUtil are created per call and closed at the end. No try/catch
            // surrounds this method, so an exception from the query leaves the close calls
            // unreached.
            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();

            // Output table with only the two ID columns, so the JSON exposes nothing else from the
            // joined Staffs row.
            DataTable dataStaffPermission = new DataTable("StaffPermission");
            dataStaffPermission.Columns.Add("StaffRoleID", typeof(int));
            dataStaffPermission.Columns.Add("PermissionItemID", typeof(int));

            // The join matches the staff's role to its permission rows, and only a staff with
            // Deleted=0 and Activated=1 yields rows. GROUP BY on role and permission collapses
            // duplicate pairs into one row, so each permission item appears once. An inactive or
            // unknown staff ID gives an empty table, which serializes to "[]".
            string szSqlStaffPermission = "SELECT * FROM StaffPermission A JOIN Staffs B ON A.StaffRoleID=B.StaffRoleID " +
                 "WHERE B.Deleted=0 AND B.Activated=1 AND B.StaffID={0} GROUP BY A.StaffRoleID, A.PermissionItemID ORDER BY A.StaffRoleID, A.PermissionItemID";

            string szStaffPermission = String.Format(szSqlStaffPermission, iStaffID);
            DataTable dtStaffPermission = dbUtil.List(szStaffPermission, myConn);

            // Add data
            for (int index = 0; index < dtStaffPermission.Rows.Count; index++)
            {
                DataRow newRow = dataStaffPermission.NewRow();
                newRow["StaffRoleID"] = dtStaffPermission.Rows[index]["StaffRoleID"];
                newRow["PermissionItemID"] = dtStaffPermission.Rows[index]["PermissionItemID"];
                dataStaffPermission.Rows.Add(newRow);
            }
            // Encode to JSon
            dataStaffPermission.TableName = "StaffPermission";

            // Newtonsoft serializes a DataTable as an array of row objects, e.g.
            // [{"StaffRoleID":3,"PermissionItemID":12}], so the client receives this array
            // directly, not a WS_ResultInfo wrapper.
            String szData = Newtonsoft.Json.JsonConvert.SerializeObject(dataStaffPermission);
            dbUtil.CloseConnection(myConn);
            myConn.Close();
            return szData;
        }


        // Return printers for print bill detail.
        [WebMethod]
        public String WSiOrder_JSON_GetPrinterForPrintBillDetail(int iShopID, int iStaffID, string szDeviceCode)
        {
            // The method name is read by reflection, so the log label follows the method if it is
            // renamed.
            LogInfo.WriteLogInfo(String.Format("+ " + MethodInfo.GetCurrentMethod().Name + " : ShopID={0}, StaffID={1}, szDeviceCode={2}", iShopID, iStaffID, szDeviceCode));

            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();

            //Build list of printer for print bill detail
            DataTable dtPrinterForPrintBillDetail = new DataTable("PrinterLongBill");
            dtPrinterForPrintBillDetail.Columns.Add("PrinterID", typeof(int));
            dtPrinterForPrintBillDetail.Columns.Add("PrinterName", typeof(string));

            // Only non-deleted printers whose type is the long-bill printer type are listed. The
            // query string has no {0} placeholder, so the String.Format below returns it unchanged
            // and iStaffID has no effect on the result.
            string szSqlPrinterForPrintBillDetail = "SELECT * FROM Printers WHERE Deleted=0 AND PrinterTypeID="+ (int)PrinterPropertyType.LongBillPrinterType;	//PrintBillDetail

            string szPrinterForPrintBillDetail = String.Format(szSqlPrinterForPrintBillDetail, iStaffID);
            DataTable dtPrinters = dbUtil.List(szPrinterForPrintBillDetail, myConn);

            // Add data
            for (int index = 0; index < dtPrinters.Rows.Count; index++)
            {
                // Only PrinterID and PrinterName are copied; the client uses PrinterID as
                // iPrinterID in the print methods below.
                DataRow newRow = dtPrinterForPrintBillDetail.NewRow();
                newRow["PrinterID"] = dtPrinters.Rows[index]["PrinterID"];
                newRow["PrinterName"] = dtPrinters.Rows[index]["PrinterName"];
                dtPrinterForPrintBillDetail.Rows.Add(newRow);
            }

            // Encode to JSon
            dtPrinterForPrintBillDetail.TableName = "PrinterLongBill";

            // Returned as a bare JSON array of {PrinterID, PrinterName} objects, or "[]" when no
            // printer matches.
            String szData = Newtonsoft.Json.JsonConvert.SerializeObject(dtPrinterForPrintBillDetail);
            dbUtil.CloseConnection(myConn);
            myConn.Close();
            return szData;
        }


        // Send transaction bill detail to print from db transID and db compID.
        [WebMethod]
        public String WSiOrder_JSON_PrintTransactionBillDetailToPrinter(int iShopID, int iComputerID, int iStaffID, int iDbTransID, int iDbCompID,
            int iPrinterID, string szDeviceCode)
        {
            // The caller supplies the stored transaction directly as the pair
            // iDbTransID/iDbCompID. iComputerID is the requesting device's computer, and both are
            // passed on separately.
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_PrintTransactionBillDetailToPrinter : iShopID={0}, iComputerID={1}, iStaffID={2}, iDbTransID={3}, iDbCompID={4}, iPrinterID={5}, szDeviceCode={6}"
                    , iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, iPrinterID, szDeviceCode));

            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();
            WS_ResultInfo ResultInfo = new WS_ResultInfo();
            try
            {
                string pszMsg = "";
                string pathNameShop = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
                string fileNameLanguageShopName = pathNameShop + "\\Resources\\Shop\\pRoMiSeFrontRes.xml";
                fileNameLanguageShopName = fileNameLanguageShopName.Remove(0, 6);
                LogInfo.WriteLogInfo("+ Config FileName : " + fileNameLanguageShopName);

                //    Check authorize for print bill detail 
                int iResult = POSWebManageTransaction.CheckAuthorizeForPrintBillDetail(dbUtil, myConn, DateTime.Now, iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, ref pszMsg);
                if (iResult == (int)POS_ERROR_CHECK.OK)
                {

                    // SUCCESS is set before printing and keeps the authorization message. A failed
                    // print then overwrites both the code and the data with the print error.
                    ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    ResultInfo.szResultData = pszMsg;
                    LogInfo.WriteLogInfo("+ Success CheckAuthorizeForPrintBillDetail : DbTransID=" + iDbTransID + ", iDbCompID=" + iDbCompID);

                    //    Call method in ClassLibPOS
                    string pszErrMsg = "";

                    // Printing is delegated to ClassLibPOS with the chosen printer. A false return
                    // yields ERROR with the message from pszErrMsg. Either way the connection is
                    // closed below and a serialized WS_ResultInfo is returned.
                    if (!ClassLibPOS.SendTableToPrintLongBill(iShopID, iComputerID, iDbTransID, iDbCompID, iStaffID, iPrinterID, ref pszErrMsg))
                    {
                        ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                        ResultInfo.szResultData = pszErrMsg;
                    }
                    LogInfo.WriteLogInfo("+ End send to print");
                }
                else
                {
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    ResultInfo.szResultData = pszMsg;
                    LogInfo.WriteLogInfo("- Fail Send Print Long Bill : Return Code = " + iResult + ", " + pszMsg);
                }

                dbUtil.CloseConnection(myConn);
                myConn.Close();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);

            }
            catch (Exception ex)
            {
                // Any exception, including one from authorization or printing, becomes an ERROR
                // result whose data holds the full exception text. The connection is still closed
                // before the result is returned.
                LogInfo.WriteLogInfo("- Error WebManageTransaction.POSWebManageTransaction.PrintBillDetail : " + ex);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = ex.ToString();
                dbUtil.CloseConnection(myConn);
                myConn.Close();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
            }

        }


        // Send transaction bill detail to print from tableID.
        [WebMethod]
        public String WSiOrder_JSON_PrintTransactionBillDetailFromTableIDToPrinter(int iShopID, int iComputerID, int iStaffID, int iTableID, int iPrinterID, string szDeviceCode)
        {
            // The log label names the sibling method, so both print paths write the same prefix.
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_PrintTransactionBillDetailToPrinter : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, iPrinterID={4}, szDeviceCode={5}", iShopID, iComputerID, iStaffID, iTableID, iPrinterID, szDeviceCode));

            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();
            WS_ResultInfo ResultInfo = new WS_ResultInfo();
            // iDbCompID starts as the caller's computer ID and iDbTransID as 0. The lookup
            // overwrites them through ref when the table has a transaction, so a still-zero
            // iDbTransID means none was found.
            int iDbTransID = 0;
            int iDbCompID = iComputerID;
            // The lookup runs outside the try block, so an exception here propagates out of the
            // web method instead of becoming an ERROR result.
            ClassLibPOS.GetTransactionIDFromTableID(myConn, dbUtil, iTableID, DateTime.Now, ref iDbTransID, ref iDbCompID);
            if (iDbTransID > 0)
            {
                // From here the steps mirror WSiOrder_JSON_PrintTransactionBillDetailToPrinter,
                // using the transaction resolved from the table. Unlike that method, all branches
                // fall through to one return at the end.
                try
                {
                    string pszMsg = "";
                    string pathNameShop = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
                    string fileNameLanguageShopName = pathNameShop + "\\Resources\\Shop\\pRoMiSeFrontRes.xml";
                    fileNameLanguageShopName = fileNameLanguageShopName.Remove(0, 6);
                    LogInfo.WriteLogInfo("+ Config FileName : " + fileNameLanguageShopName);

                    //    Check authorize for print bill detail 
                    int iResult = POSWebManageTransaction.CheckAuthorizeForPrintBillDetail(dbUtil, myConn, DateTime.Now, iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, ref pszMsg);
                    if (iResult == (int)POS_ERROR_CHECK.OK)
                    {

                        ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                        ResultInfo.szResultData = pszMsg;
                        LogInfo.WriteLogInfo("+ Success CheckAuthorizeForPrintBillDetail : DbTransID=" + iDbTransID + ", iDbCompID=" + iDbCompID);

                        //    Call method in ClassLibPOS
                        string pszErrMsg = "";

                        if (!ClassLibPOS.SendTableToPrintLongBill(iShopID, iComputerID, iDbTransID, iDbCompID, iStaffID, iPrinterID, ref pszErrMsg))
                        {
                            ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                            ResultInfo.szResultData = pszErrMsg;
                        }
                        LogInfo.WriteLogInfo("+ End send to print");
                    }
                    else
                    {
                        ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                        ResultInfo.szResultData = pszMsg;
                        LogInfo.WriteLogInfo("- Fail Send Print Long Bill : Return Code = " + iResult + ", " + pszMsg);
                    }

                    dbUtil.CloseConnection(myConn);
                    myConn.Close();


                }
                catch (Exception ex)
                {
                    LogInfo.WriteLogInfo("- Error WebManageTransaction.POSWebManageTransaction.PrintBillDetail : " + ex);
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    ResultInfo.szResultData = ex.ToString();
                    dbUtil.CloseConnection(myConn);
                    myConn.Close();

                }
            }
            else
            {
                // With no transaction on the table, nothing is authorized or printed, and the
                // error text names the table ID.
                dbUtil.CloseConnection(myConn);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = "Not found transactionId from table " + iTableID;
            }
            // Single return point for all three outcomes: printed, failed or not found.
            return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);

        }


        /// <summary>
        /// Builds the take-away tile list for the kitchen display. In the same call it marks
        /// long-running New or Preparing tickets as finished, and the result is wrapped in
        /// WS_ResultInfo.
        /// </summary>
        [WebMethod]
        public String WSiKDS_JSON_GetTakeAwayDisplayData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_GetTakeAwayDisplayData : iShopID={0}, szDeviceCode={1}",
                iShopID, szDeviceCode));
            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();
            WS_ResultInfo ResultInfo = new WS_ResultInfo();
            try
            {
                // Reads how many minutes a finished ticket stays on screen, from the setting row
                // for SaleMode=2. If that row is missing, Rows[0] throws and the catch returns an
                // ERROR result.
                string szSql = "Select DisplayTimeInScreenAfterFinish From KDS_SaleModePropertySetting Where SaleMode=2";
                DataTable dt = dbUtil.List(szSql, myConn);
                int iTimeShowTile = int.Parse(dt.Rows[0][0].ToString());

                // Tickets are filtered by the shop's current sale date, not the calendar date.
                DateTime dtCurrent = ClassLibPOS.GetCurrentSaleDate(myConn, dbUtil, iShopID);

                // The status join supplies the display name for each ticket. A ticket qualifies if
                // it is unfinished (FinishDateTime NULL) or finished no earlier than the cutoff,
                // and results are ordered oldest start first.
                szSql = "SELECT kt.*, ks.DisplayName as StatusDisplayName FROM KDSTransactionDetailFront kt, KDSStatus ks " +
                                    " WHERE ShopID={0} AND SaleDate={1} AND kt.KDSStatus = ks.KDSStatusID AND kt.KDSStatus IN (0,1,2) " +
                                    "AND (kt.FinishDateTime IS NULL OR kt.FinishDateTime >= {2}) ORDER BY StartDateTime";

                // The cutoff is now minus the display minutes. For example, with a setting of 5 at
                // 12:00:00, tickets finished at 11:55:00 or later are still returned, while a
                // ticket finished at 11:54:59 drops off.
                szSql = String.Format(szSql, iShopID, POSFuncLib.FormatDate(dtCurrent), POSFuncLib.FormatDateTime(DateTime.Now.AddMinutes(-iTimeShowTile)));
                // The fully formatted SQL is logged so the exact sale date and cutoff can be
                // checked.
                LogInfo.WriteLogInfo(szSql);
                dt = dbUtil.List(szSql, myConn);

                List<KDS_DisplayData> lsDisplayData = new List<KDS_DisplayData>();
                for (int index = 0; index < dt.Rows.Count; index++)
                {
                    KDS_DisplayData item = new KDS_DisplayData();
                    // Nullable text columns map to "" instead of null, so each tile has every
                    // string field set.
                    item.szTransName = dt.Rows[index]["TransactionName"] == DBNull.Value ? "" : dt.Rows[index]["TransactionName"].ToString();
                    item.szQueueName = dt.Rows[index]["QueueName"] == DBNull.Value ? "" : dt.Rows[index]["QueueName"].ToString();
                    item.iKdsStatusID = int.Parse(dt.Rows[index]["KdsStatus"].ToString());
                    item.szKdsStatusName = dt.Rows[index]["StatusDisplayName"] == DBNull.Value ? "" : dt.Rows[index]["StatusDisplayName"].ToString();
                    // The finish time is reformatted as day-month-year with a 24-hour clock, or ""
                    // for an unfinished ticket.
                    item.szFinishDateTime = dt.Rows[index]["FinishDateTime"] == DBNull.Value ? "" : (Convert.ToDateTime(dt.Rows[index]["FinishDateTime"].ToString()).ToString("dd-MM-yyyy HH:mm:ss"));
                    // The same display-minutes setting is copied onto every tile.
                    item.iMinuteTimeAfterPickup = iTimeShowTile;
                    DateTime dtCount = Convert.ToDateTime(dt.Rows[index]["StartDateTime"].ToString());
                    // Despite its name, szStartDateTime holds the elapsed time since the start as
                    // mm:ss. Only the Minutes and Seconds components are used, so hours drop out.
                    // For example, 1 h 15 min 5 s shows as "15:05", and 8 min 3 s shows as
                    // "08:03".
                    TimeSpan ts = DateTime.Now.Subtract(dtCount);
                    item.szStartDateTime = ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
                    lsDisplayData.Add(item);

                }

                // This second pass runs after the tile list is built. Tickets finished here are
                // therefore still returned with their earlier status in this response, and only
                // later calls see them as finished.
                for (int index = 0; index < dt.Rows.Count; index++)
                {
                    int iKdsStatusID = int.Parse(dt.Rows[index]["KdsStatus"].ToString());
                    if (iKdsStatusID == (int)KDSStatusID.New || iKdsStatusID == (int)KDSStatusID.Preparing)
                    {
                        DateTime dtCount = Convert.ToDateTime(dt.Rows[index]["StartDateTime"].ToString());
                        TimeSpan ts = DateTime.Now.Subtract(dtCount);
                        // A New or Preparing ticket that started more than 30 minutes ago is set
                        // to Finish with the current time. A ticket at exactly 30 minutes is left
                        // as it is. The update is keyed by TransactionID and ComputerID from the
                        // row.
                        if (ts.TotalMinutes > 30)
                        {//finish automatic
                            int iTransactionID = int.Parse(dt.Rows[index]["TransactionID"].ToString());
                            int iComputerID = int.Parse(dt.Rows[index]["ComputerID"].ToString());
                            szSql = "UPDATE KDSTransactionDetailFront SET KdsStatus=" + (int)KDSStatusID.Finish + ", FinishStaffID=2, FinishDateTime={2} " +
                                    " WHERE TransactionID={0} AND ComputerID={1}";
                            szSql = string.Format(szSql, iTransactionID, iComputerID, POSFuncLib.FormatDateTime(DateTime.Now));
                            dbUtil.sqlExecute(szSql, myConn);
                        }
                    }
                }

                // The tile list is serialized into szResultData, so the client decodes JSON twice:
                // first the wrapper, then the list.
                ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                ResultInfo.szResultData = Newtonsoft.Json.JsonConvert.SerializeObject(lsDisplayData);
                dbUtil.CloseConnection(myConn);
                myConn.Close();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
            }
            catch (Exception ex)
            {
                // Any failure, including the missing setting row or an unparsable KdsStatus,
                // returns ERROR with only the exception message, not the stack trace.
                dbUtil.CloseConnection(myConn);
                myConn.Close();
                LogInfo.WriteLogInfo("- Error!..." + ex);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = ex.Message;
                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);

            }
        }

        // Load comment transaction.
        [WebMethod]
        public String WSiOrder_JSON_LoadCommentTransaction(int iShopID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ " + MethodInfo.GetCurrentMethod().Name + " : ShopID={0}, TableID={1}, szDeviceCode={2}", iShopID, iTableID, szDeviceCode));

            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();

            // DateTime.MinValue signals that the shop has no open sale date. The method then
            // returns the plain message text, not JSON, so callers must handle a non-JSON reply.
            DateTime dtSaleDate = ClassLibPOS.GetCurrentSaleDate(myConn, dbUtil, iShopID);
            if (dtSaleDate == DateTime.MinValue)
            {
                string resultMessage = "- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)";
                LogInfo.WriteLogInfo(resultMessage);
                dbUtil.CloseConnection(myConn);
                myConn.Close();
                return resultMessage;
            }
            try
            {
                int iDbTransID = 0;
                int iDbCompID = 0;
                String szRtnMessage = "";
                // The table's open transaction is resolved into iDbTransID/iDbCompID. The error
                // code is not checked here, so if no transaction is found the IDs stay 0 and the
                // query below uses them as they are.
                int iError = POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID
                    (dbUtil, myConn, iShopID, iTableID, ref iDbTransID, ref iDbCompID, ref szRtnMessage);

                // Comments are order lines, so each row's product columns are relabeled as comment
                // item ID, code and name for the client.
                DataTable dataCmtTrans = new DataTable("OrderCommentTrans");
                dataCmtTrans.Columns.Add("CommentItemID", typeof(int));
                dataCmtTrans.Columns.Add("CommentItemCode", typeof(string));
                dataCmtTrans.Columns.Add("CommentItemName", typeof(string));

                // Selects the transaction's order lines that have an OrderStatusID below 99 and
                // are of the detail product-set type. The same type is written by
                // WSiOrder_JSON_SendCommentTransaction, so comments sent there appear here. The
                // product join supplies the code and name.
                string szSql = "SELECT * FROM OrderDetailFront A JOIN Products B ON A.ProductID=B.ProductID " +
                                "WHERE A.TransactionID={0} AND A.ComputerID={1} AND OrderStatusID<99 AND A.ProductSetType=" + (int)ProductSetType.ProductSetType_Detail;

                string szCmtTrans = String.Format(szSql, iDbTransID, iDbCompID);
                DataTable dtCmtTrans = dbUtil.List(szCmtTrans, myConn);

                // Add data
                for (int index = 0; index < dtCmtTrans.Rows.Count; index++)
                {
                    DataRow newRow = dataCmtTrans.NewRow();
                    newRow["CommentItemID"] = dtCmtTrans.Rows[index]["ProductID"];
                    newRow["CommentItemCode"] = dtCmtTrans.Rows[index]["ProductCode"];
                    newRow["CommentItemName"] = dtCmtTrans.Rows[index]["ProductName"];
                    dataCmtTrans.Rows.Add(newRow);
                }
                // Encode to JSon
                dataCmtTrans.TableName = "OrderCommentTrans";
                // A bare JSON array of comment items is returned. The catch below returns an empty
                // string, so this method has three reply shapes: array, plain message or "".
                String szData = Newtonsoft.Json.JsonConvert.SerializeObject(dataCmtTrans);
                dbUtil.CloseConnection(myConn);
                myConn.Close();
                return szData;

            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(myConn);
                myConn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);
                return "";
            }

        }

        /// <summary>
        /// Adds the client's comment items to the table's open transaction as new order lines, each
        /// with a matching comment-link row, and then sends the transaction to the print manager.
        /// </summary>
        [WebMethod]
        public String WSiOrder_JSON_SendCommentTransaction(int iShopID, int iComputerID, int iStaffID, int iTableID, string szDeviceCode, string szJSon_OrderCmtTransData)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_SendCommentTransaction : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szDeviceCode={4}, szJSonData={5}",
                                                                                iShopID, iComputerID, iStaffID, iTableID, szDeviceCode, szJSon_OrderCmtTransData));

            WS_ResultInfo ResultInfo = new WS_ResultInfo();
            List<POSData_CommentInfo> lstCommentInfo = new List<POSData_CommentInfo>();

            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();

            string szMsg = "";
            // The table is checked for access by another computer before anything is parsed or
            // written. A non-negative result is treated as a refusal, and its message is returned
            // as ERROR.
            int iOut = ClassLibPOS.CheckTableAccessComputer(myConn, dbUtil, iTableID, ref szMsg);
            if (iOut >= 0)
            {
                dbUtil.CloseConnection(myConn);
                myConn.Close();
                LogInfo.WriteLogInfo(szMsg);

                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = szMsg;

                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
            }

            try
            {
                // The payload must be a JSON array of POSData_CommentInfo; only iCommentID is read
                // from each entry. Malformed JSON throws and is turned into an ERROR result by the
                // catch.
                lstCommentInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<List<POSData_CommentInfo>>(szJSon_OrderCmtTransData);

                string szMessage = "";
                int iDbTransID = 0;
                int iDbCompID = 0;
                String szRtnMessage = "";
                String szSql = "";
                // A nonzero code means no usable open transaction for the table. Its message is
                // returned before any insert runs.
                int iError = POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbUtil, myConn, iShopID, iTableID, ref iDbTransID, ref iDbCompID, ref szRtnMessage);
                if (iError != 0)
                {
                    dbUtil.CloseConnection(myConn);
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    ResultInfo.szResultData = szRtnMessage;
                    return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
                }

                // Each comment becomes an order line with Amount 1 and print status NotPrinted,
                // recording the ordering staff, computer and table.
                String szInsertOrderDetailFront = "INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, ProductSetType, Amount, "
                                                + "OrderStaffID, OrderComputerID, OrderTableID, PrintStatus) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9})";

                // ProductCode is the only quoted value in this template; it receives the escaped
                // code below.
                String szInsertCommentLinkFront = "INSERT INTO OrderCommentLinkFront (TransactionID, ComputerID, OrderDetailID, ProductID, ProductCode, Amount, ProductSetType, ShopID) " +
                                                    "VALUES ({0}, {1}, {2}, {3}, '{4}', {5}, {6}, {7})";

                // New lines take IDs following the transaction's current maximum OrderDetailID.
                // For example, with a maximum of 7, three comments get 8, 9 and 10, and each link
                // row reuses the ID of its order line.
                int iMax = ClassLibPOS.GetMaxOrderDetailID(myConn, dbUtil, iDbTransID, iDbCompID) + 1;
                foreach (POSData_CommentInfo cmtInfo in lstCommentInfo)
                {
                    szSql = String.Format(szInsertOrderDetailFront, iMax, iDbTransID, iDbCompID, cmtInfo.iCommentID, (int)ProductSetType.ProductSetType_Detail,
                                                            1, iStaffID, iComputerID, iTableID, (int)OrderPrintStatus.OrderPrintStatus_NotPrinted);

                    LogInfo.WriteLogInfo(szSql);
                    // Statements execute one by one without a transaction, so a failure partway
                    // leaves the earlier comments inserted.
                    dbUtil.sqlExecute(szSql, myConn);

                    string productCode = ClassLibPOS.GetProductCodeFromProductID(myConn, dbUtil, cmtInfo.iCommentID);

                    // A null product code is stored as an empty string. The code is escaped with
                    // MySqlHelper because it sits inside single quotes.
                    szSql = String.Format(szInsertCommentLinkFront, iDbTransID, iDbCompID, iMax, cmtInfo.iCommentID, MySqlHelper.EscapeString(productCode ?? ""), 1, (int)ProductSetType.ProductSetType_Detail, iShopID);

                    LogInfo.WriteLogInfo(szSql);
                    dbUtil.sqlExecute(szSql, myConn);

                    // Increments the ID so the next comment gets the next OrderDetailID.
                    iMax++;
                }

                // Printing runs after all inserts, so the print manager sees every new comment.
                // Its message in szMessage is not included in the result.
                ClassLibPOS.SendToPrintManager(iComputerID, iTableID, iDbTransID, iDbCompID, iStaffID, ref szMessage);

                dbUtil.CloseConnection(myConn);
                myConn.Close();

                // On success szResultData is left at its default; the client only checks
                // iResultID.
                ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;

                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(myConn);
                myConn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);

                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = ex.ToString();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
            }

        }

        #endregion 09-11-2015 End for use new POSWebtransaction call."111"

        #region 10-30-2015 Start for use new POSWebtransaction call."111"


        // List button discount data by shopID, computerID, staffID.
        [WebMethod]
        public String WSiOrder_JSON_ListButtonDiscountItemsV0(int iShopID, int iComputerID, int iStaffID, string szDeviceCode)
        {
            // The log label says ListDiscountItems, and both discount-list methods share that
            // label, so the logged parameters tell them apart.
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_ListDiscountItems : iShopID={0}, iComputerID={1}, iStaffID={2}, szDeviceCode={3}",
                iShopID, iComputerID, iStaffID, szDeviceCode));

            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();
            string szMsg = "";
            WS_ResultInfo ResultInfo = new WS_ResultInfo();
            List<Data_DiscountButtonForMobilePOS> lstDataDiscountBtn = new List<Data_DiscountButtonForMobilePOS>();
            try
            {
                // Discount buttons are listed for today's date, the computer and the staff,
                // without reference to any transaction. The return code is not checked, so the
                // result is SUCCESS whenever no exception is thrown.
                int iError = POSWebManageTransaction.GetDiscountButtonList(dbUtil, myConn, DateTime.Today, iShopID, iComputerID, iStaffID, ref lstDataDiscountBtn, ref szMsg);

                ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                // The button list is serialized into szResultData, so the client decodes the
                // wrapper first and then the list.
                ResultInfo.szResultData = Newtonsoft.Json.JsonConvert.SerializeObject(lstDataDiscountBtn);

                dbUtil.CloseConnection(myConn);
                myConn.Close();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(myConn);
                myConn.Close();
                LogInfo.WriteLogInfo("- Error!..." + ex);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = ex.Message;
                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);

            }

        }
        // List button discount data by shopID, computerID, staffID for a transaction.
        [WebMethod]
        public String WSiOrder_JSON_ListButtonDiscountItems(int iShopID, int iComputerID, int iStaffID, int iDbTransID, int iDbCompID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_ListDiscountItems : iShopID={0}, iComputerID={1}, iStaffID={2}, iDbTransID={3}, iDbCompID={4}, szDeviceCode={5}",
                iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, szDeviceCode));

            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();
            string szMsg = "";
            WS_ResultInfo ResultInfo = new WS_ResultInfo();
            List<Data_DiscountButtonForMobilePOS> lstDataDiscountBtn = new List<Data_DiscountButtonForMobilePOS>();
            try
            {
                // Same as WSiOrder_JSON_ListButtonDiscountItemsV0, but the button list is computed
                // for the given stored transaction (iDbTransID/iDbCompID). Again the return code
                // is not checked.
                int iError = POSWebManageTransaction.GetDiscountButtonListForTransaction(dbUtil, myConn, DateTime.Today, iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, ref lstDataDiscountBtn, ref szMsg);

                ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                ResultInfo.szResultData = Newtonsoft.Json.JsonConvert.SerializeObject(lstDataDiscountBtn);

                dbUtil.CloseConnection(myConn);
                myConn.Close();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(myConn);
                myConn.Close();
                LogInfo.WriteLogInfo("- Error!..." + ex);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = ex.Message;
                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);

            }

        }


        // Apply promotion discount.
        [WebMethod]
        public String WSiOrder_JSON_ApplyDiscountWithTransaction(int iShopID, int iComputerID, int iStaffID, int iTableID,
            String szListPromotionID, String szListItemRefNo, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_ApplyDiscountWithTransaction : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, " +
                                                                    "szListPromotionID={4}, szListItemRefNo={5}, szDeviceCode={6}", iShopID, iComputerID, iStaffID, iTableID,
                                                                    szListPromotionID, szListItemRefNo, szDeviceCode));

            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();
            string szMsg = "";
            WS_ResultInfo ResultInfo = new WS_ResultInfo();
            string szMessage = "";
            // The same table-access check as the comment sender: a non-negative result aborts with
            // that message before any discount work.
            int iResult = ClassLibPOS.CheckTableAccessComputer(myConn, dbUtil, iTableID, ref szMessage); 
            if (iResult >= 0)
            {
                dbUtil.CloseConnection(myConn);
                myConn.Close();
                LogInfo.WriteLogInfo(szMessage);

                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = szMessage;

                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
            }

            // Promotion IDs arrive as a bracketed comma list. For example, "[3,5]" becomes "3,5"
            // and then {3, 5}. An entry that does not parse becomes 0, because TryParse sets its
            // out value to 0 on failure. An empty list ("[]" or "") becomes null.
            szListPromotionID = szListPromotionID.Replace("[", "").Replace("]", "");
            int[] iListPromotionID;
            if(szListPromotionID == "") iListPromotionID = null;
            else
            {
                string[] szListDiscID = szListPromotionID.Split(',');
                iListPromotionID =  new int[szListDiscID.Length];
                int iCount = 0;
                foreach (string discStr in szListDiscID)
                {
                    int iDiscID = 0;
                    int.TryParse(discStr, out iDiscID);
                    iListPromotionID[iCount] = iDiscID;
                    iCount++;
                }
            }

            // Item reference numbers are split the same way but kept as strings: "[R1,R2]" gives
            // {"R1","R2"}, and an empty list gives null.
            szListItemRefNo = szListItemRefNo.Replace("[", "").Replace("]", "");
            String[] szListItem;
            if (szListItemRefNo == "") szListItem = null;
            else
            {
                szListItem = szListItemRefNo.Split(',');
            }
              

            try
            {
                int iDbTransID = 0;
                int iDbCompID = 0;
                String szRtnMessage = "";
                Data_TransactionDetail pDataTransDetail = new Data_TransactionDetail();
                Data_TableDetail pDataTableDetail = new Data_TableDetail();

                // Resolves the table's open transaction; the returned code is not checked before
                // the discount is applied.
                int iError = POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbUtil, myConn, iShopID, iTableID, ref iDbTransID, ref iDbCompID, ref szRtnMessage);
                // A return of 0 means the discounts were applied. The updated transaction detail
                // filled through ref is then serialized into szResultData. Any other return sends
                // szMsg back as the error.
                if (POSWebManageTransaction.AppliedDiscountForThisTransaction(dbUtil, myConn, DateTime.Today, iComputerID, iShopID, iStaffID, iDbTransID, iDbCompID, iListPromotionID, szListItem, ref pDataTransDetail, ref pDataTableDetail, ref szMsg) == 0)
                {
                    ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    ResultInfo.szResultData = Newtonsoft.Json.JsonConvert.SerializeObject(pDataTransDetail);
                    LogInfo.WriteLogInfo("+ Success AppliedDiscountForThisTransaction : " + ResultInfo.szResultData);
                       
                }
                else
                {
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    ResultInfo.szResultData = szMsg; 
                    LogInfo.WriteLogInfo("- Fail AppliedDiscountForThisTransaction : " + szMsg);
                }

                dbUtil.CloseConnection(myConn);
                myConn.Close();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
            }
            catch (Exception ex)
            {
                // The catch returns ERROR with the full exception text, and the connection is not
                // closed on this path.
                LogInfo.WriteLogInfo("- Error WebManageTransaction.POSWebManageTransaction.AppliedDiscountForThisTransaction : " + ex);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = ex.ToString();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ResultInfo);
            }
            
        }

        #endregion  10-30-2015 End for use new POSWebtransaction call."111"
    }
}
