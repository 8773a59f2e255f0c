/*
 * Exercises the discount service calls against a seeded database. Each test builds a shop and bill
 * through the shared fixtures and calls the service. It then checks both the JSON envelope
 * returned and the rows left behind. The preview test shows that a total is computed without
 * storing any discount. The button test seeds promotions with date ranges and product links before
 * listing them and applying them to chosen lines.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;
using static WebService_mPOS.Tests.TablesAndCardsTests;
using static WebService_mPOS.Tests.PrintingTests;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// Discounts: the preview of chosen promotions, the discount buttons and applying a discount to
    /// chosen lines.
    /// </summary>
    public class DiscountTests
    {
        /// <summary>
        /// Posts the preview for the shop's first table, shop * 10 + 1, with the shop number reused
        /// as the computer ID; both lists go as JSON-array text, and the reply is an envelope whose
        /// szResultData is itself a JSON string, which is why callers parse it a second time.
        /// </summary>
        static JsonElement Preview(int shop, string promotions, string coupons) => Json("WSiOrder_JSON_GetSummaryBillWithDiscountItems", ("iShopID", shop), ("iComputerID", shop),
            ("iStaffID", 1), ("iTableID", shop * 10 + 1), ("szListPromotionID", promotions), ("szListNoOfCoupons", coupons), ("szDeviceCode", "TAB"));

        [Fact]
        public void DiscountPreview_TheTotalDropsTheStoredBillDoesNot()
        {
            ShopWithPromotionBill(1200);
            JsonElement percent = Preview(1200, "[12001]", "[0]");
            Assert.Equal(0, percent.GetProperty("iResultID").GetInt32());
            Assert.Equal(99m, JsonDocument.Parse(percent.GetProperty("szResultData").GetString()).RootElement.GetProperty("fTotalPayAmount").GetDecimal());

            // A coupon count limits a promotion to that many units: one latte 5 off.
            JsonElement coupon = Preview(1200, "[12002]", "[1]");
            Assert.Equal(105m, JsonDocument.Parse(coupon.GetProperty("szResultData").GetString()).RootElement.GetProperty("fTotalPayAmount").GetDecimal());

            // After both previews the stored promotion discount is still zero and the stored bill
            // still totals 110, against 99 and 105 from the previews, so a preview writes nothing.
            Assert.Equal(0m, Scalar("SELECT PricePromotionDiscount FROM OrderDiscountDetailFront WHERE TransactionID=1 AND ComputerID=1200"));
            Assert.Equal(110m, Result("WSiOrder_JSON_ShowSummaryBillDetail", ("iShopID", 1200), ("iComputerID", 1200), ("iStaffID", 1), ("iTableID", 12001),
                ("szReason", ""), ("szDeviceCode", "TAB")).GetProperty("fTotalPayAmount").GetDecimal());
        }

        [Fact]
        public void DiscountButtons_AndApplyingOneToChosenLines()
        {
            ShopWithLockingBill(1950);
            // Promotion 1953 ended two days ago and so never shows; 1954 discounts product 19509,
            // which is not on the bill, so it appears among the shop's running buttons but not
            // among those for bill 1.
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
            // The total is 110 - 11 + 40 = 139, and the stored discounts read 11 on the latte line
            // and 0 on the cake line in OrderDetailID order; promotion 1952 does not reach the
            // cake because only item 1 was chosen.
            Assert.Equal(139m, bill.GetProperty("fTotalPayAmount").GetDecimal());
            Assert.Equal("11.0000|0.0000", Scalar("SELECT GROUP_CONCAT(PricePromotionDiscount ORDER BY OrderDetailID SEPARATOR '|') FROM OrderDiscountDetailFront WHERE TransactionID=1 AND ComputerID=1950"));
        }
    }
}
