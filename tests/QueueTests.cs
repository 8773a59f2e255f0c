/*
 * Exercises the queue web methods end to end against the database. Each fact seeds rows with Sql
 * or the shop helpers, invokes a method by name through Call, Json or Result, and then checks
 * three things: the answer, the rows left behind (through Scalar), and the device message strings
 * that DeviceMessagesDuring returns. ShopWithQueueBoard, Queue and ShopWithWaitingParty build the
 * starting state. Each fact uses its own shop id, so rows keyed by ShopID stay apart. Within a
 * fact the calls run in sequence, and the order matters, since ticketing, calling, seating and
 * ordering each change the rows the next call reads.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;
using static WebService_mPOS.Tests.TableOrderTests;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// The queue: tickets, the board, checking, calling, cancelling and seating a party, queue to
    /// fast food, pre-orders and the orders of a queued party, and the printers for queue tickets.
    /// </summary>
    public class QueueTests
    {
        /// <summary>A shop whose sale day is open, and the queue display (a device at 127.0.0.1).</summary>
        static void ShopWithQueueBoard(int shop)
        {
            // INSERT IGNORE lets every fact run this same insert of ComputerID 9004, as
            // ShopWithWaitingParty does too, without failing when the row is already there. The
            // shop is opened with ShopType 1.
            OpenShop(shop, "ShopType", "1", "INSERT IGNORE INTO ComputerName (ComputerID, ComputerName, ComputerType, IPAddress) VALUES (9004, 'Queue board', 4, '127.0.0.1');");
        }

        /// <summary>
        /// Seeds one waiting party directly, with two customers, dated today. Both timestamps are
        /// set ten minutes back, so wait times read 10 and any later update moves UpdateDateTime
        /// past InsertDateTime. refCode goes into QueueNote, which the FromRefCode methods look up.
        /// Status 99 is the value CancelQueue leaves. transId and compId link a pre-order bill; the
        /// default 0 is used for parties with no bill.
        /// </summary>
        static void Queue(int shop, int queueId, int group, int index, string name, string refCode, int status = 1, int transId = 0, int compId = 0)
        {
            Sql($@"INSERT INTO QueueCustomerFront (QueueID, ShopID, QueueIndex, QueueGroupID, CustomerName, NoOfCustomer, QueueDate, QueueStatusID,
                     QueueNote, InsertDateTime, UpdateDateTime, TransactionID, ComputerID)
                   VALUES ({queueId}, {shop}, {index}, {group}, '{name}', 2, CURDATE(), {status}, '{refCode}', NOW() - INTERVAL 10 MINUTE,
                     NOW() - INTERVAL 10 MINUTE, {transId}, {compId});");
        }

        /// <summary>
        /// An open shop with a kitchen-printing tablet (ComputerID = shop), its KDS and the queue
        /// board at 127.0.0.1, tables T1 and T2, a latte (55) and one waiting party, Ann (A1, 1).
        /// </summary>
        internal static void ShopWithWaitingParty(int shop)
        {
            // t spaces ids per shop. For shop 900, tables T1 and T2 are 9001 and 9002, the latte
            // is product and menu item 9001, and Ann's QueueNote is 9009.
            int t = shop * 10;
            // Ann is QueueID 1 in group 1 at index 1, so she reads as A1, with two customers and
            // both timestamps NOW. The tablet's ComputerID equals the shop id, and the check-in
            // and order facts pass it as iComputerID.
            OpenShop(shop, "ShopType, HasCheckerSystem", "1, 3", $@"INSERT INTO ComputerName (ComputerID, ComputerName, ComputerType, PrintToKitchen) VALUES ({shop}, 'Tablet', 2, 1);
                INSERT IGNORE INTO ComputerName (ComputerID, ComputerName, ComputerType, IPAddress) VALUES (9004, 'Queue board', 4, '127.0.0.1');
                INSERT INTO Kds_RefreshDisplayData (RefreshFromComputerID, InsertDate, IPAddress) VALUES ({shop}, CURDATE(), '127.0.0.1');
                INSERT INTO TableNo (TableID, ZoneID, TableName, Capacity, Status) VALUES ({t + 1}, 0, 'T1', 4, 0), ({t + 2}, 0, 'T2', 4, 0);
                INSERT INTO Products (ProductID, ProductCode, ProductName, ProductSet) VALUES ({t + 1}, 'LAT', 'Latte', 1);
                INSERT INTO MenuItem (MenuItemID, ProductID, MenuName_0) VALUES ({t + 1}, {t + 1}, 'Latte');
                INSERT INTO QueueCustomerFront (QueueID, ShopID, QueueIndex, QueueGroupID, CustomerName, NoOfCustomer, QueueDate, QueueStatusID, QueueNote, InsertDateTime, UpdateDateTime)
                  VALUES (1, {shop}, 1, 1, 'Ann', 2, CURDATE(), 1, '{t + 9}', NOW(), NOW());");
        }

        /// <summary>
        /// Order body for the pre-order calls: one line of product shop*10+1 at 55 with the given
        /// qty (default 2), discount 5 and sale mode 1. For shop 920 that is product 9201, matching
        /// the latte ShopWithWaitingParty inserts.
        /// </summary>
        internal static string Latte(int shop, decimal qty = 2) => JsonSerializer.Serialize(new
        {
            xListOrderItem = new[] { new { iProductID = shop * 10 + 1, fProductPrice = 55m, fProductQty = qty, fDiscountPrice = 5m, szOrderComment = "", iSaleMode = 1 } },
            szTransNote = ""
        });

        [Fact]
        public void IssueQueueTickets_PrintsTheTicketAndRefreshesTheBoard()
        {
            ShopWithQueueBoard(100);

            string ticket = null;
            // ticket is captured inside the lambda because DeviceMessagesDuring hands back the
            // messages, not the call's answer. The answer itself is a JSON string that must be
            // deserialized before it can be matched.
            string[] messages = DeviceMessagesDuring(() => ticket = JsonSerializer.Deserialize<string>(
                Call("WSiQueue_JSON_CreateNewQueueAutoGroup", ("iShopID", 100), ("iCustQty", 4), ("szCustName", "Ann"), ("szDeviceCode", "KIOSK"))), 2);
            // Four customers with no group given land in group B, so the first ticket is B1,
            // followed after the colon by a four-digit code.
            Assert.Matches("^B1:[0-9]{4}$", ticket);
            Assert.Contains("6005 111|1|100|", messages);
            Assert.Contains(messages, m => m.StartsWith("6060 ") && m.Contains("\"iCmdType\":1") && m.Contains("Ann (x4)"));
            // The code after the colon is the QueueNote saved on row 1, the same reference the
            // FromRefCode methods look up later.
            Assert.Equal(ticket.Split(':')[1], Scalar("SELECT QueueNote FROM QueueCustomerFront WHERE ShopID=100 AND QueueID=1"));

            // Bob's ticket becomes QueueID 2. The printer variant is passed iPrinterID 3, and the
            // exact device string expected below includes that 3.
            messages = DeviceMessagesDuring(() => Call("WSiQueue_JSON_CreateNewQueueAutoGroupWithSelectQueuePrinter",
                ("iShopID", 100), ("iCustQty", 7), ("szCustName", "Bob"), ("iPrinterID", 3), ("szDeviceCode", "KIOSK")), 2);
            Assert.Contains("6005 113|2|3|100|", messages);

            // Group 1 keeps its own index, so Cat starts at A1 even though two tickets already
            // exist.
            JsonElement queue = Json("WSiQueue_JSON_GenerateNewQueue", ("iShopID", 100), ("iQueueGroupID", 1), ("iCustQty", 2), ("szCustName", "Cat"), ("szDeviceCode", "KIOSK"));
            Assert.Equal("A1", queue.GetProperty("szQueueName").GetString());
            queue = Json("WSiQueue_JSON_GenerateNewQueueWithSelectQueuePrinter", ("iShopID", 100), ("iQueueGroupID", 1), ("iCustQty", 2), ("szCustName", "Dan"), ("iPrinterID", 3), ("szDeviceCode", "KIOSK"));
            Assert.Equal("A2", queue.GetProperty("szQueueName").GetString());
            // QueueID runs across all groups: Ann 1, Bob 2, Cat 3, Dan 4. QueueCustomerMaxNo keeps
            // only group 1's last index, which is 2 after Cat and Dan.
            Assert.Equal(4, queue.GetProperty("iQueueID").GetInt32());
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT MaxQueueIndex FROM QueueCustomerMaxNo WHERE ShopID=100 AND QueueGroupID=1")));

            // A shop whose day is not open issues no ticket.
            Sql("INSERT INTO ProductLevel (ProductLevelID, ShopType) VALUES (101, 1);");
            // Shop 101 has only a ProductLevel row and was never opened with OpenShop. The answer
            // is therefore the string -1 rather than a ticket.
            Assert.Equal("-1", JsonSerializer.Deserialize<string>(
                Call("WSiQueue_JSON_CreateNewQueueAutoGroup", ("iShopID", 101), ("iCustQty", 2), ("szCustName", "Eve"), ("szDeviceCode", "KIOSK"))));
        }

        [Fact]
        public void QueueListAndBoard()
        {
            ShopWithQueueBoard(110);
            // Ann and Bob are index 1 of groups 1 and 2, so they read as A1 and B1. Cat has status
            // 99 and should drop out of both the list and the board.
            Queue(110, 1, 1, 1, "Ann", "1111");
            Queue(110, 2, 2, 1, "Bob", "2222");
            Queue(110, 3, 1, 2, "Cat", "3333", status: 99);
            // Moving Bob's UpdateDateTime past his InsertDateTime is the same change
            // CallQueue_AndFromReferenceCode checks after a call. Bob therefore reads as the
            // called party of group B.
            Sql("UPDATE QueueCustomerFront SET UpdateDateTime=NOW() WHERE ShopID=110 AND QueueID=2;");

            // Group 0 with iOrderBy 1 returns the waiting parties of both groups. The 10-minute
            // wait comes from the InsertDateTime that Queue set ten minutes back.
            JsonElement list = Json("WSiQueue_JSON_GetCurrentQueueInfo", ("iShopID", 110), ("iQueueGroupID", 0), ("iOrderBy", 1), ("szDeviceCode", "TAB"));
            Assert.Equal(new[] { "A1", "B1" }, list.EnumerateArray().Select(q => q.GetProperty("szQueueName").GetString()));
            Assert.Equal(10, list[0].GetProperty("iWaitQueueMinTime").GetInt32());

            JsonElement board = Json("WSiQueue_JSON_GetCurrentAllQueueDisplay", ("iShopID", 110), ("szDeviceCode", "BOARD"));
            // Each board entry is the customer name plus (xN) from NoOfCustomer, which is 2 for
            // every row seeded by Queue. Group A shows an empty current party because Ann was
            // never called.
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
            // Trace: T1, with status 2, is the one table expected in the check-bill count. Of the
            // open bills, T2's opened 95 minutes ago and passes the 90-minute range flagged
            // AlertAlmostFinish 1. T3's opened 70 minutes ago and passes only the 60-minute range,
            // flagged 0. Both counts are therefore 1. The ranges apply through WeekNameID 7 for
            // today's sale date.
            JsonElement boardV2 = Json("WSiQueue_JSON_GetCurrentAllQueueDisplayV2", ("iShopID", 110), ("iComputerID", 1100), ("szDeviceCode", "BOARD"));
            Assert.Equal(1, boardV2.GetProperty("iTotalChkBillAmount").GetInt32());
            Assert.Equal(1, boardV2.GetProperty("iAlmostFinishAmount").GetInt32());
        }

        [Fact]
        public void CheckQueueInfo_ByReferenceCode()
        {
            ShopWithQueueBoard(120);
            // Ann and Bob are in group 4, which reads as letter D. Zed has the same group and
            // index as Ann but is in shop 121, so he must not be counted.
            Queue(120, 1, 4, 1, "Ann", "1201");
            Queue(120, 2, 4, 2, "Bob", "1202");
            Queue(121, 1, 4, 1, "Zed", "1211");

            JsonElement info = Json("WSiQueue_JSON_CheckQueueInfo", ("iShopID", 120), ("szRefQueueCode", "1202"), ("szDeviceCode", "PHONE"));
            // Bob, at index 2, is D2 and has one party ahead of him in his group: Ann.
            Assert.Equal("D2", info.GetProperty("szQueueName").GetString());
            Assert.Equal(1, info.GetProperty("iWaitQueueCurrentOfGroup").GetInt32());

            // An unknown reference answers an empty string rather than a JSON object, which is why
            // Call is used here instead of Json.
            Assert.Equal("", Call("WSiQueue_JSON_CheckQueueInfo", ("iShopID", 120), ("szRefQueueCode", "9999"), ("szDeviceCode", "PHONE")));
        }

        [Fact]
        public void CallQueue_AndFromReferenceCode()
        {
            ShopWithQueueBoard(130);
            Queue(130, 1, 1, 1, "Ann", "1301");
            Queue(130, 2, 1, 2, "Bob", "1302");

            // The call answers iResultID 0 and sends the board a command with iCmdType 2 naming
            // A1, where issuing a ticket sent iCmdType 1.
            string[] messages = DeviceMessagesDuring(() =>
                Assert.Equal(0, Json("WSiQueue_JSON_CallQueue", ("iShopID", 130), ("iQueueID", 1), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32()), 2);
            Assert.Contains(messages, m => m.StartsWith("6060 ") && m.Contains("\"iCmdType\":2") && m.Contains("\"szQueueName\":\"A1\""));
            // The board shows the called party as the current one of its group.
            Assert.Equal("A1", Json("WSiQueue_JSON_GetCurrentAllQueueDisplay", ("iShopID", 130), ("szDeviceCode", "BOARD")).GetProperty("szCurQueueGroupA").GetString());

            // The reference-code variant answers a bare 0. Queue back-dated both timestamps, so
            // UpdateDateTime > InsertDateTime proves that the call touched Bob's row.
            Assert.Equal("0", Call("WSiQueue_JSON_CallQueueFromRefCode", ("iShopID", 130), ("szRefQueueCode", "1302"), ("szDeviceCode", "TAB")));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM QueueCustomerFront WHERE ShopID=130 AND QueueID=2 AND UpdateDateTime > InsertDateTime"));
        }

        [Fact]
        public void CancelQueue_CancelsItsPreOrder()
        {
            ShopWithQueueBoard(140);
            // Ann's row points at pre-order bill 5 on computer 1400, which has status 9 and one
            // detail line. Cancelling her must move all three rows to 99.
            Queue(140, 1, 1, 1, "Ann", "1401", transId: 5, compId: 1400);
            Queue(140, 2, 1, 2, "Bob", "1402");
            Sql(@"INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID) VALUES (5, 1400, CURDATE(), 140, 9);
                  INSERT INTO OrderDetailFront (OrderDetailID, TransactionID, ComputerID, ProductID, OrderStatusID, Amount) VALUES (1, 5, 1400, 1, 1, 1);");

            Assert.Equal(0, Json("WSiQueue_JSON_CancelQueue", ("iShopID", 140), ("iQueueID", 1), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
            Assert.Equal(99, Convert.ToInt32(Scalar("SELECT QueueStatusID FROM QueueCustomerFront WHERE ShopID=140 AND QueueID=1")));
            Assert.Equal(99, Convert.ToInt32(Scalar("SELECT TransactionStatusID FROM OrderTransactionFront WHERE TransactionID=5 AND ComputerID=1400")));
            Assert.Equal(99, Convert.ToInt32(Scalar("SELECT OrderStatusID FROM OrderDetailFront WHERE TransactionID=5 AND ComputerID=1400")));

            // Bob has no bill, so cancelling him changes only his queue row. The unknown code 0000
            // and the unknown QueueID 77 both fail with -1, the first as a bare string and the
            // second inside iResultID.
            Assert.Equal("0", Call("WSiQueue_JSON_CancelQueueFromRefCode", ("iShopID", 140), ("szRefQueueCode", "1402"), ("szDeviceCode", "TAB")));
            Assert.Equal(99, Convert.ToInt32(Scalar("SELECT QueueStatusID FROM QueueCustomerFront WHERE ShopID=140 AND QueueID=2")));
            Assert.Equal("-1", Call("WSiQueue_JSON_CancelQueueFromRefCode", ("iShopID", 140), ("szRefQueueCode", "0000"), ("szDeviceCode", "TAB")));
            Assert.Equal(-1, Json("WSiQueue_JSON_CancelQueue", ("iShopID", 140), ("iQueueID", 77), ("szDeviceCode", "TAB")).GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void SeatQueuedParty_ByQueueIDAndByReferenceCode()
        {
            ShopWithQueueBoard(150);
            // Bill 8 is linked from Ann's queue row. Bill 9 has no queue row and can be reached
            // only through TransactionNote 1502, which SetTableIDFromRefCode must match. Both
            // bills start on table 0 in TableNoForOrder.
            Queue(150, 1, 1, 1, "Ann", "1501", transId: 8, compId: 1500);
            Sql(@"INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID, TransactionNote)
                    VALUES (8, 1500, CURDATE(), 150, 9, ''), (9, 1500, CURDATE(), 150, 9, '1502');
                  INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo) VALUES (8, 1500, 0), (9, 1500, 0);
                  INSERT INTO TableNo (TableID, ZoneID, TableName, Status) VALUES (1501, 0, 'T1', 0), (1502, 0, 'T2', 0);");

            // Seating by QueueID must move bill 8 onto table 1501 in both OrderTransactionFront
            // and TableNoForOrder and set the table's Status to 1. It also sends the one device
            // message whose exact text is checked below.
            string[] messages = DeviceMessagesDuring(() =>
                Assert.Equal("0", Call("WSiQueue_JSON_SetTableIDFromQueueID", ("iShopID", 150), ("iQueueID", 1), ("iTableID", 1501), ("szDeviceCode", "TAB"))), 1);
            Assert.Contains("6005 100|1500|1501|8|1500|2|", messages);
            Assert.Equal(1501, Convert.ToInt32(Scalar("SELECT TableID FROM OrderTransactionFront WHERE TransactionID=8 AND ComputerID=1500")));
            Assert.Equal(1501, Convert.ToInt32(Scalar("SELECT TableNo FROM TableNoForOrder WHERE TransactionID=8 AND ComputerID=1500")));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=1501")));

            Assert.Equal("0", Call("WSiQueue_JSON_SetTableIDFromRefCode", ("iShopID", 150), ("szRefQueueCode", "1502"), ("iTableID", 1502), ("szDeviceCode", "TAB")));
            Assert.Equal(1502, Convert.ToInt32(Scalar("SELECT TableNo FROM TableNoForOrder WHERE TransactionID=9 AND ComputerID=1500")));
            // QueueID 42 does not exist in shop 150, so the call answers -1.
            Assert.Equal("-1", Call("WSiQueue_JSON_SetTableIDFromQueueID", ("iShopID", 150), ("iQueueID", 42), ("iTableID", 1501), ("szDeviceCode", "TAB")));
        }

        [Fact]
        public void SeatQueuedParty_OpensTheTablesBillPrintsAndRefreshesTheBoard()
        {
            // Ann has no pre-order, so checking her in must open a new bill 1 on computer 900 at
            // table 9001, staff 5.
            ShopWithWaitingParty(900);
            string[] messages = DeviceMessagesDuring(() => Assert.Equal("0", Call("WSiQueue_JSON_CheckInTableFromQueueID", ("iShopID", 900), ("iQueueID", 1), ("iTableID", 9001),
                ("iComputerID", 900), ("iStaffID", 5), ("szDeviceCode", "TAB"))), 4);
            Assert.Contains("6005 100|900|9001|1|900|5|", messages);
            Assert.Contains("5050 100|1|2|", messages);
            Assert.Contains(messages, m => m.StartsWith("6060 ") && m.Contains("\"iCmdType\":1"));
            // The new bill is open (status 1) on table 9001, holds Ann's 2 customers, and is named
            // A1 after her group and index.
            Assert.Equal("1|9001|2|A1", Scalar("SELECT CONCAT_WS('|', TransactionStatusID, TableID, NoCustomer, QueueName) FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=900"));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT Status FROM TableNo WHERE TableID=9001")));
            // Check-in moves the party out of QueueCustomerFront and into QueueCustomer, with
            // status 2 and the new bill's id. The front table for shop 900 is empty afterwards.
            Assert.Equal("2|1", Scalar("SELECT CONCAT_WS('|', QueueStatusID, TransactionID) FROM QueueCustomer WHERE ShopID=900 AND QueueID=1"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM QueueCustomerFront WHERE ShopID=900"));

            // A second check-in of QueueID 1 fails with -1, because her row has already left
            // QueueCustomerFront.
            Assert.Equal("-1", Call("WSiQueue_JSON_CheckInTableFromQueueID", ("iShopID", 900), ("iQueueID", 1), ("iTableID", 9002), ("iComputerID", 900), ("iStaffID", 5), ("szDeviceCode", "TAB")));

            // A party with a pre-order: its bill goes to the kitchen once.
            Queue(900, 2, 1, 2, "Bob", "9002", transId: 5, compId: 900);
            // Bob arrives with bill 5 already open at status 9. Check-in reuses that bill, and
            // DeviceMessagesDuring is given 3 here rather than the 4 used for Ann.
            Sql("INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID) VALUES (5, 900, CURDATE(), 900, 9);");
            messages = DeviceMessagesDuring(() => Assert.Equal("0", Call("WSiQueue_JSON_CheckInTableFromQueueID", ("iShopID", 900), ("iQueueID", 2), ("iTableID", 9002),
                ("iComputerID", 900), ("iStaffID", 5), ("szDeviceCode", "TAB"))), 3);
            Assert.Single(messages, m => m.StartsWith("6005 100|"));
            // The next ticket's QueueID follows those checked in.
            Assert.Equal(3, Json("WSiQueue_JSON_GenerateNewQueue", ("iShopID", 900), ("iQueueGroupID", 1), ("iCustQty", 2), ("szCustName", "Cat"), ("szDeviceCode", "KIOSK")).GetProperty("iQueueID").GetInt32());
        }

        [Fact]
        public void QueueToFastFood_NewBillOrTheQueuesPreOrderBill()
        {
            ShopWithWaitingParty(910);
            // Checking Ann in to fast-food number F1 opens a new bill on computer 910 with member
            // 33 and her name as QueueName. The bill is on table 0 because no table is given. Her
            // queue row becomes status 2 in QueueCustomer.
            JsonElement result = Json("WSiQueue_JSON_CheckInQueueFromFastFoodNo", ("iShopID", 910), ("iQueueID", 1), ("szFastFoodNo", "F1"), ("iComputerID", 910),
                ("iStaffID", 5), ("iMemberID", 33), ("szDeviceCode", "TAB"));
            Assert.Equal(0, result.GetProperty("iResultID").GetInt32());
            Assert.Equal("1|33|Ann|0", Scalar("SELECT CONCAT_WS('|', TransactionStatusID, MemberDiscountID, QueueName, TableID) FROM OrderTransactionFront WHERE ComputerID=910"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM QueueCustomer WHERE ShopID=910 AND QueueID=1 AND QueueStatusID=2"));

            // A party with a pre-order keeps its bill, which goes to the table given.
            Sql(@"INSERT INTO QueueCustomerFront (QueueID, ShopID, QueueIndex, QueueGroupID, CustomerName, NoOfCustomer, QueueDate, QueueStatusID, InsertDateTime, UpdateDateTime, TransactionID, ComputerID)
                    VALUES (2, 910, 2, 1, 'Bob', 3, CURDATE(), 1, NOW(), NOW(), 7, 910);
                  INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID) VALUES (7, 910, CURDATE(), 910, 9);");
            // Bob (QueueID 2) already has bill 7, so the call updates that bill rather than
            // opening a new one. It becomes open (status 1), moves to table 9102 (shop 910's T2),
            // and takes his name as TransactionName.
            result = Json("WSiQueue_JSON_CheckInQueueFromFastFoodWithTableID", ("iShopID", 910), ("iQueueID", 2), ("szFastFoodNo", "F2"), ("iComputerID", 910),
                ("iStaffID", 5), ("iMemberID", 0), ("iTableID", 9102), ("szDeviceCode", "TAB"));
            Assert.Equal(0, result.GetProperty("iResultID").GetInt32());
            Assert.Equal("1|9102|Bob", Scalar("SELECT CONCAT_WS('|', TransactionStatusID, TableID, TransactionName) FROM OrderTransactionFront WHERE TransactionID=7 AND ComputerID=910"));

            result = Json("WSiQueue_JSON_CheckInQueueFromFastFoodNo", ("iShopID", 910), ("iQueueID", 99), ("szFastFoodNo", "F3"), ("iComputerID", 910),
                ("iStaffID", 5), ("iMemberID", 0), ("szDeviceCode", "TAB"));
            // A missing queue is reported in szResultData with the id that was asked for.
            Assert.Equal("Not found QueueID=99", result.GetProperty("szResultData").GetString());
        }

        [Fact]
        public void PreOrderWhileWaiting_SendListAndClear()
        {
            ShopWithWaitingParty(920);
            // Shared argument list. Append returns a new sequence, so each call adds its own order
            // body while queue stays unchanged for the later calls.
            var queue = new (string, object)[] { ("iShopID", 920), ("iQueueID", 1), ("iComputerID", 920), ("iStaffID", 5), ("szDeviceCode", "KIOSK") };
            // Two pre-orders, of 2 lattes and then 1, are sent. The list reads them back in that
            // order.
            Assert.Equal(0, Json("WSiOrder_JSON_SendPreOrderTableTransactionFromQueueID", queue.Append(("szJSon_OrderTransData", Latte(920))).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Json("WSiOrder_JSON_SendPreOrderTableTransactionFromQueueID", queue.Append(("szJSon_OrderTransData", Latte(920, 1))).ToArray()).GetProperty("iResultID").GetInt32());

            JsonElement list = Result("WSiQueue_JSON_GetPreOrderListOfQueueID", queue);
            Assert.Equal(new[] { 2m, 1m }, list.EnumerateArray().Select(i => i.GetProperty("fProductQty").GetDecimal()));
            // With a pre-order waiting, Ann's entry in the queue list carries iHasPreOrderList 1.
            Assert.Equal(1, Json("WSiQueue_JSON_GetCurrentQueueInfo", ("iShopID", 920), ("iQueueGroupID", 0), ("iOrderBy", 0), ("szDeviceCode", "TAB"))[0].GetProperty("iHasPreOrderList").GetInt32());

            // Clearing answers a bare 0, and reading the list afterwards gives an empty array
            // rather than an error.
            Assert.Equal("0", Call("WSiQueue_JSON_ClearPreOrderListOfQueueID", queue));
            Assert.Empty(Result("WSiQueue_JSON_GetPreOrderListOfQueueID", queue).EnumerateArray());

            // QueueID 5 has no row in shop 920, so the pre-order is refused with -1.
            JsonElement refused = Json("WSiOrder_JSON_SendPreOrderTableTransactionFromQueueID", ("iShopID", 920), ("iQueueID", 5), ("iComputerID", 920), ("iStaffID", 5),
                ("szDeviceCode", "KIOSK"), ("szJSon_OrderTransData", Latte(920)));
            Assert.Equal(-1, refused.GetProperty("iResultID").GetInt32());
        }

        [Fact]
        public void QueuedPartyOrder_PreOrderBillUntilSeatedThenTheTablesBill()
        {
            ShopWithMenu(240);
            // Ann waits in group 2 at index 3, so her name is B3. Her reference is 2401 and her
            // party has four customers.
            Sql(@"INSERT INTO QueueCustomerFront (QueueID, ShopID, QueueIndex, QueueGroupID, CustomerName, NoOfCustomer, QueueDate, QueueStatusID, QueueNote, InsertDateTime, UpdateDateTime)
                    VALUES (1, 240, 3, 2, 'Ann', 4, CURDATE(), 1, '2401', NOW(), NOW());");

            // Ordering by reference before seating opens bill 1 and sends no device message at all
            // (0 is passed). The bill takes the queue's name, note and party size.
            string[] messages = DeviceMessagesDuring(() => Assert.Equal(0, Json("WSiOrder_JSON_SendTableOrderTransactionFromRefCode", ("iShopID", 240), ("iComputerID", 240),
                ("szRefCode", "2401"), ("szDeviceCode", "KIOSK"), ("szJSon_OrderTransData", LatteOrder(240))).GetProperty("iResultID").GetInt32()), 0);
            Assert.DoesNotContain(messages, m => m.StartsWith("6005 100|240|"));
            Assert.Equal("1|B3|2401|4", Scalar("SELECT CONCAT_WS('|', TransactionStatusID, QueueName, TransactionNote, NoCustomer) FROM OrderTransactionFront WHERE TransactionID=1 AND ComputerID=240"));
            // The queue row now points at bill 1 on computer 240, which is how later orders by
            // QueueID find the same bill.
            Assert.Equal("1|240", Scalar("SELECT CONCAT_WS('|', TransactionID, ComputerID) FROM QueueCustomerFront WHERE ShopID=240 AND QueueID=1"));

            Assert.Equal(0, Json("WSiOrder_JSON_SendTableOrderTransactionFromQueueID", ("iShopID", 240), ("iComputerID", 240), ("iQueueID", 1),
                ("szDeviceCode", "KIOSK"), ("szJSon_OrderTransData", BreakfastOrder(240))).GetProperty("iResultID").GetInt32());
            // The second order by QueueID adds its lines to that same bill. There is still one
            // bill in shop 240, and the detail ids run on to 5.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OrderTransactionFront WHERE ShopID=240"));
            Assert.Equal(5, Convert.ToInt32(Scalar("SELECT MAX(OrderDetailID) FROM OrderDetailFront WHERE TransactionID=1 AND ComputerID=240")));

            // Seated at T1, the pre-order bill is the table's and the next order is printed.
            Assert.Equal("0", Call("WSiQueue_JSON_SetTableIDFromQueueID", ("iShopID", 240), ("iQueueID", 1), ("iTableID", 2401), ("szDeviceCode", "TAB")));
            // After seating, loading by table 2401 returns the pre-order bill as an object.
            Assert.Equal(JsonValueKind.Object, Json("WSiOrder_JSON_LoadCurrentOrderFromTableID", ("iShopID", 240), ("iTableID", 2401), ("szDeviceCode", "TAB")).GetProperty("xTransaction").ValueKind);
            messages = DeviceMessagesDuring(() => Assert.Equal(0, Json("WSiOrder_JSON_SendTableOrderTransactionFromQueueID", ("iShopID", 240), ("iComputerID", 240), ("iQueueID", 1),
                ("szDeviceCode", "KIOSK"), ("szJSon_OrderTransData", LatteOrder(240))).GetProperty("iResultID").GetInt32()), 1);
            // Once the party is seated, an order by QueueID sends one message carrying table 2401
            // and bill 1, where the order before seating sent none.
            Assert.Contains("6005 100|240|2401|1|240|0|", messages);

            // An unknown reference answers with text containing Queue not found in szResultData.
            Assert.Contains("Queue not found", Json("WSiOrder_JSON_SendTableOrderTransactionFromRefCode", ("iShopID", 240), ("iComputerID", 240),
                ("szRefCode", "0000"), ("szDeviceCode", "KIOSK"), ("szJSon_OrderTransData", LatteOrder(240))).GetProperty("szResultData").GetString());
        }

        [Fact]
        public void PrintersForQueueTickets()
        {
            // Printer 931 (type 3) should be offered. Printer 932 has type 1 and printer 933 is
            // marked Deleted, so neither should appear. No shop 930 is set up, so the fact relies
            // only on the Printers rows.
            Sql("INSERT INTO Printers (PrinterID, PrinterName, PrinterTypeID) VALUES (931, 'Front desk', 3), (932, 'Kitchen', 1), (933, 'Old', 3); UPDATE Printers SET Deleted=1 WHERE PrinterID=933;");
            JsonElement printers = Json("WSiQueue_JSON_GetPrinterForPrintQueue", ("iShopID", 930), ("iStaffID", 1), ("szDeviceCode", "KIOSK"));
            Assert.Contains("Front desk", printers.EnumerateArray().Select(p => p.GetProperty("PrinterName").GetString()));
            Assert.DoesNotContain("Kitchen", printers.EnumerateArray().Select(p => p.GetProperty("PrinterName").GetString()));
            Assert.DoesNotContain("Old", printers.EnumerateArray().Select(p => p.GetProperty("PrinterName").GetString()));
        }
    }
}
