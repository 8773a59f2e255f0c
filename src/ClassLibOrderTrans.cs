/*
 * Stores and reads POS order data in MySQL through CDBUtil, and sends one print command over TCP.
 * Every SQL statement is built by plugging values into the static templates with string.Format or
 * plain concatenation. GetSummaryBillDummyFromTransaction prices an order by writing it into the
 * front order tables under a computed transaction ID and asking POSWebManageTransaction for the
 * transaction detail. It then deletes those rows again and returns the detail.
 * PerformEndDaySaleTransaction writes a batch of finished sales, with an optional session row,
 * straight into the main order, discount and payment tables. Each public database method opens its
 * own connection from ClassLibPOS and closes it on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Net;

using System.Data;
using POSMySQL.POSControl;
using POSTypeClass;

namespace WebService_mPOS
{
    /// <summary>
    /// Holds only static SQL templates and static helpers, with no per-instance state. The position
    /// of each template's placeholders must match the argument order at every string.Format call
    /// that uses it.
    /// </summary>
    public class ClassLibOrderTrans
    {
        /// <summary>
        /// Reads the stored counter for one computer. GetSummaryBillDummyFromTransaction adds 10000
        /// times the computer ID to it to form the transaction ID.
        /// </summary>
        private static string szSql_GetMaxTransID = "SELECT MaxTransactionNo FROM MaxTransactionNO WHERE ComputerID={0}";
        /// <summary>
        /// {0} is the computer and {1} the counter value. The update template below takes its
        /// arguments in the same order.
        /// </summary>
        private static string szSql_InsertTransID = "INSERT INTO MaxTransactionNo (ComputerID, MaxTransactionNo) VALUES ({0}, {1})";
        private static string szSql_UpdateTransID = "UPDATE MaxTransactionNo SET MaxTransactionNo={1} WHERE ComputerID={0}";

        /// <summary>
        /// Only {18} to {20} are wrapped in quotes, so callers must escape the text they put there.
        /// All other values go in bare, including dates as POSFuncLib formats them.
        /// </summary>
        private static string szSqlIns_OrderTransaction = "INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, OpenStaffID, DocType, ReceiptYear, ReceiptMonth, ReceiptID, SessionID, CloseComputerID, CalculateProductFromMainPrice, HasOrder, NoPrintBillDetail, NoCustomer, SaleDate, ShopID, TransactionStatusID, SaleMode, TransactionName, QueueName, TransactionNote) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, {17}, '{18}', '{19}', '{20}')";

        /// <summary>
        /// Returns the 22-column prefix of a multi-row insert. Callers append tuples from
        /// StringforAddNewOrderDetailFront, each followed by a comma, and then remove the last
        /// comma before running the statement.
        /// </summary>
        public static string SQLStringforAddOrderDetailFront()
        {
            // Columns are matched to tuple values by position only, so this list and the tuple
            // builder must change together.
            return "INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, ProductSetType, OrderStatusID, SaleMode, Amount, Price, RetailPrice, DiscountAllow, PrinterID, OrderStaffID, OrderComputerID, OrderTableID, VATType, HasServiceCharge, PrintStatus, Comment, StaffID, OrderGroupID, SubmitOrderDateTime) VALUES ";
        }
        /// <summary>
        /// Uses SELECT *, so GetSummaryBillDummyFromTransaction can read PrinterID, ProductSet,
        /// ProductName, DiscountAllow, VATType and HasServiceCharge by name from the first row.
        /// </summary>
        internal static string szSql_GetProductInfo = "SELECT * FROM Products WHERE ProductID={0}";

        private static string szSql_InsPayDetail = "INSERT INTO PayDetailFront (PayDetailID, TransactionID, ComputerID, PayTypeID, Amount) VALUES ({0}, {1}, {2}, {3}, {4})";

        /// <summary>
        /// Prefix of a batched discount insert. The tuple template on the next line is appended
        /// once per detail row, each with a trailing comma, and the last comma is removed before
        /// the insert runs.
        /// </summary>
        internal static string szSqlIns_OrderDiscount0 = "INSERT INTO OrderDiscountDetailFront (OrderDetailID, TransactionID, ComputerID, FoodID, EachProductOtherDiscount, SalePrice, TotalRetailPrice, TotalPrice) VALUES ";
        internal static string szSqlIns_OrderDiscount1 = "({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})";

        /// <summary>
        /// Only the product code {4} is quoted. The last value holds the order detail ID of the
        /// item the comment belongs to, while {2} is the comment's own sequence number.
        /// </summary>
        internal static string szSqlIns_OrderCommentLink = "INSERT INTO OrderCommentLinkFront (TransactionID, ComputerID, OrderDetailID, ProductID, ProductCode, Amount, ProductSetType, ShopID, CommentForOrderID)  VALUES ({0}, {1}, {2}, {3}, '{4}', {5}, {6}, {7}, {8})";
        private static string szSqlIns_OrderComment = "INSERT INTO OrderCommentDetail (TransactionID, ComputerID, OrderDetailID, CommentID, CommentCode, Amount, ShopID) VALUES ({0}, {1}, {2}, {3}, '{4}', {5}, {6})";
        private static string szSqlIns_OrderCommentPrice = "INSERT INTO OrderCommentWithPriceDetail (TransactionID, ComputerID, OrderDetailID, ProductID, ProductSetType, OrderLinkID) VALUES ({0}, {1}, {2}, {3}, {4}, {5})";


        /// <summary>
        /// Builds one 22-value tuple for the OrderDetailFront prefix. Values are placed by
        /// position, so orderSeatID fills the StaffID column. The decimals are turned into text by
        /// concatenation, which uses the current culture's number format. Only the comment is
        /// quoted; submitDateTime goes in bare, as POSFuncLib formats it.
        /// </summary>
        public static string StringforAddNewOrderDetailFront(int orderID, int transID, int transComID, int productID, int productSetType, int orderStatusID, int saleMode, decimal amount, decimal price, decimal retailPrice, int discountAllow, int printerID, int orderStaffID, int orderComID, int orderTableID, int vatType, int hasServiceCharge, int printStatus, string comment, int orderSeatID, int orderGroupID, string submitDateTime)
        {
            return "(" + orderID + ", " + transID + ", " + transComID + ", " + productID + ", " + productSetType + ", " + orderStatusID + ", " + saleMode + ", " + amount + ", " + price + ", " + retailPrice + ", " + discountAllow + ", " + printerID + ", " + orderStaffID + ", " + orderComID + ", " + orderTableID + ", " + vatType + ", " + hasServiceCharge + ", " + printStatus + ", '" + comment + "', " + orderSeatID + ", " + orderGroupID + ", " + submitDateTime + ")";
        }

        /// <summary>
        /// Check if product in order has not order together flag and then check with transaction in back office.
        /// </summary>
        public static bool CheckNotOrderTogether(CDBUtil dbFunc, MySql.Data.MySqlClient.MySqlConnection conn, POSData_OderTransInfo xOrderTrans,
            int transID, int transComID, ref string resultText)
        {
            // Get data
            string szProduct = "";
            // Collects every item's product ID, plus the IDs of its type-7 child set links, into a
            // comma-separated list. For example, items 12 and 15, where 15 has child 40, give "12,
            // 15, 40, ".
            foreach (POSData_OrderItemInfo xOrderItem in xOrderTrans.xListOrderItem)
            {
                szProduct += xOrderItem.iProductID + ", ";
                if (xOrderItem.xListChildOrderSetLinkType7 != null)
                {
                    foreach (POSData_ChildOrderSetLinkType7Info xChildOrderSetLinkType7 in xOrderItem.xListChildOrderSetLinkType7)
                    {
                        szProduct += xChildOrderSetLinkType7.iProductID + ", ";
                    }
                }
            }
            // An order with no items and no children has nothing to check, so it passes with an
            // empty result text.
            if (szProduct == "")
            {
                resultText = "";
                return true;
            }
            LogInfo.WriteLogInfo("- Check Not Order Together - ProductID : " + szProduct);
            #region Start Check
            try
            {
                // Removes the final ", ", turning "12, 15, 40, " into "12, 15, 40".
                szProduct = szProduct.Substring(0, szProduct.Length - 2);

                LogInfo.WriteLogInfo("- Send Data To POSWebManageTransaction For Check Not Order Together - ProductID : " + szProduct);
                // Send Data To POSWebManageTransaction For Check
                if (WebManageTransaction.POSWebManageTransaction.CheckValidNotOrderTogether(
                    dbFunc, conn, transID, transComID, szProduct, ref resultText) != true)
                {
                    LogInfo.WriteLogInfo("- Check Not Order Together Error : " + resultText);
                    return false;
                }
                else
                {
                    LogInfo.WriteLogInfo("- Success Check Not Order Together ");
                }

                // Cleared on success, so a caller can treat any non-empty text as the failure
                // reason.
                resultText = "";
                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...CheckNotOrderTogether\r\n" + ex);

                // On an exception the caller receives the full exception text, including the stack
                // trace, instead of a short message.
                resultText = ex.ToString();
                return false;
            }
            #endregion

        }

        /// <summary>
        /// Looks up the main price of the product for sale mode 1. Returns 0 when no such price row
        /// exists; otherwise the stored text is parsed as a decimal.
        /// </summary>
        private static decimal GetProductPrice(MySql.Data.MySqlClient.MySqlConnection conn, CDBUtil dbFunc, int iProductID)
        {
            string szSql = "SELECT ProductPrice FROM ProductPrice WHERE MainPrice=1 AND SaleMode=1 AND ProductID=" + iProductID;
            DataTable objTable = dbFunc.List(szSql, conn);
            if (objTable.Rows.Count == 0)
                return 0;
            else
                return decimal.Parse(objTable.Rows[0]["ProductPrice"].ToString());
        }

        /// <summary>
        /// Finds the highest receipt number for this shop in the current month. MAX returns NULL
        /// when no rows match, which becomes 0, so the caller's first receipt of a month is 1.
        /// </summary>
        internal static int GetMaxReceiptID(MySql.Data.MySqlClient.MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string szSql = "SELECT MAX(ReceiptID) FROM OrderTransaction WHERE ShopID={0} AND ReceiptYear={1} AND ReceiptMonth={2}";

            // The year value is the calendar year plus 543; for example, 2024 is stored as 2567.
            // GetSummaryBillDummyFromTransaction writes ReceiptYear the same way, so both must
            // stay in step.
            szSql = string.Format(szSql, iShopID, DateTime.Today.Year + 543, DateTime.Today.Month);
            DataTable objTable = dbFunc.List(szSql, conn);
            return objTable.Rows[0][0] == System.DBNull.Value ? 0 : int.Parse(objTable.Rows[0][0].ToString());
        }

        /// <summary>
        /// Returns the session ID for the shop's session dated today, not a date. If no such
        /// session exists, it first creates one and returns the new ID.
        /// </summary>
        private static int GetSessionDate(MySql.Data.MySqlClient.MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iComputerID, int iStaffID)
        {
            string szSql = "SELECT SessionID FROM Session WHERE ProductLevelID={0} AND SessionDate={1}";

            szSql = string.Format(szSql, iShopID, POSFuncLib.FormatDate(DateTime.Today));
            DataTable objTable = dbFunc.List(szSql, conn);

            if (objTable.Rows.Count == 0)
            {
                // The new ID is one above the shop's highest session ID; with no sessions at all,
                // it is 1.
                int iSessionID = GetMaxSessionID(conn, dbFunc, iShopID) + 1;

                szSql = "INSERT INTO Session (SessionID, ComputerID, OpenStaffID, OpenSessionDateTime, SessionDate, SessionUpdateDate, ProductLevelID) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6})";
                szSql = string.Format(szSql, iSessionID, iComputerID, iStaffID, POSFuncLib.FormatDateTime(DateTime.Now), POSFuncLib.FormatDate(DateTime.Today), POSFuncLib.FormatDateTime(DateTime.Now), iShopID);
                dbFunc.sqlExecute(szSql, conn);

                // A new session also gets a matching SessionEndDayDetail row for today and the
                // same shop.
                szSql = "INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID) VALUES ({0}, {1})";
                szSql = string.Format(szSql, POSFuncLib.FormatDate(DateTime.Today), iShopID);
                dbFunc.sqlExecute(szSql, conn);

                return iSessionID;
            }
            else
            {
                // When more than one session matches today, the first row returned is used.
                return int.Parse(objTable.Rows[0][0].ToString());
            }
        }
        /// <summary>
        /// Returns 0 when the shop has no sessions, because MAX then yields NULL.
        /// </summary>
        private static int GetMaxSessionID(MySql.Data.MySqlClient.MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string szSql = "SELECT MAX(SessionID) FROM Session WHERE ProductLevelID=" + iShopID;
            DataTable objTable = dbFunc.List(szSql, conn);
            return objTable.Rows[0][0] == System.DBNull.Value ? 0 : int.Parse(objTable.Rows[0][0].ToString());
        }

        /// <summary>
        /// Returns an empty string when the product does not exist.
        /// </summary>
        private static string GetProductCodeFromProductID(MySql.Data.MySqlClient.MySqlConnection conn, CDBUtil dbFunc, int iProductID)
        {
            string szSql = "SELECT ProductCode FROM Products WHERE ProductID=" + iProductID;
            DataTable objTable = dbFunc.List(szSql, conn);
            return objTable.Rows.Count == 0 ? "" : objTable.Rows[0][0].ToString();
        }

        /// <summary>
        /// Returns 0 when the product does not exist. GetSummaryBillDummyFromTransaction compares
        /// the ProductSet value with MPOSOrderProductSetType to tell priced comments from plain
        /// ones.
        /// </summary>
        private static int GetProductTypeFromProductID(MySql.Data.MySqlClient.MySqlConnection conn, CDBUtil dbFunc, int iProductID)
        {
            string szSql = "SELECT ProductSet FROM Products WHERE ProductID=" + iProductID;
            DataTable objTable = dbFunc.List(szSql, conn);
            return objTable.Rows.Count == 0 ? 0 : int.Parse(objTable.Rows[0][0].ToString());
        }

        /// <summary>
        /// Sends one print command to a listener on the local machine at
        /// ClassLibPOS.iPortPrintServer. Returns true once the line is written and the connection
        /// is closed, and false on any exception; the reason is only written to the log.
        /// </summary>
        public static bool SendMessageToPrintManager(int iTransID, int iCompID, decimal fTotalPaymentAmount)
        {
            System.Net.Sockets.TcpClient tc = null;
            try
            {
                IPAddress localAddr = IPAddress.Parse("127.0.0.1");

                // TcpClient connected to the server.
                tc = new System.Net.Sockets.TcpClient();
                tc.Connect(new IPEndPoint(localAddr, ClassLibPOS.iPortPrintServer));

                System.Net.Sockets.NetworkStream ns = tc.GetStream();
                System.IO.StreamWriter wr = new System.IO.StreamWriter(ns);

                if (ns.CanWrite)
                {
                    // The message is "100", then the transaction ID, computer ID and amount, each
                    // followed by ClassLibPOS.szSep. The verbatim literal @"\0" adds a backslash
                    // and a zero character, not a NUL.
                    string sdata = "100" + ClassLibPOS.szSep + iTransID + ClassLibPOS.szSep + iCompID + ClassLibPOS.szSep + fTotalPaymentAmount + ClassLibPOS.szSep + @"\0";
                    wr.WriteLine(sdata);
                    wr.Flush();
                    LogInfo.WriteLogInfo("+ Send command print : " + sdata);
                    System.Threading.Thread.Sleep(100);
                }

                // Close Connection
                wr.Close();
                ns.Close();
                tc.Close();


                return true;
            }
            catch (Exception ex)
            {
                // The client exists only if construction got that far, so it is closed only when
                // it is not null.
                if (tc != null)
                    tc.Close();
                LogInfo.WriteLogInfo(ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Writes a batch of completed sales into the main order tables on a fresh connection,
        /// which the finally block closes. The statements run one at a time, so rows inserted
        /// before an exception remain in the database. On failure, szErrResult receives the
        /// exception message.
        /// </summary>
        public static bool PerformEndDaySaleTransaction(POSData_SaleTransaction xSaleTransData, int iShopID, int iComputerID, int iStaffID, ref string szErrResult)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;

                // Update sale transaction to mysql database
                int iSessionID = GetMaxSessionID(conn, dbFunc, iShopID) + 1;
                string szSqlIns_Sess = "INSERT INTO Session (SessionID, ComputerID, OpenStaffID, CloseStaffID, OpenSessionDateTime, CloseSessionDateTime, SessionDate, OpenSessionAmount, CloseSessionAmount, SessionUpdateDate, ProductLevelID, IsEndDaySession) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11})";
                // The end-of-day upload (POSConvertDataFromMPOS) stores its sessions itself and sends none here.
                if (xSaleTransData.xTableSession != null)
                {
                    SaleTable_Session xSession = xSaleTransData.xTableSession;
                    szSqlIns_Sess = string.Format(szSqlIns_Sess,
                        iSessionID,
                        iComputerID,
                        xSession.iOpenStaffID,
                        xSession.iCloseStaffID,
                        POSFuncLib.FormatDateTime(xSession.dtOpenSessionDateTime),
                        POSFuncLib.FormatDateTime(xSession.dtCloseSessionDateTime),
                        POSFuncLib.FormatDate(xSession.dtSessionDate),
                        xSession.fOpenSessionAmount,
                        xSession.fCloseSessionAmount,
                        POSFuncLib.FormatDateTime(DateTime.Now),
                        iShopID,
                        xSession.iIsEndDaySession);

                    LogInfo.WriteLogInfo(szSqlIns_Sess);
                    dbFunc.sqlExecute(szSqlIns_Sess, conn);
                }

                string szSql = "";

                // Has 33 placeholders. Only QueueName {8}, VoidReason {27} and TransactionNote
                // {31} are quoted, and their values are escaped at the call.
                string szSql_InsertTransaction = "INSERT INTO OrderTransaction (TransactionID, ComputerID, OpenTime, OpenStaffID, PaidTime, PaidStaffID, SaleMode, TransactionStatusID, QueueName, NoCustomer, DocType, ReceiptYear, ReceiptMonth, ReceiptID, SaleDate, ShopID, StockInvID, TransactionVat, ServiceCharge, ServiceChargeVat, TransactionVatable, VatPercent, ServiceChargePercent, IsCalculateServiceCharge, SessionID, CloseComputerID, VoidStaffID, VoidReason, VoidTime, MemberDiscountID, HasOrder, TransactionNote, UpdateDate) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, '{8}', {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, {17}, {18}, {19}, {20}, {21}, {22}, {23}, {24}, {25}, {26}, '{27}', {28}, {29}, {30}, '{31}', {32})";
                string szSql_InsertDetail = "INSERT INTO OrderDetail (OrderDetailID, TransactionID, ComputerID, ProductID, ProductSetType, OrderStatusID, SaleMode, Amount, Price, RetailPrice, OrderStaffID, OrderComputerID) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11})";
                string szSql_InsertDetailDiscount = "INSERT INTO OrderDiscountDetail (OrderDetailID, TransactionID, ComputerID, FoodID, MemberDiscount, StaffDiscount, CouponDiscount, OtherPercentDiscount, EachProductOtherDiscount, VoucherDiscount, PricePromotionDiscount, SalePrice, SaleVat, SaleServiceCharge, TotalRetailPrice, TotalPrice) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15})";

                string szSql_InsertPayDetail = "INSERT INTO PayDetail (PayDetailID, TransactionID, ComputerID, PayTypeID, Amount, CreditCardNo, ExpireMonth, ExpireYear, BankName, CreditCardType, PaymentVat) VALUES ({0}, {1}, {2}, {3}, {4}, '{5}', {6}, {7}, {8}, {9}, {10})";

                foreach (SaleData_SaleTransaction xSaleTransaction in xSaleTransData.xArySaleTransaction)
                {
                    // Each sale transaction gets its header row first, then its detail and
                    // discount rows, then its payment rows.
                    szSql = szSql_InsertTransaction;
                    szSql = string.Format(szSql,
                        xSaleTransaction.xOrderTransaction.iTransactionID,
                        xSaleTransaction.xOrderTransaction.iComputerID,
                        POSFuncLib.FormatDateTime(xSaleTransaction.xOrderTransaction.dtOpenTime),
                        xSaleTransaction.xOrderTransaction.iOpenStaffID,
                        POSFuncLib.FormatDateTime(xSaleTransaction.xOrderTransaction.dtCloseTime),
                        xSaleTransaction.xOrderTransaction.iOpenStaffID,
                        xSaleTransaction.xOrderTransaction.iSaleMode,
                        xSaleTransaction.xOrderTransaction.iTransactionStatusID,
                        MySql.Data.MySqlClient.MySqlHelper.EscapeString(xSaleTransaction.xOrderTransaction.szQueueName),
                        xSaleTransaction.xOrderTransaction.iNoCust,
                        xSaleTransaction.xOrderTransaction.iDocType,
                        xSaleTransaction.xOrderTransaction.iReceiptYear,
                        xSaleTransaction.xOrderTransaction.iReceiptMonth,
                        xSaleTransaction.xOrderTransaction.iReceiptID,
                        POSFuncLib.FormatDate(xSaleTransaction.xOrderTransaction.dtSaleDate),
                        iShopID,
                        iShopID,
                        xSaleTransaction.xOrderTransaction.fTransVAT,
                        xSaleTransaction.xOrderTransaction.fServiceCharge,
                        xSaleTransaction.xOrderTransaction.fServiceChargeVAT,
                        xSaleTransaction.xOrderTransaction.fTransactionVatable,
                        xSaleTransaction.xOrderTransaction.fVatPercent,
                        xSaleTransaction.xOrderTransaction.fServiceChargePercent,
                        xSaleTransaction.xOrderTransaction.iIsCalcServiceCharge,
                        iSessionID,
                        iComputerID,
                        xSaleTransaction.xOrderTransaction.iVoidStaffID,
                        MySql.Data.MySqlClient.MySqlHelper.EscapeString(xSaleTransaction.xOrderTransaction.szVoidReason),
                        xSaleTransaction.xOrderTransaction.dtVoidTime == "" ? "null" : POSFuncLib.FormatDateTime(xSaleTransaction.xOrderTransaction.dtVoidTime),
                        xSaleTransaction.xOrderTransaction.iMemberID,
                        1,
                        MySql.Data.MySqlClient.MySqlHelper.EscapeString(xSaleTransaction.xOrderTransaction.szTransactionNote),
                        POSFuncLib.FormatDateTime(DateTime.Now));

                    // update to mysql
                    LogInfo.WriteLogInfo(szSql);
                    dbFunc.sqlExecute(szSql, conn);

                    // OrderStatusID is fixed at 1. Price and RetailPrice both come from the retail
                    // price, and the staff and computer columns come from this method's arguments,
                    // not from the detail.
                    foreach (SaleTable_OrderDetail xOrderDetail in xSaleTransaction.xAryOrderDetail)
                    {

                        szSql = szSql_InsertDetail;
                        szSql = string.Format(szSql,
                        xOrderDetail.iOrderDetailID,
                        xOrderDetail.iTransactionID,
                        xOrderDetail.iComputerID,
                        xOrderDetail.iProductID,
                        xOrderDetail.iProductTypeID,
                        1,
                        xOrderDetail.iSaleMode,
                        xOrderDetail.fQty,
                        xOrderDetail.fRetailPrice,
                        xOrderDetail.fRetailPrice,
                        iStaffID,
                        iComputerID);


                        LogInfo.WriteLogInfo(szSql);
                        dbFunc.sqlExecute(szSql, conn);


                        // Per-unit amounts are multiplied by the quantity. With retail 50,
                        // quantity 2, price discount 5 and sale price 45, the row stores
                        // EachProductOtherDiscount 10, SalePrice 90, TotalRetailPrice 100 and
                        // TotalPrice 100. The member discount and VAT go in as stored, without
                        // multiplying.
                        szSql = szSql_InsertDetailDiscount;
                        szSql = string.Format(szSql,
                            xOrderDetail.iOrderDetailID,
                            xOrderDetail.iTransactionID,
                            xOrderDetail.iComputerID,
                            xOrderDetail.iProductID,
                            xOrderDetail.fMemberDiscountAmount,
                            0,
                            0,
                            0,
                            xOrderDetail.fPriceDiscountAmount * xOrderDetail.fQty,
                            0,
                            0,
                            xOrderDetail.fSalePrice * xOrderDetail.fQty,
                            xOrderDetail.fTotalVatAmount,
                            0,
                            xOrderDetail.fRetailPrice * xOrderDetail.fQty,
                            xOrderDetail.fRetailPrice * xOrderDetail.fQty
                         );


                        LogInfo.WriteLogInfo(szSql);
                        dbFunc.sqlExecute(szSql, conn);

                    }

                    // Payment rows use the IDs carried in each payment detail, not the header's
                    // IDs.
                    foreach (SaleTable_PaymentDetail xPayDetail in xSaleTransaction.xAryPaymentDetail)
                    {

                        szSql = szSql_InsertPayDetail;
                        szSql = string.Format(szSql,
                            xPayDetail.iPaymentDetailID,
                            xPayDetail.iTransactionID,
                            xPayDetail.iComputerID,
                            xPayDetail.iPayTypeID,
                            xPayDetail.fPayAmount,
                            xPayDetail.szCreditCardNo == null ? null : MySql.Data.MySqlClient.MySqlHelper.EscapeString(xPayDetail.szCreditCardNo),
                            xPayDetail.iExpireMonth,
                            xPayDetail.iExpireYear,
                            xPayDetail.iBankNameID,
                            xPayDetail.iCreditCardType,
                            xPayDetail.fPaymentVat);

                        LogInfo.WriteLogInfo(szSql);
                        dbFunc.sqlExecute(szSql, conn);
                    }
                }


                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo(ex.Message);
                LogInfo.WriteLogInfo(ex.ToString());
                szErrResult = ex.Message;
                return false;
            }
            finally
            {
                // Runs on both the success path and the failure path.
                dbFunc.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Prices an order without keeping it. The order is written into the front tables under a
        /// computed transaction ID, with an optional member attached. The computed detail is read
        /// back through POSWebManageTransaction, and the front rows are then deleted. Returns null
        /// on any failure. szTxtError is set only when a check, the member step, the detail read or
        /// an exception fails, not when no sale date is open.
        /// </summary>
        public static POSTypeClass.Data_TransactionDetail GetSummaryBillDummyFromTransaction(int iShopID, int iComputerID, int iMemberID, int iStaffID, POSData_OderTransInfo xOrderTrans, ref string szTxtError)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            int iOrderTransactionID = 0;
            int iHasService = 0;
            string szSqlOrderDetail = "";
            string szSql = "";

            try
            {
                string szDateTimeResult = POSFuncLib.FormatDateTime(DateTime.Now);
                szSql = String.Format(szSql_GetMaxTransID, iComputerID);
                DataTable objTable = dbFunc.List(szSql, conn);
                // With no counter row, computer 3 gets ID 30000; with a stored counter of 25, it
                // gets 30025. The counter is never advanced here, so repeated calls from the same
                // computer reuse one ID.
                if (objTable.Rows.Count == 0)
                    iOrderTransactionID = 10000 * iComputerID;
                else
                    iOrderTransactionID = int.Parse(objTable.Rows[0]["MaxTransactionNo"].ToString()) + 10000 * iComputerID;

                DateTime dCurrentSaleDate = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
                // DateTime.MinValue means no open sale date for the shop. The method then returns
                // null after only logging the reason.
                if (dCurrentSaleDate == DateTime.MinValue)
                {
                    LogInfo.WriteLogInfo("- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)");
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return null;
                }
                // Delete Previous data
                szSql = "DELETE FROM OrderTransactionFront WHERE TransactionID={0} AND ComputerID={1}";
                szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                dbFunc.sqlExecute(szSql, conn);

                szSql = "DELETE FROM OrderDetailFront WHERE TransactionID={0} AND ComputerID={1}";
                szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                dbFunc.sqlExecute(szSql, conn);

                szSql = "DELETE FROM OrderDiscountDetailFront WHERE TransactionID={0} AND ComputerID={1}";
                szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                dbFunc.sqlExecute(szSql, conn);

                szSql = "DELETE FROM OrderCommentLinkFront WHERE TransactionID={0} AND ComputerID={1}";
                szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                dbFunc.sqlExecute(szSql, conn);


                bool bOrderTogetherCheck = false;
                // The check runs only when the stored program property equals the
                // CheckNotOrderTogether value; the default is 0 when the property is absent. The
                // check is given 0 and 0 as transaction and computer, not the computed ID.
                int iOrderTogetherCheck = pRoMiSeProgramProperty.ProgramPropertyFunction.GetProgramPropertyValueInDB(dbFunc, conn, (int)pRoMiSeProgramProperty.ProgramPropertyFunction.ProgramSection.POS, (int)pRoMiSeProgramProperty.ProgramPropertyFunction.ProgramSubSection.POSClientFrontCenter, (int)pRoMiSeProgramProperty.ProgramPropertyFunction.POSApplicationProperty.OrderTogether, 0);
                if (iOrderTogetherCheck == (int)pRoMiSeProgramProperty.ProgramPropertyFunction.OrderTogetherProperty.CheckNotOrderTogether)
                    // Check if value = 1
                    bOrderTogetherCheck = true;
                else
                    bOrderTogetherCheck = false;
                // Check Not Order Together
                if (bOrderTogetherCheck == true)
                {
                    // Check Not Order Together
                    if (CheckNotOrderTogether(dbFunc, conn, xOrderTrans, 0, 0, ref szTxtError) == false)
                    {
                        dbFunc.CloseConnection(conn);
                        conn.Close();
                        return null;
                    }
                }

                // Session date
                int iSessionDateID = GetSessionDate(conn, dbFunc, iShopID, iComputerID, iStaffID);

                // Header
                int iReceiptID = GetMaxReceiptID(conn, dbFunc, iShopID) + 1;

                // OpenTime and SubmitOrderDateTime share the same timestamp text. The escaped
                // transaction note is placed in the QueueName slot {19}, while TransactionName and
                // TransactionNote stay empty.
                szSql = string.Format(szSqlIns_OrderTransaction,
                    iOrderTransactionID, iComputerID, szDateTimeResult, iStaffID, 8,
                    DateTime.Today.Year + 543,
                    DateTime.Today.Month,
                    iReceiptID,
                    iSessionDateID,
                    iComputerID,
                    1,
                    1,
                    1,
                    1,
                    POSFuncLib.FormatDate(dCurrentSaleDate),
                    iShopID,
                    9,
                    xOrderTrans.iTransSaleMode,
                    "",
                    MySql.Data.MySqlClient.MySqlHelper.EscapeString(xOrderTrans.szTransNote),
                    ""
                );

                dbFunc.List(szSql, conn);

                // Sums each item's net amount plus its priced comments across the whole order.
                decimal fTransTotalAmount = 0;

                // The detail and discount rows are collected here and sent as two multi-row
                // inserts after the loop. Plain comment links, by contrast, are inserted one at a
                // time inside the loop.
                StringBuilder sbSqlInsert = new StringBuilder();
                StringBuilder sbSqlInsert_OrderDiscount = new StringBuilder();
                sbSqlInsert.Append(SQLStringforAddOrderDetailFront());
                sbSqlInsert_OrderDiscount.Append(szSqlIns_OrderDiscount0);

                // Each item takes one OrderDetailID, as does each of its priced and plain
                // comments. For example, an item with one priced and one plain comment uses 1 for
                // the item, 2 for the priced comment and 3 for the plain comment link, and the
                // next item starts at 4.
                int iTransSeq = 1;
                foreach (POSData_OrderItemInfo xOrderItem in xOrderTrans.xListOrderItem)
                {
                    szSql = string.Format(szSql_GetProductInfo, xOrderItem.iProductID);
                    // Reading Rows[0] requires the product to exist. If it does not, the exception
                    // is caught below and the front rows are cleaned up.
                    DataTable objTableProductInfo = dbFunc.List(szSql, conn);

                    // Acts as a flag: -1 when the product's PrinterID is empty or "-1", otherwise
                    // 1. When the flag is 1, the real PrinterID is parsed into the detail row and
                    // PrintStatus is set to 1; otherwise PrintStatus is 0.
                    int iCommentPrinter = -1;
                    if (objTableProductInfo.Rows[0]["PrinterID"].ToString() == "")
                        iCommentPrinter = -1;
                    else
                    {
                        if (objTableProductInfo.Rows[0]["PrinterID"].ToString() == "-1")
                            iCommentPrinter = -1;
                        else
                            iCommentPrinter = 1;
                    }

                    int iProductType = int.Parse(objTableProductInfo.Rows[0]["ProductSet"].ToString());
                    LogInfo.WriteLogInfo(String.Format("+ {0} : Type {1}, Qty : {2}", objTableProductInfo.Rows[0]["ProductName"], iProductType, xOrderItem.fProductQty));

                    // The price comes from the order, not from the database. With price 60,
                    // quantity 2 and unit discount 5, the total is 120, the discount 10 and the
                    // net amount 110.
                    decimal fOrderPrice = xOrderItem.fProductPrice;
                    decimal fDetailTotalAmount = fOrderPrice * xOrderItem.fProductQty;
                    decimal fDiscountAmount = xOrderItem.fDiscountPrice * xOrderItem.fProductQty;

                    // Sale mode 1 takes the product's own service charge flag; any other mode
                    // takes ClassLibPOS's flag for that sale mode.
                    if (xOrderItem.iSaleMode == 1)
                        iHasService = int.Parse(objTableProductInfo.Rows[0]["HasServiceCharge"].ToString());
                    else
                        iHasService = ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, xOrderItem.iSaleMode);

                    // Item rows are written with ProductSetType 0, OrderStatusID 2, table 0, seat
                    // 0 and group 0.
                    szSqlOrderDetail = StringforAddNewOrderDetailFront(iTransSeq, iOrderTransactionID, iComputerID, xOrderItem.iProductID,
                            0, 2, xOrderItem.iSaleMode, xOrderItem.fProductQty, fOrderPrice, fOrderPrice,
                            int.Parse(objTableProductInfo.Rows[0]["DiscountAllow"].ToString()),
                            (iCommentPrinter == -1 ? -1 : int.Parse(objTableProductInfo.Rows[0]["PrinterID"].ToString())),
                            iStaffID, iComputerID, 0, int.Parse(objTableProductInfo.Rows[0]["VATType"].ToString()),
                            iHasService,
                            iCommentPrinter == -1 ? 0 : 1, MySql.Data.MySqlClient.MySqlHelper.EscapeString(xOrderItem.szOrderComment), 0, 0, szDateTimeResult);

                    sbSqlInsert.Append(szSqlOrderDetail + ",");


                    // For the 60 × 2 example this stores discount 10, sale price 110, and 120 as
                    // both the total retail price and the total price.
                    sbSqlInsert_OrderDiscount.Append(String.Format(szSqlIns_OrderDiscount1,
                        iTransSeq,
                        iOrderTransactionID,
                        iComputerID,
                        xOrderItem.iProductID, //can be get from json
                        fDiscountAmount, // can be get from json
                        fDetailTotalAmount - fDiscountAmount,
                        fDetailTotalAmount,
                        fDetailTotalAmount
                        ) + ",");


                    // From here on the running amount is the net value, 110 in the example, and
                    // priced comments are added to it.
                    fDetailTotalAmount = fDetailTotalAmount - fDiscountAmount;

                    // Get product comment from order
                    if (xOrderItem.xListCommentInfo != null)
                    {
                        int iOrderDetailID = iTransSeq;
                        // Get Paid Comment
                        foreach (POSData_CommentInfo xComment in xOrderItem.xListCommentInfo)
                        {
                            int iCommentPType = GetProductTypeFromProductID(conn, dbFunc, xComment.iCommentID);
                            if (iCommentPType == (int)MPOSOrderProductSetType.CommentWithPrice)
                            {
                                iTransSeq++;


                                fOrderPrice = xComment.fCommentPrice;
                                // Changes the caller's comment object in place: a comment quantity
                                // of 1 on an item quantity of 2 becomes 2. At price 15, this gives
                                // a comment total of 30.
                                xComment.fCommentQty = xComment.fCommentQty * xOrderItem.fProductQty;

                                decimal fCommentTotalAmount = fOrderPrice * xComment.fCommentQty;

                                if (xOrderItem.iSaleMode == 1)
                                    iHasService = int.Parse(objTableProductInfo.Rows[0]["HasServiceCharge"].ToString());
                                else
                                    iHasService = ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, xOrderItem.iSaleMode);

                                // The priced comment row takes DiscountAllow, printer and VAT type
                                // from the parent product, not from the comment product. Its sale
                                // mode is fixed at 1, while the service flag follows the item's
                                // sale mode.
                                szSqlOrderDetail = StringforAddNewOrderDetailFront(iTransSeq, iOrderTransactionID, iComputerID, xComment.iCommentID,
                                        0, 2, 1, xComment.fCommentQty, fOrderPrice, fOrderPrice,
                                        int.Parse(objTableProductInfo.Rows[0]["DiscountAllow"].ToString()),
                                        (iCommentPrinter == -1 ? -1 : int.Parse(objTableProductInfo.Rows[0]["PrinterID"].ToString())),
                                        iStaffID, iComputerID, 0, int.Parse(objTableProductInfo.Rows[0]["VATType"].ToString()),
                                        iHasService,
                                        iCommentPrinter == -1 ? 0 : 1, "", 0, 0, szDateTimeResult);

                                sbSqlInsert.Append(szSqlOrderDetail + ",");


                                // Priced comments get no discount, and their sale, retail and
                                // total price all equal the comment total.
                                sbSqlInsert_OrderDiscount.Append(String.Format(szSqlIns_OrderDiscount1,
                                    iTransSeq,
                                    iOrderTransactionID,
                                    iComputerID,
                                    xComment.iCommentID,
                                    0,
                                    fCommentTotalAmount,
                                    fCommentTotalAmount,
                                    fCommentTotalAmount
                                    ) + ",");

                                // Adds the comment total to the item's net amount; in the example,
                                // 110 + 30 gives 140.
                                fDetailTotalAmount = fDetailTotalAmount + fCommentTotalAmount;

                            }
                        }

                        // Get normal comment
                        foreach (POSData_CommentInfo xComment in xOrderItem.xListCommentInfo)
                        {
                            // Plain comments get no detail row. Each one gets a link row, inserted
                            // immediately, with its own sequence number and the parent item's ID.
                            int iCommentPType = GetProductTypeFromProductID(conn, dbFunc, xComment.iCommentID);
                            if (iCommentPType == (int)MPOSOrderProductSetType.Comment)
                            {
                                iTransSeq++;

                                string szCode = GetProductCodeFromProductID(conn, dbFunc, xComment.iCommentID);

                                szSql = szSqlIns_OrderCommentLink;
                                // The quantity here is the comment's own quantity, not multiplied
                                // by the item quantity as priced comments are.
                                szSql = string.Format(szSql,
                                    iOrderTransactionID, iComputerID, iTransSeq, xComment.iCommentID, szCode,
                                    xComment.fCommentQty, iCommentPType, iShopID, iOrderDetailID);

                                dbFunc.sqlExecute(szSql, conn);
                            }
                        }
                    }
                    // Moves past the last ID used by this item and its comments.
                    iTransSeq++;

                    fTransTotalAmount += fDetailTotalAmount;
                }

                // Removes the trailing comma from each batch. With no items, this removes the
                // prefix's final space and the insert carries no value tuples.
                sbSqlInsert.Remove(sbSqlInsert.Length - 1, 1);
                sbSqlInsert_OrderDiscount.Remove(sbSqlInsert_OrderDiscount.Length - 1, 1);
                LogInfo.WriteLogInfo(sbSqlInsert.ToString());
                LogInfo.WriteLogInfo(sbSqlInsert_OrderDiscount.ToString());
                // The details are inserted before their discount rows.
                dbFunc.sqlExecute(sbSqlInsert.ToString(), conn);
                dbFunc.sqlExecute(sbSqlInsert_OrderDiscount.ToString(), conn);

                //Member
                POSTypeClass.Data_TransactionDetail tran = new POSTypeClass.Data_TransactionDetail();
                POSTypeClass.Data_TableDetail tableDetail = new POSTypeClass.Data_TableDetail();

                // A member is attached only for a positive ID. Any non-zero result aborts with the
                // callee's error text.
                if (iMemberID > 0)
                {
                    if (WebManageTransaction.POSWebManageTransaction.Member_SetMemberToTransaction(dbFunc, conn, DateTime.Now, iShopID, iComputerID, iStaffID, iOrderTransactionID, iComputerID, iMemberID, ref szTxtError) != 0)
                    {
                        dbFunc.CloseConnection(conn);
                        conn.Close();
                        LogInfo.WriteLogInfo("- Error!...Member_SetMemberToTransaction : " + szTxtError);
                        return null;
                    }
                }

                // The priced bill is whatever this call fills into tran from the rows just
                // written; a non-zero result aborts the method.
                int iGetTransDetailResult = WebManageTransaction.POSWebManageTransaction.GetTransactionDetailFromTransactionID(dbFunc, conn, DateTime.Now, iShopID, iComputerID, iStaffID, iOrderTransactionID, iComputerID, ref tran, ref tableDetail, ref szTxtError);
                if (iGetTransDetailResult != 0)
                {
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    LogInfo.WriteLogInfo("- Error!...GetTransactionDetailFromTransactionID : " + szTxtError);
                    return null;
                }

                // Delete Previous data
                szSql = "DELETE FROM OrderTransactionFront WHERE TransactionID={0} AND ComputerID={1}";
                szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                dbFunc.sqlExecute(szSql, conn);

                szSql = "DELETE FROM OrderDetailFront WHERE TransactionID={0} AND ComputerID={1}";
                szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                dbFunc.sqlExecute(szSql, conn);

                szSql = "DELETE FROM OrderDiscountDetailFront WHERE TransactionID={0} AND ComputerID={1}";
                szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                dbFunc.sqlExecute(szSql, conn);

                szSql = "DELETE FROM OrderCommentLinkFront WHERE TransactionID={0} AND ComputerID={1}";
                szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                dbFunc.sqlExecute(szSql, conn);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return tran;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo(ex.Message);
                LogInfo.WriteLogInfo(ex.ToString());
                szTxtError = ex.Message;

                // Cleanup runs only when an ID was computed. For computer 0 with no counter row
                // the ID is 0, and nothing is deleted.
                if (iOrderTransactionID > 0)
                {
                    szSql = "DELETE FROM OrderTransactionFront WHERE TransactionID={0} AND ComputerID={1}";
                    szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                    dbFunc.sqlExecute(szSql, conn);

                    szSql = "DELETE FROM OrderDetailFront WHERE TransactionID={0} AND ComputerID={1}";
                    szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                    dbFunc.sqlExecute(szSql, conn);

                    szSql = "DELETE FROM OrderDiscountDetailFront WHERE TransactionID={0} AND ComputerID={1}";
                    szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                    dbFunc.sqlExecute(szSql, conn);

                    szSql = "DELETE FROM OrderCommentLinkFront WHERE TransactionID={0} AND ComputerID={1}";
                    szSql = string.Format(szSql, iOrderTransactionID, iComputerID);
                    dbFunc.sqlExecute(szSql, conn);
                }

                dbFunc.CloseConnection(conn);
                conn.Close();
                return null;
            }
        }

        /// <summary>
        /// Type 0 keeps the comment quantity as given. Any other type multiplies it by the order
        /// quantity; for example, 1 and 3 give 3.
        /// </summary>
        public static decimal GetAddCommentQty(int addCommentQtyType, decimal fCommentQty, decimal fOrderQty)
        {
            if (addCommentQtyType == 0)
                return fCommentQty;
            else
                return fCommentQty * fOrderQty;
        }
    }
}
