/*
 * Covers printing a bill. Print and repeat requests become messages captured from the print
 * server. Bill detail goes to a long-bill printer and is refused once the bill is locked, unless
 * the staff role holds permission 515. The bill and the order summary also come back as print
 * lines for the tablet. ShopWithLockingBill seeds a shop whose settings lock editing after a
 * detail print, with a staff whose role shares the shop number; DiscountTests reuses it.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;
using static WebService_mPOS.Tests.BillAndTableTests;
using static WebService_mPOS.Tests.CloudAndBuffetTests;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// Bill printing: the check bill and its repeat, the bill detail on a long-bill printer, the
    /// bill as print lines and the order summary a tablet prints itself.
    /// </summary>
    public class PrintingTests
    {
        /// <summary>
        /// An open shop that locks a bill once its detail is printed; staff "shop" (role "shop")
        /// on T1 with bill 1: two lattes at 55 and a cake at 40, both open to discounts.
        /// </summary>
        internal static void ShopWithLockingBill(int shop)
        {
            // IDs derive from the shop number: staff and role take it as is, the table is shop *
            // 10 + 1 and the products shop * 10 + 1 and shop * 10 + 2.
            int t = shop * 10;
            // The second and third arguments pair shop setting columns with their values, so this
            // shop has ShopType 1 and LockEditOrderAfterPrintBillDetail 1.
            OpenShop(shop, "ShopType, LockEditOrderAfterPrintBillDetail", "1, 1", $@"INSERT INTO Staffs (StaffID, StaffFirstName, StaffRoleID, Activated) VALUES ({shop}, 'Ann', {shop}, 1);
                INSERT INTO TableNo (TableID, ZoneID, TableName, Status) VALUES ({t + 1}, 0, 'T1', 1);
                INSERT INTO Products (ProductID, ProductName, DiscountAllow) VALUES ({t + 1}, 'Latte', 1), ({t + 2}, 'Cake', 1);");
            OpenBill(shop, t + 1, 1, 2);
            // Both lines allow discounts, as the products do, and the discount rows carry 2 x 55 =
            // 110 for the latte and 40 for the cake.
            Sql($@"INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderStatusID, SaleMode, Amount, Price, DiscountAllow)
                     VALUES (1, 1, {shop}, {t + 1}, 2, 1, 2, 55, 1), (2, 1, {shop}, {t + 2}, 2, 1, 1, 40, 1);
                   INSERT INTO OrderDiscountDetailFront (OrderDetailID, TransactionID, ComputerID, FoodID, SalePrice, TotalRetailPrice, TotalPrice)
                     VALUES (1, 1, {shop}, {t + 1}, 110, 110, 110), (2, 1, {shop}, {t + 2}, 40, 40, 40);");
        }

        [Fact]
        public void PrintCheckBill_AndRepeat_ReachThePrintServer()
        {
            ShopWithVatBill(810);
            string[] messages = DeviceMessagesDuring(() =>
                Assert.Equal(0, Json("WSiOrder_JSON_TablePrintLongBill", Table(810, 8101, ("szReason", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32()), 1);
            // The check bill and its repeat produce the same print-server message, and the bill's
            // print counter then reads 2, one per request.
            Assert.Contains("6005 102|810|1|810|810|", messages);
            messages = DeviceMessagesDuring(() =>
                Assert.Equal(0, Json("WSiOrder_JSON_RepeatOrderTable", Table(810, 8101, ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32()), 1);
            Assert.Contains("6005 102|810|1|810|810|", messages);
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT NoPrintBillDetail FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=810")));
        }

        [Fact]
        public void PrintBillDetail_OnALongBillPrinter_AgainOnlyForStaffWhoMayEdit()
        {
            ShopWithLockingBill(1920);
            Sql("INSERT INTO Printers (PrinterID, PrinterName, PrinterTypeID) VALUES (1921, 'Long bill', 3), (1922, 'Kitchen', 1);");
            // This call's reply is parsed directly as an array with unprefixed field names; it
            // must list the type 3 printer 1921 and leave out the type 1 kitchen printer 1922.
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
            // Addressing the bill by transaction and by table yields the same message naming
            // printer 1921, so it must appear twice.
            Assert.Equal(2, messages.Count(m => m == "6005 114|1920|1|1920|1920|1921|"));

            // Printed once, the locked bill prints again only for a staff with permission 515.
            Sql("UPDATE OrderTransactionFront SET NoPrintBillDetail=1 WHERE TransactionID=1 AND ComputerID=1920;");
            // With the counter at 1, the locked bill is refused with -1 and no detail message for
            // the shop appears.
            Assert.DoesNotContain(DeviceMessagesDuring(() => Assert.Equal(-1, Json("WSiOrder_JSON_PrintTransactionBillDetailToPrinter", byBill).GetProperty("iResultID").GetInt32()), 0),
                m => m.StartsWith("6005 114|1920|"));
            Sql("INSERT INTO StaffPermission (StaffRoleID, PermissionItemID) VALUES (1920, 515);");
            // Granting permission 515 to role 1920 lets the reprint through, while table 19209,
            // which has no bill, still gives -1.
            Assert.Equal(0, Json("WSiOrder_JSON_PrintTransactionBillDetailFromTableIDToPrinter", byTable).GetProperty("iResultID").GetInt32());
            Assert.Equal(-1, Json("WSiOrder_JSON_PrintTransactionBillDetailFromTableIDToPrinter", ("iShopID", 1920), ("iComputerID", 1920), ("iStaffID", 1920), ("iTableID", 19209),
                ("iPrinterID", 1921), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void BillPrintLines()
        {
            ShopWithBuffetBill(1340);
            JsonElement lines = Result("WSiOrder_JSON_GetFormatPrintBillDetail", ("iShopID", 1340), ("iComputerID", 1340), ("iStaffID", 1), ("iTableID", 13401), ("szDeviceCode", "TAB"));
            string[] text = lines.EnumerateArray().Select(l => l.GetProperty("szLeftText").GetString() + "=" + l.GetProperty("szRightText").GetString()).ToArray();
            Assert.Equal("Shop 1340=", text[0]);
            // The lines run from the shop name header to a bold total of 598.00 + 35.00 = 633.00,
            // each line read as its left and right text.
            Assert.Contains("2 x Buffet adult=598.00", text);
            Assert.Contains("1 x Cola=35.00", text);
            Assert.Equal("Total=633.00", text.Last());
            Assert.True(lines[lines.GetArrayLength() - 1].GetProperty("bBold").GetBoolean());
        }

        [Fact]
        public void OrderSummaryPrintedByTheTablet_OnceAPrinter()
        {
            ShopWithBuffetBill(1350);
            var table = new (string, object)[] { ("iShopID", 1350), ("iComputerID", 1350), ("iStaffID", 1), ("iTableID", 13501) };
            JsonElement summary = Json("WSiOrder_JSON_GetPrintOrderSummaryData", table.Append(("szDeviceCode", "TAB")).ToArray());
            Assert.Equal(0, summary.GetProperty("iResultID").GetInt32());
            // szResultData holds one list per printer, each headed by the printer name, Kitchen
            // before Bar, with the buffet line under Kitchen; the szExtraString "1" is the group
            // number the test later reports as printed.
            Assert.Equal("1", summary.GetProperty("szExtraString").GetString());
            JsonElement lists = JsonDocument.Parse(summary.GetProperty("szResultData").GetString()).RootElement;
            Assert.Equal(new[] { "Kitchen", "Bar" }, lists.EnumerateArray().Select(l => l[0].GetProperty("szLeftText").GetString()));
            Assert.Equal("2 x Buffet adult", lists[0][1].GetProperty("szLeftText").GetString());

            // Once group 1 is reported printed, fetching the summary again returns -2, and
            // reporting an unknown group "7" returns -1.
            Assert.Equal(0, Json("WSiOrder_JSON_SuccessPrintOrderSummary", table.Append(("szGroupOfPrintNo", "1")).Append(("szDeviceCode", "TAB")).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(-2, Json("WSiOrder_JSON_GetPrintOrderSummaryData", table.Append(("szDeviceCode", "TAB")).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(-1, Json("WSiOrder_JSON_SuccessPrintOrderSummary", table.Append(("szGroupOfPrintNo", "7")).Append(("szDeviceCode", "TAB")).ToArray()).GetProperty("iResultID").GetInt32());
        }
    }
}
