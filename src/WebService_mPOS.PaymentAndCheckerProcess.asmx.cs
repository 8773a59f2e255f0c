/*
 * Exposes ASMX web methods for a tablet ordering client that print order summaries, take payments,
 * record card-terminal payment details, list order lines with checker process data, resolve table
 * bar codes, save members and load advertisements. Each method opens its own MySQL connection from
 * ClassLibPOS and closes it in a finally block. The work is done by
 * WebManageTransaction.POSWebManageTransaction, by ClassLibPOS, or by a parameterized SQL
 * statement run in the method itself. Results go back as a WS_ResultInfo serialized to a JSON
 * string: iResultID carries the outcome and szResultData carries an error message or a payload
 * that is often itself JSON, so clients decode twice. Table-based methods clear the table's
 * current-access marker through ClassLibTableTrans after the lookup, whether it succeeded or
 * failed, but not when an exception was thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using MySql.Data.MySqlClient;
using System.Data;
using System.Web.Script.Serialization;
using WebService_mPOS;
using POSMySQL.POSControl;
using POSTypeClass;
using System.IO;
using System.Reflection;
using System.Globalization;
using Newtonsoft.Json;

namespace WebService_mPOS
{
    public partial class WebService_mPOS : System.Web.Services.WebService
    {
        /// <summary>
        /// Resolves the open transaction on a table and asks the print manager to print its order
        /// summary on the named printer for the given print-group string. The transaction ID and
        /// its owning computer ID come from the table lookup, not from the caller, so iComputerID
        /// only identifies the requesting device. szDeviceCode is written to the log and is not
        /// passed on to any later call.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_ManualPrintOrderSummaryFromPrinterName(int iShopID, int iComputerID, int iStaffID, int iTableID, string szPrinterName, string szGroupOfPrintNo, string szDeviceCode)
        {
            // Every argument is logged before any database work, so a call can be traced in the
            // log even when the connection cannot be opened.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_ManualPrintOrderSummaryFromPrinterName : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szPrinterName={4}, szGroupOfPrintNo={5}, szDeviceCode={6}",
                iShopID, iComputerID, iStaffID, iTableID, szPrinterName, szGroupOfPrintNo, szDeviceCode));

            WS_ResultInfo result = new WS_ResultInfo();
            // Declared null outside the try so the finally block can test it and close it even
            // when GetDatabaseConnection or a later step throws.
            MySqlConnection dbConn = null;
            CDBUtil dbControl;
            Data_TransactionDetail dataTrans;
            Data_TableDetail dataTable;
            string szErrorMsg;

            try
            {
                dbConn = ClassLibPOS.GetDatabaseConnection();
                dbControl = new CDBUtil();

                dataTrans = new Data_TransactionDetail();
                dataTable = new Data_TableDetail();

                szErrorMsg = "";
                // A return of zero means the table has a transaction and dataTrans and dataTable
                // were filled through ref. Any other return leaves szErrorMsg with the reason, and
                // no print request is sent.
                if (WebManageTransaction.POSWebManageTransaction.GetTransactionDetailFromTableID(dbControl,
                                                                        dbConn,
                                                                        System.DateTime.Now,
                                                                        iShopID,
                                                                        iComputerID,
                                                                        iStaffID,
                                                                        iTableID,
                                                                        ref dataTrans,
                                                                        ref dataTable,
                                                                        ref szErrorMsg) == 0)
                {
                    string szPrintManagerError = "";
                    // TransactionID and ComputerID are taken together from dataTrans because a
                    // transaction ID only identifies a bill in combination with the computer that
                    // created it. Failure comes back as false, with the reason in
                    // szPrintManagerError.
                    if (ClassLibPOS.SendManualPrintOrderSummartFromTablet(iShopID, iComputerID,
                                                                  dataTrans.TransactionID, dataTrans.ComputerID,
                                                                 iStaffID,
                                                                 szPrinterName, szGroupOfPrintNo,
                                                                 ref szPrintManagerError))
                    {
                        result.iResultID = (int)WS_ResultID.SUCCESS;
                        result.szResultData = "";

                        LogInfo.WriteLogInfo("+ Success Send to PrintManager : PrinteName=" + szPrinterName);
                    }
                    else
                    {
                        LogInfo.WriteLogInfo("- Error!...SendToPrintManager : " + szPrintManagerError);

                        result.iResultID = (int)WS_ResultID.ERROR;
                        result.szResultData = szPrintManagerError;
                    }
                }
                else
                {
                    // The lookup's message is passed to the client verbatim in szResultData, under
                    // WS_ResultID.ERROR.
                    result.iResultID = (int)WS_ResultID.ERROR;
                    result.szResultData = szErrorMsg;


                    LogInfo.WriteLogInfo("- Fail GetTransactionDetailFromTableID : " + szErrorMsg);
                }


                // Remove Current Access Table
                ClassLibTableTrans.ClearCurrentAccessTable(iTableID);


                // Reached on both branches above, after the table's current-access marker has been
                // cleared. CDBUtil.CloseConnection is called before the connection's own Close.
                dbControl.CloseConnection(dbConn);
                dbConn.Close();




                // Returning from inside the try still runs the finally block before the JSON
                // string leaves the method.
                return JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                // Any exception, including a failed connection, skips the table clearing above.
                // The full exception text, stack trace included, goes to both the log and the
                // client.
                LogInfo.WriteLogInfo("- Error WSiOrder_JSON_ManualPrintOrderSummaryFromPrinterName : " + ex);

                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.ToString();

                return JsonConvert.SerializeObject(result);
            }
            finally
            {
                if (dbConn != null) dbConn.Close();
            }
        }


        /// <summary>
        /// Settles one transaction with one payment type after first checking that the transaction
        /// still exists in ordertransactionfront. The card number or payment note, card type, bank,
        /// holder name and approval code are forwarded unchanged to the transaction layer.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_PaymentTransaction(int iShopID, int iComputerID, int iStaffID, int iTranID, int iTranComputerID, int iPayTypeID, string szCreditCardNoOrPaymentNote, int iCardTypeID, int iBankID, string szCardHolderName, string szCreditCardApproveCode)
        {
            // The card number or note goes through MaskCardNoForLog, so only its last four
            // characters reach the log. The other arguments are logged as received.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_PaymentTransaction : iShopID={0}, iComputerID={1}, iStaffID={2}, iTransID={3}, iTranComputerID={4}, iPayTypeID={5}, szCreditCardNoOrPaymentNote={6}, iCardType={7}, iBankID={8}, szCardHolderName={9}, szCreditCardApproveCode={10}",
                iShopID, iComputerID, iStaffID, iTranID, iTranComputerID, iPayTypeID, MaskCardNoForLog(szCreditCardNoOrPaymentNote), iCardTypeID, iBankID, szCardHolderName, szCreditCardApproveCode));


            var result = new WS_ResultInfo();

            MySqlConnection dbConn = null;

            try
            {
                dbConn = ClassLibPOS.GetDatabaseConnection();

                bool foundOrder = false;
                // Counts the rows that match both keys; TransactionID is only unique together with
                // ComputerID. The values are bound as parameters rather than concatenated into the
                // SQL text.
                string sql = "select count(TransactionID) from ordertransactionfront "
                        + " where TransactionID=@transactionId and ComputerID=@computerId";
                            MySqlCommand cmd = new MySqlCommand(sql, dbConn);
                            cmd.Parameters.AddWithValue("@transactionId", iTranID);
                            cmd.Parameters.AddWithValue("@computerId", iTranComputerID);
                            var reader = cmd.ExecuteReader();
                            try
                            {
                                // COUNT returns one row, so Read normally succeeds, and foundOrder
                                // becomes true only when the count is above zero.
                                if (reader.Read()) if (reader.GetInt32(0) > 0) foundOrder = true;
                            }
                            finally
                            {
                                // The reader is closed in finally so the connection is free for
                                // the payment call below; a MySQL connection allows only one open
                                // data reader at a time.
                                reader.Close();
                            }

                // iRes starts at zero, the success value. When the transaction is not found, the
                // payment is skipped, the method logs it, and it still answers SUCCESS with empty
                // data.
                int iRes = 0;
                string szErrorMsg = "";
                if (foundOrder)
                {
                    CDBUtil dbControl = new CDBUtil();

                    string szAppPath = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase));
                    string szFrontResPath = szAppPath + "\\" + "Resources\\Shop\\" + "pRoMiSeFrontRes.xml";
                    // Removing the first six characters strips the file:\ prefix and leaves
                    // C:\site\Resources\Shop\pRoMiSeFrontRes.xml. This step relies on the prefix
                    // being exactly six characters long, as it is for a local-disk path.
                    szFrontResPath = szFrontResPath.Remove(0, 6);

                    // Returns zero on success; any other value comes with szErrorMsg set through
                    // out. The resource XML path and the two literal zeros are handed over as they
                    // are.
                    iRes = WebManageTransaction.POSWebManageTransaction.Payment_PaymentTransaction(dbControl,
                                                                                                       dbConn,
                                                                                                       System.DateTime.Now,
                                                                                                       iShopID,
                                                                                                       iComputerID,
                                                                                                       iStaffID,
                                                                                                       szFrontResPath,
                                                                                                       iTranID,
                                                                                                       iTranComputerID,
                                                                                                       iPayTypeID,
                                                                                                       szCreditCardNoOrPaymentNote,
                                                                                                       iCardTypeID,
                                                                                                       iBankID,
                                                                                                       0,
                                                                                                       0,
                                                                                                       szCardHolderName,
                                                                                                       szCreditCardApproveCode,
                                                                                                       out szErrorMsg);
                }
                else
                {
                    LogInfo.WriteLogInfo(string.Format("Payment_Transaction : Not found TransactionID={0}, ComputerID={1} may be already moved",
                        iTranID, iTranComputerID));
                }

                if (iRes == 0)
                {
                    result.iResultID = (int)WS_ResultID.SUCCESS;
                    result.szResultData = "";

                    LogInfo.WriteLogInfo("+ Success Payment_Transaction");
                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!..Payment_Transaction : " + szErrorMsg);

                    // A payment the transaction layer refuses is reported with the literal -2,
                    // while exceptions below use WS_ResultID.ERROR.
                    result.iResultID = -2;
                    result.szResultData = szErrorMsg;
                }
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error WSiOrder_JSON_PaymentTransaction : " + ex);

                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.ToString();
            }
            finally
            {
                if (dbConn != null) dbConn.Close();
            }

            // The single return comes after finally, so the connection is already closed.
            // szResultData is empty on success.
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Stores the caller's spending number in the QueueName column of ordertransaction for one
        /// transaction, matched by transaction ID and computer ID. The connection is opened before
        /// the try, so a connection failure is thrown to the caller instead of becoming an ERROR
        /// result. ExecuteNonQuery's affected-row count is not examined, so a call that matches no
        /// row still answers SUCCESS.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SetSpendingNoToTransaction(int iTransactionID, int iComputerID, string spendingNo)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call WSiOrder_JSON_SetSpendingNoToTransaction : iTransactionID={0}, iComputerID={1}, spendingNo={2}",
                iTransactionID, iComputerID, spendingNo));

            var result = new WS_ResultInfo();
            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            try
            {
                string sql = "update ordertransaction set QueueName=@spendingNo " +
                            " where TransactionID=@transactionId and ComputerID=@computerId";
                var cmd = new MySqlCommand(sql, dbConn);
                
                cmd.Parameters.AddWithValue("@spendingNo", spendingNo);
                cmd.Parameters.AddWithValue("@transactionId", iTransactionID);
                cmd.Parameters.AddWithValue("@computerId", iComputerID);

                cmd.ExecuteNonQuery();
                result.iResultID = (int)WS_ResultID.SUCCESS;
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, and nothing is written to the log on
                // this path.
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.Message;
            }
            finally
            {
                if (dbConn != null) dbConn.Close();
            }

            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Inserts one row into EDC_PaymentInfo with the details a card terminal reported for a
        /// transaction. All values are bound as parameters. szEdcPayAmount is stored as the string
        /// received, and the date, time and update stamp come from the server clock rather than
        /// from the terminal.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_LoggingEDCPaymentInfo(int iShopID, int iTransactionID, int iComputerID, string szEdcCardNo, string szEdcCardExpire, string szEdcCardType,
                                                  string szEdcCardHolderName, string szEdcApproveCode, string szTerminalID, string szCardIssueID, string szEdcResponseText,
                                                  string szEdcTranID, string szEdcPayAmount, string szEdcMerchantID, string szEdcMerchantName, string szEdcReaderSerialNo, string szEdcRefNo)
        {
            // The card number is masked to its last four characters in the log; every other
            // terminal field is logged as received.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_LoggingEDCPaymentInfo :  iShopID={0}, iTransactionID={1}, iComputerID={2}, szEdcCardNo={3}, szEdcCardExpire={4},  szEdcCardType={5}, szEdcCardHolderName={6}, szEdcApproveCode={7},  szTerminalID={8}, szCardIssueID={9}, szEdcResponseText={10}, szEdcTranID={11},  szEdcPayAmount={12}, szEdcMerchantID={13},  szEdcMerchantName={14}, szEdcReaderSerialNo={15}, szEdcRefNo={16}",
                iShopID, iTransactionID, iComputerID, MaskCardNoForLog(szEdcCardNo), szEdcCardExpire, szEdcCardType, szEdcCardHolderName, szEdcApproveCode,
                szTerminalID, szCardIssueID, szEdcResponseText, szEdcTranID, szEdcPayAmount, szEdcMerchantID, szEdcMerchantName,
                szEdcReaderSerialNo, szEdcRefNo));

            var result = new WS_ResultInfo();

            // Opened outside the try, so a connection failure is thrown to the caller rather than
            // returned as an ERROR result.
            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();

            // Terminal fields are renamed on the way in: szEdcTranID fills EDC_InvoiceNo,
            // szEdcCardType fills EDC_CardIssueName, szEdcMerchantID fills EDC_MerchantNo and
            // szEdcRefNo fills EDC_ReferenceNo. szEdcReaderSerialNo appears only in the log line
            // above.
            string qry = "insert into EDC_PaymentInfo(TransactionID, ComputerID, ShopID, PaymentAmount, "
                + " EDC_MerchantName, EDC_TransactionDate, EDC_TransactionTime, EDC_ApprovalCode, "
                + " EDC_InvoiceNo, EDC_TerminalID, EDC_CardIssueID, EDC_MerchantNo, EDC_CardIssueName, "
                + " EDC_CreditCardNo, EDC_CardExpireDate, EDC_ReferenceNo, EDC_CardHolderName, EDC_ResponseText, UpdateDateTime) "
                + " values(@transactionId, @computerId, @shopId, @paymentAmount, @edcMerchantName, @edcTransactionDate, "
                + " @edcTransactionTime, @edcApprovalCode, @edcInvoiceNo, @edcTerminalId, @edcCardIssueId, "
                + " @edcMerchantNo, @edcCardIssueName, @edcCreditCardNo, @edcCardExpire, @edcReferenceNo, @edcCardHolderName, "
                + " @edcResponseText, @updateDateTime);";

            try
            {
                MySqlCommand cmd = new MySqlCommand(qry, dbConn);
                // A fixed en-US culture keeps the formatted date on the Gregorian calendar with
                // ASCII digits, whatever culture the server runs under.
                var provider = new CultureInfo("en-US");
                cmd.Parameters.AddWithValue("@transactionId", iTransactionID);
                cmd.Parameters.AddWithValue("@computerId", iComputerID);
                cmd.Parameters.AddWithValue("@shopId", iShopID);
                cmd.Parameters.AddWithValue("@paymentAmount", szEdcPayAmount);
                cmd.Parameters.AddWithValue("@edcMerchantName", szEdcMerchantName);
                // yyMMdd gives six digits: a two-digit year, then month, then day. The HHmmss line
                // below gives 24-hour time. Each line reads DateTime.Now separately.
                cmd.Parameters.AddWithValue("@edcTransactionDate", String.Format(provider, "{0:yyMMdd}", DateTime.Now));
                cmd.Parameters.AddWithValue("@edcTransactionTime", String.Format(provider, "{0:HHmmss}", DateTime.Now));
                cmd.Parameters.AddWithValue("@edcApprovalCode", szEdcApproveCode);
                cmd.Parameters.AddWithValue("@edcInvoiceNo", szEdcTranID);
                cmd.Parameters.AddWithValue("@edcTerminalId", szTerminalID);
                cmd.Parameters.AddWithValue("@edcCardIssueId", szCardIssueID);
                cmd.Parameters.AddWithValue("@edcMerchantNo", szEdcMerchantID);
                cmd.Parameters.AddWithValue("@edcCardIssueName", szEdcCardType);
                cmd.Parameters.AddWithValue("@edcCreditCardNo", szEdcCardNo);
                cmd.Parameters.AddWithValue("@edcCardExpire", szEdcCardExpire);
                cmd.Parameters.AddWithValue("@edcReferenceNo", szEdcRefNo);
                cmd.Parameters.AddWithValue("@edcCardHolderName", szEdcCardHolderName);
                cmd.Parameters.AddWithValue("@edcResponseText", szEdcResponseText);
                // UpdateDateTime receives a full yyyy-MM-dd HH:mm:ss string rather than a DateTime
                // value.
                cmd.Parameters.AddWithValue("@updateDateTime", String.Format(provider, "{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));

                cmd.ExecuteNonQuery();

                result.iResultID = (int)WS_ResultID.SUCCESS;
            }
            catch (Exception ex)
            {
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.Message;

                // Only failures are logged here; a successful insert leaves no log line after the
                // call entry.
                LogInfo.WriteLogInfo(string.Format("+ Method - WSiOrder_JSON_LoggingEDCPaymentInfo Failed : " + ex.Message)); 

            }
            finally
            {
                if (dbConn != null) dbConn.Close();
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Keeps only the last four characters and replaces each earlier one with an asterisk, so
        /// the length is preserved. For example, a 16-character number ending in 1234 becomes
        /// twelve asterisks followed by 1234. Null, empty and strings of four or fewer characters
        /// are returned unchanged.
        /// </summary>
        private static string MaskCardNoForLog(string szCardNo)
        {
            if (string.IsNullOrEmpty(szCardNo) || szCardNo.Length <= 4) return szCardNo;
            return new string('*', szCardNo.Length - 4) + szCardNo.Substring(szCardNo.Length - 4);
        }



        /// <summary>
        /// Lists the table's order lines with checker process data by calling the shared helper
        /// with isListAllProcessData set to true.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_ListAllOrderCheckerProcessFromTableID(int iShopID, int iComputerID, int iStaffID, int iTableID)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_ListAllOrderCheckerProcessFromTableID : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}",
                    iShopID, iComputerID, iStaffID, iTableID));

            return GetLastOrderProcessList(iShopID, iComputerID, iStaffID, iTableID, true);
        }

        /// <summary>
        /// Same as the all-records endpoint, except that it passes false for isListAllProcessData.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_ListLastOrderCheckerProcessFromTableID(int iShopID, int iComputerID, int iStaffID, int iTableID)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_ListLastOrderCheckerProcessFromTableID : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}",
                    iShopID, iComputerID, iStaffID, iTableID));

            return GetLastOrderProcessList(iShopID, iComputerID, iStaffID, iTableID, false);
        }


        /// <summary>
        /// Shared body of the two checker-list endpoints. It asks POSWebManageTransaction for order
        /// lines and checker process details for the table, returns them as a JSON array inside
        /// szResultData, clears the table's current-access marker and closes the connection.
        /// isListAllProcessData is forwarded untouched.
        /// </summary>
        private string GetLastOrderProcessList(int iShopID, int iComputerID, int iStaffID, int iTableID, bool isListAllProcessData)
        {
            WS_ResultInfo result = new WS_ResultInfo();
            MySqlConnection dbConn = null;
            CDBUtil dbControl;
            string szErrorMsg;

            try
            {
                dbConn = ClassLibPOS.GetDatabaseConnection();
                dbControl = new CDBUtil();

                szErrorMsg = "";

                List<Data_OrderAndProcessDetail> aOrderProcessDetails = new List<Data_OrderAndProcessDetail>();
                // Zero means success. The list is filled through ref and the error text through
                // out.
                if (WebManageTransaction.POSWebManageTransaction.ListLastOrderDetailAndCheckerProcessFromTableID(dbControl,
                                                                        dbConn,
                                                                        System.DateTime.Now,
                                                                        iShopID,
                                                                        iComputerID,
                                                                        iStaffID,
                                                                        iTableID,
                                                                        isListAllProcessData,
                                                                        ref aOrderProcessDetails,
                                                                        out szErrorMsg) == 0)
                {
                    result.iResultID = (int)WS_ResultID.SUCCESS;
                    // The list is serialized on its own, so the client receives a JSON array as a
                    // string nested inside the outer JSON object. An empty list becomes [].
                    result.szResultData = JsonConvert.SerializeObject(aOrderProcessDetails);

                    LogInfo.WriteLogInfo("+ Success ListLastOrderCheckerProcessFromTableID");
                }
                else
                {
                    dbControl.CloseConnection(dbConn);
                    dbConn.Close();

                    LogInfo.WriteLogInfo("- Error!..ListLastOrderCheckerProcessFromTableID : " + szErrorMsg);

                    // A failure reported by the transaction layer uses the literal -2, while
                    // exceptions use WS_ResultID.ERROR.
                    result.iResultID = -2;
                    result.szResultData = szErrorMsg;

                    
                }


                // Remove Current Access Table
                ClassLibTableTrans.ClearCurrentAccessTable(iTableID);


                dbControl.CloseConnection(dbConn);
                dbConn.Close();


                return JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                // The log text names the last-order endpoint no matter which endpoint called,
                // because both share this body.
                LogInfo.WriteLogInfo("- Error WSiOrder_JSON_ListLastOrderCheckerProcessFromTableID : " + ex);

                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.ToString();

                return JsonConvert.SerializeObject(result);
            }
            finally
            {
                if (dbConn != null) dbConn.Close();
            }
        }

        /// <summary>
        /// Takes a table ID, first finds the open transaction on that table, and then lists that
        /// transaction's order lines with checker process details. A failed table lookup returns
        /// ERROR and a failed listing returns -2. Both failures still clear the table's
        /// current-access marker and close the connection.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_ListOrderDetailCheckerProcessFromTransactionID(int iShopID, int iComputerID, int iStaffID, int iTableID)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_ListOrderDetailCheckerProcessFromTransactionID : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}",
                    iShopID, iComputerID, iStaffID, iTableID));


            WS_ResultInfo result = new WS_ResultInfo();
            MySqlConnection dbConn = null;
            CDBUtil dbControl;
            string szErrorMsg;
            int iTransactionID;
            int iTransactionComputerID;

            try
            {
                dbConn = ClassLibPOS.GetDatabaseConnection();
                dbControl = new CDBUtil();

                szErrorMsg = "";
                // Both IDs start at zero and only mean something after the lookup returns zero.
                iTransactionID = 0;
                iTransactionComputerID = 0;
                // A nonzero return means no open transaction could be resolved for the table;
                // szErrorMsg holds the reason.
                if (WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbControl, dbConn,
                                                                                                           iShopID, iTableID,
                                                               ref iTransactionID, ref iTransactionComputerID, ref szErrorMsg) != 0)
                {
                    dbControl.CloseConnection(dbConn);
                    dbConn.Close();

                    LogInfo.WriteLogInfo("- Error!...ListOrderDetailCheckerProcessFromTransactionID -> GetOpenTransactionIDComputerIDFromTableID: " + szErrorMsg);

                    result.iResultID = (int)WS_ResultID.ERROR;
                    result.szResultData = szErrorMsg;
                }
                else
                {
                    List<Data_OrderAndProcessDetail> aOrderProcessDetails = new List<Data_OrderAndProcessDetail>();
                    int iRes;
                    // The transaction is addressed by the computer ID found in the lookup, not by
                    // iComputerID. The list comes back through out, replacing the instance created
                    // above.
                    iRes = WebManageTransaction.POSWebManageTransaction.ListOrderDetailAndCheckerProcessFromTransactionID(dbControl,
                                                                                                                          dbConn,
                                                                                                                          System.DateTime.Now,
                                                                                                                          iShopID,
                                                                                                                          iComputerID,
                                                                                                                          iStaffID,
                                                                                                                          iTransactionID,
                                                                                                                          iTransactionComputerID,
                                                                                                                          out aOrderProcessDetails,
                                                                                                                          out szErrorMsg);
                    if (iRes == 0)
                    {
                        result.iResultID = (int)WS_ResultID.SUCCESS;
                        // As in the shared list helper, the payload is a JSON array carried as a
                        // string inside the outer result.
                        result.szResultData = JsonConvert.SerializeObject(aOrderProcessDetails);

                        LogInfo.WriteLogInfo("+ Success ListOrderDetailCheckerProcessFromTransactionID");
                    }
                    else
                    {
                        dbControl.CloseConnection(dbConn);
                        dbConn.Close();

                        LogInfo.WriteLogInfo("- Error!..ListOrderDetailCheckerProcessFromTransactionID : " + szErrorMsg);

                        result.iResultID = -2;
                        result.szResultData = szErrorMsg;
                    }
                }


                

                // Remove Current Access Table
                ClassLibTableTrans.ClearCurrentAccessTable(iTableID);


                dbControl.CloseConnection(dbConn);
                dbConn.Close();


                return JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error WSiOrder_JSON_ListOrderDetailCheckerProcessFromTransactionID : " + ex);

                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.ToString();

                return JsonConvert.SerializeObject(result);
            }
            finally
            {
                if (dbConn != null) dbConn.Close();
            }
        }

        /// <summary>
        /// Resolves a scanned table bar code into its table, transaction and order details with
        /// checker process data. This method and the next one serialize both the payload and the
        /// outer result with JavaScriptSerializer instead of Json.NET, so any DateTime values use
        /// its \/Date(...)\/ form. No table marker is cleared, and nothing is logged on success.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_TableBarCode_GetTransactionDetailAndCheckerProcess(int iShopID, int iComputerID, int iStaffID, string szTableBarCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_TableBarCode_GetTransactionDetailAndCheckerProcess : shopId={0}, computerId={1}, staffId={2}, tableBarCode={3}", iShopID, iComputerID, iStaffID, szTableBarCode));
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            WS_ResultInfo result = new WS_ResultInfo();
            MySqlConnection dbConn = null;
            try
            {
                dbConn = ClassLibPOS.GetDatabaseConnection();
                CDBUtil dbControl = new CDBUtil();
                Data_TableBarCodeAndTransactionOrderDetail dataTableBarCodeAndTransOrderDetail = new Data_TableBarCodeAndTransactionOrderDetail();
                string szErrorMsg = "";
                // Zero means the out object was filled; any other value leaves szErrorMsg with the
                // reason, which is returned under ERROR.
                int iRes = WebManageTransaction.POSWebManageTransaction.TableBarCode_GetTransactionDetailAndCheckerProcess(dbControl,
                                                                        dbConn,
                                                                        System.DateTime.Now,
                                                                        iShopID,
                                                                        iComputerID,
                                                                        iStaffID,
                                                                        szTableBarCode,
                                                                        out dataTableBarCodeAndTransOrderDetail,
                                                                        out szErrorMsg);
                if (iRes == 0)
                {
                    result.iResultID = (int)WS_ResultID.SUCCESS;
                    result.szResultData = serializer.Serialize(dataTableBarCodeAndTransOrderDetail);
                }
                else
                {
                    result.iResultID = (int)WS_ResultID.ERROR;
                    result.szResultData = szErrorMsg;
                }
            }
            catch (Exception ex)
            {
                // Only the message reaches the log and the client here, not the stack trace.
                LogInfo.WriteLogInfo("- Error WSiOrder_JSON_TableBarCode_GetTransactionDetailAndCheckerProcess : " + ex.Message);
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.Message;
            }
            finally
            {
                if (dbConn != null) dbConn.Close();
            }
            return serializer.Serialize(result);
        }

        /// <summary>
        /// Asks the transaction layer for the current number tied to a table bar code within a
        /// transaction, and returns it as a decimal string in szResultData. Only an exception
        /// produces ERROR; any integer returned, zero or negative included, is reported as SUCCESS.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_TableBarCode_GetCurrentNoForProcessOrder(int iShopID, int iComputerID, int iStaffID, int iTransID, int iTableBarCodeID)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_TableBarCode_GetCurrentNoForProcessOrder : shopId={0}, computerId={1}, staffId={2}, transactionId={3}, tableBarCodeId={4}", iShopID, iComputerID, iStaffID, iTransID, iTableBarCodeID));
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            WS_ResultInfo result = new WS_ResultInfo();
            MySqlConnection dbConn = null;
            try
            {
                dbConn = ClassLibPOS.GetDatabaseConnection();
                CDBUtil dbControl = new CDBUtil();

                // iComputerID is passed both as the requesting computer and as the transaction's
                // computer, so the transaction is looked up under the caller's computer ID.
                int iCurrTableBarCode = WebManageTransaction.POSWebManageTransaction.TableBarCode_GetCurrentNoForProcessOrder(dbControl,
                                                                        dbConn,
                                                                        System.DateTime.Now,
                                                                        iShopID,
                                                                        iComputerID,
                                                                        iStaffID,
                                                                        iTransID,
                                                                        iComputerID,
                                                                        iTableBarCodeID);
                result.iResultID = (int)WS_ResultID.SUCCESS;
                result.szResultData = iCurrTableBarCode.ToString();
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error WSiOrder_JSON_TableBarCode_GetCurrentNoForProcessOrder : " + ex.Message);
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.Message;
            }
            finally
            {
                if (dbConn != null) dbConn.Close();
            }
            return serializer.Serialize(result);
        }

        /// <summary>
        /// Passes the member profile fields unchanged to ClassLibPOS.InsertOrUpdateMember and
        /// returns the ID it yields, as a string, in szResultData. The connection is opened before
        /// the try, so a connection failure is thrown to the caller rather than returned as ERROR.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_InsertOrUpdateMember(int staffId,
                                                        string memberGroupCode,
                                                        string memberGroupName,
                                                        string memberCardNo,
                                                        string memberGender,
                                                        string memberFirstName,
                                                        string memberLastName,
                                                        string memberBirthDay,
                                                        string memberAddress1,
                                                        string memberAddress2,
                                                        string city,
                                                        string province,
                                                        string zipCode,
                                                        string telephone,
                                                        string mobile,
                                                        string email)
        {
            // The whole profile, card number included, is logged as received.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_InsertOrUpdateMember : staffId={0}, memberGroupCode={1}, memberGroupName={2}, memberCardNo={3}, memberGender={4}, memberFirstName={5}, memberLastName={6}, memberBirthDay={7}, memberAddress1={8}, memberAddress2={9}, city={10}, province={11}, zipCode={12}, telephone={13}, mobile={14}, email={15}",
                staffId, memberGroupCode, memberGroupName, memberCardNo, memberGender, memberFirstName, memberLastName, memberBirthDay, memberAddress1, memberAddress2, city, province, zipCode, telephone, mobile, email));

            var result = new WS_ResultInfo();
            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            try
            {
                var memberId = ClassLibPOS.InsertOrUpdateMember(dbConn,
                                                                       staffId,
                                                                       memberGroupCode,
                                                                       memberGroupName,
                                                                       memberCardNo,
                                                                       memberGender,
                                                                       memberFirstName,
                                                                       memberLastName,
                                                                       memberBirthDay,
                                                                       memberAddress1,
                                                                       memberAddress2,
                                                                       city,
                                                                       province,
                                                                       zipCode,
                                                                       telephone,
                                                                       mobile,
                                                                       email);
                result.iResultID = (int)WS_ResultID.SUCCESS;
                result.szResultData = memberId.ToString();
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, and this path writes nothing to the log.
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.Message;
            }
            finally
            {
                if (dbConn != null) dbConn.Close();
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns every row and column of the advertisement table. Json.NET turns the DataTable
        /// into a JSON array with one object per row, keyed by column name, and that array travels
        /// as a string inside the outer result. Nothing is logged, and the connection and CDBUtil
        /// are created before the try.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_LoadAdvertisement()
        {
            MySqlConnection dbConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbControl = new CDBUtil();
            WS_ResultInfo result = new WS_ResultInfo();
            try
            {
                string sql = "select * from advertisement";
                DataTable dt = dbControl.List(sql, dbConn);

                result.iResultID = (int)WS_ResultID.SUCCESS;
                result.szResultData = JsonConvert.SerializeObject(dt);
            }
            catch (Exception ex)
            {
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = ex.Message;
            }
            finally
            {
                if (dbConn != null) dbConn.Close();
            }
            return JsonConvert.SerializeObject(result);
        }
    }

    /// <summary>
    /// Numbering starts at 1, so QueueData is 1 and CallQueue is 2; the default value 0 matches
    /// neither member.
    /// </summary>
    public enum eQueueSignaneCmdType
    {
        QueueData = 1,
        CallQueue
    }

    /// <summary>
    /// EatHere is 1, TakeAway 2, Delivery 3 and Deposit 4; zero, the default, is not a named
    /// member.
    /// </summary>
    public enum eSaleMode
    {
        EatHere = 1,
        TakeAway,
        Delivery,
        Deposit
    }

}
