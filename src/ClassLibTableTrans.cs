/*
 * Takes orders for tables, sale modes and queued parties onto bills in the front tables, and
 * moves, merges, splits and voids the lines of a table's open bill. Each public method except
 * SetCheckerStatus opens its own connection, checks its inputs against the database before
 * writing, and closes the connection on each return. Orders pass through CreateOrder, then
 * CheckProducts, then a bill lookup or NewTransaction/NewTableTransaction, then AddOrderLines,
 * which batches lines and discount rows into two INSERTs, and finally an optional kitchen print. A
 * bill's OrderDetailFront lines and OrderCommentLinkFront rows share one number sequence, so every
 * writer starts from GetLastOrderDetailID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using POSTypeClass;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace WebService_mPOS
{
    /// <summary>
    /// Orders, bill calls and moves of table and sale-mode bills. Every method opens its own
    /// connection; the order lines are written with ClassLibOrderTrans's SQL builders.
    /// </summary>
    public class ClassLibTableTrans
    {
        /// <summary>
        /// A line's product name: its MenuItem name in the language column given ({0}, e.g.
        /// M.MenuName_0), else MenuName_0, else the product's name (A the line, P its product).
        /// </summary>
        internal const string szSql_ProductName = "COALESCE((SELECT MIN(COALESCE(NULLIF({0}, ''), NULLIF(M.MenuName_0, ''))) FROM MenuItem M WHERE M.ProductID=A.ProductID), P.ProductName) AS ProductName";

        /// <summary>
        /// The bill an order goes to (CreateOrder).
        /// </summary>
        private enum OrderBill
        {
            /// <summary>
            /// Eat-in order for a known table: the table's open bill gets the lines, or a new bill
            /// is opened on it, and the ordering computer's kitchen setting decides printing.
            /// </summary>
            Table,
            /// <summary>
            /// Always a new bill with no table (TableID 0) in the caller's sale mode; nothing is
            /// looked up beforehand but the sale date and the products.
            /// </summary>
            SaleMode,
            /// <summary>
            /// Queued party that may already be seated: CreateOrder follows its pre-order bill's
            /// TableID to that table's open bill, and prints only when such a table is found.
            /// </summary>
            QueueTable,
            /// <summary>
            /// Queued party kept on its pre-order bill; CreateOrder never looks up a table for it,
            /// so iTableID stays 0 and no kitchen print is made.
            /// </summary>
            QueuePreOrder
        }

        /// <summary>
        /// Adds the order to the table's open bill, or opens one (the caller's computer, the
        /// shop's sale date, the customers and member given) and marks the table occupied, then
        /// prints it to the kitchen. The bill's transaction ID, or -1 and the reason in szError.
        /// </summary>
        public static int CreateTableOrderTransaction(int iShopID, int iComputerID, int iMemberID, int iStaffID, int iTableID, int iCustomerQty, POSData_OderTransInfo xOrderTrans, ref string szError)
        {
            // Sale mode 1 is passed so AddOrderLine takes each product's own service-charge flag;
            // no reference code or queue ID is given, since the table ID alone picks the bill.
            return CreateOrder(OrderBill.Table, iShopID, iComputerID, iMemberID, iStaffID, iTableID, 1, iCustomerQty, "", 0, xOrderTrans, ref szError);
        }

        /// <summary>
        /// As CreateTableOrderTransaction, for a new bill with no table in the given sale mode.
        /// </summary>
        public static int CreateSaleModeOrderTransaction(int iShopID, int iComputerID, int iMemberID, int iStaffID, int iSaleMode, int iCustomerQty, POSData_OderTransInfo xOrderTrans, ref string szError)
        {
            // Table 0 marks the bill as having no table; the sale mode given becomes the bill's
            // and, for items with no sale mode of their own, the lines' too.
            return CreateOrder(OrderBill.SaleMode, iShopID, iComputerID, iMemberID, iStaffID, 0, iSaleMode, iCustomerQty, "", 0, xOrderTrans, ref szError);
        }

        /// <summary>
        /// The order of a queued party, found by its reference code or else by its queue ID. It
        /// goes to the bill of the table the party sits at, printed to the kitchen, or, while the
        /// party has no table, to its pre-order bill.
        /// </summary>
        public static int CreateTableOrderTransactionFromQueueID(int iShopID, int iComputerID, string szRefCode, int iQueueID, POSData_OderTransInfo xOrderTrans, ref string szError)
        {
            // Member, staff and customer count go in as 0: a new pre-order bill opened here takes
            // its customer count from the queue row, and the lines are written with staff 0.
            return CreateOrder(OrderBill.QueueTable, iShopID, iComputerID, 0, 0, 0, 1, 0, szRefCode, iQueueID, xOrderTrans, ref szError);
        }

        /// <summary>
        /// The order of a queued party (by reference code, or else by queue ID) kept on its
        /// pre-order bill: opened on its first order, with the reference code as its note, and
        /// linked from QueueCustomerFront (TransactionID, ComputerID), where the queue's pre-order
        /// and check-in code find it. Nothing is printed until the party is seated.
        /// </summary>
        public static int CreatePreOrderTableTransactionFromQueueID(int iShopID, int iComputerID, int iStaffID, string szRefCode, int iQueueID, POSData_OderTransInfo xOrderTrans, ref string szError)
        {
            // Unlike the table variant, the staff ID is kept, so a pre-order bill opened here and
            // its lines record who took the order.
            return CreateOrder(OrderBill.QueuePreOrder, iShopID, iComputerID, 0, iStaffID, 0, 1, 0, szRefCode, iQueueID, xOrderTrans, ref szError);
        }

        /// <summary>
        /// Writes an order on the shop's sale date, once its table or queue and its products are
        /// found, to the bill that eBill names, and prints it to the kitchen where the computer
        /// or the sale mode asks for it. The bill's transaction ID, or -1 and the reason in szError.
        /// </summary>
        private static int CreateOrder(OrderBill eBill, int iShopID, int iComputerID, int iMemberID, int iStaffID, int iTableID, int iSaleMode, int iCustomerQty,
            string szRefCode, int iQueueID, POSData_OderTransInfo xOrderTrans, ref string szError)
        {
            LogInfo.WriteLogInfo("+ CreateOrder (" + eBill + ") : iShopID=" + iShopID + ", iComputerID=" + iComputerID + ", iTableID=" + iTableID + ", iSaleMode=" + iSaleMode
                + ", szRefCode=" + szRefCode + ", iQueueID=" + iQueueID);
            // One connection serves the whole call; each return path below, the catch included,
            // closes it.
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                // szReason keeps the first failed check; an empty string means every check so far
                // passed, and only then are the products checked.
                string szReason = "";
                // Filled only for the two queue kinds; the queue branch further down reads its
                // first row, which the checks here make sure exists.
                DataTable dtQueue = null;
                // The bill is written on the shop's current sale date; DateTime.MinValue comes
                // back when none is open, and the order is refused before anything is written.
                DateTime dtSaleDate = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
                if (dtSaleDate == DateTime.MinValue)
                {
                    szReason = "Not found current sale date. (Shop is end day already / Shop is not opening now.)";
                }
                else if (eBill == OrderBill.Table)
                {
                    // The table must exist and not be deleted; whether it is occupied is not
                    // checked, since the order may join its open bill.
                    if (dbFunc.List("SELECT TableID FROM TableNo WHERE TableID=@tableId AND Deleted=0", conn, new MySqlParameter("@tableId", iTableID)).Rows.Count == 0)
                        szReason = "TableID not found : " + iTableID;
                }
                else if (eBill != OrderBill.SaleMode)
                {
                    // A reference code wins over the queue ID: when a code is given, iQueueID is
                    // not used to find the party.
                    if (!string.IsNullOrEmpty(szRefCode))
                    {
                        // Matched on QueueNote, the same text that becomes the note of the
                        // pre-order bill opened for the party.
                        dtQueue = dbFunc.List("SELECT * FROM QueueCustomerFront WHERE ShopID=@shopId AND QueueNote=@refCode", conn,
                            new MySqlParameter("@shopId", iShopID), new MySqlParameter("@refCode", szRefCode));
                        if (dtQueue.Rows.Count == 0) szReason = "Queue not found : " + szRefCode;
                    }
                    else
                    {
                        dtQueue = dbFunc.List("SELECT * FROM QueueCustomerFront WHERE ShopID=@shopId AND QueueID=@queueId", conn,
                            new MySqlParameter("@shopId", iShopID), new MySqlParameter("@queueId", iQueueID));
                        if (dtQueue.Rows.Count == 0) szReason = "Queue not found : " + iQueueID;
                    }
                }
                // Runs only when the bill's target checked out, so a bad table or queue is
                // reported before any missing product.
                if (szReason == "") szReason = CheckProducts(conn, dbFunc, xOrderTrans);
                if (szReason != "")
                {
                    // Validation failed: nothing has been written yet, the reason goes to the
                    // caller, and -1 tells them no bill was touched.
                    LogInfo.WriteLogInfo("- Error!..." + szReason);
                    szError = szReason;
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return -1;
                }

                // iTransID/iCompID end up as the bill's key; iCompID can differ from the calling
                // computer when the order joins a bill opened elsewhere.
                int iTransID = 0;
                int iCompID = iComputerID;
                // 0 means no kitchen print; each branch below sets it from the setting that fits
                // its kind of bill.
                int iPrintToKitchen = 0;
                if (eBill == OrderBill.Table)
                {
                    // The lookup fills iTransID/iCompID by ref; when it returns true the code
                    // opens a fresh bill on this computer instead, and when it returns false the
                    // filled keys are the bill the order joins.
                    if (ClassLibPOS.GetTransactionIDFromTableID(conn, dbFunc, iTableID, dtSaleDate, ref iTransID, ref iCompID))
                    {
                        // Reset first, because the lookup may have written another computer's ID
                        // here, while a new bill belongs to the calling computer.
                        iCompID = iComputerID;
                        iTransID = NewTableTransaction(conn, dbFunc, iShopID, iComputerID, iMemberID, iStaffID, iTableID, iCustomerQty, dtSaleDate, xOrderTrans.szTransNote);
                    }
                    // Table orders follow the ordering computer's print setting, whichever
                    // computer opened the bill.
                    iPrintToKitchen = ClassLibPOS.GetPrintToKitchen(conn, dbFunc, iComputerID);
                }
                else if (eBill == OrderBill.SaleMode)
                {
                    // Each call opens a new bill, even for a sale mode that already has open
                    // bills; the order's note becomes the bill note.
                    iTransID = NewTransaction(conn, dbFunc, iShopID, iComputerID, iMemberID, iStaffID, 0, iCustomerQty, iSaleMode, dtSaleDate,
                        (int)POSData_ModuleProgram.TransactionStatus.NotComplete, "", xOrderTrans.szTransNote);
                    // Sale modes above 1 have their own print setting in the shop; mode 1, and
                    // anything lower, falls back to the computer's setting, as a table order does.
                    if (iSaleMode > 1)
                        iPrintToKitchen = ClassLibPOS.GetSaleModePrintToKitchen(conn, dbFunc, iShopID, iSaleMode);
                    else
                        iPrintToKitchen = ClassLibPOS.GetPrintToKitchen(conn, dbFunc, iComputerID);
                }
                else
                {
                    // The checks above made sure a row exists; when several rows match one
                    // reference code, the first is used.
                    DataRow drQueue = dtQueue.Rows[0];
                    // TransactionID/ComputerID on the queue row are the key of the party's
                    // pre-order bill; the code takes a TransactionID of 0 as no bill yet.
                    iTransID = int.Parse(drQueue["TransactionID"].ToString());
                    iCompID = int.Parse(drQueue["ComputerID"].ToString());
                    // Only a QueueTable order with a pre-order bill looks for a table: the bill's
                    // TableID points to the table the party sits at, and that table's open bill
                    // replaces the pre-order keys through the ref arguments.
                    if (iTransID > 0 && eBill == OrderBill.QueueTable)
                    {
                        DataTable dtTrans = dbFunc.List("SELECT TableID FROM OrderTransactionFront WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                            new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));
                        // With no row, or a TableID of 0, iTableID stays 0 and the order goes onto
                        // the pre-order bill without printing.
                        if (dtTrans.Rows.Count > 0) iTableID = int.Parse(dtTrans.Rows[0]["TableID"].ToString());
                        if (iTableID > 0) ClassLibPOS.GetTransactionIDFromTableID(conn, dbFunc, iTableID, dtSaleDate, ref iTransID, ref iCompID);
                    }
                    else if (iTransID == 0)
                    {
                        // First order of the party, for either queue kind: the new pre-order bill
                        // belongs to the calling computer.
                        iCompID = iComputerID;
                        // The queue name is the group's prefix from
                        // ClassLibTableQueue.szListGroupPrefix, picked by QueueGroupID, followed
                        // by the party's QueueIndex.
                        string szQueueName = ClassLibTableQueue.szListGroupPrefix[int.Parse(drQueue["QueueGroupID"].ToString())] + drQueue["QueueIndex"].ToString();
                        // Normal sale mode, no table and no member; the party size comes from
                        // NoOfCustomer, and the QueueNote becomes the bill note.
                        iTransID = NewTransaction(conn, dbFunc, iShopID, iComputerID, 0, iStaffID, 0, int.Parse(drQueue["NoOfCustomer"].ToString()), (int)POSData_ModuleProgram.SaleMode.Normal, dtSaleDate,
                            (int)POSData_ModuleProgram.TransactionStatus.NotComplete, szQueueName, drQueue["QueueNote"].ToString());
                        // Keyed by the row's own QueueID, so the link is written whether the party
                        // was found by code or by ID; a later order then finds a TransactionID
                        // above 0 and reuses this bill.
                        dbFunc.sqlExecute("UPDATE QueueCustomerFront SET TransactionID=@transId, ComputerID=@compId, UpdateDateTime=@now WHERE ShopID=@shopId AND QueueID=@queueId", conn,
                            new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@now", DateTime.Now),
                            new MySqlParameter("@shopId", iShopID), new MySqlParameter("@queueId", drQueue["QueueID"]));
                        // No table yet: seating the party points this row at its table.
                        dbFunc.sqlExecute("INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo, HistoryTrack) VALUES (@transId, @compId, 0, 0)", conn,
                            new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));
                    }
                    // Only a queue order that reached a table prints; pre-order lines wait until
                    // the party is seated.
                    if (iTableID > 0) iPrintToKitchen = ClassLibPOS.GetPrintToKitchen(conn, dbFunc, iComputerID);
                }

                // iComputerID is the ordering computer and iCompID the bill's; the lines are
                // numbered in the bill's sequence and carry the ordering computer and staff.
                AddOrderLines(conn, dbFunc, iShopID, iComputerID, iStaffID, iTableID, iTransID, iCompID, iSaleMode, iPrintToKitchen, xOrderTrans);
                // Printing happens only after every line is stored, and a print failure is only
                // logged, so the caller still gets the bill ID.
                if (iPrintToKitchen == 1) PrintToKitchen(iComputerID, iTableID, iTransID, iCompID, iStaffID);

                dbFunc.CloseConnection(conn);
                conn.Close();
                return iTransID;
            }
            catch (Exception ex)
            {
                // Any exception ends the call with -1 and its message; statements that ran before
                // it stay in place, as no database transaction wraps them.
                LogInfo.WriteLogInfo("- Error!...CreateOrder\r\n" + ex);
                szError = ex.Message;
                dbFunc.CloseConnection(conn);
                conn.Close();
                return -1;
            }
        }

        /// <summary>
        /// Marks the open bill of the table as calling for the bill (CallForCheckBill=1). False when
        /// the table holds no open bill.
        /// </summary>
        public static bool CallForCheckBillFromTableID(int iShopID, int iTableID)
        {
            LogInfo.WriteLogInfo("+ CallForCheckBillFromTableID : iShopID=" + iShopID + ", iTableID=" + iTableID);
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                // Filled by the lookup; they stay 0 when the table has no open bill.
                int iTransID = 0, iCompID = 0;
                string szMessage = "";
                // The lookup returns 0 when it found an open bill; the && keeps the UPDATE from
                // running otherwise, and an UPDATE that changes no row also gives false.
                bool bResult = WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbFunc, conn, iShopID, iTableID, ref iTransID, ref iCompID, ref szMessage) == 0
                    && dbFunc.sqlExecute("UPDATE OrderTransactionFront SET CallForCheckBill=1, UpdateDate=@now WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                        new MySqlParameter("@now", DateTime.Now), new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID)) > 0;
                // szMessage holds whatever the lookup reported; it may say nothing when the UPDATE
                // was the step that gave false.
                if (!bResult) LogInfo.WriteLogInfo("- Error!...CallForCheckBillFromTableID : " + szMessage);
                dbFunc.CloseConnection(conn);
                conn.Close();
                return bResult;
            }
            catch (Exception ex)
            {
                // Failures are only logged here; the caller sees false with no reason.
                LogInfo.WriteLogInfo("- Error!...CallForCheckBillFromTableID\r\n" + ex);
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// Moves the open bill of iCurTableID to the free table iMoveToTableID: the bill and its
        /// TableNoForOrder row point at the new table, which becomes occupied while the old one is
        /// free again. The reasons go to OrderReasonFront, one row a reason ID (or one row for the
        /// text alone).
        /// </summary>
        public static bool ChangeMoveTable(int iShopID, int iComputerID, int iStaffID, int iCurTableID, int iMoveToTableID, int[] iReasonIDs, string szReason, ref string szError)
        {
            LogInfo.WriteLogInfo("+ ChangeMoveTable : iShopID=" + iShopID + ", iCurTableID=" + iCurTableID + ", iMoveToTableID=" + iMoveToTableID);
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                int iTransID = 0, iCompID = 0;
                // The lookup's message goes straight into szError, so the caller gets its reason
                // as it is.
                if (WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbFunc, conn, iShopID, iCurTableID, ref iTransID, ref iCompID, ref szError) != 0)
                {
                    LogInfo.WriteLogInfo("- Error!...ChangeMoveTable : " + szError);
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }
                // The target must exist, not be deleted and stand at TableStatus.Available; any
                // other status refuses the move before anything is written.
                DataTable dtTable = dbFunc.List("SELECT Status FROM TableNo WHERE TableID=@tableId AND Deleted=0", conn, new MySqlParameter("@tableId", iMoveToTableID));
                if (dtTable.Rows.Count == 0 || int.Parse(dtTable.Rows[0]["Status"].ToString()) != (int)TableStatus.Available)
                {
                    szError = "TableID " + iMoveToTableID + " is not free.";
                    LogInfo.WriteLogInfo("- Error!...ChangeMoveTable : " + szError);
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }

                // One parameter set serves both statements below, since they bind the same three
                // values.
                MySqlParameter[] pMove = new MySqlParameter[] { new MySqlParameter("@tableId", iMoveToTableID), new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID) };
                // The bill and its table link both move, so either way of finding a table's bill
                // now leads to the new table.
                dbFunc.sqlExecute("UPDATE OrderTransactionFront SET TableID=@tableId WHERE TransactionID=@transId AND ComputerID=@compId", conn, pMove);
                dbFunc.sqlExecute("UPDATE TableNoForOrder SET TableNo=@tableId WHERE TransactionID=@transId AND ComputerID=@compId", conn, pMove);
                // Status 1 marks the new table occupied, as NewTableTransaction does; the old
                // table is set to 0 afterwards.
                dbFunc.sqlExecute("UPDATE TableNo SET Status=1 WHERE TableID=@tableId", conn, new MySqlParameter("@tableId", iMoveToTableID));
                dbFunc.sqlExecute("UPDATE TableNo SET Status=0 WHERE TableID=@tableId", conn, new MySqlParameter("@tableId", iCurTableID));
                // Order detail ID 0 ties the reasons to the whole bill, along with the table it
                // left.
                AddReasons(conn, dbFunc, iTransID, iCompID, 0, iCurTableID, iReasonIDs, szReason, iStaffID);

                dbFunc.CloseConnection(conn);
                conn.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...ChangeMoveTable\r\n" + ex);
                szError = ex.Message;
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// The bill of iCurTableID joins the bill of iMergeToTableID: its lines, discounts, comment
        /// and set links are numbered on after the target bill's last line, its customers are
        /// added, its empty bill leaves the front tables and its table is free again.
        /// </summary>
        public static bool MergeTable(int iShopID, int iComputerID, int iStaffID, int iCurTableID, int iMergeToTableID, int[] iReasonIDs, string szReason, ref string szError)
        {
            LogInfo.WriteLogInfo("+ MergeTable : iShopID=" + iShopID + ", iCurTableID=" + iCurTableID + ", iMergeToTableID=" + iMergeToTableID);
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                int iTransID = 0, iCompID = 0, iToTransID = 0, iToCompID = 0;
                // Both tables need an open bill; when the first lookup fails the second is not
                // run, and szError carries the reason of whichever lookup failed.
                if (WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbFunc, conn, iShopID, iCurTableID, ref iTransID, ref iCompID, ref szError) != 0
                    || WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbFunc, conn, iShopID, iMergeToTableID, ref iToTransID, ref iToCompID, ref szError) != 0)
                {
                    LogInfo.WriteLogInfo("- Error!...MergeTable : " + szError);
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }
                // Joining a bill into itself would shift its own line numbers and then delete its
                // bill row, so the same bill on both tables is refused.
                if (iTransID == iToTransID && iCompID == iToCompID)
                {
                    szError = "Both tables hold the same bill.";
                    LogInfo.WriteLogInfo("- Error!...MergeTable : " + szError);
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }

                // The source bill's rows move before its table is freed; the target table keeps
                // its status, as it already holds a bill.
                JoinBill(conn, dbFunc, iTransID, iCompID, iToTransID, iToCompID, iMergeToTableID);
                dbFunc.sqlExecute("UPDATE TableNo SET Status=0 WHERE TableID=@tableId", conn, new MySqlParameter("@tableId", iCurTableID));
                // Reasons go on the surviving bill, keyed to the table that was merged away.
                AddReasons(conn, dbFunc, iToTransID, iToCompID, 0, iCurTableID, iReasonIDs, szReason, iStaffID);

                dbFunc.CloseConnection(conn);
                conn.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...MergeTable\r\n" + ex);
                szError = ex.Message;
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// Moves the given amounts of the given lines of iFromTableID's bill to iToTableID's bill,
        /// which is opened when the table has none. A whole line moves with its discount and
        /// comments; part of a line is split off, its discount shared by amount.
        /// </summary>
        public static bool MoveSomeMenuToOtherTable(int iShopID, int iComputerID, int iStaffID, int iFromTableID, int iToTableID, List<Data_OrderAndAmount> listMoveItem,
            int[] iReasonIDs, string szReason, ref string szError)
        {
            LogInfo.WriteLogInfo("+ MoveSomeMenuToOtherTable : iShopID=" + iShopID + ", iFromTableID=" + iFromTableID + ", iToTableID=" + iToTableID);
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                int iTransID = 0, iCompID = 0, iToTransID = 0, iToCompID = 0;
                if (WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbFunc, conn, iShopID, iFromTableID, ref iTransID, ref iCompID, ref szError) != 0)
                {
                    LogInfo.WriteLogInfo("- Error!...MoveSomeMenuToOtherTable : " + szError);
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }
                // szLine is appended to statements that bind @transId, @compId and @orderId; any
                // statement using it must supply all three.
                string szLine = " WHERE TransactionID=@transId AND ComputerID=@compId AND OrderDetailID=@orderId";
                // Every line is checked before any is moved, so one unknown line, or one with
                // OrderStatusID 3 or above, leaves both bills untouched.
                foreach (Data_OrderAndAmount xItem in listMoveItem)
                {
                    if (dbFunc.List("SELECT OrderDetailID FROM OrderDetailFront" + szLine + " AND OrderStatusID<3", conn,
                        new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@orderId", xItem.iOrderID)).Rows.Count == 0)
                    {
                        szError = "Order line not found : " + xItem.iOrderID;
                        LogInfo.WriteLogInfo("- Error!...MoveSomeMenuToOtherTable : " + szError);
                        dbFunc.CloseConnection(conn);
                        conn.Close();
                        return false;
                    }
                }
                // A target bill opened below is put on the current sale date.
                DateTime dtSaleDate = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
                // As in CreateOrder, a true return opens a new bill for the target table on the
                // calling computer, with one customer, no member and no note.
                if (ClassLibPOS.GetTransactionIDFromTableID(conn, dbFunc, iToTableID, dtSaleDate, ref iToTransID, ref iToCompID))
                {
                    iToCompID = iComputerID;
                    iToTransID = NewTableTransaction(conn, dbFunc, iShopID, iComputerID, 0, iStaffID, iToTableID, 1, dtSaleDate, "");
                }

                // Moved lines and their comment links take numbers after the target bill's last
                // one, so they cannot clash with rows already there.
                int iNewOrderID = GetLastOrderDetailID(conn, dbFunc, iToTransID, iToCompID);
                foreach (Data_OrderAndAmount xItem in listMoveItem)
                {
                    // The line's current Amount sets @part: moving 1 of a line of 3 gives 1/3.
                    DataTable dtLine = dbFunc.List("SELECT Amount FROM OrderDetailFront" + szLine, conn,
                        new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@orderId", xItem.iOrderID));
                    decimal fLineAmount = decimal.Parse(dtLine.Rows[0]["Amount"].ToString());
                    // Example: target bill's last number 10; the first item gets 11 and its two
                    // comment links 12 and 13, so the next item gets 14.
                    int iNewID = ++iNewOrderID;
                    MySqlParameter[] pMove = new MySqlParameter[] {
                        new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@orderId", xItem.iOrderID),
                        new MySqlParameter("@toTransId", iToTransID), new MySqlParameter("@toCompId", iToCompID), new MySqlParameter("@toTableId", iToTableID),
                        new MySqlParameter("@newId", iNewID), new MySqlParameter("@part", xItem.fAmount / fLineAmount) };
                    // A zero or negative amount, or one at least equal to the line's, moves the
                    // whole line; only an amount strictly between the two splits it.
                    if (xItem.fAmount <= 0 || xItem.fAmount >= fLineAmount)
                    {
                        // The whole line keeps its row and changes key, taking the target table
                        // and the new number; its discount row follows under the same new number.
                        dbFunc.sqlExecute("UPDATE OrderDetailFront SET TransactionID=@toTransId, ComputerID=@toCompId, OrderDetailID=@newId, OrderTableID=@toTableId" + szLine, conn, pMove);
                        dbFunc.sqlExecute("UPDATE OrderDiscountDetailFront SET TransactionID=@toTransId, ComputerID=@toCompId, OrderDetailID=@newId" + szLine, conn, pMove);
                        // Comment links point at their line through CommentForOrderID; @orderId
                        // here is still the moved line's old number, so they are found under the
                        // old bill.
                        DataTable dtComment = dbFunc.List("SELECT OrderDetailID FROM OrderCommentLinkFront WHERE TransactionID=@transId AND ComputerID=@compId AND CommentForOrderID=@orderId", conn, pMove);
                        foreach (DataRow drComment in dtComment.Rows)
                        {
                            // Each link is matched by its own old number, takes the next free
                            // number in the target bill, and is pointed at the line's new number.
                            dbFunc.sqlExecute("UPDATE OrderCommentLinkFront SET TransactionID=@toTransId, ComputerID=@toCompId, OrderDetailID=@newCommentId, CommentForOrderID=@newId" + szLine, conn,
                                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@orderId", drComment["OrderDetailID"]),
                                new MySqlParameter("@toTransId", iToTransID), new MySqlParameter("@toCompId", iToCompID),
                                new MySqlParameter("@newCommentId", ++iNewOrderID), new MySqlParameter("@newId", iNewID));
                        }
                    }
                    else
                        SplitOrderLine(conn, dbFunc, szLine, pMove);
                    // One set of reason rows per moved line, on the target bill, keyed to the
                    // line's new number and the table it came from.
                    AddReasons(conn, dbFunc, iToTransID, iToCompID, iNewID, iFromTableID, iReasonIDs, szReason, iStaffID);
                }

                dbFunc.CloseConnection(conn);
                conn.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...MoveSomeMenuToOtherTable\r\n" + ex);
                szError = ex.Message;
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// Voids the given lines of the table's open bill (OrderStatusID 99), with the reasons;
        /// iDeleteAmounts (by position) may void part of a line. Nothing is voided when one of
        /// them is not a live line of the bill.
        /// </summary>
        public static bool TableDeleteMenuItems(int iShopID, int iComputerID, int iStaffID, int iTableID, int[] iOrderIDs, int[] iDeleteAmounts, int[] iReasonIDs, string szReason, ref string szError)
        {
            LogInfo.WriteLogInfo("+ TableDeleteMenuItems : iShopID=" + iShopID + ", iTableID=" + iTableID);
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                int iTransID = 0, iCompID = 0;
                if (WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbFunc, conn, iShopID, iTableID, ref iTransID, ref iCompID, ref szError) != 0)
                {
                    LogInfo.WriteLogInfo("- Error!...TableDeleteMenuItems : " + szError);
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }
                // The caller passes null for an empty list.
                if (iOrderIDs == null) iOrderIDs = new int[] { };
                string szLine = " WHERE TransactionID=@transId AND ComputerID=@compId AND OrderDetailID=@orderId";
                // All IDs are checked first, so an unknown or already voided line (status 3 or
                // above) stops the call before any line changes.
                foreach (int iOrderID in iOrderIDs)
                {
                    if (dbFunc.List("SELECT OrderDetailID FROM OrderDetailFront" + szLine + " AND OrderStatusID<3", conn,
                        new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@orderId", iOrderID)).Rows.Count == 0)
                    {
                        szError = "Order line not found : " + iOrderID;
                        LogInfo.WriteLogInfo("- Error!...TableDeleteMenuItems : " + szError);
                        dbFunc.CloseConnection(conn);
                        conn.Close();
                        return false;
                    }
                }
                // iDeleteAmounts matches iOrderIDs by position; a missing or non-positive amount
                // voids the whole line.
                for (int i = 0; i < iOrderIDs.Length; i++)
                {
                    // An amount below the line's own voids only that many: they are split off into
                    // a line of their own, which is voided.
                    int iVoidID = iOrderIDs[i];
                    if (i < iDeleteAmounts.Length && iDeleteAmounts[i] > 0)
                    {
                        DataTable dtLine = dbFunc.List("SELECT Amount FROM OrderDetailFront" + szLine, conn,
                            new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@orderId", iOrderIDs[i]));
                        decimal fLineAmount = decimal.Parse(dtLine.Rows[0]["Amount"].ToString());
                        // Example: a line of 5 with 2 to void gives @part 0.4; a new line of 2 is
                        // split off and voided while the original keeps 3. An amount of 5 or more
                        // skips the split and voids the whole line.
                        if (iDeleteAmounts[i] < fLineAmount)
                        {
                            // The split-off line takes the bill's next free number and stays on
                            // the same bill and table.
                            iVoidID = GetLastOrderDetailID(conn, dbFunc, iTransID, iCompID) + 1;
                            SplitOrderLine(conn, dbFunc, szLine, new MySqlParameter[] {
                                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@orderId", iOrderIDs[i]),
                                new MySqlParameter("@toTransId", iTransID), new MySqlParameter("@toCompId", iCompID), new MySqlParameter("@toTableId", iTableID),
                                new MySqlParameter("@newId", iVoidID), new MySqlParameter("@part", iDeleteAmounts[i] / fLineAmount) });
                        }
                    }
                    // 99 marks the line as voided; this changes only the line named by iVoidID, so
                    // after a split the original keeps its status.
                    dbFunc.sqlExecute("UPDATE OrderDetailFront SET OrderStatusID=99" + szLine, conn,
                        new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@orderId", iVoidID));
                    // Reasons are tied to the voided line's number, which is the split-off line
                    // when only part of a line was voided.
                    AddReasons(conn, dbFunc, iTransID, iCompID, iVoidID, iTableID, iReasonIDs, szReason, iStaffID);
                }

                dbFunc.CloseConnection(conn);
                conn.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...TableDeleteMenuItems\r\n" + ex);
                szError = ex.Message;
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// The live lines of the table's open bill with their kitchen state (OrderDetailFront's
        /// ProcessID in OrderProcessDetailFront), by line or, for iSortBy 1, by the time they were
        /// sent.
        /// </summary>
        public static bool GetKdsOrderProcessDetail(int iShopID, int iTableID, int iSortBy, ref List<KDSData_OrderProcessInfo> listProcess, ref string szError)
        {
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                int iTransID = 0, iCompID = 0;
                if (WebManageTransaction.POSWebManageTransaction.GetOpenTransactionIDComputerIDFromTableID(dbFunc, conn, iShopID, iTableID, ref iTransID, ref iCompID, ref szError) != 0)
                {
                    LogInfo.WriteLogInfo("- Error!...GetKdsOrderProcessDetail : " + szError);
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }
                // Replaced only once the bill is found; on an earlier failure the caller's list is
                // left as it was passed.
                listProcess = new List<KDSData_OrderProcessInfo>();
                // iSortBy 1 orders by send time; any other value orders by line number.
                foreach (DataRow dr in ListOrderProcess(conn, dbFunc, iTransID, iCompID, iSortBy == 1).Rows)
                {
                    KDSData_OrderProcessInfo xProcess = new KDSData_OrderProcessInfo();
                    SetOrderProcess(conn, dbFunc, dr, xProcess);
                    listProcess.Add(xProcess);
                }

                dbFunc.CloseConnection(conn);
                conn.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...GetKdsOrderProcessDetail\r\n" + ex);
                szError = ex.Message;
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// The live lines of a bill with their kitchen state (OrderDetailFront's ProcessID in
        /// OrderProcessDetailFront), by line or by the time they were sent; a line's order round
        /// (RoundNo) counts the bill's send times up to its own.
        /// </summary>
        internal static DataTable ListOrderProcess(MySqlConnection conn, CDBUtil dbFunc, int iTransID, int iCompID, bool bBySubmitTime)
        {
            // OrderDetailID breaks ties between lines sent at the same time.
            string szOrderBy = bBySubmitTime ? "ORDER BY A.SubmitOrderDateTime, A.OrderDetailID" : "ORDER BY A.OrderDetailID";
            // Only the first menu-name column is asked for. The LEFT JOINs keep lines with no
            // product or no kitchen process, which then carry NULL there. RoundNo example: a bill
            // sent twice gives 1 to the lines of the first send and 2 to those of the second, as
            // it counts distinct send times up to the line's own.
            return dbFunc.List("SELECT A.*, " + string.Format(szSql_ProductName, "M.MenuName_0") + ", "
                + "E.ProcessStatusID, E.SubmitOrderDateTime AS ProcessSubmitDateTime, E.FinishDateTime, (SELECT COUNT(DISTINCT B.SubmitOrderDateTime) FROM OrderDetailFront B "
                + "WHERE B.TransactionID=A.TransactionID AND B.ComputerID=A.ComputerID AND B.SubmitOrderDateTime<=A.SubmitOrderDateTime) AS RoundNo "
                + "FROM OrderDetailFront A LEFT JOIN Products P ON P.ProductID=A.ProductID LEFT JOIN OrderProcessDetailFront E ON E.ProcessID=A.ProcessID "
                + "WHERE A.TransactionID=@transId AND A.ComputerID=@compId AND A.OrderStatusID<3 " + szOrderBy, conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));
        }

        /// <summary>
        /// A line of ListOrderProcess with its kitchen state.
        /// </summary>
        internal static void SetOrderProcess(MySqlConnection conn, CDBUtil dbFunc, DataRow dr, KDSData_OrderProcessInfo xProcess)
        {
            // The columns come from ListOrderProcess; int.Parse needs these integer columns to
            // hold a value, not NULL.
            xProcess.iProcessID = int.Parse(dr["ProcessID"].ToString());
            xProcess.iOrderDetailID = int.Parse(dr["OrderDetailID"].ToString());
            xProcess.iProductID = int.Parse(dr["ProductID"].ToString());
            xProcess.szProductName = dr["ProductName"].ToString();
            xProcess.iProductType = int.Parse(dr["ProductSetType"].ToString());
            xProcess.iOrderStatusID = int.Parse(dr["OrderStatusID"].ToString());
            xProcess.fOrderQty = decimal.Parse(dr["Amount"].ToString());
            // One staff lookup per line.
            xProcess.szStaffOrder = ClassLibPOS.GetStaffNameByStaffID(conn, dbFunc, int.Parse(dr["OrderStaffID"].ToString()));
            xProcess.iPrintStatus = int.Parse(dr["PrintStatus"].ToString());
            // A NULL ProcessStatusID means the LEFT JOIN found no process row; the line counts as
            // not sent to the kitchen display, with status 0.
            xProcess.iIsSendKDS = dr["ProcessStatusID"] == DBNull.Value ? 0 : 1;
            xProcess.iProcessStatusID = dr["ProcessStatusID"] == DBNull.Value ? 0 : int.Parse(dr["ProcessStatusID"].ToString());
            // The kitchen's own send time is preferred; the line's submit time stands in when the
            // line has no process row.
            object oSubmit = dr["ProcessSubmitDateTime"] != DBNull.Value ? dr["ProcessSubmitDateTime"] : dr["SubmitOrderDateTime"];
            xProcess.szSubmitOrderDateTime = oSubmit == DBNull.Value ? "" : Convert.ToDateTime(oSubmit).ToString(POSFuncLib.szFmtDateTime);
            xProcess.szFinishOrderDateTime = dr["FinishDateTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["FinishDateTime"]).ToString(POSFuncLib.szFmtDateTime);
            // A line with neither time keeps iWaitMinTime unset.
            if (oSubmit != DBNull.Value)
            {
                // Unfinished lines count their wait up to now. Example: sent 12:00 and finished
                // 12:17:50 gives 17.8 minutes, cut to 17 by the int cast.
                DateTime dtFinish = dr["FinishDateTime"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(dr["FinishDateTime"]);
                xProcess.iWaitMinTime = (int)(dtFinish - Convert.ToDateTime(oSubmit)).TotalMinutes;
            }
        }

        /// <summary>
        /// Sets the kitchen state of the processes in szProcessIDs ("3,4"): 1 finished (now), 0 back
        /// to waiting. The number of processes changed, or -1 and the reason.
        /// </summary>
        public static int SetCheckerStatus(CDBUtil dbFunc, MySqlConnection conn, int iShopID, int iStaffID, string szProcessIDs, int iProcessStatusID, ref string szError)
        {
            // Works on the caller's connection and leaves it open.
            try
            {
                List<string> listParamName = new List<string>();
                List<MySqlParameter> listParam = new List<MySqlParameter>();
                // Each ID gets its own parameter: "3,4" gives @process0 and @process1, and the
                // statement ends IN (@process0,@process1). A piece that is not an integer, such as
                // the empty one in "3,", throws, and the call returns -1.
                foreach (string szProcessID in szProcessIDs.Split(','))
                {
                    listParamName.Add("@process" + listParamName.Count);
                    listParam.Add(new MySqlParameter(listParamName[listParamName.Count - 1], int.Parse(szProcessID)));
                }
                listParam.Add(new MySqlParameter("@statusId", iProcessStatusID));
                // Status 1 stamps the finish time; any other status sets it to NULL, so a process
                // sent back to waiting loses its earlier finish.
                listParam.Add(new MySqlParameter("@finish", iProcessStatusID == 1 ? (object)DateTime.Now : DBNull.Value));
                return dbFunc.sqlExecute("UPDATE OrderProcessDetailFront SET ProcessStatusID=@statusId, FinishDateTime=@finish WHERE ProcessID IN ("
                    + string.Join(",", listParamName) + ")", conn, listParam.ToArray());
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...SetCheckerStatus\r\n" + ex);
                szError = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Frees the table's lock (TableNo.CurrentAccessComputer), which
        /// ClassLibPOS.CheckTableAccessComputer tests before every table job.
        /// </summary>
        public static void ClearCurrentAccessTable(int iTableID)
        {
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                dbFunc.sqlExecute("UPDATE TableNo SET CurrentAccessComputer=0 WHERE TableID=@tableId", conn, new MySqlParameter("@tableId", iTableID));
            }
            catch (Exception ex)
            {
                // A failure is only logged; the connection is closed below in either case.
                LogInfo.WriteLogInfo("- Error!...ClearCurrentAccessTable\r\n" + ex);
            }
            dbFunc.CloseConnection(conn);
            conn.Close();
        }

        /// <summary>
        /// One bill joins another: its lines, discounts, comment and set links are numbered on
        /// after the other bill's last line, its customers are added, and the empty bill and its
        /// table links leave the front tables.
        /// </summary>
        internal static void JoinBill(MySqlConnection conn, CDBUtil dbFunc, int iTransID, int iCompID, int iToTransID, int iToCompID, int iToTableID)
        {
            MySqlParameter[] pJoin = new MySqlParameter[] {
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@toTransId", iToTransID),
                new MySqlParameter("@toCompId", iToCompID), new MySqlParameter("@toTableId", iToTableID),
                new MySqlParameter("@offset", GetLastOrderDetailID(conn, dbFunc, iToTransID, iToCompID)), new MySqlParameter("@now", DateTime.Now) };
            // Shared SET and WHERE fragments: moved rows keep their order among themselves, only
            // shifted by @offset.
            string szMove = " SET TransactionID=@toTransId, ComputerID=@toCompId, OrderDetailID=OrderDetailID+@offset";
            string szBill = " WHERE TransactionID=@transId AND ComputerID=@compId";
            // Lines also take the target table, so they show on it.
            dbFunc.sqlExecute("UPDATE OrderDetailFront" + szMove + ", OrderTableID=@toTableId" + szBill, conn, pJoin);
            dbFunc.sqlExecute("UPDATE OrderDiscountDetailFront" + szMove + szBill, conn, pJoin);
            // Comment links shift both their own number and the number of the line they describe,
            // so each stays paired with its line.
            dbFunc.sqlExecute("UPDATE OrderCommentLinkFront" + szMove + ", CommentForOrderID=CommentForOrderID+@offset" + szBill, conn, pJoin);
            // Set children keep pointing at their set line, whose number moved by the same offset.
            dbFunc.sqlExecute("UPDATE OrderProductSetLinkDetailFront" + szMove + ", OrderLinkID=OrderLinkID+@offset" + szBill, conn, pJoin);
            // The self-join reads the source bill's NoCustomer, so this must run before the source
            // bill row is deleted.
            dbFunc.sqlExecute("UPDATE OrderTransactionFront A JOIN OrderTransactionFront B ON B.TransactionID=@transId AND B.ComputerID=@compId "
                + "SET A.NoCustomer=A.NoCustomer+B.NoCustomer, A.UpdateDate=@now WHERE A.TransactionID=@toTransId AND A.ComputerID=@toCompId", conn, pJoin);
            // With its rows moved, the empty source bill and its table link are removed; TableNo
            // status is left to the caller.
            dbFunc.sqlExecute("DELETE FROM OrderTransactionFront" + szBill, conn, pJoin);
            dbFunc.sqlExecute("DELETE FROM TableNoForOrder" + szBill, conn, pJoin);
        }

        /// <summary>
        /// The last number a bill's lines and comment links use.
        /// </summary>
        private static int GetLastOrderDetailID(MySqlConnection conn, CDBUtil dbFunc, int iTransID, int iCompID)
        {
            DataTable dtLast = dbFunc.List("SELECT GREATEST("
                + "(SELECT COALESCE(MAX(OrderDetailID), 0) FROM OrderDetailFront WHERE TransactionID=@transId AND ComputerID=@compId), "
                + "(SELECT COALESCE(MAX(OrderDetailID), 0) FROM OrderCommentLinkFront WHERE TransactionID=@transId AND ComputerID=@compId))", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));
            return int.Parse(dtLast.Rows[0][0].ToString());
        }

        /// <summary>
        /// Splits the share @part of order line @orderId (szLine's keys) off into line @newId of bill
        /// @toTransId/@toCompId on table @toTableId, with the same share of its discount detail;
        /// the line keeps the rest.
        /// </summary>
        private static void SplitOrderLine(MySqlConnection conn, CDBUtil dbFunc, string szLine, MySqlParameter[] pSplit)
        {
            // The copy is made first, from the line's full amount; scaling the original first
            // would give the copy a share of what is left. The copy keeps the original's status,
            // prices, staff, submit time and kitchen process; only the key, table and Amount
            // change.
            dbFunc.sqlExecute("INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, ProductSetType, OrderStatusID, SaleMode, Amount, Price, "
                + "RetailPrice, OrderStaffID, OrderComputerID, DiscountAllow, PrinterID, OrderTableID, VATType, HasServiceCharge, PrintStatus, Comment, StaffID, OrderGroupID, "
                + "SubmitOrderDateTime, ProcessID) SELECT @newId, @toTransId, @toCompId, ProductID, ProductSetType, OrderStatusID, SaleMode, Amount*@part, Price, "
                + "RetailPrice, OrderStaffID, OrderComputerID, DiscountAllow, PrinterID, @toTableId, VATType, HasServiceCharge, PrintStatus, Comment, StaffID, OrderGroupID, "
                + "SubmitOrderDateTime, ProcessID FROM OrderDetailFront" + szLine, conn, pSplit);
            // Each money column of the discount row is cut by the same share. Example: @part 0.4
            // of a TotalPrice of 100 gives 40 to the new row and leaves 60.
            dbFunc.sqlExecute("INSERT INTO OrderDiscountDetailFront (OrderDetailID, TransactionID, ComputerID, FoodID, EachProductOtherDiscount, SalePrice, TotalRetailPrice, TotalPrice) "
                + "SELECT @newId, @toTransId, @toCompId, FoodID, EachProductOtherDiscount*@part, SalePrice*@part, TotalRetailPrice*@part, TotalPrice*@part "
                + "FROM OrderDiscountDetailFront" + szLine, conn, pSplit);
            // Example: Amount 5 with @part 0.4 keeps 3, after the copy took 2.
            dbFunc.sqlExecute("UPDATE OrderDetailFront SET Amount=Amount*(1-@part)" + szLine, conn, pSplit);
            // Comment and set links are not copied; they stay with the original line.
            dbFunc.sqlExecute("UPDATE OrderDiscountDetailFront SET EachProductOtherDiscount=EachProductOtherDiscount*(1-@part), SalePrice=SalePrice*(1-@part), "
                + "TotalRetailPrice=TotalRetailPrice*(1-@part), TotalPrice=TotalPrice*(1-@part)" + szLine, conn, pSplit);
        }

        /// <summary>
        /// The reasons of a move or void in OrderReasonFront: a row a reason ID, each with the text
        /// (one row for the text alone when no ID is given).
        /// </summary>
        internal static void AddReasons(MySqlConnection conn, CDBUtil dbFunc, int iTransID, int iCompID, int iOrderDetailID, int iTableID, int[] iReasonIDs, string szReason, int iStaffID)
        {
            // With no IDs, one row with ReasonID 0 still records the text, so each call writes at
            // least one reason row.
            if (iReasonIDs == null || iReasonIDs.Length == 0) iReasonIDs = new int[] { 0 };
            // Each ID gets its own row, all of them carrying the same text and staff.
            foreach (int iReasonID in iReasonIDs)
            {
                dbFunc.sqlExecute("INSERT INTO OrderReasonFront (TransactionID, ComputerID, OrderDetailID, TableID, ReasonID, ReasonText, StaffID, InsertDateTime) "
                    + "VALUES (@transId, @compId, @orderId, @tableId, @reasonId, @reasonText, @staffId, @now)", conn,
                    new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@orderId", iOrderDetailID),
                    new MySqlParameter("@tableId", iTableID), new MySqlParameter("@reasonId", iReasonID), new MySqlParameter("@reasonText", szReason),
                    new MySqlParameter("@staffId", iStaffID), new MySqlParameter("@now", DateTime.Now));
            }
        }

        /// <summary>
        /// Opens a bill: the next transaction ID of the computer, now, on the shop's sale date.
        /// </summary>
        private static int NewTransaction(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iComputerID, int iMemberID, int iStaffID, int iTableID,
            int iCustomerQty, int iSaleMode, DateTime dtSaleDate, int iTransactionStatusID, string szQueueName, string szTransNote)
        {
            // The next ID counts per computer: a bill's key is TransactionID together with
            // ComputerID.
            int iTransID = ClassLibPOS.GetMaxTransactionID(conn, dbFunc, iComputerID) + 1;
            // The customer count fills both NoCustomer and NoCustomerWhenOpen and HasOrder starts
            // at 1; only the date part of the sale date is stored.
            dbFunc.sqlExecute("INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, OpenStaffID, MemberDiscountID, NoCustomer, NoCustomerWhenOpen, "
                + "SaleDate, ShopID, SaleMode, TableID, TransactionStatusID, HasOrder, QueueName, TransactionNote, UpdateDate) VALUES "
                + "(@transId, @compId, @now, @staffId, @memberId, @customers, @customers, @saleDate, @shopId, @saleMode, @tableId, @statusId, 1, @queueName, @note, @now)", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iComputerID), new MySqlParameter("@now", DateTime.Now),
                new MySqlParameter("@staffId", iStaffID), new MySqlParameter("@memberId", iMemberID), new MySqlParameter("@customers", iCustomerQty),
                new MySqlParameter("@saleDate", dtSaleDate.Date), new MySqlParameter("@shopId", iShopID), new MySqlParameter("@saleMode", iSaleMode),
                new MySqlParameter("@tableId", iTableID), new MySqlParameter("@statusId", iTransactionStatusID),
                new MySqlParameter("@queueName", szQueueName), new MySqlParameter("@note", szTransNote));
            LogInfo.WriteLogInfo("+ New Order Transaction : TransactionID=" + iTransID + ", ComputerID=" + iComputerID);
            return iTransID;
        }

        /// <summary>
        /// Opens an eat-in bill on a table (NewTransaction), links the table to it
        /// (TableNoForOrder) and marks the table occupied.
        /// </summary>
        private static int NewTableTransaction(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iComputerID, int iMemberID, int iStaffID, int iTableID,
            int iCustomerQty, DateTime dtSaleDate, string szTransNote)
        {
            // Table bills are opened in Normal sale mode and NotComplete, with no queue name.
            int iTransID = NewTransaction(conn, dbFunc, iShopID, iComputerID, iMemberID, iStaffID, iTableID, iCustomerQty, (int)POSData_ModuleProgram.SaleMode.Normal, dtSaleDate,
                (int)POSData_ModuleProgram.TransactionStatus.NotComplete, "", szTransNote);
            // This link row is what moves and merges update along with the bill; queue pre-order
            // bills get TableNo 0 in its place.
            dbFunc.sqlExecute("INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo, HistoryTrack) VALUES (@transId, @compId, @tableId, 0)", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iComputerID), new MySqlParameter("@tableId", iTableID));
            dbFunc.sqlExecute("UPDATE TableNo SET Status=1 WHERE TableID=@tableId", conn, new MySqlParameter("@tableId", iTableID));
            return iTransID;
        }

        /// <summary>
        /// "" when every product of the order (items, their comments and set children) exists,
        /// else the reason.
        /// </summary>
        private static string CheckProducts(MySqlConnection conn, CDBUtil dbFunc, POSData_OderTransInfo xOrderTrans)
        {
            // Comments are products too, so their IDs are checked the same way.
            List<int> listProductID = new List<int>();
            foreach (POSData_OrderItemInfo xItem in xOrderTrans.xListOrderItem)
            {
                listProductID.Add(xItem.iProductID);
                if (xItem.xListCommentInfo != null)
                {
                    foreach (POSData_CommentInfo xComment in xItem.xListCommentInfo) listProductID.Add(xComment.iCommentID);
                }
                if (xItem.xListChildOrderSetLinkType7 == null) continue;
                foreach (POSData_ChildOrderSetLinkType7Info xChild in xItem.xListChildOrderSetLinkType7)
                {
                    listProductID.Add(xChild.iProductID);
                    if (xChild.xListCommentInfo == null) continue;
                    foreach (POSData_CommentInfo xComment in xChild.xListCommentInfo) listProductID.Add(xComment.iCommentID);
                }
            }
            // One query per ID, duplicates included; the first missing ID is reported and the rest
            // are not checked.
            foreach (int iProductID in listProductID)
            {
                if (dbFunc.List(string.Format(ClassLibOrderTrans.szSql_GetProductInfo, iProductID), conn).Rows.Count == 0)
                    return "ProductID not found : " + iProductID;
            }
            return "";
        }

        /// <summary>
        /// Writes the order after the bill's last line, as ClassLibOrderTrans writes a bill: each
        /// item is an OrderDetailFront line with its discount row, a priced comment is a line of
        /// its own, a plain comment is linked to its line (OrderCommentLinkFront), and the chosen
        /// items of a set are lines linked to the set (OrderProductSetLinkDetailFront).
        /// </summary>
        private static void AddOrderLines(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iComputerID, int iStaffID, int iTableID,
            int iTransID, int iCompID, int iSaleMode, int iPrintToKitchen, POSData_OderTransInfo xOrderTrans)
        {
            // One timestamp, taken once, is given to every line of the order.
            string szDateTime = POSFuncLib.FormatDateTime(DateTime.Now);
            int iAddCommentQtyType = ClassLibPOS.GetAddCommentQtyType(conn, dbFunc, iShopID);
            // Plain comments take numbers of the same sequence in OrderCommentLinkFront.
            int iOrderDetailID = GetLastOrderDetailID(conn, dbFunc, iTransID, iCompID);
            // Both builders start with an INSERT head; AddOrderLine appends one value tuple and a
            // comma per line, so the whole order becomes two statements.
            StringBuilder sbOrderDetail = new StringBuilder(ClassLibOrderTrans.SQLStringforAddOrderDetailFront());
            StringBuilder sbOrderDiscount = new StringBuilder(ClassLibOrderTrans.szSqlIns_OrderDiscount0);

            foreach (POSData_OrderItemInfo xItem in xOrderTrans.xListOrderItem)
            {
                // An item's own sale mode wins; 0 takes the bill's.
                int iItemSaleMode = xItem.iSaleMode == 0 ? iSaleMode : xItem.iSaleMode;
                // Numbering example: bill's last number 10, item 11, a priced comment 12, a plain
                // comment link 13, a set child 14.
                int iItemOrderID = ++iOrderDetailID;
                AddOrderLine(conn, dbFunc, sbOrderDetail, sbOrderDiscount, iItemOrderID, iTransID, iCompID, xItem.iProductID, false, iItemSaleMode,
                    xItem.fProductQty, xItem.fProductPrice, xItem.fDiscountPrice, xItem.szOrderComment, iStaffID, iComputerID, iTableID, iPrintToKitchen, xItem.iSeatID, xItem.iCourseID, szDateTime);
                AddComments(conn, dbFunc, sbOrderDetail, sbOrderDiscount, ref iOrderDetailID, iItemOrderID, iShopID, iTransID, iCompID, xItem.xListCommentInfo, xItem, iItemSaleMode,
                    iAddCommentQtyType, iStaffID, iComputerID, iTableID, iPrintToKitchen, szDateTime);

                if (xItem.xListChildOrderSetLinkType7 == null) continue;
                foreach (POSData_ChildOrderSetLinkType7Info xChild in xItem.xListChildOrderSetLinkType7)
                {
                    int iChildOrderID = ++iOrderDetailID;
                    // A child's quantity is per set: a child of 1 in a set ordered twice becomes a
                    // line of 2. Children share the set's sale mode, seat and course.
                    AddOrderLine(conn, dbFunc, sbOrderDetail, sbOrderDiscount, iChildOrderID, iTransID, iCompID, xChild.iProductID, true, iItemSaleMode,
                        xChild.fProductQty * xItem.fProductQty, xChild.fProductPrice, xChild.fDiscountPrice, xChild.szOrderComment, iStaffID, iComputerID, iTableID, iPrintToKitchen,
                        xItem.iSeatID, xItem.iCourseID, szDateTime);
                    // Links the child to its set line by the set line's number; written at once,
                    // unlike the batched lines.
                    dbFunc.sqlExecute("INSERT INTO OrderProductSetLinkDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderLinkID, PGroupID, SetGroupNo) "
                        + "VALUES (@orderId, @transId, @compId, @productId, @linkId, @groupId, @setGroupNo)", conn,
                        new MySqlParameter("@orderId", iChildOrderID), new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID),
                        new MySqlParameter("@productId", xChild.iProductID), new MySqlParameter("@linkId", iItemOrderID),
                        new MySqlParameter("@groupId", xChild.iPGroupID), new MySqlParameter("@setGroupNo", xChild.iSetGroupNo));
                    AddComments(conn, dbFunc, sbOrderDetail, sbOrderDiscount, ref iOrderDetailID, iChildOrderID, iShopID, iTransID, iCompID, xChild.xListCommentInfo, xItem, iItemSaleMode,
                        iAddCommentQtyType, iStaffID, iComputerID, iTableID, iPrintToKitchen, szDateTime);
                }
            }

            // Drops the trailing comma of the last tuple before the batches run.
            sbOrderDetail.Remove(sbOrderDetail.Length - 1, 1);
            sbOrderDiscount.Remove(sbOrderDiscount.Length - 1, 1);
            LogInfo.WriteLogInfo(sbOrderDetail.ToString());
            // Lines go in before discount rows; plain comment links and set links were already
            // written inside the loop.
            dbFunc.sqlExecute(sbOrderDetail.ToString(), conn);
            dbFunc.sqlExecute(sbOrderDiscount.ToString(), conn);
            dbFunc.sqlExecute("UPDATE OrderTransactionFront SET HasOrder=1, UpdateDate=@now WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                new MySqlParameter("@now", DateTime.Now), new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));
        }

        /// <summary>
        /// Writes the comments of one line: a priced comment becomes a line of its own, any other
        /// becomes a link row to iForOrderID. iOrderDetailID advances by ref, so the caller keeps
        /// numbering after them.
        /// </summary>
        private static void AddComments(MySqlConnection conn, CDBUtil dbFunc, StringBuilder sbOrderDetail, StringBuilder sbOrderDiscount, ref int iOrderDetailID, int iForOrderID,
            int iShopID, int iTransID, int iCompID, List<POSData_CommentInfo> listComment, POSData_OrderItemInfo xItem, int iSaleMode, int iAddCommentQtyType,
            int iStaffID, int iComputerID, int iTableID, int iPrintToKitchen, string szDateTime)
        {
            if (listComment == null) return;
            foreach (POSData_CommentInfo xComment in listComment)
            {
                // The comment's product type decides which kind of row it becomes.
                int iCommentType = ClassLibPOS.GetProductTypeFromProductID(conn, dbFunc, xComment.iCommentID);
                // The quantity comes from the shop's add-comment setting, the comment's own
                // quantity and the item's quantity, as ClassLibOrderTrans.GetAddCommentQty
                // combines them.
                decimal fCommentQty = ClassLibOrderTrans.GetAddCommentQty(iAddCommentQtyType, xComment.fCommentQty, xItem.fProductQty);
                if (iCommentType == (int)MPOSOrderProductSetType.CommentWithPrice)
                {
                    // Priced comments take the item's seat and course, also when they belong to a
                    // set child.
                    AddOrderLine(conn, dbFunc, sbOrderDetail, sbOrderDiscount, ++iOrderDetailID, iTransID, iCompID, xComment.iCommentID, false, iSaleMode,
                        fCommentQty, xComment.fCommentPrice, xComment.fDiscountPrice, "", iStaffID, iComputerID, iTableID, iPrintToKitchen, xItem.iSeatID, xItem.iCourseID, szDateTime);
                }
                else
                {
                    // Built with string.Format instead of parameters, so the product code is
                    // escaped with MySqlHelper.EscapeString first; the other values are numbers.
                    string szSql = string.Format(ClassLibOrderTrans.szSqlIns_OrderCommentLink, iTransID, iCompID, ++iOrderDetailID, xComment.iCommentID,
                        MySqlHelper.EscapeString(ClassLibPOS.GetProductCodeFromProductID(conn, dbFunc, xComment.iCommentID)), fCommentQty, iCommentType, iShopID, iForOrderID);
                    LogInfo.WriteLogInfo(szSql);
                    dbFunc.sqlExecute(szSql, conn);
                }
            }
        }

        /// <summary>
        /// One OrderDetailFront line (its product's printer, VAT and discount settings) and its
        /// OrderDiscountDetailFront row, of the product's own type or, for a set's child, -6.
        /// </summary>
        private static void AddOrderLine(MySqlConnection conn, CDBUtil dbFunc, StringBuilder sbOrderDetail, StringBuilder sbOrderDiscount, int iOrderDetailID,
            int iTransID, int iCompID, int iProductID, bool bSetChild, int iSaleMode, decimal fQty, decimal fPrice, decimal fDiscountPrice, string szComment,
            int iStaffID, int iComputerID, int iTableID, int iPrintToKitchen, int iSeatID, int iCourseID, string szDateTime)
        {
            // CheckProducts has already found every product ID of the order, so Rows[0] is there.
            DataRow drProduct = dbFunc.List(string.Format(ClassLibOrderTrans.szSql_GetProductInfo, iProductID), conn).Rows[0];
            // An empty PrinterID becomes -1; that value also selects 0 rather than 1 for the flag
            // passed just before the comment.
            int iPrinterID = drProduct["PrinterID"].ToString() == "" ? -1 : int.Parse(drProduct["PrinterID"].ToString());
            // Sale mode 1 uses the product's own service-charge flag; other modes use the sale
            // mode's setting.
            int iHasServiceCharge = iSaleMode == 1 ? int.Parse(drProduct["HasServiceCharge"].ToString()) : ClassLibPOS.GetHasServiceChargeSaleMode(conn, dbFunc, iSaleMode);
            // Example: 2 at 50 with 5 off each gives a total of 100 and a discount of 10, so the
            // discount row gets 10, 90, 100 and 100.
            decimal fTotal = fQty * fPrice;
            decimal fDiscount = fDiscountPrice * fQty;

            // Set children get type -6 in place of the product's ProductSet; the price is passed
            // twice, and the comment is escaped because the tuple is SQL text.
            sbOrderDetail.Append(ClassLibOrderTrans.StringforAddNewOrderDetailFront(iOrderDetailID, iTransID, iCompID, iProductID,
                bSetChild ? -6 : int.Parse(drProduct["ProductSet"].ToString()), iPrintToKitchen == 1 ? 2 : 1, iSaleMode, fQty, fPrice, fPrice,
                int.Parse(drProduct["DiscountAllow"].ToString()), iPrinterID, iStaffID, iComputerID, iTableID, int.Parse(drProduct["VATType"].ToString()),
                iHasServiceCharge, iPrinterID == -1 ? 0 : 1, szComment == null ? "" : MySqlHelper.EscapeString(szComment), iSeatID, iCourseID, szDateTime) + ",");
            sbOrderDiscount.Append(string.Format(ClassLibOrderTrans.szSqlIns_OrderDiscount1, iOrderDetailID, iTransID, iCompID, iProductID,
                fDiscount, fTotal - fDiscount, fTotal, fTotal) + ",");
        }

        /// <summary>
        /// Hands the bill to ClassLibPOS.SendToPrintManager; a failure is only logged and not
        /// reported to the caller, whose order stays written.
        /// </summary>
        private static void PrintToKitchen(int iComputerID, int iTableID, int iTransID, int iCompID, int iStaffID)
        {
            string szPrintError = "";
            if (!ClassLibPOS.SendToPrintManager(iComputerID, iTableID, iTransID, iCompID, iStaffID, ref szPrintError))
                LogInfo.WriteLogInfo("- Error!...SendToPrintManager : " + szPrintError);
        }

    }
}
