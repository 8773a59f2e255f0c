using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// [10/10] Staff permissions, printing the bill detail on a long-bill printer, the takeaway
    /// pickup board, whole-bill comments, discount buttons and applying a discount.
    /// </summary>
    public class PermissionPrintAndDiscountTests
    {
        /// <summary>
        /// An open shop that locks a bill once its detail is printed; staff "shop" (role "shop")
        /// on T1 with bill 1: two lattes at 55 and a cake at 40, both open to discounts.
        /// </summary>
        static void ShopWithBill(int shop)
        {
            int t = shop * 10;
            Sql($@"INSERT INTO ProductLevel (ProductLevelID, ProductLevelName, ShopType, LockEditOrderAfterPrintBillDetail) VALUES ({shop}, 'Shop {shop}', 1, 1);
                   INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID, IsEndDay) VALUES (CURDATE(), {shop}, 0);
                   INSERT INTO Staffs (StaffID, StaffFirstName, StaffRoleID, Activated) VALUES ({shop}, 'Ann', {shop}, 1);
                   INSERT INTO TableNo (TableID, ZoneID, TableName, Status) VALUES ({t + 1}, 0, 'T1', 1);
                   INSERT INTO Products (ProductID, ProductName, DiscountAllow) VALUES ({t + 1}, 'Latte', 1), ({t + 2}, 'Cake', 1);
                   INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, SaleDate, ShopID, TransactionStatusID, TableID, NoCustomer) VALUES (1, {shop}, NOW(), CURDATE(), {shop}, 1, {t + 1}, 2);
                   INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo) VALUES (1, {shop}, {t + 1});
                   INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderStatusID, SaleMode, Amount, Price, DiscountAllow)
                     VALUES (1, 1, {shop}, {t + 1}, 2, 1, 2, 55, 1), (2, 1, {shop}, {t + 2}, 2, 1, 1, 40, 1);
                   INSERT INTO OrderDiscountDetailFront (OrderDetailID, TransactionID, ComputerID, FoodID, SalePrice, TotalRetailPrice, TotalPrice)
                     VALUES (1, 1, {shop}, {t + 1}, 110, 110, 110), (2, 1, {shop}, {t + 2}, 40, 40, 40);");
        }

        [Fact]
        public void StaffPermissions_OfAnActiveStaff()
        {
            Sql(@"INSERT INTO Staffs (StaffID, StaffRoleID, Activated) VALUES (1910, 1910, 1), (1911, 1910, 0);
                  INSERT INTO StaffPermission (StaffRoleID, PermissionItemID) VALUES (1910, 515), (1910, 30);");
            JsonElement permissions = JsonDocument.Parse(Call("WSiOrder_JSON_GetStaffPermission", ("iShopID", 1), ("iStaffID", 1910), ("szDeviceCode", "TAB"))).RootElement;
            Assert.Equal(new[] { 30, 515 }, permissions.EnumerateArray().Select(p => p.GetProperty("PermissionItemID").GetInt32()));
            Assert.Equal(0, JsonDocument.Parse(Call("WSiOrder_JSON_GetStaffPermission", ("iShopID", 1), ("iStaffID", 1911), ("szDeviceCode", "TAB"))).RootElement.GetArrayLength());
        }

        [Fact]
        public void PrintBillDetail_OnALongBillPrinter_AgainOnlyForStaffWhoMayEdit()
        {
            ShopWithBill(1920);
            Sql("INSERT INTO Printers (PrinterID, PrinterName, PrinterTypeID) VALUES (1921, 'Long bill', 3), (1922, 'Kitchen', 1);");
            JsonElement printers = JsonDocument.Parse(Call("WSiOrder_JSON_GetPrinterForPrintBillDetail", ("iShopID", 1920), ("iStaffID", 1920), ("szDeviceCode", "TAB"))).RootElement;
            Assert.Contains(printers.EnumerateArray(), p => p.GetProperty("PrinterID").GetInt32() == 1921 && p.GetProperty("PrinterName").GetString() == "Long bill");
            Assert.DoesNotContain(printers.EnumerateArray(), p => p.GetProperty("PrinterID").GetInt32() == 1922);

            var byBill = new (string, object)[] { ("iShopID", 1920), ("iComputerID", 1920), ("iStaffID", 1920), ("iDbTransID", 1), ("iDbCompID", 1920), ("iPrinterID", 1921), ("szDeviceCode", "TAB") };
            var byTable = new (string, object)[] { ("iShopID", 1920), ("iComputerID", 1920), ("iStaffID", 1920), ("iTableID", 19201), ("iPrinterID", 1921), ("szDeviceCode", "TAB") };
            string[] messages = DeviceMessagesDuring(() =>
            {
                Assert.Equal(0, Json("WSiOrder_JSON_PrintTransactionBillDetailToPrinter", byBill).GetProperty("iResultID").GetInt32());
                Assert.Equal(0, Json("WSiOrder_JSON_PrintTransactionBillDetailFromTableIDToPrinter", byTable).GetProperty("iResultID").GetInt32());
            }, 2);
            Assert.Equal(2, messages.Count(m => m == "6005 114|1920|1|1920|1920|1921|"));

            // Printed once, the locked bill prints again only for a staff with permission 515.
            Sql("UPDATE OrderTransactionFront SET NoPrintBillDetail=1 WHERE TransactionID=1 AND ComputerID=1920;");
            Assert.DoesNotContain(DeviceMessagesDuring(() => Assert.Equal(-1, Json("WSiOrder_JSON_PrintTransactionBillDetailToPrinter", byBill).GetProperty("iResultID").GetInt32()), 0),
                m => m.StartsWith("6005 114|1920|"));
            Sql("INSERT INTO StaffPermission (StaffRoleID, PermissionItemID) VALUES (1920, 515);");
            Assert.Equal(0, Json("WSiOrder_JSON_PrintTransactionBillDetailFromTableIDToPrinter", byTable).GetProperty("iResultID").GetInt32());
            Assert.Equal(-1, Json("WSiOrder_JSON_PrintTransactionBillDetailFromTableIDToPrinter", ("iShopID", 1920), ("iComputerID", 1920), ("iStaffID", 1920), ("iTableID", 19209),
                ("iPrinterID", 1921), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void TakeAwayBoard_WaitingAndJustFinished_LongWaitsFinishThemselves()
        {
            Sql(@"REPLACE INTO KDS_SaleModePropertySetting (SaleMode, DisplayTimeInScreenAfterFinish) VALUES (2, 10);
                  INSERT IGNORE INTO KDSStatus (KDSStatusID, DisplayName) VALUES (0, 'New'), (1, 'Preparing'), (2, 'Ready');
                  INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID, IsEndDay) VALUES (CURDATE(), 1930, 0);
                  INSERT INTO KDSTransactionDetailFront (TransactionID, ComputerID, ShopID, SaleDate, KDSStatus, StartDateTime, FinishDateTime, QueueName) VALUES
                    (1, 1930, 1930, CURDATE(), 0, NOW() - INTERVAL 5 MINUTE, NULL, 'A1'), (2, 1930, 1930, CURDATE(), 1, NOW() - INTERVAL 40 MINUTE, NULL, 'A2'),
                    (3, 1930, 1930, CURDATE(), 2, NOW() - INTERVAL 9 MINUTE, NOW() - INTERVAL 3 MINUTE, 'A3'), (4, 1930, 1930, CURDATE(), 2, NOW() - INTERVAL 30 MINUTE, NOW() - INTERVAL 20 MINUTE, 'A4');");
            JsonElement board = Result("WSiKDS_JSON_GetTakeAwayDisplayData", ("iShopID", 1930), ("szDeviceCode", "KDS"));
            Assert.Equal(new[] { "A2:Preparing", "A3:Ready", "A1:New" }, board.EnumerateArray().Select(q => q.GetProperty("szQueueName").GetString() + ":" + q.GetProperty("szKdsStatusName").GetString()));
            Assert.StartsWith("05:", board[2].GetProperty("szStartDateTime").GetString());
            Assert.Equal(10, board[2].GetProperty("iMinuteTimeAfterPickup").GetInt32());
            Assert.Equal("2|2", Scalar("SELECT CONCAT_WS('|', KDSStatus, FinishStaffID) FROM KDSTransactionDetailFront WHERE TransactionID=2 AND ComputerID=1930"));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT KDSStatus FROM KDSTransactionDetailFront WHERE TransactionID=1 AND ComputerID=1930")));
        }

        [Fact]
        public void WholeBillComments_StoredPrintedAndListed()
        {
            ShopWithBill(1940);
            Sql("INSERT INTO Products (ProductID, ProductCode, ProductName, ProductSet) VALUES (19411, 'C1', 'No onion', 14);");
            string[] messages = DeviceMessagesDuring(() => Assert.Equal(0, Json("WSiOrder_JSON_SendCommentTransaction", ("iShopID", 1940), ("iComputerID", 1940), ("iStaffID", 1940),
                ("iTableID", 19401), ("szDeviceCode", "TAB"), ("szJSon_OrderCmtTransData", "[{\"iCommentID\":19411,\"fCommentQty\":1}]")).GetProperty("iResultID").GetInt32()), 1);
            Assert.Contains("6005 100|1940|19401|1|1940|1940|", messages);
            Assert.Equal("14|0|1940|C1", Scalar("SELECT CONCAT_WS('|', D.ProductSetType, D.PrintStatus, D.OrderStaffID, L.ProductCode) FROM OrderDetailFront D "
                + "JOIN OrderCommentLinkFront L ON L.TransactionID=D.TransactionID AND L.ComputerID=D.ComputerID AND L.OrderDetailID=D.OrderDetailID "
                + "WHERE D.TransactionID=1 AND D.ComputerID=1940 AND D.OrderDetailID=3"));

            JsonElement comments = JsonDocument.Parse(Call("WSiOrder_JSON_LoadCommentTransaction", ("iShopID", 1940), ("iTableID", 19401), ("szDeviceCode", "TAB"))).RootElement;
            Assert.Equal("19411|C1|No onion", string.Join("|", new[] { "CommentItemID", "CommentItemCode", "CommentItemName" }.Select(f => comments.EnumerateArray().Single().GetProperty(f).ToString())));
        }

        [Fact]
        public void DiscountButtons_AndApplyingOneToChosenLines()
        {
            ShopWithBill(1950);
            Sql(@"INSERT INTO PromotionPriceGroup (PriceGroupID, ProductLevelID, PromotionName, ButtonName, PriceFromDate, PriceToDate) VALUES
                    (1951, 1950, 'Coffee 10%', '10%', NOW() - INTERVAL 1 DAY, NULL), (1952, 1950, 'Cake 5 off', '-5', NOW() - INTERVAL 1 DAY, NULL),
                    (1953, 1950, 'Ended', 'Old', NOW() - INTERVAL 9 DAY, NOW() - INTERVAL 2 DAY), (1954, 1950, 'Tea 10%', 'Tea', NOW() - INTERVAL 1 DAY, NULL);
                  INSERT INTO PromotionProductDiscount (PriceGroupID, ProductID, SaleMode, DiscountPercent, DiscountAmount, AmountOrPercent) VALUES
                    (1951, 19501, 0, 10, 0, 1), (1952, 19502, 1, 0, 5, 0), (1953, 19501, 0, 50, 0, 1), (1954, 19509, 0, 10, 0, 1);");
            JsonElement running = Result("WSiOrder_JSON_ListButtonDiscountItemsV0", ("iShopID", 1950), ("iComputerID", 1950), ("iStaffID", 1950), ("szDeviceCode", "TAB"));
            Assert.Equal(new[] { "1951:10%", "1952:-5", "1954:Tea" }, running.EnumerateArray().Select(b => b.GetProperty("iPromotionID").GetInt32() + ":" + b.GetProperty("szButtonName").GetString()));
            JsonElement forBill = Result("WSiOrder_JSON_ListButtonDiscountItems", ("iShopID", 1950), ("iComputerID", 1950), ("iStaffID", 1950), ("iDbTransID", 1), ("iDbCompID", 1950), ("szDeviceCode", "TAB"));
            Assert.Equal(new[] { 1951, 1952 }, forBill.EnumerateArray().Select(b => b.GetProperty("iPromotionID").GetInt32()));

            // Both promotions, but only the latte line chosen: 10 % of 110 off, the cake untouched.
            JsonElement bill = Result("WSiOrder_JSON_ApplyDiscountWithTransaction", ("iShopID", 1950), ("iComputerID", 1950), ("iStaffID", 1950), ("iTableID", 19501),
                ("szListPromotionID", "[1951,1952]"), ("szListItemRefNo", "[1]"), ("szDeviceCode", "TAB"));
            Assert.Equal(139m, bill.GetProperty("fTotalPayAmount").GetDecimal());
            Assert.Equal("11.0000|0.0000", Scalar("SELECT GROUP_CONCAT(PricePromotionDiscount ORDER BY OrderDetailID SEPARATOR '|') FROM OrderDiscountDetailFront WHERE TransactionID=1 AND ComputerID=1950"));
        }
    }
}
