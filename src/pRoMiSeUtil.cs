using System;
using System.Data;

namespace pRoMiSeUtil
{
    public class pRoMiSeUtil
    {
        /// <summary>
        /// Puts each row's sale-mode prefix (for example "TW" for take-away) before its name,
        /// separated by a space. Rows without a prefix keep their name.
        /// </summary>
        public static void SetProductNameBySaleMode(ref DataTable dt, string szNameColumn, string szPrefixColumn)
        {
            foreach (DataRow dr in dt.Rows)
            {
                string szPrefix = dr[szPrefixColumn] == DBNull.Value ? "" : dr[szPrefixColumn].ToString().Trim();
                if (szPrefix != "") dr[szNameColumn] = szPrefix + " " + dr[szNameColumn];
            }
        }
    }
}
