/*
 * Tests several groups of service calls against the database: the master-data load, the fast-food,
 * table and multi-table order calls, the upload of closed sales (one session, a whole day with end
 * of day, and a resend of unsent bills), the restore of a day back to a device, inventory document
 * uploads, and the SOAP checks that parse JSON. FastFoodShop seeds an open shop with a priced,
 * promoted latte. Bill and Day build the upload bodies whose numbers the asserts trace. Within a
 * fact, each assert reads rows the earlier calls left, so call order matters. Every fact that
 * touches the database uses its own shop id.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Xunit;
using static WebService_mPOS.Tests.Service;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// The master-data package, fast-food and table orders (WebService_mPOS.SalesAndOrders), sales
    /// uploads with the end of day, restoring a day, stock documents and the JSON checks.
    /// </summary>
    public class SalesAndFastFoodTests
    {
        /// <summary>
        /// An open fast-food shop (auto queue numbers) with a device and a latte (55), which a
        /// running promotion discounts by 10 %.
        /// </summary>
        static void FastFoodShop(int shop)
        {
            // p spaces ids per shop. For shop 1110 the latte is product 11101, and tables T1 and
            // T2 are 11101 and 11102.
            int p = shop * 10;
            // The shop opens as ShopType 2, FastFoodType 2, which the fast-food fact later changes
            // to 1 for each field. The price runs from yesterday to tomorrow and the promotion
            // started yesterday, so both apply today. DiscountPercent 10 is set on sale mode 0,
            // the mode the Latte body sends. DEV-{shop} is the device code the master-data call
            // passes. The Property row is added only when that table is empty.
            OpenShop(shop, "ShopType, FastFoodType, OpenHour, CloseHour", "2, 2, '2020-01-01 06:00:00', '2020-01-01 23:00:00'", $@"INSERT INTO CompanyProfile (CompanyID, CompanyName) VALUES ({shop}, 'Company {shop}');
                   INSERT INTO ComputerName (ComputerID, ComputerName, ComputerType, DeviceCode, PrintToKitchen) VALUES ({shop}, 'POS', 2, 'DEV-{shop}', 1);
                   INSERT INTO ComputerAccess (ComputerID, ProductLevelID) VALUES ({shop}, {shop});
                   INSERT INTO TableNo (TableID, ZoneID, TableName, Status) VALUES ({p + 1}, 0, 'T1', 0), ({p + 2}, 0, 'T2', 0);
                   INSERT INTO ProductGroup (ProductGroupID, ProductLevelID, ProductGroupName) VALUES ({shop}, {shop}, 'Drinks');
                   INSERT INTO ProductDept (ProductDeptID, ProductGroupID, ProductDeptName) VALUES ({shop}, {shop}, 'Coffee');
                   INSERT INTO Products (ProductID, ProductDeptID, ProductName, ProductSet, DiscountAllow) VALUES ({p + 1}, {shop}, 'Latte', 1, 1);
                   INSERT INTO ProductPrice (ProductID, SaleMode, MainPrice, ProductPrice, FromDate, ToDate) VALUES ({p + 1}, 1, 1, 55, CURDATE() - INTERVAL 1 DAY, CURDATE() + INTERVAL 1 DAY);
                   INSERT INTO PromotionPriceGroup (PriceGroupID, ProductLevelID, PromotionCode, PriceFromDate) VALUES ({shop}, {shop}, 'TEN', NOW() - INTERVAL 1 DAY);
                   INSERT INTO PromotionProductDiscount (PriceGroupID, ProductID, SaleMode, DiscountPercent, AmountOrPercent) VALUES ({shop}, {p + 1}, 0, 10, 1);
                   INSERT INTO Members (MemberID, MemberGroupID, MemberCode) VALUES ({shop}, 1, 'M{shop}');
                   INSERT INTO Property (CurrencyCode) SELECT 'THB' FROM DUAL WHERE NOT EXISTS (SELECT * FROM Property);");
        }

        /// <summary>
        /// Fast-food order body: two lattes at 55 with no discount, sale mode 0, and optionally a
        /// table. That is 2 × 55 = 110 before the promotion.
        /// </summary>
        static string Latte(int shop, int table = 0) => JsonSerializer.Serialize(new
        {
            xListOrderItem = new[] { new { iProductID = shop * 10 + 1, fProductPrice = 55m, fProductQty = 2m, fDiscountPrice = 0m, szOrderComment = "", iSaleMode = 0 } },
            szTransNote = "",
            iTableID = table
        });

        [Fact]
        public void MasterDataPackage_HoldsTheShopAndItsProductTables()
        {
            FastFoodShop(1100);
            // The package is looked up by shop and device code DEV-1100. Each named table in it
            // should hold exactly the one row FastFoodShop inserted.
            JsonElement package = Json("WSmPOS_JSON_LoadShopMasterData", ("iShopID", 1100), ("szDeviceCode", "DEV-1100"));
            Assert.Equal("Shop 1100", Rows(package, "ShopProperty").Single().GetProperty("ShopName").GetString());
            Assert.Equal(1100, Rows(package, "ComputerProperty").Single().GetProperty("ComputerID").GetInt32());
            Assert.Equal("Drinks", Rows(package, "ProductGroup").Single().GetProperty("ProductGroupName").GetString());
            Assert.Equal("Latte", Rows(package, "Products").Single().GetProperty("ProductName").GetString());
            Assert.Equal(55m, Rows(package, "ProductPrice").Single().GetProperty("ProductPrice").GetDecimal());
            Assert.Equal("TEN", Rows(package, "PromotionPriceGroup").Single().GetProperty("PromotionCode").GetString());
        }

        [Fact]
        public void FastFoodOrders_QueueNumberLinesOnTheirBillAndThePromotion()
        {
            FastFoodShop(1110);
            // With the latte's PrinterID set to NULL, the first order below is still expected to
            // produce one device message.
            Sql("UPDATE Products SET PrinterID=NULL WHERE ProductID=11101;");
            // Shared arguments with an empty szQueueName. The auto-numbering shop answers with its
            // own Q number in szExtraString.
            var common = new (string, object)[] { ("iShopID", 1110), ("iComputerID", 1110), ("iStaffID", 1), ("szQueueName", ""), ("iCustQty", 1), ("szDeviceCode", "POS") };

            string[] messages = null;
            JsonElement first = default;
            // first is assigned inside the lambda because DeviceMessagesDuring hands back the
            // messages, not the call's answer.
            messages = DeviceMessagesDuring(() => first = Json("WSiOrder_JSON_SendFastFoodOrderTransactionData", common.Append(("szJSon_OrderTransData", Latte(1110))).ToArray()), 1);
            // Bill 1 is numbered Q : 1 and the next bill Q : 2, so the number advances with each
            // bill.
            Assert.Equal("Q : 1", first.GetProperty("szExtraString").GetString());
            Assert.Contains("6005 100|1110|0|1|1110|1|", messages);
            // Its lines are on its bill, the latte with the promotion's 10 %.
            Assert.Equal("1|9|1", Scalar("SELECT CONCAT_WS('|', T.TransactionID, T.TransactionStatusID, COUNT(D.OrderDetailID)) FROM OrderTransactionFront T "
                + "JOIN OrderDetailFront D ON D.TransactionID=T.TransactionID AND D.ComputerID=T.ComputerID WHERE T.ShopID=1110 GROUP BY T.TransactionID"));
            // Worked number: two lattes at 55 come to 110, and the promotion's 10 % of that is 11,
            // stored as PricePromotionDiscount on bill 1.
            Assert.Equal(11m, Scalar("SELECT PricePromotionDiscount FROM OrderDiscountDetailFront WHERE TransactionID=1 AND ComputerID=1110"));

            // The list is rebuilt as the first two shared pairs, then iMemberID, then the rest, so
            // the member sits right after iComputerID. Bill 2 must carry member 1110.
            Assert.Equal("Q : 2", Json("WSiOrder_JSON_SendFastFoodOrderTransactionDataWithMemberID", common.Take(2).Append(("iMemberID", 1110)).Concat(common.Skip(2))
                .Append(("szJSon_OrderTransData", Latte(1110))).ToArray()).GetProperty("szExtraString").GetString());
            Assert.Equal(1110, Convert.ToInt32(Scalar("SELECT MemberDiscountID FROM OrderTransactionFront WHERE TransactionID=2 AND ComputerID=1110")));

            Assert.Equal(0, Json("WSiOrder_JSON_SendFastFoodOrderTransactionWithTableID", ("iShopID", 1110), ("iComputerID", 1110), ("iStaffID", 1), ("szQueueName", ""),
                ("iCustQty", 1), ("iSaleMode", 1), ("iTableID", 11101), ("szDeviceCode", "POS"), ("szJSon_OrderTransData", Latte(1110))).GetProperty("iResultID").GetInt32());
            // Passing iTableID 11101 (T1) ties the third bill to that table.
            Assert.Equal(11101, Convert.ToInt32(Scalar("SELECT TableID FROM OrderTransactionFront WHERE TransactionID=3 AND ComputerID=1110")));

            Assert.Equal(0, Json("WSiOrder_JSON_SendFastFoodSaleModeOrderTransactionData", ("iShopID", 1110), ("iComputerID", 1110), ("iStaffID", 1), ("iSaleMode", 2),
                ("szQueueName", ""), ("iCustQty", 1), ("szDeviceCode", "POS"), ("szJSon_OrderTransData", Latte(1110))).GetProperty("iResultID").GetInt32());
            // iSaleMode 2 from the arguments wins over the body's sale mode 0 on bill 4. No detail
            // line may be written with ComputerID 0.
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT SaleMode FROM OrderTransactionFront WHERE TransactionID=4 AND ComputerID=1110")));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OrderDetailFront WHERE ComputerID=0"));

            // A named queue whose bill another computer opened: the comment link and the member go to that bill.
            Sql(@"UPDATE ProductLevel SET FastFoodType=1 WHERE ProductLevelID=1110;
                  INSERT INTO Products (ProductID, ProductDeptID, ProductName, ProductSet) VALUES (11102, 1110, 'No sugar', 14);
                  INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID, QueueName) VALUES (1, 1119, CURDATE(), 1110, 9, 'A7');");
            // One latte with comment item 11102 attached (ProductSet 14, price 0). The comment
            // should become a row in OrderCommentLinkFront.
            string withComment = JsonSerializer.Serialize(new { xListOrderItem = new[] { new { iProductID = 11101, fProductPrice = 55m, fProductQty = 1m, szOrderComment = "", iSaleMode = 0,
                xListCommentInfo = new[] { new { iCommentID = 11102, fCommentQty = 1m, fCommentPrice = 0m } } } }, szTransNote = "" });
            // The order names queue A7, whose bill 1 belongs to computer 1119, though the call
            // comes from 1110. Member 1110 and the comment link must land on 1119's bill rather
            // than on a new one.
            Assert.Equal(0, Json("WSiOrder_JSON_SendFastFoodOrderTransactionDataWithMemberID", ("iShopID", 1110), ("iComputerID", 1110), ("iMemberID", 1110), ("iStaffID", 1),
                ("szQueueName", "A7"), ("iCustQty", 1), ("szDeviceCode", "POS"), ("szJSon_OrderTransData", withComment)).GetProperty("iResultID").GetInt32());
            Assert.Equal("1110|1", Scalar("SELECT CONCAT_WS('|', MemberDiscountID, (SELECT COUNT(*) FROM OrderCommentLinkFront WHERE TransactionID=1 AND ComputerID=1119)) "
                + "FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=1119"));

            // A named queue needs a name or a note.
            Assert.Equal(-1, Json("WSiOrder_JSON_SendFastFoodOrderTransactionData", common.Append(("szJSon_OrderTransData", Latte(1110))).ToArray()).GetProperty("iResultID").GetInt32());

            // A table-service shop takes no fast-food order.
            Sql("UPDATE ProductLevel SET ShopType=1 WHERE ProductLevelID=1110;");
            Assert.Equal(-1, Json("WSiOrder_JSON_SendFastFoodOrderTransactionData", common.Append(("szJSon_OrderTransData", Latte(1110))).ToArray()).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void TableOrders_OneTableLockedTablesAndSeveralTables()
        {
            FastFoodShop(1120);
            // Shared table-order arguments. The table and the order body are appended per call, so
            // orders for 11201 and 11202 use the same base.
            var order = new (string, object)[] { ("iShopID", 1120), ("iComputerID", 1120), ("iStaffID", 1), ("iCustomerQty", 2), ("szDeviceCode", "TAB") };
            // Table 11201 reports 0 while free and -1 once the first order has opened a bill on
            // it.
            Assert.Equal(0, Json("WSiOrder_JSON_CheckTableStatus", ("tableId", 11201)).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Json("WSiOrder_JSON_SendTableOrderTransactionData", order.Append(("iTableID", 11201)).Append(("szJSon_OrderTransData", Latte(1120))).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(-1, Json("WSiOrder_JSON_CheckTableStatus", ("tableId", 11201)).GetProperty("iResultID").GetInt32());

            // CurrentAccessComputer 99 marks the table as held by another computer. The plain call
            // is refused, while the ByPassAccessComputer variant still adds to the table's bill.
            Sql("UPDATE TableNo SET CurrentAccessComputer=99 WHERE TableID=11201;");
            Assert.Equal(-1, Json("WSiOrder_JSON_SendTableOrderTransactionData", order.Append(("iTableID", 11201)).Append(("szJSon_OrderTransData", Latte(1120))).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Json("WSiOrder_JSON_SendTableOrderTransactionDataByPassAccessComputer", order.Append(("iTableID", 11201)).Append(("szJSon_OrderTransData", Latte(1120))).ToArray()).GetProperty("iResultID").GetInt32());
            // Bill 1 has two lines, one from the first order and one from the bypass call; the
            // refused call added nothing.
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=1120"));

            // A JSON array of two order bodies, both for table 11202, which together should leave
            // two lines on that table's bills.
            string both = "[" + Latte(1120, 11202) + "," + Latte(1120, 11202) + "]";
            Assert.Equal(0, Json("WSiOrder_JSON_SendMultiTableOrderTransactionData", ("iShopID", 1120), ("iComputerID", 1120), ("iStaffID", 1), ("iMemberID", 0),
                ("iCustomerQty", 2), ("szDeviceCode", "TAB"), ("szJSon_OrderTransDataList", both)).GetProperty("iResultID").GetInt32());
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM OrderDetailFront D JOIN OrderTransactionFront T ON T.TransactionID=D.TransactionID AND T.ComputerID=D.ComputerID WHERE T.TableID=11202"));

            // A table that fails is the answer, though a later one succeeds.
            Assert.Equal(-1, Json("WSiOrder_JSON_SendMultiTableOrderTransactionData", ("iShopID", 1120), ("iComputerID", 1120), ("iStaffID", 1), ("iMemberID", 0),
                ("iCustomerQty", 2), ("szDeviceCode", "TAB"), ("szJSon_OrderTransDataList", "[" + Latte(1120, 11299) + "," + Latte(1120, 11202) + "]")).GetProperty("iResultID").GetInt32());
        }

        /// <summary>
        /// One closed bill for upload: a single line of product 7, qty 2, at price, with sale price
        /// price − 1 and a price discount of 1. It is paid in one payment of 2 × (price − 1): 118
        /// for price 60 and 158 for price 80. iReceiptID equals the transaction id.
        /// </summary>
        static object Bill(int trans, int comp, int session, decimal price) => new
        {
            xOrderTransaction = new
            {
                iTransactionID = trans, iComputerID = comp, iOpenStaffID = 1, dtOpenTime = "2026-03-01 10:00:00", dtCloseTime = "2026-03-01 10:30:00", iSaleMode = 1,
                szQueueName = "", iNoCust = 2, iDocType = 8, iTransactionStatusID = 2, iReceiptYear = 2569, iReceiptMonth = 3, iReceiptID = trans, dtSaleDate = "2026-03-01",
                iSessionID = session, szVoidReason = "", dtVoidTime = "", szTransactionNote = ""
            },
            xAryOrderDetail = new[] { new { iOrderDetailID = 1, iTransactionID = trans, iComputerID = comp, iProductID = 7, iProductTypeID = 0, iSaleMode = 1, fQty = 2m,
                fPricePerUnit = price, fRetailPrice = price, fSalePrice = price - 1, fMemberDiscountAmount = 0m, fPriceDiscountAmount = 1m } },
            xAryPaymentDetail = new[] { new { iPaymentDetailID = 1, iTransactionID = trans, iComputerID = comp, iPayTypeID = 1, fPayAmount = 2 * (price - 1), szCreditCardNo = "" } }
        };

        /// <summary>
        /// A whole day for one computer: session 5 opened with 500 and closed with 900, and an
        /// end-of-day summary whose receipt count is the number of bills passed. It also carries
        /// the bills themselves and one cash movement of 100 for product 3 with reference U1.
        /// </summary>
        static string Day(int comp, params object[] bills) => JsonSerializer.Serialize(new
        {
            xAryTableSession = new[] { new { iSessionID = 5, iComputerID = comp, dtSessionDate = "2026-03-01", dtOpenSessionDateTime = "2026-03-01 08:00:00",
                dtCloseSessionDateTime = "2026-03-01 22:00:00", fOpenSessionAmount = 500m, fCloseSessionAmount = 900m, iOpenStaffID = 1, iCloseStaffID = 2 } },
            xTableSessionEndDay = new { dtSessionDate = "2026-03-01", dtEndDayDateTime = "2026-03-01 22:05:00", iTotalQtyReceipt = bills.Length, fTotalAmountReceipt = 400m },
            xArySaleTransaction = bills,
            xAryCashInOutTransaction = new[] { new { iTransID = 1, iCompID = comp, szUDDID = "U1", szCashOutDate = "2026-03-01", iStaffID = 1, szCashOutDateTime = "2026-03-01 12:00:00",
                iSessionID = 5, fTotalPrice = 100m, iMovement = 0, szCashOutNote = "ice", xListCashInOutDetail = new[] { new { iOrderID = 1, iProductID = 3, fCashOutPrice = 100m } } } }
        });

        [Fact]
        public void UploadSession_StoresTheSessionAndItsBillsInTheClosedSaleTables()
        {
            // A one-session upload for computer 1130: session 1 with open 300 and close 564 by
            // staff 11 and 12, plus bills 1 and 2 at prices 60 and 80.
            string session = JsonSerializer.Serialize(new { xTableSession = new { iSessionID = 1, iComputerID = 1130, dtSessionDate = "2026-03-01", dtOpenSessionDateTime = "2026-03-01 08:00:00",
                dtCloseSessionDateTime = "2026-03-01 14:00:00", fOpenSessionAmount = 300m, fCloseSessionAmount = 564m, iOpenStaffID = 11, iCloseStaffID = 12 },
                xArySaleTransaction = new[] { Bill(1, 1130, 1, 60m), Bill(2, 1130, 1, 80m) } });
            Assert.Equal(0, Json("WSmPOS_JSON_SendSaleTransactionData2", ("iShopID", 1130), ("iComputerID", 1130), ("iStaffID", 1), ("szDeviceCode", "POS"),
                ("szJsonSaleTransData", session)).GetProperty("iResultID").GetInt32());
            // Bill 1 lands in the closed tables with status 2 and the shop from iShopID. Its sale
            // price and its payment are both 2 × 59 = 118.
            Assert.Equal("2|2026-03-01|1130", Scalar("SELECT CONCAT_WS('|', TransactionStatusID, SaleDate, ShopID) FROM OrderTransaction WHERE TransactionID=1 AND ComputerID=1130"));
            Assert.Equal(118m, Scalar("SELECT SalePrice FROM OrderDiscountDetail WHERE TransactionID=1 AND ComputerID=1130"));
            Assert.Equal(118m, Scalar("SELECT Amount FROM PayDetail WHERE TransactionID=1 AND ComputerID=1130"));

            // Another computer's end of day takes a session of its own; each bill stays in its computer's session.
            Assert.Equal(0, Json("WSmPOS_JSON_SendSaleAllTransactionDataWithEndDay", ("iShopID", 1130), ("iComputerID", 1131), ("iStaffID", 1), ("szDeviceCode", "POS"),
                ("szJsonSaleTransData", Day(1131, Bill(1, 1131, 5, 60m)))).GetProperty("iResultID").GetInt32());
            // Trace: computer 1130 has session 1 and computer 1131 has session 5, giving two
            // Session rows. Bills 1 and 2 of 1130 and bill 1 of 1131 each join to their own
            // computer's session, giving 3, so the two bills numbered 1 do not clash.
            Assert.Equal("2|3", Scalar("SELECT CONCAT_WS('|', (SELECT COUNT(*) FROM Session WHERE ProductLevelID=1130), COUNT(*)) FROM OrderTransaction T "
                + "JOIN Session S ON S.SessionID=T.SessionID AND S.ProductLevelID=T.ShopID AND S.ComputerID=T.ComputerID WHERE T.ShopID=1130"));
            // Restoring computer 1130's day returns only its own session, with the close time, the
            // amounts 300 and 564, and staff 11 and 12 as uploaded.
            JsonElement restored = Result("WSmPOS_GenerateAllSaleTransBackToMPos", ("iShopID", 1130), ("iComputerID", 1130), ("dtSaleDate", "2026-03-01")).GetProperty("xAryTableSession").EnumerateArray().Single();
            Assert.Equal(("2026-03-01 14:00:00", 300m, 564m, 11, 12), (restored.GetProperty("dtCloseSessionDateTime").GetString(), restored.GetProperty("fOpenSessionAmount").GetDecimal(),
                restored.GetProperty("fCloseSessionAmount").GetDecimal(), restored.GetProperty("iOpenStaffID").GetInt32(), restored.GetProperty("iCloseStaffID").GetInt32()));
        }

        [Fact]
        public void UploadDayWithEndOfDay_StoredOnceThenRestoredToTheDevice()
        {
            var upload = new (string, object)[] { ("iShopID", 1140), ("iComputerID", 1140), ("iStaffID", 1), ("szDeviceCode", "POS") };
            // The same one-bill day is sent twice, then the unsent-bills call sends bill 1 again
            // together with a new bill 2. Each call answers 0.
            Assert.Equal(0, Json("WSmPOS_JSON_SendSaleAllTransactionDataWithEndDay", upload.Append(("szJsonSaleTransData", Day(1140, Bill(1, 1140, 5, 60m)))).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Json("WSmPOS_JSON_SendSaleAllTransactionDataWithEndDay", upload.Append(("szJsonSaleTransData", Day(1140, Bill(1, 1140, 5, 60m)))).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Json("WSmPOS_JSON_SendUnsendSaleTransactionDataWithEndDay", upload.Append(("szJsonSaleTransData", Day(1140, Bill(1, 1140, 5, 60m), Bill(2, 1140, 5, 80m)))).ToArray()).GetProperty("iResultID").GetInt32());

            // Trace: the repeats add nothing, leaving 2 bills, 1 session and 1 cash movement, with
            // the day marked IsEndDay 1.
            Assert.Equal("2|1|1|1", Scalar("SELECT CONCAT_WS('|', (SELECT COUNT(*) FROM OrderTransaction WHERE ShopID=1140), (SELECT COUNT(*) FROM Session WHERE ProductLevelID=1140), "
                + "(SELECT COUNT(*) FROM CashInOutTransaction WHERE ShopID=1140), (SELECT IsEndDay FROM SessionEndDayDetail WHERE ProductLevelID=1140 AND SessionDate='2026-03-01'))"));
            // Both bills belong to the single session 5.
            Assert.Equal(1L, Scalar("SELECT COUNT(DISTINCT T.SessionID) FROM OrderTransaction T JOIN Session S ON S.SessionID=T.SessionID AND S.ProductLevelID=1140 WHERE T.ShopID=1140"));

            // The restore rebuilds the device's day from the stored rows: the close amount 900
            // from Day, bills in id order 1 then 2, the end-of-day time, and the cash movement U1
            // of 100.
            JsonElement day = Result("WSmPOS_GenerateAllSaleTransBackToMPos", ("iShopID", 1140), ("iComputerID", 1140), ("dtSaleDate", "2026-03-01"));
            Assert.Equal(900m, day.GetProperty("xAryTableSession")[0].GetProperty("fCloseSessionAmount").GetDecimal());
            Assert.Equal(new[] { 1, 2 }, day.GetProperty("xArySaleTransaction").EnumerateArray().Select(b => b.GetProperty("xOrderTransaction").GetProperty("iTransactionID").GetInt32()));
            // Bill 2 was built with price 80, so its line keeps retail 80 and sale 80 − 1 = 79,
            // and its payment is 2 × 79 = 158.
            JsonElement line = day.GetProperty("xArySaleTransaction")[1].GetProperty("xAryOrderDetail")[0];
            Assert.Equal(80m, line.GetProperty("fRetailPrice").GetDecimal());
            Assert.Equal(79m, line.GetProperty("fSalePrice").GetDecimal());
            Assert.Equal(158m, day.GetProperty("xArySaleTransaction")[1].GetProperty("xAryPaymentDetail")[0].GetProperty("fPayAmount").GetDecimal());
            Assert.Equal("2026-03-01 22:05:00", day.GetProperty("xTableSessionEndDay").GetProperty("dtEndDayDateTime").GetString());
            Assert.Equal(100m, day.GetProperty("xAryCashInOutTransaction")[0].GetProperty("xListCashInOutDetail")[0].GetProperty("fCashOutPrice").GetDecimal());
            Assert.Equal("U1", day.GetProperty("xAryCashInOutTransaction")[0].GetProperty("szUDDID").GetString());
        }

        [Fact]
        public void UploadInventoryDocuments_AgainReplacesThemUnlessRefused()
        {
            // Docs builds one document (id 1, number 11, remark delivery) with two lines: product
            // 7 at the given amount and product 8 at 3. The update date defaults to a date-time
            // value.
            string Docs(decimal amount, string updated = "2026-03-01 09:00:00") => JsonSerializer.Serialize(new[] { new {
                xInvDocument = new { iDocumentID = 1, iShopID = 1150, iDocumentTypeID = 2, iDocumentNo = 11, szDocumentDate = "2026-03-01", szUpdateDate = updated, szDocumentRemark = "delivery" },
                xAryInvDocDetail = new[] { new { iProductID = 7, iProductUnit = 1, fProductAmount = amount }, new { iProductID = 8, iProductUnit = 1, fProductAmount = 3m } } } });
            var upload = new (string, object)[] { ("iShopID", 1150), ("iComputerID", 1150), ("iStaffID", 1), ("szDeviceCode", "POS") };
            // The document is sent with 12 and then again with 10, and both sends answer 0. The
            // third send carries the update date yesterday, which is not in the date-time form of
            // the others, and answers -1.
            Assert.Equal(0, Json("WSmPOS_JSON_SendInventoryDocumentData", upload.Append(("szJsonListInvDocData", Docs(12m))).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Json("WSmPOS_JSON_SendInventoryDocumentData", upload.Append(("szJsonListInvDocData", Docs(10m))).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(-1, Json("WSmPOS_JSON_SendInventoryDocumentData", upload.Append(("szJsonListInvDocData", Docs(5m, "yesterday"))).ToArray()).GetProperty("iResultID").GetInt32());
            // The second send replaced the first, leaving 2 detail lines rather than 4. Product 7
            // holds 10, so the refused 5 changed nothing.
            Assert.Equal("delivery|2", Scalar("SELECT CONCAT_WS('|', DocumentRemark, (SELECT COUNT(*) FROM InventoryDocumentDetail WHERE ShopID=1150)) FROM InventoryDocument WHERE ShopID=1150"));
            Assert.Equal(10m, Scalar("SELECT ProductAmount FROM InventoryDocumentDetail WHERE ShopID=1150 AND ProductID=7"));
        }

        [Fact]
        public void JsonChecks_ReadBackTheSaleObjects()
        {
            // The SOAP answers are read as XML elements in the service namespace declared here.
            XNamespace ns = "http://tempuri.org/";
            // The parse check returns the object built from the JSON string, so session id 4 reads
            // back as element text 4.
            XElement sale = Soap("WSmPOS_JSONString2SaleTransaction", ("szJsonSaleTransaction", "{\"xTableSession\":{\"iSessionID\":4,\"dtSessionDate\":\"2026-03-01\"}}"), ("szResult", ""));
            Assert.Equal("4", sale.Element(ns + "WSmPOS_JSONString2SaleTransactionResult").Element(ns + "xTableSession").Element(ns + "iSessionID").Value);

            // End-of-day JSON with a receipt count of 9 reads back as 9 under xTableSessionEndDay.
            XElement endDay = Soap("WSmPOS_JSONString2EndDaySaleTransaction", ("szJsonEndDaySaleTrans", "{\"xTableSessionEndDay\":{\"iTotalQtyReceipt\":9}}"), ("szResult", ""));
            Assert.Equal("9", endDay.Element(ns + "WSmPOS_JSONString2EndDaySaleTransactionResult").Element(ns + "xTableSessionEndDay").Element(ns + "iTotalQtyReceipt").Value);

            // Malformed JSON is expected to fill szResult with non-empty text.
            XElement broken = Soap("WSmPOS_JSONString2EndDaySaleTransaction", ("szJsonEndDaySaleTrans", "{not json"), ("szResult", ""));
            Assert.NotEqual("", broken.Element(ns + "szResult").Value);
        }
    }
}
