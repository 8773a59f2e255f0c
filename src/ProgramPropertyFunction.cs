using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace pRoMiSeProgramProperty
{
    /// <summary>
    /// Program properties by section and property ID. A section is a ProgramTypeID of
    /// ProgramPropertyValue; a sub-section only groups the property IDs of a section.
    /// </summary>
    public class ProgramPropertyFunction
    {
        public enum ProgramSection
        {
            POS = 1
        }

        public enum ProgramSubSection
        {
            POSClientFrontCenter = 1
        }

        public enum POSApplicationProperty
        {
            OrderTogether = 148
        }

        public enum OrderTogetherProperty
        {
            CheckNotOrderTogether = 1
        }

        /// <summary>
        /// The value of the property (the shop-wide row of ProgramPropertyValue), or iDefault when
        /// it has no row.
        /// </summary>
        public static int GetProgramPropertyValueInDB(CDBUtil dbUtil, MySqlConnection conn, int iProgramSection, int iProgramSubSection, int iPropertyID, int iDefault)
        {
            DataTable dtValue = dbUtil.List("SELECT PropertyValue FROM ProgramPropertyValue WHERE ProgramTypeID=@section AND PropertyID=@propertyId ORDER BY KeyID", conn,
                new MySqlParameter("@section", iProgramSection), new MySqlParameter("@propertyId", iPropertyID));
            if (dtValue.Rows.Count == 0) return iDefault;
            return int.Parse(dtValue.Rows[0]["PropertyValue"].ToString());
        }
    }
}
