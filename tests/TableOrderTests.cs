using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;
using static WebService_mPOS.Tests.PrintingTests;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// Table and sale-mode orders, whole-bill comments, the open-order view, the call for the bill
    /// and moving a table.
    /// </summary>
    public class TableOrderTests
    {
        /// <summary>
        /// A shop with an open sale day, a tablet that prints to the kitchen, tables T1 to T3 and a
        /// menu: Latte (55), Oat milk (a priced comment, 10), No sugar (a plain comment) and a
        /// Breakfast set (ProductSet 7) of which Toast is a choice.
        /// </summary>
        internal static void ShopWithMenu(int shop)
        {
            // IDs are shop × 10 plus 1 to 5, so shop 210 gets products and tables 2101 to 2105. A
            // table and a product can share a number, as T1 and Latte both do with 2101.
            int p = shop * 10;
            // ComputerID equals the shop number, which OrderTable also sends as iComputerID.
            // SaleMode has no shop column, so INSERT IGNORE lets every later test run the same
            // statement without a key clash. Only the Take away mode has the prefix that the
            // open-order view puts before line names.
            OpenShop(shop, "ShopType, ServiceCharge", "1, 10", $@"INSERT INTO ComputerName (ComputerID, ComputerName, ComputerType, PrintToKitchen) VALUES ({shop}, 'Tablet', 2, 1);
                INSERT INTO TableZone (ZoneID, ZoneName, ShopID) VALUES ({shop}, 'Hall', {shop});
                INSERT INTO TableNo (TableID, ZoneID, TableName, Capacity, Status, TableNumber)
                  VALUES ({p + 1}, {shop}, 'T1', 4, 0, 1), ({p + 2}, {shop}, 'T2', 4, 0, 2), ({p + 3}, {shop}, 'T3', 2, 0, 3);
                INSERT IGNORE INTO SaleMode (SaleModeID, SaleModeName, PrefixText) VALUES (1, 'Eat in', ''), (2, 'Take away', 'TW');
                INSERT INTO Products (ProductID, ProductCode, ProductName, ProductSet, HasServiceCharge, VATType)
                  VALUES ({p + 1}, 'LAT', 'Latte', 1, 1, 2), ({p + 2}, 'OAT', 'Oat milk', 15, 1, 2), ({p + 3}, 'NOS', 'No sugar', 14, 0, 0),
                         ({p + 4}, 'BRK', 'Breakfast', 7, 1, 2), ({p + 5}, 'TST', 'Toast', 1, 1, 2);
                INSERT INTO MenuItem (MenuItemID, ProductID, MenuName_0, Activate)
                  VALUES ({p + 1}, {p + 1}, 'Latte', 1), ({p + 4}, {p + 4}, 'Breakfast', 1), ({p + 5}, {p + 5}, 'Toast', 1);
                INSERT INTO MenuComment (MenuCommentID, MenuCommentName_0) VALUES ({p + 2}, 'Oat milk');");
        }

        /// <summary>Two lattes with oat milk and no sugar, 5 off each latte.</summary>
        internal static string LatteOrder(int shop, int saleMode = 0)
        {
            int p = shop * 10;
            // The anonymous type's property names become the JSON keys the service reads, so they
            // must keep this spelling.
            return JsonSerializer.Serialize(new
            {
                xListOrderItem = new object[] { new {
                    // fDiscountPrice is per unit: two lattes at 5 off each store 10 as
                    // EachProductOtherDiscount. The two comments use IDs p+2 (priced) and p+3
                    // (plain).
                    iProductID = p + 1, fProductPrice = 55m, fProductQty = 2m, fDiscountPrice = 5m, szOrderComment = "hot", iSaleMode = saleMode,
                    xListCommentInfo = new[] { new { iCommentID = p + 2, fCommentQty = 1m, fCommentPrice = 10m }, new { iCommentID = p + 3, fCommentQty = 1m, fCommentPrice = 0m } } } },
                szTransNote = ""
            });
        }

        /// <summary>
        /// A Breakfast set at 120 with Toast as its type-7 child. The child's quantity 2 is stored
        /// as is on its own line, not multiplied by the parent's quantity 1.
        /// </summary>
        internal static string BreakfastOrder(int shop)
        {
            int p = shop * 10;
            return JsonSerializer.Serialize(new
            {
                xListOrderItem = new object[] { new {
                    iProductID = p + 4, fProductPrice = 120m, fProductQty = 1m, fDiscountPrice = 0m, iSaleMode = 0,
                    xListChildOrderSetLinkType7 = new[] { new { iProductID = p + 5, fProductPrice = 0m, fProductQty = 2m, iPGroupID = 1, iSetGroupNo = 1 } } } },
                szTransNote = ""
            });
        }

        /// <summary>
        /// The parsed answer comes back unchecked, unlike Service.Result, so refusal tests can read
        /// iResultID and szResultData themselves. The computer is the shop number, the staff is 1
        /// and the guests are always 3.
        /// </summary>
        internal static JsonElement OrderTable(int shop, int table, string order, int member = 0) =>
            Json("WSiOrder_JSON_SendTableOrderTransactionDataWithMemberID", ("iShopID", shop), ("iComputerID", shop), ("iMemberID", member), ("iStaffID", 1),
                ("iTableID", table), ("iCustomerQty", 3), ("szDeviceCode", "TAB"), ("szJSon_OrderTransData", order));

        [Fact]
        public void TableOrder_OpensTheBillAddsToItAndPrintsToTheKitchen()
        {
            ShopWithMenu(210);
            string[] messages = DeviceMessagesDuring(() => Assert.Equal(0, OrderTable(210, 2101, LatteOrder(210), member: 7).GetProperty("iResultID").GetInt32()), 1);
            Assert.Contains("6005 100|210|2101|1|210|1|", messages);
            // Ordering on a free table marks it occupied (Status 1).
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=2101")));
            // NoCustomer 3 comes from iCustomerQty, and MemberDiscountID 7 from the member
            // argument. The bill's SaleMode is 1 although the order line carried iSaleMode 0.
            Assert.Equal("1|3|7|1", Scalar("SELECT CONCAT(TransactionStatusID, '|', NoCustomer, '|', MemberDiscountID, '|', SaleMode) FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=210 AND TableID=2101"));
            // This row is what ties bill 1 of computer 210 to table 2101.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM TableNoForOrder WHERE TransactionID=1 AND ComputerID=210 AND TableNo=2101"));
            // Latte and the priced comment are lines, the plain comment is linked to the latte.
            Assert.Equal("1:2101:2.0000:55.0000:2,2:2102:1.0000:10.0000:2",
                Scalar("SELECT GROUP_CONCAT(CONCAT_WS(':', OrderDetailID, ProductID, Amount, Price, OrderStatusID) ORDER BY OrderDetailID) FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=210"));
            // 5 off each × 2 lattes = 10.
            Assert.Equal(10m, Scalar("SELECT EachProductOtherDiscount FROM OrderDiscountDetailFront WHERE TransactionID=1 AND ComputerID=210 AND OrderDetailID=1"));
            Assert.Equal("3:2103:1", Scalar("SELECT CONCAT_WS(':', OrderDetailID, ProductID, CommentForOrderID) FROM OrderCommentLinkFront WHERE TransactionID=1 AND ComputerID=210"));

            // A second order goes to the same bill, after its last number.
            Assert.Equal(0, OrderTable(210, 2101, BreakfastOrder(210)).GetProperty("iResultID").GetInt32());
            // The second order joins the open bill instead of starting another.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OrderTransactionFront WHERE ShopID=210"));
            // Numbering resumes at 4, after the comment's 3. Breakfast keeps ProductSetType 7, and
            // its Toast child is stored with -6.
            Assert.Equal("4:2104:7,5:2105:-6", Scalar("SELECT GROUP_CONCAT(CONCAT_WS(':', OrderDetailID, ProductID, ProductSetType) ORDER BY OrderDetailID) FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=210 AND OrderDetailID>3"));
            Assert.Equal(2m, Scalar("SELECT Amount FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=210 AND OrderDetailID=5"));
            // OrderLinkID 4 ties the Toast line to the Breakfast line.
            Assert.Equal(4, Convert.ToInt32(Scalar("SELECT OrderLinkID FROM OrderProductSetLinkDetailFront WHERE TransactionID=1 AND ComputerID=210 AND OrderDetailID=5")));
        }

        [Fact]
        public void TableOrder_IsRefusedForALockedTableAClosedDayAnUnknownTableOrProduct()
        {
            ShopWithMenu(220);
            // Computer 99 holding T1 makes the table locked to computer 210.
            Sql("UPDATE TableNo SET CurrentAccessComputer=99 WHERE TableID=2201;");
            JsonElement locked = OrderTable(220, 2201, LatteOrder(220));
            Assert.Equal(-1, locked.GetProperty("iResultID").GetInt32());
            Assert.Contains("Found computer access table : T1", locked.GetProperty("szResultData").GetString());

            // 2299 is not one of the shop's tables.
            Assert.Contains("TableID not found", OrderTable(220, 2299, LatteOrder(220)).GetProperty("szResultData").GetString());
            // The only "2201" in the order JSON is iProductID, so Replace turns the latte into the
            // unknown product 2209. T2 is used here because T1 is still locked.
            Assert.Contains("ProductID not found : 2209", OrderTable(220, 2202, LatteOrder(220).Replace("2201", "2209")).GetProperty("szResultData").GetString());
            // The day is closed last, so the earlier refusals come from their own causes and not
            // from a closed day.
            Sql("UPDATE SessionEndDayDetail SET IsEndDay=1 WHERE ProductLevelID=220;");
            Assert.Contains("Not found current sale date", OrderTable(220, 2202, LatteOrder(220)).GetProperty("szResultData").GetString());
            // No refused call, the locked one included, left a bill behind.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OrderTransactionFront WHERE ShopID=220"));
        }

        [Fact]
        public void SaleModeOrder_OpensABillWithoutATable()
        {
            ShopWithMenu(230);
            JsonElement result = Json("WSiOrder_JSON_SendSaleModeOrderTransactionData", ("iShopID", 230), ("iComputerID", 230), ("iStaffID", 1), ("iSaleMode", 2),
                ("iCustomerQty", 1), ("szDeviceCode", "TAB"), ("szJSon_OrderTransData", LatteOrder(230)));
            Assert.Equal(0, result.GetProperty("iResultID").GetInt32());
            // A sale-mode bill has TableID 0 and the requested SaleMode 2.
            Assert.Equal("2|0|1", Scalar("SELECT CONCAT_WS('|', SaleMode, TableID, TransactionStatusID) FROM OrderTransactionFront WHERE ShopID=230"));
            // The line takes the call's sale mode 2, even though LatteOrder sent iSaleMode 0.
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT SaleMode FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=230 AND OrderDetailID=1")));
        }

        [Fact]
        public void WholeBillComments_StoredPrintedAndListed()
        {
            ShopWithLockingBill(1940);
            // ProductSet 14 is the same plain-comment kind as No sugar.
            Sql("INSERT INTO Products (ProductID, ProductCode, ProductName, ProductSet) VALUES (19411, 'C1', 'No onion', 14);");
            string[] messages = DeviceMessagesDuring(() => Assert.Equal(0, Json("WSiOrder_JSON_SendCommentTransaction", ("iShopID", 1940), ("iComputerID", 1940), ("iStaffID", 1940),
                ("iTableID", 19401), ("szDeviceCode", "TAB"), ("szJSon_OrderCmtTransData", "[{\"iCommentID\":19411,\"fCommentQty\":1}]")).GetProperty("iResultID").GetInt32()), 1);
            // Staff 1940 appears in the message where the table orders above show staff 1.
            Assert.Contains("6005 100|1940|19401|1|1940|1940|", messages);
            // The whole-bill comment is a real OrderDetailFront line, unlike a per-item plain
            // comment, and it is left unprinted (PrintStatus 0).
            Assert.Equal("14|0|1940|C1", Scalar("SELECT CONCAT_WS('|', D.ProductSetType, D.PrintStatus, D.OrderStaffID, L.ProductCode) FROM OrderDetailFront D "
                + "JOIN OrderCommentLinkFront L ON L.TransactionID=D.TransactionID AND L.ComputerID=D.ComputerID AND L.OrderDetailID=D.OrderDetailID "
                + "WHERE D.TransactionID=1 AND D.ComputerID=1940 AND D.OrderDetailID=3"));

            JsonElement comments = JsonDocument.Parse(Call("WSiOrder_JSON_LoadCommentTransaction", ("iShopID", 1940), ("iTableID", 19401), ("szDeviceCode", "TAB"))).RootElement;
            // Single fails unless exactly one comment is listed; the three fields are joined for
            // one comparison.
            Assert.Equal("19411|C1|No onion", string.Join("|", new[] { "CommentItemID", "CommentItemCode", "CommentItemName" }.Select(f => comments.EnumerateArray().Single().GetProperty(f).ToString())));

            // A table with no open bill takes no comment.
            Sql("INSERT INTO TableNo (TableID, ZoneID, TableName, Status) VALUES (19402, 0, 'T2', 0);");
            // T2 has no bill, so the call is refused with -1.
            Assert.Equal(-1, Json("WSiOrder_JSON_SendCommentTransaction", ("iShopID", 1940), ("iComputerID", 1940), ("iStaffID", 1940),
                ("iTableID", 19402), ("szDeviceCode", "TAB"), ("szJSon_OrderCmtTransData", "[{\"iCommentID\":19411,\"fCommentQty\":1}]")).GetProperty("iResultID").GetInt32());
            // The refused call wrote no link row under transaction 0.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OrderCommentLinkFront WHERE ShopID=1940 AND TransactionID=0"));
        }

        [Fact]
        public void ViewOpenOrder_LinesTablesAndQueues()
        {
            ShopWithMenu(250);
            OrderTable(250, 2501, LatteOrder(250));
            // The same table gets a second order, with its line in Take away mode (2).
            OrderTable(250, 2501, LatteOrder(250, saleMode: 2));
            // A queue bill is inserted directly with status 9 and no table.
            Sql("INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID, QueueName, NoCustomer) VALUES (50, 250, CURDATE(), 250, 9, 'A7', 2);");

            JsonElement order = Json("WSiOrder_JSON_LoadCurrentOrderFromTableID", ("iShopID", 250), ("iTableID", 2501), ("szDeviceCode", "TAB"));
            JsonElement lines = order.GetProperty("xListOrderDetail");
            // Plain comments are not listed, and take-away lines get the "TW " prefix.
            Assert.Equal(new[] { "Latte", "Oat milk", "TW Latte", "TW Oat milk" }, lines.EnumerateArray().Select(l => l.GetProperty("szProductName").GetString()));
            // 2 × 55 minus the 10 discount gives 100.
            Assert.Equal(100m, lines[0].GetProperty("fTotalPrice").GetDecimal());
            // (2 × 55 + 10) for each of the two orders gives 240.
            Assert.Equal(240m, order.GetProperty("xTransaction").GetProperty("fTotalItemPrice").GetDecimal());
            Assert.Equal(20m, order.GetProperty("xTransaction").GetProperty("fTotalDiscount").GetDecimal());
            // 240 less the 20 discount gives 220.
            Assert.Equal(220m, order.GetProperty("xTransaction").GetProperty("fGrandTotalPrice").GetDecimal());

            JsonElement queues = Json("WSiOrder_JSON_LoadCurrentQueueListInfo", ("iShopID", 250), ("szDeviceCode", "TAB"));
            // Single requires that only the A7 queue bill is listed.
            Assert.Equal("A7", queues.EnumerateArray().Single().GetProperty("szQueueName").GetString());

            // Zone -1 with status 1 lists the occupied tables only.
            JsonElement busy = Json("WSiOrder_JSON_LoadCurrentTableListInfo", ("iShopID", 250), ("iTableZoneID", -1), ("iTableStatusID", 1), ("szDeviceCode", "TAB"));
            JsonElement table = busy.GetProperty("xListTableInfo").EnumerateArray().Single();
            Assert.Equal("T1", table.GetProperty("szTableName").GetString());
            // T1 was made with Capacity 4, but iCapacity gives the 3 guests that OrderTable sent.
            Assert.Equal(3, table.GetProperty("iCapacity").GetInt32());
            JsonElement all = Json("WSiOrder_JSON_LoadCurrentTableListInfo", ("iShopID", 250), ("iTableZoneID", -1), ("iTableStatusID", -1), ("szDeviceCode", "TAB"));
            // Status -1 lists all three tables whatever their state.
            Assert.Equal(3, all.GetProperty("xListTableInfo").GetArrayLength());
        }

        [Fact]
        public void CallForTheBill_CodesForCalledUnknownVacantAndPaid()
        {
            ShopWithMenu(260);
            OrderTable(260, 2601, LatteOrder(260));
            // Status 3 puts T3 in the state that the test name calls paid.
            Sql("UPDATE TableNo SET Status=3 WHERE TableID=2603;");
            int Code(int table) => Json("WSiOrder_JSON_CallCheckBillFromTableID", ("iShopID", 260), ("iTableID", table), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32();

            // The answer codes are 0 for a table with an open bill, 1 for an unknown table, 2 for
            // a vacant one and 3 for a status-3 one.
            Assert.Equal(0, Code(2601));
            // A successful call sets the bill's CallForCheckBill flag.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT CallForCheckBill FROM OrderTransactionFront WHERE ShopID=260")));
            Assert.Equal(1, Code(2699));
            Assert.Equal(2, Code(2602));
            Assert.Equal(3, Code(2603));
        }

        [Fact]
        public void MoveTable_TheBillGoesToAFreeTable()
        {
            ShopWithMenu(270);
            OrderTable(270, 2701, LatteOrder(270));
            // The reason must exist, because the move sends its ID in szListReasonID as a JSON
            // array.
            Sql("INSERT INTO ReasonText (ReasonID, ReasonGroupID, ReasonText) VALUES (27, 1, 'Window seat');");

            JsonElement moved = Json("WSiOrder_JSON_MoveTable", ("iShopID", 270), ("iComputerID", 270), ("iStaffID", 1), ("iCurTableID", 2701), ("iMoveToTableID", 2702),
                ("szListReasonID", "[27]"), ("szReasonMoveTable", "asked"), ("szDeviceCode", "TAB"));
            Assert.Equal(0, moved.GetProperty("iResultID").GetInt32());
            // The old table is freed (0) and the new one occupied (1).
            Assert.Equal("0|1", Scalar("SELECT CONCAT_WS('|', (SELECT Status FROM TableNo WHERE TableID=2701), (SELECT Status FROM TableNo WHERE TableID=2702))"));
            Assert.Equal(2702, Convert.ToInt32(Scalar("SELECT TableNo FROM TableNoForOrder WHERE TransactionID=1 AND ComputerID=270")));
            // The reason row keeps the table the bill left, 2701, together with the free text.
            Assert.Equal("27|asked|2701", Scalar("SELECT CONCAT_WS('|', ReasonID, ReasonText, TableID) FROM OrderReasonFront WHERE TransactionID=1 AND ComputerID=270"));
            // The bill's two listed lines (latte and oat milk) now show on T2.
            Assert.Equal(2, Json("WSiOrder_JSON_LoadCurrentOrderFromTableID", ("iShopID", 270), ("iTableID", 2702), ("szDeviceCode", "TAB")).GetProperty("xListOrderDetail").GetArrayLength());

            // An occupied table takes no other bill.
            OrderTable(270, 2703, LatteOrder(270));
            // T3 already holds its own bill, so moving T2's bill there is refused even with no
            // reasons given.
            JsonElement refused = Json("WSiOrder_JSON_MoveTable", ("iShopID", 270), ("iComputerID", 270), ("iStaffID", 1), ("iCurTableID", 2702), ("iMoveToTableID", 2703),
                ("szListReasonID", ""), ("szReasonMoveTable", ""), ("szDeviceCode", "TAB"));
            Assert.Equal(-1, refused.GetProperty("iResultID").GetInt32());
            Assert.Contains("not free", refused.GetProperty("szResultData").GetString());
        }
    }
}
