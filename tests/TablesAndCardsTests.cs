/*
 * Integration tests that drive the mPOS web service through the shared `Service` helpers and then
 * check the database directly. The tests cover closing a table, saving cash tendered, merging and
 * splitting tables, and paying with stored-value cards. Each test passes its own shop number
 * (1210, 1220 and so on), and every table, product, promotion and card ID is derived from that
 * number, so the tests' rows do not clash in the shared tables. The helpers
 * `ShopWithPromotionBill`, `PromotionBill` and `Card` insert the rows that the service calls later
 * read and change.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// Closing a table, cash tendered, combining and splitting tables, prepaid and food-court cards.
    /// </summary>
    public class TablesAndCardsTests
    {
        /// <summary>
        /// An open shop with tables T1 to T3, T1 on bill 1: two lattes at 55 (discount allowed);
        /// promotions 10 % off (shop*10+1) and 5 off a latte (shop*10+2).
        /// </summary>
        internal static void ShopWithPromotionBill(int shop)
        {
            // IDs are the shop number times ten plus a small offset. For example, shop 1210 gives
            // tables 12101 to 12103, Latte product 12101 and price groups 12101 and 12102.
            int t = shop * 10;
            OpenShop(shop, "ShopType", "1", $@"INSERT INTO TableNo (TableID, ZoneID, TableName, TableNumber, Status) VALUES ({t + 1}, 0, 'T1', 1, 0), ({t + 2}, 0, 'T2', 2, 0), ({t + 3}, 0, 'T3', 3, 0);
                INSERT INTO Products (ProductID, ProductName, DiscountAllow) VALUES ({t + 1}, 'Latte', 1);
                INSERT INTO PromotionPriceGroup (PriceGroupID, ProductLevelID, PriceFromDate) VALUES ({t + 1}, {shop}, NOW() - INTERVAL 1 DAY), ({t + 2}, {shop}, NOW() - INTERVAL 1 DAY);
                INSERT INTO PromotionProductDiscount (PriceGroupID, ProductID, SaleMode, DiscountPercent, DiscountAmount, AmountOrPercent)
                  VALUES ({t + 1}, {t + 1}, 0, 10, 0, 1), ({t + 2}, {t + 1}, 1, 0, 5, 0);");
            // Bill 1 is opened on T1, table `t + 1`.
            PromotionBill(shop, t + 1, 1);
        }

        /// <summary>
        /// Opens bill `trans` on `table` and adds one ordered line: Latte `shop*10+1`, status 2,
        /// sale mode 1, amount 2 at 55. A discount-detail row goes with it, with every total at 110
        /// (2 × 55). The product ID only matches a Latte row once `ShopWithPromotionBill` has run
        /// for the same shop.
        /// </summary>
        internal static void PromotionBill(int shop, int table, int trans)
        {
            OpenBill(shop, table, trans, 2);
            Sql($@"INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderStatusID, SaleMode, Amount, Price, DiscountAllow)
                     VALUES (1, {trans}, {shop}, {shop * 10 + 1}, 2, 1, 2, 55, 1);
                   INSERT INTO OrderDiscountDetailFront (OrderDetailID, TransactionID, ComputerID, FoodID, SalePrice, TotalRetailPrice, TotalPrice)
                     VALUES (1, {trans}, {shop}, {shop * 10 + 1}, 110, 110, 110);");
        }

        /// <summary>
        /// Table 12101 holds bill 1 with a status-2 line, so the first close is expected to fail
        /// with -1 and the message below.
        /// </summary>
        [Fact]
        public void CloseTable_OnlyWithoutOrderedItems()
        {
            ShopWithPromotionBill(1210);
            JsonElement refused = Json("WSiOrder_JSON_CloseTable", ("iShopID", 1210), ("iComputerID", 1210), ("iStaffID", 1), ("iTableID", 12101), ("szDeviceCode", "TAB"));
            Assert.Equal(-1, refused.GetProperty("iResultID").GetInt32());
            Assert.Equal("This table has ordered items, it cannot be closed.", refused.GetProperty("szResultData").GetString());

            // Every order line of the shop is set to status 99, and after that the same close
            // request is expected to succeed.
            Sql("UPDATE OrderDetailFront SET OrderStatusID=99 WHERE ComputerID=1210;");
            Assert.Equal(0, Json("WSiOrder_JSON_CloseTable", ("iShopID", 1210), ("iComputerID", 1210), ("iStaffID", 1), ("iTableID", 12101), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            // The result packs three checks into one string: transaction rows, table-for-order
            // rows and the table's status. All three must come back as 0.
            Assert.Equal("0|0|0", Scalar("SELECT CONCAT_WS('|', (SELECT COUNT(*) FROM OrderTransactionFront WHERE ComputerID=1210), "
                + "(SELECT COUNT(*) FROM TableNoForOrder WHERE ComputerID=1210), (SELECT Status FROM TableNo WHERE TableID=12101))"));
        }

        /// <summary>
        /// The same transaction, 4 on computer 1220, is sent twice with different amounts. The test
        /// expects one stored row, not two.
        /// </summary>
        [Fact]
        public void CashTendered_InsertedThenUpdated()
        {
            // These are the parameters shared by both calls; each call appends its own
            // `fPayAmount`.
            var cash = new (string, object)[] { ("iShopID", 1220), ("iComputerID", 1220), ("iStaffID", 1), ("iDbTransID", 4), ("iDbCompID", 1220), ("szDeviceCode", "TAB") };
            Assert.Equal(0, Json("WSiOrder_JSON_SetPaymentCashDetail", cash.Append(("fPayAmount", 500m)).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Json("WSiOrder_JSON_SetPaymentCashDetail", cash.Append(("fPayAmount", 1000m)).ToArray()).GetProperty("iResultID").GetInt32());
            // The second amount, 1000, must replace the first, 500. The row count stays at 1 and
            // the stored value is returned with four decimals.
            Assert.Equal("1|1000.0000", Scalar("SELECT CONCAT_WS('|', COUNT(*), MAX(DefaultPayAmount)) FROM PayDetailDefaultPayAmount WHERE TransactionID=4 AND ComputerID=1220"));
        }

        [Fact]
        public void CombineTablesThenSplitThem()
        {
            // Bill 1 sits on table 12301 and bill 2 on table 12302. Table 12303 has no bill.
            ShopWithPromotionBill(1230);
            PromotionBill(1230, 12302, 2);
            // Table 12399 is not in the shop, so this merge request is expected to report it by
            // ID.
            JsonElement unknown = Json("WSiOrder_JSON_MergeMultiTable", ("iShopID", 1230), ("iComputerID", 1230), ("iStaffID", 1), ("iCurTableID", 12301),
                ("szListMergeTableID", "[12302,12399]"), ("szListReasonID", "[]"), ("szReasonMergeTable", "party"), ("szDeviceCode", "TAB"));
            Assert.Contains("TableID not found : 12399", unknown.GetProperty("szResultData").GetString());
            // Bill 2 must still hold its single line with detail ID 1, which shows the failed
            // merge moved nothing.
            Assert.Equal("1|1", Scalar("SELECT CONCAT_WS('|', COUNT(*), MAX(OrderDetailID)) FROM OrderDetailFront WHERE TransactionID=2 AND ComputerID=1230"));
            // This time 12302 and 12303 are merged into 12301, the table that holds bill 1.
            JsonElement merged = Json("WSiOrder_JSON_MergeMultiTable", ("iShopID", 1230), ("iComputerID", 1230), ("iStaffID", 1), ("iCurTableID", 12301),
                ("szListMergeTableID", "[12302,12303]"), ("szListReasonID", "[]"), ("szReasonMergeTable", "party"), ("szDeviceCode", "TAB"));
            Assert.Equal(0, merged.GetProperty("iResultID").GetInt32());
            // A local function that asks the service which tables belong to bill 1 and reads the
            // reply as an int array. It is called again after the split.
            int[] Tables() => JsonSerializer.Deserialize<int[]>(Call("WSiOrder_JSON_GetListTablesOfMergeTable", ("iShopID", 1230), ("iComputerID", 1230), ("iDbTransID", 1), ("iDbCompID", 1230), ("szDeviceCode", "TAB")));
            Assert.Equal(new[] { 12301, 12302, 12303 }, Tables());
            // Bill 1 now has two lines, its own and the one from bill 2. Bill 2's transaction row
            // is gone.
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=1230"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OrderTransactionFront WHERE TransactionID=2 AND ComputerID=1230"));
            // Every combined table leads to the one bill.
            Assert.Equal(2, Result("WSiOrder_JSON_ShowSummaryBillDetail", ("iShopID", 1230), ("iComputerID", 1230), ("iStaffID", 1), ("iTableID", 12303),
                ("szReason", ""), ("szDeviceCode", "TAB")).GetProperty("xListOrderDetail").GetArrayLength());

            // These split parameters are shared by both split calls, and each call adds its own
            // table list.
            var split = new (string, object)[] { ("iShopID", 1230), ("iComputerID", 1230), ("iStaffID", 1), ("iDbTransID", 1), ("iDbCompID", 1230), ("szListReasonID", ""),
                ("szReasonSplitTable", ""), ("szDeviceCode", "TAB") };
            // Table 12303 is split off, so it must leave the list and its status goes back to 0.
            Assert.Equal(0, Json("WSiOrder_JSON_SplitMultiTable", split.Append(("szListSplitTableID", "[12303]")).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(new[] { 12301, 12302 }, Tables());
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=12303")));
            // The bill's own table stays with it.
            Assert.Equal(-1, Json("WSiOrder_JSON_SplitMultiTable", split.Append(("szListSplitTableID", "[12301]")).ToArray()).GetProperty("iResultID").GetInt32());
        }

        /// <summary>Card C{shop} with a food-court transaction open today and 500 on it.</summary>
        static void Card(int shop)
        {
            // Creates a food-court transaction 1 dated today with UUID `U{shop}`, and links card
            // `C{shop}` (card ID `shop`) to it. A history row then loads 500 onto the card. The
            // history ID is the highest ID in the whole table plus one, or 1 when the table is
            // empty, so cards from several tests can share the table.
            Sql($@"INSERT INTO ProductLevel (ProductLevelID, ProductLevelName) VALUES ({shop}, 'Food court');
                   INSERT INTO FC_TransactionFront (TransactionID, ComputerID, TranStatus, SaleDate, TranUUID) VALUES (1, {shop}, 1, CURDATE(), 'U{shop}');
                   INSERT INTO FC_TranDetailFront (TransactionID, ComputerID, CardNo) VALUES (1, {shop}, 'C{shop}');
                   INSERT INTO FC_CardInfo (CardID, CardNo) VALUES ({shop}, 'C{shop}');
                   INSERT INTO FC_CardHistory (HistoryID, TranUUID, CardID, CardNo, TranAmount) SELECT COALESCE(MAX(HistoryID), 0) + 1, 'U{shop}', {shop}, 'C{shop}', 500 FROM FC_CardHistory;");
        }

        [Fact]
        public void PrepaidCard_BalanceAndPayment()
        {
            // Card C1240 starts with a balance of 500.
            Card(1240);
            JsonElement card = Result("WSiFoodCourt_JSON_GetBalanceAmountFromCardNo", ("iShopID", 1240), ("iComputerID", 1240), ("iStaffID", 1), ("szCardNo", "C1240"), ("szDeviceCode", "TAB"));
            Assert.Equal(500m, card.GetProperty("fBalanceAmount").GetDecimal());
            Assert.Equal(1240, card.GetProperty("iCardID").GetInt32());

            var pay = new (string, object)[] { ("iShopID", 1240), ("iComputerID", 1240), ("iStaffID", 1), ("szCardNo", "C1240"), ("szDeviceCode", "TAB") };
            // Paying 120 from 500 is expected to leave 380, and the call returns the new balance.
            Assert.Equal(380m, Result("WSiFoodCourt_JSON_PayAmountOfCardNo", pay.Append(("fPayAmount", 120m)).ToArray()).GetProperty("fBalanceAmount").GetDecimal());
            // The payment is logged as a negative history row: amount -120, previous balance 500,
            // document type 3.
            Assert.Equal("-120.0000|500.0000|3", Scalar("SELECT CONCAT_WS('|', TranAmount, PreviousBalance, DocType) FROM FC_CardHistory WHERE TranUUID='U1240' AND TranAmount<0"));

            // 400 is more than the remaining 380, so the payment is refused with this message.
            Assert.Equal("Not enough balance", Json("WSiFoodCourt_JSON_PayAmountOfCardNo", pay.Append(("fPayAmount", 400m)).ToArray()).GetProperty("szResultData").GetString());
            // An unknown card number is expected to give result -1.
            Assert.Equal(-1, Json("WSiFoodCourt_JSON_GetBalanceAmountFromCardNo", ("iShopID", 1240), ("iComputerID", 1240), ("iStaffID", 1), ("szCardNo", "NOPE"), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void FoodCourtCard_BalanceAndPayment()
        {
            // The FC calls return the balance as a four-decimal string in `szResultData` instead
            // of a numeric field.
            Card(1250);
            var card = new (string, object)[] { ("iShopID", 1250), ("iComputerID", 1250), ("iStaffID", 1), ("szCardNo", "C1250"), ("szDeviceCode", "TAB") };
            Assert.Equal("500.0000", Json("WSiFoodCourt_FC_GetBalanceAmountFromCardNo", card).GetProperty("szResultData").GetString());
            // Paying 50 from 500 is expected to leave 450.
            Assert.Equal("450.0000", Json("WSiFoodCourt_FC_PayAmountOfCardNo", card.Append(("fPayAmount", 50m)).ToArray()).GetProperty("szResultData").GetString());
            // 600 is more than the remaining 450, so the payment is refused.
            Assert.Equal("Not enough balance", Json("WSiFoodCourt_FC_PayAmountOfCardNo", card.Append(("fPayAmount", 600m)).ToArray()).GetProperty("szResultData").GetString());
        }
    }
}
