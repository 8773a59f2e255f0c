/*
 * Each test seeds rows with SQL, calls one web-service method by name with name/value parameter
 * pairs, then checks its JSON reply and reads the tables back with scalar queries. The tests cover
 * several things: paying from more than one food-court card, where one unknown card refuses the
 * whole request; the merchant, brand and shop lists, which leave out a closed shop; and the
 * register-database licence lookup. ShopWithBuffetBill builds an open buffet bill for a given shop
 * number and derives every ID from that number, so it can serve more than one shop.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// Paying from several food-court cards, merchant and shop lists, the buffet and the device
    /// licence record.
    /// </summary>
    public class CloudAndBuffetTests
    {
        [Fact]
        public void PayFromSeveralFoodCourtCards()
        {
            // Two open transactions on computer 1300, each tied to one card, with history balances
            // of 100 and 200. Each HistoryID is MAX + 1 taken from the table itself, so the second
            // insert has to run after the first to see its row and avoid reusing the ID.
            Sql(@"INSERT INTO FC_TransactionFront (TransactionID, ComputerID, TranStatus, SaleDate, TranUUID) VALUES (1, 1300, 1, CURDATE(), 'U1301'), (2, 1300, 1, CURDATE(), 'U1302');
                  INSERT INTO FC_TranDetailFront (TransactionID, ComputerID, CardNo) VALUES (1, 1300, 'C1301'), (2, 1300, 'C1302');
                  INSERT INTO FC_CardInfo (CardID, CardNo) VALUES (1301, 'C1301'), (1302, 'C1302');
                  INSERT INTO FC_CardHistory (HistoryID, TranUUID, CardNo, TranAmount) SELECT COALESCE(MAX(HistoryID), 0) + 1, 'U1301', 'C1301', 100 FROM FC_CardHistory;
                  INSERT INTO FC_CardHistory (HistoryID, TranUUID, CardNo, TranAmount) SELECT COALESCE(MAX(HistoryID), 0) + 1, 'U1302', 'C1302', 200 FROM FC_CardHistory;");
            // The two lists pair by position, so C1301 pays 30 and C1302 pays 50.
            JsonElement paid = Json("WSiFoodCourt_FC_PayAmountMultiCardNo", ("iShopID", 1300), ("iComputerID", 1300), ("iStaffID", 1), ("szListCardNo", "C1301,C1302"),
                ("szListPayAmount", "30,50"), ("szDeviceCode", "TAB"));
            Assert.Equal(0, paid.GetProperty("iResultID").GetInt32());
            // Expected balances are 100 − 30 = 70 and 200 − 50 = 150, joined with '|'. They are
            // compared as text, so the four decimal places of the stored sums are part of the
            // check.
            Assert.Equal("70.0000|150.0000", Scalar("SELECT CONCAT_WS('|', (SELECT SUM(TranAmount) FROM FC_CardHistory WHERE TranUUID='U1301'), (SELECT SUM(TranAmount) FROM FC_CardHistory WHERE TranUUID='U1302'))"));
            // The debit row is the one with a negative amount, and it must carry CardID 1302, the
            // ID that FC_CardInfo gives card C1302.
            Assert.Equal(1302, Convert.ToInt32(Scalar("SELECT CardID FROM FC_CardHistory WHERE TranUUID='U1302' AND TranAmount<0")));

            // A card with no open transaction: no card is charged.
            Assert.Equal(-1, Json("WSiFoodCourt_FC_PayAmountMultiCardNo", ("iShopID", 1300), ("iComputerID", 1300), ("iStaffID", 1), ("szListCardNo", "C1301,C1399"),
                ("szListPayAmount", "30,50"), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            // C1301 comes first in the refused list, yet its balance is still 70, so no card in
            // that request was charged.
            Assert.Equal(70m, Scalar("SELECT SUM(TranAmount) FROM FC_CardHistory WHERE TranUUID='U1301'"));
        }

        [Fact]
        public void MerchantBrandAndShopLists()
        {
            // Shop 1310 is active and a shop; 1311 has both Activate and IsShop set to 0.
            Sql(@"INSERT INTO Merchant_Profile (MerchantID, MerchantCode, MerchantName) VALUES (131, 'M131', 'Merchant 131');
                  INSERT INTO Brand_Profile (BrandID, MerchantID, BrandCode, BrandName) VALUES (132, 131, 'B132', 'Brand 132');
                  INSERT INTO ProductLevel (ProductLevelID, ProductLevelCode, ProductLevelName, BrandID, Activate, IsShop) VALUES (1310, 'S1310', 'Shop 1310', 132, 1, 1), (1311, 'S1311', 'Closed', 132, 0, 0);");
            JsonElement lists = Json("WSCloud_JSON_GetMerchantShopData", ("szDeviceCode", "CLOUD"));
            // Single fails unless exactly one row matches the ID, so duplicates would also fail.
            Assert.Equal("Merchant 131", Rows(lists, "MerchantData").Single(m => m.GetProperty("MerchantID").GetInt32() == 131).GetProperty("MerchantName").GetString());
            Assert.Equal(131, Rows(lists, "BrandData").Single(b => b.GetProperty("BrandID").GetInt32() == 132).GetProperty("MerchantID").GetInt32());
            JsonElement shop = Rows(lists, "ShopData").Single(s => s.GetProperty("ShopID").GetInt32() == 1310);
            Assert.Equal(132, shop.GetProperty("BrandID").GetInt32());
            // Shop 1311 has both flags cleared, so this check does not tell which flag removes it.
            Assert.DoesNotContain(Rows(lists, "ShopData"), s => s.GetProperty("ShopID").GetInt32() == 1311);

            // The all-shops list is keyed by ShopCode and has to make the same exclusion.
            JsonElement shops = Json("WSCloud_JSON_GetAllShopData", ("szDeviceCode", "CLOUD"));
            Assert.Contains(Rows(shops, "ShopData"), s => s.GetProperty("ShopCode").GetString() == "S1310");
            Assert.DoesNotContain(Rows(shops, "ShopData"), s => s.GetProperty("ShopCode").GetString() == "S1311");
        }

        /// <summary>
        /// An open shop with T1 on bill 1: two buffet packages ("Buffet adult" on the menu, in
        /// ProductBuffetSetting, 299 each, printer 1 "Kitchen") and a cola (35, printer 2 "Bar").
        /// </summary>
        internal static void ShopWithBuffetBill(int shop)
        {
            // All IDs derive from the shop number. For shop 1320, p = 13200, so table T1 is 13201,
            // the buffet product and menu item are 13201 and the cola is 13202.
            int p = shop * 10;
            // Printers uses fixed IDs 1 and 2 that every shop shares, so INSERT IGNORE lets this
            // helper run again for another shop without a duplicate-key failure.
            OpenShop(shop, "ShopType", "1", $@"INSERT INTO TableNo (TableID, ZoneID, TableName, Status) VALUES ({p + 1}, 0, 'T1', 1);
                INSERT INTO Products (ProductID, ProductName) VALUES ({p + 1}, 'Buffet'), ({p + 2}, 'Cola');
                INSERT INTO MenuItem (MenuItemID, ProductID, MenuName_0) VALUES ({p + 1}, {p + 1}, 'Buffet adult');
                INSERT INTO ProductBuffetSetting (ProductBuffetID) VALUES ({p + 1});
                INSERT IGNORE INTO Printers (PrinterID, PrinterName) VALUES (1, 'Kitchen'), (2, 'Bar');");
            OpenBill(shop, p + 1, 1, 1);
            // Both order lines are on TransactionID 1. Only ComputerID, which is set to the shop,
            // keeps the bills of different shops apart. The buffet line has quantity 2 at 299 on
            // printer 1, and the cola has quantity 1 at 35 on printer 2.
            Sql($@"INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderStatusID, Amount, Price, PrinterID)
                     VALUES (1, 1, {shop}, {p + 1}, 2, 2, 299, 1), (2, 1, {shop}, {p + 2}, 2, 1, 35, 2);");
        }

        [Fact]
        public void Buffet_MenuAndChangingItsQuantitySetsTheGuests()
        {
            ShopWithBuffetBill(1320);
            JsonElement menu = Result("WSiOrder_JSON_GetBuffetMenuFromTableID", ("iShopID", 1320), ("iComputerID", 1320), ("iStaffID", 1), ("iTableID", 13201), ("szDeviceCode", "TAB"));
            // Only the buffet line is returned; the cola is not in ProductBuffetSetting.
            JsonElement item = menu.EnumerateArray().Single();
            Assert.Equal("Buffet adult", item.GetProperty("szItemName").GetString());
            // The item quantity comes from the order line's Amount of 2.
            Assert.Equal(2m, item.GetProperty("fItemQty").GetDecimal());

            Assert.Equal("Success", Call("WSiOrder_JSON_ChangeBuffetItemQtyV2", ("iShopID", 1320), ("iComputerID", 1320), ("iStaffID", 1), ("iDbTransID", 1), ("iDbCompID", 1320),
                ("szJSonListBuffetItems", "[{\"iOrderID\":1,\"fItemQty\":4}]"), ("szDeviceCode", "TAB")));
            Assert.Equal("4.0000|4", Scalar("SELECT CONCAT_WS('|', (SELECT Amount FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=1320 AND OrderDetailID=1), NoCustomer) FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=1320"));
            // Table 13209 does not exist, so the reply is iResultID −1.
            Assert.Equal(-1, Json("WSiOrder_JSON_GetBuffetMenuFromTableID", ("iShopID", 1320), ("iComputerID", 1320), ("iStaffID", 1), ("iTableID", 13209), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void DeviceLicenceRecord_FromTheRegisterDatabase()
        {
            // The records link in a chain: the licence row gives the job module, the module gives
            // the job, and the job gives the merchant, brand and shop whose names are returned.
            Sql(@"INSERT INTO promiseregister.Job_Module_License_List (JobModuleID, DeviceUUID, LicenseCode, DeviceKeyCode, RegisterCode) VALUES (1330, 'UUID-1330', 'LIC', 'KEY', 'REG');
                  INSERT INTO promiseregister.Job_Module_List (JobModuleID, JobID) VALUES (1330, 1330);
                  INSERT INTO promiseregister.Job_Info (JobID, MerchantID, BrandID, ProductLevelID) VALUES (1330, 1331, 1332, 1333);
                  INSERT INTO promiseregister.Merchant_Profile (MerchantID, MerchantName) VALUES (1331, 'Merchant');
                  INSERT INTO promiseregister.Brand_Profile (BrandID, BrandName) VALUES (1332, 'Brand');
                  INSERT INTO promiseregister.ProductLevel (ProductLevelID, ProductLevelName) VALUES (1333, 'Shop');");
            JsonElement licence = Json("WSiOrder_JSON_GetRegisterLicense", ("szDeviceUUID", "UUID-1330"));
            // JsonElement.ToString gives raw text for both strings and numbers, so one joined
            // string checks all seven fields. The count of 1 matches the single licence row for
            // this device.
            Assert.Equal("LIC|KEY|REG|Merchant|Brand|Shop|1", string.Join("|", new[] { "szLicenseCode", "szDeviceKeyCode", "szRegisterCode", "szMerchantName", "szBrandName", "szShopName", "iTotalLicense" }
                .Select(f => licence.GetProperty(f).ToString())));
            // An unknown device UUID gets an empty reply body rather than a JSON error object.
            Assert.Equal("", Call("WSiOrder_JSON_GetRegisterLicense", ("szDeviceUUID", "UUID-NONE")));
        }
    }
}
