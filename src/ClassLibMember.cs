/*
 * Loads one member record for display. The member code selects an active member whose group is
 * also active, and each column of the first matching row is copied into a MemberData object, with
 * database nulls turned into empty strings, zero or a dash. Two helper queries on the same
 * connection fill in the province name and the reward-point summary. The caller supplies the open
 * connection and the CDBUtil, and none of these methods close them.
 */
using System;
using System.Data;
using System.Web;
using POSMySQL.POSControl;
using MySql.Data.MySqlClient;


namespace WebService_mPOS
{
    public class ClassLibMember
    {
        /// <summary>
        /// Returns null when no row matches; when several rows match, only the first is used. A
        /// null szMemberCode throws at Trim before any query runs.
        /// </summary>
        public static MemberData GetMemberDataFromMemberCode(MySqlConnection conn, CDBUtil dbFunc, string szMemberCode)
        {
            string szSQL = "SELECT * FROM Members A JOIN MemberGroup B ON A.MemberGroupID=B.MemberGroupID " +
                           "WHERE A.MemberCode='{0}' AND A.Deleted=0 AND B.Deleted=0";
            // The trimmed code is escaped before it goes inside the quoted literal, so an
            // apostrophe in the code cannot end the string early.
            szSQL = String.Format(szSQL, MySqlHelper.EscapeString(szMemberCode.Trim()));
            DataTable dtMemb = dbFunc.List(szSQL, conn);
            if (dtMemb.Rows.Count == 0) return null;

            System.Globalization.CultureInfo cultures = System.Globalization.CultureInfo.InvariantCulture;
            MemberData membData = new MemberData();

            membData.iMemberID = int.Parse(dtMemb.Rows[0]["MemberID"].ToString());
            membData.iMemberGroupID = int.Parse(dtMemb.Rows[0]["MemberGroupID"].ToString());
            membData.szMemberGroupName = dtMemb.Rows[0]["MemberGroupName"].ToString();
            membData.szMemberCode = dtMemb.Rows[0]["MemberCode"].ToString();
            membData.szMemberPassword = dtMemb.Rows[0]["MemberPassword"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberPassword"].ToString();
            membData.iMemberGender = int.Parse(dtMemb.Rows[0]["MemberGender"].ToString());
            membData.szMemberFirstName = dtMemb.Rows[0]["MemberFirstName"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberFirstName"].ToString();
            membData.szMemberLastName = dtMemb.Rows[0]["MemberLastName"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberLastName"].ToString();
            // Joined with a single space whatever the nulls: a member with only a first name gets
            // a trailing space, and one with neither name gets a lone space.
            membData.szMemberFullName = membData.szMemberFirstName + " " + membData.szMemberLastName;
            membData.szMemberAddress1 = dtMemb.Rows[0]["MemberAddress1"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberAddress1"].ToString();
            membData.szMemberAddress2 = dtMemb.Rows[0]["MemberAddress2"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberAddress2"].ToString();
            membData.szMemberCity = dtMemb.Rows[0]["MemberCity"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberCity"].ToString();
            // A null province maps to 0, which also skips the province query and leaves the name
            // empty.
            membData.iMemberProvinceID = dtMemb.Rows[0]["MemberProvince"] == System.DBNull.Value ? 0 : int.Parse(dtMemb.Rows[0]["MemberProvince"].ToString());
            // Province names are always looked up for language id 1.
            membData.szMemberProvinceName = membData.iMemberProvinceID == 0 ? "" : GetProvinceName(conn, dbFunc, membData.iMemberProvinceID, 1);
            membData.szMemberZipCode = dtMemb.Rows[0]["MemberZipCode"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberZipCode"].ToString();
            membData.szMemberPhone = dtMemb.Rows[0]["MemberTelephone"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberTelephone"].ToString();
            membData.szMemberMobile = dtMemb.Rows[0]["MemberMobile"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberMobile"].ToString();
            membData.szMemberFax = dtMemb.Rows[0]["MemberFax"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberFax"].ToString();
            membData.szMemberEmail = dtMemb.Rows[0]["MemberEmail"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberEmail"].ToString();
            membData.szMemberAdditional = dtMemb.Rows[0]["MemberAdditional"] == System.DBNull.Value ? "" : dtMemb.Rows[0]["MemberAdditional"].ToString();

            // Dates become a two-digit day, two-digit month and four-digit year joined by hyphens
            // under the invariant culture. A null date shows as a dash rather than an empty
            // string.
            membData.szMemberBirthday = dtMemb.Rows[0]["MemberBirthday"] == System.DBNull.Value ? "-" : Convert.ToDateTime(dtMemb.Rows[0]["MemberBirthday"].ToString()).ToString("dd-MM-yyyy", cultures);
            membData.szMemberExpiration = dtMemb.Rows[0]["MemberExpiration"] == System.DBNull.Value ? "-" : Convert.ToDateTime(dtMemb.Rows[0]["MemberExpiration"].ToString()).ToString("dd-MM-yyyy", cultures);

            membData.szMemberImageFileName = "";

            // These defaults match what GetRewardPointMember writes when the member has no summary
            // row, so both paths give 0 and a dash.
            decimal fTotalPoint = 0;
            string szUpdatePoint = "-";
            GetRewardPointMember(conn, dbFunc, membData.iMemberID, ref fTotalPoint, ref szUpdatePoint);
            membData.fTotalPoint = fTotalPoint;
            membData.szUpdatePoint = szUpdatePoint;

            return membData;
        }

        /// <summary>
        /// Returns an empty string when the id has no row for that language, so a missing name does
        /// not stop the member load.
        /// </summary>
        private static string GetProvinceName(MySqlConnection conn, CDBUtil dbFunc, int iProvinceID, int iLangID)
        {
            string szSQL = "SELECT ProvinceName FROM Provinces WHERE ProvinceID={0} AND LangID={1}";
            szSQL = String.Format(szSQL, iProvinceID, iLangID);
            DataTable dtProv = dbFunc.List(szSQL, conn);
            if (dtProv.Rows.Count == 0) return "";
            return dtProv.Rows[0][0].ToString();
        }

        /// <summary>
        /// Reads the first RewardPointSummary row for the member. With no row it returns false with
        /// 0 points and a dash. Otherwise it returns true, with TotalPoint parsed as a decimal and
        /// UpdateDate formatted like the member dates. The id is an int, so appending it straight
        /// into the SQL adds only digits.
        /// </summary>
        private static bool GetRewardPointMember(MySqlConnection conn, CDBUtil dbFunc, int iMemberID, ref decimal fTotalPoint, ref string szLastUpdatePoint)
        {
            System.Globalization.CultureInfo cultures = System.Globalization.CultureInfo.InvariantCulture;
            string szSQL = "SELECT * FROM RewardPointSummary WHERE MemberID=" + iMemberID;
            DataTable dtPoint = dbFunc.List(szSQL, conn);
            if (dtPoint.Rows.Count == 0)
            {
                fTotalPoint = 0;
                szLastUpdatePoint = "-";
                return false;
            }
            fTotalPoint = decimal.Parse(dtPoint.Rows[0]["TotalPoint"].ToString());
            szLastUpdatePoint = Convert.ToDateTime(dtPoint.Rows[0]["UpdateDate"].ToString()).ToString("dd-MM-yyyy", cultures);
            return true;
        }
    }
}
