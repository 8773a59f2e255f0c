/*
 * Records a fast-food order from a POS client into the front-end order tables, then passes it on
 * to kitchen printing, KDS screens, member assignment and discount recalculation. Two thin entry
 * points forward to CreateFastFoodSaleModeOrderTransaction. That method checks the shop row, the
 * sale date and the order-together rule on one shared MySQL connection. It then opens a new
 * transaction or, through ChkNewFastFoodHasTransaction, appends to an open one found by queue
 * name. Each ordered item, its priced or free comments and its type-7 set children become values
 * of one batched detail insert, while their link rows are executed one by one as they are met. It
 * returns the transaction ID, or -1 on any rejection or caught exception.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;


namespace WebService_mPOS
{
	/// <summary>
	/// All members are static and the class keeps no per-call state: everything travels through
	/// parameters, the shared connection and the ref arguments.
	/// </summary>
	public class ClassLibFastFoodTrans
	{
        /// <summary>
        /// Filled with the ProductID of each ordered item and each set child. The loops read
        /// Rows[0] without checking the count, so an unknown ID throws and ends in the catch with
        /// -1.
        /// </summary>
        private static string szSql_GetProductInfo = "SELECT * FROM Products WHERE ProductID={0}";
        private static string szSqlIns_OrderComment = "INSERT INTO OrderCommentDetail (TransactionID, ComputerID, OrderDetailID, CommentID, CommentCode, Amount, ShopID) " +
            "VALUES ({0}, {1}, {2}, {3}, '{4}', {5}, {6})";
        private static string szSqlIns_OrderCommentPrice = "INSERT INTO OrderCommentWithPriceDetail (TransactionID, ComputerID, OrderDetailID, ProductID, ProductSetType, OrderLinkID) " +
            "VALUES ({0}, {1}, {2}, {3}, {4}, {5})";
        /// <summary>
        /// Links a type 14 or 15 comment row to the line it modifies. {2} is the comment's own
        /// OrderDetailID and {8} (CommentForOrderID) is the ID of the product or set-child row it
        /// belongs to. Only {4}, the product code, is quoted.
        /// </summary>
        private static string szSqlIns_OrderCommentLink = "INSERT INTO OrderCommentLinkFront (TransactionID, ComputerID, OrderDetailID, ProductID, ProductCode, Amount, ProductSetType, ShopID, CommentForOrderID) " +
        " VALUES ({0}, {1}, {2}, {3}, '{4}', {5}, {6}, {7}, {8})";
        /// <summary>
        /// Ties a type-7 set child row ({0}) to its set through OrderLinkID ({4}), together with
        /// the PGroupID and SetGroupNo taken from the request for that child.
        /// </summary>
        private static string szSqlIns_OrderProductSetLinkDetailFront = "INSERT INTO OrderProductSetLinkDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderLinkID, PGroupID, SetGroupNo) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6})";
       

        /// <summary>
        /// Forwards with sale mode fixed at 1 and table ID 0, whatever iSaleMode holds.
        /// </summary>
        public static int CreateFastFoodOrderTransaction(int iShopID, int iComputerID, int iMemberID, int iStaffID, int iSaleMode, string szQueueName, int iCustomerQty, POSData_OderTransInfo xOrderTrans, ref string szTxtError, ref string szAutoQueueNo)
        {
            return CreateFastFoodSaleModeOrderTransaction(iShopID, iComputerID, iMemberID, iStaffID, 1, 0, szQueueName, iCustomerQty, xOrderTrans, ref szTxtError, ref szAutoQueueNo);
        }

        /// <summary>
        /// Forwards every argument unchanged, so the caller picks both the sale mode and the table.
        /// </summary>
        public static int CreateFastFoodOrderTransactionWithTableID(int iShopID, int iComputerID, int iMemberID, int iStaffID, int iSaleMode, int iTableID, string szQueueName, int iCustomerQty, POSData_OderTransInfo xOrderTrans, ref string szTxtError, ref string szAutoQueueNo)
        {
            return CreateFastFoodSaleModeOrderTransaction(iShopID, iComputerID, iMemberID, iStaffID, iSaleMode, iTableID, szQueueName, iCustomerQty, xOrderTrans, ref szTxtError, ref szAutoQueueNo);
        }

        /// <summary>
        /// Returns the TransactionID, new or reused, on success and -1 otherwise. szTxtError gets a
        /// message only on some rejections and on exceptions. It can also hold a print-manager or
        /// KDS failure text while a valid ID is still returned.
        /// </summary>
        public static int CreateFastFoodSaleModeOrderTransaction(int iShopID, int iComputerID, int iMemberID, int iStaffID, int iSaleMode, int iTableID, string szQueueName, int iCustomerQty, POSData_OderTransInfo xOrderTrans, ref string szTxtError, ref string szAutoQueueNo)
        {
            // Both stay 0 until an open transaction is found by queue name or a new one is
            // numbered. For a new order they are still 0 when CheckNotOrderTogether receives them.
            int iTransID = 0;
            int iCompID = 0;
            int iNoHasCheckerSystem = 0;

            // This one connection is used by every lookup, insert and helper call below. It is
            // passed to dbFunc.CloseConnection on each exit path.
            MySql.Data.MySqlClient.MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            POSMySQL.POSControl.CDBUtil dbFunc = new POSMySQL.POSControl.CDBUtil();
            try
            {
                string sql = "";
                // Property 95 set to 1 turns on a stock countdown for each inserted product and
                // set child.
                int iSetProdQtyZeroOutOfStock = ClassLibPOS.GetProgramPropertyInt(conn, dbFunc, iShopID, 0, 95);

                // The ProductLevel row for the shop supplies HasCheckerSystem, ShopType and
                // FastFoodType. No row means an unknown shop and the call is rejected.
                string sqlGetShopInfo = "SELECT * FROM ProductLevel WHERE ProductLevelID=" + iShopID;
                DataTable dtGetShopInfo = dbFunc.List(sqlGetShopInfo, conn);
                if (dtGetShopInfo.Rows.Count == 0)
                {
                    LogInfo.WriteLogInfo("- Error!...Shop not found.");
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return -1;
                }
                // int.Parse throws on an empty or non-numeric column, and the catch turns that
                // into -1. A value of 3 later makes the order go to KDS screens.
                iNoHasCheckerSystem = int.Parse(dtGetShopInfo.Rows[0]["HasCheckerSystem"].ToString()); //[add in Ver6 | 03-03-2009] [update in Ver7 [update with sale mode] 06-06-2009]

                //[add in Ver6 | 05-03-2009]
                int iPrintToKitchen = iSaleMode > 1 ? ClassLibPOS.GetSaleModePrintToKitchen(conn, dbFunc, iShopID, iSaleMode) : ClassLibPOS.GetPrintToKitchen(conn, dbFunc, iComputerID); // [update in Ver7 [update with sale mode] 06-06-2009]
                // The print setting comes from the sale mode when it is above 1 and from the
                // computer otherwise. A setting of 1 gives 2 and any other value gives 1. That
                // number goes into every detail row, while the raw setting decides below whether
                // SendToPrintManager runs.
                int iNoPrintToKitchen = iPrintToKitchen == 1 ? 2 : 1;  // [update in Ver7 [update with sale mode] 06-06-2009]

                // ShopType 1 is the table-service type, as the log text says, and is refused
                // before anything is written.
                if (int.Parse(dtGetShopInfo.Rows[0]["ShopType"].ToString()) == 1)
                {
                    LogInfo.WriteLogInfo("- Error!...Shop Type invalid. (This is set to table type)");
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return -1;
                }

                //=============================================================
                int iFastFoodType = int.Parse(dtGetShopInfo.Rows[0]["FastFoodType"].ToString());
                // FastFoodType 1 keys orders by queue name and 2 auto-numbers the queue. 0 is
                // refused, and any other value skips both queue blocks below.
                if (iFastFoodType == 0)
                {
                    LogInfo.WriteLogInfo("- Error!...FastFood Type Invalid. (Not 0)");
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return -1;
                }



                // DateTime.MinValue is the helper's no-open-sale-day result. A valid date stamps
                // the new header and filters the KDS address query.
                System.DateTime dtSaleDate = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
                if (dtSaleDate == System.DateTime.MinValue)
                {
                    //IF ERROR
                    LogInfo.WriteLogInfo("- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)");
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return -1;
                }
                //==============================================================

                bool bCheckNotOrderTogetherBFPrintBillFFSale = false;
                // The order-together check further down runs only when this property equals
                // CheckNotOrderTogether. 0 is the default passed to the lookup.
                if (pRoMiSeProgramProperty.ProgramPropertyFunction.GetProgramPropertyValueInDB(dbFunc, conn, (int)pRoMiSeProgramProperty.ProgramPropertyFunction.ProgramSection.POS, (int)pRoMiSeProgramProperty.ProgramPropertyFunction.ProgramSubSection.POSClientFrontCenter, (int)pRoMiSeProgramProperty.ProgramPropertyFunction.POSApplicationProperty.OrderTogether, 0) == (int)pRoMiSeProgramProperty.ProgramPropertyFunction.OrderTogetherProperty.CheckNotOrderTogether)
                {
                    bCheckNotOrderTogetherBFPrintBillFFSale = true;
                }
                else
                {
                    bCheckNotOrderTogetherBFPrintBillFFSale = false;
                }

                // Read once and passed to GetAddCommentQty for every comment row, which combines
                // it with the comment and item quantities.
                int iAddCommentQtyType = ClassLibPOS.GetAddCommentQtyType(conn, dbFunc, iShopID);

                decimal fCommentQtyTemp;

                // Create data
                bool bHasTransaction = false;
                if (iFastFoodType == 1)
                {
                    // A blank queue name falls back to the transaction note, and both blank
                    // rejects the order with a message in szTxtError. Only the queue name is
                    // trimmed, so a note of spaces is accepted. ChkNewFastFoodHasTransaction then
                    // returns true when no open order carries that name.
                    if (szQueueName.Trim() == "")
                    {
                        if (xOrderTrans.szTransNote == "")
                        {
                            LogInfo.WriteLogInfo("- Error!...QueueName and TransNote is blank.");
                            szTxtError = "Error!...QueueName and TransNote is blank.";
                            dbFunc.CloseConnection(conn);
                            conn.Close();
                            return -1;
                        }
                        szQueueName = xOrderTrans.szTransNote;
                    }
                    //[Check Exists Transaction?]
                    bHasTransaction = ChkNewFastFoodHasTransaction(conn, dbFunc, iShopID, szQueueName, ref iTransID, ref iCompID);
                }

                // Type 2 never reuses a transaction. The daily counter becomes the queue name,
                // formatted with group separators (1234 becomes "1,234" where the culture groups
                // with commas), and is returned later through szAutoQueueNo.
                if (iFastFoodType == 2)
                {
                    //Auto Generate Queue Name
                    int iDailyQueueMax = ClassLibPOS.GetAutoGenerateQueue(conn, dbFunc, iShopID);
                    szQueueName = iDailyQueueMax.ToString("#,0");
                }



                //================================

                string szCurrentDateTime = POSFuncLib.FormatDateTime(System.DateTime.Now);
                //Validate TimeBetween order together [add in [Ver.3.1] [03-09-2008]]
                if (bCheckNotOrderTogetherBFPrintBillFFSale == true)
                {

                    // A failed check leaves its reason in szTxtError and stops before any row is
                    // written.
                    if (!ClassLibOrderTrans.CheckNotOrderTogether(dbFunc, conn, xOrderTrans, iTransID, iCompID, ref szTxtError))
                    {
                        //[ValidateError]
                        dbFunc.CloseConnection(conn);
                        conn.Close();
                        return -1;
                    }

                }

                string szSql = "";
                // bHasTransaction is true when no open order matched. So this branch opens a new
                // transaction for an unmatched type 1 queue and for every type 2 order, and every
                // other case appends to iTransID and iCompID.
                if ((iFastFoodType == 1 && bHasTransaction == true) || iFastFoodType == 2)
                {
                    //[Insert New Transaction]
                    LogInfo.WriteLogInfo("+ New FastFood Order Transaction.");


                    // IDs are numbered per computer: the new ID is this computer's current maximum
                    // plus 1, and this computer becomes the owner. Example: a maximum of 41 gives
                    // 42.
                    iTransID = ClassLibPOS.GetMaxTransactionID(conn, dbFunc, iComputerID) + 1;
                    iCompID = iComputerID;
                    // The header is written first with TransactionStatusID 9, the status
                    // ChkNewFastFoodHasTransaction searches for. A later type 1 order with the
                    // same queue name on the same sale day is therefore appended to it.
                    szSql = "INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, OpenStaffID, MemberDiscountID, NoCustomer, " +
                        "SaleDate, ShopID, SaleMode, TableID, TransactionStatusID, QueueName, TransactionName, TransactionNote) VALUES " +
                        "({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, '{11}', '{12}', '{13}')";

                    // Text values are escaped with MySqlHelper.EscapeString. The note fills both
                    // TransactionName and TransactionNote.
                    sql = string.Format(szSql, iTransID, iComputerID, szCurrentDateTime, iStaffID, iMemberID, iCustomerQty,
                        POSFuncLib.FormatDate(dtSaleDate), iShopID, iSaleMode, iTableID, 9, MySql.Data.MySqlClient.MySqlHelper.EscapeString(szQueueName), MySql.Data.MySqlClient.MySqlHelper.EscapeString(xOrderTrans.szTransNote), MySql.Data.MySqlClient.MySqlHelper.EscapeString(xOrderTrans.szTransNote));
                    LogInfo.WriteLogInfo(sql);
                    dbFunc.sqlExecute(sql, conn);


                    //--[Insert New OrderDetail]
                    StringBuilder sbSql = new StringBuilder();
                    // Every detail row is appended to this one statement as a comma-terminated
                    // values fragment and executed once after the loop. Detail rows therefore
                    // reach the database after the link rows written inside the loop.
                    sbSql.Append(ClassLibOrderTrans.SQLStringforAddOrderDetailFront());
                    // In a new transaction detail IDs start at 1, and each product, comment and
                    // set-child row takes the next one. Example: item A with two 14/15 comments
                    // gets 1, its comments 2 and 3, and the next item starts at 4.
                    int iOrderDetailID = 1;
                    // Set from each item's DiscountAllow and reused for that item's set-child
                    // comment rows.
                    int iVatTagPrint = 0;
                    foreach (POSData_OrderItemInfo xOrderItemTemp in xOrderTrans.xListOrderItem)
                    {
                        // One product lookup per item, and a missing row throws.
                        szSql = string.Format(szSql_GetProductInfo, xOrderItemTemp.iProductID);
                        DataTable dtGetProdInfo = dbFunc.List(szSql, conn);
                        int iProdPrinterIDTemp = -1;
                        // An empty PrinterID or "-1" means no kitchen printer, so the row gets
                        // printer -1 and flag 0. Any other value passes the parsed PrinterID and
                        // flag 1.
                        if (dtGetProdInfo.Rows[0]["PrinterID"].ToString() == "") iProdPrinterIDTemp = -1;
                        else
                        {
                            if (dtGetProdInfo.Rows[0]["PrinterID"].ToString() == "-1") iProdPrinterIDTemp = -1;
                            else iProdPrinterIDTemp = 1;
                        }
                        int iProductSet = int.Parse(dtGetProdInfo.Rows[0]["ProductSet"].ToString());
                        // ProductSet 5 is stored as 0 in the detail row. Value 7 is the set type
                        // whose children are expanded below.
                        if (iProductSet == 5) iProductSet = 0;

                        // fPrice starts as the request price for the item and is reused for
                        // comment prices below.
                        decimal fPrice = xOrderItemTemp.fProductPrice;
                        decimal fPriceTotal = fPrice * xOrderItemTemp.fProductQty;
                        // A sale mode of 0 is normalised to 1 and written back into the request
                        // object. All rows built for this item use the result.
                        xOrderItemTemp.iSaleMode = (xOrderItemTemp.iSaleMode == 0) ? 1 : xOrderItemTemp.iSaleMode;
                        iVatTagPrint = int.Parse(dtGetProdInfo.Rows[0]["DiscountAllow"].ToString());

                        #region[Get HasServiceCharge]

                        //[add Ver6 | 26-02-2009]
                        int iHasServiceCharge = 0;
                        // Sale mode 1 takes the service-charge flag from the product row. Other
                        // modes take it from the sale-mode setting regardless of the product.
                        if (xOrderItemTemp.iSaleMode == 1)
                            iHasServiceCharge = int.Parse(dtGetProdInfo.Rows[0]["HasServiceCharge"].ToString());
                        else
                            iHasServiceCharge = ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, xOrderItemTemp.iSaleMode);

                        #endregion

                        // The item's own row takes the product set type as its type, the request
                        // price in both price slots and the escaped item comment. DiscountAllow,
                        // VATType and the printer come from the product row.
                        string sqlIns_OrderTransactionDetail = ClassLibOrderTrans.StringforAddNewOrderDetailFront(
                            iOrderDetailID, iTransID, iCompID, xOrderItemTemp.iProductID, iProductSet,
                            iNoPrintToKitchen, xOrderItemTemp.iSaleMode, xOrderItemTemp.fProductQty, fPrice, fPrice,
                            iVatTagPrint, (iProdPrinterIDTemp == -1 ? -1 : int.Parse(dtGetProdInfo.Rows[0]["PrinterID"].ToString())), iStaffID, iComputerID, 0,
                            int.Parse(dtGetProdInfo.Rows[0]["VATType"].ToString()), iHasServiceCharge,
                            ((iProdPrinterIDTemp == -1) ? 0 : 1), MySql.Data.MySqlClient.MySqlHelper.EscapeString(xOrderItemTemp.szOrderComment), 0, 0, szCurrentDateTime);
                        // The trailing comma is removed once after the loop, so every fragment can
                        // end with one.
                        sbSql.Append(sqlIns_OrderTransactionDetail + ",");
                        if (iSetProdQtyZeroOutOfStock == 1)  //[add in Ver 2.1.9.12_E] [10-10-2008]
                        {
                            // The quantity is truncated to int for the countdown, so 1.5 counts
                            // down 1.
                            ClassLibPOS.SetCountDownOutOfStock(conn, dbFunc, iShopID, xOrderItemTemp.iProductID, (int)xOrderItemTemp.fProductQty, iStaffID); //[2009-08-06][VER.3.3.2.2.3]
                        }

                        #region[Comment detail]
                        // Only comments whose product type is 14 or 15 become rows, and any other
                        // type is skipped without error. A null list adds nothing.
                        if (xOrderItemTemp.xListCommentInfo != null)
                        {
                            // Captured before the counter moves, so every comment link row points
                            // back at this item's row through CommentForOrderID.
                            int iForProdOrderID = iOrderDetailID;
                            foreach (POSData_CommentInfo xCommentTemp in xOrderItemTemp.xListCommentInfo)
                            {

                                //Get Product Type from Product ID [edit in Ver6 | 28-02-2009]

                                int iProductTypeTemp = ClassLibPOS.GetProductTypeFromProductID(conn, dbFunc, xCommentTemp.iCommentID);
                                // Type 14 is free (price 0) and type 15 uses the price from the
                                // request.
                                if (iProductTypeTemp == 15 || iProductTypeTemp == 14)
                                {
                                    // Each priced or free comment takes its own detail ID right
                                    // after the row it belongs to.
                                    iOrderDetailID++;

                                    if (iProductTypeTemp == 14)
                                    {
                                        fPrice = 0;
                                    }
                                    else
                                    {
                                        fPrice = xCommentTemp.fCommentPrice;
                                    }

                                    // The row quantity comes from GetAddCommentQty using the
                                    // shop's add-comment quantity type, the comment quantity and
                                    // the item quantity. The link row below stores the raw comment
                                    // quantity instead.
                                    fCommentQtyTemp = ClassLibOrderTrans.GetAddCommentQty(iAddCommentQtyType, xCommentTemp.fCommentQty, xOrderItemTemp.fProductQty);
                                    decimal fAmountPriceComment = fPrice * fCommentQtyTemp;

                                    if (xOrderItemTemp.iSaleMode == 1)
                                        iHasServiceCharge = int.Parse(dtGetProdInfo.Rows[0]["HasServiceCharge"].ToString());
                                    else
                                        iHasServiceCharge = ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, xOrderItemTemp.iSaleMode);
                                    // Comment rows use the comment ID as product ID and its type
                                    // as the set type. They borrow the parent item's
                                    // DiscountAllow, printer and VATType, and they carry no
                                    // comment text.
                                    string sqlIns_OrderDetailForComment = ClassLibOrderTrans.StringforAddNewOrderDetailFront(
                                        iOrderDetailID, iTransID, iCompID, xCommentTemp.iCommentID, iProductTypeTemp, iNoPrintToKitchen,
                                        xOrderItemTemp.iSaleMode, fCommentQtyTemp, fPrice, fPrice, int.Parse(dtGetProdInfo.Rows[0]["DiscountAllow"].ToString()),
                                        (iProdPrinterIDTemp == -1 ? -1 : int.Parse(dtGetProdInfo.Rows[0]["PrinterID"].ToString())), iStaffID, iComputerID, 0, int.Parse(dtGetProdInfo.Rows[0]["VATType"].ToString()),
                                        iHasServiceCharge, ((iProdPrinterIDTemp == -1) ? 0 : 1), "", 0, 0, szCurrentDateTime);
                                    sbSql.Append(sqlIns_OrderDetailForComment + ",");

                                    fPriceTotal += fAmountPriceComment;
                                    String sCommentCode = ClassLibPOS.GetProductCodeFromProductID(conn, dbFunc, xCommentTemp.iCommentID);
                                    // Executed at once, unlike the batched detail rows. In this
                                    // branch iComputerID equals iCompID.
                                    sql = string.Format(szSqlIns_OrderCommentLink, iTransID, iComputerID, iOrderDetailID, xCommentTemp.iCommentID, sCommentCode, xCommentTemp.fCommentQty, iProductTypeTemp, iShopID, iForProdOrderID);
                                    LogInfo.WriteLogInfo(sql);
                                    dbFunc.sqlExecute(sql, conn);
                                }

                            }
                        }
                        #endregion

                        #region[Comment Set Link Detail]
                        // A type-7 set lists its chosen children in xListChildOrderSetLinkType7,
                        // and a null list adds no child rows.
                        if (iProductSet == 7)
                        {
                            if (xOrderItemTemp.xListChildOrderSetLinkType7 != null)
                            {
                                //[type7] Insert Optional Detail
                                //[type7] Insert Optional Comment Detail
                                int iProdID = iOrderDetailID;
                                // Worked numbering: a set at 4 with child X carrying one comment,
                                // then child Y, gives X 5, X's comment 6, Y 7, and the next item
                                // 8.
                                foreach (POSData_ChildOrderSetLinkType7Info xType7Temp in xOrderItemTemp.xListChildOrderSetLinkType7)
                                {
                                    iOrderDetailID++;
                                    // Each child has its own product lookup. Its printer, VATType
                                    // and service charge come from its own row, while
                                    // DiscountAllow still comes from the parent set.
                                    szSql = string.Format(szSql_GetProductInfo, xType7Temp.iProductID);
                                    DataTable dtGetProdInfoType7 = dbFunc.List(szSql, conn);
                                    int iProdPrinterIDTemp2 = -1;
                                    if (dtGetProdInfoType7.Rows[0]["PrinterID"].ToString() == "") iProdPrinterIDTemp2 = -1;
                                    else
                                    {
                                        if (dtGetProdInfoType7.Rows[0]["PrinterID"].ToString() == "-1") iProdPrinterIDTemp2 = -1;
                                        else iProdPrinterIDTemp2 = 1;
                                    }

                                    decimal fPriceChildItemTemp = xType7Temp.fProductPrice;
                                    fPriceTotal += fPriceChildItemTemp * xType7Temp.fProductQty;

                                    if (xOrderItemTemp.iSaleMode == 1)
                                        iHasServiceCharge = int.Parse(dtGetProdInfoType7.Rows[0]["HasServiceCharge"].ToString());
                                    else
                                        iHasServiceCharge = ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, xOrderItemTemp.iSaleMode);

                                    // Child rows use -6 as their type and multiply quantities: 2
                                    // of a child in a set ordered 3 times gives a row quantity of
                                    // 6.
                                    string sqlIns_OrderDetailForProductChild = ClassLibOrderTrans.StringforAddNewOrderDetailFront(
                                        iOrderDetailID, iTransID, iCompID, xType7Temp.iProductID, -6, iNoPrintToKitchen,
                                        xOrderItemTemp.iSaleMode, (xType7Temp.fProductQty * xOrderItemTemp.fProductQty), fPriceChildItemTemp, fPriceChildItemTemp,
                                        int.Parse(dtGetProdInfo.Rows[0]["DiscountAllow"].ToString()), (iProdPrinterIDTemp2 == -1 ? -1 : int.Parse(dtGetProdInfoType7.Rows[0]["PrinterID"].ToString())),
                                        iStaffID, iComputerID, 0, int.Parse(dtGetProdInfoType7.Rows[0]["VATType"].ToString()),
                                        iHasServiceCharge, ((iProdPrinterIDTemp2 == -1) ? 0 : 1), MySql.Data.MySqlClient.MySqlHelper.EscapeString(xType7Temp.szOrderComment), 0, 0, szCurrentDateTime);
                                    sbSql.Append(sqlIns_OrderDetailForProductChild + ",");

                                    if (iSetProdQtyZeroOutOfStock == 1)  //[add in Ver 2.1.9.12_E] [10-10-2008]
                                    {
                                        // Counts down the same multiplied quantity as the row,
                                        // truncated to int.
                                        ClassLibPOS.SetCountDownOutOfStock(conn, dbFunc, iShopID, xType7Temp.iProductID, (int)(xType7Temp.fProductQty * xOrderItemTemp.fProductQty), iStaffID); //[2009-08-06][VER.3.3.2.2.3]
                                    }

                                    // iProdID, captured before this loop, becomes the OrderLinkID
                                    // of every child link row of this set.
                                    sql = string.Format(szSqlIns_OrderProductSetLinkDetailFront,
                                        iOrderDetailID, iTransID, iComputerID, xType7Temp.iProductID, iProdID, xType7Temp.iPGroupID, xType7Temp.iSetGroupNo);
                                    LogInfo.WriteLogInfo(sql);
                                    dbFunc.sqlExecute(sql, conn);

                                    //[type7] Insert Optional Detail
                                    #region[Comment of ChildOrder Detail]
                                    //[type7] Insert Optional Comment Detail
                                    if (xType7Temp.xListCommentInfo != null)
                                    {
                                        // Child comments point back at the child row, not at the
                                        // set.
                                        int iForProdOrderID = iOrderDetailID;
                                        foreach (POSData_CommentInfo xCommentForChildTemp in xType7Temp.xListCommentInfo)
                                        {
                                            int iProductTypeTemp = ClassLibPOS.GetProductTypeFromProductID(conn, dbFunc, xCommentForChildTemp.iCommentID);
                                            // The same 14/15 filter applies to child comments, and
                                            // other types add no row.
                                            if (iProductTypeTemp == 15 || iProductTypeTemp == 14)
                                            {
                                                iOrderDetailID++;

                                                if (iProductTypeTemp == 14)
                                                {
                                                    fPrice = 0;
                                                }
                                                else
                                                {
                                                    fPrice = xCommentForChildTemp.fCommentPrice;
                                                }

                                                // GetAddCommentQty receives the parent set's
                                                // quantity, not the child's.
                                                fCommentQtyTemp = ClassLibOrderTrans.GetAddCommentQty(iAddCommentQtyType, xCommentForChildTemp.fCommentQty, xOrderItemTemp.fProductQty);
                                                decimal fAmountPriceComment = fPrice * fCommentQtyTemp;


                                                if (xOrderItemTemp.iSaleMode == 1)
                                                    iHasServiceCharge = int.Parse(dtGetProdInfo.Rows[0]["HasServiceCharge"].ToString());
                                                else
                                                    iHasServiceCharge = ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, xOrderItemTemp.iSaleMode);

                                                // Child comment rows take DiscountAllow from
                                                // iVatTagPrint. Printer, VATType and service charge
                                                // come from the parent set's product row.
                                                string sqlIns_OrderDetailCommentChild = ClassLibOrderTrans.StringforAddNewOrderDetailFront(
                                                    iOrderDetailID, iTransID, iCompID, xCommentForChildTemp.iCommentID, iProductTypeTemp, iNoPrintToKitchen,
                                                    xOrderItemTemp.iSaleMode, fCommentQtyTemp, fPrice, fPrice, iVatTagPrint,
                                                    (iProdPrinterIDTemp == -1 ? -1 : int.Parse(dtGetProdInfo.Rows[0]["PrinterID"].ToString())), iStaffID, iComputerID, 0,
                                                    int.Parse(dtGetProdInfo.Rows[0]["VATType"].ToString()), iHasServiceCharge, ((iProdPrinterIDTemp == -1) ? 0 : 1), "", 0, 0, szCurrentDateTime);
                                                sbSql.Append(sqlIns_OrderDetailCommentChild + ",");

                                                fPriceTotal += fAmountPriceComment;
                                                String sCommentCode = ClassLibPOS.GetProductCodeFromProductID(conn, dbFunc, xCommentForChildTemp.iCommentID);
                                                // Executed at once, with the child row as
                                                // CommentForOrderID.
                                                sql = string.Format(szSqlIns_OrderCommentLink, iTransID, iComputerID, iOrderDetailID, xCommentForChildTemp.iCommentID, sCommentCode, xCommentForChildTemp.fCommentQty, iProductTypeTemp, iShopID, iForProdOrderID);
                                                LogInfo.WriteLogInfo(sql);
                                                dbFunc.sqlExecute(sql, conn);
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }

                        #endregion
                        // Moves past the last ID this item used, so the next item starts fresh.
                        iOrderDetailID++;
                    }

                    // Drops the trailing comma of the last values fragment before the single
                    // batched insert runs.
                    sbSql.Remove(sbSql.Length - 1, 1);
                    LogInfo.WriteLogInfo(sbSql.ToString());
                    dbFunc.sqlExecute(sbSql.ToString(), conn);

                    //=======================================================
                    // [Queue_No]
                    szAutoQueueNo = "";
                    // Only auto-numbered (type 2) orders report a queue number back. Type 1
                    // callers supplied theirs.
                    if (iFastFoodType == 2) szAutoQueueNo = szQueueName;


                    //Send to KitchenPrinter
                    //================================================================

                    String szTxtErrorTemp = "";

                    LogInfo.WriteLogInfo("+ Before Print : PrintToKitchen =  " + iPrintToKitchen.ToString());
                    //For check Default no print ticket. and Auto Print ticket when can not order together
                    if (iPrintToKitchen != 2)
                    {
                        // Skipped only when the print setting is 2. A failure sets szTxtError and
                        // is logged, but the order still returns its ID.
                        if (!ClassLibPOS.SendToPrintManager(iComputerID, 0, iTransID, iComputerID, iStaffID, ref szTxtErrorTemp))
                        {
                            szTxtError = szTxtErrorTemp;
                            LogInfo.WriteLogInfo("- Error!...SendToPrintManager : " + szTxtError);
                        }
                    }

                    //==============================
                    if (iNoHasCheckerSystem == 3)
                    {
                        //Send Print to KDS
                        szSql = "SELECT IPAddress FROM Kds_RefreshDisplayData WHERE RefreshFromComputerID={0} AND InsertDate={1}";
                        // The query picks the KDS addresses registered by this computer for the
                        // current sale date. Only shops with HasCheckerSystem 3 get here.
                        sql = string.Format(szSql, iComputerID, POSFuncLib.FormatDate(dtSaleDate));
                        DataTable dtKdsIPAddress = dbFunc.List(sql, conn);
                        // An empty result sends nothing.
                        for (int u = 0; u < dtKdsIPAddress.Rows.Count; u++)
                        {

                            string szIPAddress = dtKdsIPAddress.Rows[u][0].ToString();
                            // Each failure overwrites szTxtError, so only the last failing address
                            // is reported, and the loop continues.
                            if (!ClassLibPOS.SendPrintToKDS(0, iShopID, iComputerID, iStaffID, iTransID, iCompID, szIPAddress, ref szTxtErrorTemp))
                            {
                                szTxtError = szTxtErrorTemp;
                                LogInfo.WriteLogInfo("- Error!...Send print to KDS : " + szTxtError);
                            }

                        }
                    }
                    //==============================
                }
                else
                {
                    //Check Show Check Bill Front Before
                    if (ClassLibPOS.GetNoPrintBillDetail(conn, dbFunc, iTransID, iCompID) > 0)
                    {
                        //This Transaction has print bill already.
                        if (!ClassLibPOS.CanEditOrderAfterPrintBill(conn, dbFunc, iShopID, iStaffID))
                        {
                            // Reached only when a bill was already printed and the helper refuses
                            // edits for this staff member. No rows have been written at this
                            // point.
                            LogInfo.WriteLogInfo("- Error!...This bill is printed long bill already.");
                            szTxtError = "Error!...This bill is printed long bill already.";
                            dbFunc.CloseConnection(conn);
                            conn.Close();
                            return -1;
                        }
                    }

                    //[Insert New OrderDetail]
                    LogInfo.WriteLogInfo("+ Add Old FastFood with Order Transaction");


                    // The append path builds the same kind of batched statement for the found
                    // transaction.
                    StringBuilder sbSql = new StringBuilder();
                    sbSql.Append(ClassLibOrderTrans.SQLStringforAddOrderDetailFront());
                    // Appending continues after the transaction's highest existing OrderDetailID.
                    // Example: existing rows up to 7 make the first new row 8.
                    int iOrderDetailID = ClassLibPOS.GetMaxOrderDetailID(conn, dbFunc, iTransID, iCompID) + 1;
                    int iVatTagPrint = 0;
                    foreach (POSData_OrderItemInfo xOrderItemTemp in xOrderTrans.xListOrderItem)
                    {
                        LogInfo.WriteLogInfo("iOrderDetailID=" + iOrderDetailID);
                        szSql = string.Format(szSql_GetProductInfo, xOrderItemTemp.iProductID);
                        DataTable dtGetProdInfo = dbFunc.List(szSql, conn);
                        int iProdPrinterIDTemp = -1;
                        // The printer rule matches the new-order path: empty or "-1" means no
                        // printer.
                        if (dtGetProdInfo.Rows[0]["PrinterID"].ToString() == "") iProdPrinterIDTemp = -1;
                        else
                        {
                            if (dtGetProdInfo.Rows[0]["PrinterID"].ToString() == "-1") iProdPrinterIDTemp = -1;
                            else iProdPrinterIDTemp = 1;
                        }
                        int iProductSet = int.Parse(dtGetProdInfo.Rows[0]["ProductSet"].ToString());
                        if (iProductSet == 5) iProductSet = 0;

                        decimal fPrice = xOrderItemTemp.fProductPrice;
                        decimal fPriceTotal = fPrice * xOrderItemTemp.fProductQty;
                        // A sale mode of 0 is normalised to 1 and written back into the request
                        // object here too.
                        xOrderItemTemp.iSaleMode = (xOrderItemTemp.iSaleMode == 0) ? 1 : xOrderItemTemp.iSaleMode;

                        #region[Get HasServiceCharge]
                        //[add Ver6 | 26-02-2009]
                        int iHasServiceCharge = 0;
                        if (xOrderItemTemp.iSaleMode == 1)
                            iHasServiceCharge = int.Parse(dtGetProdInfo.Rows[0]["HasServiceCharge"].ToString());
                        else
                            iHasServiceCharge = ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, xOrderItemTemp.iSaleMode);

                        #endregion

                        // Built with the found transaction's IDs. DiscountAllow, VATType and the
                        // printer come from the product row, as for a new order.
                        string sqlIns_OrderTransactionDetail = ClassLibOrderTrans.StringforAddNewOrderDetailFront(iOrderDetailID, iTransID, iCompID, xOrderItemTemp.iProductID, iProductSet,
                            iNoPrintToKitchen, xOrderItemTemp.iSaleMode, xOrderItemTemp.fProductQty, fPrice, fPrice, int.Parse(dtGetProdInfo.Rows[0]["DiscountAllow"].ToString()),
                            (iProdPrinterIDTemp == -1 ? -1 : int.Parse(dtGetProdInfo.Rows[0]["PrinterID"].ToString())), iStaffID, iComputerID, 0,
                            int.Parse(dtGetProdInfo.Rows[0]["VATType"].ToString()), iHasServiceCharge,
                            ((iProdPrinterIDTemp == -1) ? 0 : 1), MySql.Data.MySqlClient.MySqlHelper.EscapeString(xOrderItemTemp.szOrderComment), 0, 0, szCurrentDateTime);
                        sbSql.Append(sqlIns_OrderTransactionDetail + ",");
                        if (iSetProdQtyZeroOutOfStock == 1)  //[add in Ver 2.1.9.12_E] [10-10-2008]
                        {
                            // The quantity is truncated to int for the countdown.
                            ClassLibPOS.SetCountDownOutOfStock(conn, dbFunc, iShopID, xOrderItemTemp.iProductID, (int)xOrderItemTemp.fProductQty, iStaffID); //[2009-08-06][VER.3.3.2.2.3]
                        }

                        #region[Comment detail]
                        if (xOrderItemTemp.xListCommentInfo != null)
                        {
                            // The item's row ID is kept as the back-reference for its comment link
                            // rows.
                            int iForProdOrderID = iOrderDetailID;
                            foreach (POSData_CommentInfo xCommentTemp in xOrderItemTemp.xListCommentInfo)
                            {

                                //Get Product Type from Product ID [edit in Ver6 | 28-02-2009]

                                int iProductTypeTemp = ClassLibPOS.GetProductTypeFromProductID(conn, dbFunc, xCommentTemp.iCommentID);
                                if (iProductTypeTemp == 15 || iProductTypeTemp == 14)
                                {
                                    iOrderDetailID++;

                                    if (iProductTypeTemp == 14)
                                    {
                                        fPrice = 0;
                                    }
                                    else
                                    {
                                        fPrice = xCommentTemp.fCommentPrice;
                                    }

                                    // The row quantity comes from the shop's add-comment rule, and
                                    // the link row keeps the raw comment quantity.
                                    fCommentQtyTemp = ClassLibOrderTrans.GetAddCommentQty(iAddCommentQtyType, xCommentTemp.fCommentQty, xOrderItemTemp.fProductQty);
                                    decimal fAmountPriceComment = fPrice * fCommentQtyTemp;

                                    if (xOrderItemTemp.iSaleMode == 1)
                                        iHasServiceCharge = int.Parse(dtGetProdInfo.Rows[0]["HasServiceCharge"].ToString());
                                    else
                                        iHasServiceCharge = ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, xOrderItemTemp.iSaleMode);

                                    string sqlIns_OrderDetailForComment = ClassLibOrderTrans.StringforAddNewOrderDetailFront(
                                        iOrderDetailID, iTransID, iCompID, xCommentTemp.iCommentID, iProductTypeTemp, iNoPrintToKitchen,
                                        xOrderItemTemp.iSaleMode, fCommentQtyTemp, fPrice, fPrice, int.Parse(dtGetProdInfo.Rows[0]["DiscountAllow"].ToString()),
                                        (iProdPrinterIDTemp == -1 ? -1 : int.Parse(dtGetProdInfo.Rows[0]["PrinterID"].ToString())), iStaffID, iComputerID, 0, int.Parse(dtGetProdInfo.Rows[0]["VATType"].ToString()),
                                        iHasServiceCharge, ((iProdPrinterIDTemp == -1) ? 0 : 1), "", 0, 0, szCurrentDateTime);
                                    sbSql.Append(sqlIns_OrderDetailForComment + ",");
                                    fPriceTotal += fAmountPriceComment;
                                    String sCommentCode = ClassLibPOS.GetProductCodeFromProductID(conn, dbFunc, xCommentTemp.iCommentID);
                                    // Uses iCompID because the found transaction may belong to a
                                    // different computer than the one sending the order.
                                    sql = string.Format(szSqlIns_OrderCommentLink, iTransID, iCompID, iOrderDetailID, xCommentTemp.iCommentID, sCommentCode, xCommentTemp.fCommentQty, iProductTypeTemp, iShopID, iForProdOrderID);
                                    LogInfo.WriteLogInfo(sql);
                                    dbFunc.sqlExecute(sql, conn);
                                }

                            }
                        }
                        #endregion

                        #region[Comment Set Link Detail]

                        if (iProductSet == 7)
                        {
                            if (xOrderItemTemp.xListChildOrderSetLinkType7 != null)
                            {
                                //[type7] Insert Optional Detail
                                //[type7] Insert Optional Comment Detail
                                int iProdID = iOrderDetailID;
                                foreach (POSData_ChildOrderSetLinkType7Info xType7Temp in xOrderItemTemp.xListChildOrderSetLinkType7)
                                {

                                    iOrderDetailID++;
                                    szSql = string.Format(szSql_GetProductInfo, xType7Temp.iProductID);
                                    DataTable dtGetProdInfoType7 = dbFunc.List(szSql, conn);
                                    int iProdPrinterIDTemp2 = -1;
                                    if (dtGetProdInfoType7.Rows[0]["PrinterID"].ToString() == "") iProdPrinterIDTemp2 = -1;
                                    else
                                    {
                                        if (dtGetProdInfoType7.Rows[0]["PrinterID"].ToString() == "-1") iProdPrinterIDTemp2 = -1;
                                        else iProdPrinterIDTemp2 = 1;
                                    }

                                    decimal fPriceChildItemTemp = xType7Temp.fProductPrice;
                                    fPriceTotal += fPriceChildItemTemp * xType7Temp.fProductQty;

                                    if (xOrderItemTemp.iSaleMode == 1)
                                        iHasServiceCharge = int.Parse(dtGetProdInfoType7.Rows[0]["HasServiceCharge"].ToString());
                                    else
                                        iHasServiceCharge = ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, xOrderItemTemp.iSaleMode);

                                    string sqlIns_OrderDetailForProductChild = ClassLibOrderTrans.StringforAddNewOrderDetailFront(
                                        iOrderDetailID, iTransID, iCompID, xType7Temp.iProductID, -6, iNoPrintToKitchen,
                                        xOrderItemTemp.iSaleMode, (xType7Temp.fProductQty * xOrderItemTemp.fProductQty), fPriceChildItemTemp, fPriceChildItemTemp,
                                        int.Parse(dtGetProdInfo.Rows[0]["DiscountAllow"].ToString()), (iProdPrinterIDTemp2 == -1 ? -1 : int.Parse(dtGetProdInfoType7.Rows[0]["PrinterID"].ToString())),
                                        iStaffID, iComputerID, 0, int.Parse(dtGetProdInfoType7.Rows[0]["VATType"].ToString()),
                                        iHasServiceCharge, ((iProdPrinterIDTemp2 == -1) ? 0 : 1), MySql.Data.MySqlClient.MySqlHelper.EscapeString(xType7Temp.szOrderComment), 0, 0, szCurrentDateTime);
                                    sbSql.Append(sqlIns_OrderDetailForProductChild + ",");

                                    if (iSetProdQtyZeroOutOfStock == 1)  //[add in Ver 2.1.9.12_E] [10-10-2008]
                                    {
                                        ClassLibPOS.SetCountDownOutOfStock(conn, dbFunc, iShopID, xType7Temp.iProductID, (int)(xType7Temp.fProductQty * xOrderItemTemp.fProductQty), iStaffID); //[2009-08-06][VER.3.3.2.2.3]
                                    }

                                    sql = string.Format(szSqlIns_OrderProductSetLinkDetailFront,
                                        iOrderDetailID, iTransID, iCompID, xType7Temp.iProductID, iProdID, xType7Temp.iPGroupID, xType7Temp.iSetGroupNo);
                                    LogInfo.WriteLogInfo(sql);
                                    dbFunc.sqlExecute(sql, conn);

                                    //[type7] Insert Optional Detail
                                    #region[Comment of ChildOrder Detail]
                                    //[type7] Insert Optional Comment Detail
                                    if (xType7Temp.xListCommentInfo != null)
                                    {
                                        int iForProdOrderID = iOrderDetailID;
                                        foreach (POSData_CommentInfo xCommentForChildTemp in xType7Temp.xListCommentInfo)
                                        {
                                            int iProductTypeTemp = ClassLibPOS.GetProductTypeFromProductID(conn, dbFunc, xCommentForChildTemp.iCommentID);
                                            if (iProductTypeTemp == 15 || iProductTypeTemp == 14)
                                            {
                                                iOrderDetailID++;

                                                if (iProductTypeTemp == 14)
                                                {
                                                    fPrice = 0;
                                                }
                                                else
                                                {
                                                    fPrice = xCommentForChildTemp.fCommentPrice;
                                                }

                                                // The child comment's quantity is scaled by the
                                                // child's quantity and written back into the request
                                                // object, e.g. 1 × 2 gives 2. GetAddCommentQty and
                                                // the link row below both use the scaled value.
                                                xCommentForChildTemp.fCommentQty = xCommentForChildTemp.fCommentQty * xType7Temp.fProductQty;
                                                fCommentQtyTemp = ClassLibOrderTrans.GetAddCommentQty(iAddCommentQtyType, xCommentForChildTemp.fCommentQty, xOrderItemTemp.fProductQty);
                                                decimal fAmountPriceComment = fPrice * fCommentQtyTemp;

                                                if (xOrderItemTemp.iSaleMode == 1)
                                                    iHasServiceCharge = int.Parse(dtGetProdInfo.Rows[0]["HasServiceCharge"].ToString());
                                                else
                                                    iHasServiceCharge = ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, xOrderItemTemp.iSaleMode);

                                                string sqlIns_OrderDetailCommentChild = ClassLibOrderTrans.StringforAddNewOrderDetailFront(
                                                    iOrderDetailID, iTransID, iCompID, xCommentForChildTemp.iCommentID, iProductTypeTemp, iNoPrintToKitchen,
                                                    xOrderItemTemp.iSaleMode, fCommentQtyTemp, fPrice, fPrice, iVatTagPrint,
                                                    (iProdPrinterIDTemp == -1 ? -1 : int.Parse(dtGetProdInfo.Rows[0]["PrinterID"].ToString())), iStaffID, iComputerID, 0,
                                                    int.Parse(dtGetProdInfo.Rows[0]["VATType"].ToString()), iHasServiceCharge, ((iProdPrinterIDTemp == -1) ? 0 : 1), "", 0, 0, szCurrentDateTime);
                                                sbSql.Append(sqlIns_OrderDetailCommentChild + ",");

                                                fPriceTotal += fAmountPriceComment;
                                                String sCommentCode = ClassLibPOS.GetProductCodeFromProductID(conn, dbFunc, xCommentForChildTemp.iCommentID);
                                                // Executed at once with the child row as
                                                // CommentForOrderID.
                                                sql = string.Format(szSqlIns_OrderCommentLink, iTransID, iCompID, iOrderDetailID, xCommentForChildTemp.iCommentID, sCommentCode, xCommentForChildTemp.fCommentQty, iProductTypeTemp, iShopID, iForProdOrderID);
                                                LogInfo.WriteLogInfo(sql);
                                                dbFunc.sqlExecute(sql, conn);
                                            }
                                        }
                                    }

                                    #endregion

                                }
                            }
                        }

                        #endregion

                        // Moves past the last ID this item used.
                        iOrderDetailID++;
                    }

                    // Trims the final comma, then the one batched insert adds every appended row.
                    sbSql.Remove(sbSql.Length - 1, 1);
                    dbFunc.sqlExecute(sbSql.ToString(), conn);


                    //[Queue_No]
                    szAutoQueueNo = "";

                    //Send to KitchenPrinter
                    //================================================================

                    String szTxtErrorTemp = "";

                    LogInfo.WriteLogInfo("+ Before Print : PrintToKitchen =  " + iPrintToKitchen.ToString());
                    //For check Default no print ticket. and Auto Print ticket when can not order together
                    if (iPrintToKitchen != 2)
                    {
                        // Passes iCompID as the transaction's owner, while iComputerID stays the
                        // sending computer.
                        if (!ClassLibPOS.SendToPrintManager(iComputerID, 0, iTransID, iCompID, iStaffID, ref szTxtErrorTemp))
                        {
                            szTxtError = szTxtErrorTemp;
                            LogInfo.WriteLogInfo("- Error!...SendToPrintManager : " + szTxtError);
                        }
                    }

                    //==============================
                    if (iNoHasCheckerSystem == 3)
                    {
                        //Send Print to KDS
                        szSql = "SELECT IPAddress FROM Kds_RefreshDisplayData WHERE RefreshFromComputerID={0} AND InsertDate={1}";
                        // Same KDS lookup as the new-order path, keyed on the sending computer and
                        // sale date.
                        sql = string.Format(szSql, iComputerID, POSFuncLib.FormatDate(dtSaleDate));
                        DataTable dtKdsIPAddress = dbFunc.List(sql, conn);
                        for (int u = 0; u < dtKdsIPAddress.Rows.Count; u++)
                        {
                            string szIPAddress = dtKdsIPAddress.Rows[u][0].ToString();
                            // Each failure overwrites szTxtError, and the remaining addresses are
                            // still tried.
                            if (!ClassLibPOS.SendPrintToKDS(0, iShopID, iComputerID, iStaffID, iTransID, iCompID, szIPAddress, ref szTxtErrorTemp))
                            {
                                szTxtError = szTxtErrorTemp;
                                LogInfo.WriteLogInfo("- Error!...Send print to KDS : " + szTxtError);
                            }

                        }
                    }
                    //==============================
                }
                // A member is attached only for positive IDs. A non-zero helper result is logged
                // and does not fail the order.
                if (iMemberID > 0)
                {
                    #region[Set Member]
                    //[add in Ver7 [SetMemberViaWebAPI] [2009-06-25]]

                    string szErrorText = "";
                    LogInfo.WriteLogInfo("+ Set Member : MemberID=" + iMemberID + ", TransID=" + iTransID + ", CompID=" + iCompID);
                    // Runs after the detail rows and print requests, on the same connection.
                    if (WebManageTransaction.POSWebManageTransaction.Member_SetMemberToTransaction(dbFunc, conn, System.DateTime.Now, iShopID, iComputerID, iStaffID, iTransID, iCompID, iMemberID, ref szErrorText) == 0)
                    {
                        LogInfo.WriteLogInfo("+ Success WSiOrder_JSON_SetMemberIDToTransaction");
                    }
                    else
                    {
                        LogInfo.WriteLogInfo("- Error WSiOrder_JSON_SetMemberIDToTransaction : " + szErrorText);
                    }
                    #endregion
                }


                #region[Calculate Current Discount]
                String szDiscResult = "";
                POSTypeClass.Data_TransactionDetail xTransInfo = new POSTypeClass.Data_TransactionDetail();
                POSTypeClass.Data_TableDetail xTableInfo = new POSTypeClass.Data_TableDetail();
                // Runs after the detail rows and the member are in place, so the calculation sees
                // the order as written above.
                WebManageTransaction.POSWebManageTransaction.CalculateTransactionCurrentDiscount(dbFunc, conn, DateTime.Now, iShopID, iComputerID, iStaffID, iTransID, iCompID,
                    ref xTransInfo, ref xTableInfo, ref szDiscResult);
                #endregion


                // Closed through both the helper and the connection itself on the success path.
                dbFunc.CloseConnection(conn);
                conn.Close();

                // The ID of the new or found transaction.
                return iTransID;
            }
            catch (Exception ex)
            {
                // Any exception lands here, including a failed int.Parse or a missing product row.
                // The full exception text goes back in szTxtError. This method starts no database
                // transaction, and nothing executed before the exception is undone here.
                szTxtError = ex.ToString();
                LogInfo.WriteLogInfo("- Error!...CreateFastFoodOrderTransaction.\r\n" + ex);
                dbFunc.CloseConnection(conn);
                return -1;
            }
        }

        /// <summary>
        /// Returns true when no open order (status 9) has this queue name on the shop's current
        /// sale day, which tells the caller to open one. Returns false with iTransID and iCompID
        /// filled when one is found. Also returns false, with the IDs untouched, when no sale date
        /// exists.
        /// </summary>
        private static bool ChkNewFastFoodHasTransaction(MySql.Data.MySqlClient.MySqlConnection conn, POSMySQL.POSControl.CDBUtil dbFunc, int iShopID, string szQueueName, ref int iTransID, ref int iCompID)
        {
            DateTime dtSaleDate = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
            if (dtSaleDate == System.DateTime.MinValue)
            {
                //IF ERROR
                LogInfo.WriteLogInfo("- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)");
                return false;
            }
            // The queue name is escaped. The status-9 filter limits the search to transactions
            // still open for ordering.
            string szSql = "SELECT * FROM OrderTransactionFront WHERE ShopID={0} AND SaleDate={1} AND QueueName='{2}' AND TransactionStatusID=9";
            szSql = string.Format(szSql, iShopID, POSFuncLib.FormatDate(dtSaleDate), MySql.Data.MySqlClient.MySqlHelper.EscapeString(szQueueName));
            LogInfo.WriteLogInfo(szSql);
            DataTable dtGetQueueName = dbFunc.List(szSql, conn);
            // When several rows match, only the first one is used.
            if (dtGetQueueName.Rows.Count > 0)
            {
                //Found Queue Name
                iTransID = int.Parse(dtGetQueueName.Rows[0]["TransactionID"].ToString());
                iCompID = int.Parse(dtGetQueueName.Rows[0]["ComputerID"].ToString());
                return false;
            }
            else
            {
                //Not Found Queue Name
                return true;
            }
        }

    }
}
