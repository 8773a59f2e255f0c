using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// [5/10] Seating a queued party, queue to fast food, pre-orders, queue printers, the bill
    /// preview, the business date, the questionnaire, reprints, closing a paid table and the guest
    /// count.
    /// </summary>
    public class QueueSeatingAndBillTests
    {
        /// <summary>
        /// An open shop with a kitchen-printing tablet (ComputerID = shop), its KDS and the queue
        /// board at 127.0.0.1, tables T1 and T2, a latte (55) and one waiting party, Ann (A1, 1).
        /// </summary>
        static void Shop(int shop)
        {
            int t = shop * 10;
            Sql($@"INSERT INTO ProductLevel (ProductLevelID, ProductLevelName, ShopType, HasCheckerSystem) VALUES ({shop}, 'Shop {shop}', 1, 3);
                   INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID, IsEndDay) VALUES (CURDATE(), {shop}, 0);
                   INSERT INTO ComputerName (ComputerID, ComputerName, ComputerType, PrintToKitchen) VALUES ({shop}, 'Tablet', 2, 1);
                   INSERT IGNORE INTO ComputerName (ComputerID, ComputerName, ComputerType, IPAddress) VALUES (9004, 'Queue board', 4, '127.0.0.1');
                   INSERT INTO Kds_RefreshDisplayData (RefreshFromComputerID, InsertDate, IPAddress) VALUES ({shop}, CURDATE(), '127.0.0.1');
                   INSERT INTO TableNo (TableID, ZoneID, TableName, Capacity, Status) VALUES ({t + 1}, 0, 'T1', 4, 0), ({t + 2}, 0, 'T2', 4, 0);
                   INSERT INTO Products (ProductID, ProductCode, ProductName, ProductSet) VALUES ({t + 1}, 'LAT', 'Latte', 1);
                   INSERT INTO MenuItem (MenuItemID, ProductID, MenuName_0) VALUES ({t + 1}, {t + 1}, 'Latte');
                   INSERT INTO QueueCustomerFront (QueueID, ShopID, QueueIndex, QueueGroupID, CustomerName, NoOfCustomer, QueueDate, QueueStatusID, QueueNote, InsertDateTime, UpdateDateTime)
                     VALUES (1, {shop}, 1, 1, 'Ann', 2, CURDATE(), 1, '{t + 9}', NOW(), NOW());");
        }

        static string Latte(int shop, decimal qty = 2) => JsonSerializer.Serialize(new
        {
            xListOrderItem = new[] { new { iProductID = shop * 10 + 1, fProductPrice = 55m, fProductQty = qty, fDiscountPrice = 5m, szOrderComment = "", iSaleMode = 1 } },
            szTransNote = ""
        });

        [Fact]
        public void SeatQueuedParty_OpensTheTablesBillPrintsAndRefreshesTheBoard()
        {
            Shop(900);
            string[] messages = DeviceMessagesDuring(() => Assert.Equal("0", Call("WSiQueue_JSON_CheckInTableFromQueueID", ("iShopID", 900), ("iQueueID", 1), ("iTableID", 9001),
                ("iComputerID", 900), ("iStaffID", 5), ("szDeviceCode", "TAB"))), 4);
            Assert.Contains("6005 100|900|9001|1|900|5|", messages);
            Assert.Contains("5050 100|1|2|", messages);
            Assert.Contains(messages, m => m.StartsWith("6060 ") && m.Contains("\"iCmdType\":1"));
            Assert.Equal("1|9001|2|A1", Scalar("SELECT CONCAT_WS('|', TransactionStatusID, TableID, NoCustomer, QueueName) FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=900"));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=9001")));
            Assert.Equal("2|1", Scalar("SELECT CONCAT_WS('|', QueueStatusID, TransactionID) FROM QueueCustomer WHERE ShopID=900 AND QueueID=1"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM QueueCustomerFront WHERE ShopID=900"));

            Assert.Equal("-1", Call("WSiQueue_JSON_CheckInTableFromQueueID", ("iShopID", 900), ("iQueueID", 1), ("iTableID", 9002), ("iComputerID", 900), ("iStaffID", 5), ("szDeviceCode", "TAB")));
        }

        [Fact]
        public void QueueToFastFood_NewBillOrTheQueuesPreOrderBill()
        {
            Shop(910);
            JsonElement result = Json("WSiQueue_JSON_CheckInQueueFromFastFoodNo", ("iShopID", 910), ("iQueueID", 1), ("szFastFoodNo", "F1"), ("iComputerID", 910),
                ("iStaffID", 5), ("iMemberID", 33), ("szDeviceCode", "TAB"));
            Assert.Equal(0, result.GetProperty("iResultID").GetInt32());
            Assert.Equal("1|33|Ann|0", Scalar("SELECT CONCAT_WS('|', TransactionStatusID, MemberDiscountID, QueueName, TableID) FROM OrderTransactionFront WHERE ComputerID=910"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM QueueCustomer WHERE ShopID=910 AND QueueID=1 AND QueueStatusID=2"));

            // A party with a pre-order keeps its bill, which goes to the table given.
            Sql(@"INSERT INTO QueueCustomerFront (QueueID, ShopID, QueueIndex, QueueGroupID, CustomerName, NoOfCustomer, QueueDate, QueueStatusID, InsertDateTime, UpdateDateTime, TransactionID, ComputerID)
                    VALUES (2, 910, 2, 1, 'Bob', 3, CURDATE(), 1, NOW(), NOW(), 7, 910);
                  INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID) VALUES (7, 910, CURDATE(), 910, 9);");
            result = Json("WSiQueue_JSON_CheckInQueueFromFastFoodWithTableID", ("iShopID", 910), ("iQueueID", 2), ("szFastFoodNo", "F2"), ("iComputerID", 910),
                ("iStaffID", 5), ("iMemberID", 0), ("iTableID", 9102), ("szDeviceCode", "TAB"));
            Assert.Equal(0, result.GetProperty("iResultID").GetInt32());
            Assert.Equal("1|9102|Bob", Scalar("SELECT CONCAT_WS('|', TransactionStatusID, TableID, TransactionName) FROM OrderTransactionFront WHERE TransactionID=7 AND ComputerID=910"));

            result = Json("WSiQueue_JSON_CheckInQueueFromFastFoodNo", ("iShopID", 910), ("iQueueID", 99), ("szFastFoodNo", "F3"), ("iComputerID", 910),
                ("iStaffID", 5), ("iMemberID", 0), ("szDeviceCode", "TAB"));
            Assert.Equal("Not found QueueID=99", result.GetProperty("szResultData").GetString());
        }

        [Fact]
        public void PreOrderWhileWaiting_SendListAndClear()
        {
            Shop(920);
            var queue = new (string, object)[] { ("iShopID", 920), ("iQueueID", 1), ("iComputerID", 920), ("iStaffID", 5), ("szDeviceCode", "KIOSK") };
            Assert.Equal(0, Json("WSiOrder_JSON_SendPreOrderTableTransactionFromQueueID", queue.Append(("szJSon_OrderTransData", Latte(920))).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Json("WSiOrder_JSON_SendPreOrderTableTransactionFromQueueID", queue.Append(("szJSon_OrderTransData", Latte(920, 1))).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal("1|1|920|0", Scalar("SELECT CONCAT_WS('|', (SELECT COUNT(*) FROM OrderTransactionFront WHERE ShopID=920), TransactionID, ComputerID, "
                + "(SELECT TableID FROM OrderTransactionFront WHERE ShopID=920)) FROM QueueCustomerFront WHERE ShopID=920 AND QueueID=1"));

            JsonElement list = Result("WSiQueue_JSON_GetPreOrderListOfQueueID", queue);
            Assert.Equal(new[] { 2m, 1m }, list.EnumerateArray().Select(i => i.GetProperty("fProductQty").GetDecimal()));
            Assert.Equal(1, Json("WSiQueue_JSON_GetCurrentQueueInfo", ("iShopID", 920), ("iQueueGroupID", 0), ("iOrderBy", 0), ("szDeviceCode", "TAB"))[0].GetProperty("iHasPreOrderList").GetInt32());

            Assert.Equal("0", Call("WSiQueue_JSON_ClearPreOrderListOfQueueID", queue));
            Assert.Empty(Result("WSiQueue_JSON_GetPreOrderListOfQueueID", queue).EnumerateArray());

            JsonElement refused = Json("WSiOrder_JSON_SendPreOrderTableTransactionFromQueueID", ("iShopID", 920), ("iQueueID", 5), ("iComputerID", 920), ("iStaffID", 5),
                ("szDeviceCode", "KIOSK"), ("szJSon_OrderTransData", Latte(920)));
            Assert.Equal(-1, refused.GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void PrintersForQueueTickets()
        {
            Sql("INSERT INTO Printers (PrinterID, PrinterName, PrinterTypeID) VALUES (931, 'Front desk', 3), (932, 'Kitchen', 1), (933, 'Old', 3); UPDATE Printers SET Deleted=1 WHERE PrinterID=933;");
            JsonElement printers = Json("WSiQueue_JSON_GetPrinterForPrintQueue", ("iShopID", 930), ("iStaffID", 1), ("szDeviceCode", "KIOSK"));
            Assert.Contains("Front desk", printers.EnumerateArray().Select(p => p.GetProperty("PrinterName").GetString()));
            Assert.DoesNotContain("Kitchen", printers.EnumerateArray().Select(p => p.GetProperty("PrinterName").GetString()));
            Assert.DoesNotContain("Old", printers.EnumerateArray().Select(p => p.GetProperty("PrinterName").GetString()));
        }

        [Fact]
        public void BillPreview_TotalsAndNothingLeftBehind()
        {
            Shop(940);
            JsonElement preview = Result("WSiOrder_JSON_CheckSummaryBillDummy", ("iShopID", 940), ("iComputerID", 940), ("iMemberID", 0), ("iStaffID", 5),
                ("szDeviceCode", "TAB"), ("szJSon_OrderTransData", Latte(940)));
            Assert.Equal(110m, preview.GetProperty("xTransaction").GetProperty("fTotalItemPrice").GetDecimal());
            Assert.Equal(10m, preview.GetProperty("xTransaction").GetProperty("fTotalDiscount").GetDecimal());
            Assert.Equal(100m, preview.GetProperty("fTotalPayAmount").GetDecimal());
            Assert.Equal(0L, Scalar("SELECT (SELECT COUNT(*) FROM OrderTransactionFront WHERE ComputerID=940) + (SELECT COUNT(*) FROM OrderDetailFront WHERE ComputerID=940) "
                + "+ (SELECT COUNT(*) FROM OrderDiscountDetailFront WHERE ComputerID=940)"));
        }

        [Fact]
        public void BillPreview_RefusesProductsThatMayNotBeOrderedTogether()
        {
            Shop(950);
            Sql(@"INSERT INTO Session (SessionID, ComputerID, SessionDate, ProductLevelID) VALUES (1, 950, CURDATE(), 950);
                  INSERT INTO Products (ProductID, ProductName, ProductSet) VALUES (9502, 'Beer', 1);
                  INSERT INTO ProductNotOrderTogether (ProductID, NotOrderWithProductID) VALUES (9502, 9501);
                  INSERT INTO ProgramPropertyValue (ProgramTypeID, PropertyID, KeyID, PropertyValue) VALUES (1, 148, 0, 1);");
            try
            {
                string order = JsonSerializer.Serialize(new
                {
                    xListOrderItem = new[] { new { iProductID = 9501, fProductPrice = 55m, fProductQty = 1m, szOrderComment = "", iSaleMode = 1 }, new { iProductID = 9502, fProductPrice = 90m, fProductQty = 1m, szOrderComment = "", iSaleMode = 1 } },
                    szTransNote = ""
                });
                JsonElement refused = Json("WSiOrder_JSON_CheckSummaryBillDummy", ("iShopID", 950), ("iComputerID", 950), ("iMemberID", 0), ("iStaffID", 5),
                    ("szDeviceCode", "TAB"), ("szJSon_OrderTransData", order));
                Assert.Equal(-1, refused.GetProperty("iResultID").GetInt32());
                Assert.Equal("Beer cannot be ordered together with Latte", refused.GetProperty("szResultData").GetString());
                Assert.Equal(110m, Result("WSiOrder_JSON_CheckSummaryBillDummy", ("iShopID", 950), ("iComputerID", 950), ("iMemberID", 0), ("iStaffID", 5),
                    ("szDeviceCode", "TAB"), ("szJSon_OrderTransData", Latte(950))).GetProperty("xTransaction").GetProperty("fTotalItemPrice").GetDecimal());
            }
            finally
            {
                Sql("DELETE FROM ProgramPropertyValue WHERE PropertyID=148;");
            }
        }

        [Fact]
        public void BusinessDate_OpenOrClosed()
        {
            Shop(960);
            JsonElement open = Json("WSiOrder_JSON_GetCurrentSaleDate", ("iShopID", 960), ("iComputerID", 960), ("szDeviceCode", "TAB"));
            Assert.Equal(0, open.GetProperty("iResultID").GetInt32());
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), open.GetProperty("szResultData").GetString());
            Sql("UPDATE SessionEndDayDetail SET IsEndDay=1 WHERE ProductLevelID=960;");
            Assert.Equal(-1, Json("WSiOrder_JSON_GetCurrentSaleDate", ("iShopID", 960), ("iComputerID", 960), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        /// <summary>Shop with T1 seated on an open bill (transaction 1, 2 guests).</summary>
        static void SeatedTable(int shop)
        {
            Shop(shop);
            Sql($@"INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID, TableID, NoCustomer) VALUES (1, {shop}, CURDATE(), {shop}, 1, {shop * 10 + 1}, 2);
                   INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo) VALUES (1, {shop}, {shop * 10 + 1});
                   UPDATE TableNo SET Status=1 WHERE TableID={shop * 10 + 1};");
        }

        [Fact]
        public void Questionnaire_AnswersSetTheGuestCount()
        {
            SeatedTable(970);
            Sql(@"INSERT INTO QuestionDefineDataGroup (QDDGID, QDDGName) VALUES (97, 'Guests');
                  INSERT INTO QuestionDefineData (QDDID, QDDGID, QDDDisplayNameInFront) VALUES (971, 97, 'Adults'), (972, 97, 'Children');
                  INSERT INTO QuestionShopLink (QDDID, ShopID) VALUES (971, 970), (972, 970);
                  INSERT INTO ProgramProperty (ProgramTypeID, PropertyID, KeyTypeID) VALUES (1, 1075, 2);
                  INSERT INTO ProgramPropertyValue (ProgramTypeID, PropertyID, KeyID, PropertyValue) VALUES (1, 1075, 970, 2);");
            try
            {
                string answers = "[{\"iQuestionID\":971,\"iAnsOptionID\":0,\"fAnsValue\":3},{\"iQuestionID\":972,\"iAnsOptionID\":0,\"fAnsValue\":2,\"szAnsText\":\"high chair\"}]";
                Assert.Equal(0, Json("WSiOrder_JSON_SendAnswerQuestion", ("iShopID", 970), ("iComputerID", 970), ("iStaffID", 5), ("iTableID", 9701),
                    ("szDeviceCode", "TAB"), ("szJSon_ListAnswerQuestion", answers)).GetProperty("iResultID").GetInt32());
                Assert.Equal(5, Convert.ToInt32(Scalar("SELECT NoCustomer FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=970")));

                JsonElement current = Json("WSiOrder_JSON_GetCurrentAnswerQuestion", ("iShopID", 970), ("iComputerID", 970), ("iStaffID", 5), ("iTableID", 9701), ("szDeviceCode", "TAB"));
                JsonElement list = JsonDocument.Parse(current.GetProperty("szResultData").GetString()).RootElement;
                Assert.Equal(new[] { "", "high chair" }, list.EnumerateArray().Select(a => a.GetProperty("szAnsText").GetString()));
                Assert.Equal("Guests", JsonDocument.Parse(current.GetProperty("szExtraString").GetString()).RootElement[0].GetProperty("szQuestionName").GetString());

                Assert.Equal(-1, Json("WSiOrder_JSON_GetCurrentAnswerQuestion", ("iShopID", 970), ("iComputerID", 970), ("iStaffID", 5), ("iTableID", 9702), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            }
            finally
            {
                Sql("DELETE FROM ProgramProperty WHERE PropertyID=1075; DELETE FROM ProgramPropertyValue WHERE PropertyID=1075;");
            }
        }

        [Fact]
        public void ReprintLinesToTheKitchen()
        {
            SeatedTable(980);
            string[] messages = DeviceMessagesDuring(() => Assert.Equal(0, Json("WSiOrder_JSON_ReprintQuickenOrder", ("iShopID", 980), ("iComputerID", 980), ("iStaffID", 5),
                ("iTableID", 9801), ("szAryOrderID", "[1,2]"), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32()), 1);
            Assert.Contains("6005 112|980|5|9801|1|980|1,2,|", messages);
        }

        [Fact]
        public void ClosePaidTable_FreesTheTable()
        {
            SeatedTable(990);
            Sql("UPDATE OrderTransactionFront SET TransactionStatusID=2 WHERE ShopID=990; UPDATE TableNo SET Status=3 WHERE TableID=9901;");
            Assert.Equal(0, Json("WSiOrder_JSON_ClosePaidTable", ("iShopID", 990), ("iComputerID", 990), ("iStaffID", 5), ("iTableID", 9901), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OrderTransactionFront WHERE ShopID=990"));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=9901")));
            Assert.Equal(-1, Json("WSiOrder_JSON_ClosePaidTable", ("iShopID", 990), ("iComputerID", 990), ("iStaffID", 5), ("iTableID", 9901), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void GuestCount_ReadAndUpdate()
        {
            SeatedTable(1000);
            JsonElement count = Json("WSiOrder_JSON_GetToalCustomerForTableID", ("iShopID", 1000), ("iComputerID", 1000), ("iStaffID", 5), ("iTableID", 10001), ("szDeviceCode", "TAB"));
            Assert.Equal("2", count.GetProperty("szResultData").GetString());
            Assert.Equal(0, Json("WSiOrder_JSON_UpdateCustomerNoFromTransaction", ("iShopID", 1000), ("iComputerID", 1000), ("iStaffID", 5), ("iNoCustomer", 6),
                ("iDbTransID", 1), ("iDbCompID", 1000), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            Assert.Equal("6", Json("WSiOrder_JSON_GetToalCustomerForTableID", ("iShopID", 1000), ("iComputerID", 1000), ("iStaffID", 5), ("iTableID", 10001), ("szDeviceCode", "TAB")).GetProperty("szResultData").GetString());
        }
    }
}
