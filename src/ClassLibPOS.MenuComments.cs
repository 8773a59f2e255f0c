/*
 * Builds DataTables of menu items, comment groups, comments and item-to-comment pairs for one
 * shop. Each method runs SQL through dbFunc.List on the caller's open MySqlConnection and copies
 * the rows into a newly shaped table. Four methods first call ChkProductGroupLinkShop: when it
 * returns true they select by the shop's linked product groups, otherwise by a ProductLevelID
 * column equal to iShopID. The copy loops turn DBNull text into empty strings, renumber ordering
 * columns from 1 by result position, and stamp UpdateDate with the current time instead of a
 * stored value. Comment groups and comments share ProductDeptID as MenuCommentGroupID, which lets
 * the two tables be linked.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace WebService_mPOS
{
    public static partial class ClassLibPOS
    {
        /// <summary>
        /// Returns one row per menu item for the shop, plus a second, offset copy of the items that
        /// qualify, in menu display order. ProductLevelID and the dept and group ordering columns
        /// in the query serve only for sorting and are not copied to the result.
        /// </summary>
        public static DataTable GetMenuItemData(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            DataTable resultData = new DataTable("MenuItem");
            resultData.Columns.Add("MenuItemID", typeof(int));
            resultData.Columns.Add("ProductID", typeof(int));
            resultData.Columns.Add("MenuDeptID", typeof(int));
            resultData.Columns.Add("MenuGroupID", typeof(int));
            resultData.Columns.Add("MenuName_0", typeof(string));
            resultData.Columns.Add("MenuName_1", typeof(string));
            resultData.Columns.Add("MenuName_2", typeof(string));
            resultData.Columns.Add("MenuName_3", typeof(string));

            resultData.Columns.Add("MenuDesc_0", typeof(string));
            resultData.Columns.Add("MenuDesc_1", typeof(string));
            resultData.Columns.Add("MenuDesc_2", typeof(string));
            resultData.Columns.Add("MenuDesc_3", typeof(string));

            resultData.Columns.Add("MenuLongDesc_0", typeof(string));
            resultData.Columns.Add("MenuLongDesc_1", typeof(string));
            resultData.Columns.Add("MenuLongDesc_2", typeof(string));
            resultData.Columns.Add("MenuLongDesc_3", typeof(string));

            resultData.Columns.Add("MenuShortName_0", typeof(string));
            resultData.Columns.Add("MenuShortName_1", typeof(string));
            resultData.Columns.Add("MenuShortName_2", typeof(string));
            resultData.Columns.Add("MenuShortName_3", typeof(string));

            resultData.Columns.Add("MenuImageLink", typeof(string));
            resultData.Columns.Add("MenuActivate", typeof(int));
            resultData.Columns.Add("MenuItemOrdering", typeof(int));
            resultData.Columns.Add("UpdateDate", typeof(string));

            // The link check picks how the shop's items are selected: through
            // ProductLevelLinkProductGroup when true, or directly by MenuItem.ProductLevelID when
            // false.
            bool bLinkShopID = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szProductGroup = bLinkShopID ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";

            string szSQL = "";
            if (bLinkShopID)
            {
                // The first UNION arm returns items with their stored IDs. The second returns them
                // again with MenuItemID and ProductID raised by 1000000, so MenuItemID 25 becomes
                // 1000025; because the IDs differ, UNION never merges the two copies. The second
                // arm keeps only products with ProductSet 0 or 1 that are not a MaterialID in the
                // components of any ProductSet 2 product. A menu group counts for the shop when
                // its MenuGroupID appears as a ProductGroupID linked to ProductLevelID iShopID.
                szSQL
                // General Item
                = "SELECT * FROM ( "
                + "SELECT B.MenuItemID,B.ProductID,B.MenuDeptID,B.MenuGroupID,B.ProductLevelID,B.MenuName_0,B.MenuName_1,B.MenuName_2,B.MenuName_3, "
                + " B.MenuDesc_0,B.MenuDesc_1,B.MenuDesc_2,B.MenuDesc_3, "
                + " B.MenuLongDesc_0,B.MenuLongDesc_1,B.MenuLongDesc_2,B.MenuLongDesc_3,B.MenuShortName_0,B.MenuShortName_1,B.MenuShortName_2,B.MenuShortName_3, "
                + " B.MenuImageLink,B.MenuItemOrdering,B.UpdateDate, C.MenuDeptOrdering, D.MenuGroupOrdering, B.Activate "
                + "FROM Products A, MenuItem B, MenuDept C, MenuGroup D, ProductLevelLinkProductGroup E "
                + "WHERE A.ProductID=B.ProductID "
                + "AND B.MenuDeptID=C.MenuDeptID "
                + "AND C.MenuGroupID=D.MenuGroupID "
                + "AND D.MenuGroupID=E.ProductGroupID "
                + "AND E.ProductLevelID=" + iShopID + " "
                + "AND A.Deleted=0 "
                + "UNION "
                // Optional Item
                + "SELECT B.MenuItemID+1000000 As MenuItemID,B.ProductID+1000000 As ProductID,B.MenuDeptID,B.MenuGroupID,B.ProductLevelID,B.MenuName_0,B.MenuName_1,B.MenuName_2,B.MenuName_3, "
                + "B.MenuDesc_0,B.MenuDesc_1,B.MenuDesc_2,B.MenuDesc_3,"
                + "B.MenuLongDesc_0,B.MenuLongDesc_1,B.MenuLongDesc_2,B.MenuLongDesc_3,B.MenuShortName_0,B.MenuShortName_1,B.MenuShortName_2,B.MenuShortName_3, "
                + "B.MenuImageLink,B.MenuItemOrdering,B.UpdateDate, C.MenuDeptOrdering, D.MenuGroupOrdering, B.Activate "
                + "FROM Products A, MenuItem B, MenuDept C, MenuGroup D, ProductLevelLinkProductGroup E "
                + "WHERE A.ProductID=B.ProductID "
                + "AND B.MenuDeptID=C.MenuDeptID "
                + "AND C.MenuGroupID=D.MenuGroupID "
                + "AND D.MenuGroupID=E.ProductGroupID "
                + "AND A.Deleted=0  "
                + "AND A.ProductSet IN (0,1) "
                + "AND E.ProductLevelID=" + iShopID + " "
                + "AND A.ProductID NOT IN "
                + "(SELECT MaterialID FROM Products p, ProductComponent pp where p.ProductID=pp.ProductID AND p.ProductSet=2) "
                + ") AA ORDER BY MenuGroupOrdering, MenuDeptOrdering, MenuItemOrdering, MenuName_0";
            }
            else
            {
                // Same two-arm UNION and ordering as the linked query, but the shop is matched by
                // MenuItem.ProductLevelID, so no link-table rows are needed.
                szSQL
                 // General Item
                 = "SELECT * FROM ( "
                 + "SELECT B.MenuItemID,B.ProductID,B.MenuDeptID,B.MenuGroupID,B.ProductLevelID,B.MenuName_0,B.MenuName_1,B.MenuName_2,B.MenuName_3, "
                 + " B.MenuDesc_0,B.MenuDesc_1,B.MenuDesc_2,B.MenuDesc_3, "
                 + " B.MenuLongDesc_0,B.MenuLongDesc_1,B.MenuLongDesc_2,B.MenuLongDesc_3,B.MenuShortName_0,B.MenuShortName_1,B.MenuShortName_2,B.MenuShortName_3, "
                 + " B.MenuImageLink,B.MenuItemOrdering,B.UpdateDate, C.MenuDeptOrdering, D.MenuGroupOrdering, B.Activate "
                 + "FROM Products A, MenuItem B, MenuDept C, MenuGroup D "
                 + "WHERE A.ProductID=B.ProductID "
                 + "AND B.MenuDeptID=C.MenuDeptID "
                 + "AND C.MenuGroupID=D.MenuGroupID "
                 + "AND B.ProductLevelID=" + iShopID + " "
                 + "AND A.Deleted=0 "
                 + "UNION "
                 // Optional Item
                 + "SELECT B.MenuItemID+1000000 As MenuItemID,B.ProductID+1000000 As ProductID,B.MenuDeptID,B.MenuGroupID,B.ProductLevelID,B.MenuName_0,B.MenuName_1,B.MenuName_2,B.MenuName_3, "
                 + "B.MenuDesc_0,B.MenuDesc_1,B.MenuDesc_2,B.MenuDesc_3,"
                 + "B.MenuLongDesc_0,B.MenuLongDesc_1,B.MenuLongDesc_2,B.MenuLongDesc_3,B.MenuShortName_0,B.MenuShortName_1,B.MenuShortName_2,B.MenuShortName_3, "
                 + "B.MenuImageLink,B.MenuItemOrdering,B.UpdateDate, C.MenuDeptOrdering, D.MenuGroupOrdering, B.Activate "
                 + "FROM Products A, MenuItem B, MenuDept C, MenuGroup D "
                 + "WHERE A.ProductID=B.ProductID "
                 + "AND B.MenuDeptID=C.MenuDeptID "
                 + "AND C.MenuGroupID=D.MenuGroupID "
                 + "AND A.Deleted=0  "
                 + "AND A.ProductSet IN (0,1) "
                 + "AND B.ProductLevelID=" + iShopID + " "
                 + "AND A.ProductID NOT IN "
                 + "(SELECT MaterialID FROM Products p, ProductComponent pp where p.ProductID=pp.ProductID AND p.ProductSet=2) "
                 + ") AA ORDER BY MenuGroupOrdering, MenuDeptOrdering, MenuItemOrdering, MenuName_0";
            }


            // The outer ORDER BY sorts by group ordering, then dept ordering, then item ordering,
            // then name; the loop below turns that row order into MenuItemOrdering.
            DataTable dt = dbFunc.List(szSQL, conn);

            // A fixed en-US culture keeps the UpdateDate text independent of the server's regional
            // settings.
            System.Globalization.CultureInfo DateCult = new System.Globalization.CultureInfo("en-US");

            for (Int32 index = 0; index < dt.Rows.Count; index++)
            {
                DataRow row = resultData.NewRow();

                row["MenuItemID"] = dt.Rows[index]["MenuItemID"];
                row["ProductID"] = dt.Rows[index]["ProductID"];
                row["MenuDeptID"] = dt.Rows[index]["MenuDeptID"];
                row["MenuGroupID"] = dt.Rows[index]["MenuGroupID"];
                // Text columns map DBNull to an empty string, so names, descriptions and the image
                // link are never null in the result; the ID columns and Activate are copied as
                // they come.
                row["MenuName_0"] = dt.Rows[index]["MenuName_0"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuName_0"];
                row["MenuName_1"] = dt.Rows[index]["MenuName_1"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuName_1"];
                row["MenuName_2"] = dt.Rows[index]["MenuName_2"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuName_2"];
                row["MenuName_3"] = dt.Rows[index]["MenuName_3"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuName_3"];

                row["MenuDesc_0"] = dt.Rows[index]["MenuDesc_0"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuDesc_0"];
                row["MenuDesc_1"] = dt.Rows[index]["MenuDesc_1"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuDesc_1"];
                row["MenuDesc_2"] = dt.Rows[index]["MenuDesc_2"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuDesc_2"];
                row["MenuDesc_3"] = dt.Rows[index]["MenuDesc_3"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuDesc_3"];

                row["MenuLongDesc_0"] = dt.Rows[index]["MenuLongDesc_0"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuLongDesc_0"];
                row["MenuLongDesc_1"] = dt.Rows[index]["MenuLongDesc_1"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuLongDesc_1"];
                row["MenuLongDesc_2"] = dt.Rows[index]["MenuLongDesc_2"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuLongDesc_2"];
                row["MenuLongDesc_3"] = dt.Rows[index]["MenuLongDesc_3"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuLongDesc_3"];

                row["MenuShortName_0"] = dt.Rows[index]["MenuShortName_0"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuShortName_0"];
                row["MenuShortName_1"] = dt.Rows[index]["MenuShortName_1"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuShortName_1"];
                row["MenuShortName_2"] = dt.Rows[index]["MenuShortName_2"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuShortName_2"];
                row["MenuShortName_3"] = dt.Rows[index]["MenuShortName_3"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuShortName_3"];

                row["MenuImageLink"] = dt.Rows[index]["MenuImageLink"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuImageLink"];
                // The source column Activate is renamed MenuActivate in the output.
                row["MenuActivate"] = dt.Rows[index]["Activate"];
                // Ordering is replaced by the 1-based position in the sorted result, so stored
                // values 5, 5, 9 become 1, 2, 3 and tied rows get distinct numbers.
                row["MenuItemOrdering"] = index + 1;
                // UpdateDate is the time of this call, not MenuItem.UpdateDate from the query. It
                // is read for each row, so rows built across a clock tick can differ.
                row["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, DateCult);

                resultData.Rows.Add(row);
            }

            resultData.TableName = "MenuItem";

            LogInfo.WriteLogInfo("+ GetMenuItemData");

            return resultData;
        }

        /// <summary>
        /// Lists the active, undeleted departments of the shop's undeleted comment groups
        /// (IsComment=1) as comment groups, ordered by ProductDeptOrdering. Unlike the comment data
        /// methods, it filters only by ProductGroup.ProductLevelID and does not call
        /// ChkProductGroupLinkShop.
        /// </summary>
        public static DataTable GetMenuCommentGroup(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            DataTable resultData = new DataTable("MenuCommentGroup");
            resultData.Columns.Add("MenuCommentGroupID", typeof(int));
            resultData.Columns.Add("MenuCommentGroupName_0", typeof(string));
            resultData.Columns.Add("MenuCommentGroupName_1", typeof(string));
            resultData.Columns.Add("UpdateDate", typeof(string));

            string szSQLFormat
            = "SELECT * FROM ProductDept A JOIN ProductGroup B ON A.ProductGroupID=B.ProductGroupID WHERE B.IsComment=1 AND B.Deleted=0 AND A.Deleted=0 AND A.ProductDeptActivate=1 AND B.ProductLevelID={0} ORDER BY A.ProductDeptOrdering";

            // iShopID is an int, so formatting it into {0} inserts only digits; the full statement
            // is logged before it runs.
            string szSQL = String.Format(szSQLFormat, iShopID);
            LogInfo.WriteLogInfo(szSQL);
            DataTable dt = dbFunc.List(szSQL, conn);

            System.Globalization.CultureInfo DateCult = new System.Globalization.CultureInfo("en-US");

            for (Int32 index = 0; index < dt.Rows.Count; index++)
            {
                DataRow row = resultData.NewRow();

                // The department ID becomes the group ID. GetMenuCommentData emits the same
                // ProductDeptID as each comment's MenuCommentGroupID, which ties the two tables
                // together.
                row["MenuCommentGroupID"] = dt.Rows[index]["ProductDeptID"];
                row["MenuCommentGroupName_0"] = dt.Rows[index]["ProductDeptName"] == System.DBNull.Value ? "" : dt.Rows[index]["ProductDeptName"];
                // Both name columns receive the same ProductDeptName, because the query supplies a
                // single department name.
                row["MenuCommentGroupName_1"] = dt.Rows[index]["ProductDeptName"] == System.DBNull.Value ? "" : dt.Rows[index]["ProductDeptName"];
                row["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, DateCult);

                resultData.Rows.Add(row);
            }

            resultData.TableName = "MenuCommentGroup";

            LogInfo.WriteLogInfo("+ GetMenuCommentGroup");

            return resultData;
        }

        /// <summary>
        /// Lists the active, undeleted products in comment groups (IsComment=1) as menu comments,
        /// ordered by ProductOrdering, with names taken from the product's own name columns.
        /// </summary>
        public static DataTable GetMenuCommentData(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            DataTable resultData = new DataTable("MenuComment");
            resultData.Columns.Add("MenuCommentID", typeof(int));
            resultData.Columns.Add("MenuCommentGroupID", typeof(int));
            resultData.Columns.Add("MenuCommentName_0", typeof(string));
            resultData.Columns.Add("MenuCommentName_1", typeof(string));
            resultData.Columns.Add("MenuCommentName_2", typeof(string));
            resultData.Columns.Add("MenuCommentName_3", typeof(string));
            resultData.Columns.Add("MenuCommentOrdering", typeof(int));
            resultData.Columns.Add("UpdateDate", typeof(string));

            bool bLinkShopID = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szProductGroup = bLinkShopID ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";

            string szSQL = "";
            string szSQLFormat = "";
            if (bLinkShopID)
            {
                // With linked groups, szProductGroup is pasted directly after IN, so it must
                // already be a parenthesized, comma-separated ID list. An empty list such as () is
                // a MySQL syntax error. This branch selects groups by ID only and does not check
                // ProductLevelID.
                szSQL
                = "SELECT ProductID, A.ProductDeptID, ProductName, ProductName1, ProductPocketName FROM Products A JOIN ProductDept B on A.ProductDeptID=B.ProductDeptID JOIN ProductGroup C ON C.ProductGroupID=B.ProductGroupID WHERE C.IsComment=1 AND A.Deleted=0 AND A.ProductActivate=1 AND C.ProductGroupID IN " + szProductGroup + " ORDER BY ProductOrdering";
            }
            else
            {
                // Without links, comment groups are chosen by the group's own ProductLevelID.
                szSQLFormat = "SELECT ProductID, A.ProductDeptID, ProductName, ProductName1, ProductPocketName FROM Products A JOIN ProductDept B on A.ProductDeptID=B.ProductDeptID JOIN ProductGroup C ON C.ProductGroupID=B.ProductGroupID WHERE C.IsComment=1 AND A.Deleted=0 AND A.ProductActivate=1 AND C.ProductLevelID={0} ORDER BY A.ProductOrdering";
                szSQL = String.Format(szSQLFormat, iShopID);
            }

            DataTable dt = dbFunc.List(szSQL, conn);


            System.Globalization.CultureInfo DateCult = new System.Globalization.CultureInfo("en-US");

            for (Int32 index = 0; index < dt.Rows.Count; index++)
            {
                DataRow row = resultData.NewRow();

                // The product's ID becomes the comment ID. It is the same ProductID that the
                // pairing method at the end of this class returns as MenuCommentID.
                row["MenuCommentID"] = dt.Rows[index]["ProductID"];
                row["MenuCommentGroupID"] = dt.Rows[index]["ProductDeptID"];
                row["MenuCommentName_0"] = dt.Rows[index]["ProductName"] == System.DBNull.Value ? "" : dt.Rows[index]["ProductName"];
                row["MenuCommentName_1"] = dt.Rows[index]["ProductName1"] == System.DBNull.Value ? "" : dt.Rows[index]["ProductName1"];
                // The third name slot takes ProductPocketName and the fourth is set to empty,
                // because the query reads only three product name fields.
                row["MenuCommentName_2"] = dt.Rows[index]["ProductPocketName"] == System.DBNull.Value ? "" : dt.Rows[index]["ProductPocketName"];
                row["MenuCommentName_3"] = "";
                // Ordering is the 1-based position after ORDER BY ProductOrdering, so the third
                // row returned gets 3.
                row["MenuCommentOrdering"] = index + 1;
                row["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, DateCult);

                resultData.Rows.Add(row);
            }

            resultData.TableName = "MenuComment";

            LogInfo.WriteLogInfo("+ GetMenuCommentData");

            return resultData;
        }

        /// <summary>
        /// Takes comment groups from the departments that hold at least one undeleted product with
        /// ProductSet 14 or 15, instead of from IsComment groups. It returns the same columns and
        /// table name as GetMenuCommentGroup.
        /// </summary>
        public static DataTable GetMenuCommentGroupV2(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            DataTable resultData = new DataTable("MenuCommentGroup");
            resultData.Columns.Add("MenuCommentGroupID", typeof(int));
            resultData.Columns.Add("MenuCommentGroupName_0", typeof(string));
            resultData.Columns.Add("MenuCommentGroupName_1", typeof(string));
            resultData.Columns.Add("UpdateDate", typeof(string));

            // The WHERE tests on b.Deleted, c.Deleted and c.ProductLevelID are false when a left
            // join finds no row, so the left joins act as inner joins. GROUP BY b.ProductDeptID
            // then folds all products of one department into one row, so three qualifying products
            // in department 7 yield a single row for 7.
            string szSQL
                        = "select b.* "
                        + "from products a "
                        + " left join productdept b "
                        + " on a.ProductDeptID=b.ProductDeptID "
                        + " left join productgroup c "
                        + " on b.ProductGroupID=c.ProductGroupID "
                        + " where a.ProductSet in(14, 15) "
                        + " and a.Deleted=0 "
                        + " and b.Deleted=0 "
                        + " and c.Deleted=0 "
                        + " and c.ProductLevelID=" + iShopID
                        + " group by b.ProductDeptID "
                        + " order by b.ProductDeptOrdering ";

            LogInfo.WriteLogInfo(szSQL);
            DataTable dt = dbFunc.List(szSQL, conn);

            System.Globalization.CultureInfo DateCult = new System.Globalization.CultureInfo("en-US");

            for (Int32 index = 0; index < dt.Rows.Count; index++)
            {
                DataRow row = resultData.NewRow();

                // The mapping matches GetMenuCommentGroup: the department ID becomes the group ID
                // and the department name fills both name columns.
                row["MenuCommentGroupID"] = dt.Rows[index]["ProductDeptID"];
                row["MenuCommentGroupName_0"] = dt.Rows[index]["ProductDeptName"] == System.DBNull.Value ? "" : dt.Rows[index]["ProductDeptName"];
                row["MenuCommentGroupName_1"] = dt.Rows[index]["ProductDeptName"] == System.DBNull.Value ? "" : dt.Rows[index]["ProductDeptName"];
                row["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, DateCult);

                resultData.Rows.Add(row);
            }

            resultData.TableName = "MenuCommentGroup";

            LogInfo.WriteLogInfo("+ GetMenuCommentGroup");

            return resultData;
        }

        /// <summary>
        /// Selects products with ProductSet 14 or 15 instead of products in IsComment groups, and
        /// keeps the columns and ordering rule of GetMenuCommentData. Its group IDs line up with
        /// GetMenuCommentGroupV2. Unlike GetMenuCommentData, neither branch filters on
        /// ProductActivate.
        /// </summary>
        public static DataTable GetMenuCommentDataV2(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            DataTable resultData = new DataTable("MenuComment");
            resultData.Columns.Add("MenuCommentID", typeof(int));
            resultData.Columns.Add("MenuCommentGroupID", typeof(int));
            resultData.Columns.Add("MenuCommentName_0", typeof(string));
            resultData.Columns.Add("MenuCommentName_1", typeof(string));
            resultData.Columns.Add("MenuCommentName_2", typeof(string));
            resultData.Columns.Add("MenuCommentName_3", typeof(string));
            resultData.Columns.Add("MenuCommentOrdering", typeof(int));
            resultData.Columns.Add("UpdateDate", typeof(string));

            bool bLinkShopID = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szProductGroup = bLinkShopID ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";

            string szSQL = "";
            string szSQLFormat = "";
            if (bLinkShopID)
            {
                // Linked branch: szProductGroup is concatenated after IN and must be a
                // parenthesized ID list; groups are matched by ID, not by ProductLevelID.
                szSQL
                = "SELECT a.ProductID, a.ProductDeptID, a.ProductName, a.ProductName1, a.ProductPocketName "
                + " FROM products a "
                + " left join productdept b "
                + " on a.ProductDeptID=b.ProductDeptID "
                + " left join productgroup c "
                + " on b.ProductGroupID=c.ProductGroupID "
                + " where a.Deleted=0 "
                + " and a.ProductSet in(14, 15) "
                + " and b.Deleted=0 "
                + " AND c.ProductGroupID IN " + szProductGroup + " ORDER BY a.ProductOrdering";
            }
            else
            {
                // Unlinked branch: groups are matched by c.ProductLevelID. iShopID is already
                // concatenated, so the String.Format below finds no placeholder and returns the
                // text unchanged.
                szSQLFormat = "SELECT a.ProductID, a.ProductDeptID, a.ProductName, a.ProductName1, a.ProductPocketName "
                    + " FROM products a "
                    + " left join ProductDept b "
                    + " on a.ProductDeptID=b.ProductDeptID "
                    + " left join ProductGroup c "
                    + " on b.ProductGroupID=c.ProductGroupID "
                    + " WHERE a.Deleted=0 "
                    + " and a.ProductSet in (14, 15) "
                    + " and b.Deleted=0 "
                    + " and c.Deleted=0 "
                    + " and c.ProductLevelID=" + iShopID + " ORDER BY a.ProductOrdering";
                szSQL = String.Format(szSQLFormat, iShopID);
            }

            DataTable dt = dbFunc.List(szSQL, conn);


            System.Globalization.CultureInfo DateCult = new System.Globalization.CultureInfo("en-US");

            for (Int32 index = 0; index < dt.Rows.Count; index++)
            {
                DataRow row = resultData.NewRow();

                // Mapping matches GetMenuCommentData: ProductID is the comment ID, ProductDeptID
                // is the group ID, and the three product names fill the first three name slots.
                row["MenuCommentID"] = dt.Rows[index]["ProductID"];
                row["MenuCommentGroupID"] = dt.Rows[index]["ProductDeptID"];
                row["MenuCommentName_0"] = dt.Rows[index]["ProductName"] == System.DBNull.Value ? "" : dt.Rows[index]["ProductName"];
                row["MenuCommentName_1"] = dt.Rows[index]["ProductName1"] == System.DBNull.Value ? "" : dt.Rows[index]["ProductName1"];
                row["MenuCommentName_2"] = dt.Rows[index]["ProductPocketName"] == System.DBNull.Value ? "" : dt.Rows[index]["ProductPocketName"];
                // The fourth name slot is always empty, as in GetMenuCommentData.
                row["MenuCommentName_3"] = "";
                row["MenuCommentOrdering"] = index + 1;
                row["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, DateCult);

                resultData.Rows.Add(row);
            }

            resultData.TableName = "MenuComment";

            LogInfo.WriteLogInfo("+ GetMenuCommentData");

            return resultData;
        }

        /// <summary>
        /// Reads comments from the MenuComment table itself rather than from Products, and
        /// renumbers MenuCommentOrdering from 1 in stored order.
        /// </summary>
        public static DataTable GetMenuCommentData_Old(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            DataTable resultData = new DataTable("MenuComment");
            resultData.Columns.Add("MenuCommentID", typeof(int));
            resultData.Columns.Add("MenuCommentGroupID", typeof(int));
            resultData.Columns.Add("MenuCommentName_0", typeof(string));
            resultData.Columns.Add("MenuCommentName_1", typeof(string));
            resultData.Columns.Add("MenuCommentName_2", typeof(string));
            resultData.Columns.Add("MenuCommentName_3", typeof(string));
            resultData.Columns.Add("MenuCommentOrdering", typeof(int));
            resultData.Columns.Add("UpdateDate", typeof(string));

            bool bLinkShopID = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szProductGroup = bLinkShopID ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";

            string szSQL = "";
            if (bLinkShopID)
            {
                // The join keeps the shop's comments only when the shop has at least one link row.
                // Each link row repeats every comment, and DISTINCT folds the repeats back: three
                // link rows times ten comments give thirty joined rows and ten results.
                szSQL
                = "SELECT DISTINCT A.* FROM MenuComment A JOIN ProductlevelLinkProductGroup B ON A.ProductLevelID=B.ProductLevelID WHERE A.ProductLevelID=" + iShopID + " ORDER BY MenuCommentOrdering";
            }
            else
            {
                // Without links, every MenuComment row stored for the shop is returned.
                szSQL
                = "SELECT * FROM MenuComment WHERE ProductLevelID=" + iShopID + " ORDER BY MenuCommentOrdering";
            }

            DataTable dt = dbFunc.List(szSQL, conn);


            System.Globalization.CultureInfo DateCult = new System.Globalization.CultureInfo("en-US");

            for (Int32 index = 0; index < dt.Rows.Count; index++)
            {
                DataRow row = resultData.NewRow();

                row["MenuCommentID"] = dt.Rows[index]["MenuCommentID"];
                // Names come straight from the MenuComment name columns, with DBNull mapped to an
                // empty string.
                row["MenuCommentName_0"] = dt.Rows[index]["MenuCommentName_0"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuCommentName_0"];
                row["MenuCommentName_1"] = dt.Rows[index]["MenuCommentName_1"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuCommentName_1"];
                row["MenuCommentName_2"] = dt.Rows[index]["MenuCommentName_2"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuCommentName_2"];
                row["MenuCommentName_3"] = dt.Rows[index]["MenuCommentName_3"] == System.DBNull.Value ? "" : dt.Rows[index]["MenuCommentName_3"];
                row["MenuCommentOrdering"] = index + 1;
                row["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, DateCult);

                resultData.Rows.Add(row);
            }

            resultData.TableName = "MenuComment";

            LogInfo.WriteLogInfo("+ GetMenuCommentData");

            return resultData;
        }

        /// <summary>
        /// Returns pairs of item ProductID and comment ProductID when the program property read
        /// below holds 1. Otherwise it returns the two-column table with no rows.
        /// </summary>
        public static DataTable GetMenuFixComment(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string szSQL;
            DataTable queryTable;

            // Reads the setting row for ProgramTypeID 1 and PropertyID 52; only the first row's
            // PropertyValue is used.
            szSQL = "Select * From ProgramPropertyValue Where ProgramTypeID = 1 AND PropertyID = 52";
            queryTable = dbFunc.List(szSQL, conn);

            bool IsEnable;

            // A missing setting row leaves the feature off.
            if(queryTable.Rows.Count == 0)
            {
                IsEnable = false;
            }
            else
            {
                // PropertyValue must parse as an integer: 1 enables the pairs, while 2 and every
                // other integer disable them. A value that is not an integer, including an empty
                // one, makes int.Parse throw a FormatException, which ends the method.
                switch (int.Parse(queryTable.Rows[0]["PropertyValue"].ToString()))
                {
                    case 1:
                        IsEnable = true;
                        break;
                    case 2:
                        IsEnable = false;
                        break;
                    default:
                        IsEnable = false;
                        break;
                }
            }
            

            // The table is shaped before the IsEnable check, so a disabled setting still returns
            // both columns with zero rows.
            DataTable resultData = new DataTable("MenuFixComment");
            resultData.Columns.Add("MenuItemID", typeof(int));
            resultData.Columns.Add("MenuCommentID", typeof(int));

            if (IsEnable)
            {
                bool Flag = false;

                if (Flag)
                {
                    szSQL = "SELECT ProductID, ProductCode FROM Products";
                    queryTable = dbFunc.List(szSQL, conn);

                    szSQL = "SELECT * FROM ProductFixCommentData";
                    DataTable FixCommentTable = dbFunc.List(szSQL, conn);

                    for (int i = 0; i < FixCommentTable.Rows.Count; i++)
                    {
                        DataRow[] ProductExist = queryTable.Select("ProductCode='" + FixCommentTable.Rows[i]["ProductCode"] + "'");
                        DataRow[] CommentExist = queryTable.Select("ProductCode='" + FixCommentTable.Rows[i]["CommentCode"] + "'");

                        DataRow Row = resultData.NewRow();
                        if (ProductExist.Length > 0 && CommentExist.Length > 0)
                        {
                            Row["MenuItemID"] = ProductExist[0]["ProductID"].ToString();
                            Row["MenuCommentID"] = CommentExist[0]["ProductID"].ToString();
                            resultData.Rows.Add(Row);
                        }
                    }
                } else
                {
                    // ProductFixCommentData links products by code: ProductCode finds the item and
                    // CommentCode finds the comment, both in Products. Both products, their
                    // departments and their groups must be undeleted, and both groups must belong
                    // to iShopID. A code shared by two products yields a row for each, so one data
                    // row can produce several pairs.
                    szSQL = "SELECT "
                        + "p1.ProductID, "
                        + "p2.ProductID as CommentID "
                        + "FROM ProductFixCommentData ps, "
                        + "Products p1, ProductDept pd1, ProductGroup pg1, "
                        + "Products p2, ProductDept pd2, ProductGroup pg2 "
                        + "Where "
                        + "ps.ProductCode = p1.ProductCode "
                        + "AND ps.CommentCode = p2.ProductCode "
                        + "AND p1.Deleted = 0 "
                        + "AND p2.Deleted = 0 "
                        + "AND "
                        + "p1.ProductDeptID = pd1.ProductDeptID "
                        + "AND pd1.ProductGroupID = pg1.ProductGroupID "
                        + "AND "
                        + "p2.ProductDeptID = pd2.ProductDeptID "
                        + "AND pd2.ProductGroupID = pg2.ProductGroupID "
                        + "AND "
                        + "pg1.ProductLevelID = " + iShopID.ToString() + " AND pg2.ProductLevelID = " + iShopID.ToString() + " "
                        + "AND pd1.Deleted = 0 AND pg1.Deleted = 0 AND pd2.Deleted = 0 AND pg2.Deleted = 0 ";
                    DataTable FixCommentTable = dbFunc.List(szSQL, conn);
                    LogInfo.WriteLogInfo("+ FixCommentStatement : " + szSQL);
                    // Each result row becomes one pair. The IDs are written as strings, and the
                    // int columns convert them back to integers when stored.
                    for (int i = 0; i < FixCommentTable.Rows.Count; i++)
                    {
                        DataRow Row = resultData.NewRow();
                        Row["MenuItemID"] = FixCommentTable.Rows[i]["ProductID"].ToString();
                        Row["MenuCommentID"] = FixCommentTable.Rows[i]["CommentID"].ToString();
                        resultData.Rows.Add(Row);
                    }
                }
                
            }

            resultData.TableName = "MenuFixComment";

            // The logged row count is zero both when the setting is off and when no pairs match.
            LogInfo.WriteLogInfo("+ GetMenuFixComment : " + resultData.Rows.Count.ToString() + " Rows");

            return resultData;

        }
    }
}
