using System;
using System.Globalization;

namespace WebService_mPOS
{
    /// <summary>
    /// Date helpers. FormatDate and FormatDateTime give complete, quoted SQL literals, because
    /// every caller pastes the result into its SQL without quotes.
    /// </summary>
    public static class POSFuncLib
    {
        /// <summary>
        /// .NET pattern for the date-time text sent to devices.
        /// </summary>
        public static string szFmtDateTime = "yyyy-MM-dd HH:mm:ss";

        public static string FormatDate(DateTime dtDate)
        {
            return "'" + dtDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
        }

        public static string FormatDateTime(DateTime dtDateTime)
        {
            return "'" + dtDateTime.ToString(szFmtDateTime, CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// For dates that a device sends as text.
        /// </summary>
        public static string FormatDate(string szDate)
        {
            return FormatDate(DateTime.Parse(szDate, CultureInfo.InvariantCulture));
        }

        public static string FormatDateTime(string szDateTime)
        {
            return FormatDateTime(DateTime.Parse(szDateTime, CultureInfo.InvariantCulture));
        }
    }
}
