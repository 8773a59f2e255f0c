/*
 * Exposes ASMX web methods that let a mobile POS client send orders, read the current tables and
 * queues, read a table's open order, call for the check bill and move a table's order.
 * Order-sending methods deserialize the client's JSON into POSData_OderTransInfo and pass it to
 * ClassLibTableTrans. They answer with a serialized WS_ResultInfo whose iResultID is SUCCESS or
 * ERROR, with any message in szResultData. Read methods open a MySQL connection from ClassLibPOS,
 * query through CDBUtil, map rows into POSData objects and return them as JSON. The member-ID
 * order method and the move method first call CheckTableAccessComputer and refuse the request when
 * it returns zero or more.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using POSMySQL.POSControl;
using MySql.Data.MySqlClient;
using WebManageTransaction;
using System.Data;
using Newtonsoft.Json;
using pRoMiSeUtil;


namespace WebService_mPOS
{
    public partial class WebService_mPOS : System.Web.Services.WebService
    {
        /// <summary>
        /// Creates an order transaction for a sale mode rather than a table by passing the decoded
        /// order to CreateSaleModeOrderTransaction. szDeviceCode is only written to the log. Any
        /// positive return counts as success, but the returned ID is not sent back, so the client
        /// only receives iResultID set to SUCCESS.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SendSaleModeOrderTransactionData( int iShopID, int iComputerID, int iStaffID,int iSaleMode, int iCustomerQty, string szDeviceCode, string szJSon_OrderTransData)
        {
            // The whole JSON payload is logged before it is decoded, so a malformed payload still
            // shows up in the log when deserialization throws.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendSaleModeOrderTransactionData : iShopID={0}, iComputerID={1}, iStaffID={2}, iSaleMode={3}, iCustomerQty={4}, szDeviceCode={5}, szJSonData={6}", iShopID, iComputerID,iStaffID, iSaleMode, iCustomerQty, szDeviceCode, szJSon_OrderTransData));
            WS_ResultInfo xResult = new WS_ResultInfo();
            try
            {
                // decode json order transaction
                POSData_OderTransInfo xOrderTrans = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);
                string szErrorMsg = "";
                // The third argument is passed as 0. szErrorMsg is filled by the callee through
                // ref, and it is only read when the result is not positive.
                int iTableID = ClassLibTableTrans.CreateSaleModeOrderTransaction(iShopID, iComputerID,0,iStaffID,iSaleMode,iCustomerQty,xOrderTrans,ref szErrorMsg);
                // A result of zero or below is the failure signal, and the callee's error text
                // becomes szResultData.
                if (iTableID > 0)
                {
                   
                    LogInfo.WriteLogInfo("+ Success...Send WSiOrder_JSON_SendSaleModeOrderTransactionData");
                    


                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot create salemode order transaction");
                    LogInfo.WriteLogInfo(szErrorMsg);

                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szErrorMsg;
                    return JsonConvert.SerializeObject(xResult);
                }
            }
            catch(Exception e)
            {
                // Exceptions from deserialization or from order creation land here, and the full
                // exception text, including the stack trace, goes back to the client in
                // szResultData.
                LogInfo.WriteLogInfo("- Error!..."+e);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = e.ToString();
                return JsonConvert.SerializeObject(xResult);
            }
            // set result success
            xResult.iResultID = (int)WS_ResultID.SUCCESS;
            
            return JsonConvert.SerializeObject(xResult);
        }
        /// <summary>
        /// Follows the same flow as the sale-mode order, but for a table and a member. A table
        /// access check runs before the payload is decoded, so a refused table never reaches
        /// deserialization.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SendTableOrderTransactionDataWithMemberID( int iShopID, int iComputerID, int iMemberID, int iStaffID, int iTableID, int iCustomerQty, string szDeviceCode, string szJSon_OrderTransData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendTableOrderTransactionDataWithMemberID : iShopID={0}, iComputerID={1}, iMemberID={2}, iStaffID={3}, iTableID={4}, iCustomerQty={5}, szDeviceCode={6}, szJSonData={7}", iShopID, iComputerID, iMemberID, iStaffID, iTableID, iCustomerQty, szDeviceCode, szJSon_OrderTransData));
            WS_ResultInfo xResult = new WS_ResultInfo();
            // check table is accesible by this computer (only check for if have other computer which send request for create order transaction to same table) forexample : dine-in ข้าม order รายการที่ลูกค้า order ด้วยตัวเองไม่ได้
            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil xDBUtil = new CDBUtil();
            string szErrorMsg = "";
            // CheckTableAccessComputer signals refusal with a return of zero or more and puts the
            // reason in szErrorMsg. A negative value lets the order go ahead. For example, a
            // return of 0 is refused and a return of -1 continues.
            int iRet = ClassLibPOS.CheckTableAccessComputer(myConn, xDBUtil, iTableID, ref szErrorMsg);
            if (iRet >= 0)
            {
                // Both CloseConnection and Close are called on this early exit because the
                // try/finally below has not been entered yet.
                xDBUtil.CloseConnection(myConn);
                myConn.Close();
                LogInfo.WriteLogInfo(szErrorMsg);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = szErrorMsg;
                return JsonConvert.SerializeObject(xResult);
            }

            try
            {
                // decode json order transaction
                POSData_OderTransInfo xOrderTrans = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);
                // szErrorMsg is reset here so that text left by the access check cannot carry over
                // into the result of the create call.
                szErrorMsg = "";
                int iTableID_Result = ClassLibTableTrans.CreateTableOrderTransaction(iShopID, iComputerID,iMemberID, iStaffID, iTableID, iCustomerQty, xOrderTrans, ref szErrorMsg);
                if (iTableID_Result > 0)
                {
                   
                    LogInfo.WriteLogInfo("+ Success...Send WSiOrder_JSON_SendTableOrderTransactionData");
                    


                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot create table order transaction");
                    LogInfo.WriteLogInfo(szErrorMsg);

                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szErrorMsg;
                    return JsonConvert.SerializeObject(xResult);
                }
            }
            catch (Exception e)
            {
                LogInfo.WriteLogInfo("- Error!..." + e);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = e.ToString();
                return JsonConvert.SerializeObject(xResult);
            }
            finally
            {
                // The finally runs after the success path and after both returns inside the try,
                // so CloseConnection is reached once the create call has finished, whichever way
                // it ended.
                xDBUtil.CloseConnection(myConn);
            }
            // set result success
            xResult.iResultID = (int)WS_ResultID.SUCCESS;

            return JsonConvert.SerializeObject(xResult);
        }
        /// <summary>
        /// Creates a table order identified by a reference code. It shares
        /// CreateTableOrderTransactionFromQueueID with the queue-ID method: this method passes 0 as
        /// the queue ID, and the queue-ID method passes an empty string as the code. No staff ID,
        /// customer count or table access check is involved.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SendTableOrderTransactionFromRefCode(int iShopID, int iComputerID, string szRefCode, string szDeviceCode, string szJSon_OrderTransData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendTableOrderTransactionFromRefCode : iShopID={0}, iComputerID={1}, szRefCode={2}, szDeviceCode={3}, szJSonData={4}", iShopID, iComputerID, szRefCode, szDeviceCode, szJSon_OrderTransData));
            WS_ResultInfo xResult = new WS_ResultInfo();
            


            try
            {
                // decode json order transaction
                POSData_OderTransInfo xOrderTrans = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);
                string szErrorMsg = "";
                int iTableID_Result = ClassLibTableTrans.CreateTableOrderTransactionFromQueueID(iShopID, iComputerID, szRefCode,0, xOrderTrans, ref szErrorMsg);
                if (iTableID_Result > 0)
                {

                    // The success log line carries the table-order method's name, so entries from
                    // this path read the same as those from the table path.
                    LogInfo.WriteLogInfo("+ Success...Send WSiOrder_JSON_SendTableOrderTransactionData");



                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot create table order transaction");
                    LogInfo.WriteLogInfo(szErrorMsg);

                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szErrorMsg;
                    return JsonConvert.SerializeObject(xResult);
                }
            }
            catch (Exception e)
            {
                LogInfo.WriteLogInfo("- Error!..." + e);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = e.ToString();
                return JsonConvert.SerializeObject(xResult);
            }
            // set result success
            xResult.iResultID = (int)WS_ResultID.SUCCESS;

            return JsonConvert.SerializeObject(xResult);
        }
        /// <summary>
        /// Mirrors the reference-code method: the queue ID selects the transaction and the
        /// reference code is passed as an empty string.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SendTableOrderTransactionFromQueueID(int iShopID, int iComputerID, int iQueueID, string szDeviceCode, string szJSon_OrderTransData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendTableOrderTransactionFromQueueID : iShopID={0}, iComputerID={1}, iQueueID={2}, szDeviceCode={3}, szJSonData={4}", iShopID, iComputerID, iQueueID, szDeviceCode, szJSon_OrderTransData));
            WS_ResultInfo xResult = new WS_ResultInfo();
           

            try
            {
                // decode json order transaction
                POSData_OderTransInfo xOrderTrans = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);
                string szErrorMsg = "";
                // A positive result, named iTableID here, is the only success condition, and it is
                // not returned to the client.
                int iTableID = ClassLibTableTrans.CreateTableOrderTransactionFromQueueID(iShopID, iComputerID, "",iQueueID, xOrderTrans, ref szErrorMsg);
                if (iTableID > 0)
                {

                    LogInfo.WriteLogInfo("+ Success...Send WSiOrder_JSON_SendTableOrderTransactionData");



                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot create table order transaction");
                    LogInfo.WriteLogInfo(szErrorMsg);

                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szErrorMsg;
                    return JsonConvert.SerializeObject(xResult);
                }
            }
            catch (Exception e)
            {
                LogInfo.WriteLogInfo("- Error!..." + e);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = e.ToString();
                return JsonConvert.SerializeObject(xResult);
            }
            // set result success
            xResult.iResultID = (int)WS_ResultID.SUCCESS;

            return JsonConvert.SerializeObject(xResult);
        }
        /// <summary>
        /// Returns a shop's zones and tables together in one POSData_CurrentTableInfo JSON object.
        /// An iTableStatusID of -1 means any status and an iTableZoneID of -1 means any zone; any
        /// other value must match exactly.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_LoadCurrentTableListInfo(int iShopID, int iTableZoneID, int iTableStatusID, string szDeviceCode)
        {
            // iTableZoneID is not included in this log line.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_LoadCurrentTableListInfo : iShopID={0}, iTableStatusID={1}, szDeviceCode={2}", iShopID, iTableStatusID, szDeviceCode));
            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil xDBUtil = new CDBUtil();
            

            // check table table zone
            string szQuery = "";
            // The zone list is filtered by status but never by iTableZoneID, so a client asking
            // for one zone still receives every zone that has a matching table. GROUP BY A.ZoneID
            // yields one row per zone that has at least one non-deleted table, so zones without
            // tables are left out.
            if (iTableStatusID == -1)
                szQuery = "SELECT B.ZoneID, B.ZoneName FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID=" + iShopID + " GROUP BY A.ZoneID";
            else
                szQuery = "SELECT B.ZoneID, B.ZoneName FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID=" + iShopID + " AND A.Status=" + iTableStatusID + " GROUP BY A.ZoneID";
            LogInfo.WriteLogInfo(szQuery);
            DataTable mytb = xDBUtil.List(szQuery, myConn);
            List<POSData_TableZoneInfo> xListZoneInfo = new List<POSData_TableZoneInfo>();
            for (int i = 0; i < mytb.Rows.Count; ++i)
            {
                POSData_TableZoneInfo xChild = new POSData_TableZoneInfo();
                // int.Parse throws on a null or non-numeric ZoneID. This method has no catch, so
                // such a row ends the call with an exception.
                xChild.iZoneID = int.Parse(mytb.Rows[i]["ZoneID"].ToString());
                xChild.szZoneName = mytb.Rows[i]["ZoneName"].ToString();
                xListZoneInfo.Add(xChild);
            }

            // check table table no
            if (iTableStatusID == -1)
                szQuery = "SELECT TableID, A.ZoneID, TableName, Capacity, STATUS, 0 FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID=" + iShopID + (iTableZoneID == -1 ? "" : " AND A.ZoneID=" + iTableZoneID) + " ORDER BY A.ZoneID, A.TableNumber";
            else
                szQuery = "SELECT TableID, A.ZoneID, TableName, Capacity, Status, 0 FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID=" + iShopID + " AND A.Status=" + iTableStatusID + (iTableZoneID == -1 ? "" : " AND A.ZoneID=" + iTableZoneID) + " ORDER BY A.ZoneID, A.TableNumber";
            // Both table queries sort by ZoneID and then TableNumber, which fixes the sequence
            // that iOrdering records below. The zone condition is appended only when iTableZoneID
            // is not -1; for example, zone 4 adds " AND A.ZoneID=4".
            LogInfo.WriteLogInfo(szQuery);
            mytb = xDBUtil.List(szQuery, myConn);
            List<POSData_TableInfo> xListTableInfo = new List<POSData_TableInfo>();
            for (int i = 0; i < mytb.Rows.Count; ++i)
            {
                POSData_TableInfo xTable = new POSData_TableInfo();
                xTable.iTableID = int.Parse(mytb.Rows[i]["TableID"].ToString());
                xTable.iZoneID = int.Parse(mytb.Rows[i]["ZoneID"].ToString());
                xTable.szTableName = mytb.Rows[i]["TableName"].ToString();
                xTable.iStatusID = int.Parse(mytb.Rows[i]["Status"].ToString());
                // For a table whose Status is 0 or below, iCapacity holds the seat capacity from
                // TableNo. For any other status it holds the customer count from
                // GetNoCustomerFromTableID, which costs one extra lookup per such table. Example:
                // Status 0 with Capacity 6 gives 6, while Status 1 gives the current guest count.
                xTable.iCapacity = xTable.iStatusID <= 0 ? int.Parse(mytb.Rows[i]["Capacity"].ToString()) : ClassLibPOS.GetNoCustomerFromTableID( myConn, xDBUtil, xTable.iTableID, iShopID);
                // iOrdering is the 1-based position in ZoneID, TableNumber order, so the first row
                // gets 1 and the tenth gets 10.
                xTable.iOrdering = i + 1;
                xListTableInfo.Add(xTable);
            }

            // convert to json
            string szResultJson = JsonConvert.SerializeObject((new POSData_CurrentTableInfo
            {
                xListZoneInfo = xListZoneInfo,
                xListTableInfo = xListTableInfo,
                
            }));


            // Closing has to wait until after the table loop, because GetNoCustomerFromTableID
            // reads through this same connection.
            xDBUtil.CloseConnection(myConn);
            myConn.Close();


            return szResultJson;
        }
        /// <summary>
        /// Builds a POSData_OrderTransactionInfo for the open transaction on a table during the
        /// current sale date. Header fields come from OrderTransactionFront, then one
        /// POSTable_OrderDetailInfo is added per order line with its discount, times and totals. A
        /// normal result is JSON. When no sale date is found or an exception occurs, a plain text
        /// message is returned instead, so the client must tell the two apart.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_LoadCurrentOrderFromTableID(int iShopID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_LoadCurrentOrderFromTableID : iShopID={0}, iTableID={1}, szDeviceCode={2}", iShopID, iTableID, szDeviceCode));
            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil xDBUtil = new CDBUtil();
            POSData_OrderTransactionInfo xTransInfo = new POSData_OrderTransactionInfo();
            DateTime xSaleDate = ClassLibPOS.GetCurrentSaleDate(myConn, xDBUtil, iShopID);
            // GetCurrentSaleDate returns DateTime.MinValue when the shop has no current sale date.
            // This check runs before any transaction lookup, so nothing else is queried in that
            // case.
            if (xSaleDate == DateTime.MinValue)
            {
                string szError = "- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)";
                LogInfo.WriteLogInfo(szError);
                xDBUtil.CloseConnection(myConn);
                myConn.Close();
                return szError;
            }
            try
            {
                // find open transactionID/ComputerID
                int iTransactionID = 0;
                int iComputerID = 0;
                string szErrorMsg = "";
                // The transaction and computer IDs come back through the ref parameters. The row
                // query below then decides whether an open order is reported.
                int iRet = WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(xDBUtil, myConn, iShopID, iTableID, ref iTransactionID, ref iComputerID, ref szErrorMsg);


                // SaleDate is part of the match, so a transaction from another sale date is not
                // shown. FormatDate supplies the date literal for the SQL text.
                string szQuery = "SELECT * FROM OrderTransactionFront WHERE TransactionID={0} AND ComputerID={1} AND SaleDate={2}";
                string szSQL = string.Format(szQuery, iTransactionID, iComputerID, POSFuncLib.FormatDate(xSaleDate));
                LogInfo.WriteLogInfo(szSQL);
                DataTable myTrans = xDBUtil.List(szSQL, myConn);
                // When no row matches, xTransaction and xListOrderDetail stay as constructed, and
                // that object is still serialized and returned as JSON.
                if (myTrans.Rows.Count > 0)
                {
                    xTransInfo.xTransaction = new POSTable_OrderTransaction();
                    xTransInfo.xTransaction.iTableID = iTableID;
                    xTransInfo.xTransaction.szTransName = ClassLibPOS.GetTableNameFromTableID(myConn, xDBUtil, iTableID);
                    xTransInfo.xTransaction.iCallForCheckBill = int.Parse(myTrans.Rows[0]["CallForCheckBill"].ToString());
                    xTransInfo.xTransaction.iNoPrintBillDetail = int.Parse(myTrans.Rows[0]["NoPrintBillDetail"].ToString());
                    DateTime dtOpenTime = Convert.ToDateTime(myTrans.Rows[0]["OpenTime"].ToString());
                    // An order opened on the server's current day shows only the time. One opened
                    // on another day, such as an order still open past midnight, also shows the
                    // date after two spaces.
                    if ( dtOpenTime.Date == DateTime.Today)
                        xTransInfo.xTransaction.szOpenTime = dtOpenTime.ToString("HH:mm:ss");
                    else
                        xTransInfo.xTransaction.szOpenTime = dtOpenTime.ToString("HH:mm:ss  (yyyy-MM-dd)");
                    int iOpenStaffID = int.Parse(myTrans.Rows[0]["OpenStaffID"].ToString());
                    xTransInfo.xTransaction.szOpenStaffBy = ClassLibPOS.GetStaffNameByStaffID(myConn, xDBUtil, iOpenStaffID);

                    // The detail list is created only inside this branch, so it exists in the JSON
                    // only when a header row was found.
                    xTransInfo.xListOrderDetail = new List<POSTable_OrderDetailInfo>();
                    // order detail
                    szQuery = "SELECT A.OrderDetailID, B.ProductID, C.MenuName_0 AS MenuName, B.ProductSet, A.OrderStatusID, A.Amount, A.Price, A.OrderStaffID, E.SubmitOrderDateTime, E.FinishDateTime, A.StaffID, A.OrderGroupID, (D.MemberDiscount+D.StaffDiscount+D.CouponDiscount+D.OtherPercentDiscount+D.EachProductOtherDiscount+D.VoucherDiscount+D.PricePromotionDiscount) AS SumDiscount,  s.PositionPrefix, s.PrefixText"+
                                    " FROM OrderDetailFront A JOIN Products B ON A.ProductID=B.ProductID JOIN MenuItem C ON B.ProductID=C.ProductID JOIN SaleMode s ON s.SaleModeID = A.SaleMode "+
                                    " LEFT JOIN OrderDiscountDetailFront D ON A.OrderDetailID=D.OrderDetailID AND A.TransactionID=D.TransactionID AND A.ComputerID=D.ComputerID AND A.ProductID=D.FoodID "+
                                    " LEFT JOIN OrderProcessDetailFront E ON A.ProcessID=E.ProcessID "+
                                    " WHERE A.TransactionID={0} AND A.ComputerID={1} AND A.OrderStatusID<3 "+
                                    " UNION SELECT A.OrderDetailID, B.ProductID, C.MenuCommentName_0 AS MenuName, B.ProductSet, A.OrderStatusID, A.Amount, A.Price, A.OrderStaffID, E.SubmitOrderDateTime, E.FinishDateTime, A.StaffID, A.OrderGroupID, (D.MemberDiscount+D.StaffDiscount+D.CouponDiscount+D.OtherPercentDiscount+D.EachProductOtherDiscount+D.VoucherDiscount+D.PricePromotionDiscount) AS SumDiscount,  s.PositionPrefix, s.PrefixText "+
                                    " FROM OrderDetailFront A JOIN Products B ON A.ProductID=B.ProductID JOIN SaleMode s ON s.SaleModeID = A.SaleMode JOIN MenuComment C ON B.ProductID=C.MenuCommentID "+
                                    " LEFT JOIN OrderDiscountDetailFront D ON A.OrderDetailID=D.OrderDetailID AND A.TransactionID=D.TransactionID AND A.ComputerID=D.ComputerID AND A.ProductID=D.FoodID "+
                                    " LEFT JOIN OrderProcessDetailFront E ON A.ProcessID=E.ProcessID "+
                                    " WHERE A.TransactionID={0} AND A.ComputerID={1} AND A.Price>0 AND A.OrderStatusID<3 ORDER BY OrderDetailID";
                    // The detail query is a UNION of two selects. The first names products from
                    // MenuItem. The second names menu comments from MenuComment and keeps only
                    // rows with Price above 0. Both halves keep rows with OrderStatusID below 3,
                    // filter by transaction and computer rather than by SaleDate, and are sorted
                    // together by OrderDetailID. The LEFT JOINs leave SumDiscount and the process
                    // times null when no discount or process row matches, and UNION drops rows
                    // that come out identical.
                    szSQL = string.Format(szQuery, iTransactionID, iComputerID);
                    DataTable myTb = xDBUtil.List(szSQL, myConn);
                    decimal fTotalItem = 0;
                    decimal fTotalDiscount = 0;

                    // SetProductNameBySaleMode receives the table by ref, together with the
                    // MenuName and PrefixText column names, before any row is read. The loop
                    // therefore reads MenuName only after that call has run.
                    pRoMiSeUtil.pRoMiSeUtil.SetProductNameBySaleMode(ref myTb, "MenuName", "PrefixText");


                    for (int i = 0; i < myTb.Rows.Count; ++i)
                    {
                        POSTable_OrderDetailInfo xDetail = new POSTable_OrderDetailInfo();
                        xDetail.iOrderID = int.Parse(myTb.Rows[i]["OrderDetailID"].ToString());
                        xDetail.iProductID = int.Parse(myTb.Rows[i]["ProductID"].ToString());
                        xDetail.szProductName = myTb.Rows[i]["MenuName"].ToString();
                        xDetail.iProductType = int.Parse(myTb.Rows[i]["ProductSet"].ToString());
                        xDetail.iOrderStatusID = int.Parse(myTb.Rows[i]["OrderStatusID"].ToString());
                        xDetail.fItemQty = decimal.Parse(myTb.Rows[i]["Amount"].ToString());
                        xDetail.fItemPrice = decimal.Parse(myTb.Rows[i]["Price"].ToString());
                        // A null SumDiscount counts as 0. This covers a line with no discount row,
                        // and also any row where one of the seven added discount columns is null,
                        // since SQL addition then yields null.
                        xDetail.fItemDiscount = myTb.Rows[i]["SumDiscount"] == System.DBNull.Value ? 0 : decimal.Parse(myTb.Rows[i]["SumDiscount"].ToString());
                        // The line total is quantity times unit price minus the summed discount;
                        // for example, 2 × 50 − 10 = 90.
                        xDetail.fTotalPrice = xDetail.fItemQty * xDetail.fItemPrice - xDetail.fItemDiscount;
                        // Each line triggers its own staff-name lookup on the shared connection.
                        xDetail.szOrderStaffBy = ClassLibPOS.GetStaffNameByStaffID(myConn, xDBUtil, int.Parse(myTb.Rows[i]["OrderStaffID"].ToString()));
                        if (myTb.Rows[i]["SubmitOrderDateTime"] == System.DBNull.Value)
                            xDetail.szOrderTime = "--:--";
                        else
                        {
                            DateTime dtSubmitOrder = Convert.ToDateTime(myTb.Rows[i]["SubmitOrderDateTime"].ToString());
                            // The format is chosen by the transaction's open date, not by the
                            // submit date, so every line of an order opened today shows the time
                            // only.
                            if (dtOpenTime.Date == DateTime.Today)
                                xDetail.szOrderTime = dtSubmitOrder.ToString("HH:mm:ss");
                            else
                                xDetail.szOrderTime = dtSubmitOrder.ToString("HH:mm:ss (yyyy-MM-dd)");
                        }
                        xDetail.szFinishTime = "--:--";
                        // -1 and "--:--" mark a line that has no finish time yet.
                        xDetail.iOrderWaitMinTime = -1;
                        if (myTb.Rows[i]["FinishDateTime"] != System.DBNull.Value)
                        {
                            // SubmitOrderDateTime is read again here, so a row with a finish time
                            // must also have a submit time. A null submit time makes
                            // Convert.ToDateTime throw, and the catch then returns the exception
                            // text.
                            DateTime dtFromSubmitOrder = Convert.ToDateTime(myTb.Rows[i]["SubmitOrderDateTime"].ToString());
                            DateTime dtFinish = Convert.ToDateTime(myTb.Rows[i]["FinishDateTime"].ToString());
                            xDetail.szFinishTime = dtFinish.ToString("HH:mm:ss");
                            TimeSpan xDiff = dtFinish.Subtract(dtFromSubmitOrder);
                            // The cast truncates toward zero, so a wait of 17 minutes 45 seconds
                            // gives 17.
                            xDetail.iOrderWaitMinTime = (int)xDiff.TotalMinutes;
                        }
                        // iSeatID is filled from the StaffID column of OrderDetailFront, not from
                        // OrderStaffID, and iCourseID is filled from OrderGroupID.
                        xDetail.iSeatID = int.Parse(myTb.Rows[i]["StaffID"].ToString());
                        xDetail.iCourseID = int.Parse(myTb.Rows[i]["OrderGroupID"].ToString());
                        // The running item total uses the undiscounted amount, so items and
                        // discounts are summed separately and only combined for the grand total.
                        fTotalItem += xDetail.fItemQty * xDetail.fItemPrice;
                        fTotalDiscount += xDetail.fItemDiscount;
                        xTransInfo.xListOrderDetail.Add(xDetail);
                    }

                    xTransInfo.xTransaction.fTotalDiscount = fTotalDiscount;
                    xTransInfo.xTransaction.fTotalItemPrice = fTotalItem;
                    // The grand total equals the sum of the lines' fTotalPrice. For example, a
                    // line of 2 × 50 with 10 off plus a line of 1 × 30 gives 130 − 10 = 120.
                    xTransInfo.xTransaction.fGrandTotalPrice = fTotalItem - fTotalDiscount;
                }
            }
            catch (Exception e)
            {
                // The catch closes the connection itself because this method has no finally, and
                // it returns the exception text rather than JSON.
                xDBUtil.CloseConnection(myConn);
                myConn.Close();
                LogInfo.WriteLogInfo("- Error : " + e);
                return (e.ToString());
            }
            string szResultJson = JsonConvert.SerializeObject(xTransInfo);
            LogInfo.WriteLogInfo(szResultJson);
            xDBUtil.CloseConnection(myConn);
            myConn.Close();

            return szResultJson;

        }
        [WebMethod]
        public string WSiOrder_JSON_LoadCurrentOrderFromQueueName(int iShopID, string szQueueName, string szDeviceCode)
        {
            return "";
        }
        /// <summary>
        /// Lists the transactions of the current sale date whose TransactionStatusID is 9, oldest
        /// OpenTime first, as a JSON array of POSData_CurrentQueueInfo. Like the table-order
        /// reader, it returns a plain error string instead of JSON when the shop has no current
        /// sale date.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_LoadCurrentQueueListInfo(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_LoadCurrentQueueListInfo : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));
            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil xDBUtil = new CDBUtil();
            DateTime xSaleDate = ClassLibPOS.GetCurrentSaleDate(myConn, xDBUtil, iShopID);
            if (xSaleDate == DateTime.MinValue)
            {
                string szError = "- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)";
                LogInfo.WriteLogInfo(szError);
                xDBUtil.CloseConnection(myConn);
                myConn.Close();
                return szError;
            }
            string szQuery = "SELECT * FROM OrderTransactionFront WHERE ShopID={0} AND SaleDate={1} AND TransactionStatusID=9 ORDER BY OpenTime";
            string szSQL = string.Format(szQuery, iShopID, POSFuncLib.FormatDate(xSaleDate));
            LogInfo.WriteLogInfo(szSQL);
            DataTable myQueue = xDBUtil.List(szSQL, myConn);
            List<POSData_CurrentQueueInfo> xListQueue = new List<POSData_CurrentQueueInfo>();
            for (int i = 0; i < myQueue.Rows.Count; ++i)
            {
                POSData_CurrentQueueInfo xChild = new POSData_CurrentQueueInfo();
                // Each entry carries the TransactionID and ComputerID pair, which is the same pair
                // the order reader uses to identify a transaction.
                xChild.iTransactionID = int.Parse(myQueue.Rows[i]["TransactionID"].ToString());
                xChild.iComputerID = int.Parse(myQueue.Rows[i]["ComputerID"].ToString());
                xChild.szQueueName = myQueue.Rows[i]["QueueName"].ToString();
                // NoCustomer must parse as a whole number, because int.Parse throws otherwise and
                // this method has no catch.
                xChild.iCustQty = int.Parse(myQueue.Rows[i]["NoCustomer"].ToString());

                xListQueue.Add(xChild);

            }

            // convert to json
            string szResultJson = JsonConvert.SerializeObject(xListQueue);
            xDBUtil.CloseConnection(myConn);
            myConn.Close();

            return szResultJson;
        }

        /// <summary>
        /// Checks the table's Status before asking ClassLibTableTrans to flag the check bill.
        /// iResultID is 1 when the table is not found for the shop, 2 for Status 0 and 3 for Status
        /// 3. Only Status 1 makes the call, which then yields SUCCESS or ERROR. Any other Status
        /// falls through with xResult as constructed.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_CallCheckBillFromTableID(int iShopID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_CallCheckBillFromTableID : iShopID={0}, iTableID={1}, szDeviceCode={2}", iShopID, iTableID, szDeviceCode));
            WS_ResultInfo xResult = new WS_ResultInfo();
            
            // check status of serving table before call check bill
            string szQuery = "SELECT * FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID={0} AND A.TableID={1}";
            // Joining TableZone on the shop means a TableID from another shop, or a deleted table
            // or zone, is reported as not found.
            string szSQL = string.Format(szQuery,iShopID,iTableID);
            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil xDBUtil = new CDBUtil();
            DataTable myTb = xDBUtil.List(szSQL, myConn);
            if (myTb.Rows.Count == 0)
            {
                xResult.iResultID = 1;
                xResult.szResultData = "TableID=" + iTableID + " not found."; // Order fail
            }
            else 
            {
                if (int.Parse(myTb.Rows[0]["Status"].ToString()) == 0)
                {
                    xResult.iResultID = 2;
                    xResult.szResultData = "This table is vacant now."; // Order fail
                }
                else if (int.Parse(myTb.Rows[0]["Status"].ToString()) == 3)
                {
                    xResult.iResultID = 3;
                    xResult.szResultData = "This table is paid already."; // Order fail
                }
                else if (int.Parse(myTb.Rows[0]["Status"].ToString()) == 1)
                {
                    // The call uses only the shop and table IDs, and its boolean result decides
                    // between SUCCESS with empty data and ERROR with the text "ERROR".
                    if (ClassLibTableTrans.CallForCheckBillFromTableID(iShopID,iTableID))
                    {
                        xResult.iResultID = (int)WS_ResultID.SUCCESS;
                        xResult.szResultData = "";
                    }
                    else
                    {
                        xResult.iResultID = (int)WS_ResultID.ERROR;
                        xResult.szResultData = "ERROR";
                    }
                }
            }
            string szResultJson = JsonConvert.SerializeObject(xResult);
            xDBUtil.CloseConnection(myConn);
            myConn.Close();
            return szResultJson;

        }

        /// <summary>
        /// Moves the open order from iCurTableID to iMoveToTableID, but only after both tables pass
        /// the access check. The reason list arrives as a bracketed string such as "[3,7]" and is
        /// turned into an int array before ChangeMoveTable runs.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_MoveTable(int iShopID, int iComputerID, int iStaffID, int iCurTableID, int iMoveToTableID, string szListReasonID, string szReasonMoveTable, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_MoveTable : iShopID={0}, iComputerID={1}, iStaffID={2}, iCurTableID={3}, iMoveToTableID={4}, szListReasonID={5}, szReasonText={6}, szDeviceCode={7}", iShopID, iComputerID, iStaffID, iCurTableID, iMoveToTableID, szListReasonID, szReasonMoveTable, szDeviceCode));
            WS_ResultInfo xResult = new WS_ResultInfo();
            // check table is accesible by this computer (only check for if have other computer which send request for create order transaction to same table) forexample : dine-in ข้าม order รายการที่ลูกค้า order ด้วยตัวเองไม่ได้
            MySqlConnection myConn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil xDBUtil = new CDBUtil();
            string szErrorMsg = "";
            int iRet = ClassLibPOS.CheckTableAccessComputer(myConn, xDBUtil, iCurTableID, ref szErrorMsg);
            if (iRet >= 0)
            {
                xDBUtil.CloseConnection(myConn);
                myConn.Close();
                LogInfo.WriteLogInfo(szErrorMsg);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = szErrorMsg;
                return JsonConvert.SerializeObject(xResult);
            }
            // check move to table is accesible by this computer (only check for if have other computer which send request for create order transaction to same table) forexample : dine-in ข้าม order รายการที่ลูกค้า order ด้วยตัวเองไม่ได้
            iRet = ClassLibPOS.CheckTableAccessComputer(myConn, xDBUtil, iMoveToTableID, ref szErrorMsg);
            // The destination table goes through the same refusal rule. szErrorMsg is reused, so a
            // refusal here carries the message produced for the destination table.
            if (iRet >= 0)
            {
                xDBUtil.CloseConnection(myConn);
                myConn.Close();
                LogInfo.WriteLogInfo(szErrorMsg);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = szErrorMsg;
                return JsonConvert.SerializeObject(xResult);
            }

            // Brackets are stripped before splitting; for example, "[3,abc,7]" becomes "3,abc,7".
            szListReasonID = szListReasonID.Replace("[", "").Replace("]", "");
            int[] iListReasonID = null;

            // An empty list, such as "[]", is passed on as null rather than as an empty array.
            if (szListReasonID == "") iListReasonID = null;
            else
            {

                string[] aszReasonID = szListReasonID.Split(',');
                iListReasonID = new int[aszReasonID.Length];

                int iCountReason = 0;
                foreach (string szItem in aszReasonID)
                {
                    int iVal = 0;
                    // A failed TryParse leaves iVal at 0, so "3,abc,7" yields {3, 0, 7}. The array
                    // length always equals the number of comma-separated parts, so "3,,7" also
                    // gives three entries, with a 0 in the middle.
                    int.TryParse(szItem, out iVal);
                    iListReasonID[iCountReason] = iVal;
                    iCountReason++;

                }
            }
            try
            {

                string szError = "";
                // ChangeMoveTable fills szError through ref, and that text is returned in
                // szResultData on both success and failure.
                if (ClassLibTableTrans.ChangeMoveTable(iShopID, iComputerID, iStaffID, iCurTableID, iMoveToTableID, iListReasonID, szReasonMoveTable, ref szError))
                {
                    
                    xResult.iResultID = (int)WS_ResultID.SUCCESS;
                    LogInfo.WriteLogInfo(string.Format("+ Success Move Table : From TableID {0} to TableID {1}", iCurTableID, iMoveToTableID));

                }
                else
                {
                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    LogInfo.WriteLogInfo("- Error Move Table : " + szError);
                }
                // Both tables' access entries are cleared after either outcome of ChangeMoveTable.
                // If ChangeMoveTable throws, the catch is reached before these lines and the
                // clearing is skipped.
                ClassLibTableTrans.ClearCurrentAccessTable(iCurTableID);
                ClassLibTableTrans.ClearCurrentAccessTable(iMoveToTableID);
                xResult.szResultData = szError;
                return JsonConvert.SerializeObject(xResult);
            }
            catch (Exception exx)
            {
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = exx.ToString();
                return JsonConvert.SerializeObject(xResult);
            }
            finally
            {
                // Only CloseConnection runs here. The refusal paths above also called
                // myConn.Close, because they return before the try is entered.
                xDBUtil.CloseConnection(myConn);
            }
        }
    }
}
