/*
 * Serves ASMX web methods for a mobile POS client: queue check-in, pre-orders, bill previews, the
 * current sale date, question answers, reprints, closing a table and customer counts. Each method
 * logs its inputs, then either delegates to a library class or opens its own MySQL connection,
 * runs SQL through a CDBUtil helper and closes the connection before it returns. Most methods
 * return a WS_ResultInfo serialized to JSON, where iResultID marks success or error and
 * szResultData carries the payload or the reason text; a few return a bare "0"/"-1" string or a
 * serialized DataTable instead. Methods that start from a table first resolve the open
 * transaction's TransactionID and ComputerID, and that key pair then selects rows in
 * OrderTransactionFront and QuestionDefineDetail.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Security.Cryptography;
using MySql.Data.MySqlClient;
using System.Transactions;
using Newtonsoft.Json;

using System.Data;

using POSMySQL;
using POSMySQL.POSControl;
using POSTypeClass;
using FrontCenterObjectLib;





using WebManageTransaction;




namespace WebService_mPOS
{
    public partial class WebService_mPOS : System.Web.Services.WebService
    {
        #region "WSiQueue"

        /// <summary>
        /// Checks a queue entry into a table by delegating to ClassLibTableQueue. Unlike the JSON
        /// methods, it returns a bare string: "0" when the library reports success and "-1"
        /// otherwise, with no reason text.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_CheckInTableFromQueueID(int iShopID, int iQueueID, int iTableID, int iComputerID,
            int iStaffID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_CheckInTableFromQueueID : iShopID={0}, iQueueID={1}, iTableID={2}, iComputerID={3}, iStaffID={4}, szDeviceCode={5}", 
                iShopID, iQueueID, iTableID, iComputerID, iStaffID, szDeviceCode));
            
            // The library's bool is the only outcome used here, so the client learns nothing about
            // why a check-in failed.
            bool bRet = ClassLibTableQueue.CheckInTableFromQueueID(iShopID, iQueueID, iTableID, iComputerID, iStaffID);
            
            if (bRet) return "0";
                      else return "-1";
        }
        //-----

        [WebMethod]
        public string WSiQueue_JSON_CheckInQueueFromFastFoodNo(int iShopID, int iQueueID, string szFastFoodNo, int iComputerID,
            int iStaffID, int iMemberID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_CheckInQueueFromFastFoodNo : iShopID={0}, iQueueID={1}, szFastFoodNo={2}, iComputerID={3}, iStaffID={4}, szDeviceCode={5}",
                iShopID, iQueueID, szFastFoodNo, iComputerID, iStaffID, szDeviceCode));

            string szRetReason = "";
            // szRetReason is passed by ref so the library can hand back failure text. That text is
            // copied into szResultData only on failure; on success szResultData keeps its default.
            bool bRet = ClassLibTableQueue.CheckInQueueFromFastFoodNo(iShopID, iQueueID, szFastFoodNo, iComputerID, iStaffID, iMemberID, 0, ref szRetReason);

            WS_ResultInfo retResult = new WS_ResultInfo();
            if (bRet)
            {
                retResult.iResultID = (int)WS_ResultID.SUCCESS;
            }
            else
            {
                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = szRetReason;
            }

            // The whole result object is serialized once here, so the client receives one JSON
            // object with the id and, on failure, the reason.
            return JsonConvert.SerializeObject(retResult);
        }

        #region "WSiQueue_JSON_CheckInQueueFromFastFoodWithTableID"

        /// <summary>
        /// Same flow as the fast-food check-in above, but iTableID is also forwarded to the library
        /// call, and any failure text comes back through szRetReason.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_CheckInQueueFromFastFoodWithTableID(int iShopID, int iQueueID, string szFastFoodNo, int iComputerID,
            int iStaffID, int iMemberID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_CheckInQueueFromFastFoodNo : iShopID={0}, iQueueID={1}, szFastFoodNo={2}, iComputerID={3}, iStaffID={4}, iTableID={5}, szDeviceCode={6}",
                iShopID, iQueueID, szFastFoodNo, iComputerID, iStaffID, iTableID, szDeviceCode));

            string szRetReason = "";

            bool bRet = ClassLibTableQueue.CheckInQueueFromFastFoodWithTableID(iShopID, iQueueID, szFastFoodNo, iComputerID, iStaffID, iMemberID, iTableID, ref szRetReason);

            WS_ResultInfo retResult = new WS_ResultInfo();
            if (bRet)
            {
                retResult.iResultID = (int)WS_ResultID.SUCCESS;
            }
            else
            {
                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = szRetReason;
            }

            return JsonConvert.SerializeObject(retResult);
        }

        #endregion

        //-----

        [WebMethod]
        public string WSiQueue_JSON_ClearPreOrderListOfQueueID(int iShopID, int iQueueID, int iComputerID,
            int iStaffID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_ClearPreOrderListFromQueueID : iShopID={0}, iQueueID={1}, iComputerID={2}, iStaffID={3}, szDeviceCode={4}", 
                iShopID, iQueueID, iComputerID, iStaffID, szDeviceCode));
            
            // Like the table check-in, this returns "0" or "-1" as plain text rather than a
            // WS_ResultInfo JSON object.
            bool bRet = ClassLibTableQueue.ClearPreOrderListQueue(iShopID, iQueueID, iComputerID, iStaffID);
            
            if (bRet) return "0";
                      else return "-1";
        }
        //-----

        [WebMethod]
        public string WSiQueue_JSON_GetPreOrderListOfQueueID(int iShopID, int iQueueID, int iComputerID,
            int iStaffID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_GetPreOrderListOfQueueID : iShopID={0}, iQueueID={1}, iComputerID={2}, iStaffID={3}, szDeviceCode={4}", 
                iShopID, iQueueID, iComputerID, iStaffID, szDeviceCode));

            WS_ResultInfo retResult = new WS_ResultInfo();
            string szRetReason = "";
            
            // A null list from the library is the failure signal. An empty but non-null list still
            // counts as success and serializes to "[]".
            List<POSData_OrderItemInfo> aryData = ClassLibTableQueue.GetPreOrderListOfQueueID(iShopID, iQueueID, iComputerID, iStaffID, ref szRetReason);

            if (aryData != null)
            {
                //- Success
                retResult.iResultID = (int)WS_ResultID.SUCCESS;
                // The order items are serialized into a string that is then nested inside the
                // serialized WS_ResultInfo, so clients must deserialize szResultData a second
                // time.
                retResult.szResultData = JsonConvert.SerializeObject(aryData);

                LogInfo.WriteLogInfo("+ Success GetPreOrderListOfQueueI : " + retResult.szResultData);
            }
            else
            {
                LogInfo.WriteLogInfo("- Error!..." + szRetReason);
                
                //- Error
                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = szRetReason;
            }

            return JsonConvert.SerializeObject(retResult);
        }
        //-----

        [WebMethod]
        public string WSiQueue_JSON_GetPrinterForPrintQueue(int iShopID, int iStaffID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ WSiQueue_JSON_GetPrinterForPrintQueue : ShopID={0}, StaffID={1}, szDeviceCode={2}",
                iShopID, iStaffID, szDeviceCode));

            // Opens a connection used only by this call; it is released through both
            // CDBUtil.CloseConnection and Close after the JSON is built.
            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();

            // Builds a reduced table with only PrinterID and PrinterName, so only those two
            // columns of each Printers row reach the client.
            DataTable dtPrintLongBill = new DataTable("PrinterLongBill");
            dtPrintLongBill.Columns.Add("PrinterID", typeof(int));
            dtPrintLongBill.Columns.Add("PrinterName", typeof(String));

            // Filters to non-deleted printers of the long-bill type; the enum value is
            // concatenated into the SQL text as its integer value.
            String sqlCom_Printer = "SELECT * FROM Printers WHERE Deleted=0 AND PrinterTypeID=" + (int)PrinterPropertyType.LongBillPrinterType;
            String sqlCom = String.Format(sqlCom_Printer, iStaffID);
            // dbUtil.List returns the matching rows as a DataTable, whose rows are then copied one
            // by one into the reduced table.
            DataTable dtData = dbUtil.List(sqlCom, dbConn);

            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                DataRow dr = dtPrintLongBill.NewRow();

                dr["PrinterID"] = dtData.Rows[i]["PrinterID"];
                dr["PrinterName"] = dtData.Rows[i]["PrinterName"];

                dtPrintLongBill.Rows.Add(dr);
            }


            dtPrintLongBill.TableName = "PrinterLongBill";
            // Newtonsoft serializes a DataTable as a JSON array of row objects, such as
            // [{"PrinterID":3,"PrinterName":"..."}]. This string is returned directly, not wrapped
            // in WS_ResultInfo, and no matching printers gives "[]".
            String szResult = JsonConvert.SerializeObject(dtPrintLongBill);

            dbUtil.CloseConnection(dbConn);
            dbConn.Close();

            return szResult;
        }
        //----

        [WebMethod]
        public string WSiOrder_JSON_SendPreOrderTableTransactionFromQueueID(int iShopID, int iComputerID, 
            int iStaffID, int iQueueID, string szDeviceCode, string szJSon_OrderTransData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendPreOrderTableTransactionFromQueueID : iShopID={0}, iComputerID={1}, iStaffID={2}, iQueueID={3}, szDeviceCode={4}, szJSonData={5}",
                iShopID, iComputerID, iStaffID, iQueueID, szDeviceCode, szJSon_OrderTransData));

            WS_ResultInfo retResult = new WS_ResultInfo();

            try
            {
                // A malformed JSON payload makes deserialization throw, and the catch below turns
                // that into an error result.
                POSData_OderTransInfo orderTransInfo = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);

                string szRetReason = "";
                // A positive return value is treated as success. Zero or a negative value produces
                // a fixed error message, and szRetReason is not passed back to the client.
                int iRetResult = ClassLibTableTrans.CreatePreOrderTableTransactionFromQueueID(iShopID, iComputerID, iStaffID, "", iQueueID, orderTransInfo, ref szRetReason);
                if (iRetResult > 0)
                {
                    LogInfo.WriteLogInfo("+ Success...Send WSiOrder_JSON_SendPreOrderTableTransactionFromQueueID");
                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot create pre order transaction");
                    retResult.iResultID = (int)WS_ResultID.ERROR;
                    retResult.szResultData = "Error!...Cannot create pre order transaction";
                    return JsonConvert.SerializeObject(retResult);
                }
            }
            catch (Exception ex)
            {
                // The full exception, including its stack trace, goes both into the log and into
                // szResultData for the client.
                LogInfo.WriteLogInfo("- Error!..." + ex);

                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = ex.ToString();
                return JsonConvert.SerializeObject(retResult);
            }

            // Reached only when creation succeeded, because both failure branches return early;
            // the success result carries no data.
            retResult.iResultID = (int)WS_ResultID.SUCCESS;
            return JsonConvert.SerializeObject(retResult);
        }


        #endregion

        #region "WSiOrder_JSON_CheckSummaryBillDummy"

        [WebMethod]
        public string WSiOrder_JSON_CheckSummaryBillDummy(int iShopID, int iComputerID, int iMemberID, int iStaffID, string szDeviceCode, string szJSon_OrderTransData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_CheckSummaryBillDummy : iShopID={0}, iComputerID={1}, iMemberID={2}, iStaffID={3}, szDeviceCode={4}, szOrderTransData={5}",
                iShopID, iComputerID, iMemberID, iStaffID, szDeviceCode, szJSon_OrderTransData));

            string szRetReason = "";
            WS_ResultInfo retResult = new WS_ResultInfo();

            try
            {
                // Deserialization and the summary calculation both run inside the try, so a bad
                // payload or a library exception yields an error result holding ex.ToString().
                POSData_OderTransInfo orderTransInfo = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);

                // A null detail object is the failure signal, with the reason in szRetReason.
                // Otherwise the detail is serialized into szResultData as a nested JSON string.
                POSTypeClass.Data_TransactionDetail DataTransDetail = ClassLibOrderTrans.GetSummaryBillDummyFromTransaction(iShopID, iComputerID, iMemberID, iStaffID, orderTransInfo, ref szRetReason);

                if (DataTransDetail != null)
                {
                    //- Success

                    retResult.iResultID = (int)WS_ResultID.SUCCESS;
                    retResult.szResultData = JsonConvert.SerializeObject(DataTransDetail);
                    
                    LogInfo.WriteLogInfo("+ Success GetSummaryBillDummyFromTransaction : " + retResult.szResultData);

                }
                else
                {
                    //- Error

                    retResult.iResultID = (int)WS_ResultID.ERROR;
                    retResult.szResultData = szRetReason;

                    LogInfo.WriteLogInfo("- Fail GetSummaryBillDummyFromTransaction : " + szRetReason);
                }

            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error GetSummaryBillDummyFromTransaction : " + ex);

                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = ex.ToString();

                return JsonConvert.SerializeObject(retResult);
            }



            return JsonConvert.SerializeObject(retResult);
        }
        //----

        #endregion

        #region "WSiOrder_JSON_GetCurrentSaleDate"

        [WebMethod]
        public string WSiOrder_JSON_GetCurrentSaleDate(int iShopID, int iComputerID, string szDeviceCode)
        {
            // The connection is opened before the try so that the catch can close it too.
            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            WS_ResultInfo retResult = new WS_ResultInfo();
            try
            {
                // The sale date is read for this shop over the connection opened above.
                DateTime dtCurrentSaleDate = ClassLibPOS.GetCurrentSaleDate(dbConn, dbUtil, iShopID);
                // DateTime.MinValue is the sentinel for "no current sale date". In that case the
                // call reports an error whose text gives the two cases named in the message.
                if (dtCurrentSaleDate == DateTime.MinValue)
                {
                    retResult.iResultID = (int)WS_ResultID.ERROR;

                    retResult.szResultData = "- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)";
                    LogInfo.WriteLogInfo("- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)");

                    dbUtil.CloseConnection(dbConn);
                    dbConn.Close();
                }
                else
                {
                    //---   Success
                    retResult.iResultID = (int)WS_ResultID.SUCCESS;

                    // The fixed year-month-day pattern and the invariant culture give clients one
                    // date format whatever the server's regional settings are.
                    retResult.szResultData = dtCurrentSaleDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                    dbUtil.CloseConnection(dbConn);
                    dbConn.Close();
                }
            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);
                retResult.iResultID = (int)WS_ResultID.ERROR;
                // Only ex.Message goes to the client here, while the log receives the full
                // exception.
                retResult.szResultData = ex.Message;
            }

            return JsonConvert.SerializeObject(retResult);
        }
       
        #endregion

        #region "WSiOrder_JSON_SendAnswerQuestion"

        [WebMethod]
        public string WSiOrder_JSON_SendAnswerQuestion(int iShopID, int iComputerID, int iStaffID, int iTableID,
            string szDeviceCode, string szJSon_ListAnswerQuestion)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendAnswerQuestion : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szDeviceCode={4}, szJSon_AnswerQuestion={5}",
                iShopID, iComputerID, iStaffID, iTableID, szDeviceCode, szJSon_ListAnswerQuestion));

            //---
            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            WS_ResultInfo retResult = new WS_ResultInfo();
            List<Question_AnswerData> aryAnswerInfo = new List<Question_AnswerData>();
            //---


            int iDbTransID = 0;
            int iDbCompID = 0;
            String szRetChkReason = "";

            try
            {

                // Resolves the table's open transaction. Any non-zero return is treated as
                // failure, and this early return closes the connection itself because it skips the
                // closing code at the end of the try.
                int iRetChkResult = WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbUtil, dbConn,
                                    iShopID, iTableID,
                                    ref iDbTransID, ref iDbCompID, ref szRetChkReason);
                if (iRetChkResult != 0)
                {
                    dbUtil.CloseConnection(dbConn);
                    dbConn.Close();

                    LogInfo.WriteLogInfo("- Error!...Cannot Get Transaction of this table : " + szRetChkReason);

                    retResult.szResultData = "Error!...Cannot Get Transaction of this table : " + szRetChkReason;
                    retResult.iResultID = (int)WS_ResultID.ERROR;
                    return JsonConvert.SerializeObject(retResult);
                }



                // QUESTION_PROGRAM_TYPE, read per shop and computer, decides whether answers also
                // rewrite NoCustomer. Values 2 and 3 do; any other value only stores the answers.
                int iPropValue = ClassLibPOS.GetProgramPropertyInt(dbConn, dbUtil, iShopID, iComputerID, (int)POSMasterEnum.ProgramPropertyEnum.QUESTION_PROGRAM_TYPE);
                int iTotalNoCustomer = 0;
                //---
                String szvQADSQLFormat = "INSERT INTO QuestionDefineDetail (TransactionID, ComputerID, QDDID, OptionID, QDVValue, QDVText) VALUES ({0}, {1}, {2}, {3}, {4}, {5})";
                //--- Check Delete Transaction
                String sqlCom3 = "DELETE FROM QuestionDefineDetail WHERE TransactionID={0} AND ComputerID={1}";
                // Existing answers for this transaction are deleted first, so sending the list
                // again replaces the stored set instead of adding duplicate rows.
                String sqlCom_Delete = String.Format(sqlCom3, iDbTransID, iDbCompID);
                dbUtil.sqlExecute(sqlCom_Delete, dbConn);

                // If the payload is the JSON literal null, the list is null and the foreach
                // throws. The catch then reports that as an error.
                aryAnswerInfo = JsonConvert.DeserializeObject<List<Question_AnswerData>>(szJSon_ListAnswerQuestion);
                foreach (Question_AnswerData oAnswerInfo in aryAnswerInfo)
                {
                    // Each answer becomes one row, with the question id in QDDID and the option id
                    // in OptionID. A null szAnsText is written as an unquoted SQL NULL; otherwise
                    // the text is escaped with MySqlHelper.EscapeString and wrapped in single
                    // quotes.
                    String vQADSQLcmd = String.Format(szvQADSQLFormat, iDbTransID, iDbCompID,
                                oAnswerInfo.iQuestionID, oAnswerInfo.iAnsOptionID, oAnswerInfo.fAnsValue,
                                oAnswerInfo.szAnsText == null ? "NULL" : "'" + MySqlHelper.EscapeString(oAnswerInfo.szAnsText) + "'");
                    LogInfo.WriteLogInfo(vQADSQLcmd);

                    dbUtil.sqlExecute(vQADSQLcmd, dbConn);

                    // Casting the decimal answer value to int truncates toward zero, so 2.9 adds
                    // 2. For example, answers with values 2, 3 and 1 give iTotalNoCustomer 6.
                    if ((iPropValue == 2) || (iPropValue == 3))  // not include child = (Adult * QTY)
                        iTotalNoCustomer = iTotalNoCustomer + (int)oAnswerInfo.fAnsValue;
                }

                // Type 2 writes the summed total as NoCustomer; with the values 2, 3 and 1 that
                // stores 6.
                if (iPropValue == 2)
                {
                    String szvQADSQLFormatUp = @"UPDATE OrderTransactionFront SET NoCustomer={2} WHERE TransactionID={0} AND ComputerID={1}";
                    String szvQADSQLcmdUp = String.Format(szvQADSQLFormatUp, iDbTransID, iDbCompID, iTotalNoCustomer);

                    dbUtil.sqlExecute(szvQADSQLcmdUp, dbConn);
                }

                //-- if type=3, set total customer for report is Adult+Child
                if (iPropValue == 3)
                {
                    String szvQADSQLFormatUp = @"UPDATE OrderTransactionFront SET NoCustomer={2} WHERE TransactionID={0} AND ComputerID={1}";
                    // Type 3 writes half the sum using integer division, so a total of 6 stores 3
                    // and a total of 7 also stores 3.
                    String szvQADSQLcmdUp = String.Format(szvQADSQLFormatUp, iDbTransID, iDbCompID, iTotalNoCustomer / 2);

                    dbUtil.sqlExecute(szvQADSQLcmdUp, dbConn);
                }

                // Closing happens inside the try on success; the catch repeats the close for the
                // exception path.
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();

            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();
                LogInfo.WriteLogInfo("- Error!..." + ex);
                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = ex.Message;
            }

            // On success szResultData is left at its default, so the client only checks iResultID.
            return JsonConvert.SerializeObject(retResult);
        }

        #endregion

        #region "WSiOrder_JSON_GetCurrentAnswerQuestion"

        [WebMethod]
        public string WSiOrder_JSON_GetCurrentAnswerQuestion(int iShopID, int iComputerID, int iStaffID,
            int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_GetAnswerQuestion : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szDeviceCode={4}",
                iShopID, iComputerID, iStaffID, iTableID, szDeviceCode));


            //---
            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            WS_ResultInfo retResult = new WS_ResultInfo();
            //---

            List<Question_AnswerData> aryAnswerInfo = new List<Question_AnswerData>();
            List<Question_GroupData> aryQGroupInfo = new List<Question_GroupData>();

            int iDbTransID = 0;
            int iDbCompID = 0;

            String szRetChkReason = "";

            try
            {
                // Same open-transaction lookup as the other table methods; without a transaction,
                // no answers or groups are read.
                int iRetChkResult = WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbUtil, dbConn,
                                    iShopID, iTableID,
                                    ref iDbTransID, ref iDbCompID, ref szRetChkReason);
                if (iRetChkResult != 0)
                {
                    dbUtil.CloseConnection(dbConn);
                    dbConn.Close();

                    LogInfo.WriteLogInfo("- Error!...Cannot Get Transaction of this table : " + szRetChkReason);

                    retResult.szResultData = "Error!...Cannot Get Transaction of this table : " + szRetChkReason;
                    retResult.iResultID = (int)WS_ResultID.ERROR;
                    return JsonConvert.SerializeObject(retResult);
                }
                //---------------------------------------
                String sqlSelectQGroup = @"SELECT * FROM QuestionDefineDataGroup A JOIN QuestionDefineData B ON A.QDDGID=B.QDDGID JOIN QuestionShopLink C ON B.QDDID=C.QDDID WHERE A.Deleted=0 AND C.ShopID={0} GROUP BY A.QDDGID ORDER BY A.QDDGOrder, A.QDDGID";
                String szcmdSelectQGroup = string.Format(sqlSelectQGroup, iShopID);
                DataTable dtQGroupData = dbUtil.List(szcmdSelectQGroup, dbConn);

                for (int iRow = 0; iRow < dtQGroupData.Rows.Count; iRow++)
                {
                    Question_GroupData oInfo = new Question_GroupData();
                    // Int32.Parse on each cell's ToString throws on a DBNull or non-numeric value,
                    // and the catch reports that as an error.
                    oInfo.iQGroupID = Int32.Parse(dtQGroupData.Rows[iRow]["QDDGID"].ToString());
                    oInfo.szQuestionName = dtQGroupData.Rows[iRow]["QDDGName"].ToString();

                    aryQGroupInfo.Add(oInfo);
                }


                int iPropValue = ClassLibPOS.GetProgramPropertyInt(dbConn, dbUtil, iShopID, iComputerID, (int)POSMasterEnum.ProgramPropertyEnum.QUESTION_PROGRAM_TYPE);

                // Only type 3 joins QuestionDefineData to read each answer's group id; the other
                // branch reads the answer table alone and sets iQGroupID to 0.
                if (iPropValue == 3)  // Group of Question Program
                {
                    String sqlSelect = "SELECT * FROM QuestionDefineDetail A JOIN QuestionDefineData B ON A.QDDID=B.QDDID WHERE A.TransactionID={0} AND A.ComputerID={1}";
                    String sqlCommand = string.Format(sqlSelect, iDbTransID, iDbCompID);

                    DataTable dtData = dbUtil.List(sqlCommand, dbConn);


                    for (int iRow = 0; iRow < dtData.Rows.Count; iRow++)
                    {
                        Question_AnswerData oInfo = new Question_AnswerData();
                        oInfo.iQuestionID = Int32.Parse(dtData.Rows[iRow]["QDDID"].ToString());
                        oInfo.iQGroupID = Int32.Parse(dtData.Rows[iRow]["QDDGID"].ToString());
                        oInfo.iAnsOptionID = Int32.Parse(dtData.Rows[iRow]["OptionID"].ToString());
                        oInfo.fAnsValue = Decimal.Parse(dtData.Rows[iRow]["QDVValue"].ToString());
                        // A NULL answer text comes back as an empty string, so the client cannot
                        // tell a stored NULL from stored empty text.
                        oInfo.szAnsText = dtData.Rows[iRow]["QDVText"] == DBNull.Value ? "" : dtData.Rows[iRow]["QDVText"].ToString();

                        aryAnswerInfo.Add(oInfo);
                    }
                }
                else
                {
                    String sqlSelect = "SELECT * FROM QuestionDefineDetail WHERE TransactionID={0} AND ComputerID={1}";
                    String sqlCommand = string.Format(sqlSelect, iDbTransID, iDbCompID);

                    DataTable dtData = dbUtil.List(sqlCommand, dbConn);


                    for (int iRow = 0; iRow < dtData.Rows.Count; iRow++)
                    {
                        Question_AnswerData oInfo = new Question_AnswerData();
                        oInfo.iQuestionID = Int32.Parse(dtData.Rows[iRow]["QDDID"].ToString());
                        oInfo.iQGroupID = 0;
                        oInfo.iAnsOptionID = Int32.Parse(dtData.Rows[iRow]["OptionID"].ToString());
                        oInfo.fAnsValue = Decimal.Parse(dtData.Rows[iRow]["QDVValue"].ToString());
                        oInfo.szAnsText = dtData.Rows[iRow]["QDVText"] == DBNull.Value ? "" : dtData.Rows[iRow]["QDVText"].ToString();

                        aryAnswerInfo.Add(oInfo);
                    }
                }


                //---   Success
                retResult.iResultID = (int)WS_ResultID.SUCCESS;
                // Answers go in szResultData and groups in szExtraString, each as its own nested
                // JSON string.
                retResult.szResultData = JsonConvert.SerializeObject(aryAnswerInfo);
                retResult.szExtraString = JsonConvert.SerializeObject(aryQGroupInfo);

                dbUtil.CloseConnection(dbConn);
                dbConn.Close();
            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);
                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = ex.Message;
            }

            return JsonConvert.SerializeObject(retResult);
        }

        #endregion


        #region "WSiOrder_JSON_ReprintQuickenOrder"

        [WebMethod]
        public string WSiOrder_JSON_ReprintQuickenOrder(int iShopID, int iComputerID, int iStaffID, int iTableID, string szAryOrderID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_ReprintQuickenOrder : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szAryOrderID={4}, szDeviceCode={5}",
                iShopID, iComputerID, iStaffID, iTableID, szAryOrderID, szDeviceCode));

            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            WS_ResultInfo retResult = new WS_ResultInfo();

            int iDbTransID = 0;
            int iDbCompID = 0;

            String szRetChkReason = "";

            try
            {
                // The reprint needs the table's open transaction keys. If none resolve, the call
                // ends with the lookup's reason text and nothing is sent to the print manager.
                int iRetChkResult = WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbUtil, dbConn,
                                    iShopID, iTableID,
                                    ref iDbTransID, ref iDbCompID, ref szRetChkReason);
                if (iRetChkResult != 0)
                {
                    dbUtil.CloseConnection(dbConn);
                    dbConn.Close();

                    LogInfo.WriteLogInfo("- Error!...Cannot Get Transaction of this table : " + szRetChkReason);

                    retResult.szResultData = "Error!...Cannot Get Transaction of this table : " + szRetChkReason;
                    retResult.iResultID = (int)WS_ResultID.ERROR;
                    return JsonConvert.SerializeObject(retResult);
                }

                String szRetReason = "";
                // Brackets are stripped from the JSON-style id list and a trailing comma is
                // appended, so "[12,15]" becomes "12,15,". That string goes to
                // SendReprintToPrintManager together with the resolved transaction keys.
                if (!ClassLibPOS.SendReprintToPrintManager(iTableID, iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, szAryOrderID.Replace("[", "").Replace("]", "") + ",", ref szRetReason))
                {
                    retResult.iResultID = (int)WS_ResultID.ERROR;
                    retResult.szResultData = szRetReason;
                }
                else
                {
                    retResult.iResultID = (int)WS_ResultID.SUCCESS;
                }
                
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();

                // The success path returns inside the try after closing the connection; the final
                // return is reached only after the catch.
                return JsonConvert.SerializeObject(retResult);

            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);
                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = ex.Message;
            }

            return JsonConvert.SerializeObject(retResult);
        }

        #endregion

        #region "WSiOrder_JSON_ClosePaidTable"

        [WebMethod]
        public string WSiOrder_JSON_ClosePaidTable(int iShopID, int iComputerID, int iStaffID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_ClosePaidTable : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szDeviceCode={4}",
                iShopID, iComputerID, iStaffID, iTableID, szDeviceCode));

            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            WS_ResultInfo retResult = new WS_ResultInfo();

            String szRetChkReason = "";
            // The table access check runs before the try. A result of zero or more ends the call
            // with the returned reason as the error text; only a negative result lets the close
            // proceed.
            int iRetChkResult = ClassLibPOS.CheckTableAccessComputer(dbConn, dbUtil, iTableID, ref szRetChkReason);
            if (iRetChkResult >= 0)
            {
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();

                LogInfo.WriteLogInfo(szRetChkReason);

                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = szRetChkReason;
                return JsonConvert.SerializeObject(retResult);
            }


            int iDbTransID = 0;
            int iDbCompID = 0;

            String szRetCloseReason = "";

            try
            {
                int iRetResult = WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbUtil, dbConn, iShopID, 
                                    iTableID, ref iDbTransID, ref iDbCompID, ref szRetCloseReason);
                // The transaction must resolve before anything is deleted, so a table without an
                // open transaction is left unchanged.
                if (iRetResult != 0)
                {
                    dbUtil.CloseConnection(dbConn);
                    dbConn.Close();

                    LogInfo.WriteLogInfo("- Error!...Cannot Get Transaction of this table : " + szRetCloseReason);

                    retResult.szResultData = "Error!...Cannot Get Transaction of this table : " + szRetCloseReason;
                    retResult.iResultID = (int)WS_ResultID.ERROR;
                    return JsonConvert.SerializeObject(retResult);
                }

                //- Delete Transaction 
                String sqlCom3 = "DELETE FROM OrderTransactionFront WHERE TransactionID={0} AND ComputerID={1}";
                // Removes the transaction's OrderTransactionFront row, keyed by TransactionID and
                // ComputerID.
                String sqlCom_Delete = String.Format(sqlCom3, iDbTransID, iDbCompID);
                dbUtil.sqlExecute(sqlCom_Delete, dbConn);


                //- Update Table for Open and Set CurentAccessComputer
                sqlCom_Delete = "UPDATE TableNo SET Status=0, CurrentAccessComputer=0 WHERE TableID=" + iTableID;
                // Then resets the table row, setting Status back to 0 and CurrentAccessComputer to
                // 0. The delete runs before this update, and the two run as separate statements on
                // the same connection.
                dbUtil.sqlExecute(sqlCom_Delete, dbConn);


                //---   Success
                retResult.iResultID = (int)WS_ResultID.SUCCESS;
                //----------

                dbUtil.CloseConnection(dbConn);
                dbConn.Close();

            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);
                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = ex.Message;
            }

            return JsonConvert.SerializeObject(retResult);
        }

        #endregion

        #region "WSiOrder_JSON_GetToalCustomerForTableID"
        [WebMethod]
        public string WSiOrder_JSON_GetToalCustomerForTableID(int iShopID, int iComputerID, int iStaffID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_GetToalCustomerForTableID : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szDeviceCode={4}",
                iShopID, iComputerID, iStaffID, iTableID, szDeviceCode));

            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            WS_ResultInfo retResult = new WS_ResultInfo();

            int iDbTransID = 0;
            int iDbCompID = 0;

            String szRetChkReason = "";

            try
            {
                int iRetChkResult = WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbUtil, dbConn,
                                    iShopID, iTableID,
                                    ref iDbTransID, ref iDbCompID, ref szRetChkReason);
                if (iRetChkResult != 0)
                {
                    dbUtil.CloseConnection(dbConn);
                    dbConn.Close();

                    LogInfo.WriteLogInfo("- Error!...Cannot Get Transaction of this table : " + szRetChkReason);

                    retResult.szResultData = "Error!...Cannot Get Transaction of this table : " + szRetChkReason;
                    retResult.iResultID = (int)WS_ResultID.ERROR;
                    return JsonConvert.SerializeObject(retResult);
                }

                // Reads NoCustomer for the transaction resolved from the table.
                String sqlCom = @"SELECT NoCustomer FROM OrderTransactionFront WHERE TransactionID={0} AND ComputerID={1}";
                String sqlCommand = String.Format(sqlCom, iDbTransID, iDbCompID);
                DataTable dt = dbUtil.List(sqlCommand, dbConn);

                // No row gives an empty string. A NULL NoCustomer also becomes an empty string
                // because DBNull.ToString returns empty, and the call reports success in both
                // cases.
                if (dt.Rows.Count == 0)
                    retResult.szResultData = "";
                else retResult.szResultData = dt.Rows[0][0].ToString();

                retResult.iResultID = (int)WS_ResultID.SUCCESS;

                dbUtil.CloseConnection(dbConn);
                dbConn.Close();
            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);
                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = ex.Message;
            }

            return JsonConvert.SerializeObject(retResult);

        }

        #endregion

        #region "WSiOrder_JSON_UpdateCustomerNoFromTransaction"

        /// <summary>
        /// Unlike the other table methods, this takes the transaction and computer ids directly
        /// instead of resolving them from a table, and it overwrites NoCustomer with iNoCustomer.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_UpdateCustomerNoFromTransaction(int iShopID, int iComputerID, int iStaffID, int iNoCustomer, int iDbTransID, int iDbCompID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_UpdateCustomerNoFromTransaction : iShopID={0}, iComputerID={1}, iStaffID={2}, iNoCustomer={3}, iDbTransID={4}, iDbCompID={5}, szDeviceCode={6}",
                iShopID, iComputerID, iStaffID, iNoCustomer, iDbTransID, iDbCompID, szDeviceCode));

            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            WS_ResultInfo retResult = new WS_ResultInfo();

            try
            {
                String szGQDDFormat = @"UPDATE OrderTransactionFront SET NoCustomer={2} WHERE TransactionID={0} AND ComputerID={1}";
                String szGQDDcommand = String.Format(szGQDDFormat, iDbTransID, iDbCompID, iNoCustomer);
                // The affected row count is not checked, so ids that match no row still return
                // success.
                dbUtil.sqlExecute(szGQDDcommand, dbConn);

                retResult.iResultID = (int)WS_ResultID.SUCCESS;
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();
            }
            catch (Exception ex)
            {
                dbUtil.CloseConnection(dbConn);
                dbConn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);
                retResult.iResultID = (int)WS_ResultID.ERROR;
                retResult.szResultData = ex.Message;
            }

            return JsonConvert.SerializeObject(retResult);
        }

        #endregion
    }
}
