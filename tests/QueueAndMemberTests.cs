using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// [3/10] Queue tickets, queue board, check, call, cancel and seat a queue, the resources
    /// download, a member on a bill and the sold-out list.
    /// </summary>
    public class QueueAndMemberTests
    {
        /// <summary>A shop whose sale day is open, and the queue display (a device at 127.0.0.1).</summary>
        static void OpenShop(int shop)
        {
            Sql($@"INSERT INTO ProductLevel (ProductLevelID, ProductLevelName, ShopType) VALUES ({shop}, 'Shop {shop}', 1);
                   INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID, IsEndDay) VALUES (CURDATE(), {shop}, 0);
                   INSERT IGNORE INTO ComputerName (ComputerID, ComputerName, ComputerType, IPAddress) VALUES (9004, 'Queue board', 4, '127.0.0.1');");
        }

        static void Queue(int shop, int queueId, int group, int index, string name, string refCode, int status = 1, int transId = 0, int compId = 0)
        {
            Sql($@"INSERT INTO QueueCustomerFront (QueueID, ShopID, QueueIndex, QueueGroupID, CustomerName, NoOfCustomer, QueueDate, QueueStatusID,
                     QueueNote, InsertDateTime, UpdateDateTime, TransactionID, ComputerID)
                   VALUES ({queueId}, {shop}, {index}, {group}, '{name}', 2, CURDATE(), {status}, '{refCode}', NOW() - INTERVAL 10 MINUTE,
                     NOW() - INTERVAL 10 MINUTE, {transId}, {compId});");
        }

        [Fact]
        public void IssueQueueTickets_PrintsTheTicketAndRefreshesTheBoard()
        {
            OpenShop(100);

            string ticket = null;
            string[] messages = DeviceMessagesDuring(() => ticket = JsonSerializer.Deserialize<string>(
                Call("WSiQueue_JSON_CreateNewQueueAutoGroup", ("iShopID", 100), ("iCustQty", 4), ("szCustName", "Ann"), ("szDeviceCode", "KIOSK"))), 2);
            Assert.Matches("^B1:[0-9]{4}$", ticket);
            Assert.Contains("6005 111|1|100|", messages);
            Assert.Contains(messages, m => m.StartsWith("6060 ") && m.Contains("\"iCmdType\":1") && m.Contains("Ann (x4)"));
            Assert.Equal(ticket.Split(':')[1], Scalar("SELECT QueueNote FROM QueueCustomerFront WHERE ShopID=100 AND QueueID=1"));

            messages = DeviceMessagesDuring(() => Call("WSiQueue_JSON_CreateNewQueueAutoGroupWithSelectQueuePrinter",
                ("iShopID", 100), ("iCustQty", 7), ("szCustName", "Bob"), ("iPrinterID", 3), ("szDeviceCode", "KIOSK")), 2);
            Assert.Contains("6005 113|2|3|100|", messages);

            JsonElement queue = Json("WSiQueue_JSON_GenerateNewQueue", ("iShopID", 100), ("iQueueGroupID", 1), ("iCustQty", 2), ("szCustName", "Cat"), ("szDeviceCode", "KIOSK"));
            Assert.Equal("A1", queue.GetProperty("szQueueName").GetString());
            queue = Json("WSiQueue_JSON_GenerateNewQueueWithSelectQueuePrinter", ("iShopID", 100), ("iQueueGroupID", 1), ("iCustQty", 2), ("szCustName", "Dan"), ("iPrinterID", 3), ("szDeviceCode", "KIOSK"));
            Assert.Equal("A2", queue.GetProperty("szQueueName").GetString());
            Assert.Equal(4, queue.GetProperty("iQueueID").GetInt32());
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT MaxQueueIndex FROM QueueCustomerMaxNo WHERE ShopID=100 AND QueueGroupID=1")));

            // A shop whose day is not open issues no ticket.
            Sql("INSERT INTO ProductLevel (ProductLevelID, ShopType) VALUES (101, 1);");
            Assert.Equal("-1", JsonSerializer.Deserialize<string>(
                Call("WSiQueue_JSON_CreateNewQueueAutoGroup", ("iShopID", 101), ("iCustQty", 2), ("szCustName", "Eve"), ("szDeviceCode", "KIOSK"))));
        }

        [Fact]
        public void QueueListAndBoard()
        {
            OpenShop(110);
            Queue(110, 1, 1, 1, "Ann", "1111");
            Queue(110, 2, 2, 1, "Bob", "2222");
            Queue(110, 3, 1, 2, "Cat", "3333", status: 99);
            Sql("UPDATE QueueCustomerFront SET UpdateDateTime=NOW() WHERE ShopID=110 AND QueueID=2;");

            JsonElement list = Json("WSiQueue_JSON_GetCurrentQueueInfo", ("iShopID", 110), ("iQueueGroupID", 0), ("iOrderBy", 1), ("szDeviceCode", "TAB"));
            Assert.Equal(new[] { "A1", "B1" }, list.EnumerateArray().Select(q => q.GetProperty("szQueueName").GetString()));
            Assert.Equal(10, list[0].GetProperty("iWaitQueueMinTime").GetInt32());

            JsonElement board = Json("WSiQueue_JSON_GetCurrentAllQueueDisplay", ("iShopID", 110), ("szDeviceCode", "BOARD"));
            Assert.Equal(new[] { "Ann (x2)", "Bob (x2)" }, board.GetProperty("xListQueueInfo").EnumerateArray().Select(q => q.GetProperty("szCustomerName").GetString()));
            Assert.Equal("B1", board.GetProperty("szCurQueueGroupB").GetString());
            Assert.Equal("", board.GetProperty("szCurQueueGroupA").GetString());

            // V2 adds the tables calling for the bill and those seated past an alert threshold.
            Sql(@"INSERT INTO Param_SaleDateWeekType (SaleDate, ShopID, WeekNameID) VALUES (CURDATE(), 110, 7);
                  INSERT INTO Param_TimeRange (TimeRangeID, TimeMinute, AlertAlmostFinish) VALUES (7, 60, 0), (7, 90, 1);
                  INSERT INTO TableZone (ZoneID, ZoneName, ShopID) VALUES (111, 'Hall', 110);
                  INSERT INTO TableNo (TableID, ZoneID, TableName, Status) VALUES (1101, 111, 'T1', 2), (1102, 111, 'T2', 1), (1103, 111, 'T3', 1);
                  INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, SaleDate, ShopID, TransactionStatusID, TableID)
                    VALUES (1, 1100, NOW() - INTERVAL 95 MINUTE, CURDATE(), 110, 1, 1102), (2, 1100, NOW() - INTERVAL 70 MINUTE, CURDATE(), 110, 1, 1103);
                  INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo) VALUES (1, 1100, 1102), (2, 1100, 1103);");
            JsonElement boardV2 = Json("WSiQueue_JSON_GetCurrentAllQueueDisplayV2", ("iShopID", 110), ("iComputerID", 1100), ("szDeviceCode", "BOARD"));
            Assert.Equal(1, boardV2.GetProperty("iTotalChkBillAmount").GetInt32());
            Assert.Equal(1, boardV2.GetProperty("iAlmostFinishAmount").GetInt32());
        }

        [Fact]
        public void CheckQueueInfo_ByReferenceCode()
        {
            OpenShop(120);
            Queue(120, 1, 4, 1, "Ann", "1201");
            Queue(120, 2, 4, 2, "Bob", "1202");

            JsonElement info = Json("WSiQueue_JSON_CheckQueueInfo", ("iShopID", 120), ("szRefQueueCode", "1202"), ("szDeviceCode", "PHONE"));
            Assert.Equal("D2", info.GetProperty("szQueueName").GetString());
            Assert.Equal(1, info.GetProperty("iWaitQueueCurrentOfGroup").GetInt32());

            Assert.Equal("", Call("WSiQueue_JSON_CheckQueueInfo", ("iShopID", 120), ("szRefQueueCode", "9999"), ("szDeviceCode", "PHONE")));
        }

        [Fact]
        public void CallQueue_AndFromReferenceCode()
        {
            OpenShop(130);
            Queue(130, 1, 1, 1, "Ann", "1301");
            Queue(130, 2, 1, 2, "Bob", "1302");

            string[] messages = DeviceMessagesDuring(() =>
                Assert.Equal(0, Json("WSiQueue_JSON_CallQueue", ("iShopID", 130), ("iQueueID", 1), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32()), 2);
            Assert.Contains(messages, m => m.StartsWith("6060 ") && m.Contains("\"iCmdType\":2") && m.Contains("\"szQueueName\":\"A1\""));
            // The board shows the called party as the current one of its group.
            Assert.Equal("A1", Json("WSiQueue_JSON_GetCurrentAllQueueDisplay", ("iShopID", 130), ("szDeviceCode", "BOARD")).GetProperty("szCurQueueGroupA").GetString());

            Assert.Equal("0", Call("WSiQueue_JSON_CallQueueFromRefCode", ("iShopID", 130), ("szRefQueueCode", "1302"), ("szDeviceCode", "TAB")));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM QueueCustomerFront WHERE ShopID=130 AND QueueID=2 AND UpdateDateTime > InsertDateTime"));
        }

        [Fact]
        public void CancelQueue_CancelsItsPreOrder()
        {
            OpenShop(140);
            Queue(140, 1, 1, 1, "Ann", "1401", transId: 5, compId: 1400);
            Queue(140, 2, 1, 2, "Bob", "1402");
            Sql(@"INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID) VALUES (5, 1400, CURDATE(), 140, 9);
                  INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderStatusID, Amount) VALUES (1, 5, 1400, 1, 1, 1);");

            Assert.Equal(0, Json("WSiQueue_JSON_CancelQueue", ("iShopID", 140), ("iQueueID", 1), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            Assert.Equal(99, Convert.ToInt32(Scalar("SELECT QueueStatusID FROM QueueCustomerFront WHERE ShopID=140 AND QueueID=1")));
            Assert.Equal(99, Convert.ToInt32(Scalar("SELECT TransactionStatusID FROM OrderTransactionFront WHERE TransactionID=5 AND ComputerID=1400")));
            Assert.Equal(99, Convert.ToInt32(Scalar("SELECT OrderStatusID FROM OrderDetailFront WHERE TransactionID=5 AND ComputerID=1400")));

            Assert.Equal("0", Call("WSiQueue_JSON_CancelQueueFromRefCode", ("iShopID", 140), ("szRefQueueCode", "1402"), ("szDeviceCode", "TAB")));
            Assert.Equal(99, Convert.ToInt32(Scalar("SELECT QueueStatusID FROM QueueCustomerFront WHERE ShopID=140 AND QueueID=2")));
            Assert.Equal("-1", Call("WSiQueue_JSON_CancelQueueFromRefCode", ("iShopID", 140), ("szRefQueueCode", "0000"), ("szDeviceCode", "TAB")));
            Assert.Equal(-1, Json("WSiQueue_JSON_CancelQueue", ("iShopID", 140), ("iQueueID", 77), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void SeatQueuedParty_ByQueueIDAndByReferenceCode()
        {
            OpenShop(150);
            Queue(150, 1, 1, 1, "Ann", "1501", transId: 8, compId: 1500);
            Sql(@"INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID, TransactionNote)
                    VALUES (8, 1500, CURDATE(), 150, 9, ''), (9, 1500, CURDATE(), 150, 9, '1502');
                  INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo) VALUES (8, 1500, 0), (9, 1500, 0);
                  INSERT INTO TableNo (TableID, ZoneID, TableName, Status) VALUES (1501, 0, 'T1', 0), (1502, 0, 'T2', 0);");

            string[] messages = DeviceMessagesDuring(() =>
                Assert.Equal("0", Call("WSiQueue_JSON_SetTableIDFromQueueID", ("iShopID", 150), ("iQueueID", 1), ("iTableID", 1501), ("szDeviceCode", "TAB"))), 1);
            Assert.Contains("6005 100|1500|1501|8|1500|2|", messages);
            Assert.Equal(1501, Convert.ToInt32(Scalar("SELECT TableID FROM OrderTransactionFront WHERE TransactionID=8 AND ComputerID=1500")));
            Assert.Equal(1501, Convert.ToInt32(Scalar("SELECT TableNo FROM TableNoForOrder WHERE TransactionID=8 AND ComputerID=1500")));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=1501")));

            Assert.Equal("0", Call("WSiQueue_JSON_SetTableIDFromRefCode", ("iShopID", 150), ("szRefQueueCode", "1502"), ("iTableID", 1502), ("szDeviceCode", "TAB")));
            Assert.Equal(1502, Convert.ToInt32(Scalar("SELECT TableNo FROM TableNoForOrder WHERE TransactionID=9 AND ComputerID=1500")));
            Assert.Equal("-1", Call("WSiQueue_JSON_SetTableIDFromQueueID", ("iShopID", 150), ("iQueueID", 42), ("iTableID", 1501), ("szDeviceCode", "TAB")));
        }

        // An 8 x 8 PNG; the service reads images by their content, whatever their file name says.
        const string Png8x8 = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEklEQVR4nGP4z8CAFWEXHbQSACj/P8Fu7N9hAAAAAElFTkSuQmCC";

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
            foreach (string folder in folders) Directory.CreateDirectory(Path.Combine(shopDir, folder));
            File.WriteAllBytes(Path.Combine(shopDir, "DefaultImage", "NoneImage.jpg"), Convert.FromBase64String(Png8x8));
            File.WriteAllBytes(Path.Combine(shopDir, "MenuImage", "latte.jpg"), Convert.FromBase64String(Png8x8));
            File.WriteAllText(Path.Combine(shopDir, "WelcomeImage", "welcome.txt"), "hello");
            Sql("INSERT INTO MenuItem (MenuItemID, ProductID, MenuImageLink, Activate) VALUES (1601, 1601, 'latte.jpg', 1);");
            try
            {
                JsonElement result = Json("WSiOrder_JSON_PrepareDownloadZipResource", ("iShopID", 160), ("iComputerID", 7), ("iResourceType", 0), ("szDeviceCode", "TAB"));
                Assert.Equal(0, result.GetProperty("iResultID").GetInt32());
                string zipName = result.GetProperty("szResultData").GetString();
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(Site, "Resources", zipName)))
                {
                    Assert.Equal((200, 200), PngSize(zip.GetEntry("DefaultImage/NoneImage_M.jpg")));
                    Assert.Equal((100, 100), PngSize(zip.GetEntry("MenuImage/1601_S.jpg")));
                    Assert.Equal((8, 8), PngSize(zip.GetEntry("MenuImage/1601_F.jpg")));
                    Assert.NotNull(zip.GetEntry("WelcomeImage/welcome.txt"));
                }
                Assert.Equal(0, Json("WSiOrder_JSON_DeleteZipResource", ("szZipResourceFileName", zipName), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
                Assert.False(File.Exists(Path.Combine(Site, "Resources", zipName)));
                Assert.Equal(-1, Json("WSiOrder_JSON_DeleteZipResource", ("szZipResourceFileName", zipName), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());

                // V2 sends the menu images as they are, named by product.
                System.Threading.Thread.Sleep(1000);
                result = Json("WSiOrder_JSON_PrepareDownloadZipResourceV2", ("iShopID", 160), ("iComputerID", 7), ("iResourceType", 1), ("szDeviceCode", "TAB"));
                zipName = result.GetProperty("szResultData").GetString();
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(Site, "Resources", zipName)))
                {
                    Assert.Equal(new[] { "MenuImage/1601" }, zip.Entries.Where(e => e.Length > 0).Select(e => e.FullName));
                }
                Assert.Equal(0, Json("WSiOrder_JSON_DeleteZipResource", ("szZipResourceFileName", zipName), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            }
            finally
            {
                foreach (string folder in new[] { "DefaultImage", "MenuImage", "WelcomeImage" }) Directory.Delete(Path.Combine(shopDir, folder), true);
            }
        }

        [Fact]
        public void MemberOnABill_LookUpSetAndClear()
        {
            Sql(@"INSERT INTO MemberGroup (MemberGroupID, MemberGroupName) VALUES (17, 'Gold');
                  INSERT INTO Members (MemberID, MemberGroupID, MemberCode, MemberFirstName, MemberLastName) VALUES (1701, 17, 'M-1701', 'Ann', 'Lee');
                  INSERT INTO Members (MemberID, MemberGroupID, MemberCode, Deleted) VALUES (1702, 17, 'M-1702', 1);
                  INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID) VALUES (3, 1700, CURDATE(), 170, 1);");

            JsonElement member = Result("WSiOrder_JSON_GetMemberInfoFromMemberCode", ("szMemberCode", " M-1701 "));
            Assert.Equal(1701, member.GetProperty("iMemberID").GetInt32());
            Assert.Equal("Gold", member.GetProperty("szMemberGroupName").GetString());
            Assert.Equal(-1, Json("WSiOrder_JSON_GetMemberInfoFromMemberCode", ("szMemberCode", "M-1702")).GetProperty("iResultID").GetInt32());

            var bill = new (string, object)[] { ("iToTransactionID", 3), ("iToComputerID", 1700), ("iFromShopID", 170), ("iFromStaffID", 1), ("iFromComputerID", 1700) };
            Assert.Equal(0, Json("WSiOrder_JSON_SetMemberIDToTransaction", bill.Prepend(("iMemberID", 1701)).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(1701, Convert.ToInt32(Scalar("SELECT MemberDiscountID FROM OrderTransactionFront WHERE TransactionID=3 AND ComputerID=1700")));

            JsonElement refused = Json("WSiOrder_JSON_SetMemberIDToTransaction", bill.Prepend(("iMemberID", 1702)).ToArray());
            Assert.Equal(-1, refused.GetProperty("iResultID").GetInt32());
            Assert.Equal(1701, Convert.ToInt32(Scalar("SELECT MemberDiscountID FROM OrderTransactionFront WHERE TransactionID=3 AND ComputerID=1700")));

            Assert.Equal(0, Json("WSiOrder_JSON_ClearMemberOfTransaction", bill).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT MemberDiscountID FROM OrderTransactionFront WHERE TransactionID=3 AND ComputerID=1700")));
        }

        [Fact]
        public void SoldOutList_FromProductsOrFromTheShopsStock()
        {
            Sql(@"INSERT INTO Products (ProductID, ProductName, IsOutOfStock) VALUES (1801, 'Gone', 1), (1802, 'Here', 0);
                  INSERT INTO OutOfStockProduct (ShopID, ProductID, CurrentStock) VALUES (180, 1811, 0), (180, 1812, 5);");
            int[] soldOut = JsonSerializer.Deserialize<int[]>(Call("WSiOrder_JSON_GetOutOfProduct", ("iShopID", 180), ("szDeviceCode", "TAB")));
            Assert.Contains(1801, soldOut);
            Assert.DoesNotContain(1802, soldOut);

            // With program property 95 set for the shop, the shop's stock decides.
            Sql(@"INSERT INTO ProgramProperty (ProgramTypeID, PropertyID, KeyTypeID) VALUES (1, 95, 2);
                  INSERT INTO ProgramPropertyValue (ProgramTypeID, PropertyID, KeyID, PropertyValue) VALUES (1, 95, 180, 1);");
            try
            {
                Assert.Equal(new[] { 1811 }, JsonSerializer.Deserialize<int[]>(Call("WSiOrder_JSON_GetOutOfProduct", ("iShopID", 180), ("szDeviceCode", "TAB"))));
            }
            finally
            {
                Sql("DELETE FROM ProgramProperty WHERE PropertyID=95; DELETE FROM ProgramPropertyValue WHERE PropertyID=95;");
            }
        }
    }
}
