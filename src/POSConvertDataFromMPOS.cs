/*
 * Moves a device's sale day and stock documents between the device's data structures and the MySQL
 * tables, in both directions. When storing a day, every device session is first resolved to a
 * server session ID by StoreSession. The bills not stored yet are then grouped by device session,
 * each group goes to ClassLibOrderTrans.PerformEndDaySaleTransaction, and the stored rows get the
 * server session ID. Cash in/out and the end-day row follow. Reading back runs one query per table
 * and per bill and turns dates back into text that Date can parse again. All work goes through the
 * caller's CDBUtil and connection, with IsStored for duplicate checks and Date for date text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;
using WebService_mPOS;

namespace POSConvertDataFromMPOS
{
    /// <summary>
    /// Moves a device's sale day and stock documents into the database and back. The bills go into
    /// the closed-sale tables through ClassLibOrderTrans.PerformEndDaySaleTransaction, the same code
    /// that stores a single session's upload.
    /// </summary>
    public class POSConvertDataFromMPOS
    {
        /// <summary>
        /// Stores a device's day: its sessions (Session), the bills not stored yet (OrderTransaction,
        /// OrderDetail, OrderDiscountDetail, PayDetail) under their session, the cash in and out not
        /// stored yet (CashInOutTransaction, CashInOutDetail) and, with bEndDay, the end of the day
        /// (SessionEndDayDetail). Sending the same day again stores nothing twice.
        /// </summary>
        public static bool InsertAllSaleDataInOneDayFromMPOSInToDB(CDBUtil dbUtil, MySqlConnection conn, POSData_EndDaySaleTransaction saleTrans, int iShopID, bool bEndDay, ref string szError)
        {
            // Any exception from any step is logged and turned into false with its message. Steps
            // that ran before the throw are not undone by this method, so a failed call can leave
            // part of the day stored; a later resend adds only what is still missing.
            try
            {
                // Maps each device session ID to its server session ID. Every session is resolved
                // before any bill, because the SessionID update and the cash rows below need the
                // server ID. If two sessions in the array share a device ID, the later one's
                // server ID wins.
                Dictionary<int, int> sessionIDs = new Dictionary<int, int>();
                foreach (SaleTable_Session xSession in saleTrans.xAryTableSession)
                    sessionIDs[xSession.iSessionID] = StoreSession(dbUtil, conn, xSession, iShopID);

                // The bills not stored yet, by their device session, in the order the sessions come.
                List<int> listSessionKey = new List<int>();
                // listSessionKey keeps the order in which session keys first appear, since the
                // dictionary's own order is not relied on. Example: bills with sessions 3, 1, 3
                // give keys [3, 1], and session 3's list holds two bills.
                Dictionary<int, List<SaleData_SaleTransaction>> sessionBills = new Dictionary<int, List<SaleData_SaleTransaction>>();
                foreach (SaleData_SaleTransaction xBill in saleTrans.xArySaleTransaction)
                {
                    // A bill is skipped when OrderTransaction already has its TransactionID and
                    // ComputerID, so resending a day sends only new bills on. The test looks at
                    // stored rows only, not at other bills in the same batch.
                    if (IsStored(dbUtil, conn, "OrderTransaction", xBill.xOrderTransaction.iTransactionID, xBill.xOrderTransaction.iComputerID)) continue;
                    int iKey = xBill.xOrderTransaction.iSessionID;
                    if (!sessionBills.ContainsKey(iKey))
                    {
                        sessionBills[iKey] = new List<SaleData_SaleTransaction>();
                        listSessionKey.Add(iKey);
                    }
                    sessionBills[iKey].Add(xBill);
                }

                // One PerformEndDaySaleTransaction call per device session, in first-seen order.
                foreach (int iKey in listSessionKey)
                {
                    POSData_SaleTransaction xSessionSale = new POSData_SaleTransaction();
                    xSessionSale.xArySaleTransaction = sessionBills[iKey];
                    // Stays 0 when no sent session has this device ID, for example when only bills
                    // were sent for that session.
                    int iCloseStaffID = 0;
                    foreach (SaleTable_Session xSession in saleTrans.xAryTableSession)
                    {
                        if (xSession.iSessionID != iKey) continue;
                        iCloseStaffID = xSession.iCloseStaffID;
                        break;
                    }
                    // Each group's list is non-empty, because a key is added only together with a
                    // bill, so index 0 is always present; its ComputerID stands for the whole
                    // group. On failure szError comes from the callee and later groups, cash and
                    // end day are not stored, while earlier groups stay stored.
                    if (!ClassLibOrderTrans.PerformEndDaySaleTransaction(xSessionSale, iShopID, xSessionSale.xArySaleTransaction[0].xOrderTransaction.iComputerID, iCloseStaffID, ref szError))
                        return false;

                    // TryGetValue leaves iSessionID at 0 when the bill's session was not in
                    // xAryTableSession, so those bills are given SessionID 0.
                    int iSessionID;
                    sessionIDs.TryGetValue(iKey, out iSessionID);
                    foreach (SaleData_SaleTransaction xBill in xSessionSale.xArySaleTransaction)
                    {
                        // Runs after the group is stored, and overwrites SessionID on the rows
                        // matching each bill's TransactionID and ComputerID with the server
                        // session ID. Example: device session 3 mapped to server session 42 turns
                        // these bills' SessionID into 42.
                        dbUtil.sqlExecute("UPDATE OrderTransaction SET SessionID=@sessionId WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                            new MySqlParameter("@sessionId", iSessionID), new MySqlParameter("@transId", xBill.xOrderTransaction.iTransactionID),
                            new MySqlParameter("@compId", xBill.xOrderTransaction.iComputerID));
                    }
                }

                // Cash in/out documents use the same stored-already test and session mapping as
                // bills, including 0 for an unknown session.
                foreach (SaleData_CashInOutTransaction xCash in saleTrans.xAryCashInOutTransaction)
                {
                    if (IsStored(dbUtil, conn, "CashInOutTransaction", xCash.iTransID, xCash.iCompID)) continue;
                    int iSessionID;
                    sessionIDs.TryGetValue(xCash.iSessionID, out iSessionID);
                    StoreCashInOut(dbUtil, conn, xCash, iShopID, iSessionID);
                }

                // The day is closed only when the caller asks for it and the device sent an
                // end-day record; otherwise SessionEndDayDetail is left untouched.
                if (bEndDay && saleTrans.xTableSessionEndDay != null) StoreEndDay(dbUtil, conn, saleTrans.xTableSessionEndDay, iShopID);
                return true;
            }
            catch (Exception ex)
            {
                // The log gets the full exception text, the caller only its message.
                LogInfo.WriteLogInfo("- Error InsertAllSaleDataInOneDayFromMPOSInToDB : " + ex);
                szError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The bills a device could not send during the day, sent at its end: as
        /// InsertAllSaleDataInOneDayFromMPOSInToDB, which adds only what is not stored yet.
        /// </summary>
        public static bool InsertUnsendTransactionAtEndDayFromMPOSInToDB(CDBUtil dbUtil, MySqlConnection conn, POSData_EndDaySaleTransaction saleTrans, int iShopID, ref string szError)
        {
            // Always passes bEndDay as true, so an end-day record sent with the unsent bills is
            // stored or updated too.
            return InsertAllSaleDataInOneDayFromMPOSInToDB(dbUtil, conn, saleTrans, iShopID, true, ref szError);
        }

        /// <summary>
        /// One computer's sale day read back from the database in the form the device sends it.
        /// </summary>
        public static bool RetrieveSaleAllDataInOneDayFromDBToMPOSStructure(CDBUtil dbUtil, MySqlConnection conn, int iShopID, int iComputerID, DateTime dtSaleDate,
            ref POSData_EndDaySaleTransaction data, ref string szError)
        {
            try
            {
                // One parameter set for all four day queries. dtSaleDate.Date drops the time so
                // the equality matches date columns. The end-day query does not name @compId, so
                // the end-day row is read per shop and day whatever the computer.
                MySqlParameter[] pDay = new MySqlParameter[] { new MySqlParameter("@shopId", iShopID), new MySqlParameter("@compId", iComputerID), new MySqlParameter("@saleDate", dtSaleDate.Date) };
                // data is replaced before any query, so on failure the caller's reference holds
                // whatever was filled in before the throw.
                data = new POSData_EndDaySaleTransaction();

                data.xAryTableSession = new List<SaleTable_Session>();
                // ProductLevelID holds the shop here, the same column StoreSession writes iShopID
                // into.
                DataTable dtSession = dbUtil.List("SELECT * FROM Session WHERE ProductLevelID=@shopId AND ComputerID=@compId AND SessionDate=@saleDate ORDER BY SessionID", conn, pDay);
                foreach (DataRow dr in dtSession.Rows)
                {
                    SaleTable_Session xSession = new SaleTable_Session();
                    // A NULL column turns into "" through ToString, and int.Parse or decimal.Parse
                    // then throws FormatException; the catch below turns that into false.
                    xSession.iSessionID = int.Parse(dr["SessionID"].ToString());
                    xSession.iComputerID = int.Parse(dr["ComputerID"].ToString());
                    xSession.iShopID = iShopID;
                    // Session dates go out as yyyy-MM-dd and times in POSFuncLib.szFmtDateTime,
                    // with "" for NULL; Date turns "" back into NULL when the device sends the day
                    // again.
                    xSession.dtSessionDate = dr["SessionDate"] == DBNull.Value ? "" : Convert.ToDateTime(dr["SessionDate"]).ToString("yyyy-MM-dd");
                    xSession.dtOpenSessionDateTime = dr["OpenSessionDateTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["OpenSessionDateTime"]).ToString(POSFuncLib.szFmtDateTime);
                    xSession.dtCloseSessionDateTime = dr["CloseSessionDateTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["CloseSessionDateTime"]).ToString(POSFuncLib.szFmtDateTime);
                    xSession.fOpenSessionAmount = decimal.Parse(dr["OpenSessionAmount"].ToString());
                    xSession.fCloseSessionAmount = decimal.Parse(dr["CloseSessionAmount"].ToString());
                    xSession.iOpenStaffID = int.Parse(dr["OpenStaffID"].ToString());
                    xSession.iCloseStaffID = int.Parse(dr["CloseStaffID"].ToString());
                    xSession.iIsEndDaySession = int.Parse(dr["IsEndDaySession"].ToString());
                    data.xAryTableSession.Add(xSession);
                }

                DataTable dtEndDay = dbUtil.List("SELECT * FROM SessionEndDayDetail WHERE ProductLevelID=@shopId AND SessionDate=@saleDate", conn, pDay);
                // Only the first matching row is read; with no row, xTableSessionEndDay stays at
                // its default.
                if (dtEndDay.Rows.Count > 0)
                {
                    DataRow dr = dtEndDay.Rows[0];
                    data.xTableSessionEndDay = new SaleTable_SessionEndDay();
                    data.xTableSessionEndDay.dtSessionDate = Convert.ToDateTime(dr["SessionDate"]).ToString("yyyy-MM-dd");
                    data.xTableSessionEndDay.dtEndDayDateTime = dr["EndDayDateTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["EndDayDateTime"]).ToString(POSFuncLib.szFmtDateTime);
                    data.xTableSessionEndDay.iTotalQtyReceipt = int.Parse(dr["TotalQtyReceipt"].ToString());
                    data.xTableSessionEndDay.fTotalAmountReceipt = decimal.Parse(dr["TotalAmountReceipt"].ToString());
                }

                data.xArySaleTransaction = new List<SaleData_SaleTransaction>();
                // Bills are read in TransactionID order for this computer and day, with their
                // lines and payments fetched by one query each per bill.
                DataTable dtBill = dbUtil.List("SELECT * FROM OrderTransaction WHERE ShopID=@shopId AND ComputerID=@compId AND SaleDate=@saleDate ORDER BY TransactionID", conn, pDay);
                foreach (DataRow dr in dtBill.Rows)
                {
                    SaleData_SaleTransaction xBill = new SaleData_SaleTransaction();
                    SaleTable_OrderTransaction xTrans = new SaleTable_OrderTransaction();
                    xTrans.iTransactionID = int.Parse(dr["TransactionID"].ToString());
                    xTrans.iComputerID = int.Parse(dr["ComputerID"].ToString());
                    xTrans.iShopID = iShopID;
                    xTrans.iOpenStaffID = int.Parse(dr["OpenStaffID"].ToString());
                    xTrans.dtOpenTime = dr["OpenTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["OpenTime"]).ToString(POSFuncLib.szFmtDateTime);
                    // The stored PaidTime is what the device calls its close time.
                    xTrans.dtCloseTime = dr["PaidTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["PaidTime"]).ToString(POSFuncLib.szFmtDateTime);
                    xTrans.iSaleMode = int.Parse(dr["SaleMode"].ToString());
                    xTrans.szQueueName = dr["QueueName"].ToString();
                    xTrans.iNoCust = int.Parse(dr["NoCustomer"].ToString());
                    xTrans.iDocType = int.Parse(dr["DocType"].ToString());
                    xTrans.iTransactionStatusID = int.Parse(dr["TransactionStatusID"].ToString());
                    xTrans.iReceiptYear = int.Parse(dr["ReceiptYear"].ToString());
                    xTrans.iReceiptMonth = int.Parse(dr["ReceiptMonth"].ToString());
                    xTrans.iReceiptID = int.Parse(dr["ReceiptID"].ToString());
                    xTrans.dtSaleDate = dr["SaleDate"] == DBNull.Value ? "" : Convert.ToDateTime(dr["SaleDate"]).ToString("yyyy-MM-dd");
                    xTrans.fTransVAT = decimal.Parse(dr["TransactionVat"].ToString());
                    xTrans.fServiceCharge = decimal.Parse(dr["ServiceCharge"].ToString());
                    xTrans.fServiceChargeVAT = decimal.Parse(dr["ServiceChargeVat"].ToString());
                    xTrans.fTransactionVatable = decimal.Parse(dr["TransactionVatable"].ToString());
                    xTrans.fVatPercent = decimal.Parse(dr["VatPercent"].ToString());
                    xTrans.fServiceChargePercent = decimal.Parse(dr["ServiceChargePercent"].ToString());
                    xTrans.iIsCalcServiceCharge = int.Parse(dr["IsCalculateServiceCharge"].ToString());
                    xTrans.iSessionID = int.Parse(dr["SessionID"].ToString());
                    xTrans.iVoidStaffID = int.Parse(dr["VoidStaffID"].ToString());
                    xTrans.szVoidReason = dr["VoidReason"].ToString();
                    xTrans.dtVoidTime = dr["VoidTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["VoidTime"]).ToString(POSFuncLib.szFmtDateTime);
                    // MemberDiscountID is returned as the bill's member ID.
                    xTrans.iMemberID = int.Parse(dr["MemberDiscountID"].ToString());
                    xTrans.szTransactionNote = dr["TransactionNote"].ToString();
                    xBill.xOrderTransaction = xTrans;
                    // Lines and payments of this bill are looked up by the row's own TransactionID
                    // and ComputerID values.
                    MySqlParameter[] pBill = new MySqlParameter[] { new MySqlParameter("@transId", dr["TransactionID"]), new MySqlParameter("@compId", dr["ComputerID"]) };

                    xBill.xAryOrderDetail = new List<SaleTable_OrderDetail>();
                    // The LEFT JOIN keeps lines that have no discount row, with NULL in the four
                    // discount columns. A line matched by more than one discount row comes back
                    // once per match.
                    DataTable dtLine = dbUtil.List("SELECT A.*, D.MemberDiscount, D.EachProductOtherDiscount, D.SalePrice, D.SaleVat FROM OrderDetail A "
                        + "LEFT JOIN OrderDiscountDetail D ON D.OrderDetailID=A.OrderDetailID AND D.TransactionID=A.TransactionID AND D.ComputerID=A.ComputerID "
                        + "WHERE A.TransactionID=@transId AND A.ComputerID=@compId ORDER BY A.OrderDetailID", conn, pBill);
                    foreach (DataRow drLine in dtLine.Rows)
                    {
                        SaleTable_OrderDetail xLine = new SaleTable_OrderDetail();
                        xLine.iOrderDetailID = int.Parse(drLine["OrderDetailID"].ToString());
                        xLine.iTransactionID = int.Parse(drLine["TransactionID"].ToString());
                        xLine.iComputerID = int.Parse(drLine["ComputerID"].ToString());
                        xLine.iShopID = iShopID;
                        xLine.iProductID = int.Parse(drLine["ProductID"].ToString());
                        xLine.iProductTypeID = int.Parse(drLine["ProductSetType"].ToString());
                        xLine.iSaleMode = int.Parse(drLine["SaleMode"].ToString());
                        xLine.fQty = decimal.Parse(drLine["Amount"].ToString());
                        xLine.fPricePerUnit = decimal.Parse(drLine["Price"].ToString());
                        xLine.fRetailPrice = decimal.Parse(drLine["RetailPrice"].ToString());
                        xLine.iStatusID = int.Parse(drLine["OrderStatusID"].ToString());
                        // A line without its discount row has no discount and sells at 0.
                        if (drLine["SalePrice"] != DBNull.Value && xLine.fQty != 0)
                        {
                            // SalePrice and EachProductOtherDiscount are divided by the quantity
                            // to give per-unit values. Example: SalePrice 150 with Amount 3 gives
                            // 50. A quantity of 0 skips the division, avoiding
                            // DivideByZeroException, and leaves both values at their defaults.
                            xLine.fSalePrice = decimal.Parse(drLine["SalePrice"].ToString()) / xLine.fQty;
                            xLine.fPriceDiscountAmount = decimal.Parse(drLine["EachProductOtherDiscount"].ToString()) / xLine.fQty;
                        }
                        if (drLine["SalePrice"] != DBNull.Value)
                        {
                            // VAT and member discount are copied as stored, without dividing by
                            // quantity, and are set even when the quantity is 0.
                            xLine.fTotalVatAmount = decimal.Parse(drLine["SaleVat"].ToString());
                            xLine.fMemberDiscountAmount = decimal.Parse(drLine["MemberDiscount"].ToString());
                        }
                        xBill.xAryOrderDetail.Add(xLine);
                    }

                    xBill.xAryPaymentDetail = new List<SaleTable_PaymentDetail>();
                    // Payments are read in PayDetailID order; a NULL in any parsed numeric column
                    // makes the whole read fail.
                    DataTable dtPay = dbUtil.List("SELECT * FROM PayDetail WHERE TransactionID=@transId AND ComputerID=@compId ORDER BY PayDetailID", conn, pBill);
                    foreach (DataRow drPay in dtPay.Rows)
                    {
                        SaleTable_PaymentDetail xPay = new SaleTable_PaymentDetail();
                        xPay.iPaymentDetailID = int.Parse(drPay["PayDetailID"].ToString());
                        xPay.iTransactionID = int.Parse(drPay["TransactionID"].ToString());
                        xPay.iComputerID = int.Parse(drPay["ComputerID"].ToString());
                        xPay.iShopID = iShopID;
                        xPay.iPayTypeID = int.Parse(drPay["PayTypeID"].ToString());
                        xPay.fPayAmount = decimal.Parse(drPay["Amount"].ToString());
                        xPay.szCreditCardNo = drPay["CreditCardNo"].ToString();
                        xPay.iExpireMonth = int.Parse(drPay["ExpireMonth"].ToString());
                        xPay.iExpireYear = int.Parse(drPay["ExpireYear"].ToString());
                        xPay.iBankNameID = int.Parse(drPay["BankName"].ToString());
                        xPay.iCreditCardType = int.Parse(drPay["CreditCardType"].ToString());
                        xPay.fPaymentVat = decimal.Parse(drPay["PaymentVat"].ToString());
                        xBill.xAryPaymentDetail.Add(xPay);
                    }
                    data.xArySaleTransaction.Add(xBill);
                }

                data.xAryCashInOutTransaction = new List<SaleData_CashInOutTransaction>();
                // Cash in/out documents are picked by CashOutDate, not by session.
                DataTable dtCash = dbUtil.List("SELECT * FROM CashInOutTransaction WHERE ShopID=@shopId AND ComputerID=@compId AND CashOutDate=@saleDate ORDER BY TransactionID", conn, pDay);
                foreach (DataRow dr in dtCash.Rows)
                {
                    SaleData_CashInOutTransaction xCash = new SaleData_CashInOutTransaction();
                    xCash.iTransID = int.Parse(dr["TransactionID"].ToString());
                    xCash.iCompID = int.Parse(dr["ComputerID"].ToString());
                    xCash.szUDDID = dr["UDID"].ToString();
                    xCash.szCashOutDate = dr["CashOutDate"] == DBNull.Value ? "" : Convert.ToDateTime(dr["CashOutDate"]).ToString("yyyy-MM-dd");
                    xCash.iStaffID = int.Parse(dr["StaffID"].ToString());
                    xCash.szCashOutDateTime = dr["CashOutDateTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["CashOutDateTime"]).ToString(POSFuncLib.szFmtDateTime);
                    xCash.iDocType = int.Parse(dr["DocType"].ToString());
                    xCash.iReceiptYear = int.Parse(dr["ReceiptYear"].ToString());
                    xCash.iReceiptMonth = int.Parse(dr["ReceiptMonth"].ToString());
                    xCash.iReceiptID = int.Parse(dr["ReceiptID"].ToString());
                    xCash.szReceiptNo = dr["ReceiptNo"].ToString();
                    xCash.iSessionID = int.Parse(dr["SessionID"].ToString());
                    xCash.fTotalPrice = decimal.Parse(dr["TotalPrice"].ToString());
                    xCash.iStatusID = int.Parse(dr["StatusID"].ToString());
                    xCash.iMovement = int.Parse(dr["Movement"].ToString());
                    xCash.szCashOutNote = dr["CashOutNote"].ToString();
                    xCash.iVoidStaffID = int.Parse(dr["VoidStaffID"].ToString());
                    xCash.szVoidReason = dr["VoidReason"].ToString();
                    xCash.szVoidDateTime = dr["VoidDateTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["VoidDateTime"]).ToString(POSFuncLib.szFmtDateTime);
                    xCash.xListCashInOutDetail = new List<SaleData_CashInOutDetail>();
                    // Detail lines are looked up by the already parsed IDs of the cash document,
                    // in OrderID order.
                    DataTable dtDetail = dbUtil.List("SELECT * FROM CashInOutDetail WHERE TransactionID=@transId AND ComputerID=@compId ORDER BY OrderID", conn,
                        new MySqlParameter("@transId", xCash.iTransID), new MySqlParameter("@compId", xCash.iCompID));
                    foreach (DataRow drDetail in dtDetail.Rows)
                    {
                        SaleData_CashInOutDetail xDetail = new SaleData_CashInOutDetail();
                        xDetail.iOrderID = int.Parse(drDetail["OrderID"].ToString());
                        xDetail.iProductID = int.Parse(drDetail["ProductID"].ToString());
                        xDetail.fCashOutPrice = decimal.Parse(drDetail["CashOutPrice"].ToString());
                        xDetail.iCashOutType = int.Parse(drDetail["CashOutType"].ToString());
                        xDetail.iStatusID = int.Parse(drDetail["StatusID"].ToString());
                        xCash.xListCashInOutDetail.Add(xDetail);
                    }
                    data.xAryCashInOutTransaction.Add(xCash);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error RetrieveSaleAllDataInOneDayFromDBToMPOSStructure : " + ex);
                szError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Stores stock documents with their lines (InventoryDocument, InventoryDocumentDetail). A
        /// document sent again replaces the stored one.
        /// </summary>
        public static bool InsertInventoryDocumentDataFromMPOSInToDB(CDBUtil dbUtil, MySqlConnection conn, List<POSData_InventoryDocument> listDocument, int iShopID, ref string szError)
        {
            try
            {
                // Each document is replaced on its own; a throw partway leaves the documents
                // before it stored and the failing one possibly deleted or half inserted.
                foreach (POSData_InventoryDocument xDocument in listDocument)
                {
                    POSData_Document xHeader = xDocument.xInvDocument;
                    // Both dates are converted before anything is deleted, so unparseable date
                    // text throws while the stored document is still intact.
                    object dtDocumentDate = Date(xHeader.szDocumentDate);
                    object dtUpdateDate = Date(xHeader.szUpdateDate);
                    MySqlParameter[] pDocument = new MySqlParameter[] { new MySqlParameter("@docId", xHeader.iDocumentID), new MySqlParameter("@shopId", iShopID) };
                    // Lines go first, then the header, both keyed by DocumentID and ShopID; the
                    // insert below then writes the document as sent, which is what makes a resend
                    // replace rather than duplicate.
                    dbUtil.sqlExecute("DELETE FROM InventoryDocumentDetail WHERE DocumentID=@docId AND ShopID=@shopId", conn, pDocument);
                    dbUtil.sqlExecute("DELETE FROM InventoryDocument WHERE DocumentID=@docId AND ShopID=@shopId", conn, pDocument);
                    dbUtil.sqlExecute("INSERT INTO InventoryDocument (DocumentID, ShopID, UDID, DocumentTypeID, DocumentYear, DocumentMonth, DocumentNo, DocumentDate, "
                        + "UpdateBy, UpdateDate, DocumentStatus, DocumentRemark) VALUES (@docId, @shopId, @udid, @typeId, @year, @month, @no, @date, @updateBy, @updateDate, @status, @remark)", conn,
                        new MySqlParameter("@docId", xHeader.iDocumentID), new MySqlParameter("@shopId", iShopID),
                        new MySqlParameter("@udid", xHeader.szUDID), new MySqlParameter("@typeId", xHeader.iDocumentTypeID),
                        new MySqlParameter("@year", xHeader.iDocumentYear), new MySqlParameter("@month", xHeader.iDocumentMonth), new MySqlParameter("@no", xHeader.iDocumentNo),
                        new MySqlParameter("@date", dtDocumentDate), new MySqlParameter("@updateBy", xHeader.iUpdateBy),
                        new MySqlParameter("@updateDate", dtUpdateDate), new MySqlParameter("@status", xHeader.iDocumentStatus),
                        new MySqlParameter("@remark", xHeader.szDocumentRemark));
                    // Lines are renumbered from 1 in list order, whatever numbering the device
                    // used. Example: three lines are stored as LineNo 1, 2 and 3.
                    int iLineNo = 0;
                    foreach (POSData_DocDetail xLine in xDocument.xAryInvDocDetail)
                    {
                        dbUtil.sqlExecute("INSERT INTO InventoryDocumentDetail (DocumentID, ShopID, LineNo, ProductID, ProductUnit, ProductAmount) "
                            + "VALUES (@docId, @shopId, @lineNo, @productId, @unit, @amount)", conn,
                            new MySqlParameter("@docId", xHeader.iDocumentID), new MySqlParameter("@shopId", iShopID),
                            new MySqlParameter("@lineNo", ++iLineNo), new MySqlParameter("@productId", xLine.iProductID),
                            new MySqlParameter("@unit", xLine.iProductUnit), new MySqlParameter("@amount", xLine.fProductAmount));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error InsertInventoryDocumentDataFromMPOSInToDB : " + ex);
                szError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The server's ID of a device session: the stored one for the same computer, day and open
        /// time, or a new one (the shop's highest plus 1).
        /// </summary>
        private static int StoreSession(CDBUtil dbUtil, MySqlConnection conn, SaleTable_Session xSession, int iShopID)
        {
            // A session is matched on shop, computer, session date and open time; the device's own
            // session ID plays no part in the match.
            MySqlParameter[] pSession = new MySqlParameter[] { new MySqlParameter("@shopId", iShopID), new MySqlParameter("@compId", xSession.iComputerID),
                new MySqlParameter("@sessionDate", Date(xSession.dtSessionDate)), new MySqlParameter("@openTime", Date(xSession.dtOpenSessionDateTime)) };
            // The null-safe operator <=> lets a session sent without an open time (NULL) match a
            // stored one that also has NULL; a plain = would never match NULL and would add the
            // session again on each resend.
            DataTable dtSession = dbUtil.List("SELECT SessionID FROM Session WHERE ProductLevelID=@shopId AND ComputerID=@compId AND SessionDate=@sessionDate "
                + "AND OpenSessionDateTime<=>@openTime", conn, pSession);
            // The first match is returned as is; its stored close time, amounts and staff are not
            // updated from what the device sent.
            if (dtSession.Rows.Count > 0) return int.Parse(dtSession.Rows[0]["SessionID"].ToString());

            // New IDs are numbered per shop: the shop's highest SessionID plus 1, or 1 for the
            // shop's first session through COALESCE. Example: highest 41 gives 42. Only @shopId of
            // the parameter set is used here.
            dtSession = dbUtil.List("SELECT COALESCE(MAX(SessionID), 0) + 1 FROM Session WHERE ProductLevelID=@shopId", conn, pSession);
            int iSessionID = int.Parse(dtSession.Rows[0][0].ToString());
            // SessionUpdateDate gets the server's local time, not a time from the device.
            dbUtil.sqlExecute("INSERT INTO Session (SessionID, ComputerID, OpenStaffID, CloseStaffID, OpenSessionDateTime, CloseSessionDateTime, SessionDate, OpenSessionAmount, "
                + "CloseSessionAmount, SessionUpdateDate, ProductLevelID, IsEndDaySession) VALUES (@sessionId, @compId, @openStaffId, @closeStaffId, @openTime, @closeTime, "
                + "@sessionDate, @openAmount, @closeAmount, @now, @shopId, @isEndDay)", conn,
                new MySqlParameter("@shopId", iShopID), new MySqlParameter("@compId", xSession.iComputerID),
                new MySqlParameter("@sessionDate", Date(xSession.dtSessionDate)), new MySqlParameter("@openTime", Date(xSession.dtOpenSessionDateTime)),
                new MySqlParameter("@sessionId", iSessionID), new MySqlParameter("@openStaffId", xSession.iOpenStaffID),
                new MySqlParameter("@closeStaffId", xSession.iCloseStaffID), new MySqlParameter("@closeTime", Date(xSession.dtCloseSessionDateTime)),
                new MySqlParameter("@openAmount", xSession.fOpenSessionAmount), new MySqlParameter("@closeAmount", xSession.fCloseSessionAmount),
                new MySqlParameter("@now", DateTime.Now), new MySqlParameter("@isEndDay", xSession.iIsEndDaySession));
            return iSessionID;
        }

        /// <summary>
        /// Writes one cash in/out document and its detail lines; the caller checks IsStored first
        /// and passes the server session ID in place of the device's.
        /// </summary>
        private static void StoreCashInOut(CDBUtil dbUtil, MySqlConnection conn, SaleData_CashInOutTransaction xCash, int iShopID, int iSessionID)
        {
            dbUtil.sqlExecute("INSERT INTO CashInOutTransaction (TransactionID, ComputerID, ShopID, UDID, CashOutDate, StaffID, CashOutDateTime, DocType, ReceiptYear, ReceiptMonth, "
                + "ReceiptID, ReceiptNo, SessionID, TotalPrice, StatusID, Movement, CashOutNote, VoidStaffID, VoidReason, VoidDateTime) VALUES (@transId, @compId, @shopId, @udid, "
                + "@date, @staffId, @dateTime, @docType, @year, @month, @receiptId, @receiptNo, @sessionId, @total, @statusId, @movement, @note, @voidStaffId, @voidReason, @voidTime)", conn,
                new MySqlParameter("@transId", xCash.iTransID), new MySqlParameter("@compId", xCash.iCompID),
                new MySqlParameter("@shopId", iShopID), new MySqlParameter("@udid", xCash.szUDDID), new MySqlParameter("@date", Date(xCash.szCashOutDate)),
                new MySqlParameter("@staffId", xCash.iStaffID), new MySqlParameter("@dateTime", Date(xCash.szCashOutDateTime)), new MySqlParameter("@docType", xCash.iDocType),
                new MySqlParameter("@year", xCash.iReceiptYear), new MySqlParameter("@month", xCash.iReceiptMonth), new MySqlParameter("@receiptId", xCash.iReceiptID),
                new MySqlParameter("@receiptNo", xCash.szReceiptNo), new MySqlParameter("@sessionId", iSessionID), new MySqlParameter("@total", xCash.fTotalPrice),
                new MySqlParameter("@statusId", xCash.iStatusID), new MySqlParameter("@movement", xCash.iMovement), new MySqlParameter("@note", xCash.szCashOutNote),
                new MySqlParameter("@voidStaffId", xCash.iVoidStaffID), new MySqlParameter("@voidReason", xCash.szVoidReason),
                new MySqlParameter("@voidTime", Date(xCash.szVoidDateTime)));
            // Detail lines keep the device's OrderID values and share the header's TransactionID
            // and ComputerID.
            foreach (SaleData_CashInOutDetail xDetail in xCash.xListCashInOutDetail)
            {
                dbUtil.sqlExecute("INSERT INTO CashInOutDetail (TransactionID, ComputerID, OrderID, ProductID, CashOutPrice, CashOutType, StatusID) "
                    + "VALUES (@transId, @compId, @orderId, @productId, @price, @type, @statusId)", conn,
                    new MySqlParameter("@transId", xCash.iTransID), new MySqlParameter("@compId", xCash.iCompID),
                    new MySqlParameter("@orderId", xDetail.iOrderID), new MySqlParameter("@productId", xDetail.iProductID),
                    new MySqlParameter("@price", xDetail.fCashOutPrice), new MySqlParameter("@type", xDetail.iCashOutType),
                    new MySqlParameter("@statusId", xDetail.iStatusID));
            }
        }

        /// <summary>
        /// Closes the sale day (SessionEndDayDetail.IsEndDay 1) with the device's day totals.
        /// </summary>
        private static void StoreEndDay(CDBUtil dbUtil, MySqlConnection conn, SaleTable_SessionEndDay xEndDay, int iShopID)
        {
            // The same parameters serve the lookup and the insert or update; there is at most one
            // end-day row per session date and shop as far as this code writes it.
            MySqlParameter[] pDay = new MySqlParameter[] { new MySqlParameter("@sessionDate", Date(xEndDay.dtSessionDate)), new MySqlParameter("@shopId", iShopID),
                new MySqlParameter("@endDayTime", Date(xEndDay.dtEndDayDateTime)), new MySqlParameter("@qty", xEndDay.iTotalQtyReceipt),
                new MySqlParameter("@amount", xEndDay.fTotalAmountReceipt) };
            // Inserts the row when the day has none, otherwise sets IsEndDay to 1 and overwrites
            // the totals. Example: a day closed with 10 receipts and sent again with 12 ends up
            // holding 12.
            if (dbUtil.List("SELECT IsEndDay FROM SessionEndDayDetail WHERE SessionDate=@sessionDate AND ProductLevelID=@shopId", conn, pDay).Rows.Count == 0)
                dbUtil.sqlExecute("INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID, IsEndDay, EndDayDateTime, TotalQtyReceipt, TotalAmountReceipt) "
                    + "VALUES (@sessionDate, @shopId, 1, @endDayTime, @qty, @amount)", conn, pDay);
            else
                dbUtil.sqlExecute("UPDATE SessionEndDayDetail SET IsEndDay=1, EndDayDateTime=@endDayTime, TotalQtyReceipt=@qty, TotalAmountReceipt=@amount "
                    + "WHERE SessionDate=@sessionDate AND ProductLevelID=@shopId", conn, pDay);
        }

        private static bool IsStored(CDBUtil dbUtil, MySqlConnection conn, string szTable, int iTransID, int iCompID)
        {
            // The table name is joined into the text; both callers pass a fixed table name, and
            // both tables are keyed by TransactionID and ComputerID.
            return dbUtil.List("SELECT TransactionID FROM " + szTable + " WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID)).Rows.Count > 0;
        }

        /// <summary>A device's date text ("yyyy-MM-dd HH:mm:ss" or "yyyy-MM-dd"); empty text is NULL.</summary>
        private static object Date(string szDate)
        {
            // Null and empty text both become NULL in the database.
            if (string.IsNullOrEmpty(szDate)) return DBNull.Value;
            // Invariant-culture parsing reads the device's fixed date formats whatever the
            // server's culture. Text it cannot parse throws FormatException, which reaches the
            // public method's catch and becomes false.
            return DateTime.Parse(szDate, CultureInfo.InvariantCulture);
        }
    }
}
