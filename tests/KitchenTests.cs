/*
 * Covers the kitchen-facing calls: per-table line lists with process state and waiting minutes,
 * toggling a checker status, round-by-round lists, a reprint message to the print server and the
 * takeaway pickup board. ShopWithTwoRounds seeds one bill whose two lines each point at their own
 * OrderProcessDetailFront row. FirstTable builds the usual shop, computer, staff and table
 * arguments, and PaymentAndBarcodeTests reuses both. Tests compare returned fields with the seeded
 * times and read the database back.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;
using static WebService_mPOS.Tests.BillAndTableTests;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// Kitchen progress: a table's lines with their kitchen state, the checker status, the rounds
    /// of a bill, reprints to the kitchen and the takeaway pickup board.
    /// </summary>
    public class KitchenTests
    {
        /// <summary>
        /// An open shop with T1 (barcode "TB-shop") on bill 1, ordered in two rounds: two lattes
        /// at 55 twenty minutes ago (kitchen finished), a cake at 40 five minutes ago (waiting).
        /// </summary>
        internal static void ShopWithTwoRounds(int shop)
        {
            // Every ID derives from the shop number: for shop 1430 the table is 14301 and the
            // products 14301 and 14302, and each line's ProcessID equals its product ID, so the
            // latte's process is 14301 and the cake's 14302.
            int t = shop * 10;
            OpenShop(shop, "ShopType", "1", $@"INSERT INTO TableNo (TableID, ZoneID, TableName, Status) VALUES ({t + 1}, 0, 'T1', 1);
                INSERT INTO TableBarCode (TableBarCodeID, BarCode, TableID, ShopID) VALUES ({shop}, 'TB-{shop}', {t + 1}, {shop});
                INSERT INTO Products (ProductID, ProductName) VALUES ({t + 1}, 'Latte'), ({t + 2}, 'Cake');");
            OpenBill(shop, t + 1, 1, 2);
            // The latte round was finished ten minutes after it was sent, status 1, while the cake
            // round has no finish time and status 0; the discount rows carry 2 x 55 = 110 and 40.
            Sql($@"INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderStatusID, SaleMode, Amount, Price, ProcessID, SubmitOrderDateTime)
                     VALUES (1, 1, {shop}, {t + 1}, 2, 1, 2, 55, {t + 1}, NOW() - INTERVAL 20 MINUTE), (2, 1, {shop}, {t + 2}, 2, 1, 1, 40, {t + 2}, NOW() - INTERVAL 5 MINUTE);
                   INSERT INTO OrderDiscountDetailFront (OrderDetailID, TransactionID, ComputerID, FoodID, SalePrice, TotalRetailPrice, TotalPrice)
                     VALUES (1, 1, {shop}, {t + 1}, 110, 110, 110), (2, 1, {shop}, {t + 2}, 40, 40, 40);
                   INSERT INTO OrderProcessDetailFront (ProcessID, SubmitOrderDateTime, FinishDateTime, ProcessStatusID)
                     VALUES ({t + 1}, NOW() - INTERVAL 20 MINUTE, NOW() - INTERVAL 10 MINUTE, 1), ({t + 2}, NOW() - INTERVAL 5 MINUTE, NULL, 0);");
        }

        /// <summary>
        /// Staff 7 and the shop's first table are fixed; extra pairs such as a device code or
        /// printer name go after the four base arguments.
        /// </summary>
        internal static (string, object)[] FirstTable(int shop, params (string, object)[] more) =>
            new (string, object)[] { ("iShopID", shop), ("iComputerID", shop), ("iStaffID", 7), ("iTableID", shop * 10 + 1) }.Concat(more).ToArray();

        [Fact]
        public void KitchenProgress_ListAndSetTheCheckerStatus()
        {
            ShopWithVatBill(850);
            Sql("INSERT INTO OrderProcessDetailFront (ProcessID, SubmitOrderDateTime) VALUES (101, NOW() - INTERVAL 12 MINUTE);");

            // The first line is tied to process 101, seeded twelve minutes ago, so it reads as
            // sent to the kitchen with a 12-minute wait, while the second line reads as not sent.
            JsonElement lines = Result("WSiOrder_JSON_KdsGetKitchenOrderInfoOfTable", ("iShopID", 850), ("iTableID", 8501), ("iSortBy", 0), ("szDeviceCode", "TAB"));
            JsonElement latte = lines[0];
            Assert.Equal(101, latte.GetProperty("iProcessID").GetInt32());
            Assert.Equal(1, latte.GetProperty("iIsSendKDS").GetInt32());
            Assert.Equal(0, latte.GetProperty("iProcessStatusID").GetInt32());
            Assert.Equal(12, latte.GetProperty("iWaitMinTime").GetInt32());
            Assert.Equal(0, lines[1].GetProperty("iIsSendKDS").GetInt32());

            // Sending status 0 stores 1 with a finish time, and sending 1 afterwards stores 0 and
            // clears the finish time, so the call sets the opposite of the status it is given.
            Assert.Equal(0, Json("WSiOrder_JSON_SetCheckerStatus", ("shopId", 850), ("staffId", 1), ("orderProcessJson", "[{\"iProcessID\":101,\"iProcessStatusID\":0}]")).GetProperty("iResultID").GetInt32());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OrderProcessDetailFront WHERE ProcessID=101 AND ProcessStatusID=1 AND FinishDateTime IS NOT NULL"));
            Assert.Equal(1, Result("WSiOrder_JSON_KdsGetKitchenOrderInfoOfTable", ("iShopID", 850), ("iTableID", 8501), ("iSortBy", 1), ("szDeviceCode", "TAB"))[0].GetProperty("iProcessStatusID").GetInt32());

            Assert.Equal(0, Json("WSiOrder_JSON_SetCheckerStatus", ("shopId", 850), ("staffId", 1), ("orderProcessJson", "[{\"iProcessID\":101,\"iProcessStatusID\":1}]")).GetProperty("iResultID").GetInt32());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OrderProcessDetailFront WHERE ProcessID=101 AND ProcessStatusID=0 AND FinishDateTime IS NULL"));
        }

        [Fact]
        public void KitchenProgressLists_AllRoundsTheLastRoundAndTheBill()
        {
            ShopWithTwoRounds(1430);
            JsonElement all = Result("WSiOrder_JSON_ListAllOrderCheckerProcessFromTableID", FirstTable(1430));
            // Lines come back in round order, the latte in round 1 finished and the cake in round
            // 2 still waiting; the finished latte's wait is its submit-to-finish span, 20 - 10 =
            // 10 minutes.
            Assert.Equal(new[] { "Latte:1:1", "Cake:2:0" }, all.EnumerateArray().Select(l => l.GetProperty("szProductName").GetString() + ":"
                + l.GetProperty("iRoundNo").GetInt32() + ":" + l.GetProperty("iProcessStatusID").GetInt32()));
            Assert.Equal(10, all[0].GetProperty("iWaitMinTime").GetInt32());

            JsonElement last = Result("WSiOrder_JSON_ListLastOrderCheckerProcessFromTableID", FirstTable(1430));
            Assert.Equal(14302, last.EnumerateArray().Single().GetProperty("iProcessID").GetInt32());

            JsonElement bill = Result("WSiOrder_JSON_ListOrderDetailCheckerProcessFromTransactionID", FirstTable(1430));
            Assert.Equal(new[] { 1, 2 }, bill.EnumerateArray().Select(l => l.GetProperty("iOrderDetailID").GetInt32()));
            // Table 14309 has no bill, so the detail list fails with -1.
            Assert.Equal(-1, Json("WSiOrder_JSON_ListOrderDetailCheckerProcessFromTransactionID", ("iShopID", 1430), ("iComputerID", 1430), ("iStaffID", 7), ("iTableID", 14309))
                .GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void ReprintLinesToTheKitchen()
        {
            SeatedTable(980);
            // The reply must be 0, and the captured messages must hold one carrying shop 980,
            // staff 5, table 9801 and the chosen order IDs joined as "1,2," with a trailing comma.
            string[] messages = DeviceMessagesDuring(() => Assert.Equal(0, Json("WSiOrder_JSON_ReprintQuickenOrder", ("iShopID", 980), ("iComputerID", 980), ("iStaffID", 5),
                ("iTableID", 9801), ("szAryOrderID", "[1,2]"), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32()), 1);
            Assert.Contains("6005 112|980|5|9801|1|980|1,2,|", messages);
        }

        [Fact]
        public void TakeAwayBoard_WaitingAndJustFinished_LongWaitsFinishThemselves()
        {
            // Queue A4 finished twenty minutes ago, beyond the ten-minute display setting for sale
            // mode 2, and is left off; the rest come back oldest start first: A2 at 40 minutes, A3
            // at 9, A1 at 5.
            Sql(@"REPLACE INTO KDS_SaleModePropertySetting (SaleMode, DisplayTimeInScreenAfterFinish) VALUES (2, 10);
                  INSERT IGNORE INTO KDSStatus (KDSStatusID, DisplayName) VALUES (0, 'New'), (1, 'Preparing'), (2, 'Ready');
                  INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID, IsEndDay) VALUES (CURDATE(), 1930, 0);
                  INSERT INTO KDSTransactionDetailFront (TransactionID, ComputerID, ShopID, SaleDate, KDSStatus, StartDateTime, FinishDateTime, QueueName) VALUES
                    (1, 1930, 1930, CURDATE(), 0, NOW() - INTERVAL 5 MINUTE, NULL, 'A1'), (2, 1930, 1930, CURDATE(), 1, NOW() - INTERVAL 40 MINUTE, NULL, 'A2'),
                    (3, 1930, 1930, CURDATE(), 2, NOW() - INTERVAL 9 MINUTE, NOW() - INTERVAL 3 MINUTE, 'A3'), (4, 1930, 1930, CURDATE(), 2, NOW() - INTERVAL 30 MINUTE, NOW() - INTERVAL 20 MINUTE, 'A4');");
            JsonElement board = Result("WSiKDS_JSON_GetTakeAwayDisplayData", ("iShopID", 1930), ("szDeviceCode", "KDS"));
            Assert.Equal(new[] { "A2:Preparing", "A3:Ready", "A1:New" }, board.EnumerateArray().Select(q => q.GetProperty("szQueueName").GetString() + ":" + q.GetProperty("szKdsStatusName").GetString()));
            // A1, started five minutes ago, has start text beginning "05:", and its pickup minutes
            // equal the setting of 10.
            Assert.StartsWith("05:", board[2].GetProperty("szStartDateTime").GetString());
            Assert.Equal(10, board[2].GetProperty("iMinuteTimeAfterPickup").GetInt32());
            // Loading the board also finishes A2, open for 40 minutes, storing status 2 and
            // finishing staff 2, though the returned board still lists it as Preparing; A1 at five
            // minutes stays at 0.
            Assert.Equal("2|2", Scalar("SELECT CONCAT_WS('|', KDSStatus, FinishStaffID) FROM KDSTransactionDetailFront WHERE TransactionID=2 AND ComputerID=1930"));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT KDSStatus FROM KDSTransactionDetailFront WHERE TransactionID=1 AND ComputerID=1930")));
        }
    }
}
