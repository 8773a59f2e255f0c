using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// [4/10] Bill detail, printing the check bill, merging tables, moving and voiding items, the
    /// table layout and the kitchen progress of a table.
    /// </summary>
    public class BillAndTableTests
    {
        /// <summary>
        /// A shop (10 % service charge, 7 % VAT) with tables T1 to T3 and on T1 an open bill: two
        /// lattes at 55 with 10 off (VAT inside, service charge) and a cake at 40 (VAT added, no
        /// service charge).
        /// </summary>
        static void ShopWithBill(int shop)
        {
            int t = shop * 10;
            Sql($@"INSERT INTO ProductLevel (ProductLevelID, ProductLevelName, ShopType, ServiceCharge) VALUES ({shop}, 'Shop {shop}', 1, 10);
                   INSERT INTO CompanyProfile (CompanyID, CompanyVAT) VALUES ({shop}, 7);
                   INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID, IsEndDay) VALUES (CURDATE(), {shop}, 0);
                   INSERT INTO TableNo (TableID, ZoneID, TableName, Capacity, Status) VALUES ({t + 1}, 0, 'T1', 4, 1), ({t + 2}, 0, 'T2', 4, 0), ({t + 3}, 0, 'T3', 4, 0);
                   INSERT INTO Products (ProductID, ProductName) VALUES ({t + 1}, 'Latte'), ({t + 2}, 'Cake');
                   INSERT INTO MenuItem (MenuItemID, ProductID, MenuName_0, MenuName_1, MenuName_2) VALUES ({t + 1}, {t + 1}, 'Latte', '', 'Cafe latte');
                   INSERT INTO Staffs (StaffID, StaffFirstName, StaffLastName) VALUES ({shop}, 'Ann', 'Lee');");
            Bill(shop, t + 1, 1, 3);
        }

        static void Bill(int shop, int table, int trans, int customers)
        {
            int t = shop * 10;
            Sql($@"INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, OpenStaffID, NoCustomer, SaleDate, ShopID, TransactionStatusID, TableID)
                     VALUES ({trans}, {shop}, NOW(), {shop}, {customers}, CURDATE(), {shop}, 1, {table});
                   INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo) VALUES ({trans}, {shop}, {table});
                   UPDATE TableNo SET Status=1 WHERE TableID={table};
                   INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderStatusID, SaleMode, Amount, Price, OrderStaffID, VATType, HasServiceCharge, ProcessID)
                     VALUES (1, {trans}, {shop}, {t + 1}, 2, 1, 2, 55, {shop}, 2, 1, {trans * 100 + 1}), (2, {trans}, {shop}, {t + 2}, 2, 1, 1, 40, {shop}, 1, 0, 0);
                   INSERT INTO OrderDiscountDetailFront (OrderDetailID, TransactionID, ComputerID, FoodID, EachProductOtherDiscount, SalePrice, TotalRetailPrice, TotalPrice)
                     VALUES (1, {trans}, {shop}, {t + 1}, 10, 100, 110, 110), (2, {trans}, {shop}, {t + 2}, 0, 40, 40, 40);");
        }

        static (string, object)[] Table(int shop, int table, params (string, object)[] more) =>
            new (string, object)[] { ("iShopID", shop), ("iComputerID", shop), ("iStaffID", shop), ("iTableID", table) }.Concat(more).ToArray();

        [Fact]
        public void BillDetail_LinesTotalsServiceChargeAndVat()
        {
            ShopWithBill(800);
            JsonElement bill = Result("WSiOrder_JSON_ShowSummaryBillDetail", Table(800, 8001, ("szReason", ""), ("szDeviceCode", "TAB")));
            JsonElement lines = bill.GetProperty("xListOrderDetail");
            Assert.Equal(new[] { "Latte", "Cake" }, lines.EnumerateArray().Select(l => l.GetProperty("szProductName").GetString()));
            Assert.Equal(100m, lines[0].GetProperty("fTotalPrice").GetDecimal());
            Assert.Equal(10m, lines[0].GetProperty("fItemDiscount").GetDecimal());
            JsonElement header = bill.GetProperty("xTransaction");
            Assert.Equal(150m, header.GetProperty("fTotalItemPrice").GetDecimal());
            Assert.Equal(10m, header.GetProperty("fTotalDiscount").GetDecimal());
            Assert.Equal(140m, header.GetProperty("fGrandTotalPrice").GetDecimal());
            Assert.Equal("Ann Lee", header.GetProperty("szOpenStaffBy").GetString());
            Assert.Equal(10m, bill.GetProperty("fServiceChargeAmount").GetDecimal());
            // 7 % inside the latte's 110 (100 and its service charge) and added on the cake's 40.
            Assert.Equal(10.00m, bill.GetProperty("fVatAmount").GetDecimal());
            Assert.Equal(152.80m, bill.GetProperty("fTotalPayAmount").GetDecimal());
            Assert.Equal(8001, bill.GetProperty("TableID").GetInt32());

            JsonElement named = Result("WSiOrder_JSON_ShowSummaryBillDetailWithLangID", Table(800, 8001, ("szReason", ""), ("szDeviceCode", "TAB"), ("langId", 2)));
            Assert.Equal("Cafe latte", named.GetProperty("xListOrderDetail")[0].GetProperty("szProductName").GetString());

            Assert.Equal(-1, Json("WSiOrder_JSON_ShowSummaryBillDetail", Table(800, 8002, ("szReason", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void PrintCheckBill_AndRepeat_ReachThePrintServer()
        {
            ShopWithBill(810);
            string[] messages = DeviceMessagesDuring(() =>
                Assert.Equal(0, Json("WSiOrder_JSON_TablePrintLongBill", Table(810, 8101, ("szReason", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32()), 1);
            Assert.Contains("6005 102|810|1|810|810|", messages);
            messages = DeviceMessagesDuring(() =>
                Assert.Equal(0, Json("WSiOrder_JSON_RepeatOrderTable", Table(810, 8101, ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32()), 1);
            Assert.Contains("6005 102|810|1|810|810|", messages);
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT NoPrintBillDetail FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=810")));
        }

        [Fact]
        public void MergeTable_TheBillJoinsTheOtherTablesBill()
        {
            ShopWithBill(820);
            Bill(820, 8202, 2, 2);
            Sql("INSERT INTO OrderCommentLinkFront (TransactionID, ComputerID, OrderDetailID, ProductID, Amount, CommentForOrderID) VALUES (1, 820, 3, 9, 1, 1);");

            JsonElement merged = Json("WSiOrder_JSON_MergeTable", ("iShopID", 820), ("iComputerID", 820), ("iStaffID", 820), ("iCurTableID", 8201), ("iMergeToTableID", 8202),
                ("szListReasonID", "[]"), ("szReasonMergeTable", "one party"), ("szDeviceCode", "TAB"));
            Assert.Equal(0, merged.GetProperty("iResultID").GetInt32());
            Assert.Equal("1,2,3,4", Scalar("SELECT GROUP_CONCAT(OrderDetailID ORDER BY OrderDetailID) FROM OrderDetailFront WHERE TransactionID=2 AND ComputerID=820"));
            Assert.Equal("5|3", Scalar("SELECT CONCAT_WS('|', OrderDetailID, CommentForOrderID) FROM OrderCommentLinkFront WHERE TransactionID=2 AND ComputerID=820"));
            Assert.Equal(5, Convert.ToInt32(Scalar("SELECT NoCustomer FROM OrderTransactionFront WHERE TransactionID=2 AND ComputerID=820")));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=820"));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=8201")));
            Assert.Equal(280m, Result("WSiOrder_JSON_ShowSummaryBillDetail", Table(820, 8202, ("szReason", ""), ("szDeviceCode", "TAB"))).GetProperty("xTransaction").GetProperty("fGrandTotalPrice").GetDecimal());

            Assert.Equal(-1, Json("WSiOrder_JSON_MergeTable", ("iShopID", 820), ("iComputerID", 820), ("iStaffID", 820), ("iCurTableID", 8203), ("iMergeToTableID", 8202),
                ("szListReasonID", ""), ("szReasonMergeTable", ""), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void MoveSomeItems_ToAFreeTableOpensABill()
        {
            ShopWithBill(830);
            string items = "[{\"iOrderID\":1,\"fAmount\":1},{\"iOrderID\":2,\"fAmount\":1}]";
            JsonElement moved = Json("WSiOrder_JSON_TableMoveSomeMenuItemToOtherTable", ("iShopID", 830), ("iComputerID", 830), ("iStaffID", 830), ("iFromTableID", 8301),
                ("iToTableID", 8303), ("szJSonListMoveMenuObj", items), ("szListReasonID", "[4]"), ("szReasonText", "split"), ("szDeviceCode", "TAB"));
            Assert.Equal(0, moved.GetProperty("iResultID").GetInt32());
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=8303")));

            JsonElement from = Result("WSiOrder_JSON_ShowSummaryBillDetail", Table(830, 8301, ("szReason", ""), ("szDeviceCode", "TAB")));
            JsonElement to = Result("WSiOrder_JSON_ShowSummaryBillDetail", Table(830, 8303, ("szReason", ""), ("szDeviceCode", "TAB")));
            // One latte (55, 5 off) stays; the other latte and the whole cake move.
            Assert.Equal(50m, from.GetProperty("xTransaction").GetProperty("fGrandTotalPrice").GetDecimal());
            Assert.Equal(new[] { "Latte" }, from.GetProperty("xListOrderDetail").EnumerateArray().Select(l => l.GetProperty("szProductName").GetString()));
            Assert.Equal(90m, to.GetProperty("xTransaction").GetProperty("fGrandTotalPrice").GetDecimal());
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM OrderReasonFront WHERE ReasonID=4 AND ReasonText='split' AND TableID=8301"));

            JsonElement refused = Json("WSiOrder_JSON_TableMoveSomeMenuItemToOtherTable", ("iShopID", 830), ("iComputerID", 830), ("iStaffID", 830), ("iFromTableID", 8301),
                ("iToTableID", 8303), ("szJSonListMoveMenuObj", "[{\"iOrderID\":9,\"fAmount\":1}]"), ("szListReasonID", ""), ("szReasonText", ""), ("szDeviceCode", "TAB"));
            Assert.Contains("Order line not found : 9", refused.GetProperty("szResultData").GetString());
        }

        [Fact]
        public void VoidItems_WithAndWithoutTheTableLock()
        {
            ShopWithBill(840);
            JsonElement voided = Json("WSiOrder_JSON_TableDeleteMenuItems", Table(840, 8401, ("szListOrderID", "[2]"), ("szListReasonID", "[6]"), ("szReasonDelete", "cold"), ("szDeviceCode", "TAB")));
            Assert.Equal(0, voided.GetProperty("iResultID").GetInt32());
            Assert.Equal(99, Convert.ToInt32(Scalar("SELECT OrderStatusID FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=840 AND OrderDetailID=2")));
            Assert.Equal("2|6|cold", Scalar("SELECT CONCAT_WS('|', OrderDetailID, ReasonID, ReasonText) FROM OrderReasonFront WHERE TransactionID=1 AND ComputerID=840"));

            // A table held by another device: refused, unless the caller bypasses the lock.
            Sql("UPDATE TableNo SET CurrentAccessComputer=99 WHERE TableID=8401;");
            Assert.Equal(-1, Json("WSiOrder_JSON_TableDeleteMenuItems", Table(840, 8401, ("szListOrderID", "[1]"), ("szListReasonID", ""), ("szReasonDelete", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
            Assert.Equal(-1, Json("WSiOrder_JSON_TableDeleteMenuItemsByPassAccessComputer", Table(840, 8401, ("szListOrderID", "[2]"), ("szListReasonID", ""), ("szReasonDelete", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Json("WSiOrder_JSON_TableDeleteMenuItemsWithAmountByPassAccessComputer", Table(840, 8401, ("szListOrderID", "[1]"), ("szDeleteAmount", "[1]"),
                ("szListReasonID", ""), ("szReasonDelete", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=840 AND OrderStatusID<3"));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT CurrentAccessComputer FROM TableNo WHERE TableID=8401")));
        }

        [Fact]
        public void TableLayout_FromTheShippedLayoutFile()
        {
            JsonElement layout = Json("WSiOrder_JSON_LoadTableLayoutData", ("iShopID", 1), ("szDeviceCode", "TAB"));
            JsonElement zone = layout.GetProperty("xListZoneInfo")[0];
            Assert.Equal("Hall.png", zone.GetProperty("szBkZoneFileName").GetString());
            Assert.Equal(2, zone.GetProperty("iTotalTableObj").GetInt32());
            JsonElement second = zone.GetProperty("xAryTableObjInfo")[1];
            Assert.Equal(120, second.GetProperty("iLocation_X").GetInt32());
            Assert.Equal(2, second.GetProperty("iDbTableID").GetInt32());
            Assert.Equal("Round table", second.GetProperty("szTableObjName").GetString());
            Assert.Equal(14, layout.GetProperty("xTableObjSetting").GetProperty("xFontTblObjName").GetProperty("iFontSize").GetInt32());
        }

        [Fact]
        public void KitchenProgress_ListAndSetTheCheckerStatus()
        {
            ShopWithBill(850);
            Sql("INSERT INTO OrderProcessDetailFront (ProcessID, SubmitOrderDateTime) VALUES (101, NOW() - INTERVAL 12 MINUTE);");

            JsonElement lines = Result("WSiOrder_JSON_KdsGetKitchenOrderInfoOfTable", ("iShopID", 850), ("iTableID", 8501), ("iSortBy", 0), ("szDeviceCode", "TAB"));
            JsonElement latte = lines[0];
            Assert.Equal(101, latte.GetProperty("iProcessID").GetInt32());
            Assert.Equal(1, latte.GetProperty("iIsSendKDS").GetInt32());
            Assert.Equal(0, latte.GetProperty("iProcessStatusID").GetInt32());
            Assert.Equal(12, latte.GetProperty("iWaitMinTime").GetInt32());
            Assert.Equal(0, lines[1].GetProperty("iIsSendKDS").GetInt32());

            Assert.Equal(0, Json("WSiOrder_JSON_SetCheckerStatus", ("shopId", 850), ("staffId", 1), ("orderProcessJson", "[{\"iProcessID\":101,\"iProcessStatusID\":0}]")).GetProperty("iResultID").GetInt32());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OrderProcessDetailFront WHERE ProcessID=101 AND ProcessStatusID=1 AND FinishDateTime IS NOT NULL"));
            Assert.Equal(1, Result("WSiOrder_JSON_KdsGetKitchenOrderInfoOfTable", ("iShopID", 850), ("iTableID", 8501), ("iSortBy", 1), ("szDeviceCode", "TAB"))[0].GetProperty("iProcessStatusID").GetInt32());

            Assert.Equal(0, Json("WSiOrder_JSON_SetCheckerStatus", ("shopId", 850), ("staffId", 1), ("orderProcessJson", "[{\"iProcessID\":101,\"iProcessStatusID\":1}]")).GetProperty("iResultID").GetInt32());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OrderProcessDetailFront WHERE ProcessID=101 AND ProcessStatusID=0 AND FinishDateTime IS NULL"));
        }
    }
}
