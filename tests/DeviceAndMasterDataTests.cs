/*
 * Each test seeds rows under its own ID range, calls a device or master-data download method, and
 * checks the reply. Replies are plain text, JSON objects holding named row lists, or JSON arrays.
 * The seed scripts Shop20, Catalogue30 and Tables50 are reused with string.Replace, which turns
 * them into copies under other IDs. Two tests change shared state outside their own rows, so they
 * undo it in finally blocks. The resource test writes image folders under Site and deletes them
 * afterwards. The sold-out test sets program property 95 and then removes it.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// Service version, device check and registration, server clock, shop licence, staff
    /// permissions and the shop, catalogue, menu, table, resource, sold-out and advertisement
    /// downloads. Each test seeds its own shop.
    /// </summary>
    public class DeviceAndMasterDataTests
    {
        [Fact]
        public void VersionInfo()
        {
            JsonElement version = Json("WS_JSON_GetVersionInfo");
            // The number and the build string carry the same digits, so the two checks agree on
            // one version.
            Assert.Equal(1.800314, version.GetProperty("WS_Version").GetDouble());
            Assert.Equal("Version 1.80.03.14", version.GetProperty("szWS_BuildVersion").GetString());
        }

        [Fact]
        public void CheckAuthenShopDevice_KnownUnknownAndOtherShopType()
        {
            // Both computers belong to shop 11, which has ShopType 1. Computer 111 is marked for
            // shop type 1 and computer 112 for shop type 2.
            Sql(@"INSERT INTO ProductLevel (ProductLevelID, ProductLevelName, ShopType) VALUES (11, 'Shop 11', 1);
                  INSERT INTO ComputerName (ComputerID, ComputerName, ComputerType, DeviceCode, ShopTypeForThisComputer)
                    VALUES (111, 'Tablet', 2, 'DEV-11', 1), (112, 'Kiosk', 2, 'DEV-11-K', 2);
                  INSERT INTO ComputerAccess (ComputerID, ProductLevelID) VALUES (111, 11), (112, 11);");

            // Replies are plain text. A device matching its shop's type gets the shop ID "11", an
            // unknown device gets "0", and a device set for another shop type gets "-1".
            Assert.Equal("11", Call("WSmPOS_CheckAuthenShopDevice", ("szDeviceCode", "DEV-11")));
            Assert.Equal("0", Call("WSmPOS_CheckAuthenShopDevice", ("szDeviceCode", "NO-SUCH-DEVICE")));
            Assert.Equal("-1", Call("WSmPOS_CheckAuthenShopDevice", ("szDeviceCode", "DEV-11-K")));
        }

        [Fact]
        public void RegisterServiceUrl_KnownDeviceIsRecordedUnknownIsEmpty()
        {
            Sql(@"INSERT INTO Profile_Brand (BrandID) VALUES (5);
                  INSERT INTO Profile_Shop (ShopID, BrandID, ServerIP, ServerVirtualDir) VALUES (12, 5, 'pos.shop12.test', 'mpos');
                  INSERT INTO Profile_Device (DeviceUUID, ShopID, SubscribeExpireDate, NewSwVersion, NewSwDownloadUrl)
                    VALUES ('UUID-12', 12, '2027-06-30', '2.0', 'http://pos.shop12.test/app.apk');");

            JsonElement device = Json("WSmPOS_GetRegisterServiceUrl", ("szDeviceCode", "UUID-12"), ("szSwVersion", "1.5"), ("szDbVersion", "7"));
            // The URL is ServerIP and ServerVirtualDir joined with '/'.
            Assert.Equal("pos.shop12.test/mpos", device.GetProperty("szRegisterServiceUrl").GetString());
            Assert.Equal("2027-06-30", device.GetProperty("szSoftwareExpireDate").GetString());
            Assert.Equal("", device.GetProperty("szLockExpireDate").GetString());
            Assert.Equal("2.0", device.GetProperty("szSoftwareVersion").GetString());
            // The call stores the software version the device sent, here 1.5.
            Assert.Equal("1.5", Scalar("SELECT CurrentSwVersion FROM Profile_Device WHERE DeviceUUID='UUID-12'"));
            // The call also stamps LastConnection. COUNT(*) comes back as a long, hence 1L.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM Profile_Device WHERE DeviceUUID='UUID-12' AND LastConnection > NOW() - INTERVAL 1 MINUTE"));

            JsonElement unknown = Json("WSmPOS_GetRegisterServiceUrl", ("szDeviceCode", "UUID-NONE"), ("szSwVersion", "1"), ("szDbVersion", "1"));
            Assert.Equal("", unknown.GetProperty("szRegisterServiceUrl").GetString());
        }

        [Fact]
        public void CurrentServerDateTime()
        {
            string text = Call("WSmPOS_JSON_GetCurrentServerDateTime");
            DateTime serverTime = DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The reply has no time zone, so this check assumes the server's clock and the test
            // machine's clock agree to within one minute.
            Assert.InRange((serverTime - DateTime.Now).TotalMinutes, -1, 1);
        }

        [Fact]
        public void CheckLicenseSoftware_IsRefused()
        {
            // A shop 13 licence row exists, yet the check is still expected to be refused.
            Sql(@"INSERT INTO ShopExtData (ShopID, UUID, DeviceCode, LicenseCode, RegisterCode) VALUES (13, 'U13', 'DEV-13', 'LIC-13', 'REG-13');");

            JsonElement licensed = Json("WSmPOS_JSON_CheckLicenseSoftware", ("iShopID", 13));
            Assert.Equal(-1, licensed.GetProperty("iResultID").GetInt32());
            // With a row present, the refusal carries a message. With no row, as for shop 14
            // below, the message is empty.
            Assert.Equal("This license code is not correct.", licensed.GetProperty("szResultData").GetString());

            JsonElement noRow = Json("WSmPOS_JSON_CheckLicenseSoftware", ("iShopID", 14));
            Assert.Equal(-1, noRow.GetProperty("iResultID").GetInt32());
            Assert.Equal("", noRow.GetProperty("szResultData").GetString());
        }

        /// <summary>
        /// Shop 20 with opening hours, a 7% VAT company and tablet 201. The tablet's
        /// PayTypeAvailable allows pay types 1 and 3 only.
        /// </summary>
        const string Shop20 = @"
            INSERT INTO ProductLevel (ProductLevelID, ProductLevelCode, ProductLevelName, ShopType, TableType, OpenHour, CloseHour)
              VALUES (20, 'S20', 'Shop 20', 1, 3, '2020-01-01 10:00:00', '2020-01-01 22:00:00');
            INSERT INTO CompanyProfile (CompanyID, CompanyName, CompanyVAT, PrintVATInReceipt) VALUES (20, 'Company 20', 7, 1);
            INSERT INTO ComputerName (ComputerID, ComputerName, ComputerType, DeviceCode, PayTypeAvailable, ShopTypeForThisComputer)
              VALUES (201, 'Tablet 20', 2, 'DEV-20', '|1,3|', 1);
            INSERT INTO ComputerAccess (ComputerID, ProductLevelID) VALUES (201, 20);";

        [Fact]
        public void LoadShopData_PaymentData_ReasonData()
        {
            // Staff 2002 is inactive. Property is emptied first, so GlobalProperty has exactly one
            // row.
            Sql(Shop20 + @"
                INSERT INTO Staffs (StaffID, StaffCode, StaffFirstName, StaffLastName, StaffPassword, StaffRoleID, Activated)
                  VALUES (2001, 'ST1', 'Ann', 'Lee', 'pw', 3, 1), (2002, 'ST2', 'Gone', 'Away', 'pw', 3, 0);
                INSERT INTO StaffShopData (StaffID, ProductLevelID) VALUES (2001, 20), (2002, 20);
                INSERT INTO StaffPermission (StaffRoleID, PermissionItemID) VALUES (3, 30), (3, 99);
                DELETE FROM Property;
                INSERT INTO Property (CurrencySymbol, CurrencyCode, TotalDiscountRoundType) VALUES ('฿', 'THB', 2);
                INSERT INTO PayType (TypeID, PayTypeCode, PayType, DisplayName, PayTypeOrdering, IsAvailable)
                  VALUES (1, 'CASH', 'Cash', NULL, 1, 1), (2, 'CARD', 'Card', NULL, 2, 1), (3, 'QR', 'QR', 'QR code', 3, 1);
                INSERT INTO ReasonTextGroup (ReasonGroupID, ReasonGroupName) VALUES (1, 'Void');
                INSERT INTO ReasonText (ReasonID, ReasonGroupID, ReasonText, Ordering) VALUES (10, 1, 'Wrong order', 1), (11, 1, 'Old', 2);
                UPDATE ReasonText SET Deleted=1 WHERE ReasonID=11;");

            JsonElement shop = Json("WSmPOS_JSON_LoadShopData", ("iShopID", 20), ("szDeviceCode", "DEV-20"));
            Assert.Equal("Shop 20", Rows(shop, "ShopProperty").Single().GetProperty("ShopName").GetString());
            Assert.Equal("Company 20", Rows(shop, "ShopProperty").Single().GetProperty("CompanyName").GetString());
            Assert.Equal(201, Rows(shop, "ComputerProperty").Single().GetProperty("ComputerID").GetInt32());
            // StaffName is first and last name joined by a space. The inactive staff member is
            // left out.
            Assert.Equal("Ann Lee", Rows(shop, "Staffs").Single().GetProperty("StaffName").GetString());
            // Role 3 also holds permission 99, yet only 30 is expected back.
            Assert.Equal(30, Rows(shop, "StaffPermission").Single().GetProperty("PermissionItemID").GetInt32());
            Assert.Equal("THB", Rows(shop, "GlobalProperty").Single().GetProperty("CurrencyCode").GetString());

            JsonElement payment = Json("WSmPOS_JSON_LoadPaymentData", ("iShopID", 20), ("szDeviceCode", "DEV-20"));
            // Card, type 2, is dropped because the computer does not allow it. A DisplayName
            // replaces PayType when it is set, as with "QR code", and is NULL otherwise, as with
            // "Cash". The order follows PayTypeOrdering.
            Assert.Equal(new[] { "Cash", "QR code" }, Rows(payment, "PayType").Select(p => p.GetProperty("PayTypeName").GetString()));

            JsonElement reasons = Json("WSmPOS_JSON_LoadReasonData", ("iShopID", 20), ("szDeviceCode", "DEV-20"));
            Assert.Equal("Void", Rows(reasons, "ReasonGroup").Single().GetProperty("ReasonGroupName").GetString());
            string[] reasonTexts = Rows(reasons, "ReasonDetail").Select(r => r.GetProperty("ReasonText").GetString()).ToArray();
            Assert.Contains("Wrong order", reasonTexts);
            // Reason 11 is marked Deleted, so only "Wrong order" remains.
            Assert.DoesNotContain("Old", reasonTexts);
        }

        [Fact]
        public void ThirdPartyConfig()
        {
            Sql("INSERT INTO mykitchenconfig (ShopID, ComputerID) VALUES (21, 211);");

            // The config row must match both the shop and the computer; computer 212 gets an empty
            // array.
            Assert.Single(Result("WSiOrder_JSON_GetThirdPartyConfig", ("iShopID", 21), ("iComputerID", 211)).EnumerateArray());
            Assert.Empty(Result("WSiOrder_JSON_GetThirdPartyConfig", ("iShopID", 21), ("iComputerID", 212)).EnumerateArray());
        }

        /// <summary>
        /// Latte has a sale-mode-1 main price of 55 and a sale-mode-2 price of 65, both valid
        /// today. Mocha's only price ended yesterday.
        /// </summary>
        const string Catalogue30 = @"
            INSERT INTO ProductGroup (ProductGroupID, ProductLevelID, ProductGroupCode, ProductGroupName, ProductGroupActivate) VALUES (30, 30, 'G30', 'Drinks', 1);
            INSERT INTO ProductDept (ProductDeptID, ProductGroupID, ProductDeptCode, ProductDeptName, ProductDeptActivate) VALUES (300, 30, 'D300', 'Coffee', 1);
            INSERT INTO Products (ProductID, ProductDeptID, ProductLevelID, ProductCode, ProductName, ProductSet, ProductActivate, SaleMode1)
              VALUES (3001, 300, 30, 'P3001', 'Latte', 1, 1, 1), (3002, 300, 30, 'P3002', 'Mocha', 1, 1, 1);
            INSERT INTO ProductPrice (ProductID, SaleMode, MainPrice, ProductPrice, FromDate, ToDate)
              VALUES (3001, 1, 1, 55, CURDATE() - INTERVAL 1 DAY, CURDATE() + INTERVAL 1 DAY), (3001, 2, 0, 65, CURDATE() - INTERVAL 1 DAY, CURDATE() + INTERVAL 1 DAY),
                     (3002, 1, 1, 99, CURDATE() - INTERVAL 9 DAY, CURDATE() - INTERVAL 1 DAY);";

        [Fact]
        public void LoadProductData()
        {
            Sql(Catalogue30);

            JsonElement data = Json("WSmPOS_JSON_LoadProductData", ("iShopID", 30), ("szDeviceCode", "DEV-30"));
            Assert.Equal("Drinks", Rows(data, "ProductGroup").Single().GetProperty("ProductGroupName").GetString());
            Assert.Equal("Coffee", Rows(data, "ProductDept").Single().GetProperty("ProductDeptName").GetString());
            JsonElement latte = Rows(data, "Products").Single(p => p.GetProperty("ProductID").GetInt32() == 3001);
            // The expected 55 is the sale-mode-1 main price, not 65.
            Assert.Equal(55m, latte.GetProperty("ProductPricePerUnit").GetDecimal());
            JsonElement mocha = Rows(data, "Products").Single(p => p.GetProperty("ProductID").GetInt32() == 3002);
            // Mocha has no price valid today, so its unit price comes back as 0.
            Assert.Equal(0m, mocha.GetProperty("ProductPricePerUnit").GetDecimal());
        }

        [Fact]
        public void LoadProductDataV2_SendsTheShopsPromotionsOfTheSaleDate()
        {
            // Replace changes every "30", so the group becomes 31, the department 310 and the
            // products 3101 and 3102. Of the promotions, 1 is active and current, 2 has expired, 3
            // is switched off and 4 belongs to shop 99.
            Sql(Catalogue30.Replace("30", "31") + @"
                INSERT INTO PromotionPriceGroup (PriceGroupID, ProductLevelID, TypeID, PromotionCode, PromotionName, PriceFromDate, PriceToDate, Activated, Deleted)
                  VALUES (1, 31, 2, 'HAPPY', 'Happy hour', NOW() - INTERVAL 2 DAY, NOW() + INTERVAL 2 DAY, 1, 0),
                         (2, 31, 2, 'OLD', 'Expired', NOW() - INTERVAL 9 DAY, NOW() - INTERVAL 2 DAY, 1, 0),
                         (3, 31, 2, 'OFF', 'Switched off', NOW() - INTERVAL 2 DAY, NULL, 0, 0),
                         (4, 99, 2, 'ELSE', 'Other shop', NOW() - INTERVAL 2 DAY, NULL, 1, 0);
                INSERT INTO PromotionProductDiscount (PriceGroupID, ProductID, SaleMode, DiscountPercent, AmountOrPercent)
                  VALUES (1, 3101, 1, 10, 1), (2, 3101, 1, 50, 1);");

            JsonElement data = Json("WSmPOS_JSON_LoadProductDataV2", ("iShopID", 31), ("szDeviceCode", "DEV-31"));
            // Only HAPPY passes the shop, date-range and Activated filters.
            JsonElement promotion = Rows(data, "PromotionPriceGroup").Single();
            Assert.Equal("HAPPY", promotion.GetProperty("PromotionCode").GetString());
            // Dates are sent as "yyyy-MM-dd HH:mm:ss" text.
            Assert.Matches("^[0-9]{4}-[0-9]{2}-[0-9]{2} [0-9]{2}:[0-9]{2}:[0-9]{2}$", promotion.GetProperty("PriceFromDate").GetString());
            // The 50% discount belongs to the expired promotion 2, so only promotion 1's 10% row
            // is sent.
            JsonElement discount = Rows(data, "PromotionProductDiscount").Single();
            Assert.Equal(3101, discount.GetProperty("ProductID").GetInt32());
            Assert.Equal(10m, discount.GetProperty("DiscountPercent").GetDecimal());
        }

        [Fact]
        public void LoadMenuData_AllVersions()
        {
            // Menu item 4901 belongs to shop 49 and has a stored MenuName_2 of 'Keep', which is
            // checked after the V2 call.
            Sql(@"INSERT INTO ProductGroup (ProductGroupID, ProductLevelID, ProductGroupName, ProductGroupActivate) VALUES (40, 40, 'Food', 1);
                  INSERT INTO ProductDept (ProductDeptID, ProductGroupID, ProductDeptName, ProductDeptActivate) VALUES (400, 40, 'Noodles', 1);
                  INSERT INTO Products (ProductID, ProductDeptID, ProductLevelID, ProductName, ProductPocketName, ProductSet, ProductActivate)
                    VALUES (4001, 400, 40, 'Pad Thai', 'PT', 1, 1);
                  INSERT INTO ProductPrice (ProductID, SaleMode, MainPrice, ProductPrice, FromDate, ToDate)
                    VALUES (4001, 1, 1, 80, CURDATE() - INTERVAL 1 DAY, CURDATE() + INTERVAL 1 DAY);
                  INSERT INTO MenuGroup (MenuGroupID, MenuGroupName_0, Activate, ProductLevelID) VALUES (40, 'Mains', 1, 40);
                  INSERT INTO MenuDept (MenuDeptID, MenuGroupID, MenuDeptName_0, Activate, ProductLevelID) VALUES (400, 40, 'Wok', 1, 40);
                  INSERT INTO MenuItem (MenuItemID, ProductID, MenuDeptID, MenuGroupID, ProductLevelID, MenuName_0,
                      MenuDesc_0, MenuDesc_1, MenuDesc_2, MenuLongDesc_1, Activate)
                    VALUES (4001, 4001, 400, 40, 40, 'Pad Thai', 'desc 0', 'desc 1', 'desc 2', 'long desc 1', 1);
                  INSERT INTO MenuItem (MenuItemID, ProductID, ProductLevelID, MenuName_0, MenuName_2) VALUES (4901, 4901, 49, 'Other shop', 'Keep');");

            JsonElement v1 = Json("WSmPOS_JSON_LoadMenuData", ("iShopID", 40), ("szDeviceCode", "DEV-40"));
            Assert.Equal("Mains", Rows(v1, "MenuGroup").Single().GetProperty("MenuGroupName_0").GetString());
            Assert.Equal("Wok", Rows(v1, "MenuDept").Single().GetProperty("MenuDeptName_0").GetString());
            JsonElement general = Rows(v1, "MenuItem").Single(i => i.GetProperty("MenuItemID").GetInt32() == 4001);
            Assert.Equal("desc 2", general.GetProperty("MenuDesc_2").GetString());

            JsonElement v2 = Json("WSmPOS_JSON_LoadMenuDataV2", ("iShopID", 40), ("szDeviceCode", "DEV-40"));
            JsonElement item = Rows(v2, "MenuItem").Single();
            // V2 adds the current price of 80 from ProductPrice.
            Assert.Equal(80m, item.GetProperty("ProductPrice").GetDecimal());
            Assert.Equal("desc 1", item.GetProperty("MenuDesc_1").GetString());
            Assert.Equal("desc 2", item.GetProperty("MenuDesc_2").GetString());
            Assert.Equal("long desc 1", item.GetProperty("MenuLongDesc_1").GetString());
            // Item 4001 has no stored MenuName_2, yet V2 returns the product's pocket name, 'PT',
            // in that field.
            Assert.Equal("PT", item.GetProperty("MenuName_2").GetString());
            // After the V2 call, the other shop's stored MenuName_2 still reads 'Keep'.
            Assert.Equal("Keep", Scalar("SELECT MenuName_2 FROM MenuItem WHERE MenuItemID=4901"));

            JsonElement v3 = Json("WSmPOS_JSON_LoadMenuDataV3", ("iShopID", 40), ("iComputerID", 401), ("szDeviceCode", "DEV-40"));
            Assert.Equal("desc 2", Rows(v3, "MenuItem").Single().GetProperty("MenuDesc_2").GetString());

            // A shop linked to two product groups gets each of their comments once.
            Sql(@"INSERT INTO ProductLevelLinkProductGroup (ProductLevelID, ProductGroupID) VALUES (41, 41), (41, 42);
                  INSERT INTO ProductGroup (ProductGroupID, ProductLevelID, ProductGroupName, IsComment) VALUES (41, 41, 'Notes', 1), (42, 41, 'Food', 0);
                  INSERT INTO ProductDept (ProductDeptID, ProductGroupID, ProductDeptName) VALUES (410, 41, 'Notes');
                  INSERT INTO Products (ProductID, ProductDeptID, ProductLevelID, ProductName, ProductSet, ProductActivate) VALUES (4101, 410, 41, 'No ice', 14, 1);");
            // Shop 41 has two linked groups, but only group 41 is marked IsComment and holds the
            // one comment product, so each version must return it exactly once.
            Assert.Single(Rows(Json("WSmPOS_JSON_LoadMenuData", ("iShopID", 41), ("szDeviceCode", "DEV-41")), "MenuComment"));
            Assert.Single(Rows(Json("WSmPOS_JSON_LoadMenuDataV3", ("iShopID", 41), ("iComputerID", 411), ("szDeviceCode", "DEV-41")), "MenuComment"));
        }

        /// <summary>
        /// Tables A1, A2 and G1 have statuses 0, 1 and 2. Computer 501 may serve only A2 and G1.
        /// </summary>
        const string Tables50 = @"
            INSERT INTO ProductLevel (ProductLevelID, ProductLevelName, ShopType, TableType) VALUES (50, 'Shop 50', 1, 3);
            INSERT INTO ComputerName (ComputerID, ComputerName, ComputerType, DeviceCode) VALUES (501, 'Tablet 50', 2, 'DEV-50');
            INSERT INTO TableZone (ZoneID, ZoneName, ShopID) VALUES (51, 'Hall', 50), (52, 'Garden', 50);
            INSERT INTO TableNo (TableID, ZoneID, TableName, Capacity, Status, TableNumber)
              VALUES (5101, 51, 'A1', 4, 0, 1), (5102, 51, 'A2', 2, 1, 2), (5201, 52, 'G1', 6, 2, 1);
            INSERT INTO ComputerAccessTable (ComputerID, TableID) VALUES (501, 5102), (501, 5201);";

        [Fact]
        public void LoadAllTableData_AndLoadTableData()
        {
            Sql(Tables50);

            JsonElement all = Json("WSmPOS_JSON_LoadAllTableData", ("iShopID", 50), ("szDeviceCode", "DEV-50"));
            // Zones and tables come back in seeded order.
            Assert.Equal(new[] { "Hall", "Garden" }, Rows(all, "TableZone").Select(z => z.GetProperty("ZoneName").GetString()));
            Assert.Equal(new[] { "A1", "A2", "G1" }, Rows(all, "TableName").Select(t => t.GetProperty("TableName").GetString()));

            // A table-type-3 shop shows a device only the tables it may serve.
            JsonElement mine = Json("WSmPOS_JSON_LoadTableData", ("iShopID", 50), ("szDeviceCode", "DEV-50"));
            // A1 is left out because computer 501 has no ComputerAccessTable row for it.
            Assert.Equal(new[] { "A2", "G1" }, Rows(mine, "TableName").Select(t => t.GetProperty("TableName").GetString()));
        }

        [Fact]
        public void LoadAllTableDataV2_ReportsStatusAndBillOfEachTable()
        {
            // The replaces map 50→60, 51→61 and 52→62. Tables become 6101, 6102 and 6201, the
            // computer becomes 601 and the device DEV-60. Bill 7 has been open on 6102 for 30
            // minutes with 3 guests. Table 6103 is marked Deleted.
            Sql(Tables50.Replace("50", "60").Replace("51", "61").Replace("52", "62") + @"
                INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, NoCustomer, SaleDate, ShopID, TransactionStatusID, TableID)
                  VALUES (7, 601, NOW() - INTERVAL 30 MINUTE, 3, CURDATE(), 60, 1, 6102);
                INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo) VALUES (7, 601, 6102);
                INSERT INTO TableNo (TableID, ZoneID, TableName, Capacity, Status, TableNumber, Deleted) VALUES (6103, 61, 'X', 2, 0, 3, 1);");

            JsonElement tables = Result("WSmPOS_JSON_LoadAllTableDataV2", ("iShopID", 60), ("iComputerID", 601), ("iStaffID", 1), ("szDeviceCode", "DEV-60"));
            // V2 lists all three live tables, not only the two this computer may serve, and it
            // leaves out the deleted 6103.
            Assert.Equal(new[] { 6101, 6102, 6201 }, tables.EnumerateArray().Select(t => t.GetProperty("iTableID").GetInt32()));
            Assert.Equal(new[] { 0, 1, 2 }, tables.EnumerateArray().Select(t => t.GetProperty("TableStatus").GetInt32()));
            // Index 1 is table 6102, which holds the open bill.
            JsonElement open = tables[1];
            Assert.Equal(7, open.GetProperty("iTransactionID").GetInt32());
            Assert.Equal(3, open.GetProperty("iNoCustomer").GetInt32());
            // dTableTime is the bill's open time. A two-minute window allows for the delay between
            // seeding and the call.
            Assert.InRange((DateTime.Now - open.GetProperty("dTableTime").GetDateTime()).TotalMinutes, 29, 31);
        }

        // An 8 x 8 PNG; the service reads images by their content, whatever their file name says.
        const string Png8x8 = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEklEQVR4nGP4z8CAFWEXHbQSACj/P8Fu7N9hAAAAAElFTkSuQmCC";

        /// <summary>
        /// The first 24 bytes of a PNG are the 8-byte signature, the IHDR length and type, then
        /// width and height as big-endian 32-bit integers at offsets 16 and 20. ReadExactly throws
        /// if the entry is shorter than that.
        /// </summary>
        static (int Width, int Height) PngSize(ZipArchiveEntry entry)
        {
            using var stream = entry.Open();
            byte[] header = new byte[24];
            stream.ReadExactly(header);
            return ((header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19], (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23]);
        }

        [Fact]
        public void DownloadResources_ResizedMenuImagesInAZipThatCanBeDeleted()
        {
            string shopDir = Path.Combine(Site, "Resources", "Shop");
            string[] folders = { "DefaultImage", "MenuImage", "FrontLayout", "WelcomeImage" };
            // CreateDirectory does nothing for folders that already exist.
            foreach (string folder in folders) Directory.CreateDirectory(Path.Combine(shopDir, folder));
            // PNG bytes are saved under .jpg names, which tests that the service reads images by
            // their content.
            File.WriteAllBytes(Path.Combine(shopDir, "DefaultImage", "NoneImage.jpg"), Convert.FromBase64String(Png8x8));
            File.WriteAllBytes(Path.Combine(shopDir, "MenuImage", "latte.jpg"), Convert.FromBase64String(Png8x8));
            File.WriteAllText(Path.Combine(shopDir, "WelcomeImage", "welcome.txt"), "hello");
            Sql("INSERT INTO MenuItem (MenuItemID, ProductID, MenuImageLink, Activate) VALUES (1601, 1601, 'latte.jpg', 1);");
            try
            {
                // Resource type 0 returns the zip's file name in szResultData, and the file sits
                // in Site/Resources.
                JsonElement result = Json("WSiOrder_JSON_PrepareDownloadZipResource", ("iShopID", 160), ("iComputerID", 7), ("iResourceType", 0), ("szDeviceCode", "TAB"));
                Assert.Equal(0, result.GetProperty("iResultID").GetInt32());
                string zipName = result.GetProperty("szResultData").GetString();
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(Site, "Resources", zipName)))
                {
                    // The 8×8 source images come out as 200×200 for the default image and 100×100
                    // for the menu image. The menu image is named by MenuItemID 1601, not by its
                    // file name.
                    Assert.Equal((200, 200), PngSize(zip.GetEntry("DefaultImage/NoneImage_M.jpg")));
                    Assert.Equal((100, 100), PngSize(zip.GetEntry("MenuImage/1601_S.jpg")));
                    // The "_F" copy keeps the original 8×8 size.
                    Assert.Equal((8, 8), PngSize(zip.GetEntry("MenuImage/1601_F.jpg")));
                    // Files that are not images are added as they are.
                    Assert.NotNull(zip.GetEntry("WelcomeImage/welcome.txt"));
                }
                Assert.Equal(0, Json("WSiOrder_JSON_DeleteZipResource", ("szZipResourceFileName", zipName), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
                Assert.False(File.Exists(Path.Combine(Site, "Resources", zipName)));
                // The file is already gone, so a second delete returns −1.
                Assert.Equal(-1, Json("WSiOrder_JSON_DeleteZipResource", ("szZipResourceFileName", zipName), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());

                // V2 sends the menu images as they are, named by product.
                System.Threading.Thread.Sleep(1000);
                // V2 is called with resource type 1.
                result = Json("WSiOrder_JSON_PrepareDownloadZipResourceV2", ("iShopID", 160), ("iComputerID", 7), ("iResourceType", 1), ("szDeviceCode", "TAB"));
                zipName = result.GetProperty("szResultData").GetString();
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(Site, "Resources", zipName)))
                {
                    // Directory entries have length 0, so filtering on length leaves only files.
                    // The one expected file is named 1601 with no extension.
                    Assert.Equal(new[] { "MenuImage/1601" }, zip.Entries.Where(e => e.Length > 0).Select(e => e.FullName));
                }
                Assert.Equal(0, Json("WSiOrder_JSON_DeleteZipResource", ("szZipResourceFileName", zipName), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            }
            finally
            {
                // Only the three folders that were filled are removed, recursively.
                foreach (string folder in new[] { "DefaultImage", "MenuImage", "WelcomeImage" }) Directory.Delete(Path.Combine(shopDir, folder), true);
            }
        }

        [Fact]
        public void SoldOutList_FromProductsOrFromTheShopsStock()
        {
            // Products 1801 and 1802 use the product flag. 1811 and 1812 are shop-180 stock rows
            // holding 0 and 5 units.
            Sql(@"INSERT INTO Products (ProductID, ProductName, IsOutOfStock) VALUES (1801, 'Gone', 1), (1802, 'Here', 0);
                  INSERT INTO OutOfStockProduct (ShopID, ProductID, CurrentStock) VALUES (180, 1811, 0), (180, 1812, 5);");
            // The reply is a JSON array of product IDs.
            int[] soldOut = JsonSerializer.Deserialize<int[]>(Call("WSiOrder_JSON_GetOutOfProduct", ("iShopID", 180), ("szDeviceCode", "TAB")));
            Assert.Contains(1801, soldOut);
            Assert.DoesNotContain(1802, soldOut);

            // With program property 95 set for the shop, the shop's stock decides.
            Sql(@"INSERT INTO ProgramProperty (ProgramTypeID, PropertyID, KeyTypeID) VALUES (1, 95, 2);
                  INSERT INTO ProgramPropertyValue (ProgramTypeID, PropertyID, KeyID, PropertyValue) VALUES (1, 95, 180, 1);");
            try
            {
                // With the property on, only zero-stock 1811 is returned, and the flagged 1801 is
                // no longer listed.
                Assert.Equal(new[] { 1811 }, JsonSerializer.Deserialize<int[]>(Call("WSiOrder_JSON_GetOutOfProduct", ("iShopID", 180), ("szDeviceCode", "TAB"))));
            }
            finally
            {
                // The property rows are removed even on failure, so later calls for shop 180 use
                // the product flag again.
                Sql("DELETE FROM ProgramProperty WHERE PropertyID=95; DELETE FROM ProgramPropertyValue WHERE PropertyID=95;");
            }
        }

        [Fact]
        public void StaffPermissions_OfAnActiveStaff()
        {
            Sql(@"INSERT INTO Staffs (StaffID, StaffRoleID, Activated) VALUES (1910, 1910, 1), (1911, 1910, 0);
                  INSERT INTO StaffPermission (StaffRoleID, PermissionItemID) VALUES (1910, 515), (1910, 30);");
            JsonElement permissions = JsonDocument.Parse(Call("WSiOrder_JSON_GetStaffPermission", ("iShopID", 1), ("iStaffID", 1910), ("szDeviceCode", "TAB"))).RootElement;
            // 515 was inserted first, yet the IDs come back in ascending order.
            Assert.Equal(new[] { 30, 515 }, permissions.EnumerateArray().Select(p => p.GetProperty("PermissionItemID").GetInt32()));
            // Inactive staff 1911 shares the role but gets an empty array.
            Assert.Equal(0, JsonDocument.Parse(Call("WSiOrder_JSON_GetStaffPermission", ("iShopID", 1), ("iStaffID", 1911), ("szDeviceCode", "TAB"))).RootElement.GetArrayLength());
        }

        [Fact]
        public void Advertisements()
        {
            Sql("INSERT INTO advertisement (AdvertisementID) VALUES (1460);");
            // Contains is used because other advertisement rows may also be present.
            Assert.Contains(Result("WSiOrder_JSON_LoadAdvertisement").EnumerateArray(), a => a.GetProperty("AdvertisementID").GetInt32() == 1460);
        }
    }
}
