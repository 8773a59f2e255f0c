/*
 * Manages a shop's customer waiting queue in MySQL: entries are created in QueueCustomerFront with
 * a per-group running index, listed for counters and display boards, called, cancelled, and
 * checked in to a table, where an order transaction is created or reused and the entry moves to
 * the QueueCustomer archive. Most public methods open their own connection, build SQL with
 * String.Format, run it through CDBUtil and turn exceptions into a null, false or empty result.
 * Statuses go 1 on creation, 3 when called, back to 1 at the next display fill, 2 at check-in and
 * 99 on cancel. Most writes end by notifying every queue display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using POSTypeClass;
using POSMySQL.POSControl;
using WebManageTransaction;

namespace WebService_mPOS
{
    /// <summary>
    /// Has only static members; the prefix table is the one shared field, and each method works on
    /// locals and on a connection it opens itself or one its caller passes in.
    /// </summary>
    public class ClassLibTableQueue
    {
        /// <summary>
        /// Maps a queue group ID to the letter shown before the index: slot 0 is an empty string
        /// and groups 1 to 5 become A to E, so group 2 with index 7 is named "B7". The group ID is
        /// used directly as the array index, so an ID outside 0 to 5 throws
        /// IndexOutOfRangeException, which the callers' catch blocks turn into their failure
        /// result.
        /// </summary>
        internal static String[] szListGroupPrefix = new String[] { "", "A", "B", "C", "D", "E" };

        #region Get Queue Info

        /// <summary>
        /// Lists the shop's status-1 entries for today's calendar date, optionally limited to one
        /// group, and fills each with its name, start time, minutes waited and pre-order flag.
        /// Returns an empty list when nothing waits and null when any step throws, so callers must
        /// tell the two apart.
        /// </summary>
        public static List<QueueData_QueueInfo> GetCurrentQueueInfo(int iShopID, int iQueueGroupID, int iOrderBy)
        {
            LogInfo.WriteLogInfo("+ GetCurrentQueueInfo : iShopID=" + iShopID + ", QueueGroupID=" + iQueueGroupID + ", OrderBy=" + iOrderBy);

            List<QueueData_QueueInfo> listResult = new List<QueueData_QueueInfo>();
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                // QueueDate is matched against the server's DateTime.Today, not against the shop's
                // current sale date that GetCurrentAllQueueDisplay uses.
                String szSQL = "SELECT * FROM QueueCustomerFront WHERE QueueStatusID=1 AND ShopID=" + iShopID + " AND QueueDate=" + POSFuncLib.FormatDate(System.DateTime.Today) + " ";
                // A group ID of zero or below leaves this filter off and returns every group.
                if (iQueueGroupID > 0) szSQL += " AND QueueGroupID=" + iQueueGroupID;
                // An iOrderBy of 0 gives pure arrival order across groups; any other value sorts
                // by group first and by arrival within each group, so all A entries come before
                // the B entries.
                if (iOrderBy == 0)
                    szSQL += " ORDER BY InsertDateTime";
                else
                    szSQL += " ORDER BY QueueGroupID, InsertDateTime";
                LogInfo.WriteLogInfo(szSQL);
                DataTable dtbSql = dbFunc.List(szSQL, conn);

                // A fixed en-US culture keeps the text produced by szFmtDateTime from varying with
                // the server's culture settings.
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");

                for (int i = 0; i < dtbSql.Rows.Count; i++)
                {
                    QueueData_QueueInfo xInfo = new QueueData_QueueInfo();
                    xInfo.iQueueID = int.Parse(dtbSql.Rows[i]["QueueID"].ToString());
                    xInfo.iQueueIndex = int.Parse(dtbSql.Rows[i]["QueueIndex"].ToString());
                    xInfo.iQueueGroupID = int.Parse(dtbSql.Rows[i]["QueueGroupID"].ToString());
                    xInfo.szQueueName = ClassLibTableQueue.szListGroupPrefix[xInfo.iQueueGroupID] + xInfo.iQueueIndex;
                    xInfo.szCustomerName = dtbSql.Rows[i]["CustomerName"].ToString();
                    xInfo.iCustomerQty = int.Parse(dtbSql.Rows[i]["NoOfCustomer"].ToString());
                    
                    // The database value is turned into text and parsed back with the thread's
                    // current culture, so both steps must agree on the format for the parse to
                    // succeed.
                    DateTime dtQueue = System.Convert.ToDateTime(dtbSql.Rows[i]["InsertDateTime"].ToString());
                    xInfo.szStartQueueDate = dtQueue.ToString(POSFuncLib.szFmtDateTime, ci);

                    // Compares local DateTime.Now with the stored insert time; the cast truncates,
                    // so 12.9 minutes reports 12, and a stamp ahead of the clock gives zero or a
                    // negative count.
                    System.TimeSpan diffTime = DateTime.Now.Subtract(dtQueue);
                    xInfo.iWaitQueueMinTime = (int)diffTime.TotalMinutes;

                   // The flag is 1 only when both TransactionID and ComputerID are nonzero, that
                   // is when an order transaction is linked to the entry; ClearPreOrderListQueue
                   // zeroes both and turns it back to 0.
                   xInfo.iHasPreOrderList = (int.Parse(dtbSql.Rows[i]["TransactionID"].ToString()) == 0 || int.Parse(dtbSql.Rows[i]["ComputerID"].ToString()) == 0) ? 0 : 1;

                    listResult.Add(xInfo);
                }

                // The connection is closed here and again in the catch, so it is closed whichever
                // way the method leaves.
                dbFunc.CloseConnection(conn);
                conn.Close();

                return listResult;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...GetCurrentQueueInfo\r\n" + ex);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return null;
            }
        }

        #endregion

        #region Get Queue Display

        /// <summary>
        /// Opens a connection, delegates to the overload below and closes it. Null comes back when
        /// the shop has no open sale date, when the overload catches its own error, or when the
        /// sale-date or program-property lookup, which sit outside that overload's try, throws and
        /// lands in this catch.
        /// </summary>
        public static QueueData_QueueDisplay GetCurrentAllQueueDisplay(int iShopID)
        {
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                QueueData_QueueDisplay xResult = GetCurrentAllQueueDisplay(conn, dbFunc, iShopID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return xResult;
            }
            catch (System.Exception)
            {
                dbFunc.CloseConnection(conn);
                conn.Close();

                return null;
            }
        }
        /// <summary>
        /// Same as GetCurrentAllQueueDisplay but also fills the check-bill and almost-finished
        /// table counts for the given computer. The counts are only fetched when the display was
        /// built, so a closed shop still returns null, and any exception from the count step
        /// discards the whole result and returns null.
        /// </summary>
        public static QueueData_QueueDisplay GetCurrentAllQueueDisplayV2(int iShopID, int iComputerID)
        {
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                QueueData_QueueDisplay xResult = GetCurrentAllQueueDisplay(conn, dbFunc, iShopID);

                if (xResult != null)
                {
                    int iTotalChkBill = 0;
                    int iTotalAlmostFinish = 0;
                    // Both counters start at 0 and keep that value if the helper returns early
                    // because no week type row exists for the sale date.
                    GetQueueTotalChkBillAndAlmostFinish(conn, dbFunc, iShopID, iComputerID, ref iTotalChkBill, ref iTotalAlmostFinish);
                    xResult.iTotalChkBillAmount = iTotalChkBill;
                    xResult.iAlmostFinishAmount = iTotalAlmostFinish;
                }

                dbFunc.CloseConnection(conn);
                conn.Close();

                return xResult;
            }
            catch (System.Exception)
            {
                dbFunc.CloseConnection(conn);
                conn.Close();

                return null;
            }
        }

        /// <summary>
        /// Builds the board data on a connection the caller owns and does not close. It lists the
        /// shop's status-1 entries for the current sale date, then picks for each of groups 1 to 4
        /// the waiting entry updated most recently after creation as that group's current queue,
        /// and finally puts every status-3 entry of the shop back to status 1. Returns null when no
        /// sale date is open or any query in the try throws.
        /// </summary>
        public static QueueData_QueueDisplay GetCurrentAllQueueDisplay(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ GetCurrentAllQueueDisplay : iShopID=" + iShopID);

            QueueData_QueueDisplay xQueueDisplay = new QueueData_QueueDisplay();

            // GetCurrentSaleDate signals a closed or ended day with DateTime.MinValue, which ends
            // the call before any list is built.
            System.DateTime dtCur = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
            if (dtCur == System.DateTime.MinValue)
            {
                LogInfo.WriteLogInfo("- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)");
                return null;
            }

            xQueueDisplay.xListQueueInfo = new List<QueueData_QueueInfo>();
            // The integer read here selects the queue name format; only the value 2 changes
            // anything, appending the insert time to the name.
            int iQueueFormatType = ClassLibPOS.GetProgramPropertyInt(conn, dbFunc, iShopID, 0, 96); // QueueFormatType

            try
            {
                // Unlike GetCurrentQueueInfo this filters on the sale date, and it orders by group
                // and then arrival with no caller choice.
                String szSQL = "SELECT * FROM QueueCustomerFront WHERE QueueStatusID=1 AND ShopID=" + iShopID + " AND QueueDate=" + POSFuncLib.FormatDate(dtCur) + " ";
                szSQL += " ORDER BY QueueGroupID, InsertDateTime";
                LogInfo.WriteLogInfo(szSQL);
                DataTable dtbSql = dbFunc.List(szSQL, conn);

                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");

                for (int i = 0; i < dtbSql.Rows.Count; i++)
                {
                    QueueData_QueueInfo xInfo = new QueueData_QueueInfo();
                    xInfo.iQueueID = int.Parse(dtbSql.Rows[i]["QueueID"].ToString());
                    xInfo.iQueueIndex = int.Parse(dtbSql.Rows[i]["QueueIndex"].ToString());
                    xInfo.iQueueGroupID = int.Parse(dtbSql.Rows[i]["QueueGroupID"].ToString());

                    System.DateTime dtQueue = System.Convert.ToDateTime(dtbSql.Rows[i]["InsertDateTime"].ToString());
                    xInfo.szStartQueueDate = dtQueue.ToString(POSFuncLib.szFmtDateTime, ci);

                    xInfo.iCustomerQty = int.Parse(dtbSql.Rows[i]["NoOfCustomer"].ToString());
                    xInfo.szQueueName = ClassLibTableQueue.szListGroupPrefix[xInfo.iQueueGroupID] + xInfo.iQueueIndex;
                    // With format type 2, group A index 12 inserted at 14:05 is named "A12 -
                    // 14:05"; the HH:mm pattern uses the current culture's time separator.
                    if (iQueueFormatType == 2)
                        xInfo.szQueueName += " - " + dtQueue.ToString("HH:mm");
                    // The party size is appended to the name for the board, so a name N with four
                    // guests becomes "N (x4)"; a DBNull name concatenates as empty text and leaves
                    // " (x4)".
                    xInfo.szCustomerName = dtbSql.Rows[i]["CustomerName"] + " (x" + xInfo.iCustomerQty + ")";

                    System.TimeSpan diffTime = DateTime.Now.Subtract(dtQueue);
                    xInfo.iWaitQueueMinTime = (int)diffTime.TotalMinutes;

                    xInfo.iHasPreOrderList = (int.Parse(dtbSql.Rows[i]["TransactionID"].ToString()) == 0 || int.Parse(dtbSql.Rows[i]["ComputerID"].ToString()) == 0) ? 0 : 1;

                    xQueueDisplay.xListQueueInfo.Add(xInfo);
                }

                LogInfo.WriteLogInfo("+ Start fill queue display");
                System.Globalization.CultureInfo ci2 = System.Globalization.CultureInfo.InvariantCulture;

                // Template with {0} group, {1} shop and {2} sale date. Only entries whose
                // UpdateDateTime moved past InsertDateTime qualify, which creation never does
                // because both columns get the same timestamp; CallQueue, CallQueueFromRefCode,
                // CancelQueue's group re-stamp and the status-3 reset below move it. The DESC
                // order puts the latest stamp in row 0.
                szSQL = "SELECT * FROM QueueCustomerFront WHERE ShopID={1} AND QueueGroupID={0} AND QueueStatusID=1 AND QueueDate={2} AND UpdateDateTime>InsertDateTime ORDER BY UpdateDateTime DESC";

                // Group 1 fills the A fields; the same template is reused for groups 2, 3 and 4
                // below.
                String szSQL2 = String.Format(szSQL, 1, iShopID, POSFuncLib.FormatDate(dtCur));
                dtbSql = dbFunc.List(szSQL2, conn);
                // No qualifying row leaves the group's name, customer and time as empty strings
                // rather than null.
                xQueueDisplay.szCurQueueGroupA = (dtbSql.Rows.Count == 0) ? "" : szListGroupPrefix[1] + dtbSql.Rows[0]["QueueIndex"];
                xQueueDisplay.szCurQueueCustomerA = (dtbSql.Rows.Count == 0) ? "" : dtbSql.Rows[0]["CustomerName"].ToString();
                xQueueDisplay.szCurQueueDateA = (dtbSql.Rows.Count == 0) ? "" : System.Convert.ToDateTime(dtbSql.Rows[0]["UpdateDateTime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss", ci2);

                szSQL2 = String.Format(szSQL, 2, iShopID, POSFuncLib.FormatDate(dtCur));
                dtbSql = dbFunc.List(szSQL2, conn);
                xQueueDisplay.szCurQueueGroupB = (dtbSql.Rows.Count == 0) ? "" : szListGroupPrefix[2] + dtbSql.Rows[0]["QueueIndex"];
                xQueueDisplay.szCurQueueCustomerB = (dtbSql.Rows.Count == 0) ? "" : dtbSql.Rows[0]["CustomerName"].ToString();
                xQueueDisplay.szCurQueueDateB = (dtbSql.Rows.Count == 0) ? "" : System.Convert.ToDateTime(dtbSql.Rows[0]["UpdateDateTime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss", ci2);

                szSQL2 = String.Format(szSQL, 3, iShopID, POSFuncLib.FormatDate(dtCur));
                dtbSql = dbFunc.List(szSQL2, conn);
                xQueueDisplay.szCurQueueGroupC = (dtbSql.Rows.Count == 0) ? "" : szListGroupPrefix[3] + dtbSql.Rows[0]["QueueIndex"];
                xQueueDisplay.szCurQueueCustomerC = (dtbSql.Rows.Count == 0) ? "" : dtbSql.Rows[0]["CustomerName"].ToString();
                xQueueDisplay.szCurQueueDateC = (dtbSql.Rows.Count == 0) ? "" : System.Convert.ToDateTime(dtbSql.Rows[0]["UpdateDateTime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss", ci2);

                // Only groups 1 to 4 get a current slot; entries in group 5 (E) still appear in
                // the list above but never as a current queue.
                szSQL2 = String.Format(szSQL, 4, iShopID, POSFuncLib.FormatDate(dtCur));
                dtbSql = dbFunc.List(szSQL2, conn);
                xQueueDisplay.szCurQueueGroupD = (dtbSql.Rows.Count == 0) ? "" : szListGroupPrefix[4] + dtbSql.Rows[0]["QueueIndex"];
                xQueueDisplay.szCurQueueCustomerD = (dtbSql.Rows.Count == 0) ? "" : dtbSql.Rows[0]["CustomerName"].ToString();
                xQueueDisplay.szCurQueueDateD = (dtbSql.Rows.Count == 0) ? "" : System.Convert.ToDateTime(dtbSql.Rows[0]["UpdateDateTime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss", ci2);

                // Runs after all reads, so an entry called since the previous fill is still status
                // 3 here and absent from this result; it first shows up, with the fresh
                // UpdateDateTime written now making it the newest of its group, on the next fill.
                // The reset covers every status-3 row of the shop on any date.
                szSQL = "UPDATE QueueCustomerFront SET QueueStatusID=1, UpdateDateTime={1} WHERE QueueStatusID=3 AND ShopID={0}";
                szSQL = String.Format(szSQL, iShopID, POSFuncLib.FormatDateTime(System.DateTime.Now));
                dbFunc.sqlExecute(szSQL, conn);
                LogInfo.WriteLogInfo("+ Finish fill queue display");

                return xQueueDisplay;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...GetCurrentQueueInfo\r\n" + ex);

                return null;
            }
        }

        /// <summary>
        /// Fills iTotalChkBill with the number of tables in ChkBill state and iTotalAlmostFinish
        /// with tables in the other listed states seated past an alerting time threshold. The sale
        /// date's week type comes from Param_SaleDateWeekType, its WeekNameID selects the threshold
        /// rows in Param_TimeRange in ascending minutes, and GetTableList supplies both table
        /// lists. Exceptions propagate to the caller.
        /// </summary>
        public static void GetQueueTotalChkBillAndAlmostFinish(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iComputerID, ref int iTotalChkBill, ref int iTotalAlmostFinish)
        {
            System.DateTime dtCur = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
            String szSQL = @"SELECT * FROM Param_SaleDateWeekType WHERE SaleDate={0} AND ShopID={1}";
            String szSQL2 = String.Format(szSQL, POSFuncLib.FormatDate(dtCur), iShopID);
            DataTable dtbSheetInfo = dbFunc.List(szSQL2, conn);
            // With no week type row for the sale date both out values are left as the caller
            // passed them.
            if (dtbSheetInfo.Rows.Count == 0) return;

            // The week-name ID is used as the TimeRangeID key for the threshold rows.
            int iWeekTypeNameID = int.Parse(dtbSheetInfo.Rows[0]["WeekNameID"].ToString());
            List<clsBuffetWeekType> listMinuteInfo = new List<clsBuffetWeekType>();

            szSQL = @"SELECT * FROM Param_TimeRange WHERE TimeRangeID={0} ORDER BY TimeMinute";
            szSQL2 = String.Format(szSQL, iWeekTypeNameID);
            dtbSheetInfo = dbFunc.List(szSQL2, conn);

            for (int i = 0; i < dtbSheetInfo.Rows.Count; i++)
            {
                clsBuffetWeekType xType = new clsBuffetWeekType();
                xType.iTimeMin = int.Parse(dtbSheetInfo.Rows[i]["TimeMinute"].ToString());
                xType.iAlertAlmostFinish = int.Parse(dtbSheetInfo.Rows[i]["AlertAlmostFinish"].ToString());
                listMinuteInfo.Add(xType);
            }

            string szTxt = "";
            List<POSTypeClass.Data_TableDetail> listTablesInfoItem = new List<POSTypeClass.Data_TableDetail>();

            POSTypeClass.TableStatus[] listStatus;
            listStatus = new POSTypeClass.TableStatus[] { POSTypeClass.TableStatus.ChkBill };
            // The ChkBill-only list gives the first count directly; three tables in that state
            // give 3.
            int iResult = POSWebManageTransaction.GetTableList(dbFunc, conn, DateTime.Now, iShopID, iComputerID, 1, ref listTablesInfoItem, -1, listStatus, ref szTxt);
            iTotalChkBill = listTablesInfoItem.Count;

            // TotalAlmostFinish
            iTotalAlmostFinish = 0;
            List<POSTypeClass.Data_TableDetail> listTablesInfoItemR = new List<POSTypeClass.Data_TableDetail>();
            // This list includes ChkBill and ChkBillInPOS2 as well as WaitOrderForIns and
            // NotAvailable, so tables already counted in the first list are dropped by ID below;
            // ChkBillInPOS2 tables are not in the first list and stay in.
            listStatus = new POSTypeClass.TableStatus[] { POSTypeClass.TableStatus.WaitOrderForIns, POSTypeClass.TableStatus.NotAvailable, POSTypeClass.TableStatus.ChkBill, POSTypeClass.TableStatus.ChkBillInPOS2 };
            iResult = POSWebManageTransaction.GetTableList(dbFunc, conn, DateTime.Now, iShopID, iComputerID, 1, ref listTablesInfoItemR, -1, listStatus, ref szTxt);
            // Remove ChkBillList
            foreach (POSTypeClass.Data_TableDetail xInfo in listTablesInfoItemR)
            {
                bool bSkip = false;
                // Nested scan by table ID, so the work grows with the product of the two list
                // sizes.
                foreach (POSTypeClass.Data_TableDetail xInfo2 in listTablesInfoItem)
                {
                    if (xInfo2.iTableID == xInfo.iTableID)
                    {
                        bSkip = true;
                        break;
                    }
                }
                if (bSkip) continue;

                double dTimeMin = 0;
                // None of the requested statuses is Available, but this guard keeps a zero sit
                // time for any table reported that way.
                if (xInfo.TableStatus != POSTypeClass.TableStatus.Available) dTimeMin = GetMinSitTime(xInfo);
                // Thresholds run in ascending minutes and the table counts once at the first
                // passed threshold whose alert flag is 1. With rows 60 (flag 0) and 90 (flag 1), a
                // table seated 100 minutes passes 60 without counting, passes 90 and is counted;
                // at 75 minutes only 60 passes and the table is not counted.
                foreach (clsBuffetWeekType xType in listMinuteInfo)
                {
                    if (dTimeMin > xType.iTimeMin)
                    {
                        if (xType.iAlertAlmostFinish == 1)
                        {
                            iTotalAlmostFinish++;
                            break;
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Minutes since the table's dTableTime, as a fraction, measured against local
        /// DateTime.Now; an Available table counts as zero.
        /// </summary>
        private static double GetMinSitTime(POSTypeClass.Data_TableDetail xTblInfo)
        {
            if (xTblInfo.TableStatus == TableStatus.Available)
                return 0.0;
            else
                return (DateTime.Now - xTblInfo.dTableTime).TotalMinutes;
        }

        #endregion

        #region Create New Queue

        /// <summary>
        /// Creates a queue entry whose group follows the party size, sends it to the print manager
        /// and returns "name:code", for example "B4:0457" for five guests when the group's stored
        /// maximum was 3. The four-digit code is stored in QueueNote, which CheckQueueInfo,
        /// CancelQueueFromRefCode and CallQueueFromRefCode search. Returns "-1" when no sale date
        /// is open and "" on any exception.
        /// </summary>
        public static String CreateNewQueueAutoGroup(int iShopID, int iCustQty, String szCustName, int iPrinterID)
        {
            LogInfo.WriteLogInfo("+ CreateNewQueueAutoGroup : iShopID=" + iShopID + ", iCustQty=" + iCustQty + ", szCustName=" + szCustName + ", iPrinterID=" + iPrinterID);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                System.DateTime dtCur = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
                // The sale date only gates creation; QueueDate and the QueueCustomerMaxNo key
                // below use DateTime.Today.
                if (dtCur == System.DateTime.MinValue)
                {
                    LogInfo.WriteLogInfo("- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)");
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return "-1";
                }
                
                int iNewQueueID = 1;
                String szSQL = "SELECT MAX(QueueID) FROM (SELECT QueueID FROM QueueCustomerFront WHERE ShopID={0} UNION ALL SELECT QueueID FROM QueueCustomer WHERE ShopID={0}) A";
                String szSQL2 = String.Format(szSQL, iShopID);
                LogInfo.WriteLogInfo(szSQL2);
                DataTable dtbSql = dbFunc.List(szSQL2, conn);
                // MAX over no rows gives DBNull, so the first entry for a shop gets QueueID 1. Ids
                // are per shop, never reset by day, and counted past the entries already checked
                // in to the QueueCustomer archive.
                if (dtbSql.Rows[0][0] == System.DBNull.Value) iNewQueueID = 1; else iNewQueueID = int.Parse(dtbSql.Rows[0][0].ToString()) + 1;

                int iQueueGroupID = 1;
                // Two or fewer guests, including zero or negative counts, go to group 1 (A); three
                // to five to group 2 (B); six or more to group 3 (C). Within this class, groups 4
                // and 5 come only from the caller-chosen group of GenerateNewQueue.
                if (iCustQty <= 2)
                    iQueueGroupID = 1;
                else if (iCustQty <= 5)
                    iQueueGroupID = 2;
                else
                    iQueueGroupID = 3;

                // Draws from 100 to 9998 and pads to four digits, so 457 becomes "0457"; codes
                // below 100 are never produced.
                String szQueueNo = GetRandomQueueNo(100, 9999).ToString("0000"); // 4-Digits

                szSQL = "INSERT INTO QueueCustomerFront (QueueID, ShopID, QueueIndex, QueueGroupID, CustomerName, NoOfCustomer, " +
                            "QueueDate, QueueStatusID, QueueNote, InsertDateTime, UpdateDateTime) VALUES ({0}, {1}, {2}, {3}, '{4}', {5}, " +
                            "{6}, {7}, '{8}', {9}, {9})";
                // A2 , C3 , B4
                int iMaxQueueIndex = ClassLibTableQueue.GetMaxQueueIndex(conn, dbFunc, iShopID, iQueueGroupID) + 1;
                // The new index is the stored group maximum plus one: stored 3 gives 4, and a
                // stored value past the shop cap comes back as 0 so numbering restarts at 1. The
                // trimmed name is escaped for its quoted literal, a null name throws and yields
                // "", and both timestamps receive the same value.
                szSQL2 = String.Format(szSQL, iNewQueueID, iShopID, iMaxQueueIndex, iQueueGroupID, MySqlHelper.EscapeString(szCustName.Trim()),
                            iCustQty, POSFuncLib.FormatDate(DateTime.Today), 1, szQueueNo, POSFuncLib.FormatDateTime(DateTime.Now));
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);

                // Upserts the high-water mark for group, shop and day: the first entry of the day
                // inserts the row, later ones overwrite MaxQueueIndex with the index just issued,
                // including a restarted 1.
                szSQL = "SELECT * FROM QueueCustomerMaxNo WHERE QueueGroupID={0} AND ShopID={1} AND QueueDate={2}";
                szSQL2 = String.Format(szSQL, iQueueGroupID, iShopID, POSFuncLib.FormatDate(DateTime.Today));
                LogInfo.WriteLogInfo(szSQL2);
                dtbSql = dbFunc.List(szSQL2, conn);
                if (dtbSql.Rows.Count == 0)
                    szSQL = "INSERT INTO QueueCustomerMaxNo (MaxQueueIndex, QueueGroupID, ShopID, QueueDate) VALUES ({0}, {1}, {2}, {3})";
                else
                    szSQL = "UPDATE QueueCustomerMaxNo SET MaxQueueIndex={0} WHERE QueueGroupID={1} AND ShopID={2} AND QueueDate={3}";

                // Both templates take their values in the same order, {0} index, {1} group, {2}
                // shop and {3} date, so one Format call serves whichever was chosen.
                szSQL2 = String.Format(szSQL, iMaxQueueIndex, iQueueGroupID, iShopID, POSFuncLib.FormatDate(DateTime.Today));
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);

                // Print QueueSlip
                if (iPrinterID == 0)
                    ClassLibPOS.SendQueueToPrintManager(iNewQueueID, iShopID);
                else
                    ClassLibPOS.SendQueueToPrintManagerWithSelectPrinter(iNewQueueID, iShopID, iPrinterID);

                // Sent after both writes and the print request, so a board refreshed by it can
                // already read the new entry.
                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                LogInfo.WriteLogInfo("+ Retuen Queue : " + ClassLibTableQueue.szListGroupPrefix[iQueueGroupID] + iMaxQueueIndex);
                // Name and code are joined by a colon, so group C index 12 with code 0831 gives
                // "C12:0831".
                return ClassLibTableQueue.szListGroupPrefix[iQueueGroupID] + iMaxQueueIndex + ":" + szQueueNo;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...CreateNewQueueAutoGroup\r\n" + ex);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return "";
            }
        }

        /// <summary>
        /// Creates an entry in a group the caller picks, fills xQueueInfo and returns the name such
        /// as "C3". No QueueNote code is written, so these entries cannot be found by the
        /// reference-code methods. Returns "-1" when no sale date is open and "" on any exception;
        /// xQueueInfo must be a non-null object since its fields are set after the rows are
        /// written.
        /// </summary>
        public static String GenerateNewQueue(int iShopID, int iQueueGroupID, int iCustQty, String szCustName, int iPrinterID, ref QueueData_QueueInfo xQueueInfo)
        {
            LogInfo.WriteLogInfo("+ GenerateNewQueue : iShopID=" + iShopID + ", iQueueGroupID=" + iQueueGroupID + ", iCustQty=" + iCustQty + ", szCustName=" + szCustName + ", iPrinterID=" + iPrinterID);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                System.DateTime dtCur = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
                if (dtCur == System.DateTime.MinValue)
                {
                    LogInfo.WriteLogInfo("- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)");
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return "-1";
                }

                int iNewQueueID = 1;
                String szSQL = "SELECT MAX(QueueID) FROM (SELECT QueueID FROM QueueCustomerFront WHERE ShopID={0} UNION ALL SELECT QueueID FROM QueueCustomer WHERE ShopID={0}) A";
                String szSQL2 = String.Format(szSQL, iShopID);
                LogInfo.WriteLogInfo(szSQL2);
                DataTable dtbSql = dbFunc.List(szSQL2, conn);
                // A highest front-table ID of 41 with an archived 57 yields 58.
                if (dtbSql.Rows[0][0] == System.DBNull.Value) iNewQueueID = 1; else iNewQueueID = int.Parse(dtbSql.Rows[0][0].ToString()) + 1;

                // Same layout as the auto-group insert minus QueueNote, so {8} fills both
                // timestamps with one value.
                szSQL = "INSERT INTO QueueCustomerFront (QueueID, ShopID, QueueIndex, QueueGroupID, CustomerName, NoOfCustomer, " +
                            "QueueDate, QueueStatusID, InsertDateTime, UpdateDateTime) VALUES ({0}, {1}, {2}, {3}, '{4}', {5}, " +
                            "{6}, {7}, {8}, {8})";
                // A2 , C3 , B4
                int iMaxQueueIndex = ClassLibTableQueue.GetMaxQueueIndex(conn, dbFunc, iShopID, iQueueGroupID) + 1;
                szSQL2 = String.Format(szSQL, iNewQueueID, iShopID, iMaxQueueIndex, iQueueGroupID, MySqlHelper.EscapeString(szCustName.Trim()),
                            iCustQty, POSFuncLib.FormatDate(DateTime.Today), 1, POSFuncLib.FormatDateTime(DateTime.Now));
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "SELECT * FROM QueueCustomerMaxNo WHERE QueueGroupID={0} AND ShopID={1} AND QueueDate={2}";
                szSQL2 = String.Format(szSQL, iQueueGroupID, iShopID, POSFuncLib.FormatDate(DateTime.Today));
                LogInfo.WriteLogInfo(szSQL2);
                dtbSql = dbFunc.List(szSQL2, conn);
                if (dtbSql.Rows.Count == 0)
                    szSQL = "INSERT INTO QueueCustomerMaxNo (MaxQueueIndex, QueueGroupID, ShopID, QueueDate) VALUES ({0}, {1}, {2}, {3})";
                else
                    szSQL = "UPDATE QueueCustomerMaxNo SET MaxQueueIndex={0} WHERE QueueGroupID={1} AND ShopID={2} AND QueueDate={3}";

                szSQL2 = String.Format(szSQL, iMaxQueueIndex, iQueueGroupID, iShopID, POSFuncLib.FormatDate(DateTime.Today));
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);

                // Return to caller
                xQueueInfo.iQueueID = iNewQueueID;
                // Only identity, group, name and party size are filled; start time, waited minutes
                // and position keep whatever the caller's object held.
                xQueueInfo.iQueueIndex = iMaxQueueIndex;
                xQueueInfo.iQueueGroupID = iQueueGroupID;
                xQueueInfo.szCustomerName = szCustName.Trim();
                xQueueInfo.szQueueName = ClassLibTableQueue.szListGroupPrefix[xQueueInfo.iQueueGroupID] + iMaxQueueIndex;
                xQueueInfo.iCustomerQty = iCustQty;

                // Print QueueSlip
                if (iPrinterID == 0)
                    ClassLibPOS.SendQueueToPrintManager(iNewQueueID, iShopID);
                else
                    ClassLibPOS.SendQueueToPrintManagerWithSelectPrinter(iNewQueueID, iShopID, iPrinterID);

                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                LogInfo.WriteLogInfo("+ Return Queue : " + ClassLibTableQueue.szListGroupPrefix[iQueueGroupID] + iMaxQueueIndex);
                return ClassLibTableQueue.szListGroupPrefix[iQueueGroupID] + iMaxQueueIndex;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...GenerateNewQueue\r\n" + ex);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return "";
            }
        }

        /// <summary>
        /// Forwards every argument unchanged; inside GenerateNewQueue a printer ID of 0 selects
        /// SendQueueToPrintManager and any other ID the printer-specific call.
        /// </summary>
        public static String GenerateNewQueueWithSelectQueuePrinter(int iShopID, int iQueueGroupID, int iCustQty, String szCustName, int iPrinterID, ref QueueData_QueueInfo xQueueInfo)
        {
            return GenerateNewQueue(iShopID, iQueueGroupID, iCustQty, szCustName, iPrinterID, ref xQueueInfo);
        }

        /// <summary>
        /// Returns a uniformly distributed integer from iMin up to iMax - 1 using a cryptographic
        /// generator. Raw 32-bit values at or above the largest multiple of the range are drawn
        /// again so the modulo does not favour low results. iMax must exceed iMin: an equal pair
        /// makes the range 0 and the modulo throws DivideByZeroException.
        /// </summary>
        private static int GetRandomQueueNo(int iMin, int iMax)
        {
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                byte[] buf = new byte[4];
                uint range = (uint)(iMax - iMin);
                // For the 100 to 9999 call the range is 9899, uint.MaxValue % 9899 is 8973, and
                // the limit is 4294958322; the 8974 values from there up to 4294967295 are
                // rejected, about two draws in a million.
                uint limit = uint.MaxValue - (uint.MaxValue % range);
                uint value;
                do
                {
                    rng.GetBytes(buf);
                    value = BitConverter.ToUInt32(buf, 0);
                } while (value >= limit);
                // A value below the limit reduced by the range gives 0 to 9898, so the result lies
                // in 100 to 9998.
                return (int)(iMin + (value % range));
            }
        }

        /// <summary>
        /// Returns the group's stored maximum index for today, or 0 to restart numbering. The shop
        /// cap comes from the ProductLevel column FastFoodAddCustomerDetailForNewTransaction. A
        /// missing MaxNo row gives 0, and a stored value above the cap gives 0: with cap 100,
        /// stored 100 returns 100 so the next entry is 101, and stored 101 returns 0 so the next is
        /// 1. A missing shop row throws at Rows[0].
        /// </summary>
        private static int GetMaxQueueIndex(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iQueueGroupID)
        {
            String szSQLShop = "SELECT * FROM ProductLevel WHERE ProductLevelID=" + iShopID;
            DataTable dtShop = dbFunc.List(szSQLShop, conn);
            int iQueueShopMax = int.Parse(dtShop.Rows[0]["FastFoodAddCustomerDetailForNewTransaction"].ToString());

            // Caps below 100, including 0 or negative settings, become 100.
            if (iQueueShopMax < 100) iQueueShopMax = 100;

            String szSQL = "SELECT MaxQueueIndex FROM QueueCustomerMaxNo WHERE ShopID={0} AND QueueGroupID={1} AND QueueDate={2}";
            String szSQL2 = String.Format(szSQL, iShopID, iQueueGroupID, POSFuncLib.FormatDate(DateTime.Today));
            DataTable dtbSql = dbFunc.List(szSQL2, conn);

            int iMaxQueueIndex = (dtbSql.Rows.Count == 0) ? 0 : int.Parse(dtbSql.Rows[0][0].ToString());

            if (iQueueShopMax > 0)
            {
                if (iMaxQueueIndex > iQueueShopMax) iMaxQueueIndex = 0;
            }

            return iMaxQueueIndex;
        }

        #endregion

        #region Edit Queue

        /// <summary>
        /// Looks up an entry by its slip code within the shop, with no status or date filter, and
        /// fills xQueueInfo including how many entries wait ahead of it in its group. Returns false
        /// when no row matches or anything throws; with several matches the first row returned is
        /// used. It also notifies all displays although it writes nothing.
        /// </summary>
        public static bool CheckQueueInfo(int iShopID, String szRefQueueCode, ref QueueData_QueueInfo xQueueInfo)
        {
            LogInfo.WriteLogInfo("+ CheckQueueInfo : iShopID=" + iShopID + ", szRefQueueCode=" + szRefQueueCode);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                String szSQL = "SELECT * FROM QueueCustomerFront WHERE ShopID={0} AND QueueNote='{1}'";
                String szSQL2 = String.Format(szSQL, iShopID, MySqlHelper.EscapeString(szRefQueueCode.Trim()));
                DataTable dtbSql = dbFunc.List(szSQL2, conn);

                if (dtbSql.Rows.Count == 0)
                {
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }

                xQueueInfo.iQueueID = int.Parse(dtbSql.Rows[0]["QueueID"].ToString());
                xQueueInfo.iQueueIndex = int.Parse(dtbSql.Rows[0]["QueueIndex"].ToString());
                xQueueInfo.iQueueGroupID = int.Parse(dtbSql.Rows[0]["QueueGroupID"].ToString());
                xQueueInfo.szCustomerName = dtbSql.Rows[0]["CustomerName"].ToString();
                xQueueInfo.szQueueName = ClassLibTableQueue.szListGroupPrefix[xQueueInfo.iQueueGroupID] + xQueueInfo.iQueueIndex;
                xQueueInfo.iCustomerQty = int.Parse(dtbSql.Rows[0]["NoOfCustomer"].ToString());
                DateTime dtQueue = System.Convert.ToDateTime(dtbSql.Rows[0]["InsertDateTime"].ToString());
                // Only the time of day is kept, with the current culture's separator, unlike the
                // szFmtDateTime text the list methods produce.
                xQueueInfo.szStartQueueDate = dtQueue.ToString("HH:mm:ss");

                System.TimeSpan diffTime = DateTime.Now.Subtract(dtQueue);
                xQueueInfo.iWaitQueueMinTime = (int)diffTime.TotalMinutes;

                // Counts the shop's waiting entries today in the same group with a lower index.
                // After the index wraps past the cap, later entries can have lower numbers than
                // earlier ones.
                szSQL = "SELECT COUNT(*) FROM QueueCustomerFront WHERE ShopID={3} AND QueueStatusID=1 AND QueueGroupID={0} AND QueueDate={1} AND QueueIndex < {2} ORDER BY QueueGroupID, QueueIndex";
                // Placeholders: {0} group, {1} today, {2} this entry's index, {3} shop. With B3,
                // B5 and B8 waiting and this entry B8, the count is 2.
                szSQL2 = String.Format(szSQL, xQueueInfo.iQueueGroupID, POSFuncLib.FormatDate(DateTime.Today), xQueueInfo.iQueueIndex, iShopID);
                DataTable dtbSql2 = dbFunc.List(szSQL2, conn);
                // COUNT(*) yields one row even when nothing matches, so Rows[0] is present and 0
                // means first in line.
                xQueueInfo.iWaitQueueCurrentOfGroup = int.Parse(dtbSql2.Rows[0][0].ToString());

                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...CheckQueueInfo\r\n" + ex);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return false;
            }
        }

        /// <summary>
        /// Cancels by queue ID: the entry goes to status 99, any linked order transaction and its
        /// detail lines go to 99 too, and the rest of the group's waiting entries get a fresh
        /// UpdateDateTime. Returns false when the entry row is not found after the update, true
        /// otherwise; szResultTxt is written only on an exception, with the full exception text.
        /// </summary>
        public static bool CancelQueue(int iShopID, int iQueueID, ref String szResultTxt)
        {
            LogInfo.WriteLogInfo("+ CancelQueue : iShopID=" + iShopID + ", iQueueID=" + iQueueID);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                // The row stays in the front table with status 99, so every listing that filters
                // on status 1 drops it.
                String szSQL = "UPDATE QueueCustomerFront SET QueueStatusID=99, UpdateDateTime={2} WHERE QueueID={0} AND ShopID={1}";
                String szSQL2 = String.Format(szSQL, iQueueID, iShopID, POSFuncLib.FormatDateTime(DateTime.Now));
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "SELECT * FROM QueueCustomerFront WHERE QueueID={0} AND ShopID={1}";
                szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                DataTable dtbSql = dbFunc.List(szSQL2, conn);
                if (dtbSql.Rows.Count == 0)
                {
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }
                // The pair TransactionID and ComputerID identifies the pre-order transaction; both
                // are 0 when none was attached.
                int iQueueTransID = int.Parse(dtbSql.Rows[0]["TransactionID"].ToString());
                int iQueueComputerID = int.Parse(dtbSql.Rows[0]["ComputerID"].ToString());
                int iQueueGroupID = int.Parse(dtbSql.Rows[0]["QueueGroupID"].ToString());

                szSQL = "UPDATE OrderTransactionFront SET TransactionStatusID=99, TransactionName='Cancel Queue', UpdateDate={2} WHERE TransactionID={0} AND ComputerID={1}";
                szSQL2 = String.Format(szSQL, iQueueTransID, iQueueComputerID, POSFuncLib.FormatDateTime(DateTime.Now));
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "UPDATE OrderDetailFront SET OrderStatusID=99 WHERE TransactionID={0} AND ComputerID={1}";
                szSQL2 = String.Format(szSQL, iQueueTransID, iQueueComputerID);
                dbFunc.sqlExecute(szSQL2, conn);

                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                // Stamping every waiting entry of the group satisfies
                // UpdateDateTime>InsertDateTime in the display fill, so the group's current slot
                // on the board becomes one of these waiting entries; they all share one stamp, so
                // the ORDER BY there does not single one out.
                szSQL = "UPDATE QueueCustomerFront SET UpdateDateTime={2} WHERE QueueStatusID=1 AND ShopID={0} AND QueueGroupID={1}";
                szSQL2 = String.Format(szSQL, iShopID, iQueueGroupID, POSFuncLib.FormatDateTime(DateTime.Now));
                dbFunc.sqlExecute(szSQL2, conn);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...CancelQueue\r\n" + ex);
                szResultTxt = ex.ToString();
                dbFunc.CloseConnection(conn);
                conn.Close();

                return false;
            }
        }

        public static bool CancelQueueFromRefCode(int iShopID, String szRefCode)
        {
            LogInfo.WriteLogInfo("+ CancelQueueFromRefCode : iShopID=" + iShopID + ", szRefCode=" + szRefCode);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                String szSQL = "SELECT QueueID FROM QueueCustomerFront WHERE QueueNote='{0}' AND ShopID={1} AND QueueDate={2}";
                String szSQL2 = String.Format(szSQL, MySqlHelper.EscapeString(szRefCode ?? ""), iShopID, POSFuncLib.FormatDate(DateTime.Today));
                DataTable dtbSql = dbFunc.List(szSQL2, conn);
                if (dtbSql.Rows.Count == 0)
                {
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }
                // With duplicate codes on the same day only the first returned row is cancelled.
                int iQueueID = int.Parse(dtbSql.Rows[0][0].ToString());

                szSQL = "UPDATE QueueCustomerFront SET QueueStatusID=99, UpdateDateTime={2} WHERE QueueID={0} AND ShopID={1}";
                szSQL2 = String.Format(szSQL, iQueueID, iShopID, POSFuncLib.FormatDateTime(DateTime.Now));
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "SELECT * FROM QueueCustomerFront WHERE QueueID={0} AND ShopID={1}";
                szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                DataTable dtbSql2 = dbFunc.List(szSQL2, conn);
                if (dtbSql2.Rows.Count == 0)
                {
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }
                int iQueueTransID = int.Parse(dtbSql2.Rows[0]["TransactionID"].ToString());
                int iQueueComputerID = int.Parse(dtbSql2.Rows[0]["ComputerID"].ToString());

                szSQL = "UPDATE OrderTransactionFront SET TransactionStatusID=99, TransactionName='Cancel Queue', UpdateDate={2} WHERE TransactionID={0} AND ComputerID={1}";
                szSQL2 = String.Format(szSQL, iQueueTransID, iQueueComputerID, POSFuncLib.FormatDateTime(DateTime.Now));
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "UPDATE OrderDetailFront SET OrderStatusID=99 WHERE TransactionID={0} AND ComputerID={1}";
                szSQL2 = String.Format(szSQL, iQueueTransID, iQueueComputerID);
                dbFunc.sqlExecute(szSQL2, conn);

                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...CancelQueue\r\n" + ex);
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// Returns the shop's status-1 entries for today with name, customer and party size,
        /// ordered like GetCurrentQueueInfo but without a group filter, waited minutes or pre-order
        /// flag. Null means an exception and an empty list means nothing waits.
        /// </summary>
        public static List<QueueData_QueueInfo> GetListAllQueueInfo(int iShopID, int iOrderBy)
        {
            LogInfo.WriteLogInfo("+ GetListAllQueueInfo : iShopID=" + iShopID + ", OrderBy=" + iOrderBy);

            List<QueueData_QueueInfo> listResult = new List<QueueData_QueueInfo>();
            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                String szSQL = "SELECT * FROM QueueCustomerFront WHERE QueueStatusID=1 AND ShopID={0} AND QueueDate={1} ";
                if (iOrderBy == 0)
                    szSQL += " ORDER BY InsertDateTime";
                else
                    szSQL += " ORDER BY QueueGroupID, InsertDateTime";

                String szSQL2 = String.Format(szSQL, iShopID, POSFuncLib.FormatDate(DateTime.Today));
                LogInfo.WriteLogInfo(szSQL2);
                DataTable dtbSql = dbFunc.List(szSQL2, conn);

                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");

                for (int i = 0; i < dtbSql.Rows.Count; i++)
                {
                    QueueData_QueueInfo xInfo = new QueueData_QueueInfo();
                    xInfo.iQueueID = int.Parse(dtbSql.Rows[i]["QueueID"].ToString());
                    xInfo.iQueueIndex = int.Parse(dtbSql.Rows[i]["QueueIndex"].ToString());
                    xInfo.iQueueGroupID = int.Parse(dtbSql.Rows[i]["QueueGroupID"].ToString());
                    xInfo.szQueueName = ClassLibTableQueue.szListGroupPrefix[xInfo.iQueueGroupID] + xInfo.iQueueIndex;
                    xInfo.szCustomerName = dtbSql.Rows[i]["CustomerName"].ToString();
                    xInfo.iCustomerQty = int.Parse(dtbSql.Rows[i]["NoOfCustomer"].ToString());
                    // The start time uses the en-US general pattern, month/day/year with a 12-hour
                    // clock, rather than szFmtDateTime.
                    xInfo.szStartQueueDate = System.Convert.ToDateTime(dtbSql.Rows[i]["InsertDateTime"].ToString()).ToString(ci);

                    listResult.Add(xInfo);
                }

                dbFunc.CloseConnection(conn);
                conn.Close();

                return listResult;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...GetListAllQueueInfo\r\n" + ex);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return null;
            }
        }

        #endregion

        #region Call Queue

        /// <summary>
        /// Marks the entry as called (status 3 with a new UpdateDateTime), notifies displays and
        /// sends the queue name to signage. The first display fill after this leaves it out and
        /// resets it to status 1; the fill after that shows it in its group's current slot unless a
        /// later stamp in the group outranks it. An unknown ID changes nothing, sends an empty name
        /// and still returns true.
        /// </summary>
        public static bool CallQueue(int iShopID, int iQueueID, ref String szResultTxt)
        {
            LogInfo.WriteLogInfo("+ CallQueue : iShopID=" + iShopID + ", iQueueID=" + iQueueID);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                String szSQL = "UPDATE QueueCustomerFront SET QueueStatusID=3, UpdateDateTime={2} WHERE QueueID={0} AND ShopID={1}";
                String szSQL2 = String.Format(szSQL, iQueueID, iShopID, POSFuncLib.FormatDateTime(DateTime.Now));
                dbFunc.sqlExecute(szSQL2, conn);

                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                // The name is read while the row is still in the front table; GetQueueName does
                // not depend on the status just set.
                String szQueueName = GetQueueName(conn, dbFunc, iShopID, iQueueID);
                ClassLibPOS.SendMessageToSignageCallQueue(conn, dbFunc, iShopID, szQueueName);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...CallQueue\r\n" + ex);
                szResultTxt = ex.ToString();
                dbFunc.CloseConnection(conn);
                conn.Close();

                return false;
            }
        }

        /// <summary>
        /// Seats a queue entry at a table. Without a linked transaction it creates one on
        /// iComputerID and links it; otherwise it moves the linked transaction to the table. Then
        /// it marks the entry status 2 with a check-in time, sets HasOrder, moves the row to the
        /// QueueCustomer archive, sends the order to the kitchen printer and KDS when enabled, and
        /// notifies displays. Returns false only when the entry is missing or something throws;
        /// print and KDS failures are only logged.
        /// </summary>
        public static bool CheckInTableFromQueueID(int iShopID, int iQueueID, int iTableID, int iComputerID, int iStaffID)
        {
            LogInfo.WriteLogInfo("+ CheckInTableFromQueueID : iShopID=" + iShopID + ", iQueueID=" + iQueueID + ", iTableID=" + iTableID + ", iComputerID=" + iComputerID + ", iStaffID=" + iStaffID);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                LogInfo.WriteLogInfo("+ Start CheckInTableFromQueueID");

                String szSQL = "SELECT * FROM QueueCustomerFront WHERE QueueID={0} AND ShopID={1}";
                String szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                DataTable dtbSql = dbFunc.List(szSQL2, conn);

                if (dtbSql.Rows.Count == 0)
                {
                    LogInfo.WriteLogInfo("+ No found QueueCustomerFront");
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }

                int iTransID = int.Parse(dtbSql.Rows[0]["TransactionID"].ToString());
                int iCompID = int.Parse(dtbSql.Rows[0]["ComputerID"].ToString());
                int iCustQty = int.Parse(dtbSql.Rows[0]["NoOfCustomer"].ToString());
                String szCustomerName = (dtbSql.Rows[0]["CustomerName"] == System.DBNull.Value) ? "" : dtbSql.Rows[0]["CustomerName"].ToString();
                int iQueueGroupID = int.Parse(dtbSql.Rows[0]["QueueGroupID"].ToString());
                String PrintErrResult = "";

                if (iTransID == 0)
                {
                    LogInfo.WriteLogInfo("+ Start Create new transaction from Queue...");

                    // The new transaction is keyed on the calling computer, so iComputerID is
                    // passed both as the printing source and as the transaction's ComputerID, and
                    // iCompID carries that key through every later step.
                    iCompID = iComputerID;
                    iTransID = CreateNewOrderTransactionFromQueue(conn, dbFunc, iShopID, iStaffID,
                                    iComputerID, iTableID, iQueueID, szCustomerName, iCustQty, iCompID);

                    LogInfo.WriteLogInfo("+ End Create new transaction from Queue");

                    // Only a positive new ID is written back; otherwise the queue row keeps its
                    // status and zero link while the steps below still run.
                    if (iTransID > 0)
                    {
                        szSQL = "UPDATE QueueCustomerFront SET TransactionID={2}, ComputerID={3}, QueueStatusID=2, CheckInDateTime={4} WHERE QueueID={0} AND ShopID={1}";
                        szSQL2 = String.Format(szSQL, iQueueID, iShopID, iTransID, iCompID, POSFuncLib.FormatDateTime(DateTime.Now));
                        dbFunc.sqlExecute(szSQL2, conn);
                    }
                }
                else
                {
                    LogInfo.WriteLogInfo("+ Start Update transaction from Queue");

                    // The existing transaction keeps the ComputerID stored on the queue row, while
                    // iComputerID only names the requesting terminal.
                    UpdateOrderTransactionFromQueue(conn, dbFunc, iComputerID, iShopID, iStaffID, iTransID, iCompID, iTableID);

                    szSQL = "UPDATE QueueCustomerFront SET QueueStatusID=2, CheckInDateTime={2} WHERE QueueID={0} AND ShopID={1}";
                    szSQL2 = String.Format(szSQL, iQueueID, iShopID, POSFuncLib.FormatDateTime(DateTime.Now));
                    dbFunc.sqlExecute(szSQL2, conn);
                }

                // update HasOrder
                int iHasOrder = 0;
                // HasOrder becomes 1 when the transaction has any OrderDetailFront row and 0
                // otherwise, so a freshly created transaction gets 0 and one with two pre-ordered
                // dishes gets 1.
                szSQL2 = "Select * From OrderDetailFront Where TransactionID = " + iTransID + " AND ComputerID = " + iCompID;
                DataTable dt = dbFunc.List(szSQL2, conn);
                if (dt.Rows.Count != 0)
                {
                    iHasOrder = 1;
                }
                else
                {
                    iHasOrder = 0;
                }
                szSQL2 = "Update OrderTransactionFront Set HasOrder = " + iHasOrder + " Where TransactionID = " + iTransID + " AND ComputerID = " + iCompID;
                dbFunc.sqlExecute(szSQL2, conn);

                // Remove and insert queue customer
                LogInfo.WriteLogInfo("+ Queue - remove and insert queue customer.");
                // The archive copy is refreshed in three steps whose order matters: an old archive
                // row for the ID is deleted so the copy does not duplicate it, the front row is
                // copied with SELECT *, which needs both tables to share one column layout, and
                // only then is the front row removed. The copy already carries status 2 and the
                // transaction link set above.
                szSQL = "DELETE FROM QueueCustomer WHERE QueueID={0} AND ShopID={1}";
                szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "INSERT INTO QueueCustomer (SELECT * FROM QueueCustomerFront WHERE QueueID={0} AND ShopID={1})";
                szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "DELETE FROM QueueCustomerFront WHERE QueueID={0} AND ShopID={1}";
                szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                dbFunc.sqlExecute(szSQL2, conn);

                // Print to kitchen
                String printStatus = "";
                LogInfo.WriteLogInfo("+ Queue Print to kitchen.");
                // Kitchen printing is switched per computer; 1 sends the transaction to the print
                // manager as the calling computer.
                int iPrintToKitchen = ClassLibPOS.GetPrintToKitchen(conn, dbFunc, iComputerID);
                if (iPrintToKitchen == 1)
                {
                    LogInfo.WriteLogInfo("+ Queue - Send to Print Manager");
                    if (!ClassLibPOS.SendToPrintManager(iComputerID, iTableID, iTransID, iCompID, iStaffID, ref printStatus))
                        LogInfo.WriteLogInfo("- Error Printing : " + printStatus);
                }

                // Send to KDS
                DateTime dtSaleDate = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
                int iHasCheckerSystem = 0;
                szSQL = "SELECT * FROM ProductLevel WHERE ProductLevelID=" + iShopID;
                dtbSql = dbFunc.List(szSQL, conn);
                // A HasCheckerSystem value of 3 routes the order to every KDS address recorded for
                // this computer on the sale date; rows with a null address are skipped and
                // afterwards deleted for all computers.
                iHasCheckerSystem = int.Parse(dtbSql.Rows[0]["HasCheckerSystem"].ToString());
                if (iHasCheckerSystem == 3)
                {
                    LogInfo.WriteLogInfo("+ Start Queue - Refresh Display Data");

                    szSQL = "SELECT IPAddress FROM Kds_RefreshDisplayData WHERE RefreshFromComputerID={0} AND DATE(InsertDate)={1}";
                    String szSQL3 = string.Format(szSQL, iComputerID, POSFuncLib.FormatDate(dtSaleDate));
                    LogInfo.WriteLogInfo(szSQL3);
                    DataTable dtbSql2 = dbFunc.List(szSQL3, conn);
                    for (int i = 0; i < dtbSql2.Rows.Count; i++)
                    {
                        if (dtbSql2.Rows[i][0] != DBNull.Value)
                        {
                            string szIPForKDS = dtbSql2.Rows[i][0].ToString();
                            LogInfo.WriteLogInfo("+ Send KDS to : " + szIPForKDS);

                            if (!ClassLibPOS.SendPrintToKDS(iTableID, iShopID, iComputerID, iStaffID, iTransID, iCompID, szIPForKDS, ref printStatus))
                            {
                                // The KDS error text is kept only for the log; the method still
                                // returns true.
                                PrintErrResult = printStatus;
                                LogInfo.WriteLogInfo("- Error!...Send print to KDS : " + PrintErrResult);
                            }
                        }
                    }
                    szSQL3 = "DELETE FROM Kds_RefreshDisplayData WHERE IPAddress IS NULL";
                    dbFunc.sqlExecute(szSQL3, conn);
                }

                LogInfo.WriteLogInfo("+ Start - Send Message to All Queue Display");
                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                LogInfo.WriteLogInfo("+ Start Queue - Close Database");
                dbFunc.CloseConnection(conn);
                conn.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...CheckInTableFromQueueID\r\n" + ex);
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the display name from the front-table row, so group 3 index 12 gives "C12";
        /// returns "" once the row has been archived and deleted, so callers must ask before
        /// check-in removes it.
        /// </summary>
        private static String GetQueueName(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iQueueID)
        {
            String szSQL = "SELECT * FROM QueueCustomerFront WHERE ShopID={0} AND QueueID={1}";
            String szSQL2 = String.Format(szSQL, iShopID, iQueueID);
            DataTable dtbSql = dbFunc.List(szSQL2, conn);
            if (dtbSql.Rows.Count == 0)
                return "";

            return ClassLibTableQueue.szListGroupPrefix[int.Parse(dtbSql.Rows[0]["QueueGroupID"].ToString())] + dtbSql.Rows[0]["QueueIndex"];
        }

        /// <summary>
        /// Opens a new order transaction for a queue entry on computer iCompID with status
        /// NotComplete, sale mode Normal, HasOrder 0, TransactionName set to the customer name and
        /// QueueName to the entry's display name. It also sets the table's Status to 1, upserts
        /// TableNoForOrder, sends to the kitchen printer and KDS when enabled for iFromComputerID,
        /// and notifies displays. Exceptions propagate to the caller.
        /// </summary>
        private static int CreateNewOrderTransactionFromQueue(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iStaffID, int iFromComputerID, int iTableID, int iQueueID, String szCustomerName, int iCustQty, int iCompID)
        {
            DateTime dtCur = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);

            // A computer whose highest TransactionID is 250 gets 251; every lookup in this class
            // pairs TransactionID with ComputerID, so two computers can hold the same number.
            int iTransID = ClassLibPOS.GetMaxTransactionID(conn, dbFunc, iCompID);
            iTransID++;

            String szSQL = @"INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, OpenStaffID, 
                                    NoCustomer, SaleDate, ShopID, SaleMode, TransactionStatusID, TableID, 
                                    HasOrder, TransactionName, QueueName, TransactionNote) VALUES
                                ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, '{11}', '{12}', '{13}')";
            // The customer name is escaped for its quoted slot, the queue name is a prefix letter
            // plus digits and is inserted as is, and TransactionNote is empty.
            String szSQL2 = String.Format(szSQL, iTransID, iCompID, POSFuncLib.FormatDateTime(DateTime.Now), iStaffID, iCustQty,
                                POSFuncLib.FormatDate(dtCur), iShopID, (int)POSData_ModuleProgram.SaleMode.Normal, (int)POSData_ModuleProgram.TransactionStatus.NotComplete,
                                iTableID, 0, MySqlHelper.EscapeString(szCustomerName), GetQueueName(conn, dbFunc, iShopID, iQueueID), "");
            LogInfo.WriteLogInfo("+ New Table Order Transaction (Queue) : " + szSQL2);
            dbFunc.sqlExecute(szSQL2, conn);

            // Status 1 on TableNo is the same value UpdateOrderTransactionFromQueue and the
            // SetTableID methods write when a table takes a transaction.
            szSQL = "UPDATE TableNo SET Status=1 WHERE TableID={0}";
            szSQL2 = String.Format(szSQL, iTableID);
            LogInfo.WriteLogInfo("Update Table Status : " + szSQL2);
            dbFunc.sqlExecute(szSQL2, conn);

            // If a TableNoForOrder row for this pair already exists it is updated instead of
            // inserted again.
            szSQL = "SELECT * FROM TableNoForOrder WHERE TransactionID={0} AND ComputerID={1}";
            szSQL2 = String.Format(szSQL, iTransID, iCompID);
            DataTable dtbSql = dbFunc.List(szSQL2, conn);
            if (dtbSql.Rows.Count == 0)
            {
                szSQL = "INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo, HistoryTrack) VALUES ({0}, {1}, {2}, {3})";
                szSQL2 = String.Format(szSQL, iTransID, iCompID, iTableID, 0);
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);
            }
            else
            {
                szSQL = "UPDATE TableNoForOrder SET TableNo={2} WHERE TransactionID={0} AND ComputerID={1}";
                szSQL2 = String.Format(szSQL, iTransID, iCompID, iTableID);
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);
            }

            String printStatus = "";
            String PrintErrResult = "";
            int iHasCheckerSystem = 0;

            szSQL = "SELECT * FROM ProductLevel WHERE ProductLevelID=" + iShopID;
            dtbSql = dbFunc.List(szSQL, conn);
            // The shop row must exist; Rows[0] throws otherwise and the exception reaches the
            // caller.
            iHasCheckerSystem = int.Parse(dtbSql.Rows[0]["HasCheckerSystem"].ToString());

            int iPrintToKitchen = ClassLibPOS.GetPrintToKitchen(conn, dbFunc, iFromComputerID);
            if (iPrintToKitchen == 1)
            {
                if (!ClassLibPOS.SendToPrintManager(iFromComputerID, iTableID, iTransID, iCompID, iStaffID, ref printStatus))
                {
                    PrintErrResult = printStatus;
                    LogInfo.WriteLogInfo("- Error!...SendToPrintManager : " + PrintErrResult);
                }
            }

            // Same KDS flow as the check-in method: addresses registered by iFromComputerID for
            // the sale date, null addresses skipped, then all null-address rows deleted.
            if (iHasCheckerSystem == 3)
            {
                szSQL = "SELECT IPAddress FROM Kds_RefreshDisplayData WHERE RefreshFromComputerID={0} AND DATE(InsertDate)={1}";
                szSQL2 = string.Format(szSQL, iFromComputerID, POSFuncLib.FormatDate(dtCur));
                LogInfo.WriteLogInfo(szSQL2);
                DataTable dtbSql2 = dbFunc.List(szSQL2, conn);
                for (int i = 0; i < dtbSql2.Rows.Count; i++)
                {
                    if (dtbSql2.Rows[i][0] != DBNull.Value)
                    {
                        string szIPForKDS = dtbSql2.Rows[i][0].ToString();
                        LogInfo.WriteLogInfo("+ Send KDS to : " + szIPForKDS);

                        if (!ClassLibPOS.SendPrintToKDS(iTableID, iShopID, iFromComputerID, iStaffID, iTransID, iCompID, szIPForKDS, ref printStatus))
                        {
                            PrintErrResult = printStatus;
                            LogInfo.WriteLogInfo("- Error!...Send print to KDS : " + PrintErrResult);
                        }
                    }
                }
                szSQL2 = "DELETE FROM Kds_RefreshDisplayData WHERE IPAddress IS NULL";
                dbFunc.sqlExecute(szSQL2, conn);
            }

            ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

            return iTransID;
        }

        /// <summary>
        /// Moves an existing pre-order transaction to the table and marks the table occupied.
        /// Always returns true; failures surface as exceptions to the caller.
        /// </summary>
        private static bool UpdateOrderTransactionFromQueue(MySqlConnection conn, CDBUtil dbFunc, int iFromComputerID, int iShopID, int iStaffID, int iTransID, int iCompID, int iTableID)
        {
            // Only TableID changes; status, staff and names of the transaction stay as they were.
            String szSQL = "UPDATE OrderTransactionFront SET TableID={2} WHERE TransactionID={0} AND ComputerID={1}";
            String szSQL2 = String.Format(szSQL, iTransID, iCompID, iTableID);
            dbFunc.sqlExecute(szSQL2, conn);

            szSQL = "UPDATE TableNo SET Status=1 WHERE TableID={0}";
            szSQL2 = String.Format(szSQL, iTableID);
            LogInfo.WriteLogInfo(szSQL2);
            dbFunc.sqlExecute(szSQL2, conn);

            // Same upsert as the create path, so a pre-order transaction without a table row gets
            // one with HistoryTrack 0.
            szSQL = "SELECT * FROM TableNoForOrder WHERE TransactionID={0} AND ComputerID={1}";
            szSQL2 = String.Format(szSQL, iTransID, iCompID);
            DataTable dtbSql = dbFunc.List(szSQL2, conn);
            if (dtbSql.Rows.Count == 0)
            {
                szSQL = "INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo, HistoryTrack) VALUES ({0}, {1}, {2}, {3})";
                szSQL2 = String.Format(szSQL, iTransID, iCompID, iTableID, 0);
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);
            }
            else
            {
                szSQL = "UPDATE TableNoForOrder SET TableNo={2} WHERE TransactionID={0} AND ComputerID={1}";
                szSQL2 = String.Format(szSQL, iTransID, iCompID, iTableID);
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);
            }

            // The caller, CheckInTableFromQueueID, sends the order to the kitchen and KDS.
            ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

            return true;
        }

        public static bool TakeOrderListFromQueue(int iShopID, int iQueueID)
        {
            return true;
        }

        /// <summary>
        /// Re-announces an entry by slip code by stamping UpdateDateTime only, with no status
        /// change, no date filter and no signage message; the stamp makes a waiting entry eligible
        /// for its group's current slot in the display fill. Returns true even when no row matches.
        /// </summary>
        public static bool CallQueueFromRefCode(int iShopID, String szRefCode)
        {
            LogInfo.WriteLogInfo("+ CallQueueFromRefCode : iShopID=" + iShopID + ", szRefCode=" + szRefCode);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                String szSQL = "UPDATE QueueCustomerFront SET UpdateDateTime={2} WHERE QueueNote='{0}' AND ShopID={1}";
                String szSQL2 = String.Format(szSQL, MySqlHelper.EscapeString(szRefCode), iShopID, POSFuncLib.FormatDateTime(DateTime.Now));
                dbFunc.sqlExecute(szSQL2, conn);

                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...CallQueueFromRefCode\r\n" + ex);
                dbFunc.CloseConnection(conn);
                conn.Close();

                return false;
            }
        }


        /// <summary>
        /// Moves the entry's linked transaction to iTableID, sets the table's Status to 1, points
        /// the existing TableNoForOrder row at it and prints to the kitchen; the queue row itself
        /// is left unchanged. False means no entry or an exception. The print call runs as the
        /// transaction's own computer and passes the literal 2 in the staff position.
        /// </summary>
        public static bool SetTableIDFromQueueID(int iShopID, int iQueueID, int iTableID)
        {
            LogInfo.WriteLogInfo("+ SetTableIDFromQueueID : iShopID=" + iShopID + ", iQueueID=" + iQueueID + ", iTableID=" + iTableID);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                String szSQL = "SELECT * FROM QueueCustomerFront WHERE QueueID={0} AND ShopID={1}";
                String szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                DataTable dtbSql = dbFunc.List(szSQL2, conn);
                if (dtbSql.Rows.Count == 0)
                {
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }
                int iTransID = int.Parse(dtbSql.Rows[0]["TransactionID"].ToString());
                int iQueueComputerID = int.Parse(dtbSql.Rows[0]["ComputerID"].ToString());

                // Update TransactionFront Table and Status
                szSQL = "UPDATE OrderTransactionFront SET TableID={0} WHERE TransactionID={1} AND ComputerID={2}";
                szSQL2 = String.Format(szSQL, iTableID, iTransID, iQueueComputerID);
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "UPDATE TableNo SET Status=1 WHERE TableID={0}";
                szSQL2 = String.Format(szSQL, iTableID);
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);

                // Only updates; if no TableNoForOrder row exists for the pair nothing is written,
                // unlike the check-in path, which inserts one.
                szSQL = "UPDATE TableNoForOrder SET TableNo={2} WHERE TransactionID={0} AND ComputerID={1}";
                szSQL2 = String.Format(szSQL, iTransID, iQueueComputerID, iTableID);
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);

                // Print order to kitchen
                String printStatus = "";
                if (!ClassLibPOS.SendToPrintManager(iQueueComputerID, iTableID, iTransID, iQueueComputerID, 2, ref printStatus))
                    LogInfo.WriteLogInfo("- Error Printer : " + printStatus);

                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error SetTableIDFromQueueID : " + ex.Message);
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// Seats by slip code through the transaction rather than the queue: the order transaction
        /// whose TransactionNote equals the code on the current sale date gets the table, the
        /// table's Status becomes 1, TableNoForOrder is repointed and the kitchen is printed.
        /// GetCurrentSaleDate runs before the try, so an exception from it is not caught here.
        /// </summary>
        public static bool SetTableIDFromRefQueueCode(int iShopID, String szRefCode, int iTableID)
        {
            LogInfo.WriteLogInfo("+ SetTableIDFromRefQueueCode : iShopID=" + iShopID + ", szRefCode=" + szRefCode + ", iTableID=" + iTableID);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            DateTime dtCur = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
            if (dtCur == System.DateTime.MinValue)
            {
                LogInfo.WriteLogInfo("- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)");
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }

            try
            {
                // Update TransactionFront Table and Status
                String szSQL = "UPDATE OrderTransactionFront SET TableID={0} WHERE TransactionNote='{1}' AND SaleDate={2}";
                String szSQL2 = String.Format(szSQL, iTableID, MySqlHelper.EscapeString(szRefCode ?? ""), POSFuncLib.FormatDate(dtCur));
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "SELECT * FROM OrderTransactionFront WHERE TransactionNote='{0}' AND SaleDate={1}";
                szSQL2 = String.Format(szSQL, MySqlHelper.EscapeString(szRefCode ?? ""), POSFuncLib.FormatDate(dtCur));
                LogInfo.WriteLogInfo(szSQL2);
                DataTable dtbSql = dbFunc.List(szSQL2, conn);
                // With no matching transaction Rows[0] throws and the method returns false, after
                // the first UPDATE has already run and matched nothing.
                int iTransID = int.Parse(dtbSql.Rows[0]["TransactionID"].ToString());
                int iQueueComputerID = int.Parse(dtbSql.Rows[0]["ComputerID"].ToString());

                szSQL = "UPDATE TableNo SET Status=1 WHERE TableID={0}";
                szSQL2 = String.Format(szSQL, iTableID);
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "UPDATE TableNoForOrder SET TableNo={2} WHERE TransactionID={0} AND ComputerID={1}";
                szSQL2 = String.Format(szSQL, iTransID, iQueueComputerID, iTableID);
                LogInfo.WriteLogInfo(szSQL2);
                dbFunc.sqlExecute(szSQL2, conn);

                // Print order to kitchen
                String printStatus = "";
                if (!ClassLibPOS.SendToPrintManager(iQueueComputerID, iTableID, iTransID, iQueueComputerID, 2, ref printStatus))
                    LogInfo.WriteLogInfo("- Error Printing : " + printStatus);

                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error SetTableIDFromRefQueueCode : " + ex.Message);
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// Detaches any pre-order transaction by zeroing TransactionID and ComputerID on the entry;
        /// the transaction rows themselves are untouched, and a later check-in then creates a new
        /// transaction. Returns true even when no row matched.
        /// </summary>
        public static bool ClearPreOrderListQueue(int iShopID, int iQueueID, int iComputerID, int iStaffID)
        {
            LogInfo.WriteLogInfo("+ ClearPreOrderListQueue : iShopID=" + iShopID + ", iQueueID=" + iQueueID + ", iComputerID=" + iComputerID + ", iStaffID=" + iStaffID);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                String szSQL = "UPDATE QueueCustomerFront SET TransactionID=0, ComputerID=0 WHERE QueueID={0} AND ShopID={1}";
                String szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                dbFunc.sqlExecute(szSQL2, conn);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error ClearPreOrderListQueue : " + ex.Message);
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// Returns the items of the entry's linked pre-order transaction. A missing entry gives
        /// null with "Not found transaction queue" in szResult; an unlinked entry looks up
        /// TransactionID 0 with ComputerID 0.
        /// </summary>
        public static List<POSData_OrderItemInfo> GetPreOrderListOfQueueID(int iShopID, int iQueueID, int iComputerID, int iStaffID, ref String szResult)
        {
            LogInfo.WriteLogInfo("+ GetPreOrderListQueue : iShopID=" + iShopID + ", iQueueID=" + iQueueID + ", iComputerID=" + iComputerID + ", iStaffID=" + iStaffID);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                String szSQL = "SELECT * FROM QueueCustomerFront WHERE QueueID={0} AND ShopID={1}";
                String szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                DataTable dtbSql = dbFunc.List(szSQL2, conn);
                if (dtbSql.Rows.Count == 0)
                {
                    szResult = "Not found transaction queue";
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return null;
                }

                int iTransID = int.Parse(dtbSql.Rows[0]["TransactionID"].ToString());
                int iCompID = int.Parse(dtbSql.Rows[0]["ComputerID"].ToString());

                List<POSData_OrderItemInfo> listResult = GetOrderDetailFromTransaction(conn, dbFunc, iTransID, iCompID, iShopID, ref szResult);
                dbFunc.CloseConnection(conn);
                conn.Close();

                return listResult;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error ClearPreOrderListQueue : " + ex.Message);
                dbFunc.CloseConnection(conn);
                conn.Close();
                return null;
            }
        }

        /// <summary>
        /// Reads a transaction's order lines with their comments. Null plus a message comes back
        /// when no sale date is open or a query throws; an empty list when the transaction header
        /// is missing or has no qualifying lines. Each line costs two more queries, one for
        /// comments without price and one for priced comments, whose results are appended in that
        /// order.
        /// </summary>
        private static List<POSData_OrderItemInfo> GetOrderDetailFromTransaction(MySqlConnection conn, CDBUtil dbFunc, int iTransID, int iCompID, int iShopID, ref String szResult
)
        {
            DateTime dtCur = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
            if (dtCur == System.DateTime.MinValue)
            {
                String szErrorText = "- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)";
                LogInfo.WriteLogInfo(szErrorText);

                szResult = szErrorText;
                return null;
            }

            List<POSData_OrderItemInfo> listResult = new List<POSData_OrderItemInfo>();

            try
            {
                String szSQL = "SELECT * FROM OrderTransactionFront WHERE TransactionID={0} AND ComputerID={1}";
                String szSQL2 = String.Format(szSQL, iTransID, iCompID);
                LogInfo.WriteLogInfo(szSQL2);
                DataTable dtbSql = dbFunc.List(szSQL2, conn);

                if (dtbSql.Rows.Count > 0)
                {
                    // not include dessert (ProductSetType=10)
                    szSQL = "SELECT * FROM OrderDetailFront A JOIN Products B ON A.ProductID=B.ProductID JOIN MenuItem C ON B.ProductID=C.ProductID " +
                             "WHERE A.TransactionID={0} AND A.ComputerID={1} AND A.ProductSetType< 10 ORDER BY A.OrderDetailID";
                    szSQL2 = String.Format(szSQL, iTransID, iCompID);
                    LogInfo.WriteLogInfo(szSQL2);
                    DataTable dtbSql2 = dbFunc.List(szSQL2, conn);

                    for (int i = 0; i < dtbSql2.Rows.Count; i++)
                    {
                        POSData_OrderItemInfo xOrderItemInfo = new POSData_OrderItemInfo();
                        xOrderItemInfo.iProductID = int.Parse(dtbSql2.Rows[i]["ProductID"].ToString());
                        xOrderItemInfo.fProductQty = decimal.Parse(dtbSql2.Rows[i]["Amount"].ToString());
                        xOrderItemInfo.fProductPrice = decimal.Parse(dtbSql2.Rows[i]["Price"].ToString());
                        // The discount is reported as 0 whatever is stored; only quantity, price
                        // and comment text are carried over from the line.
                        xOrderItemInfo.fDiscountPrice = 0;
                        xOrderItemInfo.szOrderComment = (dtbSql2.Rows[i]["Comment"] == System.DBNull.Value) ? "" : dtbSql2.Rows[i]["Comment"].ToString();
                        int iOrderDetailID = int.Parse(dtbSql2.Rows[i]["OrderDetailID"].ToString());

                        // Comment (w/o Price)
                        szSQL = "SELECT * FROM OrderCommentLinkFront WHERE TransactionID={0} AND ComputerID={1} AND CommentForOrderID={2}";
                        szSQL2 = String.Format(szSQL, iTransID, iCompID, iOrderDetailID);
                        LogInfo.WriteLogInfo(szSQL2);
                        DataTable dtbSql3 = dbFunc.List(szSQL2, conn);
                        List<POSData_CommentInfo> listCommentInfo = new List<POSData_CommentInfo>();
                        for (int j = 0; j < dtbSql3.Rows.Count; j++)
                        {
                            POSData_CommentInfo xCommentInfo = new POSData_CommentInfo();
                            // The comment's ID comes from the ProductID column of the link row,
                            // and unpriced comments report price 0.
                            xCommentInfo.iCommentID = int.Parse(dtbSql3.Rows[j]["ProductID"].ToString());
                            xCommentInfo.fCommentQty = decimal.Parse(dtbSql3.Rows[j]["Amount"].ToString());
                            xCommentInfo.fCommentPrice = 0;
                            xCommentInfo.fDiscountPrice = 0;
                            listCommentInfo.Add(xCommentInfo);
                        }

                        // Comment (w/ Price)
                        szSQL = "SELECT * FROM OrderCommentWithPriceDetail WHERE TransactionID={0} AND ComputerID={1} AND OrderLinkID={2}";
                        szSQL2 = String.Format(szSQL, iTransID, iCompID, iOrderDetailID);
                        LogInfo.WriteLogInfo(szSQL2);
                        dtbSql3 = dbFunc.List(szSQL2, conn);
                        for (int j = 0; j < dtbSql3.Rows.Count; j++)
                        {
                            POSData_CommentInfo xCommentInfo = new POSData_CommentInfo();
                            xCommentInfo.iCommentID = int.Parse(dtbSql3.Rows[j]["ProductID"].ToString());
                            xCommentInfo.fCommentQty = decimal.Parse(dtbSql3.Rows[j]["Amount"].ToString());
                            // Priced comments carry their Price column and join the same list
                            // after the unpriced ones.
                            xCommentInfo.fCommentPrice = decimal.Parse(dtbSql3.Rows[j]["Price"].ToString());
                            xCommentInfo.fDiscountPrice = 0;
                            listCommentInfo.Add(xCommentInfo);
                        }
                        LogInfo.WriteLogInfo("+ Add Comment to OrderDetail");
                        xOrderItemInfo.xListCommentInfo = listCommentInfo;

                        LogInfo.WriteLogInfo(xOrderItemInfo.ToString());
                        listResult.Add(xOrderItemInfo);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error GetOrderTransactionFromTransaction : " + ex);
                szResult = ex.ToString();
                return null;
            }

            return listResult;
        }

        #endregion

        #region Fastfood Integration

        /// <summary>
        /// Forwards every argument unchanged to CheckInQueueFromFastFoodNo.
        /// </summary>
        public static bool CheckInQueueFromFastFoodWithTableID(int iShopID, int iQueueID, String szFastFoodNo, int iComputerID, int iStaffID, int iMemberID, int iTableID, ref String szTxtError)
        {
            return CheckInQueueFromFastFoodNo(iShopID, iQueueID, szFastFoodNo, iComputerID, iStaffID, iMemberID, iTableID, ref szTxtError);
        }

        /// <summary>
        /// Checks a queue entry in from the fast-food flow: it creates an order transaction on
        /// iComputerID when none is linked, or updates the linked one, writes the table and names,
        /// links it and sets status 2, then archives the entry like CheckInTableFromQueueID. Unlike
        /// that method it does not touch TableNo or TableNoForOrder, set HasOrder, or print. False
        /// comes with a message in szTxtError.
        /// </summary>
        public static bool CheckInQueueFromFastFoodNo(int iShopID, int iQueueID, String szFastFoodNo, int iComputerID, int iStaffID, int iMemberID, int iTableID, ref String szTxtError)
        {
            LogInfo.WriteLogInfo("+ WSiQueue_JSON_CheckInQueueFromFastFoodNo : iShopID=" + iShopID + ", iQueueID=" + iQueueID + ", szFastFoodNo="
                        + szFastFoodNo + ", iComputerID=" + iComputerID + ", iStaffID=" + iStaffID);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();

            try
            {
                DateTime dtCur = ClassLibPOS.GetCurrentSaleDate(conn, dbFunc, iShopID);
                if (dtCur == System.DateTime.MinValue)
                {
                    LogInfo.WriteLogInfo("- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)");
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    szTxtError = "- Error!...Not found current sale date. (Shop is end day already / Shop is not opening now.)";
                    return false;
                }

                String szSQL = "SELECT * FROM QueueCustomerFront WHERE QueueID={0} AND ShopID={1}";
                String szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                DataTable dtbSql = dbFunc.List(szSQL2, conn);
                if (dtbSql.Rows.Count == 0)
                {
                    LogInfo.WriteLogInfo("- Error!...Not found QueueID=" + iQueueID);
                    szTxtError = "Not found QueueID=" + iQueueID;
                    dbFunc.CloseConnection(conn);
                    conn.Close();
                    return false;
                }

                int iTransID = int.Parse(dtbSql.Rows[0]["TransactionID"].ToString());
                int iCompID = int.Parse(dtbSql.Rows[0]["ComputerID"].ToString());
                int iCustQty = int.Parse(dtbSql.Rows[0]["NoOfCustomer"].ToString());
                String szCustomerName = (dtbSql.Rows[0]["CustomerName"] == System.DBNull.Value) ? "" : dtbSql.Rows[0]["CustomerName"].ToString();

                if (iTransID == 0)
                {
                    // New IDs follow the same rule as the queue path, the computer's maximum plus
                    // one, keyed on iComputerID.
                    iTransID = ClassLibPOS.GetMaxTransactionID(conn, dbFunc, iComputerID);
                    iTransID++;
                    iCompID = iComputerID;

                    szSQL = "INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, OpenStaffID, MemberDiscountID, " +
                            "NoCustomer, SaleDate, ShopID, SaleMode, TransactionStatusID, QueueName, TransactionName, TransactionNote, TableID) VALUES " +
                            "({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, '{10}', '{11}', '{12}', {13})";
                    // In the new row QueueName and TransactionNote receive the escaped customer
                    // name while TransactionName receives the display name such as "A3"; iMemberID
                    // goes into MemberDiscountID.
                    szSQL2 = String.Format(szSQL, iTransID, iCompID, POSFuncLib.FormatDateTime(DateTime.Now), iStaffID, iMemberID, iCustQty,
                                POSFuncLib.FormatDate(dtCur), iShopID, (int)POSData_ModuleProgram.SaleMode.Normal, (int)POSData_ModuleProgram.TransactionStatus.NotComplete,
                                MySqlHelper.EscapeString(szCustomerName), GetQueueName(conn, dbFunc, iShopID, iQueueID), MySqlHelper.EscapeString(szCustomerName), iTableID);
                    LogInfo.WriteLogInfo(szSQL2);
                    dbFunc.sqlExecute(szSQL2, conn);
                }
                else
                {
                    // An existing transaction gets status 1, the customer name in all three name
                    // columns and the new table; its ComputerID stays as linked.
                    szSQL = "UPDATE OrderTransactionFront SET TransactionStatusID=1, QueueName='{2}', TransactionName='{2}', TransactionNote='{2}', TableID={3} WHERE TransactionID={0} AND ComputerID={1}";
                    szSQL2 = String.Format(szSQL, iTransID, iCompID, MySqlHelper.EscapeString(szCustomerName), iTableID);
                    LogInfo.WriteLogInfo(szSQL2);
                    dbFunc.sqlExecute(szSQL2, conn);
                }

                // The link and status 2 are written before the copy, so the archived row records
                // them.
                szSQL = "UPDATE QueueCustomerFront SET TransactionID={2}, ComputerID={3}, QueueStatusID=2, CheckInDateTime={4} WHERE QueueID={0} AND ShopID={1}";
                szSQL2 = String.Format(szSQL, iQueueID, iShopID, iTransID, iCompID, POSFuncLib.FormatDateTime(DateTime.Now));
                dbFunc.sqlExecute(szSQL2, conn);

                // Remove and insert queue customer
                szSQL = "SELECT * FROM QueueCustomer WHERE QueueID={0} AND ShopID={1}";
                szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                dtbSql = dbFunc.List(szSQL2, conn);
                // Any old archive row for the ID is removed first, so the archive ends with the
                // freshly copied row.
                if (dtbSql.Rows.Count > 0)
                {
                    szSQL = "DELETE FROM QueueCustomer WHERE QueueID={0} AND ShopID={1}";
                    szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                    dbFunc.sqlExecute(szSQL2, conn);
                }

                szSQL = "INSERT INTO QueueCustomer (SELECT * FROM QueueCustomerFront WHERE QueueID={0} AND ShopID={1})";
                szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                dbFunc.sqlExecute(szSQL2, conn);

                szSQL = "DELETE FROM QueueCustomerFront WHERE QueueID={0} AND ShopID={1}";
                szSQL2 = String.Format(szSQL, iQueueID, iShopID);
                dbFunc.sqlExecute(szSQL2, conn);

                ClassLibPOS.SendMessageToAllQueueDisplay(conn, dbFunc, iShopID);

                dbFunc.CloseConnection(conn);
                conn.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!...CheckInQueueFromFastFoodNo\r\n" + ex);
                szTxtError = ex.ToString();
                dbFunc.CloseConnection(conn);
                conn.Close();
                return false;
            }
        }
        
        #endregion
    }
}
