using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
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
            try
            {
                Dictionary<int, int> sessionIDs = new Dictionary<int, int>();
                foreach (SaleTable_Session xSession in saleTrans.xAryTableSession ?? new List<SaleTable_Session>())
                    sessionIDs[xSession.iSessionID] = StoreSession(dbUtil, conn, xSession, iShopID);

                foreach (IGrouping<int, SaleData_SaleTransaction> xSessionBills in (saleTrans.xArySaleTransaction ?? new List<SaleData_SaleTransaction>())
                    .Where(x => !IsStored(dbUtil, conn, "OrderTransaction", x.xOrderTransaction.iTransactionID, x.xOrderTransaction.iComputerID))
                    .GroupBy(x => x.xOrderTransaction.iSessionID))
                {
                    POSData_SaleTransaction xSessionSale = new POSData_SaleTransaction { xArySaleTransaction = xSessionBills.ToList() };
                    SaleTable_Session xSession = (saleTrans.xAryTableSession ?? new List<SaleTable_Session>()).FirstOrDefault(x => x.iSessionID == xSessionBills.Key);
                    if (!ClassLibOrderTrans.PerformEndDaySaleTransaction(xSessionSale, iShopID, xSessionBills.First().xOrderTransaction.iComputerID,
                        xSession == null ? 0 : xSession.iCloseStaffID, ref szError))
                        return false;

                    int iSessionID;
                    sessionIDs.TryGetValue(xSessionBills.Key, out iSessionID);
                    foreach (SaleData_SaleTransaction xBill in xSessionBills)
                    {
                        dbUtil.sqlExecute("UPDATE OrderTransaction SET SessionID=@sessionId WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                            new MySqlParameter("@sessionId", iSessionID), new MySqlParameter("@transId", xBill.xOrderTransaction.iTransactionID),
                            new MySqlParameter("@compId", xBill.xOrderTransaction.iComputerID));
                    }
                }

                foreach (SaleData_CashInOutTransaction xCash in saleTrans.xAryCashInOutTransaction ?? new List<SaleData_CashInOutTransaction>())
                {
                    if (IsStored(dbUtil, conn, "CashInOutTransaction", xCash.iTransID, xCash.iCompID)) continue;
                    int iSessionID;
                    sessionIDs.TryGetValue(xCash.iSessionID, out iSessionID);
                    StoreCashInOut(dbUtil, conn, xCash, iShopID, iSessionID);
                }

                if (bEndDay && saleTrans.xTableSessionEndDay != null) StoreEndDay(dbUtil, conn, saleTrans.xTableSessionEndDay, iShopID);
                return true;
            }
            catch (Exception ex)
            {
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
                MySqlParameter[] Day() => new[] { new MySqlParameter("@shopId", iShopID), new MySqlParameter("@compId", iComputerID), new MySqlParameter("@saleDate", dtSaleDate.Date) };
                data = new POSData_EndDaySaleTransaction();

                data.xAryTableSession = new List<SaleTable_Session>();
                foreach (DataRow dr in dbUtil.List("SELECT * FROM Session WHERE ProductLevelID=@shopId AND ComputerID=@compId AND SessionDate=@saleDate ORDER BY SessionID", conn, Day()).Rows)
                {
                    data.xAryTableSession.Add(new SaleTable_Session
                    {
                        iSessionID = Int(dr["SessionID"]), iComputerID = Int(dr["ComputerID"]), iShopID = iShopID,
                        dtSessionDate = Text(dr["SessionDate"], "yyyy-MM-dd"), dtOpenSessionDateTime = Text(dr["OpenSessionDateTime"]), dtCloseSessionDateTime = Text(dr["CloseSessionDateTime"]),
                        fOpenSessionAmount = Dec(dr["OpenSessionAmount"]), fCloseSessionAmount = Dec(dr["CloseSessionAmount"]),
                        iOpenStaffID = Int(dr["OpenStaffID"]), iCloseStaffID = Int(dr["CloseStaffID"]), iIsEndDaySession = Int(dr["IsEndDaySession"])
                    });
                }

                DataTable dtEndDay = dbUtil.List("SELECT * FROM SessionEndDayDetail WHERE ProductLevelID=@shopId AND SessionDate=@saleDate", conn, Day());
                if (dtEndDay.Rows.Count > 0)
                {
                    data.xTableSessionEndDay = new SaleTable_SessionEndDay
                    {
                        dtSessionDate = Text(dtEndDay.Rows[0]["SessionDate"], "yyyy-MM-dd"), dtEndDayDateTime = Text(dtEndDay.Rows[0]["EndDayDateTime"]),
                        iTotalQtyReceipt = Int(dtEndDay.Rows[0]["TotalQtyReceipt"]), fTotalAmountReceipt = Dec(dtEndDay.Rows[0]["TotalAmountReceipt"])
                    };
                }

                data.xArySaleTransaction = new List<SaleData_SaleTransaction>();
                foreach (DataRow dr in dbUtil.List("SELECT * FROM OrderTransaction WHERE ShopID=@shopId AND ComputerID=@compId AND SaleDate=@saleDate ORDER BY TransactionID", conn, Day()).Rows)
                {
                    SaleData_SaleTransaction xBill = new SaleData_SaleTransaction();
                    xBill.xOrderTransaction = new SaleTable_OrderTransaction
                    {
                        iTransactionID = Int(dr["TransactionID"]), iComputerID = Int(dr["ComputerID"]), iShopID = iShopID, iOpenStaffID = Int(dr["OpenStaffID"]),
                        dtOpenTime = Text(dr["OpenTime"]), dtCloseTime = Text(dr["PaidTime"]), iSaleMode = Int(dr["SaleMode"]), szQueueName = dr["QueueName"].ToString(),
                        iNoCust = Int(dr["NoCustomer"]), iDocType = Int(dr["DocType"]), iTransactionStatusID = Int(dr["TransactionStatusID"]),
                        iReceiptYear = Int(dr["ReceiptYear"]), iReceiptMonth = Int(dr["ReceiptMonth"]), iReceiptID = Int(dr["ReceiptID"]),
                        dtSaleDate = Text(dr["SaleDate"], "yyyy-MM-dd"), fTransVAT = Dec(dr["TransactionVat"]), fServiceCharge = Dec(dr["ServiceCharge"]),
                        fServiceChargeVAT = Dec(dr["ServiceChargeVat"]), fTransactionVatable = Dec(dr["TransactionVatable"]), fVatPercent = Dec(dr["VatPercent"]),
                        fServiceChargePercent = Dec(dr["ServiceChargePercent"]), iIsCalcServiceCharge = Int(dr["IsCalculateServiceCharge"]), iSessionID = Int(dr["SessionID"]),
                        iVoidStaffID = Int(dr["VoidStaffID"]), szVoidReason = dr["VoidReason"].ToString(), dtVoidTime = Text(dr["VoidTime"]),
                        iMemberID = Int(dr["MemberDiscountID"]), szTransactionNote = dr["TransactionNote"].ToString()
                    };
                    MySqlParameter[] Bill() => new[] { new MySqlParameter("@transId", dr["TransactionID"]), new MySqlParameter("@compId", dr["ComputerID"]) };

                    xBill.xAryOrderDetail = new List<SaleTable_OrderDetail>();
                    foreach (DataRow drLine in dbUtil.List("SELECT A.*, D.MemberDiscount, D.EachProductOtherDiscount, D.SalePrice, D.SaleVat FROM OrderDetail A "
                        + "LEFT JOIN OrderDiscountDetail D ON D.OrderDetailID=A.OrderDetailID AND D.TransactionID=A.TransactionID AND D.ComputerID=A.ComputerID "
                        + "WHERE A.TransactionID=@transId AND A.ComputerID=@compId ORDER BY A.OrderDetailID", conn, Bill()).Rows)
                    {
                        decimal fQty = Dec(drLine["Amount"]);
                        xBill.xAryOrderDetail.Add(new SaleTable_OrderDetail
                        {
                            iOrderDetailID = Int(drLine["OrderDetailID"]), iTransactionID = Int(drLine["TransactionID"]), iComputerID = Int(drLine["ComputerID"]), iShopID = iShopID,
                            iProductID = Int(drLine["ProductID"]), iProductTypeID = Int(drLine["ProductSetType"]), iSaleMode = Int(drLine["SaleMode"]), fQty = fQty,
                            fPricePerUnit = Dec(drLine["Price"]), fRetailPrice = Dec(drLine["RetailPrice"]), iStatusID = Int(drLine["OrderStatusID"]),
                            fSalePrice = fQty == 0 ? 0 : Dec(drLine["SalePrice"]) / fQty, fTotalVatAmount = Dec(drLine["SaleVat"]),
                            fMemberDiscountAmount = Dec(drLine["MemberDiscount"]), fPriceDiscountAmount = fQty == 0 ? 0 : Dec(drLine["EachProductOtherDiscount"]) / fQty
                        });
                    }

                    xBill.xAryPaymentDetail = new List<SaleTable_PaymentDetail>();
                    foreach (DataRow drPay in dbUtil.List("SELECT * FROM PayDetail WHERE TransactionID=@transId AND ComputerID=@compId ORDER BY PayDetailID", conn, Bill()).Rows)
                    {
                        xBill.xAryPaymentDetail.Add(new SaleTable_PaymentDetail
                        {
                            iPaymentDetailID = Int(drPay["PayDetailID"]), iTransactionID = Int(drPay["TransactionID"]), iComputerID = Int(drPay["ComputerID"]), iShopID = iShopID,
                            iPayTypeID = Int(drPay["PayTypeID"]), fPayAmount = Dec(drPay["Amount"]), szCreditCardNo = drPay["CreditCardNo"].ToString(),
                            iExpireMonth = Int(drPay["ExpireMonth"]), iExpireYear = Int(drPay["ExpireYear"]), iBankNameID = Int(drPay["BankName"]),
                            iCreditCardType = Int(drPay["CreditCardType"]), fPaymentVat = Dec(drPay["PaymentVat"])
                        });
                    }
                    data.xArySaleTransaction.Add(xBill);
                }

                data.xAryCashInOutTransaction = new List<SaleData_CashInOutTransaction>();
                foreach (DataRow dr in dbUtil.List("SELECT * FROM CashInOutTransaction WHERE ShopID=@shopId AND ComputerID=@compId AND CashOutDate=@saleDate ORDER BY TransactionID", conn, Day()).Rows)
                {
                    SaleData_CashInOutTransaction xCash = new SaleData_CashInOutTransaction
                    {
                        iTransID = Int(dr["TransactionID"]), iCompID = Int(dr["ComputerID"]), szUDDID = dr["UDID"].ToString(), szCashOutDate = Text(dr["CashOutDate"], "yyyy-MM-dd"), iStaffID = Int(dr["StaffID"]),
                        szCashOutDateTime = Text(dr["CashOutDateTime"]), iDocType = Int(dr["DocType"]), iReceiptYear = Int(dr["ReceiptYear"]), iReceiptMonth = Int(dr["ReceiptMonth"]),
                        iReceiptID = Int(dr["ReceiptID"]), szReceiptNo = dr["ReceiptNo"].ToString(), iSessionID = Int(dr["SessionID"]), fTotalPrice = Dec(dr["TotalPrice"]),
                        iStatusID = Int(dr["StatusID"]), iMovement = Int(dr["Movement"]), szCashOutNote = dr["CashOutNote"].ToString(), iVoidStaffID = Int(dr["VoidStaffID"]),
                        szVoidReason = dr["VoidReason"].ToString(), szVoidDateTime = Text(dr["VoidDateTime"]), xListCashInOutDetail = new List<SaleData_CashInOutDetail>()
                    };
                    foreach (DataRow drDetail in dbUtil.List("SELECT * FROM CashInOutDetail WHERE TransactionID=@transId AND ComputerID=@compId ORDER BY OrderID", conn,
                        new MySqlParameter("@transId", xCash.iTransID), new MySqlParameter("@compId", xCash.iCompID)).Rows)
                    {
                        xCash.xListCashInOutDetail.Add(new SaleData_CashInOutDetail
                        {
                            iOrderID = Int(drDetail["OrderID"]), iProductID = Int(drDetail["ProductID"]), fCashOutPrice = Dec(drDetail["CashOutPrice"]),
                            iCashOutType = Int(drDetail["CashOutType"]), iStatusID = Int(drDetail["StatusID"])
                        });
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
                foreach (POSData_InventoryDocument xDocument in listDocument)
                {
                    POSData_Document xHeader = xDocument.xInvDocument;
                    MySqlParameter[] Key() => new[] { new MySqlParameter("@docId", xHeader.iDocumentID), new MySqlParameter("@shopId", iShopID) };
                    dbUtil.sqlExecute("DELETE FROM InventoryDocumentDetail WHERE DocumentID=@docId AND ShopID=@shopId", conn, Key());
                    dbUtil.sqlExecute("DELETE FROM InventoryDocument WHERE DocumentID=@docId AND ShopID=@shopId", conn, Key());
                    dbUtil.sqlExecute("INSERT INTO InventoryDocument (DocumentID, ShopID, UDID, DocumentTypeID, DocumentYear, DocumentMonth, DocumentNo, DocumentDate, "
                        + "UpdateBy, UpdateDate, DocumentStatus, DocumentRemark) VALUES (@docId, @shopId, @udid, @typeId, @year, @month, @no, @date, @updateBy, @updateDate, @status, @remark)", conn,
                        Key().Concat(new[] { new MySqlParameter("@udid", xHeader.szUDID), new MySqlParameter("@typeId", xHeader.iDocumentTypeID),
                            new MySqlParameter("@year", xHeader.iDocumentYear), new MySqlParameter("@month", xHeader.iDocumentMonth), new MySqlParameter("@no", xHeader.iDocumentNo),
                            new MySqlParameter("@date", Date(xHeader.szDocumentDate)), new MySqlParameter("@updateBy", xHeader.iUpdateBy),
                            new MySqlParameter("@updateDate", Date(xHeader.szUpdateDate)), new MySqlParameter("@status", xHeader.iDocumentStatus),
                            new MySqlParameter("@remark", xHeader.szDocumentRemark) }).ToArray());
                    int iLineNo = 0;
                    foreach (POSData_DocDetail xLine in xDocument.xAryInvDocDetail ?? new List<POSData_DocDetail>())
                    {
                        dbUtil.sqlExecute("INSERT INTO InventoryDocumentDetail (DocumentID, ShopID, LineNo, ProductID, ProductUnit, ProductAmount) "
                            + "VALUES (@docId, @shopId, @lineNo, @productId, @unit, @amount)", conn,
                            Key().Concat(new[] { new MySqlParameter("@lineNo", ++iLineNo), new MySqlParameter("@productId", xLine.iProductID),
                                new MySqlParameter("@unit", xLine.iProductUnit), new MySqlParameter("@amount", xLine.fProductAmount) }).ToArray());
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
            MySqlParameter[] Key() => new[] { new MySqlParameter("@shopId", iShopID), new MySqlParameter("@compId", xSession.iComputerID),
                new MySqlParameter("@sessionDate", Date(xSession.dtSessionDate)), new MySqlParameter("@openTime", Date(xSession.dtOpenSessionDateTime)) };
            DataTable dtSession = dbUtil.List("SELECT SessionID FROM Session WHERE ProductLevelID=@shopId AND ComputerID=@compId AND SessionDate=@sessionDate "
                + "AND OpenSessionDateTime<=>@openTime", conn, Key());
            if (dtSession.Rows.Count > 0) return Int(dtSession.Rows[0][0]);

            int iSessionID = Convert.ToInt32(dbUtil.List("SELECT COALESCE(MAX(SessionID), 0) + 1 FROM Session WHERE ProductLevelID=@shopId", conn, Key()).Rows[0][0]);
            dbUtil.sqlExecute("INSERT INTO Session (SessionID, ComputerID, OpenStaffID, CloseStaffID, OpenSessionDateTime, CloseSessionDateTime, SessionDate, OpenSessionAmount, "
                + "CloseSessionAmount, SessionUpdateDate, ProductLevelID, IsEndDaySession) VALUES (@sessionId, @compId, @openStaffId, @closeStaffId, @openTime, @closeTime, "
                + "@sessionDate, @openAmount, @closeAmount, @now, @shopId, @isEndDay)", conn,
                Key().Concat(new[] { new MySqlParameter("@sessionId", iSessionID), new MySqlParameter("@openStaffId", xSession.iOpenStaffID),
                    new MySqlParameter("@closeStaffId", xSession.iCloseStaffID), new MySqlParameter("@closeTime", Date(xSession.dtCloseSessionDateTime)),
                    new MySqlParameter("@openAmount", xSession.fOpenSessionAmount), new MySqlParameter("@closeAmount", xSession.fCloseSessionAmount),
                    new MySqlParameter("@now", DateTime.Now), new MySqlParameter("@isEndDay", xSession.iIsEndDaySession) }).ToArray());
            return iSessionID;
        }

        private static void StoreCashInOut(CDBUtil dbUtil, MySqlConnection conn, SaleData_CashInOutTransaction xCash, int iShopID, int iSessionID)
        {
            MySqlParameter[] Key() => new[] { new MySqlParameter("@transId", xCash.iTransID), new MySqlParameter("@compId", xCash.iCompID) };
            dbUtil.sqlExecute("INSERT INTO CashInOutTransaction (TransactionID, ComputerID, ShopID, UDID, CashOutDate, StaffID, CashOutDateTime, DocType, ReceiptYear, ReceiptMonth, "
                + "ReceiptID, ReceiptNo, SessionID, TotalPrice, StatusID, Movement, CashOutNote, VoidStaffID, VoidReason, VoidDateTime) VALUES (@transId, @compId, @shopId, @udid, "
                + "@date, @staffId, @dateTime, @docType, @year, @month, @receiptId, @receiptNo, @sessionId, @total, @statusId, @movement, @note, @voidStaffId, @voidReason, @voidTime)", conn,
                Key().Concat(new[] { new MySqlParameter("@shopId", iShopID), new MySqlParameter("@udid", xCash.szUDDID), new MySqlParameter("@date", Date(xCash.szCashOutDate)),
                    new MySqlParameter("@staffId", xCash.iStaffID), new MySqlParameter("@dateTime", Date(xCash.szCashOutDateTime)), new MySqlParameter("@docType", xCash.iDocType),
                    new MySqlParameter("@year", xCash.iReceiptYear), new MySqlParameter("@month", xCash.iReceiptMonth), new MySqlParameter("@receiptId", xCash.iReceiptID),
                    new MySqlParameter("@receiptNo", xCash.szReceiptNo), new MySqlParameter("@sessionId", iSessionID), new MySqlParameter("@total", xCash.fTotalPrice),
                    new MySqlParameter("@statusId", xCash.iStatusID), new MySqlParameter("@movement", xCash.iMovement), new MySqlParameter("@note", xCash.szCashOutNote),
                    new MySqlParameter("@voidStaffId", xCash.iVoidStaffID), new MySqlParameter("@voidReason", xCash.szVoidReason),
                    new MySqlParameter("@voidTime", Date(xCash.szVoidDateTime)) }).ToArray());
            foreach (SaleData_CashInOutDetail xDetail in xCash.xListCashInOutDetail ?? new List<SaleData_CashInOutDetail>())
            {
                dbUtil.sqlExecute("INSERT INTO CashInOutDetail (TransactionID, ComputerID, OrderID, ProductID, CashOutPrice, CashOutType, StatusID) "
                    + "VALUES (@transId, @compId, @orderId, @productId, @price, @type, @statusId)", conn,
                    Key().Concat(new[] { new MySqlParameter("@orderId", xDetail.iOrderID), new MySqlParameter("@productId", xDetail.iProductID),
                        new MySqlParameter("@price", xDetail.fCashOutPrice), new MySqlParameter("@type", xDetail.iCashOutType),
                        new MySqlParameter("@statusId", xDetail.iStatusID) }).ToArray());
            }
        }

        /// <summary>
        /// Closes the sale day (SessionEndDayDetail.IsEndDay 1) with the device's day totals.
        /// </summary>
        private static void StoreEndDay(CDBUtil dbUtil, MySqlConnection conn, SaleTable_SessionEndDay xEndDay, int iShopID)
        {
            MySqlParameter[] Day() => new[] { new MySqlParameter("@sessionDate", Date(xEndDay.dtSessionDate)), new MySqlParameter("@shopId", iShopID),
                new MySqlParameter("@endDayTime", Date(xEndDay.dtEndDayDateTime)), new MySqlParameter("@qty", xEndDay.iTotalQtyReceipt),
                new MySqlParameter("@amount", xEndDay.fTotalAmountReceipt) };
            if (dbUtil.List("SELECT IsEndDay FROM SessionEndDayDetail WHERE SessionDate=@sessionDate AND ProductLevelID=@shopId", conn, Day()).Rows.Count == 0)
                dbUtil.sqlExecute("INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID, IsEndDay, EndDayDateTime, TotalQtyReceipt, TotalAmountReceipt) "
                    + "VALUES (@sessionDate, @shopId, 1, @endDayTime, @qty, @amount)", conn, Day());
            else
                dbUtil.sqlExecute("UPDATE SessionEndDayDetail SET IsEndDay=1, EndDayDateTime=@endDayTime, TotalQtyReceipt=@qty, TotalAmountReceipt=@amount "
                    + "WHERE SessionDate=@sessionDate AND ProductLevelID=@shopId", conn, Day());
        }

        private static bool IsStored(CDBUtil dbUtil, MySqlConnection conn, string szTable, int iTransID, int iCompID)
        {
            return dbUtil.List("SELECT TransactionID FROM " + szTable + " WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID)).Rows.Count > 0;
        }

        /// <summary>A device's date text ("yyyy-MM-dd HH:mm:ss" or "yyyy-MM-dd"); empty text is NULL.</summary>
        private static object Date(string szDate)
        {
            return string.IsNullOrEmpty(szDate) ? (object)DBNull.Value : DateTime.Parse(szDate, CultureInfo.InvariantCulture);
        }

        private static string Text(object oDate, string szFormat = "yyyy-MM-dd HH:mm:ss")
        {
            return oDate == DBNull.Value ? "" : Convert.ToDateTime(oDate).ToString(szFormat, CultureInfo.InvariantCulture);
        }

        private static int Int(object oValue)
        {
            return oValue == DBNull.Value ? 0 : Convert.ToInt32(oValue);
        }

        private static decimal Dec(object oValue)
        {
            return oValue == DBNull.Value ? 0 : Convert.ToDecimal(oValue);
        }
    }
}
