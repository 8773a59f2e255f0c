/*
 * Integration tests that drive the web service's table and bill calls against a database seeded
 * per test. Each test takes its own shop number and derives table, product and menu IDs from it
 * (shop times ten plus one to three), so the rows it checks are its own. ShopWithVatBill and
 * VatBill build a priced bill, Table builds the common call parameters, and the seeding helpers
 * from Service and QueueTests supply the rest. Json is used where a test reads iResultID or
 * szResultData from the reply, and Result where it reads the returned bill or preview.
 * ProgramPropertyValue and ProgramProperty rows are shared by every shop, so tests that add them
 * delete them again in finally.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;
using static WebService_mPOS.Tests.QueueTests;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// The bill of a table: its detail, the bill preview, the business date, the questionnaire and
    /// guest count, merging tables, moving and voiding items, and the table layout.
    /// </summary>
    public class BillAndTableTests
    {
        /// <summary>
        /// A shop (10 % service charge, 7 % VAT) with tables T1 to T3 and on T1 an open bill: two
        /// lattes at 55 with 10 off (VAT inside, service charge) and a cake at 40 (VAT added, no
        /// service charge).
        /// </summary>
        internal static void ShopWithVatBill(int shop)
        {
            // For shop 800 this gives tables 8001 to 8003 and products 8001 (Latte) and 8002
            // (Cake). The staff row uses the shop number as StaffID, which is also the iStaffID
            // that Table passes.
            int t = shop * 10;
            // T1 is inserted with Status 1 and T2 and T3 with 0, matching the single open bill on
            // T1. Only the latte gets a MenuItem row, and its MenuName_2 'Cafe latte' is the name
            // expected back for langId 2.
            OpenShop(shop, "ShopType, ServiceCharge", "1, 10", $@"INSERT INTO CompanyProfile (CompanyID, CompanyVAT) VALUES ({shop}, 7);
                INSERT INTO TableNo (TableID, ZoneID, TableName, Capacity, Status) VALUES ({t + 1}, 0, 'T1', 4, 1), ({t + 2}, 0, 'T2', 4, 0), ({t + 3}, 0, 'T3', 4, 0);
                INSERT INTO Products (ProductID, ProductName) VALUES ({t + 1}, 'Latte'), ({t + 2}, 'Cake');
                INSERT INTO MenuItem (MenuItemID, ProductID, MenuName_0, MenuName_1, MenuName_2) VALUES ({t + 1}, {t + 1}, 'Latte', '', 'Cafe latte');
                INSERT INTO Staffs (StaffID, StaffFirstName, StaffLastName) VALUES ({shop}, 'Ann', 'Lee');");
            // Transaction 1 on T1 with 3 guests; MergeTable adds this count to the other bill's.
            VatBill(shop, t + 1, 1, 3);
        }

        internal static void VatBill(int shop, int table, int trans, int customers)
        {
            int t = shop * 10;
            OpenBill(shop, table, trans, customers);
            Sql($@"INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderStatusID, SaleMode, Amount, Price, OrderStaffID, VATType, HasServiceCharge, ProcessID)
                     VALUES (1, {trans}, {shop}, {t + 1}, 2, 1, 2, 55, {shop}, 2, 1, {trans * 100 + 1}), (2, {trans}, {shop}, {t + 2}, 2, 1, 1, 40, {shop}, 1, 0, 0);
                   INSERT INTO OrderDiscountDetailFront (OrderDetailID, TransactionID, ComputerID, FoodID, EachProductOtherDiscount, SalePrice, TotalRetailPrice, TotalPrice)
                     VALUES (1, {trans}, {shop}, {t + 1}, 10, 100, 110, 110), (2, {trans}, {shop}, {t + 2}, 0, 40, 40, 40);");
        }

        /// <summary>
        /// Shop, computer, staff and table come first, with computer and staff reusing the shop
        /// number, and any extra pairs follow. For example, Table(800, 8001, ("szReason", ""))
        /// gives five pairs.
        /// </summary>
        internal static (string, object)[] Table(int shop, int table, params (string, object)[] more) =>
            new (string, object)[] { ("iShopID", shop), ("iComputerID", shop), ("iStaffID", shop), ("iTableID", table) }.Concat(more).ToArray();

        /// <summary>Shop with T1 seated on an open bill (transaction 1, 2 guests).</summary>
        internal static void SeatedTable(int shop)
        {
            // T1 (shop * 10 + 1) is seated on transaction 1 with 2 guests, the starting count that
            // the guest tests change.
            ShopWithWaitingParty(shop);
            OpenBill(shop, shop * 10 + 1, 1, 2);
        }

        [Fact]
        public void BillDetail_LinesTotalsServiceChargeAndVat()
        {
            ShopWithVatBill(800);
            JsonElement bill = Result("WSiOrder_JSON_ShowSummaryBillDetail", Table(800, 8001, ("szReason", ""), ("szDeviceCode", "TAB")));
            JsonElement lines = bill.GetProperty("xListOrderDetail");
            Assert.Equal(new[] { "Latte", "Cake" }, lines.EnumerateArray().Select(l => l.GetProperty("szProductName").GetString()));
            // fTotalPrice is the line after its discount: 2 × 55 = 110, less 10, gives 100.
            Assert.Equal(100m, lines[0].GetProperty("fTotalPrice").GetDecimal());
            Assert.Equal(10m, lines[0].GetProperty("fItemDiscount").GetDecimal());
            JsonElement header = bill.GetProperty("xTransaction");
            // 110 for the lattes plus 40 for the cake makes 150, and 140 after the 10 discount.
            Assert.Equal(150m, header.GetProperty("fTotalItemPrice").GetDecimal());
            Assert.Equal(10m, header.GetProperty("fTotalDiscount").GetDecimal());
            Assert.Equal(140m, header.GetProperty("fGrandTotalPrice").GetDecimal());
            Assert.Equal("Ann Lee", header.GetProperty("szOpenStaffBy").GetString());
            // 10 % of the latte's 100; the cake has no service charge.
            Assert.Equal(10m, bill.GetProperty("fServiceChargeAmount").GetDecimal());
            // 7 % inside the latte's 110 (100 and its service charge) and added on the cake's 40.
            Assert.Equal(10.00m, bill.GetProperty("fVatAmount").GetDecimal());
            // 140 plus the 10 service charge plus 2.80 VAT added on the cake gives 152.80. The
            // latte's 7.20 (110 × 7 / 107) is inside its price, and 7.20 + 2.80 is the 10.00
            // above.
            Assert.Equal(152.80m, bill.GetProperty("fTotalPayAmount").GetDecimal());
            Assert.Equal(8001, bill.GetProperty("TableID").GetInt32());

            JsonElement named = Result("WSiOrder_JSON_ShowSummaryBillDetailWithLangID", Table(800, 8001, ("szReason", ""), ("szDeviceCode", "TAB"), ("langId", 2)));
            Assert.Equal("Cafe latte", named.GetProperty("xListOrderDetail")[0].GetProperty("szProductName").GetString());

            // T2 has no open bill, so the call answers -1.
            Assert.Equal(-1, Json("WSiOrder_JSON_ShowSummaryBillDetail", Table(800, 8002, ("szReason", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void BillPreview_TotalsAndNothingLeftBehind()
        {
            ShopWithWaitingParty(940);
            Sql("UPDATE Products SET PrinterID=NULL WHERE ProductID=9401;");
            // A preview of the Latte order from QueueTests for shop 940 by staff 5.
            JsonElement preview = Result("WSiOrder_JSON_CheckSummaryBillDummy", ("iShopID", 940), ("iComputerID", 940), ("iMemberID", 0), ("iStaffID", 5),
                ("szDeviceCode", "TAB"), ("szJSon_OrderTransData", Latte(940)));
            Assert.Equal(110m, preview.GetProperty("xTransaction").GetProperty("fTotalItemPrice").GetDecimal());
            Assert.Equal(10m, preview.GetProperty("xTransaction").GetProperty("fTotalDiscount").GetDecimal());
            // 110 of items less the 10 discount leaves 100 to pay.
            Assert.Equal(100m, preview.GetProperty("fTotalPayAmount").GetDecimal());
            // The preview is only computed: no transaction, order line or discount row is left
            // behind for computer 940.
            Assert.Equal(0L, Scalar("SELECT (SELECT COUNT(*) FROM OrderTransactionFront WHERE ComputerID=940) + (SELECT COUNT(*) FROM OrderDetailFront WHERE ComputerID=940) "
                + "+ (SELECT COUNT(*) FROM OrderDiscountDetailFront WHERE ComputerID=940)"));
        }

        [Fact]
        public void BillPreview_RefusesProductsThatMayNotBeOrderedTogether()
        {
            ShopWithWaitingParty(950);
            // Beer 9502 may not be ordered with latte 9501. The property row is section 1 (POS),
            // ID 148 (OrderTogether), value 1 (CheckNotOrderTogether), as in
            // ProgramPropertyFunction, which reads it by section and property only.
            Sql(@"INSERT INTO Session (SessionID, ComputerID, SessionDate, ProductLevelID) VALUES (1, 950, CURDATE(), 950);
                  INSERT INTO Products (ProductID, ProductName, ProductSet) VALUES (9502, 'Beer', 1);
                  INSERT INTO ProductNotOrderTogether (ProductID, NotOrderWithProductID) VALUES (9502, 9501);
                  INSERT INTO ProgramPropertyValue (ProgramTypeID, PropertyID, KeyID, PropertyValue) VALUES (1, 148, 0, 1);");
            // The finally removes the row because GetProgramPropertyValueInDB does not filter by
            // shop, so the row would switch the check on for every other test.
            try
            {
                // A latte at 55 and a beer at 90, each with quantity 1 and sale mode 1.
                string order = JsonSerializer.Serialize(new
                {
                    xListOrderItem = new[] { new { iProductID = 9501, fProductPrice = 55m, fProductQty = 1m, szOrderComment = "", iSaleMode = 1 }, new { iProductID = 9502, fProductPrice = 90m, fProductQty = 1m, szOrderComment = "", iSaleMode = 1 } },
                    szTransNote = ""
                });
                JsonElement refused = Json("WSiOrder_JSON_CheckSummaryBillDummy", ("iShopID", 950), ("iComputerID", 950), ("iMemberID", 0), ("iStaffID", 5),
                    ("szDeviceCode", "TAB"), ("szJSon_OrderTransData", order));
                Assert.Equal(-1, refused.GetProperty("iResultID").GetInt32());
                Assert.Equal("Beer cannot be ordered together with Latte", refused.GetProperty("szResultData").GetString());
                // With the check still on, the latte alone is accepted.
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
            ShopWithWaitingParty(960);
            JsonElement open = Json("WSiOrder_JSON_GetCurrentSaleDate", ("iShopID", 960), ("iComputerID", 960), ("szDeviceCode", "TAB"));
            Assert.Equal(0, open.GetProperty("iResultID").GetInt32());
            // While the day is open, the reply carries today's date as yyyy-MM-dd.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), open.GetProperty("szResultData").GetString());
            // Closing the day for this shop's product level makes the same call answer -1.
            Sql("UPDATE SessionEndDayDetail SET IsEndDay=1 WHERE ProductLevelID=960;");
            Assert.Equal(-1, Json("WSiOrder_JSON_GetCurrentSaleDate", ("iShopID", 960), ("iComputerID", 960), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void Questionnaire_AnswersSetTheGuestCount()
        {
            SeatedTable(970);
            // Property 1075 has KeyTypeID 2, and its value row is keyed by KeyID 970, the shop
            // number, unlike the order-together row, which uses KeyID 0.
            Sql(@"INSERT INTO QuestionDefineDataGroup (QDDGID, QDDGName) VALUES (97, 'Guests');
                  INSERT INTO QuestionDefineData (QDDID, QDDGID, QDDDisplayNameInFront) VALUES (971, 97, 'Adults'), (972, 97, 'Children');
                  INSERT INTO QuestionShopLink (QDDID, ShopID) VALUES (971, 970), (972, 970);
                  INSERT INTO ProgramProperty (ProgramTypeID, PropertyID, KeyTypeID) VALUES (1, 1075, 2);
                  INSERT INTO ProgramPropertyValue (ProgramTypeID, PropertyID, KeyID, PropertyValue) VALUES (1, 1075, 970, 2);");
            try
            {
                // The answers give 3 adults and 2 children by value, and only the second carries
                // text.
                string answers = "[{\"iQuestionID\":971,\"iAnsOptionID\":0,\"fAnsValue\":3},{\"iQuestionID\":972,\"iAnsOptionID\":0,\"fAnsValue\":2,\"szAnsText\":\"high chair\"}]";
                Assert.Equal(0, Json("WSiOrder_JSON_SendAnswerQuestion", ("iShopID", 970), ("iComputerID", 970), ("iStaffID", 5), ("iTableID", 9701),
                    ("szDeviceCode", "TAB"), ("szJSon_ListAnswerQuestion", answers)).GetProperty("iResultID").GetInt32());
                // The answer values, 3 + 2, replace SeatedTable's 2 guests, which gives 5.
                Assert.Equal(5, Convert.ToInt32(Scalar("SELECT NoCustomer FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=970")));

                JsonElement current = Json("WSiOrder_JSON_GetCurrentAnswerQuestion", ("iShopID", 970), ("iComputerID", 970), ("iStaffID", 5), ("iTableID", 9701), ("szDeviceCode", "TAB"));
                JsonElement list = JsonDocument.Parse(current.GetProperty("szResultData").GetString()).RootElement;
                // The answer sent without szAnsText comes back as "".
                Assert.Equal(new[] { "", "high chair" }, list.EnumerateArray().Select(a => a.GetProperty("szAnsText").GetString()));
                Assert.Equal("Guests", JsonDocument.Parse(current.GetProperty("szExtraString").GetString()).RootElement[0].GetProperty("szQuestionName").GetString());

                // T2 (9702) has no bill, so there are no answers to read and the call answers -1.
                Assert.Equal(-1, Json("WSiOrder_JSON_GetCurrentAnswerQuestion", ("iShopID", 970), ("iComputerID", 970), ("iStaffID", 5), ("iTableID", 9702), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            }
            finally
            {
                Sql("DELETE FROM ProgramProperty WHERE PropertyID=1075; DELETE FROM ProgramPropertyValue WHERE PropertyID=1075;");
            }
        }

        [Fact]
        public void GuestCount_ReadAndUpdate()
        {
            SeatedTable(1000);
            // The guest count comes back as text in szResultData.
            JsonElement count = Json("WSiOrder_JSON_GetToalCustomerForTableID", ("iShopID", 1000), ("iComputerID", 1000), ("iStaffID", 5), ("iTableID", 10001), ("szDeviceCode", "TAB"));
            Assert.Equal("2", count.GetProperty("szResultData").GetString());
            // The update finds the bill by transaction and computer ID, not by table.
            Assert.Equal(0, Json("WSiOrder_JSON_UpdateCustomerNoFromTransaction", ("iShopID", 1000), ("iComputerID", 1000), ("iStaffID", 5), ("iNoCustomer", 6),
                ("iDbTransID", 1), ("iDbCompID", 1000), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            Assert.Equal("6", Json("WSiOrder_JSON_GetToalCustomerForTableID", ("iShopID", 1000), ("iComputerID", 1000), ("iStaffID", 5), ("iTableID", 10001), ("szDeviceCode", "TAB")).GetProperty("szResultData").GetString());
        }

        [Fact]
        public void MergeTable_TheBillJoinsTheOtherTablesBill()
        {
            ShopWithVatBill(820);
            // T2 gets its own bill, transaction 2 with 2 guests, with the same lines as T1's.
            VatBill(820, 8202, 2, 2);
            Sql("INSERT INTO OrderCommentLinkFront (TransactionID, ComputerID, OrderDetailID, ProductID, Amount, CommentForOrderID) VALUES (1, 820, 3, 9, 1, 1);");

            JsonElement merged = Json("WSiOrder_JSON_MergeTable", ("iShopID", 820), ("iComputerID", 820), ("iStaffID", 820), ("iCurTableID", 8201), ("iMergeToTableID", 8202),
                ("szListReasonID", "[]"), ("szReasonMergeTable", "one party"), ("szDeviceCode", "TAB"));
            Assert.Equal(0, merged.GetProperty("iResultID").GetInt32());
            Assert.Equal("1,2,3,4", Scalar("SELECT GROUP_CONCAT(OrderDetailID ORDER BY OrderDetailID) FROM OrderDetailFront WHERE TransactionID=2 AND ComputerID=820"));
            Assert.Equal("5|3", Scalar("SELECT CONCAT_WS('|', OrderDetailID, CommentForOrderID) FROM OrderCommentLinkFront WHERE TransactionID=2 AND ComputerID=820"));
            // 3 guests from T1 plus 2 from T2.
            Assert.Equal(5, Convert.ToInt32(Scalar("SELECT NoCustomer FROM OrderTransactionFront WHERE TransactionID=2 AND ComputerID=820")));
            // T1's transaction is gone and the table reads free again.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=820"));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=8201")));
            // Two identical bills at 140 each give 280.
            Assert.Equal(280m, Result("WSiOrder_JSON_ShowSummaryBillDetail", Table(820, 8202, ("szReason", ""), ("szDeviceCode", "TAB"))).GetProperty("xTransaction").GetProperty("fGrandTotalPrice").GetDecimal());

            // T3 has no bill to merge, so the call answers -1.
            Assert.Equal(-1, Json("WSiOrder_JSON_MergeTable", ("iShopID", 820), ("iComputerID", 820), ("iStaffID", 820), ("iCurTableID", 8203), ("iMergeToTableID", 8202),
                ("szListReasonID", ""), ("szReasonMergeTable", ""), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void MoveSomeItems_ToAFreeTableOpensABill()
        {
            ShopWithVatBill(830);
            string items = "[{\"iOrderID\":1,\"fAmount\":1},{\"iOrderID\":2,\"fAmount\":1}]";
            JsonElement moved = Json("WSiOrder_JSON_TableMoveSomeMenuItemToOtherTable", ("iShopID", 830), ("iComputerID", 830), ("iStaffID", 830), ("iFromTableID", 8301),
                ("iToTableID", 8303), ("szJSonListMoveMenuObj", items), ("szListReasonID", "[4]"), ("szReasonText", "split"), ("szDeviceCode", "TAB"));
            Assert.Equal(0, moved.GetProperty("iResultID").GetInt32());
            // T3 was free with Status 0; receiving items opens a bill on it and sets Status 1.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=8303")));

            JsonElement from = Result("WSiOrder_JSON_ShowSummaryBillDetail", Table(830, 8301, ("szReason", ""), ("szDeviceCode", "TAB")));
            JsonElement to = Result("WSiOrder_JSON_ShowSummaryBillDetail", Table(830, 8303, ("szReason", ""), ("szDeviceCode", "TAB")));
            // One latte (55, 5 off) stays; the other latte and the whole cake move.
            Assert.Equal(50m, from.GetProperty("xTransaction").GetProperty("fGrandTotalPrice").GetDecimal());
            Assert.Equal(new[] { "Latte" }, from.GetProperty("xListOrderDetail").EnumerateArray().Select(l => l.GetProperty("szProductName").GetString()));
            // The moved latte takes half the 10 discount, so 50, plus the cake's 40 gives 90.
            Assert.Equal(90m, to.GetProperty("xTransaction").GetProperty("fGrandTotalPrice").GetDecimal());
            // One reason row is written for each moved line, both against the source table.
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM OrderReasonFront WHERE ReasonID=4 AND ReasonText='split' AND TableID=8301"));

            JsonElement refused = Json("WSiOrder_JSON_TableMoveSomeMenuItemToOtherTable", ("iShopID", 830), ("iComputerID", 830), ("iStaffID", 830), ("iFromTableID", 8301),
                ("iToTableID", 8303), ("szJSonListMoveMenuObj", "[{\"iOrderID\":9,\"fAmount\":1}]"), ("szListReasonID", ""), ("szReasonText", ""), ("szDeviceCode", "TAB"));
            // An order ID that T1's bill doesn't have is refused, with the ID in the message.
            Assert.Contains("Order line not found : 9", refused.GetProperty("szResultData").GetString());
        }

        [Fact]
        public void VoidItems_WithAndWithoutTheTableLock()
        {
            ShopWithVatBill(840);
            JsonElement voided = Json("WSiOrder_JSON_TableDeleteMenuItems", Table(840, 8401, ("szListOrderID", "[2]"), ("szListReasonID", "[6]"), ("szReasonDelete", "cold"), ("szDeviceCode", "TAB")));
            Assert.Equal(0, voided.GetProperty("iResultID").GetInt32());
            // A voided line stays on the bill with OrderStatusID 99.
            Assert.Equal(99, Convert.ToInt32(Scalar("SELECT OrderStatusID FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=840 AND OrderDetailID=2")));
            Assert.Equal("2|6|cold", Scalar("SELECT CONCAT_WS('|', OrderDetailID, ReasonID, ReasonText) FROM OrderReasonFront WHERE TransactionID=1 AND ComputerID=840"));

            // A table held by another device: refused, unless the caller bypasses the lock.
            Sql("UPDATE TableNo SET CurrentAccessComputer=99 WHERE TableID=8401;");
            // The plain call is refused while computer 99 holds the table.
            Assert.Equal(-1, Json("WSiOrder_JSON_TableDeleteMenuItems", Table(840, 8401, ("szListOrderID", "[1]"), ("szListReasonID", ""), ("szReasonDelete", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
            Assert.Equal(-1, Json("WSiOrder_JSON_TableDeleteMenuItemsByPassAccessComputer", Table(840, 8401, ("szListOrderID", "[2]"), ("szListReasonID", ""), ("szReasonDelete", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
            // One of the two lattes: it is split off and voided, the line keeps the other.
            Assert.Equal(0, Json("WSiOrder_JSON_TableDeleteMenuItemsWithAmountByPassAccessComputer", Table(840, 8401, ("szListOrderID", "[1]"), ("szDeleteAmount", "[1]"),
                ("szListReasonID", ""), ("szReasonDelete", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
            Assert.Equal("1:1.0000:2|3:1.0000:99", Scalar("SELECT GROUP_CONCAT(CONCAT_WS(':', OrderDetailID, Amount, OrderStatusID) ORDER BY OrderDetailID SEPARATOR '|') "
                + "FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=840 AND ProductID=8401"));
            // After the bypass call the table's holder reads 0, so the plain call below is no
            // longer refused.
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT CurrentAccessComputer FROM TableNo WHERE TableID=8401")));
            Assert.Equal(0, Json("WSiOrder_JSON_TableDeleteMenuItemsWithAmount", Table(840, 8401, ("szListOrderID", "[1]"), ("szDeleteAmount", "[1]"),
                ("szListReasonID", ""), ("szReasonDelete", ""), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
            // By now the cake, the split-off latte and the last latte are all voided, so no line
            // is below status 3.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=840 AND OrderStatusID<3"));
        }

        [Fact]
        public void TableLayout_FromTheShippedLayoutFile()
        {
            // Shop 1 has no rows seeded here; zones and tables come from the layout file.
            JsonElement layout = Json("WSiOrder_JSON_LoadTableLayoutData", ("iShopID", 1), ("szDeviceCode", "TAB"));
            JsonElement zone = layout.GetProperty("xListZoneInfo")[0];
            Assert.Equal("Hall.png", zone.GetProperty("szBkZoneFileName").GetString());
            // The first zone holds two table objects, and the second of them sits at X 120 and is
            // bound to database table 2.
            Assert.Equal(2, zone.GetProperty("iTotalTableObj").GetInt32());
            JsonElement second = zone.GetProperty("xAryTableObjInfo")[1];
            Assert.Equal(120, second.GetProperty("iLocation_X").GetInt32());
            Assert.Equal(2, second.GetProperty("iDbTableID").GetInt32());
            Assert.Equal("Round table", second.GetProperty("szTableObjName").GetString());
            Assert.Equal(14, layout.GetProperty("xTableObjSetting").GetProperty("xFontTblObjName").GetProperty("iFontSize").GetInt32());
        }
    }
}
