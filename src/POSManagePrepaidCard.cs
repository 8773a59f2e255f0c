using System;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;
using WebService_mPOS;

namespace POSPrepaidCardModule
{
    /// <summary>
    /// A prepaid card as POSManagePrepaidCard finds it: its open food-court transaction
    /// (FC_TransactionFront with TranStatus 1, the latest sale date) and the balance of its history.
    /// </summary>
    public class Data_PrepaidCardInfo
    {
        public string szCardNo;
        public int iCardID;
        public string szTranUUID;
        public int iTransactionID;
        public int iComputerID;
        public string szSaleDate;
        public decimal fBalanceAmount;
    }

    /// <summary>
    /// Prepaid cards on the food-court card data (FC_TransactionFront, FC_TranDetailFront,
    /// FC_CardHistory, FC_CardInfo), with the balance that ClassLibPOS.GetBalaceAmountFromCardNo
    /// computes.
    /// </summary>
    public class POSManagePrepaidCard
    {
        /// <summary>
        /// False, with the reason, for a card with no open transaction.
        /// </summary>
        public static bool SearchCardInfoFromCardNo(CDBUtil dbUtil, MySqlConnection conn, string szCardNo, ref Data_PrepaidCardInfo info, ref string szMessage)
        {
            DataTable dtCard = dbUtil.List("SELECT A.TransactionID, A.ComputerID, A.SaleDate, A.TranUUID, C.CardID FROM FC_TransactionFront A "
                + "JOIN FC_TranDetailFront B ON A.TransactionID=B.TransactionID AND A.ComputerID=B.ComputerID LEFT JOIN FC_CardInfo C ON C.CardNo=B.CardNo "
                + "WHERE A.TranStatus=1 AND B.CardNo=@cardNo ORDER BY A.SaleDate DESC", conn, new MySqlParameter("@cardNo", szCardNo));
            if (dtCard.Rows.Count == 0)
            {
                szMessage = "Card not found : " + szCardNo;
                return false;
            }

            DataRow dr = dtCard.Rows[0];
            DateTime dtSaleDate = Convert.ToDateTime(dr["SaleDate"].ToString());
            info = new Data_PrepaidCardInfo();
            info.szCardNo = szCardNo;
            info.iCardID = dr["CardID"] == DBNull.Value ? 0 : int.Parse(dr["CardID"].ToString());
            info.szTranUUID = dr["TranUUID"].ToString();
            info.iTransactionID = int.Parse(dr["TransactionID"].ToString());
            info.iComputerID = int.Parse(dr["ComputerID"].ToString());
            info.szSaleDate = dtSaleDate.ToString("yyyy-MM-dd");
            info.fBalanceAmount = ClassLibPOS.GetBalaceAmountFromCardNo(conn, dbUtil, szCardNo, dtSaleDate);
            return true;
        }

        /// <summary>
        /// Takes fPayAmount off the card: a FC_CardHistory row of -fPayAmount (DocType 3, a
        /// payment), as the food-court payment writes it. An unknown card, an amount of 0 or less
        /// or one above the balance is refused.
        /// </summary>
        public static bool PayAmountFromPrepaidCard(CDBUtil dbUtil, MySqlConnection conn, string szCardNo, decimal fPayAmount, int iComputerID, int iShopID, int iStaffID,
            ref Data_PrepaidCardInfo info, ref string szMessage)
        {
            if (!SearchCardInfoFromCardNo(dbUtil, conn, szCardNo, ref info, ref szMessage)) return false;
            if (fPayAmount <= 0)
            {
                szMessage = "Invalid pay amount";
                return false;
            }
            if (fPayAmount > info.fBalanceAmount)
            {
                szMessage = "Not enough balance";
                return false;
            }

            dbUtil.sqlExecute("INSERT INTO FC_CardHistory (HistoryID, TranUUID, CardID, CardNo, TransactionID, ComputerID, ShopID, SaleDate, ReceiptNo, PreviousBalance, TranAmount, "
                + "DocType, StaffID, InsertDate) SELECT COALESCE(MAX(HistoryID), 0) + 1, @tranUUID, @cardId, @cardNo, 0, @compId, @shopId, @saleDate, '', @balance, @amount, 3, @staffId, @now "
                + "FROM FC_CardHistory", conn,
                new MySqlParameter("@tranUUID", info.szTranUUID), new MySqlParameter("@cardId", info.iCardID), new MySqlParameter("@cardNo", szCardNo),
                new MySqlParameter("@compId", iComputerID), new MySqlParameter("@shopId", iShopID), new MySqlParameter("@saleDate", info.szSaleDate),
                new MySqlParameter("@balance", info.fBalanceAmount), new MySqlParameter("@amount", -fPayAmount), new MySqlParameter("@staffId", iStaffID),
                new MySqlParameter("@now", DateTime.Now));
            info.fBalanceAmount -= fPayAmount;
            return true;
        }
    }
}
