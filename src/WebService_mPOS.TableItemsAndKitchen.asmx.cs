/*
 * Exposes ASMX web methods that return strings, mostly JSON, for table work and kitchen order
 * status in the POS: merging tables, moving or deleting ordered items, printing a table's bill,
 * returning its bill summary, loading the table layout and switching kitchen checker states.
 * Methods that use the database directly log the call, open a MySQL connection from ClassLibPOS,
 * and do the work through ClassLibTableTrans or POSWebManageTransaction. They wrap the outcome in
 * a WS_ResultInfo whose iResultID is SUCCESS or ERROR and whose szResultData carries a message or
 * a nested JSON payload. Merging, moving and, unless bypassed, deleting first pass each table
 * involved to CheckTableAccessComputer and give up on any non-negative answer. After the change
 * runs, they call ClearCurrentAccessTable on those tables. List parameters arrive as bracketed,
 * comma-separated text and are turned into int arrays by one repeated pattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using POSTypeClass;
using System.Web;
using System.Web.Services;
using MySql.Data.MySqlClient;
using WebManageTransaction;
using Newtonsoft.Json;

namespace WebService_mPOS
{
    public partial class WebService_mPOS : System.Web.Services.WebService
    {
        /// <summary>
        /// Merges the current table into the target table through ClassLibTableTrans.MergeTable
        /// once both tables pass the access check. The JSON reply carries SUCCESS or ERROR and the
        /// library's message, which may be empty. szDeviceCode is only written to the log.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_MergeTable(int iShopID, int iComputerID, int iStaffID, int iCurTableID, int iMergeToTableID, string szListReasonID, string szReasonMergeTable, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_MergeTable : iShopID={0}, iComputerID={1}, iStaffID={2}, iCurTableID={3}, iMergeToTableID={4}, szListReasonID={5}, szReasonText={6}, szDeviceCode={7}", iShopID, iComputerID, iStaffID, iCurTableID, iMergeToTableID, szListReasonID, szReasonMergeTable, szDeviceCode));
            WS_ResultInfo ResultInfo = new WS_ResultInfo();

            // This connection and CDBUtil serve only the two access checks; MergeTable receives
            // IDs rather than this connection, and the finally block closes it after the merge.
            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil pCDBUtil = new POSMySQL.POSControl.CDBUtil();
            string szErrorMessage = "";
             // A non-negative result from CheckTableAccessComputer ends the request with the
             // message it filled in; only a negative result lets the merge go on. The current
             // table is checked first, so when both tables are blocked only its message is
             // returned.
             int iResult = ClassLibPOS.CheckTableAccessComputer(myConn, pCDBUtil, iCurTableID, ref szErrorMessage);
            if (iResult >= 0)
            {
                // Early returns sit outside the try, so the finally below does not run for them,
                // and the connection is closed here by hand through both CDBUtil and the
                // connection itself.
                pCDBUtil.CloseConnection(myConn);
                myConn.Close();

                LogInfo.WriteLogInfo(szErrorMessage);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = szErrorMessage;
                return JsonConvert.SerializeObject(ResultInfo);
            }

            // The same check is made for the target table, reusing szErrorMessage, which the first
            // check may already have written into.
            iResult = ClassLibPOS.CheckTableAccessComputer(myConn, pCDBUtil, iMergeToTableID, ref szErrorMessage);
            if (iResult >= 0)
            {
                pCDBUtil.CloseConnection(myConn);
                myConn.Close();

                LogInfo.WriteLogInfo(szErrorMessage);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = szErrorMessage;
                return JsonConvert.SerializeObject(ResultInfo);
            }


            // Reason IDs may come as a JSON-style array, so brackets are stripped before
            // splitting: "[3,5]" becomes "3,5" and then {3, 5}.
            szListReasonID = szListReasonID.Replace("[", "").Replace("]", "");
            int[] listReasonIDArray;

            // An empty list, including "[]" after stripping, is passed to MergeTable as null
            // rather than as an empty array.
            if (szListReasonID == "")
            {
                listReasonIDArray = null;
            }
            else
            {
                var listReasonIDSplit = szListReasonID.Split(',');
                listReasonIDArray = new int[listReasonIDSplit.Length];
                // From here on iResult no longer holds the access check result; it is reused as
                // the write index into listReasonIDArray.
                iResult = 0;
                foreach (var szReasonID in listReasonIDSplit)
                {
                    int reasonId = 0;
                    // TryParse leaves reasonId at 0 for any entry it cannot read, so "[3,x]" gives
                    // {3, 0} without an error. Surrounding spaces are accepted, so "3, 5" still
                    // gives {3, 5}.
                    int.TryParse(szReasonID, out reasonId);
                    listReasonIDArray[iResult] = reasonId;
                    iResult++;
                }
            }
            try
            {
                // Cleared so that any text the access checks wrote is not returned as the merge
                // result.
                szErrorMessage = "";

                if (ClassLibTableTrans.MergeTable(iShopID, iComputerID, iStaffID, iCurTableID, iMergeToTableID, listReasonIDArray, szReasonMergeTable, ref szErrorMessage))
                {
                    ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    LogInfo.WriteLogInfo(string.Format("+ Success Merge Table : Table1={0} + Table2={1}", iCurTableID, iMergeToTableID));
                }
                else
                {
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    LogInfo.WriteLogInfo("- Error Merge Table : " + szErrorMessage);
                }

                // Both tables are released whether the merge succeeded or failed; if MergeTable
                // throws, control goes to the catch, which does not make these calls.
                ClassLibTableTrans.ClearCurrentAccessTable(iCurTableID);
                ClassLibTableTrans.ClearCurrentAccessTable(iMergeToTableID);

                ResultInfo.szResultData = szErrorMessage;
                return JsonConvert.SerializeObject(ResultInfo);
            }
            catch (Exception exc)
            {
                // The full exception text, stack trace included, goes back to the client as
                // szResultData.
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = exc.ToString();
                return JsonConvert.SerializeObject(ResultInfo);
            }
            finally
            {
                // Runs after the normal and exception paths of the try, but not after the early
                // returns above, which close the connection themselves.
                pCDBUtil.CloseConnection(myConn);
            }
        }

        /// <summary>
        /// Moves selected ordered items from one table to another, following the same access check,
        /// reason parsing and release steps as the merge method. The items arrive as a JSON list of
        /// Data_OrderAndAmount.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_TableMoveSomeMenuItemToOtherTable(int iShopID, int iComputerID, int iStaffID, int iFromTableID, int iToTableID, string szJSonListMoveMenuObj, string szListReasonID, string szReasonText, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_TableMoveSomeMenuItemToOtherTable : iShopID={0}, iComputerID={1}, iStaffID={2}, iFromTableID={3}, iToTableID={4}, szListMoveMenuObj={5}, szListReasonID={6}, szReasonText={7}, szDeviceCode={8}", iShopID, iComputerID, iStaffID, iFromTableID, iToTableID, szJSonListMoveMenuObj, szListReasonID, szReasonText, szDeviceCode));
            // Brackets are stripped here, before the access checks, so that "[]" reaches the empty
            // test below as "" and becomes null.
            szListReasonID = szListReasonID.Replace("[", "").Replace("]", "");
            WS_ResultInfo ResultInfo = new WS_ResultInfo();

            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil pCDBUtil = new POSMySQL.POSControl.CDBUtil();
            string szErrorMessage = "";
            // The source table is checked first, then the target; either non-negative result ends
            // the request with that check's message.
            int iResult = ClassLibPOS.CheckTableAccessComputer(myConn, pCDBUtil, iFromTableID, ref szErrorMessage);
            if (iResult >= 0)
            {
                pCDBUtil.CloseConnection(myConn);
                myConn.Close();

                LogInfo.WriteLogInfo(szErrorMessage);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = szErrorMessage;
                return JsonConvert.SerializeObject(ResultInfo);
            }

            iResult = ClassLibPOS.CheckTableAccessComputer(myConn, pCDBUtil, iToTableID, ref szErrorMessage);
            if (iResult >= 0)
            {
                pCDBUtil.CloseConnection(myConn);
                myConn.Close();

                LogInfo.WriteLogInfo(szErrorMessage);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = szErrorMessage;
                return JsonConvert.SerializeObject(ResultInfo);
            }

            int[] listReasonIDArray;

            if (szListReasonID == "")
            {
                listReasonIDArray = null;
            }
            else
            {
                var listReasonIDSplit = szListReasonID.Split(',');
                listReasonIDArray = new int[listReasonIDSplit.Length];
               // iResult is reused as the array index, as in the merge method: "[2,4]" gives {2,
               // 4}, and an unreadable entry gives 0.
               iResult = 0;
                foreach (var szReasonID in listReasonIDSplit)
                {
                    int reasonId = 0;
                    int.TryParse(szReasonID, out reasonId);
                    listReasonIDArray[iResult] = reasonId;
                    iResult++;
                }
            }
            // Reset so that only MoveSomeMenuToOtherTable's message, not the access checks', is
            // returned.
            szErrorMessage = "";

            try
            {
                // Deserialising inside the try means malformed JSON comes back as an ERROR reply
                // with the exception text, and the finally still closes the connection.
                List<Data_OrderAndAmount> MoveMenuObject = JsonConvert.DeserializeObject<List<Data_OrderAndAmount>>(szJSonListMoveMenuObj);

                if (ClassLibTableTrans.MoveSomeMenuToOtherTable(iShopID, iComputerID, iStaffID, iFromTableID, iToTableID, MoveMenuObject, listReasonIDArray, szReasonText, ref szErrorMessage))
                {
                    ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    // The success log records the raw JSON of the moved items rather than the
                    // parsed list.
                    LogInfo.WriteLogInfo(string.Format("+ Success Move Some Menu Items : From TableID : {0} to TableID : {1} : MoveItem : {2}", iFromTableID, iToTableID, szJSonListMoveMenuObj));
                }
                else
                {
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    LogInfo.WriteLogInfo("- Error Move Some Menu Items : " + szErrorMessage);
                }

                // Same release rule as the merge: both tables are released after either outcome,
                // and neither is released when an exception is thrown.
                ClassLibTableTrans.ClearCurrentAccessTable(iFromTableID);
                ClassLibTableTrans.ClearCurrentAccessTable(iToTableID);

                ResultInfo.szResultData = szErrorMessage;
                return JsonConvert.SerializeObject(ResultInfo);
            }
            catch (Exception exc)
            {
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = exc.ToString();
                return JsonConvert.SerializeObject(ResultInfo);
            }
            finally
            {
                pCDBUtil.CloseConnection(myConn);
            }
        }

        /// <summary>
        /// Deletes whole ordered items from one table with the access check. It passes an empty
        /// delete amount and false for the bypass flag to the shared TableDeleteMenuItems helper.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_TableDeleteMenuItems(int iShopID, int iComputerID, int iStaffID, int iTableID, string szListOrderID, string szListReasonID, string szReasonDelete, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_TableDeleteMenuItems : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szListOrderID={4}, szListReasonID={5}, szReasonDelete={6}, szDeviceCode={7}", iShopID, iComputerID, iStaffID, iTableID, szListOrderID, szListReasonID, szReasonDelete, szDeviceCode));

            return TableDeleteMenuItems(iShopID, iComputerID, iStaffID, iTableID, szListOrderID, "", szListReasonID, szReasonDelete, szDeviceCode, false);
        }

        /// <summary>
        /// Shared body for the four delete web methods. It optionally runs the access check, then
        /// parses the order ID, amount and reason lists from bracketed, comma-separated text into
        /// int arrays. It then calls ClassLibTableTrans.TableDeleteMenuItems and releases the
        /// table. When isSkipCheckComputerAccess is true it goes straight to parsing, so the table
        /// is changed whatever CheckTableAccessComputer would have said.
        /// </summary>
        private string TableDeleteMenuItems(int iShopID, int iComputerID, int iStaffID, int iTableID, string szListOrderID, 
                                            string szDeleteAmount, string szListReasonID, string szReasonDelete, string szDeviceCode,
                                            bool isSkipCheckComputerAccess)
        {
            WS_ResultInfo ResultInfo = new WS_ResultInfo();
            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil pCDBUtil = new POSMySQL.POSControl.CDBUtil();
            // Left unassigned here; both paths assign it before its ref use, either in the check
            // block or at the reset further down.
            string szErrorMessage;
            if (!isSkipCheckComputerAccess)
            {
                szErrorMessage = "";
                int iResult = ClassLibPOS.CheckTableAccessComputer(myConn, pCDBUtil, iTableID, ref szErrorMessage);
                // Same rule as the other methods: a non-negative result ends the call with the
                // check's message. The connection is closed by hand because the finally is not
                // reached.
                if (iResult >= 0)
                {
                    pCDBUtil.CloseConnection(myConn);
                    myConn.Close();

                    LogInfo.WriteLogInfo(szErrorMessage);
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    ResultInfo.szResultData = szErrorMessage;
                    return JsonConvert.SerializeObject(ResultInfo);
                }

            }
           

            // All three lists are stripped the same way, so "[10,11]", "[1,2]" and "[4]" become
            // "10,11", "1,2" and "4".
            szListOrderID = szListOrderID.Replace("[", "").Replace("]", "");
            szDeleteAmount = szDeleteAmount.Replace("[", "").Replace("]", "");
            szListReasonID = szListReasonID.Replace("[", "").Replace("]", "");

            int[] listReasonIDArray;
            int[] listOrderIDArray;
            int[] listDeleteAmountArray;

            if (szListReasonID == "")
            {
                listReasonIDArray = null;
            }
            else
            {
                var listReasonIDSplit = szListReasonID.Split(',');
                listReasonIDArray = new int[listReasonIDSplit.Length];
                int iResult = 0;
                foreach (var szReasonID in listReasonIDSplit)
                {
                    int reasonId = 0;
                    int.TryParse(szReasonID, out reasonId);
                    listReasonIDArray[iResult] = reasonId;
                    iResult++;
                }
            }

            // Order IDs are parsed like reason IDs: empty gives null, and an unreadable entry
            // gives 0. With "[10,11]" the array is {10, 11}.
            if (szListOrderID == "")
            {
                listOrderIDArray = null;
            }
            else
            {
                var listOrderIDSplit = szListOrderID.Split(',');
                listOrderIDArray = new int[listOrderIDSplit.Length];
                int iResult = 0;
                foreach (var orderId in listOrderIDSplit)
                {
                    int orderID = 0;
                    int.TryParse(orderId, out orderID);
                    listOrderIDArray[iResult] = orderID;
                    iResult++;
                }
            }

            // An empty amount list becomes an empty array, not null, unlike the order and reason
            // lists. The whole-item delete methods always take this branch because they pass "".
            // With "[1,2]" the array is {1, 2}.
            if (szDeleteAmount == "")
            {
                listDeleteAmountArray = new int[] { };
            }
            else
            {
                var szDeleteAmountSplit = szDeleteAmount.Split(',');
                listDeleteAmountArray = new int[szDeleteAmountSplit.Length];
                int iResult = 0;
                foreach (var amountSplit in szDeleteAmountSplit)
                {
                    int deleteAmount = 0;
                    int.TryParse(amountSplit, out deleteAmount);
                    listDeleteAmountArray[iResult] = deleteAmount;
                    iResult++;
                }
            }

            // Cleared so that a message left by a passed access check is not returned.
            szErrorMessage = "";

            try
            {
                if (ClassLibTableTrans.TableDeleteMenuItems(iShopID, iComputerID, iStaffID, iTableID, listOrderIDArray, listDeleteAmountArray, listReasonIDArray, szReasonDelete, ref szErrorMessage))
                {
                    ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    LogInfo.WriteLogInfo(string.Format("+ Success Table Delete Menu Items : TableID : {0} ", iTableID));
                }
                else
                {
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    LogInfo.WriteLogInfo("- Error Table Delete Menu Items : " + szErrorMessage);
                }

                // The single table is released after success or failure; an exception skips this
                // and lands in the catch.
                ClassLibTableTrans.ClearCurrentAccessTable(iTableID);

                ResultInfo.szResultData = szErrorMessage;
                return JsonConvert.SerializeObject(ResultInfo);
            }
            catch (Exception exc)
            {
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = exc.ToString();
                return JsonConvert.SerializeObject(ResultInfo);
            }
            finally
            {
                pCDBUtil.CloseConnection(myConn);
            }
        }

        /// <summary>
        /// Deletes given amounts of ordered items from one table, with the access check.
        /// szDeleteAmount is a bracketed, comma-separated list parsed by the shared helper.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_TableDeleteMenuItemsWithAmount(int iShopID, int iComputerID, int iStaffID, int iTableID, string szListOrderID, string szDeleteAmount, string szListReasonID, string szReasonDelete, string szDeviceCode)
        {
            // The format places {8} for szDeleteAmount between {4} and {5}, and szDeleteAmount is
            // passed last to fill that ninth slot.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_TableDeleteMenuItemsWithAmount : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szListOrderID={4}, szDeleteAmount={8}, szListReasonID={5}, szReasonDelete={6}, szDeviceCode={7}", iShopID, iComputerID, iStaffID, iTableID, szListOrderID , szListReasonID, szReasonDelete, szDeviceCode, szDeleteAmount));

            return TableDeleteMenuItems(iShopID, iComputerID, iStaffID, iTableID, szListOrderID, szDeleteAmount, szListReasonID, szReasonDelete, szDeviceCode, false);
        }

        /// <summary>
        /// Whole-item delete that passes true for the bypass flag, so no access check is made on
        /// the table before deletion.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_TableDeleteMenuItemsByPassAccessComputer(int iShopID, int iComputerID, int iStaffID, int iTableID, string szListOrderID, string szListReasonID, string szReasonDelete, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_TableDeleteMenuItemsByPassAccessComputer : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szListOrderID={4}, szListReasonID={5}, szReasonDelete={6}, szDeviceCode={7}", iShopID, iComputerID, iStaffID, iTableID, szListOrderID, szListReasonID, szReasonDelete, szDeviceCode));

            return TableDeleteMenuItems(iShopID, iComputerID, iStaffID, iTableID, szListOrderID, "", szListReasonID, szReasonDelete, szDeviceCode, true);
        }

        /// <summary>
        /// Amount-based delete with the access check skipped; its log format uses the same {8} slot
        /// for szDeleteAmount.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_TableDeleteMenuItemsWithAmountByPassAccessComputer(int iShopID, int iComputerID, int iStaffID, int iTableID, string szListOrderID, string szDeleteAmount, string szListReasonID, string szReasonDelete, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_TableDeleteMenuItemsWithAmountByPassAccessComputer : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szListOrderID={4}, szDeleteAmount={8}, szListReasonID={5}, szReasonDelete={6}, szDeviceCode={7}", iShopID, iComputerID, iStaffID, iTableID, szListOrderID, szListReasonID, szReasonDelete, szDeviceCode, szDeleteAmount));

            return TableDeleteMenuItems(iShopID, iComputerID, iStaffID, iTableID, szListOrderID, szDeleteAmount, szListReasonID, szReasonDelete, szDeviceCode, true);
        }

        /// <summary>
        /// Looks up the table's open transaction and prints its bill detail through
        /// PrintBillDetail, using a shop configuration file found relative to the running assembly.
        /// The body matches WSiOrder_JSON_TablePrintLongBill line for line. It makes no access
        /// check and no ClearCurrentAccessTable call.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_RepeatOrderTable(int iShopID, int iComputerID, int iStaffID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_RepeatOrderTable : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szDeviceCode={4}", iShopID, iComputerID, iStaffID, iTableID, szDeviceCode));
            var ResultInfo = new WS_ResultInfo();

            try
            {
                // The connection is opened inside the try; only the normal path below closes it,
                // and the catch does not.
                var pConn = ClassLibPOS.GetDatabaseConnection();
                var pCDBUtil = new POSMySQL.POSControl.CDBUtil();
                var ptrTransactionDetail = new Data_TransactionDetail();
                var TableDetail = new Data_TableDetail();

                string szErrorMessage = "";

                // A return of 0 means the table's transaction was found and ptrTransactionDetail
                // is filled; any other value leaves its message in szErrorMessage.
                if (POSWebManageTransaction.GetTransactionDetailFromTableID(pCDBUtil, pConn, DateTime.Now, iShopID, iComputerID, iStaffID, iTableID, ref ptrTransactionDetail, ref TableDetail, ref szErrorMessage) == 0)
                {
                    
                    // CodeBase is a file: URI of the assembly. Two GetDirectoryName calls step up
                    // from the file to its folder and then to that folder's parent, and the string
                    // still begins with the scheme prefix.
                    string szPath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
                    String szShopPath = szPath + "\\Resources\\Shop\\pRoMiSeFrontRes.xml";
                    // Remove(0, 6) cuts the first six characters. These are the "file:\" prefix
                    // left after GetDirectoryName normalises the URI, so what remains is a local
                    // path.
                    szShopPath = szShopPath.Remove(0, 6);
                    LogInfo.WriteLogInfo("+ Config FileName : " + szShopPath);

                    // The transaction and its computer ID both come from the detail just loaded,
                    // not from the iComputerID parameter. The message PrintBillDetail leaves is
                    // returned even on success.
                    int iResult = POSWebManageTransaction.PrintBillDetail(pCDBUtil, pConn, DateTime.Now, iShopID, iComputerID, iStaffID, szShopPath, 1, ptrTransactionDetail.TransactionID, ptrTransactionDetail.ComputerID, "", null, ref szErrorMessage);
                    if (iResult == 0)
                    {
                        ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                        ResultInfo.szResultData = szErrorMessage;
                        LogInfo.WriteLogInfo("+ Success Print Bill Detail : TableID=" + ptrTransactionDetail.TableID + "\r\nResult : " + szErrorMessage);
                    }
                    else
                    {
                        ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                        ResultInfo.szResultData = szErrorMessage;
                        LogInfo.WriteLogInfo("- Fail PrintBillDetail : " + szErrorMessage);
                    }
                }
                else
                {
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    ResultInfo.szResultData = szErrorMessage;
                    LogInfo.WriteLogInfo("- Fail GetTransactionDetailFromTableID : " + szErrorMessage);
                }

                // Reached after both the print success and failure branches, and after a failed
                // lookup; an exception skips it.
                pCDBUtil.CloseConnection(pConn);
                pConn.Close();

                return JsonConvert.SerializeObject(ResultInfo);

            }
            catch (Exception exc)
            {
                // The log names PrintBillDetail whichever step threw, including the lookup and the
                // path handling.
                LogInfo.WriteLogInfo("- Error WebManageTransaction.POSWebManageTransaction.PrintBillDetail : " + exc);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = exc.ToString();
                return JsonConvert.SerializeObject(ResultInfo);
            }
        }

        /// <summary>
        /// Same as WSiOrder_JSON_ShowSummaryBillDetail, but the caller chooses langId.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_ShowSummaryBillDetailWithLangID(int iShopID, int iComputerID, int iStaffID, int iTableID, string szReason, string szDeviceCode, int langId)
        {
            return ShowSummaryBillDetail(iShopID, iComputerID, iStaffID, iTableID, szReason, szDeviceCode, langId);
        }

        /// <summary>
        /// Fixes langId at 1 and delegates to the shared summary helper.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_ShowSummaryBillDetail(int iShopID, int iComputerID, int iStaffID, int iTableID, string szReason, string szDeviceCode)
        {
            return ShowSummaryBillDetail(iShopID, iComputerID, iStaffID, iTableID, szReason, szDeviceCode, 1);
        }

        /// <summary>
        /// Loads the table's transaction detail for the given langId, then fills the order summary
        /// for that transaction. On success szResultData holds the transaction detail serialised to
        /// JSON, so the reply nests JSON as a string inside JSON and the client has to parse twice.
        /// </summary>
        private string ShowSummaryBillDetail(int iShopID, int iComputerID, int iStaffID, int iTableID, string szReason, string szDeviceCode, int langId)
        {
            // Both public variants log under the name WSiOrder_JSON_ShowSummaryBillDetail and
            // differ only by the langId shown.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_ShowSummaryBillDetail : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szReason={4}, szDeviceCode={5}, langId={6}", iShopID, iComputerID, iStaffID, iTableID, szReason, szDeviceCode, langId));
            
            var resultService = new WS_ResultInfo();

            try
            {
                var pConn = ClassLibPOS.GetDatabaseConnection();
                var pCDBUtil = new POSMySQL.POSControl.CDBUtil();
                var transactionDetailAndOrderSummary =
                    new Data_WebService_TransactionDetailAndDisplaySummaryOrder();

                var tableDetail = new Data_TableDetail();

                var szErrorMessage = "";

                // The detail is written by ref straight into the TransactionDetail field of the
                // combined object, so the summary call below can read its IDs from there.
                if (POSWebManageTransaction.GetTransactionDetailFromTableID(
                        pCDBUtil, 
                        pConn, 
                        DateTime.Now, 
                        iShopID, 
                        iComputerID, 
                        iStaffID, 
                        iTableID, 
                        langId,
                        ref transactionDetailAndOrderSummary.TransactionDetail, 
                        ref tableDetail, 
                        ref szErrorMessage) == 0)
                {
                    // TransactionID and ComputerID are passed by ref from the loaded detail, and
                    // DisplayOrderSummary is filled in place; a non-zero return marks failure.
                    if (POSWebManageTransaction.DisplaySummaryOrderListByOrderName(
                            pCDBUtil, 
                            pConn, 
                            DateTime.Now, 
                            iShopID, 
                            iComputerID, 
                            iStaffID, 
                            ref transactionDetailAndOrderSummary.TransactionDetail.TransactionID, 
                            ref transactionDetailAndOrderSummary.TransactionDetail.ComputerID, 
                            ref transactionDetailAndOrderSummary.DisplayOrderSummary, 
                            ref szErrorMessage) != 0)
                    {
                        resultService.iResultID = (int)WS_ResultID.ERROR;
                        resultService.szResultData = szErrorMessage;
                        LogInfo.WriteLogInfo("- Fail Display OrderSummary : " + szErrorMessage);
                    }
                    else
                    {
                        resultService.iResultID = (int)WS_ResultID.SUCCESS;

                        // Only TransactionDetail is serialised; the DisplayOrderSummary filled
                        // above is not part of the reply.
                        resultService.szResultData =
                            JsonConvert.SerializeObject(transactionDetailAndOrderSummary.TransactionDetail);

                        LogInfo.WriteLogInfo("+ Success GetTransactionDetailFromTableID And display OrderSummary");
                    }
                }
                else
                {
                    resultService.iResultID = (int)WS_ResultID.ERROR;
                    resultService.szResultData = szErrorMessage;
                    LogInfo.WriteLogInfo("- Fail GetTransactionDetailFromTableID : " + szErrorMessage);
                }

                // Reached after any of the three outcomes above; an exception skips it.
                pCDBUtil.CloseConnection(pConn);
                pConn.Close();

                return JsonConvert.SerializeObject(resultService);

            }
            catch (Exception exc)
            {
                LogInfo.WriteLogInfo("- Error WebManageTransaction.POSWebManageTransaction.GetTransactionDetailFromTableID : " + exc);
                resultService.iResultID = (int)WS_ResultID.ERROR;
                resultService.szResultData = exc.ToString();
                return JsonConvert.SerializeObject(resultService);
            }
        }

        /// <summary>
        /// Returns the serialised TaleLayoutDataInfo directly, not wrapped in WS_ResultInfo. There
        /// is no try/catch, so an exception from GetTableLayoutInfo leaves the method to the web
        /// service runtime.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_LoadTableLayoutData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_LoadTableLayout : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));

            TaleLayoutDataInfo td = ClassLibTableLayout.GetTableLayoutInfo(iShopID);

            return JsonConvert.SerializeObject(td);
        }

        /// <summary>
        /// Same steps as WSiOrder_JSON_RepeatOrderTable: it loads the table's transaction, finds
        /// the shop configuration file two folders above the assembly, and prints the bill detail
        /// with the same arguments. szReason is only logged.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_TablePrintLongBill(int iShopID, int iComputerID, int iStaffID, int iTableID, string szReason, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_TablePrintLongBill : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szReason={4}, szDeviceCode={5}", iShopID, iComputerID, iStaffID, iTableID, szReason, szDeviceCode));

            var ResultInfo = new WS_ResultInfo();
            try
            {
                var pConn = ClassLibPOS.GetDatabaseConnection();
                var pCDBUtil = new POSMySQL.POSControl.CDBUtil();
                var ptrTransactionDetail = new Data_TransactionDetail();
                var TableDetail = new Data_TableDetail();

                string szErrorMessage = "";

                if (POSWebManageTransaction.GetTransactionDetailFromTableID(pCDBUtil, pConn, DateTime.Now, iShopID, iComputerID, iStaffID, iTableID, ref ptrTransactionDetail, ref TableDetail, ref szErrorMessage) == 0)
                {
                    string szPath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
                    string szShopPath = szPath + "\\Resources\\Shop\\pRoMiSeFrontRes.xml";
                    // As in the repeat-order method, the first six characters are cut to drop the
                    // prefix left from the file: URI.
                    szShopPath = szShopPath.Remove(0, 6);
                    LogInfo.WriteLogInfo("+ Config FileName : " + szShopPath);

                    int iResult = POSWebManageTransaction.PrintBillDetail(pCDBUtil, pConn, DateTime.Now, iShopID, iComputerID, iStaffID, szShopPath, 1, ptrTransactionDetail.TransactionID, ptrTransactionDetail.ComputerID, "", null, ref szErrorMessage);
                    if (iResult == 0)
                    {
                        ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                        ResultInfo.szResultData = szErrorMessage;
                        LogInfo.WriteLogInfo("+ Success Print Bill Detail : TableID=" + ptrTransactionDetail.TableID + "\r\nResult : " + szErrorMessage);
                    }
                    else
                    {
                        ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                        ResultInfo.szResultData = szErrorMessage;
                        LogInfo.WriteLogInfo("- Fail PrintBillDetail : " + szErrorMessage);
                    }
                }
                else
                {
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    ResultInfo.szResultData = szErrorMessage;
                    LogInfo.WriteLogInfo("- Fail GetTransactionDetailFromTableID : " + szErrorMessage);
                }

                pCDBUtil.CloseConnection(pConn);
                pConn.Close();

                return JsonConvert.SerializeObject(ResultInfo);

            }
            catch (Exception exc)
            {
                // As in the repeat-order method, this log names PrintBillDetail whatever step
                // threw, and the connection opened in the try is not closed on this path.
                LogInfo.WriteLogInfo("- Error WebManageTransaction.POSWebManageTransaction.PrintBillDetail : " + exc);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = exc.ToString();
                return JsonConvert.SerializeObject(ResultInfo);
            }
        }

        /// <summary>
        /// Logs the call and returns an empty string rather than a WS_ResultInfo reply.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_KdsListAllWaitingOrder(int iShopID, int iSortBy, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_KdsListAllWaitingOrder : iShopID={0}, iSortBy={1}, szDeviceCode={2}", iShopID, iSortBy, szDeviceCode));
            return "";
        }

        /// <summary>
        /// Lists kitchen order process entries for one table in the order iSortBy selects within
        /// GetKdsOrderProcessDetail. It returns them as a JSON array nested in szResultData and
        /// opens no connection of its own.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_KdsGetKitchenOrderInfoOfTable(int iShopID, int iTableID, int iSortBy, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_KdsGetKitchenOrderInfoOfTable : iShopID={0}, iTableID={1}, iSortBy={2}, szDeviceCode={3}", iShopID, iTableID, iSortBy, szDeviceCode));

            var ResultInfo = new WS_ResultInfo();

            try
            {
                string szErrorMessage = "";

                List<KDSData_OrderProcessInfo> KitchenOrderInfo = new List<KDSData_OrderProcessInfo>();

                // The list is created empty and passed by ref for GetKdsOrderProcessDetail to
                // fill. The bool result alone decides between SUCCESS and ERROR.
                bool isSucceed = ClassLibTableTrans.GetKdsOrderProcessDetail(iShopID, iTableID, iSortBy, ref KitchenOrderInfo, ref szErrorMessage);

                if (isSucceed)
                {
                    ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    ResultInfo.szResultData = JsonConvert.SerializeObject(KitchenOrderInfo);
                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot get KDS Order Process Detail : " + szErrorMessage);

                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    ResultInfo.szResultData = szErrorMessage;
                }
            }
            catch(Exception exc)
            {
                LogInfo.WriteLogInfo("- Error!...WSiOrder_JSON_KdsGetKitchenOrderInfoOfTable : " + exc);
                ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                ResultInfo.szResultData = exc.ToString();
            }

            // One return serves both the success path and the catch.
            return JsonConvert.SerializeObject(ResultInfo);
        }

        /// <summary>
        /// Switches kitchen checker status for a batch of order processes in both directions.
        /// Entries whose iProcessStatusID is 0 are collected to be set to 1, entries at 1 to be set
        /// back to 0, and any other status is ignored. Each group is sent to SetCheckerStatus as
        /// one comma-separated ID string over a shared connection.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SetCheckerStatus(int shopId, int staffId, string orderProcessJson)
        {
            LogInfo.WriteLogInfo(String.Format("+ Call Method - WSiOrder_JSON_SetCheckerStatus : shopId={0}, staffId={1}, orderProcessJson={2}", shopId, staffId, orderProcessJson));

            var ResultInfo = new WS_ResultInfo();

            // Opened outside the try so the finally can close it. There is no catch, so malformed
            // JSON or a library exception leaves the method after the connection closes.
            var conn = ClassLibPOS.GetDatabaseConnection();
            var cDBUtil = new POSMySQL.POSControl.CDBUtil();
            try
            {
                var szErrorMessage = "";

                var orderProcesses = JsonConvert.DeserializeObject<List<KDSData_OrderProcessInfo>>(orderProcessJson);
                var forwardOrders = new List<KDSData_OrderProcessInfo>();
                var backwardOrders = new List<KDSData_OrderProcessInfo>();

                foreach (var order in orderProcesses)
                {
                    if (order.iProcessStatusID == 0)
                    {
                        forwardOrders.Add(order);
                    }
                    else if (order.iProcessStatusID == 1)
                    {
                        backwardOrders.Add(order);
                    }
                }

                // -1 stands for nothing having succeeded yet, and any result above -1 counts as
                // success. If no entry has status 0 or 1, neither update runs and the reply is
                // ERROR.
                var isSucceed = -1;
                if (forwardOrders.Count > 0)
                {
                    var processIds = "";
                    const Int32 iProcessStatusId = 1;

                    // Joins the IDs with commas and no trailing comma: processes 7, 8 and 9 give
                    // "7,8,9".
                    for (var index = 0; index < forwardOrders.Count; index++)
                    {
                        processIds = processIds + forwardOrders[index].iProcessID;
                        if (index < forwardOrders.Count - 1)
                            processIds += ",";
                    }

                    LogInfo.WriteLogInfo("SetFinishChecker " + processIds);

                    // szErrorMessage is shared by both updates, so the backward call below may
                    // replace the message this one wrote.
                    isSucceed = ClassLibTableTrans.SetCheckerStatus(cDBUtil, conn, shopId, staffId, processIds, iProcessStatusId, ref szErrorMessage);
                }

                if (backwardOrders.Count > 0)
                {
                    var processIds = "";
                    const Int32 iProcessStatusId = 0;

                    for (var index = 0; index < backwardOrders.Count; index++)
                    {
                        processIds = processIds + backwardOrders[index].iProcessID;
                        if (index < backwardOrders.Count - 1)
                            processIds += ",";
                    }

                    LogInfo.WriteLogInfo("SetBackwardChecker " + processIds);

                    // A failed forward update stays the answer.
                    int iBackwardResult = ClassLibTableTrans.SetCheckerStatus(cDBUtil, conn, shopId, staffId, processIds, iProcessStatusId, ref szErrorMessage);
                    // With only backward entries, the backward result decides. With both groups, a
                    // forward result of -1 keeps isSucceed at -1 even when the backward call
                    // returns 0, while a forward 0 hands the decision to the backward result.
                    if (forwardOrders.Count == 0 || isSucceed > -1) isSucceed = iBackwardResult;
                }

                if (isSucceed > -1)
                {
                    ResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                }
                else
                {
                    ResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    ResultInfo.szResultData = szErrorMessage;
                }
            }
            finally
            {
                // Runs on the normal path and on any exception alike.
                conn.Close();
            }
            return JsonConvert.SerializeObject(ResultInfo);
        }

        /// <summary>
        /// Logs the member code and returns an empty string.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SearchMemberInfoFromMemberCode(int iShopID, string szMemberCode, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SearchMemberFromMemberCode : iShopID={0}, szMemberCode={1}, szDeviceCode={2}", iShopID, szMemberCode, szDeviceCode));
            return "";
        } 

        /// <summary>
        /// Logs the call and returns an empty string; no table ID is taken among its parameters.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SetMemberCodeToTable(int iShopID, string szMemberCode, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SetMemberCodeToTable : iShopID={0}, szMemberCode={1}, szDeviceCode={2}", iShopID, szMemberCode, szDeviceCode));
            return "";
        }
    }
}
