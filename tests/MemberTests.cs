/*
 * Covers looking up a member by code, attaching a member to an open bill and detaching it, and
 * registering a member. The bill test seeds one live member, one deleted member and a bill, then
 * reads MemberDiscountID back after each call. The registration test calls the same
 * insert-or-update twice, showing that a second call with the same card number returns the same
 * member instead of adding one.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;
using static WebService_mPOS.Tests.Service;

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// Members: looking one up, putting one on a bill and taking it off, and registering one.
    /// </summary>
    public class MemberTests
    {
        [Fact]
        public void MemberOnABill_LookUpSetAndClear()
        {
            Sql(@"INSERT INTO MemberGroup (MemberGroupID, MemberGroupName) VALUES (17, 'Gold');
                  INSERT INTO Members (MemberID, MemberGroupID, MemberCode, MemberFirstName, MemberLastName) VALUES (1701, 17, 'M-1701', 'Ann', 'Lee');
                  INSERT INTO Members (MemberID, MemberGroupID, MemberCode, Deleted) VALUES (1702, 17, 'M-1702', 1);
                  INSERT INTO OrderTransactionFront (TransactionID, ComputerID, SaleDate, ShopID, TransactionStatusID) VALUES (3, 1700, CURDATE(), 170, 1);");

            // The code is sent with spaces around it and still finds member 1701 with its group
            // name; the deleted member 1702 is not found, giving -1.
            JsonElement member = Result("WSiOrder_JSON_GetMemberInfoFromMemberCode", ("szMemberCode", " M-1701 "));
            Assert.Equal(1701, member.GetProperty("iMemberID").GetInt32());
            Assert.Equal("Gold", member.GetProperty("szMemberGroupName").GetString());
            Assert.Equal(-1, Json("WSiOrder_JSON_GetMemberInfoFromMemberCode", ("szMemberCode", "M-1702")).GetProperty("iResultID").GetInt32());

            // The shared bill arguments are reused for set and clear; Prepend puts the member ID
            // in front for the set calls.
            var bill = new (string, object)[] { ("iToTransactionID", 3), ("iToComputerID", 1700), ("iFromShopID", 170), ("iFromStaffID", 1), ("iFromComputerID", 1700) };
            Assert.Equal(0, Json("WSiOrder_JSON_SetMemberIDToTransaction", bill.Prepend(("iMemberID", 1701)).ToArray()).GetProperty("iResultID").GetInt32());
            Assert.Equal(1701, Convert.ToInt32(Scalar("SELECT MemberDiscountID FROM OrderTransactionFront WHERE TransactionID=3 AND ComputerID=1700")));

            // Attaching the deleted member fails and leaves 1701 in place; clearing then resets
            // the stored ID to 0.
            JsonElement refused = Json("WSiOrder_JSON_SetMemberIDToTransaction", bill.Prepend(("iMemberID", 1702)).ToArray());
            Assert.Equal(-1, refused.GetProperty("iResultID").GetInt32());
            Assert.Equal(1701, Convert.ToInt32(Scalar("SELECT MemberDiscountID FROM OrderTransactionFront WHERE TransactionID=3 AND ComputerID=1700")));

            Assert.Equal(0, Json("WSiOrder_JSON_ClearMemberOfTransaction", bill).GetProperty("iResultID").GetInt32());
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT MemberDiscountID FROM OrderTransactionFront WHERE TransactionID=3 AND ComputerID=1700")));
        }

        [Fact]
        public void MemberRegistration_OnceACardNo()
        {
            Sql("INSERT INTO provinces (ProvinceID, ProvinceName, LangID) VALUES (1450, 'Chiang Mai', 2);");
            var member = new (string, object)[] { ("staffId", 7), ("memberGroupCode", "G1450"), ("memberGroupName", "Gold"), ("memberCardNo", "M1450"), ("memberGender", "Female"),
                ("memberFirstName", "Ann"), ("memberLastName", "Lee"), ("memberBirthDay", ""), ("memberAddress1", "1 Road"), ("memberAddress2", ""), ("city", "Muang"),
                ("province", "Chiang Mai"), ("zipCode", "50000"), ("telephone", ""), ("mobile", "0800000000"), ("email", "ann@example.com") };
            string id = Json("WSiOrder_JSON_InsertOrUpdateMember", member).GetProperty("szResultData").GetString();
            // The stored row shows the gender text "Female" as 2, the province name resolved to ID
            // 1450 through the seeded provinces row, a group named Gold, and the empty birth day
            // stored as NULL.
            Assert.Equal("2|1450|Gold|1", Scalar($"SELECT CONCAT_WS('|', M.MemberGender, M.MemberProvince, G.MemberGroupName, M.MemberBirthDay IS NULL) FROM Members M "
                + $"JOIN MemberGroup G ON G.MemberGroupID=M.MemberGroupID WHERE M.MemberID={id} AND M.MemberCode='M1450'"));
            // A second identical call returns the same ID and still leaves one row for card M1450.
            Assert.Equal(id, Json("WSiOrder_JSON_InsertOrUpdateMember", member).GetProperty("szResultData").GetString());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM Members WHERE MemberCode='M1450'"));
        }
    }
}
