using System;
using System.Collections.Generic;
using System.Data;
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
                List<MySqlParameter> listParam = new List<MySqlParameter>();
                listParam.Add(new MySqlParameter("@shopId", iShopID));
                string szStatusList = "";
                for (int i = 0; i < statusList.Length; i++)
                {
                    szStatusList += (i == 0 ? "" : ",") + "@status" + i;
                    listParam.Add(new MySqlParameter("@status" + i, (int)statusList[i]));
                }
                if (szStatusList == "") szStatusList = "NULL";

                string szSQL = "SELECT A.TableID, A.TableName, A.ZoneID, B.ZoneName, A.Capacity, A.Status, "
                    + "T.TransactionID, T.ComputerID, T.OpenTime, T.NoCustomer "
                    + "FROM TableNo A JOIN TableZone B ON A.ZoneID=B.ZoneID "
                    + "LEFT JOIN (SELECT TableNo, MAX(InputID) AS InputID FROM TableNoForOrder GROUP BY TableNo) ipt ON ipt.TableNo=A.TableID "
                    + "LEFT JOIN TableNoForOrder O ON O.InputID=ipt.InputID "
                    + "LEFT JOIN OrderTransactionFront T ON T.TransactionID=O.TransactionID AND T.ComputerID=O.ComputerID "
                    + "AND T.Deleted=0 AND T.TransactionStatusID IN (1,2) "
                    + "WHERE A.Deleted=0 AND B.Deleted=0 AND B.ShopID=@shopId AND A.Status IN (" + szStatusList + ") ";
                if (iZoneID > 0)
                {
                    szSQL += "AND A.ZoneID=@zoneId ";
                    listParam.Add(new MySqlParameter("@zoneId", iZoneID));
                }
                szSQL += "ORDER BY A.ZoneID, A.TableNumber, A.TableID";

                DataTable dtResult = List(conn, szSQL, listParam.ToArray());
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
                    if (xTable.TableStatus != TableStatus.Available && dr["TransactionID"] != DBNull.Value)
                    {
                        xTable.iTransactionID = int.Parse(dr["TransactionID"].ToString());
                        xTable.iComputerID = int.Parse(dr["ComputerID"].ToString());
                        xTable.iNoCustomer = int.Parse(dr["NoCustomer"].ToString());
                        if (dr["OpenTime"] != DBNull.Value) xTable.dTableTime = Convert.ToDateTime(dr["OpenTime"]);
                    }
                    list.Add(xTable);
                }
                return 0;
            }
            catch (Exception ex)
            {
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
                string szValidOnDate = "P.ProductLevelID=@shopId AND DATE(P.PriceFromDate)<=@saleDate "
                    + "AND (P.PriceToDate IS NULL OR DATE(P.PriceToDate)>=@saleDate)";

                DataTable dtPriceGroup = List(conn, "SELECT P.* FROM PromotionPriceGroup P WHERE " + szValidOnDate + " ORDER BY P.PriceGroupID",
                    new MySqlParameter("@shopId", iShopID), new MySqlParameter("@saleDate", dtSaleDate.Date));
                dtPriceGroup.TableName = "PromotionPriceGroup";

                DataTable dtProductDiscount = List(conn, "SELECT D.* FROM PromotionProductDiscount D "
                    + "JOIN PromotionPriceGroup P ON D.PriceGroupID=P.PriceGroupID WHERE " + szValidOnDate + " ORDER BY D.PriceGroupID, D.ProductID",
                    new MySqlParameter("@shopId", iShopID), new MySqlParameter("@saleDate", dtSaleDate.Date));
                dtProductDiscount.TableName = "PromotionProductDiscount";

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
        /// Puts a member on a bill (OrderTransactionFront.MemberDiscountID); member 0 takes it
        /// off. An unknown or deleted member, or a bill that is not there, is refused.
        /// </summary>
        public static int Member_SetMemberToTransaction(CDBUtil dbUtil, MySqlConnection conn, DateTime dtNow, int iShopID, int iComputerID, int iStaffID,
            int iTransID, int iCompID, int iMemberID, ref string szMessage)
        {
            try
            {
                if (iMemberID != 0 && List(conn, "SELECT MemberID FROM Members WHERE MemberID=@memberId AND Deleted=0",
                    new MySqlParameter("@memberId", iMemberID)).Rows.Count == 0)
                {
                    szMessage = "Member not found : " + iMemberID;
                    return -1;
                }

                if (Execute(conn, "UPDATE OrderTransactionFront SET MemberDiscountID=@memberId, UpdateDate=@now WHERE TransactionID=@transId AND ComputerID=@compId",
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

        private static int Execute(MySqlConnection conn, string szSQL, params MySqlParameter[] parameters)
        {
            using (MySqlCommand cmd = new MySqlCommand(szSQL, conn))
            {
                cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteNonQuery();
            }
        }

        private static DataTable List(MySqlConnection conn, string szSQL, params MySqlParameter[] parameters)
        {
            DataTable dtResult = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(szSQL, conn))
            {
                cmd.Parameters.AddRange(parameters);
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                {
                    adapter.Fill(dtResult);
                }
            }
            return dtResult;
        }
    }
}
