/*
 * Builds the catalogue tables a POS client downloads: set components, product-to-comment links,
 * comment departments and items, sale modes, question groups, questions, answer options, products
 * with per-sale-mode prices, and component groups. Every public method runs SQL through
 * dbFunc.List on the given connection and copies the result rows into a new DataTable with fixed,
 * renamed columns. Several methods first call ChkProductGroupLinkShop. If it returns true, they
 * filter by the group list from GetProductGroupOfShopID. Otherwise they filter by ProductLevelID
 * equal to the shop ID. GetProductItemDataV2 also calls GetProductPriceForSaleMode, which runs one
 * extra query for each enabled sale mode 2 to 5 of each product.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using MySql.Data.MySqlClient;

using POSMySQL;
using POSMySQL.POSControl;

namespace WebService_mPOS
{
    #region Class LibPOS

    public static partial class ClassLibPOS
    {
        /// <summary>
        /// Returns set components plus synthetic single-item entries for plain products. The first
        /// half of the UNION reads real ProductComponent rows of set products (ProductSet=2). The
        /// second half turns each plain product (ProductSet 0 or 1) that is not a material of any
        /// set into a pseudo-set with itself as the only child. For example, product 42 becomes
        /// PGroupID 1000042, ProductID 1000042, SaleMode 1 and ChildProductID 42 with amount 1. The
        /// offset keeps these IDs apart from real set IDs.
        /// </summary>
        public static DataTable GetProductComponent(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            DataTable dt = new DataTable("ProductComponent");
            dt.Columns.Add("PGroupID", typeof(int));
            dt.Columns.Add("ProductID", typeof(int));
            dt.Columns.Add("SaleMode", typeof(int));
            dt.Columns.Add("ChildProductID", typeof(int));
            dt.Columns.Add("ChildProductAmount", typeof(int));
            dt.Columns.Add("FlexibleProductPrice", typeof(decimal));
            dt.Columns.Add("FlexibleIncludePrice", typeof(int));

            // The result picks which WHERE form both query halves use: a group ID list spliced
            // after IN, or ProductLevelID equal to the shop ID.
            bool bIsProductGroupLinkShop = ChkProductGroupLinkShop(conn, dbFunc, iShopID);

            // Set to an empty string when the shop is not group-linked, because only the linked
            // branch splices it into SQL. After IN it must be a parenthesised list, or the SQL is
            // invalid.
            string strProductGroupID = bIsProductGroupLinkShop ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";

            string strQry2 = "";
            // Closes the SELECT * FROM ( wrapper and names the derived table, which MySQL requires
            // for every derived table.
            string additionStr = ") AA";

            if (bIsProductGroupLinkShop)
            {
                // The NOT IN subquery checks materials of set products in any shop, not only this
                // one. UNION also drops exact duplicate rows between the two halves.
                strQry2 += "SELECT * FROM ( SELECT B.ProductName,A.PGroupID,A.ProductID,A.SaleMode,A.MaterialID,A.MaterialAmount,A.UnitSmallID,A.ShowOnOrder,A.DataType,A.FlexibleProductIncludePrice,A.FlexibleProductPrice,A.Ordering,A.AddingFromBranch FROM ProductComponent A, Products B, ProductDept pd, ProductGroup pg WHERE B.ProductDeptID=pd.ProductDeptID AND pd.ProductGroupID=pg.ProductGroupID AND A.ProductID=B.ProductID AND pd.Deleted=0 AND pg.Deleted=0 AND B.Deleted=0 AND B.ProductSet=2 AND pg.ProductGroupID IN " + strProductGroupID +
                        " UNION SELECT A.ProductName,A.ProductID+1000000 As PGroupID,A.ProductID+1000000 As ProductID,1 As SaleMode,A.ProductID As MaterialID,1 As MaterialAmount,A.ProductID As UnitSmallID,0 As ShowOnOrder,1 As DataType,0 As FlexibleProductIncludePrice,0 As FlexibleProductPrice,0 As Ordering,0 As AddingFromBranch FROM Products A, ProductDept pd, ProductGroup pg WHERE A.ProductDeptID=pd.ProductDeptID AND pd.ProductGroupID=pg.ProductGroupID AND A.Deleted=0 AND pd.Deleted=0 AND pg.Deleted=0 AND A.ProductSet IN (0,1) AND pg.ProductGroupID IN " + strProductGroupID + " AND A.ProductID NOT IN (SELECT MaterialID FROM Products p, ProductComponent pp where p.ProductID=pp.ProductID AND p.ProductSet=2) " + additionStr;
            }
            else
            {
                strQry2 += "SELECT * FROM ( SELECT B.ProductName,A.PGroupID,A.ProductID,A.SaleMode,A.MaterialID,A.MaterialAmount,A.UnitSmallID,A.ShowOnOrder,A.DataType,A.FlexibleProductIncludePrice,A.FlexibleProductPrice,A.Ordering,A.AddingFromBranch FROM ProductComponent A, Products B, ProductDept pd, ProductGroup pg WHERE B.ProductDeptID=pd.ProductDeptID AND pd.ProductGroupID=pg.ProductGroupID AND A.ProductID=B.ProductID AND pd.Deleted=0 AND pg.Deleted=0 AND B.Deleted=0 AND B.ProductSet=2 AND pg.ProductLevelID=" + iShopID +
                        " UNION SELECT A.ProductName,A.ProductID+1000000 As PGroupID,A.ProductID+1000000 As ProductID,1 As SaleMode,A.ProductID As MaterialID,1 As MaterialAmount,A.ProductID As UnitSmallID,0 As ShowOnOrder,1 As DataType,0 As FlexibleProductIncludePrice,0 As FlexibleProductPrice,0 As Ordering,0 As AddingFromBranch FROM Products A, ProductDept pd, ProductGroup pg WHERE A.ProductDeptID=pd.ProductDeptID AND pd.ProductGroupID=pg.ProductGroupID AND A.Deleted=0 AND pd.Deleted=0 AND pg.Deleted=0 AND A.ProductSet IN (0,1) AND pg.ProductLevelID=" + iShopID + " AND A.ProductID NOT IN (SELECT MaterialID FROM Products p, ProductComponent pp where p.ProductID=pp.ProductID AND p.ProductSet=2) " + additionStr;
            }
            LogInfo.WriteLogInfo(strQry2);
            LogInfo.WriteLogInfo(strQry2);


            // Only seven of the selected columns are copied below. ProductName, UnitSmallID,
            // ShowOnOrder, DataType, Ordering and AddingFromBranch are read but dropped.
            DataTable dtR2 = dbFunc.List(strQry2, conn);
            for (int i = 0; i < dtR2.Rows.Count; i++)
            {
                DataRow drNew = dt.NewRow();
                drNew["PGroupID"] = dtR2.Rows[i]["PGroupID"];
                drNew["ProductID"] = dtR2.Rows[i]["ProductID"];
                drNew["SaleMode"] = dtR2.Rows[i]["SaleMode"];
                // MaterialID is turned into a string here, and the int column converts it back on
                // assignment.
                drNew["ChildProductID"] = dtR2.Rows[i]["MaterialID"].ToString();
                drNew["ChildProductAmount"] = dtR2.Rows[i]["MaterialAmount"];
                drNew["FlexibleProductPrice"] = dtR2.Rows[i]["FlexibleProductPrice"];
                drNew["FlexibleIncludePrice"] = dtR2.Rows[i]["FlexibleProductIncludePrice"];
                dt.Rows.Add(drNew);
            }

            dt.TableName = "ProductComponent";

            LogInfo.WriteLogInfo("+ GetProductComponent");
            return dt;
        }

        /// <summary>
        /// Returns product-to-comment pairs only when program property 52 of program type 1 equals
        /// 1. With no property row, or any other value, the table is returned with its two columns
        /// and no rows.
        /// </summary>
        public static DataTable GetCommentProduct(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            //Check ComentRule
            string qry = "Select * From ProgramPropertyValue Where ProgramTypeID = 1 AND PropertyID = 52";
            bool bComment;
            DataTable dtQry = dbFunc.List(qry, conn);
            if (dtQry.Rows.Count == 0)
            {
                bComment = false;
            }
            else
            {
                // int.Parse throws FormatException if PropertyValue is null or not numeric, so a
                // malformed setting stops the whole call.
                switch (int.Parse(dtQry.Rows[0]["PropertyValue"].ToString()))
                {
                    case 1://1 Always comment control by product
                        bComment = true;
                        break;
                    case 2://2 Commnet control by code from Comment Table
                        bComment = false;
                        break;
                    default:
                        bComment = false;
                        break;
                }
            }
            DataTable dt = new DataTable("CommentProduct");
            dt.Columns.Add("ProductID", typeof(int));
            dt.Columns.Add("CommentID", typeof(int));

            // Products are matched to comment products by code through ProductFixCommentData, not
            // by ID. Both sides must be non-deleted and sit in groups whose ProductLevelID is the
            // shop ID. Unlike the other methods, this query does not consult
            // ChkProductGroupLinkShop. A product with three fixed comments yields three rows.
            if (bComment)
            {
                //This method use product for match comment
                string qryDept = "SELECT p1.ProductID, p2.ProductID as CommentID FROM ProductFixCommentData ps, Products p1, ProductDept pd1, ProductGroup pg1, "
                    + " Products p2, ProductDept pd2, ProductGroup pg2 Where ps.ProductCode = p1.ProductCode AND ps.CommentCode = p2.ProductCode AND p1.Deleted = 0 AND p2.Deleted = 0 "
                    + "AND  p1.ProductDeptID = pd1.ProductDeptID AND pd1.ProductGroupID = pg1.ProductGroupID AND  p2.ProductDeptID = pd2.ProductDeptID AND pd2.ProductGroupID = pg2.ProductGroupID "
                    + "AND  pg1.ProductLevelID = " + iShopID.ToString() + " AND pg2.ProductLevelID = " + iShopID.ToString() + " AND pd1.Deleted = 0 AND pg1.Deleted = 0 AND pd2.Deleted = 0 AND pg2.Deleted = 0 ";


                DataTable qry1 = dbFunc.List(qryDept, conn);
                for (int i = 0; i < qry1.Rows.Count; i++)
                {

                    DataRow drNew = dt.NewRow();
                    // The IDs are copied as strings, and the int columns convert them when stored.
                    drNew["ProductID"] = qry1.Rows[i]["ProductID"].ToString();
                    drNew["CommentID"] = qry1.Rows[i]["CommentID"].ToString();
                    dt.Rows.Add(drNew);

                }

            }
            dt.TableName = "CommentProduct";
            LogInfo.WriteLogInfo("+ GetCommentProduct : " + dt.Rows.Count.ToString() + " Rows");
            return dt;
        }
        /// <summary>
        /// Lists comment departments: active, non-deleted departments inside active, non-deleted
        /// groups marked IsComment=2. Rows come sorted by group ordering, then department ordering.
        /// Department ID, code and name are renamed to the CommentDept* columns that
        /// GetCommentTransItem rows point to.
        /// </summary>
        public static DataTable GetCommentTransDept(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            bool bIsProductGroupLinkShop = ChkProductGroupLinkShop(conn, dbFunc, iShopID);

            // Empty when not linked. In the linked case the IN list comes from
            // GetProductGroupOfShopID.
            string strProductGroupID = bIsProductGroupLinkShop ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";


            string strQry = "";
            if (bIsProductGroupLinkShop)
                strQry = "SELECT * FROM ProductDept A JOIN ProductGroup B ON A.ProductGroupID=B.ProductGroupID WHERE B.ProductGroupID IN " + strProductGroupID + " AND B.ProductGroupActivate=1 AND B.Deleted=0 AND B.IsComment=2 AND A.ProductDeptActivate=1 AND A.Deleted=0 ORDER BY B.ProductGroupOrdering, A.ProductDeptOrdering";
            else
                strQry = "SELECT * FROM ProductDept A JOIN ProductGroup B ON A.ProductGroupID=B.ProductGroupID WHERE B.ProductLevelID=" + iShopID + " AND B.ProductGroupActivate=1 AND B.Deleted=0 AND B.IsComment=2 AND A.ProductDeptActivate=1 AND A.Deleted=0 ORDER BY B.ProductGroupOrdering, A.ProductDeptOrdering";
            //Fill to comment transction dept

            DataTable dt = new DataTable("CommentTransDept");

            dt.Columns.Add("CommentDeptID", typeof(int));
            dt.Columns.Add("CommentDeptCode", typeof(string));
            dt.Columns.Add("CommentDeptName", typeof(string));

            DataTable dtQry = dbFunc.List(strQry, conn);
            for (int i = 0; i < dtQry.Rows.Count; i++)
            {

                DataRow drNew = dt.NewRow();
                // CommentDeptID is the ProductDeptID, so it matches CommentDeptID in the
                // CommentTransItem table.
                drNew["CommentDeptID"] = dtQry.Rows[i]["ProductDeptID"];
                drNew["CommentDeptCode"] = dtQry.Rows[i]["ProductDeptCode"];
                drNew["CommentDeptName"] = dtQry.Rows[i]["ProductDeptName"];

                dt.Rows.Add(drNew);

            }
            dt.TableName = "CommentTransDept";

            LogInfo.WriteLogInfo("+ GetCommentTransDept");
            return dt;
        }

        /// <summary>
        /// Lists comment items, meaning products with ProductSet=16 in IsComment=2 groups, keyed to
        /// their department by CommentDeptID. The query checks only Deleted flags, not the
        /// activation flags that GetCommentTransDept applies. GROUP BY A.ProductID keeps one row
        /// per product.
        /// </summary>
        public static DataTable GetCommentTransItem(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            //Fill to comment transction item
            bool bIsProductGroupLinkShop = ChkProductGroupLinkShop(conn, dbFunc, iShopID);

            string strProductGroupID = bIsProductGroupLinkShop ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";


            // Both branches differ only in how the shop's groups are chosen. The sort order is
            // group, department and product ordering, then ProductID and name.
            string strQry = "";
            if (bIsProductGroupLinkShop)
            {
                strQry = "SELECT A.ProductDeptID, A.ProductID, A.ProductCode, A.ProductName FROM Products A JOIN ProductDept B ON A.ProductDeptID=B.ProductDeptID JOIN ProductGroup C ON B.ProductGroupID=C.ProductGroupID WHERE C.Deleted=0 AND B.Deleted=0 AND A.Deleted=0 AND C.IsComment=2 AND A.ProductSet=16 AND C.ProductGroupID IN " + strProductGroupID + " GROUP BY A.ProductID ORDER BY ProductGroupOrdering, ProductDeptOrdering, ProductOrdering, ProductID, ProductName";
            }
            else
            {
                strQry = "SELECT A.ProductDeptID, A.ProductID, A.ProductCode, A.ProductName FROM Products A JOIN ProductDept B ON A.ProductDeptID=B.ProductDeptID JOIN ProductGroup C ON B.ProductGroupID=C.ProductGroupID WHERE C.Deleted=0 AND B.Deleted=0 AND A.Deleted=0 AND C.IsComment=2 AND A.ProductSet=16 AND C.ProductLevelID=" + iShopID + " GROUP BY A.ProductID ORDER BY ProductGroupOrdering, ProductDeptOrdering, ProductOrdering, ProductID, ProductName";
            }

            DataTable dt = new DataTable("CommentTransItem");

            dt.Columns.Add("CommentDeptID", typeof(int));
            dt.Columns.Add("CommentItemID", typeof(int));
            dt.Columns.Add("CommentItemCode", typeof(string));
            dt.Columns.Add("CommentItemName", typeof(string));

            DataTable dtQry = dbFunc.List(strQry, conn);
            for (int i = 0; i < dtQry.Rows.Count; i++)
            {
                DataRow drNew = dt.NewRow();
                drNew["CommentDeptID"] = dtQry.Rows[i]["ProductDeptID"];
                drNew["CommentItemID"] = dtQry.Rows[i]["ProductID"];
                drNew["CommentItemCode"] = dtQry.Rows[i]["ProductCode"];
                drNew["CommentItemName"] = dtQry.Rows[i]["ProductName"];
                dt.Rows.Add(drNew);
            }
            dt.TableName = "CommentTransItem";
            LogInfo.WriteLogInfo("+ GetCommentTransItem");
            return dt;
        }

        /// <summary>
        /// Returns every non-deleted sale mode, with no shop filter applied to the query.
        /// </summary>
        public static DataTable GetSaleMode(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ Start Call GetSaleMode");

            DataTable dt = new DataTable("SaleMode");
            dt.Columns.Add("SaleModeID", typeof(int));
            dt.Columns.Add("SaleModeName", typeof(string));
            dt.Columns.Add("PositionPrefix", typeof(int));
            dt.Columns.Add("PrefixText", typeof(string));
            dt.Columns.Add("PrefixQueue", typeof(string));

            string strQryD = "SELECT * FROM SaleMode WHERE Deleted=0";
            DataTable dtD = dbFunc.List(strQryD, conn);
            for (int i = 0; i < dtD.Rows.Count; i++)
            {
                DataRow drD = dt.NewRow();
                drD["SaleModeID"] = dtD.Rows[i]["SaleModeID"];
                drD["SaleModeName"] = dtD.Rows[i]["SaleModeName"];
                drD["PositionPrefix"] = dtD.Rows[i]["PositionPrefix"];
                // Null prefix values become empty strings, so the string columns never hold DBNull
                // for these two fields.
                drD["PrefixText"] = dtD.Rows[i]["PrefixText"] == DBNull.Value ? "" : dtD.Rows[i]["PrefixText"];
                drD["PrefixQueue"] = dtD.Rows[i]["PrefixQueue"] == DBNull.Value ? "" : dtD.Rows[i]["PrefixQueue"];
                dt.Rows.Add(drD);
            }
            dt.TableName = "SaleMode";

            return dt;
        }

        /// <summary>
        /// Returns non-deleted question groups in QDDGOrder order.
        /// </summary>
        public static DataTable GetQuestionGroup(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ Start Call GetQuestionGroup");

            DataTable dt = new DataTable("QuestionGroup");
            dt.Columns.Add("QuestionGroupID", typeof(int));
            dt.Columns.Add("QuestionGroupName", typeof(string));
            dt.Columns.Add("Ordering", typeof(int));

            string strQryD = "SELECT * FROM QuestionDefineDataGroup WHERE Deleted=0 ORDER BY QDDGOrder";
            DataTable dtD = dbFunc.List(strQryD, conn);
            for (int i = 0; i < dtD.Rows.Count; i++)
            {
                DataRow drD = dt.NewRow();
                drD["QuestionGroupID"] = dtD.Rows[i]["QDDGID"];
                drD["QuestionGroupName"] = dtD.Rows[i]["QDDGName"];
                // Ordering is the 1-based position after sorting, not the stored QDDGOrder value.
                // For example, stored orders 5, 10 and 20 become 1, 2 and 3.
                drD["Ordering"] = (i + 1);
                dt.Rows.Add(drD);
            }
            dt.TableName = "QuestionGroup";

            return dt;
        }

        /// <summary>
        /// Returns active, non-deleted questions sorted by QDDOrdering. QuestionGroupID is the
        /// QDDGID that links each question to a QuestionGroup row. The question text shown is the
        /// front-end display name.
        /// </summary>
        public static DataTable GetQuestions(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ Start Call GetQuestions");

            DataTable dt = new DataTable("QuestionDetail");
            dt.Columns.Add("QuestionID", typeof(int));
            dt.Columns.Add("QuestionName", typeof(string));
            dt.Columns.Add("QuestionGroupID", typeof(int));
            dt.Columns.Add("QuestionTypeID", typeof(int));
            dt.Columns.Add("IsRequired", typeof(int));
            dt.Columns.Add("Ordering", typeof(int));

            string strQryD = "SELECT * FROM QuestionDefineData WHERE Deleted=0 AND Activated=1 ORDER BY QDDOrdering";
            DataTable dtD = dbFunc.List(strQryD, conn);
            for (int i = 0; i < dtD.Rows.Count; i++)
            {
                DataRow drD = dt.NewRow();
                drD["QuestionID"] = dtD.Rows[i]["QDDID"];
                drD["QuestionName"] = dtD.Rows[i]["QDDDisplayNameInFront"];
                drD["QuestionGroupID"] = dtD.Rows[i]["QDDGID"];
                drD["QuestionTypeID"] = dtD.Rows[i]["QDDTypeID"];
                drD["IsRequired"] = dtD.Rows[i]["IsRequired"];
                // As in GetQuestionGroup, Ordering is the 1-based row position, so gaps in
                // QDDOrdering are closed.
                drD["Ordering"] = (i + 1);
                dt.Rows.Add(drD);
            }
            dt.TableName = "QuestionDetail";

            return dt;
        }

        /// <summary>
        /// Returns every answer option, with no deleted or shop filter, sorted by question then
        /// option. QuestionID links each option to a QuestionDetail row.
        /// </summary>
        public static DataTable GetAnswerOption(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ Start Call GetAnswerOption");

            DataTable dt = new DataTable("AnswerOption");
            dt.Columns.Add("AnswerID", typeof(int));
            dt.Columns.Add("QuestionID", typeof(int));
            dt.Columns.Add("AnswerName", typeof(string));

            string strQryD = "SELECT * FROM QuestionDefineOption ORDER BY QDDID, OptionID";
            DataTable dtD = dbFunc.List(strQryD, conn);
            for (int i = 0; i < dtD.Rows.Count; i++)
            {
                DataRow drD = dt.NewRow();
                drD["AnswerID"] = dtD.Rows[i]["OptionID"];
                drD["QuestionID"] = dtD.Rows[i]["QDDID"];
                drD["AnswerName"] = dtD.Rows[i]["OptionName"];
                dt.Rows.Add(drD);
            }
            dt.TableName = "AnswerOption";

            return dt;
        }
        
        /// <summary>
        /// Returns one row per product for the shop, with the sale-mode-1 price from the join and
        /// prices for modes 2 to 5 from GetProductPriceForSaleMode. A price of -1 means no usable
        /// current price was found. A price of 0 for modes 2 to 5 means that mode is switched off
        /// for the product. Only product types 0, 1, 2, 5, 7, 14 and 15 are included.
        /// </summary>
        public static DataTable GetProductItemDataV2(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            LogInfo.WriteLogInfo("+ Start Call GetProductItemData");

            // UpdateDate is formatted with a fixed en-US culture, so the text does not depend on
            // the server's regional settings.
            System.Globalization.CultureInfo us = new System.Globalization.CultureInfo("en-US");

            DataTable dt = new DataTable("Products");

            dt.Columns.Add("ProductID", typeof(int));
            dt.Columns.Add("ProductDeptID", typeof(int));
            dt.Columns.Add("ProductGroupID", typeof(int));
            dt.Columns.Add("ProductCode", typeof(string));
            dt.Columns.Add("ProductBarCode", typeof(string));
            dt.Columns.Add("ProductTypeID", typeof(int));
            dt.Columns.Add("ProductPricePerUnit", typeof(decimal));
            dt.Columns.Add("ProductUnitName", typeof(string));
            dt.Columns.Add("ProductDesc", typeof(string));
            dt.Columns.Add("DiscountAllow", typeof(int));
            dt.Columns.Add("VatType", typeof(int));
            dt.Columns.Add("VatRate", typeof(decimal));
            dt.Columns.Add("HasServiceCharge", typeof(int));
            dt.Columns.Add("Activate", typeof(int));
            dt.Columns.Add("IsOutOfStock", typeof(int));

            dt.Columns.Add("SaleMode1", typeof(int));
            dt.Columns.Add("ProductPricePerUnit1", typeof(decimal));
            dt.Columns.Add("SaleMode2", typeof(int));
            dt.Columns.Add("ProductPricePerUnit2", typeof(decimal));
            dt.Columns.Add("SaleMode3", typeof(int));
            dt.Columns.Add("ProductPricePerUnit3", typeof(decimal));
            dt.Columns.Add("SaleMode4", typeof(int));
            dt.Columns.Add("ProductPricePerUnit4", typeof(decimal));
            dt.Columns.Add("SaleMode5", typeof(int));
            dt.Columns.Add("ProductPricePerUnit5", typeof(decimal));

            dt.Columns.Add("UpdateDate", typeof(string));

            bool bIsProductGroupLinkShop = ChkProductGroupLinkShop(conn, dbFunc, iShopID);

            string strProductGroupID = bIsProductGroupLinkShop ? GetProductGroupOfShopID(conn, dbFunc, iShopID) : "";

            // GROUP BY A.ProductID keeps one row per product even when several sale-mode-1 price
            // rows cover today's date.
            string strQry = "";
            // The LEFT JOIN keeps products that have no current sale-mode-1 price, leaving
            // ProductPrice null; the other modes' prices are read per mode below.
            if (bIsProductGroupLinkShop)
                strQry = "SELECT A.ProductID, A.ProductDeptID, B.ProductGroupID, A.ProductCode, A.ProductBarCode, A.ProductName, A.ProductSet,D.ProductPrice, A.ProductUnitName, A.ProductDesp, A.DiscountAllow, A.VATType, A.HasServiceCharge, A.ProductActivate, A.SaleMode1, A.SaleMode2, A.SaleMode3, A.SaleMode4, A.SaleMode5, A.ProductOrdering, B.ProductDeptOrdering, C.ProductGroupOrdering FROM Products A JOIN ProductDept B ON A.ProductDeptID=B.ProductDeptID JOIN ProductGroup C ON B.ProductGroupID=C.ProductGroupID LEFT JOIN ProductPrice D ON A.ProductID=D.ProductID AND D.SaleMode=1 AND (FromDate<=DATE(NOW()) AND ToDate>=DATE(NOW())) WHERE C.Deleted=0 AND B.Deleted=0 AND A.Deleted=0 AND A.ProductSet IN (0,1,2,5,7,14,15) AND C.ProductGroupID IN " + strProductGroupID + " GROUP BY A.ProductID ORDER BY ProductGroupOrdering, ProductDeptOrdering, ProductOrdering, ProductID, ProductName";
            else
                strQry = "SELECT A.ProductID, A.ProductDeptID, B.ProductGroupID, A.ProductCode, A.ProductBarCode, A.ProductName, A.ProductSet, D.ProductPrice, A.ProductUnitName, A.ProductDesp, A.DiscountAllow, A.VATType, A.HasServiceCharge, A.ProductActivate, A.SaleMode1, A.SaleMode2, A.SaleMode3, A.SaleMode4, A.SaleMode5, A.ProductOrdering, B.ProductDeptOrdering, C.ProductGroupOrdering FROM Products A JOIN ProductDept B ON A.ProductDeptID=B.ProductDeptID JOIN ProductGroup C ON B.ProductGroupID=C.ProductGroupID LEFT JOIN ProductPrice D ON A.ProductID=D.ProductID AND D.SaleMode=1 AND (FromDate<=DATE(NOW()) AND ToDate>=DATE(NOW())) WHERE C.Deleted=0 AND B.Deleted=0 AND A.Deleted=0 AND A.ProductSet IN (0,1,2,5,7,14,15) AND C.ProductLevelID=" + iShopID + " GROUP BY A.ProductID ORDER BY ProductGroupOrdering, ProductDeptOrdering, ProductOrdering, ProductID, ProductName";

            LogInfo.WriteLogInfo(strQry);

            // The company VAT rate is read once and written into every row's VatRate, whatever the
            // product's VatType is.
            decimal dCompanyVatRate = GetCompanyVatRate(conn, dbFunc, iShopID);

            DataTable dtR1 = dbFunc.List(strQry, conn);
            for (int i = 0; i < dtR1.Rows.Count; i++)
            {
                DataRow drNew = dt.NewRow();
                drNew["ProductID"] = dtR1.Rows[i]["ProductID"];
                drNew["ProductDeptID"] = dtR1.Rows[i]["ProductDeptID"];
                drNew["ProductGroupID"] = dtR1.Rows[i]["ProductGroupID"];
                drNew["ProductCode"] = dtR1.Rows[i]["ProductCode"] == System.DBNull.Value ? "" : dtR1.Rows[i]["ProductCode"];
                drNew["ProductBarCode"] = dtR1.Rows[i]["ProductBarCode"] == System.DBNull.Value ? "" : dtR1.Rows[i]["ProductBarCode"];
                drNew["ProductTypeID"] = dtR1.Rows[i]["ProductSet"];
                // A missing current sale-mode-1 price is sent as -1. The same value is repeated in
                // ProductPricePerUnit1.
                drNew["ProductPricePerUnit"] = dtR1.Rows[i]["ProductPrice"] == System.DBNull.Value ? -1 : dtR1.Rows[i]["ProductPrice"];
                // A null unit name or description is replaced with the number 0, which the string
                // column stores as "0", not as an empty string.
                drNew["ProductUnitName"] = dtR1.Rows[i]["ProductUnitName"] == System.DBNull.Value ? (object)0 : dtR1.Rows[i]["ProductUnitName"];
                drNew["ProductDesc"] = dtR1.Rows[i]["ProductDesp"] == System.DBNull.Value ? (object)0 : dtR1.Rows[i]["ProductDesp"];
                drNew["DiscountAllow"] = dtR1.Rows[i]["DiscountAllow"];
                drNew["VatType"] = dtR1.Rows[i]["VatType"];
                drNew["VatRate"] = dCompanyVatRate;
                drNew["HasServiceCharge"] = dtR1.Rows[i]["HasServiceCharge"];
                drNew["Activate"] = dtR1.Rows[i]["ProductActivate"];
                // IsOutOfStock is fixed at 0 and is not read from the database.
                drNew["IsOutOfStock"] = 0;
                drNew["SaleMode1"] = dtR1.Rows[i]["SaleMode1"];
                drNew["ProductPricePerUnit1"] = (dtR1.Rows[i]["ProductPrice"] == System.DBNull.Value ? -1 : dtR1.Rows[i]["ProductPrice"]);
                drNew["SaleMode2"] = dtR1.Rows[i]["SaleMode2"];
                // A SaleModeN flag of 0 gives a price of 0 with no query. Any other value asks
                // GetProductPriceForSaleMode. For example, SaleMode2=1 and SaleMode3=0 means price
                // 2 is looked up and price 3 is 0. int.Parse throws if a flag is null.
                drNew["ProductPricePerUnit2"] = int.Parse(dtR1.Rows[i]["SaleMode2"].ToString()) == 0 ? 0 : GetProductPriceForSaleMode(conn, dbFunc, int.Parse(dtR1.Rows[i]["ProductID"].ToString()), 2);
                drNew["SaleMode3"] = dtR1.Rows[i]["SaleMode3"];
                drNew["ProductPricePerUnit3"] = int.Parse(dtR1.Rows[i]["SaleMode3"].ToString()) == 0 ? 0 : GetProductPriceForSaleMode(conn, dbFunc, int.Parse(dtR1.Rows[i]["ProductID"].ToString()), 3);
                drNew["SaleMode4"] = dtR1.Rows[i]["SaleMode4"];
                drNew["ProductPricePerUnit4"] = int.Parse(dtR1.Rows[i]["SaleMode4"].ToString()) == 0 ? 0 : GetProductPriceForSaleMode(conn, dbFunc, int.Parse(dtR1.Rows[i]["ProductID"].ToString()), 4);
                drNew["SaleMode5"] = dtR1.Rows[i]["SaleMode5"];
                drNew["ProductPricePerUnit5"] = int.Parse(dtR1.Rows[i]["SaleMode5"].ToString()) == 0 ? 0 : GetProductPriceForSaleMode(conn, dbFunc, int.Parse(dtR1.Rows[i]["ProductID"].ToString()), 5);
                // UpdateDate is the time this table was built, not a stored modification time.
                drNew["UpdateDate"] = DateTime.Now.ToString(POSFuncLib.szFmtDateTime, us);
                dt.Rows.Add(drNew);

            }

            dt.TableName = "Products";

            LogInfo.WriteLogInfo("+ GetProductItemData");
            return dt;
        }

        /// <summary>
        /// Fetches all price rows valid today for the product, sorted by SaleMode. The query has
        /// only the {0} placeholder, so the requested mode is matched in the loop, not in SQL. If
        /// that mode's row exists and has a price, that price is returned. If its price is null, or
        /// the mode has no row, the first row (lowest sale mode) is used instead, and -1 is
        /// returned if that price is also null. With no rows at all the result is -1.
        /// </summary>
        private static decimal GetProductPriceForSaleMode(MySqlConnection conn, CDBUtil dbFunc, int iProductID, int iSaleMode)
        {
            string strQry = "SELECT SaleMode, ProductPrice FROM ProductPrice WHERE ProductID={0} AND (FromDate<=DATE(NOW()) AND ToDate>=DATE(NOW())) ORDER BY SaleMode";
            string strQryF = string.Format(strQry, iProductID, iSaleMode);
            DataTable dt = dbFunc.List(strQryF, conn);
            if (dt.Rows.Count == 0)
                return -1;
            else
            {
                // With overlapping date ranges, the first row found for the mode wins. For
                // example, rows (1, 50) and (3, null): asking for mode 3 gives 50 through the
                // fallback, and asking for mode 2 gives 50 as well.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (int.Parse(dt.Rows[i]["SaleMode"].ToString()) == iSaleMode)
                    {
                        if (dt.Rows[i]["ProductPrice"] == System.DBNull.Value)
                        {
                            if (dt.Rows[0]["ProductPrice"] == System.DBNull.Value)
                                return -1;
                            else
                                return decimal.Parse(dt.Rows[0]["ProductPrice"].ToString());
                        }
                        else
                            return decimal.Parse(dt.Rows[i]["ProductPrice"].ToString());
                    }
                }

                // No row matched the requested mode, so the lowest sale mode's price is returned.
                if (dt.Rows[0]["ProductPrice"] == System.DBNull.Value)
                    return -1;
                else
                    return decimal.Parse(dt.Rows[0]["ProductPrice"].ToString());
            }
        }

        /// <summary>
        /// Returns component groups, with their set-group number, name and required amounts, for
        /// non-deleted products whose product type has ComponentLevel 2. Only groups valid today
        /// count: a start date on or before today and an end date that is either null or today or
        /// later. No shop filter is applied.
        /// </summary>
        public static DataTable GetPComponentGroupV2(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            DataTable dt = new DataTable("PComponentGroup");
            dt.Columns.Add("PGroupID", typeof(int));
            dt.Columns.Add("ProductID", typeof(int));
            dt.Columns.Add("SaleMode", typeof(int));
            dt.Columns.Add("SetGroupNo", typeof(int));
            dt.Columns.Add("SetGroupName", typeof(string));
            dt.Columns.Add("RequireAmount", typeof(int));
            dt.Columns.Add("RequireMinAmount", typeof(int));

            string strQry = "SELECT a.* FROM PcomponentGroup a, Products b, ProductType c " +
                "WHERE a.ProductID=b.ProductID AND b.ProductSet=c.ProductTypeID AND c.ComponentLevel=2 AND b.Deleted=0 " +
                "AND ((a.StartDate <= {0} AND a.EndDate IS NULL) OR (a.StartDate <= {0} AND a.EndDate >= {0}))";
            // The date from POSFuncLib.FormatDate is spliced as is into all three {0} places in
            // the query.
            string strQryF = string.Format(strQry, POSFuncLib.FormatDate(DateTime.Today));

            DataTable dtR = dbFunc.List(strQryF, conn);
            for (int i = 0; i < dtR.Rows.Count; i++)
            {
                DataRow drNew = dt.NewRow();
                drNew["PGroupID"] = dtR.Rows[i]["PGroupID"];
                drNew["ProductID"] = dtR.Rows[i]["ProductID"];
                drNew["SaleMode"] = dtR.Rows[i]["SaleMode"];
                drNew["SetGroupNo"] = dtR.Rows[i]["SetGroupNo"];
                drNew["SetGroupName"] = dtR.Rows[i]["SetGroupName"] == System.DBNull.Value ? "" : dtR.Rows[i]["SetGroupName"];
                // A negative RequireAddAmountForProduct is sent as 0. int.Parse throws if the
                // value is null.
                drNew["RequireAmount"] = int.Parse(dtR.Rows[i]["RequireAddAmountForProduct"].ToString()) < 0 ? 0 : dtR.Rows[i]["RequireAddAmountForProduct"];
                // When the result has no RequireAddMinimumAmountForProduct column,
                // RequireMinAmount defaults to 0, so the method still runs against tables that
                // lack that column.
                drNew["RequireMinAmount"] = dtR.Columns.Contains("RequireAddMinimumAmountForProduct") ? int.Parse(dtR.Rows[i]["RequireAddMinimumAmountForProduct"].ToString()) : 0;
                dt.Rows.Add(drNew);
            }
            dt.TableName = "PComponentGroup";

            return dt;
        }
    }
    #endregion
}
