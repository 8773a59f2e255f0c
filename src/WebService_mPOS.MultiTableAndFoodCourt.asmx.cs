/*
 * Exposes SOAP web methods for mobile ordering that show a table's bill with trial discounts,
 * close, merge and split tables, store a default cash pay amount, list the tables merged into a
 * transaction, and check or charge food-court and prepaid cards. Every method logs its arguments
 * on entry, gets a MySQL connection from ClassLibPOS and does its work through
 * POSWebManageTransaction, POSManagePrepaidCard or direct SQL before closing the connection. Apart
 * from the merged-table list, which returns a bare JSON array, each method answers with a
 * WS_ResultInfo serialized to JSON, whose iResultID is SUCCESS or ERROR and whose szResultData
 * holds a payload or a message. List arguments arrive as bracketed, comma-separated strings and
 * become int arrays, with an empty list passed on as null. The two FC_ methods share one ledger
 * rule: a card's balance is the sum of FC_CardHistory.TranAmount for its open transaction's
 * TranUUID, and a payment adds a negative row there.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using POSConvertDataFromMPOS;
using POSMySQL;
using POSMySQL.POSControl;
using POSTypeClass;
using POSPrepaidCardModule;
using WebManageTransaction;

namespace WebService_mPOS
{
    public partial class WebService_mPOS : System.Web.Services.WebService
    {
        /// <summary>
        /// เรียกใช้ Method นี่เพื่อแสดงข้อมูลสรุปของ Transaction ของโต๊ะนั้นๆ โดยจะใส่ Discount ให้ Item แบบหลอกๆ เหมือนเรียกใช้ Func. AppliedDiscountItemStep1 ของ Backoffice
        /// ใน Method นี่เราจะไม่ทำการบันทึกใดๆ ลง Database เลย ลด IO
        /// </summary>
        /// <param name="iShopID"></param>
        /// <param name="iComputerID"></param>
        /// <param name="iStaffID"></param>
        /// <param name="iTableID"></param>
        /// <param name="szListPromotionID"></param>
        /// <param name="szListNoOfCoupons"></param>
        /// <returns></returns>
        [WebMethod]
        public string WSiOrder_JSON_GetSummaryBillWithDiscountItems(int iShopID, int iComputerID, int iStaffID, int iTableID, string szListPromotionID, string szListNoOfCoupons, string szDeviceCode)
        {
            // +++++ LOG +++++
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_GetSummaryBillWithDiscountItems : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szListPromotionID={4}, szListNoOfCoupons={5}, szDeviceCode={6}",
                                                iShopID, iComputerID, iStaffID, iTableID, szListPromotionID, szListNoOfCoupons, szDeviceCode));
            // ---------------------
            
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            // Filled by reference by the discount call; on failure it becomes the result data sent
            // back to the client.
            string szDiscountError = "";

            // Response envelope: iResultID carries the SUCCESS or ERROR code and szResultData
            // carries the payload (JSON text) or the error message.
            WS_ResultInfo oResultInfo = new WS_ResultInfo();

            // Convertkค่า List Param
            #region Param
            szListPromotionID = szListPromotionID.Replace("[", "").Replace("]", "");
            // The list parsing runs before the try block, so an exception here (for example a null
            // argument, where Replace throws) is not turned into a JSON error result. Brackets are
            // stripped, the rest is split on commas and each piece is parsed with TryParse, which
            // accepts surrounding spaces: "[5, 7]" gives {5,7}, while a piece that fails to parse
            // becomes 0, so "[5,x,7]" gives {5,0,7}.
            int[] iListPromotionID;
            if(szListPromotionID == "")
            {
                // "[]" and "" both reduce to the empty string, and the downstream call receives
                // null rather than an empty array.
                iListPromotionID = null;
            }
            else
            {
                string[] szListPromotionID_Array = szListPromotionID.Split(',');
                // The array has one slot per comma-separated piece, so positions keep the client's
                // order; an empty piece such as in "1,,2" parses as 0.
                iListPromotionID = new int[szListPromotionID_Array.Length];

                int i_Index = 0;
                foreach(string szEle in szListPromotionID_Array)
                {
                    int iEle = 0;
                    int.TryParse(szEle, out iEle);
                    iListPromotionID[i_Index] = iEle;
                    i_Index++;
                }
            }

            // Coupon counts are parsed the same way and passed alongside the promotion IDs; this
            // method does not compare the lengths of the two arrays.
            szListNoOfCoupons = szListNoOfCoupons.Replace("[", "").Replace("]", "");
            int[] iListNoOfCoupons;
            if(szListNoOfCoupons == "")
            {
                iListNoOfCoupons = null;
            }
            else
            {
                string[] szListNoOfCoupons_Array = szListNoOfCoupons.Split(',');
                iListNoOfCoupons = new int[szListNoOfCoupons_Array.Length];

                int i_Index = 0;
                foreach(string szEle in szListNoOfCoupons_Array)
                {
                    int iEle = 0;
                    int.TryParse(szEle, out iEle);
                    iListNoOfCoupons[i_Index] = iEle;
                    i_Index++;
                }
            }
            #endregion
            
            try
            {
                // หา TransactionID, ComputerID
                #region หาค่า TransactionID, ComputerID จาก TableID
                int iDbTransID = 0;
                int iDbCompID = 0;
                string szMessage = "";
                // Both objects are filled by reference by the discount call; only the transaction
                // summary is returned to the client.
                POSTypeClass.Data_TransactionDetail oTransSummary = new POSTypeClass.Data_TransactionDetail();
                POSTypeClass.Data_TableDetail oTableDetail = new POSTypeClass.Data_TableDetail();
                // Looks up the open transaction for the table and writes its transaction and
                // computer IDs into iDbTransID and iDbCompID, which key the discount call that
                // follows.
                int iRes = POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbUtil, conn, iShopID, iTableID, ref iDbTransID, ref iDbCompID, ref szMessage);
                // A return value of 0 means success. The call applies the promotions and coupon
                // counts to the transaction found above, using today's date and the calling
                // computer and staff, and fills oTransSummary.
                if (POSWebManageTransaction.AppliedTempDiscountForDisplayTransactionSummary(dbUtil, conn, DateTime.Today, iComputerID, iShopID, iStaffID, iDbTransID, iDbCompID, iListPromotionID, iListNoOfCoupons, ref oTransSummary, ref oTableDetail, ref szDiscountError) == 0)
                {
                    oResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    // The summary is serialized on its own, so szResultData holds JSON text inside
                    // the outer JSON and the client has to decode it a second time.
                    oResultInfo.szResultData = JsonConvert.SerializeObject(oTransSummary); 
                    
                    LogInfo.WriteLogInfo("+ Success AppliedTempDiscountForDisplayTransactionSummary : " + oResultInfo.szResultData);
                }
                else
                {
                    oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    oResultInfo.szResultData = szDiscountError;

                    LogInfo.WriteLogInfo("- Fail AppliedDiscountForDisplayTransactionSummary : " + szDiscountError);
                }
                #endregion
                
                // ปิด SQL Connection
                dbUtil.CloseConnection(conn);
                // The connection is released through dbUtil and also closed directly before the
                // envelope is serialized.
                conn.Close();

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
            catch(Exception ex) // Error Cach
            {
                // +++++ LOG +++++
                LogInfo.WriteLogInfo("- Error WebManageTransaction.POSWebManageTransaction.AppliedDiscountForDisplayTransactionSummary : " + ex);
                // ---------------------
                dbUtil.CloseConnection(conn);

                // Error
                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                // The error payload is the full exception text, stack trace included, whereas the
                // card methods further down return only ex.Message.
                oResultInfo.szResultData = ex.ToString();

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
        }

        /// <summary>
        /// เรียกใช้ Method นี่เพื่อปิดโต๊ะ
        /// </summary>
        /// <param name="iShopID"></param>
        /// <param name="iComputerID"></param>
        /// <param name="iStaffID"></param>
        /// <param name="iTableID"></param>
        /// <returns></returns>
        [WebMethod]
        public string WSiOrder_JSON_CloseTable(int iShopID, int iComputerID, int iStaffID, int iTableID, string szDeviceCode)
        {
            // +++++ LOG +++++
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_CloseTable : iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, szDeviceCode={4}",
                                                iShopID, iComputerID, iStaffID, iTableID, szDeviceCode));
            // ---------------------
            
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            // Created before the access check so that it can release the connection on the
            // early-return path.
            CDBUtil dbUtil = new CDBUtil();

            WS_ResultInfo oResultInfo = new WS_ResultInfo();
            
            // ให้สิทธิ์เครื่อง Manager ทำการตรวจสอบการเปิดปิดโต๊ะได้ในทุกๆ เครื่อง
            #region เช็ค Table Computer ID
            string szMessage = "";
            // Runs before the try block. Any result of zero or more is treated as an error: the
            // connection is closed and the checker's message is returned without attempting the
            // close. Only a negative result lets the method go on.
            int iRes = ClassLibPOS.CheckTableAccessComputer(conn, dbUtil, iTableID, ref szMessage);
            if (iRes >= 0)
            {
                // n-out DB
                dbUtil.CloseConnection(conn);
                conn.Close();

                // +++++ LOG +++++
                LogInfo.WriteLogInfo(szMessage);
                // ---------------------

                // Error
                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                oResultInfo.szResultData = szMessage;

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
            #endregion

            try
            {
                // Cleared so that a failure message from CloseTable is not mixed with text left by
                // the access check.
                szMessage = "";
                
                // Passes DateTime.Now as the operation time; a return value of 0 counts as success
                // and anything else as failure, with the reason in szMessage.
                int iProcS = POSWebManageTransaction.CloseTable(dbUtil, conn, DateTime.Now, iShopID, iComputerID, iStaffID, iTableID, ref szMessage);
                if(iProcS == 0) // Success
                {
                    // No payload is set on success; the client only checks iResultID.
                    oResultInfo.iResultID = (int)WS_ResultID.SUCCESS;

                    // +++++ LOG +++++
                    LogInfo.WriteLogInfo("+ Close Table Success : TableID=" + iTableID);
                    // ---------------------
                }
                else
                {
                    oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    oResultInfo.szResultData = szMessage;
                    
                    // +++++ LOG +++++
                    LogInfo.WriteLogInfo("- Fail Close Table : " + szMessage);
                    // ---------------------
                    
                    // n-out DB
                    dbUtil.CloseConnection(conn);
                    // The failure path closes the connection and returns here, so the close below
                    // runs only after a successful close of the table.
                    conn.Close();

                    // แปลงเป็น JSON
                    return JsonConvert.SerializeObject(oResultInfo);
                }

                // ปิด SQL Connection
                dbUtil.CloseConnection(conn);
                conn.Close();

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
            catch(Exception ex) // Error Cach
            {
                // +++++ LOG +++++
                LogInfo.WriteLogInfo("- WebManageTransaction.POSWebManageTransaction.CloseTable : " + ex);
                // ---------------------
                dbUtil.CloseConnection(conn);

                // Error
                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                oResultInfo.szResultData = ex.ToString();

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
        }

        /// <summary>
        /// เรียกใช้ Method นี่เพื่อบันทึกยอดชำระเงินสดของ Transaction ที่ระบุลง Database
        /// </summary>
        /// <param name="iShopID"></param>
        /// <param name="iComputerID"></param>
        /// <param name="iStaffID"></param>
        /// <param name="iDbTransID"></param>
        /// <param name="iDbCompID"></param>
        /// <param name="fPayAmount"></param>
        /// <param name="szDeviceCode"></param>
        /// <returns></returns>
        [WebMethod]
        public string WSiOrder_JSON_SetPaymentCashDetail(int iShopID, int iComputerID, int iStaffID, int iDbTransID, int iDbCompID, decimal fPayAmount, string szDeviceCode)
        {
            // +++++ LOG +++++
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SetPaymentCashDetail : iShopID={0}, iComputerID={1}, iStaffID={2}, iDbTransID={3}, iDbCompID={4}, fPayAmount={5}, szDeviceCode={6}",
                                                    iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, fPayAmount, szDeviceCode));
            // ---------------------

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            // This method takes the transaction and computer IDs directly rather than looking them
            // up from a table.
            CDBUtil dbUtil = new CDBUtil();

            WS_ResultInfo oResultInfo = new WS_ResultInfo();

            try
            {
                // เพิ่ม Cash Detail
                string szSQL = "SELECT COUNT(*) FROM PayDetailDefaultPayAmount WHERE TransactionID={0} AND ComputerID={1}";
                string szSQL_2 = string.Format(szSQL, iDbTransID, iDbCompID);
                System.Data.DataTable oTable = dbUtil.List(szSQL_2, conn);

                // COUNT(*) always returns exactly one row, so Rows[0][0] exists even when there
                // are no matching records.
                if(int.Parse(oTable.Rows[0][0].ToString()) == 0) // Insert
                {
                    // Both templates use {0} for the transaction ID, {1} for the computer ID and
                    // {2} for the amount, so the single Format call that follows fills in
                    // whichever one was chosen.
                    szSQL = "INSERT INTO PayDetailDefaultPayAmount (TransactionID, ComputerID, DefaultPayAmount) VALUES ({0}, {1}, {2})";
                }
                else // Update
                {
                    szSQL = "UPDATE PayDetailDefaultPayAmount SET DefaultPayAmount={2} WHERE TransactionID={0} AND ComputerID={1}";
                }
                // The decimal amount is written into the SQL text through string.Format.
                szSQL_2 = string.Format(szSQL, iDbTransID, iDbCompID, fPayAmount);
                dbUtil.sqlExecute(szSQL_2, conn);

                // No payload is set on success; a failure puts the exception text in szResultData.
                oResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                
                // +++++ LOG +++++
                LogInfo.WriteLogInfo("+ Success Insert Pay Cash Detail");
                // ---------------------
            }
            catch(Exception ex)
            {
                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                oResultInfo.szResultData = ex.ToString();
                
                // +++++ LOG +++++
                LogInfo.WriteLogInfo("- Error Insert Pay Cash Detail : " + ex);
                // ---------------------
            }

            // Single exit point: the connection is released through dbUtil after both the success
            // and the caught-error paths.
            dbUtil.CloseConnection(conn);

            // แปลงเป็น JSON
            return JsonConvert.SerializeObject(oResultInfo);
        }

        /// <summary>
        /// เรียกใช้ Method นี่เพื่อรับ List TableID ของโต๊ะที่ Merge ในบัญชี โต๊ะ ปัจจุบัน
        /// </summary>
        /// <param name="iShopID"></param>
        /// <param name="iComputerID"></param>
        /// <param name="iDbTransID"></param>
        /// <param name="iDbCompID"></param>
        /// <returns></returns>
        [WebMethod]
        public string WSiOrder_JSON_GetListTablesOfMergeTable(int iShopID, int iComputerID, int iDbTransID, int iDbCompID, string szDeviceCode)
        {
            // +++++ LOG +++++
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_GetListTablesOfMergeTable : iShopID={0}, iComputerID={1}, iDbTransID={2}, iDbCompID={3}, szDeviceCode={4}",
                                                        iShopID, iComputerID, iDbTransID, iDbCompID, szDeviceCode));
            // ---------------------

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            // This method has no try block, so a database or parse exception is not caught here
            // and no WS_ResultInfo is produced.
            CDBUtil dbUtil = new CDBUtil();
            
            // หาเวอร์ชั่น History ล่าสุดของ Merge Table
            string szSQL = "SELECT MAX(HistoryTrack) FROM TableNoForOrder WHERE TransactionID={0} AND ComputerID={1}";
            string szSQL_2 = string.Format(szSQL, iDbTransID, iDbCompID);
            System.Data.DataTable oTable_2 = dbUtil.List(szSQL_2, conn);
            // Example: tracks 0, 1 and 2 exist, so only the rows with HistoryTrack=2 are listed in
            // the query that follows.
            int iMaxHisTrack = oTable_2.Rows[0][0] == DBNull.Value ? 0 : int.Parse(oTable_2.Rows[0][0].ToString());

            // The join maps TableNo.TableID to TableNoForOrder.TableNo. Ordering by TableNumber
            // makes the returned IDs follow table-number order rather than ID order.
            szSQL = "SELECT * FROM TableNo A JOIN TableNoForOrder B ON A.TableID=B.TableNo WHERE B.TransactionID={0} AND B.ComputerID={1} AND HistoryTrack={2} ORDER BY A.TableNumber";
            szSQL_2 = string.Format(szSQL, iDbTransID, iDbCompID, iMaxHisTrack);
            System.Data.DataTable oTableTableNo = dbUtil.List(szSQL_2, conn);

            // The result is a plain JSON array such as [3,5,8], not a WS_ResultInfo envelope; when
            // no rows match, it is [].
            List<int> iListTable = new List<int>(); 
            for(int i=0; i<oTableTableNo.Rows.Count; i++)
            {
                iListTable.Add(int.Parse(oTableTableNo.Rows[i]["TableID"].ToString()));
            }

            // n-out DB
            dbUtil.CloseConnection(conn);
            conn.Close();

            // แปลงเป็น JSON
            return JsonConvert.SerializeObject(iListTable);
        }

        /// <summary>
        /// เรียกใช้ Method นี่เพื่อ Merge โต๊ะ
        /// </summary>
        /// <param name="iShopID"></param>
        /// <param name="iComputerID"></param>
        /// <param name="iStaffID"></param>
        /// <param name="iCurTableID"></param>
        /// <param name="szListMergeTableID"></param>
        /// <returns></returns>
        [WebMethod]
        public string WSiOrder_JSON_MergeMultiTable(int iShopID, int iComputerID, int iStaffID, int iCurTableID, string szListMergeTableID, string szListReasonID, string szReasonMergeTable, string szDeviceCode)
        {
            // +++++ LOG +++++
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_MergeMultiTable : iShopID={0}, iComputerID={1}, iStaffID={2}, iCurTableID={3}, szListMergeTableID={4}, szListReasonID={5}, szReasonMergeTable={6}, szDeviceCode={7}",
                                                iShopID, iComputerID, iStaffID, iCurTableID, szListMergeTableID, szListReasonID, szReasonMergeTable, szDeviceCode));
            // ---------------------

            WS_ResultInfo oResultInfo = new WS_ResultInfo();

            // The connection is obtained before the access check because the check runs against
            // the database.
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            
            // ให้สิทธิ์เครื่อง Manager ทำการตรวจสอบการเปิดปิดโต๊ะได้ในทุกๆ เครื่อง
            #region เช็ค Table Computer ID
            string szMessage = "";
            // Only the current table is checked. A result of zero or more returns an error with
            // the checker's message before the list arguments are even parsed.
            int iRes = ClassLibPOS.CheckTableAccessComputer(conn, dbUtil, iCurTableID, ref szMessage);
            if (iRes >= 0)
            {
                // n-out DB
                dbUtil.CloseConnection(conn);
                conn.Close();

                // +++++ LOG +++++
                LogInfo.WriteLogInfo(szMessage);
                // ---------------------

                // Error
                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                oResultInfo.szResultData = szMessage;

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
            #endregion
            
            // Covert ค่า Param
            #region Param
            szListMergeTableID = szListMergeTableID.Replace("[", "").Replace("]", "");
            // Merge table IDs are parsed the same way as the other list arguments: brackets
            // removed, comma split, unparsable entries become 0, and an empty list becomes null.
            int[] iListMergeTableID;
            if (szListMergeTableID == "")
            {
                iListMergeTableID = null;
            }
            else
            {
                string[] szListMergeTableID_Array = szListMergeTableID.Split(',');
                iListMergeTableID = new int[szListMergeTableID_Array.Length];

                int i_Index = 0;
                foreach (string szEle in szListMergeTableID_Array)
                {
                    int iEle = 0;
                    int.TryParse(szEle, out iEle);
                    iListMergeTableID[i_Index] = iEle;
                    i_Index++;
                }
            }

            // Reason IDs are parsed in the same way and travel alongside the free-text reason
            // szReasonMergeTable.
            szListReasonID = szListReasonID.Replace("[", "").Replace("]", "");
            int[] iListReasonID;
            if (szListReasonID == "")
            {
                iListReasonID = null;
            }
            else
            {
                string[] szListReasonID_Array = szListReasonID.Split(',');
                iListReasonID = new int[szListReasonID_Array.Length];

                int i_Index = 0;
                foreach (string szEle in szListReasonID_Array)
                {
                    int iEle = 0;
                    int.TryParse(szEle, out iEle);
                    iListReasonID[i_Index] = iEle;
                    i_Index++;
                }
            }
            #endregion

            // Cleared so that text from the access check does not carry into the merge result.
            szMessage = "";

            try
            {
                // Merge Table
                int iProcS = POSWebManageTransaction.CombineTableFromTableID(dbUtil, conn, DateTime.Now, iShopID, iComputerID, iStaffID, iCurTableID, iListMergeTableID, szReasonMergeTable, iListReasonID, ref szMessage);
                if (iProcS == 0) // Success
                {
                    oResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    
                    // +++++ LOG +++++
                    LogInfo.WriteLogInfo("+ Success Merge MultiTable");
                    // ---------------------
                }
                else // Fail
                {
                    oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    oResultInfo.szResultData = szMessage;
                    
                    // +++++ LOG +++++
                    LogInfo.WriteLogInfo("- Error Merge MultiTable : " + szMessage); 
                    // ---------------------
                }
            }
            catch(Exception ex) // Error
            {
                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                oResultInfo.szResultData = ex.ToString();
                
                // +++++ LOG +++++
                LogInfo.WriteLogInfo("- Error Merge MultiTable : " + ex);
                // ---------------------
            }

            // Single exit point after both the success/fail branch and the catch; this path
            // releases the connection through dbUtil only.
            dbUtil.CloseConnection(conn);

            // แปลงเป็น JSON
            return JsonConvert.SerializeObject(oResultInfo);
        }

        /// <summary>
        /// เรียกใช้ Method นี่เพื่อ Split โต๊ะ
        /// </summary>
        /// <param name="iShopID"></param>
        /// <param name="iComputerID"></param>
        /// <param name="iStaffID"></param>
        /// <param name="iDbTransID"></param>
        /// <param name="iDbCompID"></param>
        /// <param name="szListSplitTableID"></param>
        /// <returns></returns>
        [WebMethod]
        public string WSiOrder_JSON_SplitMultiTable(int iShopID, int iComputerID, int iStaffID, int iDbTransID, int iDbCompID, string szListSplitTableID, string szListReasonID, string szReasonSplitTable, string szDeviceCode)
        {
            // +++++ LOG +++++
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SplitMultiTable : iShopID={0}, iComputerID={1}, iStaffID={2}, iDbTransID={3}, iDbCompID={4}, szListSplitTableID={5}, szListReasonID={6}, szReasonSplitTable={7}, szDeviceCode={8}",
                                                iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, szListSplitTableID, szListReasonID, szReasonSplitTable, szDeviceCode));
            // ---------------------
            
            // Covert ค่า Param
            #region Param
            szListSplitTableID = szListSplitTableID.Replace("[", "").Replace("]", "");
            // Here the parsing happens before any connection is obtained, so a parse exception
            // leaves nothing to close.
            int[] iListSplitTableID;
            if (szListSplitTableID == "")
            {
                iListSplitTableID = null;
            }
            else
            {
                string[] szListSplitTableID_Array = szListSplitTableID.Split(',');
                iListSplitTableID = new int[szListSplitTableID_Array.Length];

                int i_Index = 0;
                foreach (string szEle in szListSplitTableID_Array)
                {
                    int iEle = 0;
                    int.TryParse(szEle, out iEle);
                    iListSplitTableID[i_Index] = iEle;
                    i_Index++;
                }
            }

            // Reason IDs are parsed the same way, with an empty list passed on as null.
            szListReasonID = szListReasonID.Replace("[", "").Replace("]", "");
            int[] iListReasonID;
            if (szListReasonID == "")
            {
                iListReasonID = null;
            }
            else
            {
                string[] szListReasonID_Array = szListReasonID.Split(',');
                iListReasonID = new int[szListReasonID_Array.Length];

                int i_Index = 0;
                foreach (string szEle in szListReasonID_Array)
                {
                    int iEle = 0;
                    int.TryParse(szEle, out iEle);
                    iListReasonID[i_Index] = iEle;
                    i_Index++;
                }
            }
            #endregion

            // Unlike merge, the split is addressed by transaction and computer ID rather than by a
            // current table ID.
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            
            string szMessage = "";

            WS_ResultInfo oResultInfo = new WS_ResultInfo();

            try
            {
                // Split Table
                int iProcS = POSWebManageTransaction.SplitCombinedTableFromTableID(dbUtil, conn, DateTime.Now, iShopID, iComputerID, iStaffID, iDbTransID, iDbCompID, iListSplitTableID, szReasonSplitTable, iListReasonID, ref szMessage);
                if (iProcS == 0) // Success
                {
                    oResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    
                    // +++++ LOG +++++
                    LogInfo.WriteLogInfo("+ Success Split MultiTable");
                    // ---------------------
                }
                else // Fail
                {
                    oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    oResultInfo.szResultData = szMessage;
                    
                    // +++++ LOG +++++
                    LogInfo.WriteLogInfo("- Error Split MultiTable : " + szMessage); 
                    // ---------------------
                }
            }
            catch (Exception ex) // Error
            {
                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                oResultInfo.szResultData = ex.ToString();
                
                // +++++ LOG +++++
                LogInfo.WriteLogInfo("- Error Split MultiTable : " + ex);
                // ---------------------
            }

            // Single exit point after both the success/fail branch and the catch.
            dbUtil.CloseConnection(conn);

            // แปลงเป็น JSON
            return JsonConvert.SerializeObject(oResultInfo);
        }

        /// <summary>
        /// เรียกใช้ Method นี่เพื่อบอก Balance Amt. ของการ์ด FC
        /// </summary>
        /// <param name="iShopID"></param>
        /// <param name="iComputerID"></param>
        /// <param name="iStaffID"></param>
        /// <param name="szCardNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string WSiFoodCourt_JSON_GetBalanceAmountFromCardNo(int iShopID, int iComputerID, int iStaffID, string szCardNo, string szDeviceCode)
        {
            // +++++ LOG +++++
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiFoodCourt_JSON_GetBalanceAmountFromCardNo : iShopID={0}, iComputerID={1}, iStaffID={2}, szCardNo={3}, szDeviceCode={4}",
                                                iShopID, iComputerID, iStaffID, szCardNo, szDeviceCode));
            // ---------------------

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            string szMessage = "";

            WS_ResultInfo oResultInfo = new WS_ResultInfo();

            try
            {
                Data_PrepaidCardInfo oCardInfo = new Data_PrepaidCardInfo();
                // Returns true when a card is found and fills oCardInfo, which is then sent back
                // as nested JSON; false returns szMessage as the error text.
                bool bHasDataCard = POSManagePrepaidCard.SearchCardInfoFromCardNo(dbUtil, conn, szCardNo, ref oCardInfo, ref szMessage);
                if (bHasDataCard)
                {
                    oResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    oResultInfo.szResultData = JsonConvert.SerializeObject(oCardInfo);
                }
                else
                {
                    oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    oResultInfo.szResultData = szMessage;
                }

                // Close Conn
                dbUtil.CloseConnection(conn);
                // The connection is closed on both branches before serializing, and the catch does
                // the same.
                conn.Close();

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
            catch (Exception ex) // Error
            {
                // Close Conn
                dbUtil.CloseConnection(conn);
                conn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);

                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                // Only the exception message goes back to the client, while the full exception
                // goes to the log.
                oResultInfo.szResultData = ex.Message;

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
        }

        /// <summary>
        /// เรียกใช้ Method นี่เพื่อชำระเงิน FC
        /// </summary>
        /// <param name="iShopID"></param>
        /// <param name="iComputerID"></param>
        /// <param name="iStaffID"></param>
        /// <param name="szCardNo"></param>
        /// <param name="fPayAmount"></param>
        /// <returns></returns>
        [WebMethod]
        public string WSiFoodCourt_JSON_PayAmountOfCardNo(int iShopID, int iComputerID, int iStaffID, string szCardNo, decimal fPayAmount, string szDeviceCode)
        {
            // +++++ LOG +++++
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiFoodCourt_JSON_PayAmountOfCardNo : iShopID={0}, iComputerID={1}, iStaffID={2}, szCardNo={3}, fPayAmount={4}, szDeviceCode={5}",
                                                iShopID, iComputerID, iStaffID, szCardNo, fPayAmount, szDeviceCode));
            // ---------------------

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            string szMessage = "";

            WS_ResultInfo oResultInfo = new WS_ResultInfo();

            try
            {
                Data_PrepaidCardInfo oCardInfo = new Data_PrepaidCardInfo();
                // The amount, computer, shop and staff are passed through to the prepaid-card
                // module. True returns the card info it filled as nested JSON; false returns its
                // message.
                bool bCanPay = POSManagePrepaidCard.PayAmountFromPrepaidCard(dbUtil, conn, szCardNo, fPayAmount, iComputerID, iShopID, iStaffID, ref oCardInfo, ref szMessage);
                if (bCanPay)
                {
                    oResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    oResultInfo.szResultData = JsonConvert.SerializeObject(oCardInfo);
                }
                else
                {
                    oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    oResultInfo.szResultData = szMessage;
                }

                // Close Conn
                dbUtil.CloseConnection(conn);
                conn.Close();

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
            catch (Exception ex) // Error
            {
                // Close Conn
                dbUtil.CloseConnection(conn);
                conn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);

                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                // Same error shape as the balance method: only ex.Message reaches the client.
                oResultInfo.szResultData = ex.Message;

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
        }

        /// <summary>
        /// เรียกใช้ Method นี่เพื่อบอก Balance Amt. ของการ์ด FC
        /// </summary>
        /// <param name="iShopID"></param>
        /// <param name="iComputerID"></param>
        /// <param name="iStaffID"></param>
        /// <param name="szCardNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string WSiFoodCourt_FC_GetBalanceAmountFromCardNo(int iShopID, int iComputerID, int iStaffID, string szCardNo, string szDeviceCode)
        {
            // +++++ LOG +++++
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiFoodCourt_FC_GetBalanceAmountFromCardNo : iShopID={0}, iComputerID={1}, iStaffID={2}, szCardNo={3}, szDeviceCode={4}",
                                                iShopID, iComputerID, iStaffID, szCardNo, szDeviceCode));
            // ---------------------

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();

            WS_ResultInfo oResultInfo = new WS_ResultInfo();
            
            try
            {
                // Looks up the shop's current sale date and falls back to today when the lookup
                // yields DateTime.MinValue.
                DateTime dCurSale = ClassLibPOS.GetCurrentSaleDate(conn, dbUtil, iShopID);
                if (dCurSale == DateTime.MinValue)
                {
                    dCurSale = DateTime.Today;
                }

                // Finds front transactions with TranStatus=1 for this card on the current sale
                // date. The card number is escaped and quoted, and the date goes through
                // POSFuncLib.FormatDate.
                string szSQL = "SELECT * FROM FC_TransactionFront A JOIN FC_TranDetailFront B ON A.TransactionID=B.TransactionID AND A.ComputerID=B.ComputerID WHERE A.TranStatus=1 AND B.CardNo='{0}' AND A.SaleDate={1}";
                string szSQL_2 = string.Format(szSQL, MySqlHelper.EscapeString(szCardNo), POSFuncLib.FormatDate(dCurSale));
                System.Data.DataTable oTable = dbUtil.List(szSQL_2, conn);

                // No matching transaction means there is no balance to report, so an error result
                // is returned.
                if (oTable.Rows.Count == 0)
                {
                    oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    oResultInfo.szResultData = "This card is empty";
                }
                else
                {
                    // When several rows match, the first row's TranUUID is used; the query has no
                    // ORDER BY, so the database decides which row comes first.
                    string szTranUUID = oTable.Rows[0]["TranUUID"].ToString();

                    // The balance is the sum of every ledger row for that TranUUID. With rows of
                    // +500 and -120 the result is 380; with no rows SUM is NULL, which becomes 0.
                    szSQL = "SELECT SUM(TranAmount) FROM FC_CardHistory WHERE TranUUID='{0}'";
                    szSQL_2 = string.Format(szSQL, szTranUUID);
                    oTable = dbUtil.List(szSQL_2, conn);
                    decimal fSum = oTable.Rows[0][0] == DBNull.Value ? 0 : decimal.Parse(oTable.Rows[0][0].ToString());

                    oResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                    // The decimal is serialized on its own, so szResultData holds JSON text such
                    // as 380.0.
                    oResultInfo.szResultData = JsonConvert.SerializeObject(fSum);
                }

                // Close Conn
                dbUtil.CloseConnection(conn);
                conn.Close();

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
            catch (Exception ex) // Error
            {
                // Close Conn
                dbUtil.CloseConnection(conn);
                conn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);

                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                oResultInfo.szResultData = ex.Message;

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
        }

        /// <summary>
        /// เรียกใช้ Method นี่เพื่อชำระเงิน FC
        /// </summary>
        /// <param name="iShopID"></param>
        /// <param name="iComputerID"></param>
        /// <param name="iStaffID"></param>
        /// <param name="szCardNo"></param>
        /// <param name="fPayAmount"></param>
        /// <returns></returns>
        [WebMethod]
        public string WSiFoodCourt_FC_PayAmountOfCardNo(int iShopID, int iComputerID, int iStaffID, string szCardNo, decimal fPayAmount, string szDeviceCode)
        {
            // +++++ LOG +++++
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiFoodCourt_FC_PayAmountOfCardNo : iShopID={0}, iComputerID={1}, iStaffID={2}, szCardNo={3}, fPayAmount={4}, szDeviceCode={5}",
                                                iShopID, iComputerID, iStaffID, szCardNo, fPayAmount, szDeviceCode));
            // ---------------------

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbUtil = new CDBUtil();
            
            WS_ResultInfo oResultInfo = new WS_ResultInfo();
            
            // Runs before the try block, so an exception from the sale-date lookup is not turned
            // into a JSON error result. A DateTime.MinValue result falls back to today.
            DateTime dCurSale = ClassLibPOS.GetCurrentSaleDate(conn, dbUtil, iShopID);
            if (dCurSale == DateTime.MinValue)
            {
                dCurSale = DateTime.Today;
            }

            try
            {
                // The same lookup as the balance method: an active front transaction for this card
                // on the sale date supplies the TranUUID that the new ledger row joins.
                string szSQL = "SELECT * FROM FC_TransactionFront A JOIN FC_TranDetailFront B ON A.TransactionID=B.TransactionID AND A.ComputerID=B.ComputerID WHERE A.TranStatus=1 AND B.CardNo='{0}' AND A.SaleDate={1}";
                string szSQL_2 = string.Format(szSQL, MySqlHelper.EscapeString(szCardNo), POSFuncLib.FormatDate(dCurSale));
                System.Data.DataTable oTable = dbUtil.List(szSQL_2, conn);

                if (oTable.Rows.Count == 0)
                {
                    oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                    oResultInfo.szResultData = "This card is empty";
                }
                else
                {
                    string szTranUUID = oTable.Rows[0]["TranUUID"].ToString();
                    // The new HistoryID is one more than the current maximum returned by
                    // GetMaxHistoryID.
                    int iHistoryID = GetMaxHistoryID(conn, dbUtil) + 1;
                    int iCardID = GetCardIdFromCardNo(conn, dbUtil, szCardNo);
                    // The balance before payment comes from ClassLibPOS for this card and sale
                    // date. It is stored as PreviousBalance and used in the limit check that
                    // follows.
                    decimal fPreBalance = ClassLibPOS.GetBalaceAmountFromCardNo(conn, dbUtil, szCardNo, dCurSale);

                    // Negative amounts and amounts above the balance are rejected without writing
                    // anything. Zero passes both checks. Example: with a balance of 380, paying
                    // 400 returns "Not enough balance", while paying 380 is accepted and leaves 0.
                    if (fPayAmount < 0)
                    {
                        oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                        oResultInfo.szResultData = "Invalid pay amount";
                    }
                    else if (fPayAmount > fPreBalance)
                    {
                        oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                        oResultInfo.szResultData = "Not enough balance";
                    }
                    else
                    {
                        // Writes one ledger row with TranAmount set to -fPayAmount, so the payment
                        // lowers the TranUUID sum. The transaction ID is fixed at 0, the receipt
                        // number is empty and DocType is the fixed value 3, with sale date and
                        // insert time formatted by POSFuncLib.
                        szSQL = "INSERT INTO FC_CardHistory (HistoryID, TranUUID, CardID, CardNo, TransactionID, ComputerID, ShopID, SaleDate, ReceiptNo, PreviousBalance, TranAmount, DocType, StaffID, InsertDate) VALUES ({0}, '{1}', {2}, '{3}', {4}, {5}, {6}, {7}, '{8}', {9}, {10}, {11}, {12}, {13})";
                        szSQL_2 = string.Format(szSQL, iHistoryID, szTranUUID, iCardID, MySqlHelper.EscapeString(szCardNo), 0, iComputerID, iShopID, POSFuncLib.FormatDate(dCurSale), "", fPreBalance, -fPayAmount, 3, iStaffID, POSFuncLib.FormatDateTime(DateTime.Now));
                        
                        dbUtil.sqlExecute(szSQL_2, conn);

                        // The balance is summed again after the insert to give the new figure: 380
                        // before a payment of 100 becomes 280, which is returned as the payload.
                        szSQL = "SELECT SUM(TranAmount) FROM FC_CardHistory WHERE TranUUID='{0}'";
                        szSQL_2 = string.Format(szSQL, szTranUUID);
                        oTable = dbUtil.List(szSQL_2, conn);
                        decimal fSum = oTable.Rows[0][0] == DBNull.Value ? 0 : decimal.Parse(oTable.Rows[0][0].ToString());

                        oResultInfo.iResultID = (int)WS_ResultID.SUCCESS;
                        oResultInfo.szResultData = JsonConvert.SerializeObject(fSum);
                    }
                }

                // Close Conn
                dbUtil.CloseConnection(conn);
                // The connection is closed on every non-exception branch, including the two
                // validation errors, before the envelope is serialized.
                conn.Close();

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
            catch (Exception ex) // Error
            {
                // Close Conn
                dbUtil.CloseConnection(conn);
                conn.Close();

                LogInfo.WriteLogInfo("- Error!..." + ex);

                oResultInfo.iResultID = (int)WS_ResultID.ERROR;
                // As in the other card methods, only the exception message goes back to the
                // client, while the full exception goes to the log.
                oResultInfo.szResultData = ex.Message;

                // แปลงเป็น JSON
                return JsonConvert.SerializeObject(oResultInfo);
            }
        }
    }
}
