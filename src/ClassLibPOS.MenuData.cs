/*
 * Builds the fixed-schema DataTables a client needs to show a shop's menu: product components,
 * menu groups, departments and items, all read from the MySQL POS database over the caller's open
 * connection. Each method first asks ChkProductGroupLinkShop whether the shop's product groups
 * come through a link table. If they do, it filters by the IN list from GetProductGroupOfShopID;
 * if not, it filters by ProductLevelID equal to the shop ID. Query rows are then copied into a new
 * table: null text becomes empty, ordering becomes a 1-based position, and UpdateDate is the time
 * of the call. GetMenuItemDataV2 also updates MenuItem before it reads.
 */
using System;
using System.Data;
using System.Globalization;

using MySql.Data.MySqlClient;
using Ionic.Zip;

using POSMySQL.POSControl;

namespace WebService_mPOS
{
    public static partial class ClassLibPOS
    {
        #region GetProductComponentV2
        /// <summary>
        /// ดึงข้อมูล ProductComponent
        /// </summary>
        /// <param name="conn">Connection</param>
        /// <param name="dbFunc">POSMySQL</param>
        /// <param name="iShopID">ShopID</param>
        /// <returns>Return DataTable</returns>
        public static DataTable GetProductComponentV2(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            // Output schema. ChildProductID, ChildProductAmount and FlexibleIncludePrice are
            // filled from the source columns MaterialID, MaterialAmount and
            // FlexibleProductIncludePrice, so these names differ from the database.
            DataTable dtResult = new DataTable("ProductComponent");
            dtResult.Columns.Add("PGroupID", typeof(int));
            dtResult.Columns.Add("ProductID", typeof(int));
            dtResult.Columns.Add("SaleMode", typeof(int));
            dtResult.Columns.Add("ChildProductID", typeof(int));
            dtResult.Columns.Add("ChildProductAmount", typeof(int));
            dtResult.Columns.Add("FlexibleProductPrice", typeof(decimal));
            dtResult.Columns.Add("FlexibleIncludePrice", typeof(int));
            dtResult.Columns.Add("Ordering", typeof(int));

            // The result of this check picks the SQL shape below. It is also the only condition
            // for calling GetProductGroupOfShopID, which returns an empty string when the shop is
            // not linked.
            bool bLinkShopID = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            // The string is appended directly after "IN " in the linked query, so it must already
            // be a complete parenthesised list of product level IDs for the SQL to parse.
            string szProductGroup = bLinkShopID ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";
            string szSQL = "";
            if (bLinkShopID)
            {
                // Keeps components of non-deleted products whose ProductType has ComponentLevel=2,
                // excluding ProductSet 7, whose dept and group are also non-deleted. The
                // PcomponentGroup row must be active: StartDate strictly before today and EndDate
                // null or on/after today. Example: start yesterday, end today is included, but a
                // start of today is excluded because the test is strict.
                szSQL = "SELECT d.* FROM ProductComponent d, PcomponentGroup a, Products b, ProductType c, ProductDept e, ProductGroup f "
                    + "WHERE d.PGroupID=a.PGroupID AND d.ProductID=a.ProductID AND d.SaleMode=a.SaleMode AND a.ProductID=b.ProductID AND b.ProductSet=c.ProductTypeID AND c.ComponentLevel=2 AND b.Deleted=0 "
                    + "AND b.ProductSet<>7 AND ((a.StartDate < {0} AND a.EndDate IS NULL) OR "
                    + "(a.StartDate < {0} AND a.EndDate >= {0})) AND b.ProductDeptID=e.ProductDeptID AND e.ProductGroupID=f.ProductGroupID AND b.Deleted=0 AND e.Deleted=0 AND f.Deleted=0 "
                    + "AND f.ProductLevelID IN " + szProductGroup;
            }
            else
            {
                // Same joins and date window as the linked branch, but the product group must
                // belong directly to this shop's ProductLevelID rather than to the linked list.
                szSQL = "SELECT d.* FROM ProductComponent d, PcomponentGroup a, Products b, ProductType c, ProductDept e, ProductGroup f "
                    + "WHERE d.PGroupID=a.PGroupID AND d.ProductID=a.ProductID AND d.SaleMode=a.SaleMode AND a.ProductID=b.ProductID AND b.ProductSet=c.ProductTypeID AND c.ComponentLevel=2 AND b.Deleted=0 "
                    + "AND b.ProductSet<>7 AND ((a.StartDate < {0} AND a.EndDate IS NULL) OR "
                    + "(a.StartDate < {0} AND a.EndDate >= {0})) AND b.ProductDeptID=e.ProductDeptID AND e.ProductGroupID=f.ProductGroupID AND b.Deleted=0 AND e.Deleted=0 AND f.Deleted=0 "
                    + "AND f.ProductLevelID=" + iShopID;
            }
            // All three {0} placeholders in either query get the same formatted value of today's
            // date. The date is inserted as text, so FormatDate's output has to be valid as a SQL
            // date operand.
            string szSQL1 = String.Format(szSQL, POSFuncLib.FormatDate(DateTime.Today));
            LogInfo.WriteLogInfo(szSQL1);
            // Rows come back in whatever order the database returns. The Ordering column is copied
            // through unchanged, unlike the menu methods, which renumber.
            DataTable dt = dbFunc.List(szSQL1, conn);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dtResult.NewRow();
                row["PGroupID"] = dt.Rows[i]["PGroupID"];
                row["ProductID"] = dt.Rows[i]["ProductID"];
                row["SaleMode"] = dt.Rows[i]["SaleMode"];
                // MaterialID is turned into a string and then stored in an int column, so the
                // DataTable converts it back to int when the row is assigned.
                row["ChildProductID"] = dt.Rows[i]["MaterialID"].ToString();
                row["ChildProductAmount"] = dt.Rows[i]["MaterialAmount"];
                row["FlexibleProductPrice"] = dt.Rows[i]["FlexibleProductPrice"];
                row["FlexibleIncludePrice"] = dt.Rows[i]["FlexibleProductIncludePrice"];
                row["Ordering"] = dt.Rows[i]["Ordering"];
                dtResult.Rows.Add(row);
            }
            dtResult.TableName = "ProductComponent";
            LogInfo.WriteLogInfo("+ GetProductComponent");
            return dtResult;
        }
        #endregion GetProductComponentV2

        #region GetMenuGroupData
        /// <summary>
        /// ดึงข้อมูล MenuGroup
        /// </summary>
        /// <param name="conn">Connection</param>
        /// <param name="dbFunc">POSMySQL</param>
        /// <param name="iShopID">ShopID</param>
        /// <returns>Return DataTable</returns>
        public static DataTable GetMenuGroupData(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            // Column layout shared with GetMenuGroupDataV2. Callers that read either result see
            // the same schema.
            DataTable dtResult = new DataTable("MenuGroup");
            dtResult.Columns.Add("MenuGroupID", typeof(int));
            dtResult.Columns.Add("MenuGroupName_0", typeof(string));
            dtResult.Columns.Add("MenuGroupName_1", typeof(string));
            dtResult.Columns.Add("MenuGroupName_2", typeof(string));
            dtResult.Columns.Add("MenuGroupName_3", typeof(string));
            dtResult.Columns.Add("MenuGroupType", typeof(int));
            dtResult.Columns.Add("MenuGroupOrdering", typeof(int));
            dtResult.Columns.Add("Activate", typeof(int));
            dtResult.Columns.Add("UpdateDate", typeof(string));
            bool bLinkShopID = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szProductGroup = bLinkShopID ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";
            string szSQL = "";
            if (bLinkShopID)
            {
                // Joining the link table can return one row per link for the same group. GROUP BY
                // A.MenuGroupID folds these into one row per menu group before ordering.
                szSQL = "SELECT * FROM MenuGroup A JOIN ProductlevelLinkProductGroup B ON A.MenuGroupID=B.ProductGroupID JOIN ProductGroup C ON A.MenuGroupID=C.ProductGroupID WHERE A.MenuGroupID IN " + szProductGroup + " GROUP BY A.MenuGroupID ORDER BY MenuGroupOrdering, MenuGroupName_0";
            }
            else
            {
                // Unlinked shops get the menu groups at their own ProductLevelID whose
                // ProductGroup row is not deleted, ordered by stored ordering, then by the
                // first-language name.
                szSQL = "SELECT * FROM MenuGroup A JOIN ProductGroup B ON A.MenuGroupID=B.ProductGroupID WHERE A.ProductLevelID=" + iShopID + " AND B.Deleted=0 ORDER BY A.MenuGroupOrdering, MenuGroupName_0";
            }
            LogInfo.WriteLogInfo(szSQL);
            DataTable dt = dbFunc.List(szSQL, conn);
            // Fixing en-US makes the UpdateDate text independent of the server's current culture.
            // A culture with another default calendar or digit style would otherwise change the
            // output string.
            CultureInfo enCult = new CultureInfo("en-US");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dtResult.NewRow();
                row["MenuGroupID"] = dt.Rows[i]["MenuGroupID"];
                // Each of the four language name slots maps a database null to an empty string, so
                // consumers never see DBNull in the name columns.
                row["MenuGroupName_0"] = dt.Rows[i]["MenuGroupName_0"] == DBNull.Value ? "" : dt.Rows[i]["MenuGroupName_0"];
                row["MenuGroupName_1"] = dt.Rows[i]["MenuGroupName_1"] == DBNull.Value ? "" : dt.Rows[i]["MenuGroupName_1"];
                row["MenuGroupName_2"] = dt.Rows[i]["MenuGroupName_2"] == DBNull.Value ? "" : dt.Rows[i]["MenuGroupName_2"];
                row["MenuGroupName_3"] = dt.Rows[i]["MenuGroupName_3"] == DBNull.Value ? "" : dt.Rows[i]["MenuGroupName_3"];
                // The IsComment flag of the joined row is what the client receives as
                // MenuGroupType.
                row["MenuGroupType"] = dt.Rows[i]["IsComment"];
                // The stored MenuGroupOrdering only drives the ORDER BY; the output carries the
                // row position instead. Example: stored orderings 5, 5, 9 come out as 1, 2, 3,
                // with the tie broken by MenuGroupName_0.
                row["MenuGroupOrdering"] = i + 1;
                row["Activate"] = dt.Rows[i]["Activate"];
                // UpdateDate is the moment this table was built, not the row's stored date, so
                // every row of one call carries nearly the same stamp.
                row["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, enCult);
                dtResult.Rows.Add(row);
            }
            dtResult.TableName = "MenuGroup";
            LogInfo.WriteLogInfo("+ GetMenuGroupData");
            return dtResult;
        }
        #endregion GetMenuGroupData

        #region GetMenuGroupDataV2
        /// <summary>
        /// ดึงข้อมูล MenuGroup
        /// </summary>
        /// <param name="conn">Connection</param>
        /// <param name="dbFunc">POSMySQL</param>
        /// <param name="iShopID">ShopID</param>
        /// <returns>Return DataTable</returns>
        public static DataTable GetMenuGroupDataV2(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iComputerID)
        {
            // Same result schema as GetMenuGroupData. The only difference is that, for unlinked
            // shops, the groups can be narrowed to those assigned to iComputerID.
            DataTable dtResult = new DataTable("MenuGroup");
            dtResult.Columns.Add("MenuGroupID", typeof(int));
            dtResult.Columns.Add("MenuGroupName_0", typeof(string));
            dtResult.Columns.Add("MenuGroupName_1", typeof(string));
            dtResult.Columns.Add("MenuGroupName_2", typeof(string));
            dtResult.Columns.Add("MenuGroupName_3", typeof(string));
            dtResult.Columns.Add("MenuGroupType", typeof(int));
            dtResult.Columns.Add("MenuGroupOrdering", typeof(int));
            dtResult.Columns.Add("Activate", typeof(int));
            dtResult.Columns.Add("UpdateDate", typeof(string));
            bool bLinkShopID = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szProductGroup = bLinkShopID ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";
            string szSQL = "";
            if (bLinkShopID)
            {
                // The linked branch matches GetMenuGroupData exactly; iComputerID has no effect
                // here.
                szSQL = "SELECT * FROM MenuGroup A JOIN ProductlevelLinkProductGroup B ON A.MenuGroupID=B.ProductGroupID JOIN ProductGroup C ON A.MenuGroupID=C.ProductGroupID WHERE A.MenuGroupID IN " + szProductGroup + " GROUP BY A.MenuGroupID ORDER BY MenuGroupOrdering, MenuGroupName_0";
            }
            else
            {
                // Reads the product group codes assigned to this computer. With no rows,
                // sGroupCode stays empty and no computer filter is added later.
                DataTable DT = dbFunc.List("select * from productgroupbycomputer where ComputerID=" + iComputerID, conn);
                string sGroupCode = "";
                if (DT.Rows.Count > 0) {
                    for (int i = 0; i < DT.Rows.Count; i++) {
                        DataRow DR = DT.Rows[i];
                        // Each code is escaped and wrapped in single quotes, with a comma before
                        // every code except the last. Example: codes A and B give 'A','B'.
                        sGroupCode = sGroupCode + "'" + MySqlHelper.EscapeString(DR["ProductGroupCode"].ToString()) + "'";
                        if (i < DT.Rows.Count - 1) sGroupCode = sGroupCode + ",";
                    }
                }

                // The IN clause on ProductGroupCode is added only when at least one code was
                // found. A computer with no assignments therefore sees every non-deleted group of
                // the shop, not none.
                szSQL = "SELECT * FROM MenuGroup A JOIN ProductGroup B ON A.MenuGroupID=B.ProductGroupID WHERE A.ProductLevelID=" + iShopID + " AND B.Deleted=0 " + (!sGroupCode.Equals(string.Empty) ? "AND B.ProductGroupCode IN(" + sGroupCode + ") " : "") + "ORDER BY A.MenuGroupOrdering, MenuGroupName_0";
            }
            LogInfo.WriteLogInfo(szSQL);
            DataTable dt = dbFunc.List(szSQL, conn);
            CultureInfo enCult = new CultureInfo("en-US");
            // Row mapping, renumbering and timestamping are the same as in GetMenuGroupData.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dtResult.NewRow();
                row["MenuGroupID"] = dt.Rows[i]["MenuGroupID"];
                row["MenuGroupName_0"] = dt.Rows[i]["MenuGroupName_0"] == DBNull.Value ? "" : dt.Rows[i]["MenuGroupName_0"];
                row["MenuGroupName_1"] = dt.Rows[i]["MenuGroupName_1"] == DBNull.Value ? "" : dt.Rows[i]["MenuGroupName_1"];
                row["MenuGroupName_2"] = dt.Rows[i]["MenuGroupName_2"] == DBNull.Value ? "" : dt.Rows[i]["MenuGroupName_2"];
                row["MenuGroupName_3"] = dt.Rows[i]["MenuGroupName_3"] == DBNull.Value ? "" : dt.Rows[i]["MenuGroupName_3"];
                row["MenuGroupType"] = dt.Rows[i]["IsComment"];
                row["MenuGroupOrdering"] = i + 1;
                row["Activate"] = dt.Rows[i]["Activate"];
                row["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, enCult);
                dtResult.Rows.Add(row);
            }
            dtResult.TableName = "MenuGroup";
            LogInfo.WriteLogInfo("+ GetMenuGroupData");
            return dtResult;
        }
        #endregion GetMenuGroupDataV2

        #region GetMenuDeptData
        /// <summary>
        /// ดึงข้อมูล MenuDept
        /// </summary>
        /// <param name="conn">Connection</param>
        /// <param name="dbFunc">POSMySQL</param>
        /// <param name="iShopID">ShopID</param>
        /// <returns>Return DataTable</returns>
        public static DataTable GetMenuDeptData(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            // Each department row keeps its MenuGroupID, so a client can nest departments under
            // the groups returned by the menu group methods.
            DataTable dtResult = new System.Data.DataTable("MenuDept");
            dtResult.Columns.Add("MenuDeptID", typeof(int));
            dtResult.Columns.Add("MenuGroupID", typeof(int));
            dtResult.Columns.Add("MenuDeptName_0", typeof(string));
            dtResult.Columns.Add("MenuDeptName_1", typeof(string));
            dtResult.Columns.Add("MenuDeptName_2", typeof(string));
            dtResult.Columns.Add("MenuDeptName_3", typeof(string));
            dtResult.Columns.Add("MenuDeptOrdering", typeof(int));
            dtResult.Columns.Add("Activate", typeof(int));
            dtResult.Columns.Add("UpdateDate", typeof(string));
            bool bLinkShopID = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szProductGroup = bLinkShopID ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";
            string szSQL = "";
            if (bLinkShopID)
            {
                // Departments are chosen by their parent group being in the linked list. GROUP BY
                // A.MenuDeptID removes the duplicates the link join can produce.
                szSQL = "SELECT * FROM MenuDept A JOIN ProductlevelLinkProductGroup B ON A.MenuGroupID=B.ProductGroupID WHERE A.MenuGroupID IN " + szProductGroup + " GROUP BY A.MenuDeptID ORDER BY MenuDeptOrdering, MenuDeptName_0";
            }
            else
            {
                // Unlinked shops get departments at their own ProductLevelID. The join to
                // MenuGroup drops departments whose group row does not exist.
                szSQL = "SELECT * FROM MenuDept A JOIN MenuGroup B ON A.MenuGroupID=B.MenuGroupID WHERE A.ProductLevelID=" + iShopID + " ORDER BY MenuDeptOrdering, MenuDeptName_0";
            }
            LogInfo.WriteLogInfo(szSQL);
            DataTable dt = dbFunc.List(szSQL, conn);
            CultureInfo enCult = new CultureInfo("en-US");
            // Each row maps nulls in the four name slots to empty strings. MenuDeptOrdering
            // becomes the 1-based position within the whole result, not within its group.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dtResult.NewRow();
                row["MenuDeptID"] = dt.Rows[i]["MenuDeptID"];
                row["MenuGroupID"] = dt.Rows[i]["MenuGroupID"];
                row["MenuDeptName_0"] = dt.Rows[i]["MenuDeptName_0"] == DBNull.Value ? "" : dt.Rows[i]["MenuDeptName_0"];
                row["MenuDeptName_1"] = dt.Rows[i]["MenuDeptName_1"] == DBNull.Value ? "" : dt.Rows[i]["MenuDeptName_1"];
                row["MenuDeptName_2"] = dt.Rows[i]["MenuDeptName_2"] == DBNull.Value ? "" : dt.Rows[i]["MenuDeptName_2"];
                row["MenuDeptName_3"] = dt.Rows[i]["MenuDeptName_3"] == DBNull.Value ? "" : dt.Rows[i]["MenuDeptName_3"];
                row["MenuDeptOrdering"] = i + 1;
                row["Activate"] = dt.Rows[i]["Activate"];
                row["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, enCult);
                dtResult.Rows.Add(row);
            }
            dtResult.TableName = "MenuDept";
            LogInfo.WriteLogInfo("+ GetMenuDeptData");
            return dtResult;
        }
        #endregion GetMenuDeptData

        #region GetMenuItemDataV2
        /// <summary>
        /// ดึงข้อมูล MenuItem
        /// </summary>
        /// <param name="conn">Connection</param>
        /// <param name="dbFunc">POSMySQL</param>
        /// <param name="iShopID">ShopID</param>
        /// <returns>Return DataTable</returns>
        public static DataTable GetMenuItemDataV2(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            // MenuItem output schema. MenuActivate is filled from the source column Activate, and
            // ProductPrice comes from the ProductPrice table, not from MenuItem.
            DataTable dtResult = new System.Data.DataTable("MenuItem");
            dtResult.Columns.Add("MenuItemID", typeof(int));
            dtResult.Columns.Add("ProductID", typeof(int));
            dtResult.Columns.Add("ProductPrice", typeof(decimal));
            dtResult.Columns.Add("MenuDeptID", typeof(int));
            dtResult.Columns.Add("MenuGroupID", typeof(int));
            dtResult.Columns.Add("MenuName_0", typeof(string));
            dtResult.Columns.Add("MenuName_1", typeof(string));
            dtResult.Columns.Add("MenuName_2", typeof(string));
            dtResult.Columns.Add("MenuName_3", typeof(string));
            dtResult.Columns.Add("MenuDesc_0", typeof(string));
            dtResult.Columns.Add("MenuDesc_1", typeof(string));
            dtResult.Columns.Add("MenuDesc_2", typeof(string));
            dtResult.Columns.Add("MenuDesc_3", typeof(string));
            dtResult.Columns.Add("MenuLongDesc_0", typeof(string));
            dtResult.Columns.Add("MenuLongDesc_1", typeof(string));
            dtResult.Columns.Add("MenuLongDesc_2", typeof(string));
            dtResult.Columns.Add("MenuLongDesc_3", typeof(string));
            dtResult.Columns.Add("MenuShortName_0", typeof(string));
            dtResult.Columns.Add("MenuShortName_1", typeof(string));
            dtResult.Columns.Add("MenuShortName_2", typeof(string));
            dtResult.Columns.Add("MenuShortName_3", typeof(string));
            dtResult.Columns.Add("MenuImageLink", typeof(string));
            dtResult.Columns.Add("MenuItemOrdering", typeof(int));
            dtResult.Columns.Add("MenuActivate", typeof(int));
            dtResult.Columns.Add("UpdateDate", typeof(string));
            // Before reading, MenuName_2 of every MenuItem at this level is overwritten with the
            // ProductPocketName of the product whose ProductID equals the MenuItemID at the same
            // level. Where no such product exists, the subquery yields null.
            string szSQL2 = "UPDATE MenuItem SET MenuName_2=(SELECT ProductPocketName FROM Products WHERE ProductLevelID={0} AND MenuItemID=ProductID) WHERE ProductLevelID={0}";
            string szSQL1 = String.Format(szSQL2, iShopID);
            // This write runs on every call, so each read of the menu also changes stored data. It
            // has to come first so that the SELECT below returns the refreshed MenuName_2.
            dbFunc.sqlExecute(szSQL1, conn);

            bool bLinkShopID = ChkProductGroupLinkShop(conn, dbFunc, iShopID);
            string szProductGroup = bLinkShopID ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";
            if (bLinkShopID)
            {
                // Linked shops: non-deleted products with a MenuItem, MenuDept and MenuGroup
                // chain, with the price left-joined so that products without a price still appear.
                // The WHERE tests only A.Deleted=0; there is no ProductLevelID condition in this
                // branch.
                szSQL1 = "SELECT * FROM ( "
                    + "SELECT "
                    + "B.MenuItemID,B.ProductID,E.ProductPrice,B.MenuDeptID,B.MenuGroupID,B.ProductLevelID,"
                    + "B.MenuName_0,B.MenuName_1,B.MenuName_2,B.MenuName_3, "
                    + "B.MenuDesc_0,B.MenuDesc_1,B.MenuDesc_2,B.MenuDesc_3, "
                    + "B.MenuLongDesc_0,B.MenuLongDesc_1,B.MenuLongDesc_2,B.MenuLongDesc_3,"
                    + "B.MenuShortName_0,B.MenuShortName_1,B.MenuShortName_2,B.MenuShortName_3,"
                    + "B.MenuImageLink,B.MenuItemOrdering, B.Activate, "
                    + "B.UpdateDate, "
                    + "C.MenuDeptOrdering, D.MenuGroupOrdering "
                    + "FROM Products A JOIN MenuItem B ON A.ProductID=B.MenuItemID "
                    + "JOIN MenuDept C ON B.MenuDeptID=C.MenuDeptID "
                    + "JOIN MenuGroup D ON C.MenuGroupID=D.MenuGroupID "
                    + "LEFT JOIN ProductPrice E ON A.ProductID=E.ProductID "
                    + "WHERE A.Deleted=0  "
                    + "GROUP BY A.ProductID ) AA ORDER BY MenuGroupOrdering, MenuDeptOrdering, MenuItemOrdering, MenuName_0";
            }
            else
            {
                // Same query as the linked branch with B.ProductLevelID restricted to the shop. In
                // both, GROUP BY A.ProductID collapses multiple price rows to one row per product.
                // The outer query sorts by group, department, item ordering, then name.
                szSQL1 = "SELECT * FROM ( "
                    + "SELECT "
                    + "B.MenuItemID,B.ProductID,E.ProductPrice,B.MenuDeptID,B.MenuGroupID,B.ProductLevelID,"
                    + "B.MenuName_0,B.MenuName_1,B.MenuName_2,B.MenuName_3, "
                    + "B.MenuDesc_0,B.MenuDesc_1,B.MenuDesc_2,B.MenuDesc_3, "
                    + "B.MenuLongDesc_0,B.MenuLongDesc_1,B.MenuLongDesc_2,B.MenuLongDesc_3,"
                    + "B.MenuShortName_0,B.MenuShortName_1,B.MenuShortName_2,B.MenuShortName_3,"
                    + "B.MenuImageLink,B.MenuItemOrdering, B.Activate, "
                    + "B.UpdateDate, "
                    + "C.MenuDeptOrdering, D.MenuGroupOrdering "
                    + "FROM Products A JOIN MenuItem B ON A.ProductID=B.MenuItemID "
                    + "JOIN MenuDept C ON B.MenuDeptID=C.MenuDeptID "
                    + "JOIN MenuGroup D ON C.MenuGroupID=D.MenuGroupID "
                    + "LEFT JOIN ProductPrice E ON A.ProductID=E.ProductID "
                    + "WHERE A.Deleted=0 AND B.ProductLevelID=" + iShopID + " "
                    + "GROUP BY A.ProductID ) AA ORDER BY MenuGroupOrdering, MenuDeptOrdering, MenuItemOrdering, MenuName_0";
            }
            // The item query is not logged, unlike the queries of the other methods.
            DataTable dt = dbFunc.List(szSQL1, conn);
            CultureInfo enCult = new CultureInfo("en-US");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dtResult.NewRow();
                row["MenuItemID"] = dt.Rows[i]["MenuItemID"];
                row["ProductID"] = dt.Rows[i]["ProductID"];
                // A product with no ProductPrice row, or a null price, gets "-1", which the
                // decimal column stores as -1. Callers can use that value to tell "no price" apart
                // from a price of 0.
                row["ProductPrice"] = dt.Rows[i]["ProductPrice"] == DBNull.Value ? "-1" : dt.Rows[i]["ProductPrice"];
                row["MenuDeptID"] = dt.Rows[i]["MenuDeptID"];
                row["MenuGroupID"] = dt.Rows[i]["MenuGroupID"];
                row["MenuName_0"] = dt.Rows[i]["MenuName_0"] == DBNull.Value ? "" : dt.Rows[i]["MenuName_0"];
                row["MenuName_1"] = dt.Rows[i]["MenuName_1"] == DBNull.Value ? "" : dt.Rows[i]["MenuName_1"];
                row["MenuName_2"] = dt.Rows[i]["MenuName_2"] == DBNull.Value ? "" : dt.Rows[i]["MenuName_2"];
                row["MenuName_3"] = dt.Rows[i]["MenuName_3"] == DBNull.Value ? "" : dt.Rows[i]["MenuName_3"];
                row["MenuDesc_0"] = dt.Rows[i]["MenuDesc_0"] == DBNull.Value ? "" : dt.Rows[i]["MenuDesc_0"];
                row["MenuDesc_1"] = dt.Rows[i]["MenuDesc_1"] == DBNull.Value ? "" : dt.Rows[i]["MenuDesc_1"];
                row["MenuDesc_2"] = dt.Rows[i]["MenuDesc_2"] == DBNull.Value ? "" : dt.Rows[i]["MenuDesc_2"];
                row["MenuDesc_3"] = dt.Rows[i]["MenuDesc_3"] == DBNull.Value ? "" : dt.Rows[i]["MenuDesc_3"];
                row["MenuLongDesc_0"] = dt.Rows[i]["MenuLongDesc_0"] == DBNull.Value ? "" : dt.Rows[i]["MenuLongDesc_0"];
                row["MenuLongDesc_1"] = dt.Rows[i]["MenuLongDesc_1"] == DBNull.Value ? "" : dt.Rows[i]["MenuLongDesc_1"];
                row["MenuLongDesc_2"] = dt.Rows[i]["MenuLongDesc_2"] == DBNull.Value ? "" : dt.Rows[i]["MenuLongDesc_2"];
                row["MenuLongDesc_3"] = dt.Rows[i]["MenuLongDesc_3"] == DBNull.Value ? "" : dt.Rows[i]["MenuLongDesc_3"];
                row["MenuShortName_0"] = dt.Rows[i]["MenuShortName_0"] == DBNull.Value ? "" : dt.Rows[i]["MenuShortName_0"];
                row["MenuShortName_1"] = dt.Rows[i]["MenuShortName_1"] == DBNull.Value ? "" : dt.Rows[i]["MenuShortName_1"];
                row["MenuShortName_2"] = dt.Rows[i]["MenuShortName_2"] == DBNull.Value ? "" : dt.Rows[i]["MenuShortName_2"];
                row["MenuShortName_3"] = dt.Rows[i]["MenuShortName_3"] == DBNull.Value ? "" : dt.Rows[i]["MenuShortName_3"];
                row["MenuImageLink"] = dt.Rows[i]["MenuImageLink"] == DBNull.Value ? "" : dt.Rows[i]["MenuImageLink"];
                // As with groups and departments, the stored item ordering only sorts; the output
                // is the 1-based position across the whole menu. Example: the first item of the
                // second group follows the last item of the first group, so it is numbered one
                // higher.
                row["MenuItemOrdering"] = i + 1;
                // The source column is Activate; it is output under the name MenuActivate to match
                // the result schema.
                row["MenuActivate"] = dt.Rows[i]["Activate"];
                // The stamp is built with the same fixed en-US culture and format as the other
                // menu tables, so all four tables share one date style.
                row["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, enCult);
                dtResult.Rows.Add(row);
            }
            dtResult.TableName = "MenuItem";
            LogInfo.WriteLogInfo("+ GetMenuItemDataV2");
            return dtResult;
        }
        #endregion GetMenuItemDataV2
    }
}
