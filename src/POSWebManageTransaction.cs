/*
 * Serves the table-service web methods of a POS over one MySQL connection that the caller opens
 * and keeps: tables and their bills, promotion discounts, combining, splitting and closing tables,
 * members, printing and payment. A table leads to its bill, a pair of TransactionID and
 * ComputerID, through GetOpenTransactionIDComputerIDFromTableID. GetTransactionDetail reads that
 * bill from the front tables and computes its totals, and the discount, summary, print and payment
 * methods all go through it. The methods share no state in memory, only rows:
 * OrderTransactionFront with its line and discount tables, TableNoForOrder with its HistoryTrack,
 * TableNo.Status and JobOrderSummary groups. Some calls need an order: ApplyPromotionDiscounts
 * writes before the bill is read, a print group is retrieved before it is marked printed, and a
 * paid table waits for WSiOrder_JSON_ClosePaidTable.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;
using POSTypeClass;
using WebService_mPOS;

namespace WebManageTransaction
{
    /// <summary>
    /// Table and bill work that several web methods share. Every method takes the caller's open
    /// connection, answers 0 (or true) on success and puts the reason of a failure in the message.
    /// </summary>
    public static class POSWebManageTransaction
    {
        /// <summary>
        /// The shop's tables whose status is in statusList, in one zone or, for a zone ID of 0 or
        /// less, in all zones. A table that is not free also reports the bill it holds: the one its
        /// latest TableNoForOrder row points at, with its open time and number of customers.
        /// </summary>
        public static int GetTableList(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            ref List<Data_TableDetail> list, int iZoneID, TableStatus[] statusList, ref string szMessage)
        {
            try
            {
                // Each status gets its own placeholder, so the IN list is built beside its
                // parameters: statuses with values 1 and 3 give "@status0,@status1" with 1 and 3
                // bound to them.
                List<MySqlParameter> listParam = new List<MySqlParameter>();
                listParam.Add(new MySqlParameter("@shopId", iShopID));
                string szStatusList = "";
                for (int i = 0; i < statusList.Length; i++)
                {
                    szStatusList += (i == 0 ? "" : ",") + "@status" + i;
                    listParam.Add(new MySqlParameter("@status" + i, (int)statusList[i]));
                }
                // An empty statusList would leave "IN ()", which MySQL rejects as a syntax error;
                // IN (NULL) matches no row instead, so the method answers 0 with an empty list.
                if (szStatusList == "") szStatusList = "NULL";

                // The derived table ipt keeps the highest InputID of each table in
                // TableNoForOrder, so O is the table's latest link row. T joins only a bill that
                // is not deleted and has status 1 or 2; otherwise its columns come back NULL while
                // the table row stays, since both of those joins are LEFT. Tables of a deleted
                // zone, or of a zone of another shop, drop out through the inner join and the
                // WHERE.
                string szSQL = "SELECT A.TableID, A.TableName, A.ZoneID, B.ZoneName, A.Capacity, A.Status, "
                    + "T.TransactionID, T.ComputerID, T.OpenTime, T.NoCustomer "
                    + "FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID "
                    + "LEFT JOIN (SELECT TableNo, MAX(InputID) AS InputID FROM TableNoForOrder GROUP BY TableNo) ipt ON ipt.TableNo=A.TableID "
                    + "LEFT JOIN TableNoForOrder O ON O.InputID=ipt.InputID "
                    + "LEFT JOIN OrderTransactionFront T ON T.TransactionID=O.TransactionID AND T.ComputerID=O.ComputerID "
                    + "AND T.Deleted=0 AND T.TransactionStatusID IN (1,2) "
                    + "WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID=@shopId AND A.Status IN (" + szStatusList + ") ";
                // A zone ID of 0 or below adds no zone filter and so lists every zone of the shop.
                if (iZoneID > 0)
                {
                    szSQL += "AND A.ZoneID=@zoneId ";
                    listParam.Add(new MySqlParameter("@zoneId", iZoneID));
                }
                // Sorted by zone, then table number, with TableID breaking ties so that the order
                // is the same on every call.
                szSQL += "ORDER BY A.ZoneID, A.TableNumber, A.TableID";

                DataTable dtResult = dbUtil.List(szSQL, conn, listParam.ToArray());
                // The list is new on each call; if a row fails to parse, the exception leaves list
                // holding the rows read before it.
                list = new List<Data_TableDetail>();
                foreach (DataRow dr in dtResult.Rows)
                {
                    Data_TableDetail xTable = new Data_TableDetail();
                    xTable.iTableID = int.Parse(dr["TableID"].ToString());
                    xTable.szTableName = dr["TableName"].ToString();
                    xTable.iZoneID = int.Parse(dr["ZoneID"].ToString());
                    xTable.szZoneName = dr["ZoneName"].ToString();
                    xTable.iCapacity = int.Parse(dr["Capacity"].ToString());
                    xTable.TableStatus = (TableStatus)int.Parse(dr["Status"].ToString());
                    // Bill fields are filled only for a table that is not Available and whose
                    // latest link reaches a live bill; otherwise they keep their defaults.
                    if (xTable.TableStatus != TableStatus.Available && dr["TransactionID"] != DBNull.Value)
                    {
                        xTable.iTransactionID = int.Parse(dr["TransactionID"].ToString());
                        xTable.iComputerID = int.Parse(dr["ComputerID"].ToString());
                        xTable.iNoCustomer = int.Parse(dr["NoCustomer"].ToString());
                        // OpenTime may be NULL in the bill row, and then dTableTime keeps its
                        // default.
                        if (dr["OpenTime"] != DBNull.Value) xTable.dTableTime = Convert.ToDateTime(dr["OpenTime"]);
                    }
                    list.Add(xTable);
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Any failure, in the query or in parsing, is logged with its stack and answered
                // -1 with the exception's message.
                LogInfo.WriteLogInfo("- Error GetTableList : " + ex);
                szMessage = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// The shop's promotions that run on dtSaleDate: table PromotionPriceGroup (deleted and
        /// inactive ones included, with their flags) and table PromotionProductDiscount, the
        /// product discounts of those promotions.
        /// </summary>
        public static bool ExportPromotionDataToDataSet(CDBUtil dbUtil, MySqlConnection conn, DateTime dtSaleDate, int iShopID, ref DataSet ds, ref string szError)
        {
            try
            {
                // The filter compares calendar days: DATE() drops the time, so a promotion whose
                // PriceToDate falls on the sale date at any hour still counts, and a NULL
                // PriceToDate runs without end. Its text needs @shopId and @saleDate, which both
                // queries below bind.
                string szValidOnDate = "P.ProductLevelID=@shopId AND DATE(P.PriceFromDate)<=@saleDate "
                    + "AND (P.PriceToDate IS NULL OR DATE(P.PriceToDate)>=@saleDate)";

                // There is no Activated or Deleted test here, so those flags travel with the rows
                // and the reader of the DataSet has to apply them.
                DataTable dtPriceGroup = dbUtil.List("SELECT P.* FROM PromotionPriceGroup P WHERE " + szValidOnDate + " ORDER BY P.PriceGroupID", conn,
                    new MySqlParameter("@shopId", iShopID), new MySqlParameter("@saleDate", dtSaleDate.Date));
                // The tables are named in the DataSet by these names instead of any default name
                // the query result carries.
                dtPriceGroup.TableName = "PromotionPriceGroup";

                // The join repeats the same filter, so a discount row comes only together with a
                // promotion of the first table; discounts of other shops or of promotions not
                // running on that date are left out.
                DataTable dtProductDiscount = dbUtil.List("SELECT D.* FROM PromotionProductDiscount D "
                    + "JOIN PromotionPriceGroup P ON D.PriceGroupID=P.PriceGroupID WHERE " + szValidOnDate + " ORDER BY D.PriceGroupID, D.ProductID", conn,
                    new MySqlParameter("@shopId", iShopID), new MySqlParameter("@saleDate", dtSaleDate.Date));
                dtProductDiscount.TableName = "PromotionProductDiscount";

                // ds is replaced only after both queries have succeeded, so on a failure the
                // caller's ds is left as it was and the result is false.
                ds = new DataSet("PromotionData");
                ds.Tables.Add(dtPriceGroup);
                ds.Tables.Add(dtProductDiscount);
                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error ExportPromotionDataToDataSet : " + ex);
                szError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The shop's product tables for the sale date: ProductGroup (its own groups and those
        /// linked to it in ProductLevelLinkProductGroup), ProductDept and Products under them, and
        /// ProductPrice with the prices valid on that date. Deleted rows are left out.
        /// </summary>
        public static bool ExportProductDataToDataSet(CDBUtil dbUtil, MySqlConnection conn, DateTime dtSaleDate, int iShopID, ref DataSet ds, ref string szError)
        {
            try
            {
                // Each level is a subquery of the one above: groups of the shop or linked to it,
                // departments of those groups, products of those departments, each level without
                // deleted rows. A product under a deleted department is thus left out even when
                // the product itself is not deleted.
                string szGroups = "SELECT ProductGroupID FROM ProductGroup WHERE Deleted=0 AND (ProductLevelID=@shopId "
                    + "OR ProductGroupID IN (SELECT ProductGroupID FROM ProductLevelLinkProductGroup WHERE ProductLevelID=@shopId))";
                string szDepts = "SELECT ProductDeptID FROM ProductDept WHERE Deleted=0 AND ProductGroupID IN (" + szGroups + ")";
                string szProducts = "SELECT ProductID FROM Products WHERE Deleted=0 AND ProductDeptID IN (" + szDepts + ")";
                // Each row pairs a table name with its query; the loop below reads them in this
                // order, so the DataSet holds ProductGroup, ProductDept, Products and ProductPrice
                // in that order.
                string[,] tables = {
                    { "ProductGroup", "SELECT * FROM ProductGroup WHERE ProductGroupID IN (" + szGroups + ") ORDER BY ProductGroupOrdering, ProductGroupID" },
                    { "ProductDept", "SELECT * FROM ProductDept WHERE ProductDeptID IN (" + szDepts + ") ORDER BY ProductDeptOrdering, ProductDeptID" },
                    { "Products", "SELECT * FROM Products WHERE ProductID IN (" + szProducts + ") ORDER BY ProductOrdering, ProductID" },
                    { "ProductPrice", "SELECT * FROM ProductPrice WHERE ProductID IN (" + szProducts + ") AND FromDate<=@saleDate AND ToDate>=@saleDate ORDER BY ProductID, SaleMode" } };

                // ds is replaced before the loop, so when a later query fails ds keeps the tables
                // read before it and the result is false.
                ds = new DataSet("ProductData");
                for (int i = 0; i < tables.GetLength(0); i++)
                {
                    // Every query is given both parameters, whichever of them its text uses.
                    DataTable dt = dbUtil.List(tables[i, 1], conn, new MySqlParameter("@shopId", iShopID), new MySqlParameter("@saleDate", dtSaleDate.Date));
                    dt.TableName = tables[i, 0];
                    ds.Tables.Add(dt);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error ExportProductDataToDataSet : " + ex);
                szError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Gives the bill the discounts of the shop's promotions running now
        /// (ApplyPromotionDiscounts) and returns the bill.
        /// </summary>
        public static int CalculateTransactionCurrentDiscount(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTransID, int iCompID, ref Data_TransactionDetail trans, ref Data_TableDetail table, ref string szMessage)
        {
            try
            {
                // The three nulls mean every running promotion, no coupon limit and every live
                // line. No transaction is opened, so the discounts are saved before the bill is
                // read back. A failure in the discount step answers -99; the bill read answers its
                // own codes.
                ApplyPromotionDiscounts(dbUtil, conn, dtNow, iShopID, iTransID, iCompID, null, null, null);
                return GetTransactionDetailFromTransactionID(dbUtil, conn, dtNow, iShopID, iComputerID, iStaffID, iTransID, iCompID, ref trans, ref table, ref szMessage);
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error CalculateTransactionCurrentDiscount : " + ex);
                szMessage = ex.Message;
                return -99;
            }
        }

        /// <summary>
        /// The bill as it would be with the given promotions (and coupon counts) applied, for
        /// display: the discounts are written and the bill computed inside a transaction that is
        /// rolled back, so nothing is saved.
        /// </summary>
        public static int AppliedTempDiscountForDisplayTransactionSummary(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iComputerID, int iShopID, int iStaffID,
            int iTransID, int iCompID, int[] iListPromotionID, int[] iListNoOfCoupons, ref Data_TransactionDetail trans, ref Data_TableDetail table, ref string szMessage)
        {
            // START TRANSACTION runs on the caller's connection, so the discount writes below and
            // the bill read after them share it and the read sees the new discounts. In MySQL this
            // statement also commits any transaction already open on that connection, so the
            // caller must not be inside one it means to roll back.
            dbUtil.sqlExecute("START TRANSACTION", conn);
            try
            {
                // The caller passes null when no promotion is chosen.
                if (iListPromotionID == null) iListPromotionID = new int[] { };
                // An empty array becomes IN (NULL) in ApplyPromotionDiscounts, so no discount is
                // written and the bill shows the discounts already saved. Coupon counts pair with
                // promotions by index: IDs {4, 9} with counts {2, 0} limit promotion 4 to two
                // units and leave 9 without a limit.
                ApplyPromotionDiscounts(dbUtil, conn, dtNow, iShopID, iTransID, iCompID, iListPromotionID, iListNoOfCoupons, null);
                return GetTransactionDetailFromTransactionID(dbUtil, conn, dtNow, iShopID, iComputerID, iStaffID, iTransID, iCompID, ref trans, ref table, ref szMessage);
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error AppliedTempDiscountForDisplayTransactionSummary : " + ex);
                szMessage = ex.Message;
                return -99;
            }
            finally
            {
                // The rollback runs in finally, after the return value has been computed, so on
                // success and on failure alike every write made since START TRANSACTION is undone.
                dbUtil.sqlExecute("ROLLBACK", conn);
            }
        }

        /// <summary>
        /// Applies the chosen promotions to the chosen lines of the bill (szListItem holds their
        /// OrderDetailIDs; null for every line) and saves the discounts with it
        /// (ApplyPromotionDiscounts); returns the recomputed bill.
        /// </summary>
        public static int AppliedDiscountForThisTransaction(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iComputerID, int iShopID, int iStaffID,
            int iTransID, int iCompID, int[] iListPromotionID, string[] szListItem, ref Data_TransactionDetail trans, ref Data_TableDetail table, ref string szMessage)
        {
            try
            {
                // The caller passes null when no promotion is chosen.
                if (iListPromotionID == null) iListPromotionID = new int[] { };
                ApplyPromotionDiscounts(dbUtil, conn, dtNow, iShopID, iTransID, iCompID, iListPromotionID, null, szListItem);
                return GetTransactionDetailFromTransactionID(dbUtil, conn, dtNow, iShopID, iComputerID, iStaffID, iTransID, iCompID, ref trans, ref table, ref szMessage);
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error AppliedDiscountForThisTransaction : " + ex);
                szMessage = ex.Message;
                return -99;
            }
        }

        /// <summary>
        /// The shop's promotions running now as discount buttons.
        /// </summary>
        public static int GetDiscountButtonList(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            ref List<Data_DiscountButtonForMobilePOS> list, ref string szMessage)
        {
            // An empty condition lists every running promotion; the bill IDs given as 0 only fill
            // the @transId and @compId parameters that ListDiscountButtons always binds.
            return ListDiscountButtons(dbUtil, conn, dtNow, iShopID, "", 0, 0, ref list, ref szMessage);
        }

        /// <summary>
        /// The shop's promotions running now that give a discount to a live line of the bill
        /// whose product allows one (the product in the line's sale mode, or sale mode 0 for all).
        /// </summary>
        public static int GetDiscountButtonListForTransaction(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTransID, int iCompID, ref List<Data_DiscountButtonForMobilePOS> list, ref string szMessage)
        {
            // EXISTS lists a promotion once however many lines it matches. The line test is the
            // one ApplyPromotionDiscounts uses (a live line, DiscountAllow 1, discount sale mode 0
            // or equal to the line's), so the buttons shown are promotions that would give a
            // discount to at least one line of this bill.
            return ListDiscountButtons(dbUtil, conn, dtNow, iShopID, " AND EXISTS (SELECT 1 FROM PromotionProductDiscount D JOIN OrderDetailFront L ON L.ProductID=D.ProductID "
                + "AND (D.SaleMode=0 OR D.SaleMode=L.SaleMode) WHERE D.PriceGroupID=P.PriceGroupID AND L.TransactionID=@transId AND L.ComputerID=@compId "
                + "AND L.OrderStatusID<3 AND L.DiscountAllow=1)", iTransID, iCompID, ref list, ref szMessage);
        }

        /// <summary>
        /// szCondition is appended right after szPromotionRunning, so it must be empty or start
        /// with " AND". All four parameters are bound on every call. A failure answers -99 with the
        /// message; list is replaced only after the query has returned.
        /// </summary>
        private static int ListDiscountButtons(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, string szCondition, int iTransID, int iCompID,
            ref List<Data_DiscountButtonForMobilePOS> list, ref string szMessage)
        {
            try
            {
                DataTable dt = dbUtil.List("SELECT P.PriceGroupID, P.PromotionCode, P.PromotionName, P.ButtonName FROM PromotionPriceGroup P WHERE " + szPromotionRunning
                    + szCondition + " ORDER BY P.PriceGroupID", conn, new MySqlParameter("@shopId", iShopID), new MySqlParameter("@today", dtNow.Date),
                    new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));
                list = new List<Data_DiscountButtonForMobilePOS>();
                foreach (DataRow dr in dt.Rows)
                {
                    Data_DiscountButtonForMobilePOS xButton = new Data_DiscountButtonForMobilePOS();
                    xButton.iPromotionID = int.Parse(dr["PriceGroupID"].ToString());
                    xButton.szPromotionCode = dr["PromotionCode"].ToString();
                    xButton.szPromotionName = dr["PromotionName"].ToString();
                    xButton.szButtonName = dr["ButtonName"].ToString();
                    list.Add(xButton);
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error ListDiscountButtons : " + ex);
                szMessage = ex.Message;
                return -99;
            }
        }

        private const string szPromotionRunning = "P.ProductLevelID=@shopId AND P.Activated=1 AND P.Deleted=0 AND DATE(P.PriceFromDate)<=@today "
            + "AND (P.PriceToDate IS NULL OR DATE(P.PriceToDate)>=@today)";

        /// <summary>
        /// Gives each live line of the bill (or those of szOrderDetailIDs) whose product allows a
        /// discount the best discount of the shop's promotions running now (all, or those of
        /// iPromotionIDs): its
        /// PromotionProductDiscount for the product in the line's sale mode, or in sale mode 0 for
        /// all; AmountOrPercent 1 a percent, otherwise an amount a unit. A coupon count above 0
        /// (iCouponCounts, beside its promotion) limits the promotion to that many units. The
        /// discount goes to OrderDiscountDetailFront.PricePromotionDiscount.
        /// </summary>
        private static void ApplyPromotionDiscounts(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iTransID, int iCompID, int[] iPromotionIDs, int[] iCouponCounts,
            string[] szOrderDetailIDs)
        {
            // @today is dtNow without its time, because szPromotionRunning compares calendar days.
            List<MySqlParameter> listParam = new List<MySqlParameter>();
            listParam.Add(new MySqlParameter("@shopId", iShopID));
            listParam.Add(new MySqlParameter("@today", dtNow.Date));
            string szChosen = "";
            // null means every running promotion; an empty array gives IN (NULL), which matches
            // none, so then nothing is written at all.
            if (iPromotionIDs != null)
            {
                string szPromotionList = "";
                for (int i = 0; i < iPromotionIDs.Length; i++)
                {
                    szPromotionList += (i == 0 ? "" : ",") + "@p" + i;
                    listParam.Add(new MySqlParameter("@p" + i, iPromotionIDs[i]));
                }
                if (szPromotionList == "") szPromotionList = "NULL";
                szChosen = " AND P.PriceGroupID IN (" + szPromotionList + ")";
            }
            // Only discount rows of running, chosen promotions are read, ordered by promotion; all
            // the matching is then done in memory against the lines read next.
            DataTable dtDiscounts = dbUtil.List("SELECT D.* FROM PromotionProductDiscount D JOIN PromotionPriceGroup P ON P.PriceGroupID=D.PriceGroupID "
                + "WHERE " + szPromotionRunning + szChosen + " ORDER BY D.PriceGroupID", conn, listParam.ToArray());
            // Only live lines (OrderStatusID below 3) with DiscountAllow 1 can get a discount. The
            // order by OrderDetailID decides which lines draw a coupon's units first: with a count
            // of 3 and two lines of 2 units each, the first line takes 2 and the second 1.
            DataTable dtLines = dbUtil.List("SELECT OrderDetailID, ProductID, SaleMode, Amount, Price FROM OrderDetailFront "
                + "WHERE TransactionID=@transId AND ComputerID=@compId AND OrderStatusID<3 AND DiscountAllow=1 ORDER BY OrderDetailID", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));

            // Only counts above 0 enter the dictionary, and a promotion without an entry has no
            // unit limit. The loop stops at the shorter array, and a promotion listed twice keeps
            // the count of its later place.
            Dictionary<int, decimal> unitsLeft = new Dictionary<int, decimal>();
            for (int i = 0; iPromotionIDs != null && iCouponCounts != null && i < iPromotionIDs.Length && i < iCouponCounts.Length; i++)
            {
                if (iCouponCounts[i] > 0) unitsLeft[iPromotionIDs[i]] = iCouponCounts[i];
            }

            if (szOrderDetailIDs != null)
            {
                // Trimmed in place so that the text compare below matches IDs sent with spaces;
                // the caller's array sees the change.
                for (int i = 0; i < szOrderDetailIDs.Length; i++) szOrderDetailIDs[i] = szOrderDetailIDs[i].Trim();
            }

            // The best discount of each line that a promotion gives one, by its row in dtLines.
            bool[] bDiscounted = new bool[dtLines.Rows.Count];
            // Both arrays are indexed by a line's row in dtLines. A line's best discount starts at
            // 0, and bDiscounted tells a line that matched with a zero discount from one that no
            // promotion touched.
            decimal[] fBestDiscount = new decimal[dtLines.Rows.Count];
            // Every discount row is checked against every line, and a line keeps the largest
            // discount found, so the discounts of different promotions never add up on one line.
            foreach (DataRow drDiscount in dtDiscounts.Rows)
            {
                int iPriceGroupID = int.Parse(drDiscount["PriceGroupID"].ToString());
                int iSaleMode = int.Parse(drDiscount["SaleMode"].ToString());
                for (int iLine = 0; iLine < dtLines.Rows.Count; iLine++)
                {
                    DataRow drLine = dtLines.Rows[iLine];
                    // Product IDs are compared as the text of both rows' values.
                    if (drLine["ProductID"].ToString() != drDiscount["ProductID"].ToString()) continue;
                    // With a list of lines, a line not in it is skipped; with null every line is
                    // considered.
                    if (szOrderDetailIDs != null && Array.IndexOf(szOrderDetailIDs, drLine["OrderDetailID"].ToString()) < 0) continue;
                    // A discount row of sale mode 0 fits a line of any sale mode; any other value
                    // must equal the line's own sale mode.
                    if (iSaleMode != 0 && iSaleMode != int.Parse(drLine["SaleMode"].ToString())) continue;

                    decimal fUnits = decimal.Parse(drLine["Amount"].ToString());
                    // A limited promotion covers at most its remaining units, and the units it
                    // covers are taken off what is left, so a later line of that promotion gets
                    // fewer units or none.
                    if (unitsLeft.ContainsKey(iPriceGroupID))
                    {
                        fUnits = Math.Min(fUnits, unitsLeft[iPriceGroupID]);
                        unitsLeft[iPriceGroupID] -= fUnits;
                    }
                    decimal fDiscount;
                    // AmountOrPercent 1 is a percent of the line's price: 2 units at 50 with 10
                    // percent give 2 × 50 × 10 / 100 = 10. Any other value is an amount per unit:
                    // 2 units at 5 give 10.
                    if (int.Parse(drDiscount["AmountOrPercent"].ToString()) == 1)
                        fDiscount = fUnits * decimal.Parse(drLine["Price"].ToString()) * decimal.Parse(drDiscount["DiscountPercent"].ToString()) / 100;
                    else
                        fDiscount = fUnits * decimal.Parse(drDiscount["DiscountAmount"].ToString());
                    // With one promotion giving 10 and another 12 on the same line, the line keeps
                    // 12.
                    fBestDiscount[iLine] = Math.Max(fBestDiscount[iLine], fDiscount);
                    // The line is marked even when its discount is 0, for instance when a coupon's
                    // units ran out, and then 0 is written over its earlier promotion discount.
                    bDiscounted[iLine] = true;
                }
            }

            // Lines that no discount row matched are not written, so their saved
            // PricePromotionDiscount stays as it was.
            for (int iLine = 0; iLine < dtLines.Rows.Count; iLine++)
            {
                if (!bDiscounted[iLine]) continue;
                DataRow drLine = dtLines.Rows[iLine];
                // fTotal is quantity times unit price, the line before any discount.
                decimal fTotal = decimal.Parse(drLine["Amount"].ToString()) * decimal.Parse(drLine["Price"].ToString());
                // The discount is capped at the line total and rounded to 2 places: a best
                // discount of 120 on a line of 100 is written as 100.
                MySqlParameter[] pLine = new MySqlParameter[] {
                    new MySqlParameter("@discount", Math.Round(Math.Min(fBestDiscount[iLine], fTotal), 2)), new MySqlParameter("@orderId", drLine["OrderDetailID"]),
                    new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID),
                    new MySqlParameter("@productId", drLine["ProductID"]), new MySqlParameter("@total", fTotal) };
                // Lines written without a discount row (the fast-food order) get one.
                if (dbUtil.sqlExecute("UPDATE OrderDiscountDetailFront SET PricePromotionDiscount=@discount, SalePrice=TotalRetailPrice-MemberDiscount-StaffDiscount-CouponDiscount"
                    + "-OtherPercentDiscount-EachProductOtherDiscount-VoucherDiscount-@discount WHERE OrderDetailID=@orderId AND TransactionID=@transId AND ComputerID=@compId", conn, pLine) == 0)
                    dbUtil.sqlExecute("INSERT INTO OrderDiscountDetailFront (OrderDetailID, TransactionID, ComputerID, FoodID, PricePromotionDiscount, SalePrice, TotalRetailPrice, TotalPrice) "
                        + "VALUES (@orderId, @transId, @compId, @productId, @discount, @total-@discount, @total, @total)", conn, pLine);
            }
        }

        /// <summary>
        /// Closes a table whose open bill holds no live line: the empty bill and its table links
        /// leave the front tables and the table is free. A bill with ordered lines is refused.
        /// </summary>
        public static int CloseTable(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID, int iTableID, ref string szMessage)
        {
            // The table's bill is found first; a negative code from that lookup, with its message,
            // is returned unchanged.
            int iTransID = 0, iCompID = 0;
            int iResult = GetOpenTransactionIDComputerIDFromTableID(dbUtil, conn, iShopID, iTableID, ref iTransID, ref iCompID, ref szMessage);
            if (iResult != 0) return iResult;

            MySqlParameter[] pBill = new MySqlParameter[] { new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID) };
            // Any line with OrderStatusID below 3 refuses the close with -3 before anything is
            // deleted.
            if (dbUtil.List("SELECT OrderDetailID FROM OrderDetailFront WHERE TransactionID=@transId AND ComputerID=@compId AND OrderStatusID<3", conn, pBill).Rows.Count > 0)
            {
                szMessage = "This table has ordered items, it cannot be closed.";
                return -3;
            }
            // Lines, discounts, comment links and table links go before the bill row itself. With
            // the bill's TableNoForOrder rows gone, GetTableList finds no bill on the table any
            // more.
            string[] szFrontTables = new string[] { "OrderDetailFront", "OrderDiscountDetailFront", "OrderCommentLinkFront", "TableNoForOrder", "OrderTransactionFront" };
            foreach (string szTable in szFrontTables)
                dbUtil.sqlExecute("DELETE FROM " + szTable + " WHERE TransactionID=@transId AND ComputerID=@compId", conn, pBill);
            // The table gets status 0 and no computer holding it. Nothing here is caught, so a
            // database error reaches the caller.
            dbUtil.sqlExecute("UPDATE TableNo SET Status=0, CurrentAccessComputer=0 WHERE TableID=@tableId", conn, new MySqlParameter("@tableId", iTableID));
            return 0;
        }

        /// <summary>
        /// Combines tables: the bills of the listed tables join the current table's bill, and the
        /// current table with the listed ones are recorded in TableNoForOrder under the bill's next
        /// HistoryTrack, so that each of them leads to the one bill.
        /// </summary>
        public static int CombineTableFromTableID(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID, int iCurTableID,
            int[] iListMergeTableID, string szReason, int[] iListReasonID, ref string szMessage)
        {
            int iTransID = 0, iCompID = 0;
            // The current table must have an open bill; without one its lookup code is returned
            // and nothing changes.
            int iResult = GetOpenTransactionIDComputerIDFromTableID(dbUtil, conn, iShopID, iCurTableID, ref iTransID, ref iCompID, ref szMessage);
            if (iResult != 0) return iResult;

            // The caller passes null for an empty list.
            if (iListMergeTableID == null) iListMergeTableID = new int[] { };
            // Every listed table is checked before any change, so one unknown or deleted table ID
            // answers -3 and leaves the database as it was.
            foreach (int iTableID in iListMergeTableID)
            {
                if (dbUtil.List("SELECT TableID FROM TableNo WHERE TableID=@tableId AND Deleted=0", conn, new MySqlParameter("@tableId", iTableID)).Rows.Count == 0)
                {
                    szMessage = "TableID not found : " + iTableID;
                    return -3;
                }
            }
            // The current table comes first and the Contains test drops repeats: current table 5
            // with the list {7, 7, 5} records 5 and 7.
            List<int> listTableID = new List<int>();
            listTableID.Add(iCurTableID);
            foreach (int iTableID in iListMergeTableID)
            {
                if (listTableID.Contains(iTableID)) continue;
                int iTableTransID = 0, iTableCompID = 0;
                string szNoBill = "";
                // A listed table with an open bill of its own has that bill joined into the
                // current bill by ClassLibTableTrans.JoinBill; a table without a bill, or already
                // on this bill, is only added. The lookup's message is not used.
                if (GetOpenTransactionIDComputerIDFromTableID(dbUtil, conn, iShopID, iTableID, ref iTableTransID, ref iTableCompID, ref szNoBill) == 0
                    && (iTableTransID != iTransID || iTableCompID != iCompID))
                    ClassLibTableTrans.JoinBill(conn, dbUtil, iTableTransID, iTableCompID, iTransID, iCompID, iCurTableID);
                listTableID.Add(iTableID);
            }
            // All the tables are written as one new HistoryTrack and set occupied; earlier tracks
            // stay as history.
            RecordTables(dbUtil, conn, iTransID, iCompID, listTableID);
            // The reasons are recorded against the bill and the current table, with the staff who
            // combined them.
            ClassLibTableTrans.AddReasons(conn, dbUtil, iTransID, iCompID, 0, iCurTableID, iListReasonID, szReason, iStaffID);
            return 0;
        }

        /// <summary>
        /// Splits combined tables: the listed tables leave the bill (a new HistoryTrack without
        /// them) and are free again. The bill's own table stays with it.
        /// </summary>
        public static int SplitCombinedTableFromTableID(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID, int iTransID, int iCompID,
            int[] iListSplitTableID, string szReason, int[] iListReasonID, ref string szMessage)
        {
            MySqlParameter[] pBill = new MySqlParameter[] { new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID) };
            // The bill row's TableID is the bill's own table, which may not be split off.
            DataTable dtBill = dbUtil.List("SELECT TableID FROM OrderTransactionFront WHERE TransactionID=@transId AND ComputerID=@compId", conn, pBill);
            if (dtBill.Rows.Count == 0)
            {
                szMessage = "Transaction not found : " + iTransID + "/" + iCompID;
                return -1;
            }
            int iBillTableID = int.Parse(dtBill.Rows[0]["TableID"].ToString());
            // The tables of the highest HistoryTrack are the bill's current tables.
            DataTable dtTables = dbUtil.List("SELECT TableNo FROM TableNoForOrder WHERE TransactionID=@transId AND ComputerID=@compId "
                + "AND HistoryTrack=(SELECT MAX(HistoryTrack) FROM TableNoForOrder WHERE TransactionID=@transId AND ComputerID=@compId)", conn, pBill);
            List<int> listTableID = new List<int>();
            foreach (DataRow dr in dtTables.Rows)
                listTableID.Add(int.Parse(dr["TableNo"].ToString()));

            // The caller passes null for an empty list.
            if (iListSplitTableID == null) iListSplitTableID = new int[] { };
            // All listed tables are checked before any change: the bill's own table, or one not in
            // the current set, answers -3 with nothing written.
            foreach (int iTableID in iListSplitTableID)
            {
                if (iTableID == iBillTableID || !listTableID.Contains(iTableID))
                {
                    szMessage = "TableID " + iTableID + " cannot be split from this bill.";
                    return -3;
                }
            }
            // For example, the latest track holds 5, 7 and 9 with 5 the bill's table; splitting
            // {9} frees 9 and the next track holds 5 and 7.
            foreach (int iTableID in iListSplitTableID)
            {
                listTableID.Remove(iTableID);
                dbUtil.sqlExecute("UPDATE TableNo SET Status=0, CurrentAccessComputer=0 WHERE TableID=@tableId", conn, new MySqlParameter("@tableId", iTableID));
            }
            // The remaining tables are written as the next track and set occupied again by
            // RecordTables.
            RecordTables(dbUtil, conn, iTransID, iCompID, listTableID);
            ClassLibTableTrans.AddReasons(conn, dbUtil, iTransID, iCompID, 0, iBillTableID, iListReasonID, szReason, iStaffID);
            return 0;
        }

        /// <summary>
        /// The tables of a bill as its next HistoryTrack in TableNoForOrder, each occupied.
        /// </summary>
        private static void RecordTables(CDBUtil dbUtil, MySqlConnection conn, int iTransID, int iCompID, List<int> listTableID)
        {
            // COALESCE makes the first track 1; with tracks up to 2 already there, the new one is
            // 3. Readers take the latest track by its number (SplitCombinedTableFromTableID) or by
            // the highest InputID (GetTableList).
            DataTable dtTrack = dbUtil.List("SELECT COALESCE(MAX(HistoryTrack), 0) + 1 FROM TableNoForOrder WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));
            int iHistoryTrack = int.Parse(dtTrack.Rows[0][0].ToString());
            // With an empty list nothing is inserted, so the track number is not taken.
            foreach (int iTableID in listTableID)
            {
                dbUtil.sqlExecute("INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo, HistoryTrack) VALUES (@transId, @compId, @tableId, @track)", conn,
                    new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@tableId", iTableID), new MySqlParameter("@track", iHistoryTrack));
                // Status 1 marks each table occupied, including a table that already was.
                dbUtil.sqlExecute("UPDATE TableNo SET Status=1 WHERE TableID=@tableId", conn, new MySqlParameter("@tableId", iTableID));
            }
        }

        /// <summary>
        /// Puts a member on a bill (OrderTransactionFront.MemberDiscountID); member 0 takes it
        /// off. An unknown or deleted member, or a bill that is not there, is refused.
        /// </summary>
        public static int Member_SetMemberToTransaction(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTransID, int iCompID, int iMemberID, ref string szMessage)
        {
            try
            {
                // Member 0 skips the lookup, so it always goes on to the update and takes the
                // member off.
                if (iMemberID != 0 && dbUtil.List("SELECT MemberID FROM Members WHERE MemberID=@memberId AND Deleted=0", conn,
                    new MySqlParameter("@memberId", iMemberID)).Rows.Count == 0)
                {
                    szMessage = "Member not found : " + iMemberID;
                    return -1;
                }

                // When sqlExecute returns 0 there is no such bill and -2 is answered; the member
                // check has already passed by then.
                if (dbUtil.sqlExecute("UPDATE OrderTransactionFront SET MemberDiscountID=@memberId, UpdateDate=@now WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                    new MySqlParameter("@memberId", iMemberID), new MySqlParameter("@now", dtNow),
                    new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID)) == 0)
                {
                    szMessage = "Transaction not found : " + iTransID + "/" + iCompID;
                    return -2;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error Member_SetMemberToTransaction : " + ex);
                szMessage = ex.Message;
                return -99;
            }
        }

        /// <summary>
        /// The bill of a transaction from OrderTransactionFront and its live order lines
        /// (OrderDetailFront with OrderStatusID below 3) with their discounts
        /// (OrderDiscountDetailFront). On the lines marked HasServiceCharge the shop's service
        /// charge (ProductLevel.ServiceCharge, a percent) is added to the net price; VAT at the
        /// shop's rate (CompanyProfile.CompanyVAT) is added on lines of VATType 1 and counted
        /// inside the price on lines of VATType 2. table gets the bill's table, if it has one.
        /// 0 on success, -1 when there is no such bill.
        /// </summary>
        public static int GetTransactionDetailFromTransactionID(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTransID, int iCompID, ref Data_TransactionDetail trans, ref Data_TableDetail table, ref string szMessage)
        {
            // Language 0, so product names come from MenuName_0.
            return GetTransactionDetail(dbUtil, conn, dtNow, iTransID, iCompID, 0, ref trans, ref table, ref szMessage);
        }

        /// <summary>
        /// The bill of the table's open bill, as GetTransactionDetailFromTransactionID gives it.
        /// </summary>
        public static int GetTransactionDetailFromTableID(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTableID, ref Data_TransactionDetail trans, ref Data_TableDetail table, ref string szMessage)
        {
            // Language 0, through the overload below.
            return GetTransactionDetailFromTableID(dbUtil, conn, dtNow, iShopID, iComputerID, iStaffID, iTableID, 0, ref trans, ref table, ref szMessage);
        }

        /// <summary>
        /// As the overload above, with the products named in language iLangID (MenuItem.MenuName_n;
        /// MenuName_0 or the product's name where that one is empty).
        /// </summary>
        public static int GetTransactionDetailFromTableID(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTableID, int iLangID, ref Data_TransactionDetail trans, ref Data_TableDetail table, ref string szMessage)
        {
            int iTransID = 0, iCompID = 0;
            // The table's bill is resolved first; its negative code and message are returned
            // unchanged.
            int iResult = GetOpenTransactionIDComputerIDFromTableID(dbUtil, conn, iShopID, iTableID, ref iTransID, ref iCompID, ref szMessage);
            if (iResult != 0) return iResult;
            return GetTransactionDetail(dbUtil, conn, dtNow, iTransID, iCompID, iLangID, ref trans, ref table, ref szMessage);
        }

        /// <summary>
        /// Reads the bill row, the shop's rates and the live lines, then sums the totals line by
        /// line. trans is replaced only after the bill row is found, so -1 leaves trans and table
        /// as they were.
        /// </summary>
        private static int GetTransactionDetail(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iTransID, int iCompID, int iLangID,
            ref Data_TransactionDetail trans, ref Data_TableDetail table, ref string szMessage)
        {
            // The column name is built into the SQL text, and the range check keeps it to
            // MenuName_0 up to MenuName_3: a language of 5 or -1 falls back to MenuName_0.
            string szMenuName = "M.MenuName_" + (iLangID >= 0 && iLangID <= 3 ? iLangID : 0);
            try
            {
                DataTable dtTrans = dbUtil.List("SELECT * FROM OrderTransactionFront WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                    new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));
                if (dtTrans.Rows.Count == 0)
                {
                    szMessage = "Transaction not found : " + iTransID + "/" + iCompID;
                    return -1;
                }
                DataRow drTrans = dtTrans.Rows[0];

                trans = new Data_TransactionDetail();
                trans.TransactionID = iTransID;
                trans.ComputerID = iCompID;
                trans.TableID = int.Parse(drTrans["TableID"].ToString());
                trans.ShopID = int.Parse(drTrans["ShopID"].ToString());
                trans.TransactionStatusID = int.Parse(drTrans["TransactionStatusID"].ToString());
                trans.SaleMode = int.Parse(drTrans["SaleMode"].ToString());
                trans.NoCustomer = int.Parse(drTrans["NoCustomer"].ToString());
                trans.MemberID = int.Parse(drTrans["MemberDiscountID"].ToString());

                // A bill without OpenTime shows dtNow as its open time, both in the bill and in
                // the table's time.
                DateTime dtOpenTime = drTrans["OpenTime"] == DBNull.Value ? dtNow : Convert.ToDateTime(drTrans["OpenTime"]);
                trans.xTransaction = new POSTable_OrderTransaction();
                trans.xTransaction.iTableID = trans.TableID;
                trans.xTransaction.szTransName = drTrans["TransactionName"].ToString();
                trans.xTransaction.szOpenTime = dtOpenTime.ToString("HH:mm:ss");
                // Each staff name is a separate lookup through ClassLibPOS.
                trans.xTransaction.szOpenStaffBy = ClassLibPOS.GetStaffNameByStaffID(conn, dbUtil, int.Parse(drTrans["OpenStaffID"].ToString()));
                trans.xTransaction.iCallForCheckBill = int.Parse(drTrans["CallForCheckBill"].ToString());
                trans.xTransaction.iNoPrintBillDetail = int.Parse(drTrans["NoPrintBillDetail"].ToString());

                // The shop row supplies the service charge and the company profile with the same
                // ID the VAT rate; the LEFT JOIN gives a shop without a profile VAT 0, and a
                // missing shop row gives 0 for both.
                DataTable dtShop = dbUtil.List("SELECT A.ServiceCharge, B.CompanyVAT FROM ProductLevel A LEFT JOIN CompanyProfile B ON B.CompanyID=A.ProductLevelID WHERE A.ProductLevelID=@shopId", conn,
                    new MySqlParameter("@shopId", trans.ShopID));
                trans.fServiceChargePercent = dtShop.Rows.Count == 0 ? 0 : decimal.Parse(dtShop.Rows[0]["ServiceCharge"].ToString());
                trans.fVatPercent = (dtShop.Rows.Count == 0 || dtShop.Rows[0]["CompanyVAT"] == DBNull.Value) ? 0 : decimal.Parse(dtShop.Rows[0]["CompanyVAT"].ToString());

                // ClassLibTableTrans.szSql_ProductName is filled with the chosen menu column.
                // SumDiscount adds all seven discount columns; a line without a discount row gets
                // NULL there, which becomes 0 below.
                DataTable dtLines = dbUtil.List("SELECT A.*, " + string.Format(ClassLibTableTrans.szSql_ProductName, szMenuName) + ", "
                    + "(D.MemberDiscount+D.StaffDiscount+D.CouponDiscount+D.OtherPercentDiscount+D.EachProductOtherDiscount+D.VoucherDiscount+D.PricePromotionDiscount) AS SumDiscount "
                    + "FROM OrderDetailFront A LEFT JOIN Products P ON P.ProductID=A.ProductID "
                    + "LEFT JOIN OrderDiscountDetailFront D ON D.OrderDetailID=A.OrderDetailID AND D.TransactionID=A.TransactionID AND D.ComputerID=A.ComputerID "
                    + "WHERE A.TransactionID=@transId AND A.ComputerID=@compId AND A.OrderStatusID<3 ORDER BY A.OrderDetailID", conn,
                    new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));

                trans.xListOrderDetail = new List<POSTable_OrderDetailInfo>();
                foreach (DataRow dr in dtLines.Rows)
                {
                    POSTable_OrderDetailInfo xLine = new POSTable_OrderDetailInfo();
                    xLine.iOrderID = int.Parse(dr["OrderDetailID"].ToString());
                    xLine.iProductID = int.Parse(dr["ProductID"].ToString());
                    xLine.szProductName = dr["ProductName"].ToString();
                    xLine.iProductType = int.Parse(dr["ProductSetType"].ToString());
                    xLine.iOrderStatusID = int.Parse(dr["OrderStatusID"].ToString());
                    xLine.iSaleMode = int.Parse(dr["SaleMode"].ToString());
                    xLine.fItemQty = decimal.Parse(dr["Amount"].ToString());
                    xLine.fItemPrice = decimal.Parse(dr["Price"].ToString());
                    xLine.fItemDiscount = dr["SumDiscount"] == DBNull.Value ? 0 : decimal.Parse(dr["SumDiscount"].ToString());
                    // The line total is quantity times price less all its discounts, and the
                    // service charge and VAT below start from it.
                    xLine.fTotalPrice = xLine.fItemQty * xLine.fItemPrice - xLine.fItemDiscount;
                    xLine.szOrderStaffBy = ClassLibPOS.GetStaffNameByStaffID(conn, dbUtil, int.Parse(dr["OrderStaffID"].ToString()));
                    xLine.szOrderTime = dr["SubmitOrderDateTime"] == DBNull.Value ? "--:--" : Convert.ToDateTime(dr["SubmitOrderDateTime"]).ToString("HH:mm:ss");
                    xLine.szFinishTime = "--:--";
                    xLine.iOrderWaitMinTime = -1;
                    xLine.iSeatID = int.Parse(dr["StaffID"].ToString());
                    xLine.iCourseID = int.Parse(dr["OrderGroupID"].ToString());
                    trans.xListOrderDetail.Add(xLine);

                    // Service charge applies only to lines with HasServiceCharge 1, on the net
                    // line total, and the VAT base adds it: a net of 100 at a 10 percent charge
                    // gives a base of 110.
                    decimal fServiceCharge = int.Parse(dr["HasServiceCharge"].ToString()) == 1 ? xLine.fTotalPrice * trans.fServiceChargePercent / 100 : 0;
                    decimal fVatBase = xLine.fTotalPrice + fServiceCharge;
                    int iVatType = int.Parse(dr["VATType"].ToString());
                    // fTotalItemPrice sums the lines before discount and fTotalDiscount their
                    // discounts.
                    trans.xTransaction.fTotalItemPrice += xLine.fItemQty * xLine.fItemPrice;
                    trans.xTransaction.fTotalDiscount += xLine.fItemDiscount;
                    trans.fServiceChargeAmount += fServiceCharge;
                    // With VAT 7 and a base of 110, VATType 1 adds 7.70 and pays 117.70, while
                    // VATType 2 counts 110 - 110 × 100 / 107 ≈ 7.20 inside the price and pays 110.
                    // Any other VAT type adds no VAT and pays the base.
                    if (iVatType == 1) trans.fVatAmount += fVatBase * trans.fVatPercent / 100;
                    else if (iVatType == 2) trans.fVatAmount += fVatBase - fVatBase * 100 / (100 + trans.fVatPercent);
                    trans.fTotalPayAmount += fVatBase + (iVatType == 1 ? fVatBase * trans.fVatPercent / 100 : 0);
                }
                // The grand total is items less discounts, before service charge and VAT.
                trans.xTransaction.fGrandTotalPrice = trans.xTransaction.fTotalItemPrice - trans.xTransaction.fTotalDiscount;
                // Rounding comes after all lines are summed, so the fractions of each line add up
                // before the total is rounded to 2 places.
                trans.fServiceChargeAmount = Math.Round(trans.fServiceChargeAmount, 2);
                trans.fVatAmount = Math.Round(trans.fVatAmount, 2);
                trans.fTotalPayAmount = Math.Round(trans.fTotalPayAmount, 2);

                // table is always replaced; when the bill's TableID matches no TableNo row it
                // stays an empty object.
                table = new Data_TableDetail();
                DataTable dtTable = dbUtil.List("SELECT * FROM TableNo WHERE TableID=@tableId", conn, new MySqlParameter("@tableId", trans.TableID));
                if (dtTable.Rows.Count > 0)
                {
                    table.iTableID = trans.TableID;
                    table.szTableName = dtTable.Rows[0]["TableName"].ToString();
                    table.iZoneID = int.Parse(dtTable.Rows[0]["ZoneID"].ToString());
                    table.iCapacity = int.Parse(dtTable.Rows[0]["Capacity"].ToString());
                    table.TableStatus = (TableStatus)int.Parse(dtTable.Rows[0]["Status"].ToString());
                    table.dTableTime = dtOpenTime;
                    table.iTransactionID = iTransID;
                    table.iComputerID = iCompID;
                    table.iNoCustomer = trans.NoCustomer;
                    // A bill without a name of its own takes its table's name.
                    if (trans.xTransaction.szTransName == "") trans.xTransaction.szTransName = table.szTableName;
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Any later failure answers -99 with the message; trans may then hold a bill only
                // partly filled.
                LogInfo.WriteLogInfo("- Error GetTransactionDetail : " + ex);
                szMessage = ex.Message;
                return -99;
            }
        }

        /// <summary>
        /// The open bill of a table (ClassLibPOS.GetTransactionIDFromTableID on the shop's current
        /// sale date). 0 with its IDs, or a negative result and the reason.
        /// </summary>
        public static int GetOpenTransactionIDComputerIDFromTableID(CDBUtil dbUtil, MySqlConnection conn, int iShopID, int iTableID,
            ref int iTransID, ref int iCompID, ref string szMessage)
        {
            // DateTime.MinValue from ClassLibPOS.GetCurrentSaleDate is taken as no current sale
            // date and answers -2.
            DateTime dtSaleDate = ClassLibPOS.GetCurrentSaleDate(conn, dbUtil, iShopID);
            if (dtSaleDate == DateTime.MinValue)
            {
                szMessage = "Not found current sale date. (Shop is end day already / Shop is not opening now.)";
                return -2;
            }
            // A false result from ClassLibPOS.GetTransactionIDFromTableID ends the method with 0
            // and whatever IDs that call set; a true result goes on to the search for a paid table
            // below.
            if (!ClassLibPOS.GetTransactionIDFromTableID(conn, dbUtil, iTableID, dtSaleDate, ref iTransID, ref iCompID)) return 0;

            // A paid table (status 3) still leads to its bill, closed by Payment_PaymentTransaction,
            // until WSiOrder_JSON_ClosePaidTable frees it.
            DataTable dtPaid = dbUtil.List("SELECT O.TransactionID, O.ComputerID FROM TableNoForOrder O JOIN TableNo N ON N.TableID=O.TableNo "
                + "JOIN OrderTransaction T ON T.TransactionID=O.TransactionID AND T.ComputerID=O.ComputerID "
                + "WHERE O.TableNo=@tableId AND N.Status=3 AND T.TransactionStatusID=2 ORDER BY O.InputID DESC", conn, new MySqlParameter("@tableId", iTableID));
            // The newest link of a table with status 3 whose closed bill in OrderTransaction has
            // status 2 supplies the IDs.
            if (dtPaid.Rows.Count > 0)
            {
                iTransID = int.Parse(dtPaid.Rows[0]["TransactionID"].ToString());
                iCompID = int.Parse(dtPaid.Rows[0]["ComputerID"].ToString());
                return 0;
            }
            // -1 when neither lookup gave a bill, with the table in the message.
            szMessage = "No open transaction for TableID=" + iTableID;
            return -1;
        }

        /// <summary>
        /// The live lines of the bill summed by product name: quantity and amount (price times
        /// quantity, less discount) of each name, in the order of its first line.
        /// </summary>
        public static int DisplaySummaryOrderListByOrderName(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            ref int iTransID, ref int iCompID, ref List<Data_OrderDetail> displayOrderSummary, ref string szMessage)
        {
            Data_TransactionDetail trans = null;
            Data_TableDetail table = null;
            // The bill is read with its totals; when it cannot be read its codes are returned
            // unchanged.
            int iResult = GetTransactionDetailFromTransactionID(dbUtil, conn, dtNow, iShopID, iComputerID, iStaffID, iTransID, iCompID, ref trans, ref table, ref szMessage);
            if (iResult != 0) return iResult;

            displayOrderSummary = new List<Data_OrderDetail>();
            // Lines are grouped by product name with a search of the summary list for each line; a
            // summary keeps the order and product IDs of the first line of its name.
            foreach (POSTable_OrderDetailInfo xLine in trans.xListOrderDetail)
            {
                Data_OrderDetail xSummary = null;
                foreach (Data_OrderDetail xName in displayOrderSummary)
                {
                    if (xName.szItemName == xLine.szProductName) xSummary = xName;
                }
                if (xSummary == null)
                {
                    xSummary = new Data_OrderDetail();
                    xSummary.iOrderID = xLine.iOrderID;
                    xSummary.iItemID = xLine.iProductID;
                    xSummary.szItemName = xLine.szProductName;
                    displayOrderSummary.Add(xSummary);
                }
                // fItemPrice sums line totals after discount, not unit prices: "Tea" at 1 × 20 and
                // at 2 × 20 with a discount of 5 gives quantity 3 and 55.
                xSummary.fItemQty += xLine.fItemQty;
                xSummary.fItemPrice += xLine.fTotalPrice;
            }
            return 0;
        }

        /// <summary>
        /// Whether the staff may print the bill's detail now: the bill must be open, and once it
        /// is printed (NoPrintBillDetail) a shop that locks the bill after that print
        /// (ProductLevel.LockEditOrderAfterPrintBillDetail) prints it again only for a staff who
        /// may still edit it (ClassLibPOS.CanEditOrderAfterPrintBill).
        /// </summary>
        public static int CheckAuthorizeForPrintBillDetail(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTransID, int iCompID, ref string szMessage)
        {
            // The status parameter is TransactionStatus.NotComplete, so a bill in any other status
            // gives no row and -1.
            DataTable dtBill = dbUtil.List("SELECT NoPrintBillDetail FROM OrderTransactionFront WHERE TransactionID=@transId AND ComputerID=@compId AND TransactionStatusID=@open", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@open", (int)POSData_ModuleProgram.TransactionStatus.NotComplete));
            if (dtBill.Rows.Count == 0)
            {
                szMessage = "This bill is not open : " + iTransID + "/" + iCompID;
                return -1;
            }
            // NoPrintBillDetail counts the prints made by PrintBillDetail; at 0 the check passes
            // at once, above 0 it needs ClassLibPOS.CanEditOrderAfterPrintBill for the shop and
            // staff.
            if (int.Parse(dtBill.Rows[0]["NoPrintBillDetail"].ToString()) > 0 && !ClassLibPOS.CanEditOrderAfterPrintBill(conn, dbUtil, iShopID, iStaffID))
            {
                szMessage = "The bill detail is printed already; this staff may not print it again.";
                return -2;
            }
            // Success is POS_ERROR_CHECK.OK taken as a number.
            return (int)POS_ERROR_CHECK.OK;
        }

        /// <summary>
        /// Asks the print server (PrintIPServer:PrintPortServer) to print the bill's detail, one
        /// line "102|computer|transaction|computer of the transaction|staff|", and counts the print
        /// on the bill (OrderTransactionFront.NoPrintBillDetail). The print server reads its own
        /// settings (szConfigFileName).
        /// </summary>
        public static int PrintBillDetail(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID, string szConfigFileName,
            int iCopies, int iTransID, int iCompID, string szPrinterName, object oPrintOption, ref string szMessage)
        {
            string pSep = "|";
            TcpClient tcpClientConnection = null;
            try
            {
                // The print server's address comes from the application settings; an empty value
                // answers -1 with no message and no connection.
                string szIPServer = ConfigurationManager.AppSettings["PrintIPServer"];
                if (szIPServer == "")
                    return -1;
                IPAddress ipPrintServer = IPAddress.Parse(szIPServer);

                tcpClientConnection = new TcpClient();
                string szPortServer = ConfigurationManager.AppSettings["PrintPortServer"];
                // An empty port setting falls back to port 5005.
                int iPortServer = szPortServer == "" ? 5005 : int.Parse(szPortServer);
                tcpClientConnection.Connect(new IPEndPoint(ipPrintServer, iPortServer));
                NetworkStream networkStream = tcpClientConnection.GetStream();
                StreamWriter streamWriter = new StreamWriter(networkStream);
                // The fields are joined by "|" with a trailing separator and a NUL character, and
                // WriteLine adds the line end after them.
                string szPrintMessage = ClassLibPOS.CMD_PRINT_BILLDETAIL + pSep + iComputerID + pSep + iTransID + pSep + iCompID + pSep + iStaffID + pSep + "\0";
                streamWriter.WriteLine(szPrintMessage);
                streamWriter.Flush();
                LogInfo.WriteLogInfo("Message : " + szPrintMessage);
                // The pause gives the server 100 milliseconds before the writer, stream and socket
                // are closed.
                System.Threading.Thread.Sleep(100);
                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();

                // The count goes up only after the message was sent; a failure before this point
                // leaves NoPrintBillDetail as it was, so CheckAuthorizeForPrintBillDetail still
                // treats the bill as not printed.
                dbUtil.sqlExecute("UPDATE OrderTransactionFront SET NoPrintBillDetail=NoPrintBillDetail+1, UpdateDate=@now WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                    new MySqlParameter("@now", dtNow), new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));
                return 0;
            }
            catch (Exception ex)
            {
                // On failure the socket is closed, if it was created, before the error is logged
                // and -99 answered.
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                LogInfo.WriteLogInfo("- Error PrintBillDetail : " + ex);
                szMessage = ex.Message;
                return -99;
            }
        }

        /// <summary>
        /// Sets the bill's customer count to the amount of its live buffet-package lines (products
        /// listed in ProductBuffetSetting). False, with the reason, for an unknown bill.
        /// </summary>
        public static bool Buffet_SetNoCustomerByBuffetProduct(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTransID, int iCompID, ref string szMessage)
        {
            // The subquery sums the Amount of live lines whose product is a buffet product,
            // COALESCE giving 0 when there are none: buffet lines of 2 and 3 set NoCustomer to 5.
            // When sqlExecute returns 0 the bill is taken as missing.
            if (dbUtil.sqlExecute("UPDATE OrderTransactionFront SET UpdateDate=@now, NoCustomer=(SELECT COALESCE(SUM(A.Amount), 0) FROM OrderDetailFront A "
                + "JOIN ProductBuffetSetting B ON B.ProductBuffetID=A.ProductID WHERE A.TransactionID=@transId AND A.ComputerID=@compId AND A.OrderStatusID<3) "
                + "WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                new MySqlParameter("@now", dtNow), new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID)) == 0)
            {
                szMessage = "Transaction not found : " + iTransID + "/" + iCompID;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The bill as print lines for a tablet that prints it itself: the shop, table and time,
        /// each line with its amount, then the totals. The print layout file (szConfigFileName)
        /// is the print server's and is not read here.
        /// </summary>
        public static int RetrievePrintBillDetailList(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID, string szConfigFileName,
            int iTransID, int iCompID, string szPrinterName, object oPrintOption, ref List<PrintDataListToPrinter_Data> list, ref string szMessage)
        {
            Data_TransactionDetail trans = null;
            Data_TableDetail table = null;
            // The bill and its totals come from GetTransactionDetailFromTransactionID, whose codes
            // are returned unchanged.
            int iResult = GetTransactionDetailFromTransactionID(dbUtil, conn, dtNow, iShopID, iComputerID, iStaffID, iTransID, iCompID, ref trans, ref table, ref szMessage);
            if (iResult != 0) return iResult;

            DataTable dtShop = dbUtil.List("SELECT ProductLevelName FROM ProductLevel WHERE ProductLevelID=@shopId", conn, new MySqlParameter("@shopId", trans.ShopID));
            list = new List<PrintDataListToPrinter_Data>();
            // The first line is the shop's name, with alignment 1 and bold; an unknown shop gives
            // an empty name.
            list.Add(PrintLine(dtShop.Rows.Count == 0 ? "" : dtShop.Rows[0][0].ToString(), "", 1, true));
            // Then the bill's name (its table's name when it has none) with the print time taken
            // from dtNow.
            list.Add(PrintLine(trans.xTransaction.szTransName, dtNow.ToString("yyyy-MM-dd HH:mm"), 0, false));
            foreach (POSTable_OrderDetailInfo xLine in trans.xListOrderDetail)
            {
                // Quantities print with up to two decimals, 2 as "2" and 1.5 as "1.5", and the
                // amount is quantity times price before discount.
                list.Add(PrintLine(xLine.fItemQty.ToString("0.##") + " x " + xLine.szProductName, Money(xLine.fItemQty * xLine.fItemPrice), 0, false));
                // A discount prints as its own negative line under its item.
                if (xLine.fItemDiscount != 0) list.Add(PrintLine("  Discount", Money(-xLine.fItemDiscount), 0, false));
            }
            // Subtotal is the grand total after discounts, before service charge and VAT; those
            // two print only when not zero.
            list.Add(PrintLine("Subtotal", Money(trans.xTransaction.fGrandTotalPrice), 0, false));
            if (trans.fServiceChargeAmount != 0) list.Add(PrintLine("Service charge " + trans.fServiceChargePercent.ToString("0.##") + "%", Money(trans.fServiceChargeAmount), 0, false));
            if (trans.fVatAmount != 0) list.Add(PrintLine("VAT " + trans.fVatPercent.ToString("0.##") + "%", Money(trans.fVatAmount), 0, false));
            // The total is fTotalPayAmount, which counts VAT added on VATType 1 lines but not VAT
            // already inside the prices.
            list.Add(PrintLine("Total", Money(trans.fTotalPayAmount), 0, true));
            return 0;
        }

        /// <summary>
        /// The bill's live lines not yet in a printed order summary, one list a printer (the
        /// printer's name, then "quantity x name" lines), kept as summary group szGroupOfPrintNo
        /// (JobOrderSummary) until JobOrder_MoveJobOrderSummaryAfterFinishPrint marks it printed.
        /// An empty array when everything is printed.
        /// </summary>
        public static int JobOrder_RetrievePrintJobOrderSummaryList(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID, string szConfigFileName,
            int iTransID, int iCompID, ref List<PrintDataListToPrinter_Data>[] printLists, ref string szGroupOfPrintNo, ref string szMessage)
        {
            MySqlParameter[] pBill = new MySqlParameter[] { new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID) };
            // A line leaves this list only once it sits in a printed group; lines of a group not
            // yet marked printed come again. Ordering by PrinterID keeps each printer's lines
            // together for the split below.
            DataTable dtLines = dbUtil.List("SELECT A.OrderDetailID, A.Amount, A.PrinterID, " + string.Format(ClassLibTableTrans.szSql_ProductName, "M.MenuName_0") + ", "
                + "COALESCE(R.PrinterName, '') AS PrinterName FROM OrderDetailFront A LEFT JOIN Products P ON P.ProductID=A.ProductID LEFT JOIN Printers R ON R.PrinterID=A.PrinterID "
                + "WHERE A.TransactionID=@transId AND A.ComputerID=@compId AND A.OrderStatusID<3 AND A.OrderDetailID NOT IN "
                + "(SELECT OrderDetailID FROM JobOrderSummary WHERE TransactionID=@transId AND ComputerID=@compId AND IsPrinted=1) ORDER BY A.PrinterID, A.OrderDetailID", conn, pBill);

            // The next group number follows the highest so far, printed or not: with groups up to
            // 4 the new one is 5.
            DataTable dtGroup = dbUtil.List("SELECT COALESCE(MAX(GroupNo), 0) + 1 FROM JobOrderSummary WHERE TransactionID=@transId AND ComputerID=@compId", conn, pBill);
            int iGroupNo = int.Parse(dtGroup.Rows[0][0].ToString());
            List<List<PrintDataListToPrinter_Data>> lists = new List<List<PrintDataListToPrinter_Data>>();
            string szPrinterID = null;
            foreach (DataRow dr in dtLines.Rows)
            {
                // A new list starts whenever PrinterID changes, headed by the printer's name and
                // "#" with the group number: lines for printers 1, 1 and 2 give two lists.
                if (dr["PrinterID"].ToString() != szPrinterID)
                {
                    szPrinterID = dr["PrinterID"].ToString();
                    lists.Add(new List<PrintDataListToPrinter_Data>());
                    lists[lists.Count - 1].Add(PrintLine(dr["PrinterName"].ToString(), "#" + iGroupNo, 1, true));
                }
                lists[lists.Count - 1].Add(PrintLine(decimal.Parse(dr["Amount"].ToString()).ToString("0.##") + " x " + dr["ProductName"].ToString(), "", 0, false));
                // Each line is stored in the group with IsPrinted 0, so a second call before the
                // print is marked puts the same lines in a further group.
                dbUtil.sqlExecute("INSERT INTO JobOrderSummary (TransactionID, ComputerID, GroupNo, OrderDetailID, IsPrinted) VALUES (@transId, @compId, @groupNo, @orderId, 0)", conn,
                    new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@groupNo", iGroupNo),
                    new MySqlParameter("@orderId", dr["OrderDetailID"]));
            }
            printLists = lists.ToArray();
            // No lines gives an empty array and an empty group number, which
            // JobOrder_MoveJobOrderSummaryAfterFinishPrint refuses.
            szGroupOfPrintNo = lists.Count == 0 ? "" : iGroupNo.ToString();
            return 0;
        }

        /// <summary>
        /// Marks order-summary group szGroupOfPrintNo of the bill printed.
        /// </summary>
        public static int JobOrder_MoveJobOrderSummaryAfterFinishPrint(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID, string szConfigFileName,
            int iTransID, int iCompID, string szGroupOfPrintNo, ref string szMessage)
        {
            int iGroupNo;
            // The group number arrives as text; text that is not a number, or a group with no rows
            // for this bill, answers -1.
            if (!int.TryParse(szGroupOfPrintNo, out iGroupNo) || dbUtil.sqlExecute("UPDATE JobOrderSummary SET IsPrinted=1 WHERE TransactionID=@transId AND ComputerID=@compId AND GroupNo=@groupNo", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID), new MySqlParameter("@groupNo", iGroupNo)) == 0)
            {
                szMessage = "Print group not found : " + szGroupOfPrintNo;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Builds one print line: left and right text share the line, and iAlignment and bBold pass
        /// through as given.
        /// </summary>
        private static PrintDataListToPrinter_Data PrintLine(string szLeftText, string szRightText, int iAlignment, bool bBold)
        {
            PrintDataListToPrinter_Data xLine = new PrintDataListToPrinter_Data();
            xLine.szLeftText = szLeftText;
            xLine.szRightText = szRightText;
            xLine.iAlignment = iAlignment;
            xLine.bBold = bBold;
            return xLine;
        }

        private static string Money(decimal fAmount)
        {
            // Money prints with thousands separators and two decimals in the invariant culture,
            // whatever the server's culture: 1234.5 gives "1,234.50" and -5 gives "-5.00".
            return fAmount.ToString("#,0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Pays the bill's total (its bill as GetTransactionDetailFromTransactionID computes it)
        /// with the pay type and card details given: the bill is closed into OrderTransaction
        /// (status 2, paid now, the shop's next receipt number), OrderDetail, OrderDiscountDetail
        /// and PayDetail, its front rows go, and its table is marked paid (TableNo.Status 3) until
        /// WSiOrder_JSON_ClosePaidTable frees it. 0, or a negative code and the reason.
        /// </summary>
        public static int Payment_PaymentTransaction(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID, string szFrontResPath,
            int iTransID, int iCompID, int iPayTypeID, string szCreditCardNoOrPaymentNote, int iCardTypeID, int iBankID, int iExpireMonth, int iExpireYear,
            string szCardHolderName, string szCreditCardApproveCode, out string szMessage)
        {
            // szMessage is an out parameter and so is set before any return.
            szMessage = "";
            Data_TransactionDetail trans = null;
            Data_TableDetail table = null;
            // The bill is computed first, and its totals are what the closed bill and the payment
            // record; its codes are returned unchanged.
            int iResult = GetTransactionDetailFromTransactionID(dbUtil, conn, dtNow, iShopID, iComputerID, iStaffID, iTransID, iCompID, ref trans, ref table, ref szMessage);
            if (iResult != 0) return iResult;
            // Only a bill with status NotComplete can be paid; anything else answers -3 before any
            // write.
            if (trans.TransactionStatusID != (int)POSData_ModuleProgram.TransactionStatus.NotComplete)
            {
                szMessage = "This bill is not open : " + iTransID + "/" + iCompID;
                return -3;
            }

            // pBill serves the copies and deletes below. The OrderTransaction insert binds its own
            // list: its SessionID is the shop's highest for the bill's sale date, 0 when there is
            // none, its receipt number is ClassLibOrderTrans.GetMaxReceiptID plus 1, and its VAT
            // and service charge are the rounded totals of trans.
            MySqlParameter[] pBill = new MySqlParameter[] { new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID) };
            // The receipt number as ClassLibOrderTrans numbers a closed bill: the shop's next in
            // this month of the Buddhist-era year.
            dbUtil.sqlExecute("INSERT INTO OrderTransaction (TransactionID, ComputerID, OpenTime, OpenStaffID, DocType, ReceiptYear, ReceiptMonth, ReceiptID, SessionID, CloseComputerID, "
                + "HasOrder, NoCustomer, SaleDate, ShopID, TransactionStatusID, SaleMode, MemberDiscountID, QueueName, TransactionNote, UpdateDate, PaidTime, PaidStaffID, "
                + "TransactionVat, ServiceCharge, VatPercent, ServiceChargePercent, IsCalculateServiceCharge) "
                + "SELECT TransactionID, ComputerID, OpenTime, OpenStaffID, 8, @year, @month, "
                + "@receiptId, (SELECT COALESCE(MAX(SessionID), 0) FROM Session WHERE ProductLevelID=@shopId AND SessionDate=F.SaleDate), @computerId, "
                + "HasOrder, NoCustomer, SaleDate, ShopID, 2, SaleMode, MemberDiscountID, QueueName, TransactionNote, @now, @now, @staffId, "
                + "@vat, @serviceCharge, @vatPercent, @serviceChargePercent, 1 FROM OrderTransactionFront F WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID),
                new MySqlParameter("@shopId", trans.ShopID), new MySqlParameter("@now", dtNow), new MySqlParameter("@staffId", iStaffID),
                new MySqlParameter("@computerId", iComputerID), new MySqlParameter("@year", DateTime.Today.Year + 543), new MySqlParameter("@month", DateTime.Today.Month),
                new MySqlParameter("@receiptId", ClassLibOrderTrans.GetMaxReceiptID(conn, dbUtil, trans.ShopID) + 1),
                new MySqlParameter("@vat", trans.fVatAmount), new MySqlParameter("@serviceCharge", trans.fServiceChargeAmount),
                new MySqlParameter("@vatPercent", trans.fVatPercent), new MySqlParameter("@serviceChargePercent", trans.fServiceChargePercent));
            // Every line row of the bill is copied, whatever its OrderStatusID, keeping its
            // OrderDetailID so that its copied discount row still matches it.
            dbUtil.sqlExecute("INSERT INTO OrderDetail (OrderDetailID, TransactionID, ComputerID, ProductID, ProductSetType, OrderStatusID, SaleMode, Amount, Price, RetailPrice, "
                + "OrderStaffID, OrderComputerID) SELECT OrderDetailID, TransactionID, ComputerID, ProductID, ProductSetType, OrderStatusID, SaleMode, Amount, Price, RetailPrice, "
                + "OrderStaffID, OrderComputerID FROM OrderDetailFront WHERE TransactionID=@transId AND ComputerID=@compId", conn, pBill);
            dbUtil.sqlExecute("INSERT INTO OrderDiscountDetail (OrderDetailID, TransactionID, ComputerID, FoodID, MemberDiscount, StaffDiscount, CouponDiscount, OtherPercentDiscount, "
                + "EachProductOtherDiscount, VoucherDiscount, PricePromotionDiscount, SalePrice, TotalRetailPrice, TotalPrice) SELECT OrderDetailID, TransactionID, ComputerID, FoodID, "
                + "MemberDiscount, StaffDiscount, CouponDiscount, OtherPercentDiscount, EachProductOtherDiscount, VoucherDiscount, PricePromotionDiscount, SalePrice, TotalRetailPrice, "
                + "TotalPrice FROM OrderDiscountDetailFront WHERE TransactionID=@transId AND ComputerID=@compId", conn, pBill);
            // One PayDetail row with ID 1 pays the whole fTotalPayAmount; the bank and card type
            // IDs go to the BankName and CreditCardType columns.
            dbUtil.sqlExecute("INSERT INTO PayDetail (PayDetailID, TransactionID, ComputerID, PayTypeID, Amount, CreditCardNo, ExpireMonth, ExpireYear, BankName, CreditCardType, "
                + "CardHolderName, ApproveCode) VALUES (1, @transId, @compId, @payTypeId, @amount, @cardNo, @expireMonth, @expireYear, @bankId, @cardTypeId, @holder, @approveCode)", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID),
                new MySqlParameter("@payTypeId", iPayTypeID), new MySqlParameter("@amount", trans.fTotalPayAmount),
                new MySqlParameter("@cardNo", szCreditCardNoOrPaymentNote), new MySqlParameter("@expireMonth", iExpireMonth), new MySqlParameter("@expireYear", iExpireYear),
                new MySqlParameter("@bankId", iBankID), new MySqlParameter("@cardTypeId", iCardTypeID), new MySqlParameter("@holder", szCardHolderName),
                new MySqlParameter("@approveCode", szCreditCardApproveCode));
            // TableNoForOrder is not in this list, unlike in CloseTable: the table's link to the
            // bill stays, which is how GetOpenTransactionIDComputerIDFromTableID still finds the
            // paid bill.
            string[] szFrontTables = new string[] { "OrderDetailFront", "OrderDiscountDetailFront", "OrderCommentLinkFront", "OrderProductSetLinkDetailFront", "OrderTransactionFront" };
            foreach (string szFront in szFrontTables)
                dbUtil.sqlExecute("DELETE FROM " + szFront + " WHERE TransactionID=@transId AND ComputerID=@compId", conn, pBill);
            // Only the bill's own table is set to status 3.
            dbUtil.sqlExecute("UPDATE TableNo SET Status=3 WHERE TableID=@tableId", conn, new MySqlParameter("@tableId", trans.TableID));
            return 0;
        }

        /// <summary>
        /// The order lines of the table's open bill with their kitchen state: every round, or
        /// only the last (bListAllProcessData false).
        /// </summary>
        public static int ListLastOrderDetailAndCheckerProcessFromTableID(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID, int iTableID,
            bool bListAllProcessData, ref List<Data_OrderAndProcessDetail> list, out string szMessage)
        {
            // szMessage is an out parameter and is set first.
            szMessage = "";
            int iTransID = 0, iCompID = 0;
            // The table's bill is resolved; its negative code is returned unchanged and list is
            // then left as it was.
            int iResult = GetOpenTransactionIDComputerIDFromTableID(dbUtil, conn, iShopID, iTableID, ref iTransID, ref iCompID, ref szMessage);
            if (iResult != 0) return iResult;

            list = ListOrderAndProcessDetail(dbUtil, conn, iTransID, iCompID);
            // For the last round only, the highest round number is found and only its lines kept:
            // rounds 1, 1 and 2 keep the line of round 2. An empty list stays empty.
            if (bListAllProcessData) return 0;
            int iLastRound = 0;
            foreach (Data_OrderAndProcessDetail xLine in list)
            {
                if (xLine.iRoundNo > iLastRound) iLastRound = xLine.iRoundNo;
            }
            List<Data_OrderAndProcessDetail> listLastRound = new List<Data_OrderAndProcessDetail>();
            foreach (Data_OrderAndProcessDetail xLine in list)
            {
                if (xLine.iRoundNo == iLastRound) listLastRound.Add(xLine);
            }
            list = listLastRound;
            return 0;
        }

        /// <summary>
        /// The order lines of a bill with their kitchen state and order round.
        /// </summary>
        public static int ListOrderDetailAndCheckerProcessFromTransactionID(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTransID, int iCompID, out List<Data_OrderAndProcessDetail> list, out string szMessage)
        {
            // The bill is not checked for being there; an unknown bill gives the list
            // ClassLibTableTrans.ListOrderProcess returns for it, with result 0.
            szMessage = "";
            list = ListOrderAndProcessDetail(dbUtil, conn, iTransID, iCompID);
            return 0;
        }

        /// <summary>
        /// The live lines of a bill with their kitchen state and order round, by the time they
        /// were sent.
        /// </summary>
        private static List<Data_OrderAndProcessDetail> ListOrderAndProcessDetail(CDBUtil dbUtil, MySqlConnection conn, int iTransID, int iCompID)
        {
            List<Data_OrderAndProcessDetail> list = new List<Data_OrderAndProcessDetail>();
            // ClassLibTableTrans.ListOrderProcess supplies the rows, called with true, and
            // SetOrderProcess fills each line from its row; the round is read from the row's
            // RoundNo column.
            foreach (DataRow dr in ClassLibTableTrans.ListOrderProcess(conn, dbUtil, iTransID, iCompID, true).Rows)
            {
                Data_OrderAndProcessDetail xLine = new Data_OrderAndProcessDetail();
                ClassLibTableTrans.SetOrderProcess(conn, dbUtil, dr, xLine);
                xLine.iRoundNo = int.Parse(dr["RoundNo"].ToString());
                list.Add(xLine);
            }
            return list;
        }

        /// <summary>
        /// What a table's barcode (TableBarCode) leads to: the table, its open bill with its lines
        /// and their kitchen state, and the bill's current order round. -1 for an unknown code.
        /// </summary>
        public static int TableBarCode_GetTransactionDetailAndCheckerProcess(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            string szTableBarCode, out Data_TableBarCodeAndTransactionOrderDetail data, out string szMessage)
        {
            szMessage = "";
            // data is created first, so the out parameter holds the barcode and an empty list even
            // when -1 is answered.
            data = new Data_TableBarCodeAndTransactionOrderDetail();
            data.szTableBarCode = szTableBarCode;
            data.xListOrderProcess = new List<Data_OrderAndProcessDetail>();
            // The code must belong to this shop and not be deleted; the join supplies the table's
            // name.
            DataTable dtCode = dbUtil.List("SELECT A.TableBarCodeID, A.TableID, B.TableName FROM TableBarCode A JOIN TableNo B ON B.TableID=A.TableID "
                + "WHERE A.BarCode=@barCode AND A.ShopID=@shopId AND A.Deleted=0", conn, new MySqlParameter("@barCode", szTableBarCode), new MySqlParameter("@shopId", iShopID));
            if (dtCode.Rows.Count == 0)
            {
                szMessage = "Table barcode not found : " + szTableBarCode;
                return -1;
            }
            data.iTableBarCodeID = int.Parse(dtCode.Rows[0]["TableBarCodeID"].ToString());
            data.iTableID = int.Parse(dtCode.Rows[0]["TableID"].ToString());
            data.szTableName = dtCode.Rows[0]["TableName"].ToString();

            int iTransID = 0, iCompID = 0;
            string szNoBill = "";
            // A table without an open bill answers 0 with only the barcode and table fields set;
            // the lookup's message is not passed on.
            if (GetOpenTransactionIDComputerIDFromTableID(dbUtil, conn, iShopID, data.iTableID, ref iTransID, ref iCompID, ref szNoBill) != 0) return 0;
            Data_TableDetail table = null;
            // data.xTransactionDetail is passed by reference, so the bill lands in it directly.
            int iResult = GetTransactionDetailFromTransactionID(dbUtil, conn, dtNow, iShopID, iComputerID, iStaffID, iTransID, iCompID, ref data.xTransactionDetail, ref table, ref szMessage);
            if (iResult != 0) return iResult;
            data.iTransactionID = iTransID;
            data.iComputerID = iCompID;
            data.xListOrderProcess = ListOrderAndProcessDetail(dbUtil, conn, iTransID, iCompID);
            // The round number counts the send times of the bill's lines.
            data.iCurrentRoundNo = TableBarCode_GetCurrentNoForProcessOrder(dbUtil, conn, dtNow, iShopID, iComputerID, iStaffID, iTransID, iCompID, data.iTableBarCodeID);
            return 0;
        }

        /// <summary>
        /// The current order round of a bill: how many times orders were sent to it.
        /// </summary>
        public static int TableBarCode_GetCurrentNoForProcessOrder(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTransID, int iCompID, int iTableBarCodeID)
        {
            // Rounds are distinct SubmitOrderDateTime values over every line of the bill, live or
            // not; lines with a NULL send time are not counted. Three lines sent at two times give
            // 2.
            DataTable dtRound = dbUtil.List("SELECT COUNT(DISTINCT SubmitOrderDateTime) FROM OrderDetailFront WHERE TransactionID=@transId AND ComputerID=@compId", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID));
            return int.Parse(dtRound.Rows[0][0].ToString());
        }

        /// <summary>
        /// False, with the product names in szResult, when the products of szProductList ("1, 2")
        /// and the live lines of the bill hold a pair that ProductNotOrderTogether forbids.
        /// </summary>
        public static bool CheckValidNotOrderTogether(CDBUtil dbUtil, MySqlConnection conn, int iTransID, int iCompID, string szProductList, ref string szResult)
        {
            List<int> listProductID = new List<int>();
            // The list is split on commas and each part trimmed: "1, 2" gives 1 and 2. A part that
            // is not a number throws, and the method catches nothing.
            foreach (string szProductID in szProductList.Split(','))
                listProductID.Add(int.Parse(szProductID.Trim()));
            // The live lines of the bill join the list, so a forbidden pair can be made of a new
            // product and one already ordered.
            foreach (DataRow dr in dbUtil.List("SELECT ProductID FROM OrderDetailFront WHERE TransactionID=@transId AND ComputerID=@compId AND OrderStatusID<3", conn,
                new MySqlParameter("@transId", iTransID), new MySqlParameter("@compId", iCompID)).Rows)
                listProductID.Add(int.Parse(dr["ProductID"].ToString()));

            // Every forbidden pair is read, with no shop filter; a pair whose product is missing
            // from Products drops out through the inner joins.
            DataTable dtPairs = dbUtil.List("SELECT A.ProductID, A.NotOrderWithProductID, P1.ProductName AS ProductName, P2.ProductName AS NotOrderWithName "
                + "FROM ProductNotOrderTogether A JOIN Products P1 ON P1.ProductID=A.ProductID JOIN Products P2 ON P2.ProductID=A.NotOrderWithProductID", conn);
            foreach (DataRow dr in dtPairs.Rows)
            {
                // Each pair is tested as stored, both products present in the combined list, and
                // the first pair found ends the check. A pair already both on the bill also
                // answers false, even when szProductList adds neither.
                if (listProductID.Contains(int.Parse(dr["ProductID"].ToString())) && listProductID.Contains(int.Parse(dr["NotOrderWithProductID"].ToString())))
                {
                    szResult = dr["ProductName"] + " cannot be ordered together with " + dr["NotOrderWithName"];
                    return false;
                }
            }
            szResult = "";
            return true;
        }
    }
}
