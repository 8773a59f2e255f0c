/*
 * Covers settling a bill and what follows it. Payment moves the bill and its lines out of the
 * front tables and marks the table. A spending number and a card terminal record are then
 * attached, and closing the paid table frees it. Other tests check the order-summary message for a
 * named printer and the lookup from a table barcode to its bill and rounds. Most fixtures come
 * from KitchenTests.ShopWithTwoRounds, a bill of 150 in two rounds.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;
using static WebService_mPOS.Tests.KitchenTests;
using static WebService_mPOS.Tests.BillAndTableTests;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// Paying a bill and closing the paid table, the order summary sent to a named printer and the
    /// table barcode.
    /// </summary>
    public class PaymentAndBarcodeTests
    {
        [Fact]
        public void OrderSummaryToANamedPrinter()
        {
            ShopWithTwoRounds(1410);
            string[] messages = DeviceMessagesDuring(() => Assert.Equal(0, Json("WSiOrder_JSON_ManualPrintOrderSummaryFromPrinterName",
                FirstTable(1410, ("szPrinterName", "Bar"), ("szGroupOfPrintNo", "2"), ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32()), 1);
            // The message carries printer "Bar" and group "2" with shop 1410 and staff 7; table
            // 14109 has no bill, so the same call returns -1.
            Assert.Contains("6005 115|1410|1|1410|7|Bar|2|", messages);
            Assert.Equal(-1, Json("WSiOrder_JSON_ManualPrintOrderSummaryFromPrinterName", ("iShopID", 1410), ("iComputerID", 1410), ("iStaffID", 7), ("iTableID", 14109),
                ("szPrinterName", "Bar"), ("szGroupOfPrintNo", "2"), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void PayABill_ThenSpendingNoCardTerminalLogAndFreeingTheTable()
        {
            ShopWithTwoRounds(1420);
            var payment = new (string, object)[] { ("iShopID", 1420), ("iComputerID", 1420), ("iStaffID", 7), ("iTranID", 1), ("iTranComputerID", 1420), ("iPayTypeID", 2),
                ("szCreditCardNoOrPaymentNote", "4111111111111111"), ("iCardTypeID", 1), ("iBankID", 3), ("szCardHolderName", "ANN LEE"), ("szCreditCardApproveCode", "A1") };
            Assert.Equal(0, Json("WSiOrder_JSON_PaymentTransaction", payment).GetProperty("iResultID").GetInt32());
            // Paying 2 x 55 + 40 = 150 by card marks the bill status 2 with paying staff 7 and a
            // receipt number above zero, and records one PayDetail row of 150 with the holder and
            // approval code.
            Assert.Equal("2|7|1", Scalar("SELECT CONCAT_WS('|', TransactionStatusID, PaidStaffID, ReceiptID > 0) FROM OrderTransaction WHERE TransactionID=1 AND ComputerID=1420"));
            Assert.Equal("150.0000|2|ANN LEE|A1", Scalar("SELECT CONCAT_WS('|', Amount, PayTypeID, CardHolderName, ApproveCode) FROM PayDetail WHERE TransactionID=1 AND ComputerID=1420"));
            // Both lines and both discount rows now sit in OrderDetail and OrderDiscountDetail,
            // the front tables hold nothing for computer 1420, and the table's status becomes 3.
            Assert.Equal("2|2|0|0", Scalar("SELECT CONCAT_WS('|', (SELECT COUNT(*) FROM OrderDetail WHERE TransactionID=1 AND ComputerID=1420), "
                + "(SELECT COUNT(*) FROM OrderDiscountDetail WHERE TransactionID=1 AND ComputerID=1420), (SELECT COUNT(*) FROM OrderTransactionFront WHERE ComputerID=1420), "
                + "(SELECT COUNT(*) FROM OrderDetailFront WHERE ComputerID=1420))"));
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=14201")));
            // Paid already: the bill has moved, and nothing is paid twice.
            Assert.Equal(0, Json("WSiOrder_JSON_PaymentTransaction", payment).GetProperty("iResultID").GetInt32());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM PayDetail WHERE TransactionID=1 AND ComputerID=1420"));

            // The spending number is stored as the bill's QueueName.
            Assert.Equal(0, Json("WSiOrder_JSON_SetSpendingNoToTransaction", ("iTransactionID", 1), ("iComputerID", 1420), ("spendingNo", "S-15")).GetProperty("iResultID").GetInt32());
            Assert.Equal("S-15", Scalar("SELECT QueueName FROM OrderTransaction WHERE TransactionID=1 AND ComputerID=1420"));
            Assert.Equal(0, Json("WSiOrder_JSON_LoggingEDCPaymentInfo", ("iShopID", 1420), ("iTransactionID", 1), ("iComputerID", 1420), ("szEdcCardNo", "411111******1111"),
                ("szEdcCardExpire", "1228"), ("szEdcCardType", "VISA"), ("szEdcCardHolderName", "ANN LEE"), ("szEdcApproveCode", "A1"), ("szTerminalID", "T9"), ("szCardIssueID", "01"),
                ("szEdcResponseText", "APPROVED"), ("szEdcTranID", "000123"), ("szEdcPayAmount", "150.00"), ("szEdcMerchantID", "M9"), ("szEdcMerchantName", "Shop"),
                ("szEdcReaderSerialNo", "R1"), ("szEdcRefNo", "REF1")).GetProperty("iResultID").GetInt32());
            // The terminal log keeps the amount text "150.00" and the approval code, with the
            // terminal transaction ID as EDC_InvoiceNo and the card type as EDC_CardIssueName.
            Assert.Equal("150.00|A1|000123|VISA", Scalar("SELECT CONCAT_WS('|', PaymentAmount, EDC_ApprovalCode, EDC_InvoiceNo, EDC_CardIssueName) FROM EDC_PaymentInfo WHERE TransactionID=1 AND ComputerID=1420"));

            // Closing the paid table takes its status from 3 back to 0.
            Assert.Equal(0, Json("WSiOrder_JSON_ClosePaidTable", FirstTable(1420, ("szDeviceCode", "TAB"))).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=14201")));
        }

        [Fact]
        public void ClosePaidTable_FreesTheTable()
        {
            SeatedTable(990);
            // The bill is marked paid and the table set to 3 by hand, so closing deletes the front
            // bill and frees the table; with no paid bill left, a second close returns -1.
            Sql("UPDATE OrderTransactionFront SET TransactionStatusID=2 WHERE ShopID=990; UPDATE TableNo SET Status=3 WHERE TableID=9901;");
            Assert.Equal(0, Json("WSiOrder_JSON_ClosePaidTable", ("iShopID", 990), ("iComputerID", 990), ("iStaffID", 5), ("iTableID", 9901), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OrderTransactionFront WHERE ShopID=990"));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=9901")));
            Assert.Equal(-1, Json("WSiOrder_JSON_ClosePaidTable", ("iShopID", 990), ("iComputerID", 990), ("iStaffID", 5), ("iTableID", 9901), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void TableBarCode_LeadsToTheBillAndItsRound()
        {
            ShopWithTwoRounds(1440);
            JsonElement found = Result("WSiOrder_JSON_TableBarCode_GetTransactionDetailAndCheckerProcess", ("iShopID", 1440), ("iComputerID", 1440), ("iStaffID", 7), ("szTableBarCode", "TB-1440"));
            // The barcode "TB-1440" resolves to table 14401 named T1 and bill 1 on computer 1440,
            // with current round 2 and two process rows, one per seeded round; an unknown barcode
            // gives -1.
            Assert.Equal("14401|T1|1|1440|2|2", string.Join("|", new[] { "iTableID", "szTableName", "iTransactionID", "iComputerID", "iCurrentRoundNo" }
                .Select(f => found.GetProperty(f).ToString()).Append(found.GetProperty("xListOrderProcess").GetArrayLength().ToString())));
            Assert.Equal(-1, Json("WSiOrder_JSON_TableBarCode_GetTransactionDetailAndCheckerProcess", ("iShopID", 1440), ("iComputerID", 1440), ("iStaffID", 7), ("szTableBarCode", "TB-NONE"))
                .GetProperty("iResultID").GetInt32());

            JsonElement round = Json("WSiOrder_JSON_TableBarCode_GetCurrentNoForProcessOrder", ("iShopID", 1440), ("iComputerID", 1440), ("iStaffID", 7), ("iTransID", 1), ("iTableBarCodeID", 1440));
            // The current number for the next process order comes back in szResultData as the text
            // "2", with two rounds already sent.
            Assert.Equal("2", round.GetProperty("szResultData").GetString());
        }
    }
}
