using System;
using System.Collections.Generic;
using WebService_mPOS;

namespace POSTypeClass
{
    /// <summary>
    /// Table states as TableNo.Status stores them. 3 is a paid table waiting to be cleared
    /// (TableNo.Status 3, freed again by WSiOrder_JSON_ClosePaidTable).
    /// </summary>
    public enum TableStatus
    {
        Available = 0,
        NotAvailable = 1,
        ChkBill = 2,
        WaitOrderForIns = 4,
        ChkBillInPOS2 = 5
    }

    /// <summary>
    /// One table as POSWebManageTransaction.GetTableList reports it, with the open bill it holds.
    /// dTableTime is the bill's open time (DateTime.MinValue for a table with no bill).
    /// </summary>
    public class Data_TableDetail
    {
        public int iTableID;
        public string szTableName;
        public int iZoneID;
        public string szZoneName;
        public int iCapacity;
        public TableStatus TableStatus;
        public DateTime dTableTime;
        public int iTransactionID;
        public int iComputerID;
        public int iNoCustomer;
    }

    /// <summary>
    /// The bill of a transaction as POSWebManageTransaction.GetTransactionDetailFromTransactionID
    /// computes it: the header with the totals of its live lines (xTransaction), the lines, then
    /// the service charge, the VAT and what is to be paid.
    /// </summary>
    public class Data_TransactionDetail
    {
        public int TransactionID;
        public int ComputerID;
        public int TableID;
        public int ShopID;
        public int TransactionStatusID;
        public int SaleMode;
        public int NoCustomer;
        public int MemberID;
        public POSTable_OrderTransaction xTransaction;
        public List<POSTable_OrderDetailInfo> xListOrderDetail;
        public decimal fServiceChargePercent;
        public decimal fServiceChargeAmount;
        public decimal fVatPercent;
        public decimal fVatAmount;
        public decimal fTotalPayAmount;
    }

    /// <summary>
    /// A bill with its lines summed by product name (DisplaySummaryOrderListByOrderName).
    /// </summary>
    public class Data_WebService_TransactionDetailAndDisplaySummaryOrder
    {
        public Data_TransactionDetail TransactionDetail;
        public List<Data_OrderDetail> DisplayOrderSummary;
    }

    /// <summary>
    /// An order line (OrderDetailID) and the amount of it to move.
    /// </summary>
    public class Data_OrderAndAmount
    {
        public int iOrderID;
        public decimal fAmount;
    }

    /// <summary>
    /// One printed line: text on the left, an amount on the right (may be empty), where the line
    /// sits (0 left, 1 centre) and whether it is bold.
    /// </summary>
    public class PrintDataListToPrinter_Data
    {
        public string szLeftText;
        public string szRightText;
        public int iAlignment;
        public bool bBold;
    }

    /// <summary>
    /// A promotion running now (PromotionPriceGroup) as a discount button.
    /// </summary>
    public class Data_DiscountButtonForMobilePOS
    {
        public int iPromotionID;
        public string szPromotionCode;
        public string szPromotionName;
        public string szButtonName;
    }

    /// <summary>
    /// An order line with its kitchen process state, and the order round it was sent in (1 for
    /// the bill's first order).
    /// </summary>
    public class Data_OrderAndProcessDetail : KDSData_OrderProcessInfo
    {
        public int iRoundNo;
    }

    /// <summary>
    /// What a table's barcode leads to: the table, its open bill (TransactionID 0 when it has
    /// none), the bill's lines with their kitchen state and the current order round.
    /// </summary>
    public class Data_TableBarCodeAndTransactionOrderDetail
    {
        public int iTableBarCodeID;
        public string szTableBarCode;
        public int iTableID;
        public string szTableName;
        public int iTransactionID;
        public int iComputerID;
        public int iCurrentRoundNo;
        public Data_TransactionDetail xTransactionDetail;
        public List<Data_OrderAndProcessDetail> xListOrderProcess;
    }
}
