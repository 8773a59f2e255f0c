/*
 * Backs several point-of-sale service calls with MySQL lookups, made through CDBUtil.List or
 * through MySqlCommand objects on a connection the caller passes in. The license check first makes
 * sure ShopExtData has its license columns, then hands the shop's stored codes to FrontLicenseLib
 * and turns the result code into a message. Other methods build DataTables of other-receipt pay
 * types and cash in/out products, total the card history of a card's transaction on a sale date,
 * and read a per-shop property. The member method finds or creates a member group and then a
 * member, giving new rows the current maximum ID plus one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;
// for pos center
using FrontCenterObjectLib;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebService_mPOS
{
    public static partial class ClassLibPOS
    {
        /// <summary>
        /// Public and not readonly, so any code can reassign these values at run time.
        /// </summary>
        public static int iPortPrintServer = 6005;
        public static int iPortQueueDisplay = 6060;

        public static string szSep = "|";

        // check pos license
        public static bool CheckShopLicenseSoftware(MySqlConnection conn, CDBUtil dbFunc, int iShopID, ref string szError)
        {
            // license shop
            string szSQL = "SHOW COLUMNS FROM ShopExtData LIKE 'UUID'";
            // Each SHOW COLUMNS query returns one row when the column exists, so zero rows means
            // the column is absent. The method then returns false without setting szError.
            DataTable dt = dbFunc.List(szSQL, conn);
            if (dt.Rows.Count == 0)
                return false;
            // license shop
            szSQL = "SHOW COLUMNS FROM ShopExtData LIKE 'DeviceCode'";
            dt = dbFunc.List(szSQL, conn);
            if (dt.Rows.Count == 0)
                return false;
            // license shop
            szSQL = "SHOW COLUMNS FROM ShopExtData LIKE 'LicenseCode'";
            dt = dbFunc.List(szSQL, conn);
            if (dt.Rows.Count == 0)
                return false;

            // The shop ID is an int, so it is concatenated straight into the SQL. When there are
            // several rows for the shop, only the first returned row is read.
            szSQL = "SELECT * FROM ShopExtData WHERE ShopID=" + iShopID;
            dt = dbFunc.List(szSQL, conn);
            if (dt.Rows.Count == 0)
                return false;

            // A NULL column becomes an empty string, so the license library always gets strings
            // and never DBNull.
            string szLicenseCode = (dt.Rows[0]["LicenseCode"] == DBNull.Value) ? "" : dt.Rows[0]["LicenseCode"].ToString();
            string szRegisterCode = (dt.Rows[0]["RegisterCode"] == DBNull.Value) ? "" : dt.Rows[0]["RegisterCode"].ToString();
            string szDeviceCode = (dt.Rows[0]["DeviceCode"] == DBNull.Value) ? "" : dt.Rows[0]["DeviceCode"].ToString();

            int iError = FrontLicenseLib.CheckLicenseSoftware(szLicenseCode, szDeviceCode, szRegisterCode, FrontLicenseLib.szProductCodeShopLicense);

            // Only a result of 1 passes. -1, -2 and -3 each get their own message, and any other
            // value, 0 included, falls through to the generic failure text.
            if (iError == 1)
            {
                return true;
            }
            else if (iError == -1)
            {
                szError = "This license code is not correct.";
                return false;
            }
            else if (iError == -2)
            {
                szError = "This register code is not correct.";
                return false;
            }
            else if (iError == -3)
            {
                szError = "This license code is not match to product code.";
                return false;
            }
            else
            {
                szError = "Fail to register. (Unknown register).";
                return false;
            }
        }

        // get other receipt document item (finish and waste item)
        public static DataTable GetPayTypeFinishWasteInfo(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iComputerID)
        {
            // Starts from an empty table with a fixed schema, so callers get the same columns even
            // when no pay type qualifies.
            LogInfo.WriteLogInfo("+ GetPayTypeFinishWasteInfo. ComputerID=" + iComputerID);
            DataTable dtPayType = new DataTable("PayType");
            dtPayType.Columns.Add("PayTypeID", typeof(int));
            dtPayType.Columns.Add("PayTypeCode", typeof(string));
            dtPayType.Columns.Add("PayTypeName", typeof(string));
            dtPayType.Columns.Add("DocumentTypeID", typeof(int));
            dtPayType.Columns.Add("DocumentTypeHeader", typeof(string));
            dtPayType.Columns.Add("Ordering", typeof(int));

            // Pay types are filtered by the computer's own list, and the shop ID is only applied
            // to the DocumentType join. With no ComputerName row, or a blank list, the empty table
            // is returned.
            string szSQL = "SELECT PayTypeAvailable FROM ComputerName WHERE ComputerID=" + iComputerID;
            DataTable dt = dbFunc.List(szSQL, conn);
            if (dt.Rows.Count > 0)
            {
                string szPayTypeAvailable = dt.Rows[0][0].ToString();
                if (szPayTypeAvailable.Trim() != "")
                {
                    // Ex. |1,2,3|
                    szPayTypeAvailable = szPayTypeAvailable.Remove(0, 1);
                    // The stored list is wrapped in separators, so dropping the first and last
                    // character leaves a comma list for the IN clause. For example, "|1,2,3|"
                    // becomes "1,2,3", which produces "A.TypeID IN (1,2,3)".
                    szPayTypeAvailable = szPayTypeAvailable.Remove(szPayTypeAvailable.Length - 1);
                    string szQuerySQL = "SELECT * FROM PayType A " +
                                        "JOIN PaymentTypeMaterialDocument B ON A.TypeID=B.PayTypeID " +
                                        "JOIN DocumentType C ON B.SaleDocumentTypeID=C.DocumentTypeID " +
                                        "WHERE A.IsAvailable=1 AND A.Deleted=0 AND A.IsOtherReceipt=1 " +
                                        "AND A.TypeID IN ({0}) AND C.LangID=1 AND C.ShopID={1} ORDER BY A.PayTypeOrdering";
                    string szSQL2 = String.Format(szQuerySQL, szPayTypeAvailable, iShopID);
                    LogInfo.WriteLogInfo(szSQL2);
                    DataTable dt2 = dbFunc.List(szSQL2, conn);
                    // The join gives one row for each pay type and document mapping pair. A pay
                    // type linked to several LangID 1 document types of the shop therefore appears
                    // once per document type.
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        DataRow dr = dtPayType.NewRow();
                        dr["PayTypeID"] = dt2.Rows[i]["TypeID"];
                        dr["PayTypeCode"] = dt2.Rows[i]["PayTypeCode"];
                        // DisplayName wins when present, and the PayType column is the fallback
                        // when it is NULL.
                        dr["PayTypeName"] = (dt2.Rows[i]["DisplayName"] == DBNull.Value) ? dt2.Rows[i]["PayType"] : dt2.Rows[i]["DisplayName"];
                        dr["DocumentTypeID"] = dt2.Rows[i]["DocumentTypeID"];
                        dr["DocumentTypeHeader"] = dt2.Rows[i]["DocumentTypeHeader"].ToString();
                        dr["Ordering"] = dt2.Rows[i]["PayTypeOrdering"];
                        dtPayType.Rows.Add(dr);
                    }
                }
            }
            // The table is renamed from "PayType" here, so this name, not the constructor's, is
            // the one any serialized output carries.
            dtPayType.TableName = "PayTypeFinishWaste";
            return dtPayType;
        }


        // get cash in out products
        public static DataTable GetCashInOutInfo(MySqlConnection conn, CDBUtil dbFunc)
        {
            LogInfo.WriteLogInfo("+ GetCashInOutInfo");
            DataTable dt = new DataTable("CashInOut");
            dt.Columns.Add("CashInOutID", typeof(int));
            dt.Columns.Add("CashInOutCode", typeof(string));
            dt.Columns.Add("CashInOutName", typeof(string));
            dt.Columns.Add("CashInOutType", typeof(int));
            dt.Columns.Add("Deleted", typeof(int));
            dt.Columns.Add("Ordering", typeof(int));

            // Deleted rows are not filtered out. The Deleted flag is copied into the result, so
            // callers must check it themselves.
            string szSQL = "SELECT * FROM CashOutProducts ORDER BY ProductOrdering";
            DataTable dt2 = dbFunc.List(szSQL, conn);
            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                DataRow dr = dt.NewRow();
                dr["CashInOutID"] = dt2.Rows[i]["ProductID"];
                dr["CashInOutCode"] = dt2.Rows[i]["ProductCode"];
                dr["CashInOutName"] = (dt2.Rows[i]["ProductName"] == DBNull.Value) ? dt2.Rows[i]["ProductName"] : dt2.Rows[i]["ProductName"];
                dr["CashInOutType"] = dt2.Rows[i]["CashOutType"];
                dr["Deleted"] = dt2.Rows[i]["Deleted"];
                dr["Ordering"] = dt2.Rows[i]["ProductOrdering"];
                dt.Rows.Add(dr);
            }
            dt.TableName = "CashInOut";
            return dt;
        }


        public static decimal GetBalaceAmountFromCardNo(MySqlConnection conn, CDBUtil dbFunc, string szCardNo, DateTime dtSaleDate)
        {
            // Looks for a completed transaction (TranStatus=1) that has a detail line for the card
            // on the given sale date.
            string szSQL = "SELECT * FROM FC_TransactionFront A " +
                "JOIN FC_TranDetailFront B ON A.TransactionID=B.TransactionID AND A.ComputerID=B.ComputerID " +
                "WHERE A.TranStatus=1 AND B.CardNo='{0}' AND A.SaleDate={1}";
            // A null card number becomes an empty string and is escaped before being quoted into
            // the SQL. The date is inserted as FormatDate returns it, with no quotes added here.
            string szSQL2 = String.Format(szSQL, MySqlHelper.EscapeString(szCardNo ?? ""), POSFuncLib.FormatDate(dtSaleDate));
            DataTable dt = dbFunc.List(szSQL2, conn);
            if (dt.Rows.Count == 0)
            {
                return 0;
            }
            else
            {
                // Only the first returned row's TranUUID is used. There is no ORDER BY, so when
                // several transactions match, the database decides which one that is.
                string szTranUUID = dt.Rows[0]["TranUUID"].ToString();
                szSQL = "SELECT SUM(TranAmount) FROM FC_CardHistory WHERE TranUUID='{0}'";
                szSQL2 = String.Format(szSQL, MySqlHelper.EscapeString(szTranUUID));
                dt = dbFunc.List(szSQL2, conn);
                // SUM returns a single row holding NULL when no history rows match, and that case
                // maps to 0. For example, rows of 100 and -30 give 70.
                return (dt.Rows[0][0] == DBNull.Value) ? 0 : decimal.Parse(dt.Rows[0][0].ToString());
            }
        }


        public static bool SetCountDownOutOfStock(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iProductID, int iItemQty, int iStaffID)
        {
            return true;
        }

        public static int GetAddCommentQtyType(MySqlConnection conn, CDBUtil dbFunc, int shopID)
        {
            DataTable dt;
            string szSQL;
            string szKeyID;

            // The shop ID serves as the KeyID of the property row. Program type 1 and property 142
            // are fixed in the query.
            szKeyID = shopID.ToString();

            //Get Data From ProgramPropertyValue Table
            szSQL = "Select * From ProgramPropertyValue Where ProgramTypeID = 1 AND PropertyID = 142 AND KeyID = " + szKeyID;
            dt = dbFunc.List(szSQL, conn);

            // A missing property means 0. A PropertyValue that is not an integer makes int.Parse
            // throw a FormatException.
            if (dt.Rows.Count == 0) return 0;

            return int.Parse(dt.Rows[0]["PropertyValue"].ToString());
        }

        public static int InsertOrUpdateMember(MySqlConnection conn, int staffId, String memberGroupCode, String memberGroupName, String memberCardNo, String memberGender, String memberFirstName, String memberLastName, String memberBirthDay, String addr1, String addr2, String city, String province, String zipCode, String telephone, String mobile, String email)
        {

            // Only groups that are not deleted match, so a code whose group is deleted gets a new
            // group row.
            String sql = "SELECT * FROM MemberGroup WHERE MemberGroupCode=@memberGroupCode AND Deleted=@deleted";
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@memberGroupCode", memberGroupCode);
            cmd.Parameters.AddWithValue("@deleted", 0);
            MySqlDataReader reader = cmd.ExecuteReader();
            DataTable dt = new DataTable();
            dt.Load(reader);

            int memberGroupId = 0;
            if (dt.Rows.Count == 0)
            {
                // The new ID is the current maximum plus one. For example, a maximum of 41 gives
                // 42, and an empty table gives 0 + 1 = 1. The ID is read and then inserted in
                // separate statements.
                memberGroupId = ClassLibPOS.GetMaxMemberGroupID(conn) + 1;

                sql = "INSERT INTO MemberGroup (MemberGroupID, MemberGroupCode, MemberGroupName)  VALUES (@memberGroupId, @memberGroupCode, @memberGroupName)";
                cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@memberGroupId", memberGroupId);
                cmd.Parameters.AddWithValue("@memberGroupCode", memberGroupCode);
                cmd.Parameters.AddWithValue("@memberGroupName", memberGroupName);
                cmd.ExecuteNonQuery();

            }
            else
            {
                // An existing group keeps its stored name. memberGroupName is only used when a new
                // group is inserted.
                memberGroupId = int.Parse(dt.Rows[0]["MemberGroupID"].ToString());
            }

            int memberId = 0;
            // The card number is matched against MemberCode among members that are not deleted.
            sql = "SELECT * FROM Members WHERE Deleted=@deleted AND MemberCode=@memberCode";
            cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@deleted", 0);
            cmd.Parameters.AddWithValue("@memberCode", memberCardNo);
            reader = cmd.ExecuteReader();
            if (reader.HasRows)
            {
                reader.Read();
                memberId = reader.GetInt32("MemberID");
            }

            // The reader must be closed before the next command runs on the same connection.
            // MySql.Data allows only one open reader per connection.
            reader.Close();

            // An existing member's ID is returned as it is, and none of its stored fields are
            // changed. Only a new member is written.
            if (memberId == 0)
            {
                memberId = ClassLibPOS.GetMaxMemberID(conn) + 1;

                sql = "INSERT INTO Members (MemberID, MemberGroupID, MemberCode, MemberGender, MemberFirstName, MemberLastName, MemberBirthDay, MemberAddress1, MemberAddress2, MemberCity, MemberProvince, MemberZipCode, MemberTelephone, MemberMobile, MemberEmail, Activated, MemberStatus, InputBy, InputDate, UpdateBy, UpdateDate) VALUES(@memberId, @memberGroupId, @memberCode, @memberGender, @memberFirstName, @memberLastName, @memberBirthDay, @addr1, @addr2, @city, @province, @zipCode, @tel, @mobile, @email, @activated, @status, @inputBy,  @inputDate, @updateBy, @updateDate)";

                // A fixed en-US culture keeps the calendar, digits and separators of the
                // "yyyy-MM-dd HH:mm:ss" text the same whatever the server culture is.
                IFormatProvider us = new System.Globalization.CultureInfo("en-US");
                String inputDate = "{0:yyyy-MM-dd HH:mm:ss}";

                int gender = 0;
                // The match is exact and case-sensitive. "Male" gives 1, "Female" gives 2, and
                // anything else, such as "male" or "", gives 0.
                if (memberGender.Equals("Male"))
                    gender = 1;
                else if (memberGender.Equals("Female"))
                    gender = 2;


                // 37 is the fallback when the list is empty or no name matches. The lookup uses
                // provinces of LangID 2 only.
                int provinceID = 37;
                DataTable dtProvince = ClassLibPOS.getProvince(conn, 2);
                if (dtProvince.Rows.Count > 0)
                {
                    // Single quotes are doubled because DataTable.Select parses a filter
                    // expression. For example, a name containing O'X becomes 'O''X' inside the
                    // filter. A null province is matched as an empty name.
                    DataRow[] drs = dtProvince.Select("ProvinceName='" + (province ?? "").Replace("'", "''") + "'");
                    if (drs.Length > 0)
                    {
                        provinceID = int.Parse(drs[0]["ProvinceID"].ToString());
                    }
                }

                cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@memberId", memberId);
                cmd.Parameters.AddWithValue("@memberGroupId", memberGroupId);
                cmd.Parameters.AddWithValue("@memberCode", memberCardNo);
                cmd.Parameters.AddWithValue("@memberGender", gender);
                cmd.Parameters.AddWithValue("@memberFirstName", memberFirstName);
                cmd.Parameters.AddWithValue("@memberLastName", memberLastName);
                // An empty birthday is passed as null rather than as an empty string. Any other
                // text is sent exactly as given.
                cmd.Parameters.AddWithValue("@memberBirthDay", memberBirthDay.Equals("") ? null : memberBirthDay);
                cmd.Parameters.AddWithValue("@addr1", addr1);
                cmd.Parameters.AddWithValue("@addr2", addr2);
                cmd.Parameters.AddWithValue("@city", city);
                cmd.Parameters.AddWithValue("@province", provinceID);
                cmd.Parameters.AddWithValue("@zipCode", zipCode);
                cmd.Parameters.AddWithValue("@tel", telephone);
                cmd.Parameters.AddWithValue("@mobile", mobile);
                cmd.Parameters.AddWithValue("@email", email);
                cmd.Parameters.AddWithValue("@activated", 1);
                cmd.Parameters.AddWithValue("@status", 1);
                cmd.Parameters.AddWithValue("@inputBy", staffId);
                // InputDate and UpdateDate come from two separate DateTime.Now reads, with the
                // same staff ID as both InputBy and UpdateBy.
                cmd.Parameters.AddWithValue("@inputDate", String.Format(us, inputDate, DateTime.Now));
                cmd.Parameters.AddWithValue("@updateBy", staffId);
                cmd.Parameters.AddWithValue("@updateDate", String.Format(us, inputDate, DateTime.Now));
                cmd.ExecuteNonQuery();
            }

            return memberId;
        }

        /// <summary>
        /// Loads every province row for the given language into a fresh DataTable.
        /// InsertOrUpdateMember matches against these rows by name.
        /// </summary>
        public static DataTable getProvince(MySqlConnection conn, int langId)
        {
            DataTable dtProvince = new DataTable();
            String sql = "select * from provinces where LangID=@langId";
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@langId", langId);
            MySqlDataReader reader = cmd.ExecuteReader();
            dtProvince.Load(reader);
            return dtProvince;
        }

        /// <summary>
        /// MAX over an empty table gives one row holding NULL, which maps to 0. The caller adds 1
        /// to this value.
        /// </summary>
        private static int GetMaxMemberGroupID(MySqlConnection conn)
        {
            String sql = "SELECT MAX(MemberGroupID) FROM MemberGroup";
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            MySqlDataReader reader = cmd.ExecuteReader();
            DataTable dt = new DataTable();
            dt.Load(reader);
            return (dt.Rows[0][0] == DBNull.Value) ? 0 : int.Parse(dt.Rows[0][0].ToString());
        }

        private static int GetMaxMemberID(MySqlConnection conn)
        {
            String sql = "SELECT MAX(MemberID) FROM Members";
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            MySqlDataReader reader = cmd.ExecuteReader();
            DataTable dt = new DataTable();
            dt.Load(reader);
            return (dt.Rows[0][0] == DBNull.Value) ? 0 : int.Parse(dt.Rows[0][0].ToString());
        }

    }
}
