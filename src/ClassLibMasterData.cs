/*
 * Builds the full master-data payload a device downloads. It opens one MySQL connection and asks
 * ClassLibPOS for a fixed series of shop, computer, staff, payment, question and promotion tables,
 * gathering them in one DataSet. The computer lookup runs before the pay-type queries because it
 * fills the computer id they filter by. Tables supplied by the caller are copied in after the
 * database tables, then the whole set is serialized to one JSON string.
 */
using System.Data;
using System.Web;
using Newtonsoft.Json;
using POSMySQL.POSControl;
using MySql.Data.MySqlClient;

namespace WebService_mPOS
{
    public class ClassLibMasterData
    {
        /// <summary>
        /// Every table name in the set must be unique, because DataTableCollection.Add throws
        /// DuplicateNameException on a clash. A caller table named like a database table therefore
        /// makes the method fail rather than replace that table.
        /// </summary>
        public static string GenerateMasterData(DataSet dsMasterData, int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo("+ Start GenerateMasterFile.");
            // The incoming set is logged in full before any database work, so its contents reach
            // the log even if a later query fails.
            string szMasterJson = JsonConvert.SerializeObject(dsMasterData);
            LogInfo.WriteLogInfo("+ Master Data :" + szMasterJson);

            MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();


            DataSet dsAllMasterData = new DataSet("MasterData");
            try
            {
                DataTable dtShop = ClassLibPOS.GetShopInfo(conn, dbFunc, iShopID);
                dsAllMasterData.Tables.Add(dtShop);

                // Starts at 0 and is overwritten through ref by GetComputerInfo; both pay-type
                // queries below take whatever value it holds afterwards.
                int iPayTypeComputerID = 0;
                DataTable dtComputer = ClassLibPOS.GetComputerInfo(conn, dbFunc, iShopID, szDeviceCode, ref iPayTypeComputerID);
                dsAllMasterData.Tables.Add(dtComputer);

                DataTable dtStaff = ClassLibPOS.GetStaffInfo(conn, dbFunc, iShopID);
                dsAllMasterData.Tables.Add(dtStaff);

                DataTable dtPermission = ClassLibPOS.GetStaffPermissionInfo(conn, dbFunc, iShopID);
                dsAllMasterData.Tables.Add(dtPermission);

                DataTable dtGlobalProperty = ClassLibPOS.GetGlobalProperty(conn, dbFunc);
                dsAllMasterData.Tables.Add(dtGlobalProperty);

                DataTable dtLanguage = ClassLibPOS.GetLanguageInfo(conn, dbFunc);
                dsAllMasterData.Tables.Add(dtLanguage);

                DataTable dtWelcomeImage = ClassLibPOS.GetWelcomeImage(conn, dbFunc, iShopID);
                dsAllMasterData.Tables.Add(dtWelcomeImage);

                DataTable dtSeat = ClassLibPOS.GetSeatNo(conn, dbFunc);
                dsAllMasterData.Tables.Add(dtSeat);

                DataTable dtCourse = ClassLibPOS.GetCourseInfo(conn, dbFunc);
                dsAllMasterData.Tables.Add(dtCourse);

                DataTable dtReceiptHeaderFooter = ClassLibPOS.GetReceiptHeaderFooter(conn, dbFunc, iShopID);
                dsAllMasterData.Tables.Add(dtReceiptHeaderFooter);

                DataTable dtBankTable = ClassLibPOS.GetBankInfo(conn, dbFunc);
                dsAllMasterData.Tables.Add(dtBankTable);

                DataTable dtCreditCardType = ClassLibPOS.GetCreditCardTypeInfo(conn, dbFunc);
                dsAllMasterData.Tables.Add(dtCreditCardType);

                DataTable dtPaymentAmountBtn = ClassLibPOS.GetPaymentAmountButton(conn, dbFunc);
                dsAllMasterData.Tables.Add(dtPaymentAmountBtn);

                DataTable dtPayType = ClassLibPOS.GetPayTypeInfo(conn, dbFunc, iPayTypeComputerID);
                dsAllMasterData.Tables.Add(dtPayType);

                DataTable dtPayTypeFW = ClassLibPOS.GetPayTypeFinishWasteInfo(conn, dbFunc, iShopID, iPayTypeComputerID);
                dsAllMasterData.Tables.Add(dtPayTypeFW);

                DataTable dtCashInOut = ClassLibPOS.GetCashInOutInfo(conn, dbFunc);
                dsAllMasterData.Tables.Add(dtCashInOut);

                // Program features need the numeric id from the first computer row, so this table
                // is left out of the result when no computer row came back. A ComputerID that is
                // not numeric makes int.Parse throw.
                if (dtComputer.Rows.Count > 0)
                {
                    int iComID = int.Parse(dtComputer.Rows[0]["ComputerID"].ToString());
                    DataTable dtProgramFeature = ClassLibPOS.GetProgramFeature(conn, dbFunc, iShopID, iComID);
                    dsAllMasterData.Tables.Add(dtProgramFeature);
                }

                DataTable dtQuestionGroup = ClassLibPOS.GetQuestionGroup(conn, dbFunc, iShopID);
                dsAllMasterData.Tables.Add(dtQuestionGroup);

                DataTable dtQuestion = ClassLibPOS.GetQuestions(conn, dbFunc, iShopID);
                dsAllMasterData.Tables.Add(dtQuestion);

                DataTable dtAnswerOption = ClassLibPOS.GetAnswerOption(conn, dbFunc, iShopID);
                dsAllMasterData.Tables.Add(dtAnswerOption);

                // Promotion headers and details come back through ref parameters from a single
                // call and are added as two separate tables.
                DataTable dtProm = new DataTable();
                DataTable dtPromDetail = new DataTable();
                ClassLibPOS.GetPromotionDetail(conn, dbFunc, iShopID, ref dtProm, ref dtPromDetail);
                dsAllMasterData.Tables.Add(dtProm);
                dsAllMasterData.Tables.Add(dtPromDetail);

                // Caller tables are added last. Copy is needed because a DataTable that already
                // belongs to dsMasterData cannot be added to a second DataSet.
                for (int i = 0; i < dsMasterData.Tables.Count; i++)
                {
                    DataTable dt = dsMasterData.Tables[i].Copy();
                    dt.TableName = dsMasterData.Tables[i].TableName;
                    LogInfo.WriteLogInfo("+ Add Table : " + dt.TableName);
                    dsAllMasterData.Tables.Add(dt);
                }
            }
            finally
            {
                // Runs after success or an exception, so the connection is released either way; on
                // an exception nothing is returned and the exception propagates.
                dbFunc.CloseConnection(conn);
                conn.Close();
            }

            return JsonConvert.SerializeObject(dsAllMasterData);

        }
    }
}
