using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// [9/10] Paying a bill, the order summary sent to a named printer, kitchen progress lists,
    /// the table barcode, member registration and advertisements.
    /// </summary>
    public class PaymentAndBarcodeTests
    {
        /// <summary>
        /// An open shop with T1 (barcode "TB-shop") on bill 1, ordered in two rounds: two lattes
        /// at 55 twenty minutes ago (kitchen finished), a cake at 40 five minutes ago (waiting).
        /// </summary>
        static void ShopWithBill(int shop)
        {
            int t = shop * 10;
            Sql($@"INSERT INTO ProductLevel (ProductLevelID, ProductLevelName, ShopType) VALUES ({shop}, 'Shop {shop}', 1);
                   INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID, IsEndDay) VALUES (CURDATE(), {shop}, 0);
                   INSERT INTO TableNo (TableID, ZoneID, TableName, Status) VALUES ({t + 1}, 0, 'T1', 1);
                   INSERT INTO TableBarCode (TableBarCodeID, BarCode, TableID, ShopID) VALUES ({shop}, 'TB-{shop}', {t + 1}, {shop});
                   INSERT INTO Products (ProductID, ProductName) VALUES ({t + 1}, 'Latte'), ({t + 2}, 'Cake');
                   INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, SaleDate, ShopID, TransactionStatusID, TableID, NoCustomer) VALUES (1, {shop}, NOW(), CURDATE(), {shop}, 1, {t + 1}, 2);
                   INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo) VALUES (1, {shop}, {t + 1});
                   INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderStatusID, SaleMode, Amount, Price, ProcessID, SubmitOrderDateTime)
                     VALUES (1, 1, {shop}, {t + 1}, 2, 1, 2, 55, {t + 1}, NOW() - INTERVAL 20 MINUTE), (2, 1, {shop}, {t + 2}, 2, 1, 1, 40, {t + 2}, NOW() - INTERVAL 5 MINUTE);
                   INSERT INTO OrderDiscountDetailFront (OrderDetailID, TransactionID, ComputerID, FoodID, SalePrice, TotalRetailPrice, TotalPrice)
                     VALUES (1, 1, {shop}, {t + 1}, 110, 110, 110), (2, 1, {shop}, {t + 2}, 40, 40, 40);
                   INSERT INTO OrderProcessDetailFront (ProcessID, SubmitOrderDateTime, FinishDateTime, ProcessStatusID)
                     VALUES ({t + 1}, NOW() - INTERVAL 20 MINUTE, NOW() - INTERVAL 10 MINUTE, 1), ({t + 2}, NOW() - INTERVAL 5 MINUTE, NULL, 0);");
        }

        static (string, object)[] Table(int shop, params (string, object)[] more) =>
            new (string, object)[] { ("iShopID", shop), ("iComputerID", shop), ("iStaffID", 7), ("iTableID", shop * 10 + 1) }.Concat(more).ToArray();

        [Fact]
        public void OrderSummaryToANamedPrinter()
        {
            ShopWithBill(1410);
            string[] messages = DeviceMessagesDuring(() => Assert.Equal(0, Json("WSiOrder_JSON_ManualPrintOrderSummaryFromPrinterName",
                Table(1410, ("szPrinterName", "Bar"), ("szGroupOfPrintNo", "2"), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32()), 1);
            Assert.Contains("6005 115|1410|1|1410|7|Bar|2|", messages);
            Assert.Equal(-1, Json("WSiOrder_JSON_ManualPrintOrderSummaryFromPrinterName", ("iShopID", 1410), ("iComputerID", 1410), ("iStaffID", 7), ("iTableID", 14109),
                ("szPrinterName", "Bar"), ("szGroupOfPrintNo", "2"), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void PayABill_ThenSpendingNoCardTerminalLogAndFreeingTheTable()
        {
            ShopWithBill(1420);
            var payment = new (string, object)[] { ("iShopID", 1420), ("iComputerID", 1420), ("iStaffID", 7), ("iTranID", 1), ("iTranComputerID", 1420), ("iPayTypeID", 2),
                ("szCreditCardNoOrPaymentNote", "4111111111111111"), ("iCardTypeID", 1), ("iBankID", 3), ("szCardHolderName", "ANN LEE"), ("szCreditCardApproveCode", "A1") };
            Assert.Equal(0, Json("WSiOrder_JSON_PaymentTransaction", payment).GetProperty("iResultID").GetInt32());
            Assert.Equal("2|7|1", Scalar("SELECT CONCAT_WS('|', TransactionStatusID, PaidStaffID, ReceiptID > 0) FROM OrderTransaction WHERE TransactionID=1 AND ComputerID=1420"));
            Assert.Equal("150.0000|2|ANN LEE|A1", Scalar("SELECT CONCAT_WS('|', Amount, PayTypeID, CardHolderName, ApproveCode) FROM PayDetail WHERE TransactionID=1 AND ComputerID=1420"));
            Assert.Equal("2|2|0|0", Scalar("SELECT CONCAT_WS('|', (SELECT COUNT(*) FROM OrderDetail WHERE TransactionID=1 AND ComputerID=1420), "
                + "(SELECT COUNT(*) FROM OrderDiscountDetail WHERE TransactionID=1 AND ComputerID=1420), (SELECT COUNT(*) FROM OrderTransactionFront WHERE ComputerID=1420), "
                + "(SELECT COUNT(*) FROM OrderDetailFront WHERE ComputerID=1420))"));
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=14201")));
            // Paid already: the bill has moved, and nothing is paid twice.
            Assert.Equal(0, Json("WSiOrder_JSON_PaymentTransaction", payment).GetProperty("iResultID").GetInt32());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM PayDetail WHERE TransactionID=1 AND ComputerID=1420"));

            Assert.Equal(0, Json("WSiOrder_JSON_SetSpendingNoToTransaction", ("iTransactionID", 1), ("iComputerID", 1420), ("spendingNo", "S-15")).GetProperty("iResultID").GetInt32());
            Assert.Equal("S-15", Scalar("SELECT QueueName FROM OrderTransaction WHERE TransactionID=1 AND ComputerID=1420"));
            Assert.Equal(0, Json("WSiOrder_JSON_LoggingEDCPaymentInfo", ("iShopID", 1420), ("iTransactionID", 1), ("iComputerID", 1420), ("szEdcCardNo", "411111******1111"),
                ("szEdcCardExpire", "1228"), ("szEdcCardType", "VISA"), ("szEdcCardHolderName", "ANN LEE"), ("szEdcApproveCode", "A1"), ("szTerminalID", "T9"), ("szCardIssueID", "01"),
                ("szEdcResponseText", "APPROVED"), ("szEdcTranID", "000123"), ("szEdcPayAmount", "150.00"), ("szEdcMerchantID", "M9"), ("szEdcMerchantName", "Shop"),
                ("szEdcReaderSerialNo", "R1"), ("szEdcRefNo", "REF1")).GetProperty("iResultID").GetInt32());
            Assert.Equal("150.00|A1|000123|VISA", Scalar("SELECT CONCAT_WS('|', PaymentAmount, EDC_ApprovalCode, EDC_InvoiceNo, EDC_CardIssueName) FROM EDC_PaymentInfo WHERE TransactionID=1 AND ComputerID=1420"));

            Assert.Equal(0, Json("WSiOrder_JSON_ClosePaidTable", Table(1420, ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=14201")));
        }

        [Fact]
        public void KitchenProgressLists_AllRoundsTheLastRoundAndTheBill()
        {
            ShopWithBill(1430);
            JsonElement all = Result("WSiOrder_JSON_ListAllOrderCheckerProcessFromTableID", Table(1430));
            Assert.Equal(new[] { "Latte:1:1", "Cake:2:0" }, all.EnumerateArray().Select(l => l.GetProperty("szProductName").GetString() + ":"
                + l.GetProperty("iRoundNo").GetInt32() + ":" + l.GetProperty("iProcessStatusID").GetInt32()));
            Assert.Equal(10, all[0].GetProperty("iWaitMinTime").GetInt32());

            JsonElement last = Result("WSiOrder_JSON_ListLastOrderCheckerProcessFromTableID", Table(1430));
            Assert.Equal(14302, last.EnumerateArray().Single().GetProperty("iProcessID").GetInt32());

            JsonElement bill = Result("WSiOrder_JSON_ListOrderDetailCheckerProcessFromTransactionID", Table(1430));
            Assert.Equal(new[] { 1, 2 }, bill.EnumerateArray().Select(l => l.GetProperty("iOrderDetailID").GetInt32()));
            Assert.Equal(-1, Json("WSiOrder_JSON_ListOrderDetailCheckerProcessFromTransactionID", ("iShopID", 1430), ("iComputerID", 1430), ("iStaffID", 7), ("iTableID", 14309))
                .GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void TableBarCode_LeadsToTheBillAndItsRound()
        {
            ShopWithBill(1440);
            JsonElement found = Result("WSiOrder_JSON_TableBarCode_GetTransactionDetailAndCheckerProcess", ("iShopID", 1440), ("iComputerID", 1440), ("iStaffID", 7), ("szTableBarCode", "TB-1440"));
            Assert.Equal("14401|T1|1|1440|2|2", string.Join("|", new[] { "iTableID", "szTableName", "iTransactionID", "iComputerID", "iCurrentRoundNo" }
                .Select(f => found.GetProperty(f).ToString()).Append(found.GetProperty("xListOrderProcess").GetArrayLength().ToString())));
            Assert.Equal(-1, Json("WSiOrder_JSON_TableBarCode_GetTransactionDetailAndCheckerProcess", ("iShopID", 1440), ("iComputerID", 1440), ("iStaffID", 7), ("szTableBarCode", "TB-NONE"))
                .GetProperty("iResultID").GetInt32());

            JsonElement round = Json("WSiOrder_JSON_TableBarCode_GetCurrentNoForProcessOrder", ("iShopID", 1440), ("iComputerID", 1440), ("iStaffID", 7), ("iTransID", 1), ("iTableBarCodeID", 1440));
            Assert.Equal("2", round.GetProperty("szResultData").GetString());
        }

        [Fact]
        public void MemberRegistration_OnceACardNo()
        {
            Sql("INSERT INTO provinces (ProvinceID, ProvinceName, LangID) VALUES (1450, 'Chiang Mai', 2);");
            var member = new (string, object)[] { ("staffId", 7), ("memberGroupCode", "G1450"), ("memberGroupName", "Gold"), ("memberCardNo", "M1450"), ("memberGender", "Female"),
                ("memberFirstName", "Ann"), ("memberLastName", "Lee"), ("memberBirthDay", ""), ("memberAddress1", "1 Road"), ("memberAddress2", ""), ("city", "Muang"),
                ("province", "Chiang Mai"), ("zipCode", "50000"), ("telephone", ""), ("mobile", "0800000000"), ("email", "ann@example.com") };
            string id = Json("WSiOrder_JSON_InsertOrUpdateMember", member).GetProperty("szResultData").GetString();
            Assert.Equal("2|1450|Gold|1", Scalar($"SELECT CONCAT_WS('|', M.MemberGender, M.MemberProvince, G.MemberGroupName, M.MemberBirthDay IS NULL) FROM Members M "
                + $"JOIN MemberGroup G ON G.MemberGroupID=M.MemberGroupID WHERE M.MemberID={id} AND M.MemberCode='M1450'"));
            Assert.Equal(id, Json("WSiOrder_JSON_InsertOrUpdateMember", member).GetProperty("szResultData").GetString());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM Members WHERE MemberCode='M1450'"));
        }

        [Fact]
        public void Advertisements()
        {
            Sql("INSERT INTO advertisement (AdvertisementID) VALUES (1460);");
            Assert.Contains(Result("WSiOrder_JSON_LoadAdvertisement").EnumerateArray(), a => a.GetProperty("AdvertisementID").GetInt32() == 1460);
        }
    }
}
