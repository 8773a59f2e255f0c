/*
 * Implements the ASMX web methods that mobile POS and ordering devices call to send sales,
 * end-of-day, inventory and order data as JSON, and to fetch master data or a day's sales back.
 * Most methods follow the same path: log the call, deserialize the JSON string into a POSData
 * type, hand it to a library class that writes to MySQL through a connection from
 * ClassLibPOS.GetDatabaseConnection and a CDBUtil, then reply with a JSON-serialized
 * WS_ResultInfo. That reply carries a WS_ResultID code, plus error text or payload. Shop master
 * data is the exception: it returns the generator's string, or the codes "-1" and "99". The three
 * table-order endpoints all go through the private CreateTableOrderTransaction, which can first
 * check computer access to the table. The multi-table endpoint calls that helper once per table
 * and stops at the first reply that is not SUCCESS.
 */
namespace WebService_mPOS
{
    using System;
    using System.Collections.Generic;
    using System.Web.Services;

    using FrontCenterObjectLib;
    using POSControl = POSMySQL.POSControl;
    using POSConvertDataFrommPOS = POSConvertDataFromMPOS.POSConvertDataFromMPOS;
    using POSWebManageTransaction = WebManageTransaction.POSWebManageTransaction;
    using System.Globalization;
    using MySql.Data.MySqlClient;
    using Newtonsoft.Json;
    using System.Data;

    public partial class WebService_mPOS : System.Web.Services.WebService
    {
        #region mPOS Methods
        
        /// <summary>
        /// Opens a connection and a CDBUtil, then serializes dsOtherData exactly as constructed,
        /// since no tables are filled into it here. It closes the connection both through
        /// utilDB.CloseConnection and linkDB.Close before returning the JSON text.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadOtherData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadOtherData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));

            MySqlConnection linkDB = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil utilDB = new POSControl.CDBUtil();
            DataSet dsOtherData = new DataSet("OtherData");

            string jsonStringOtherData = JsonConvert.SerializeObject(dsOtherData);

            utilDB.CloseConnection(linkDB);
            linkDB.Close();

            return jsonStringOtherData;
        }

        [WebMethod]
        public string WSmPOS_JSON_SendDeviceInfoData(int iShopID, string szDeviceCode)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns master data for one shop as the string built by
        /// ClassLibMasterData.GenerateMasterData. The steps are: find the shop's current sale date,
        /// export product data for that date into dsMaster, then generate. The reply is a bare
        /// string rather than a WS_ResultInfo: "-1" when the export reports failure and "99" when
        /// anything throws.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_LoadShopMasterData(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_LoadMasterData : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));

            MySqlConnection linkDB = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil utilDB = new POSControl.CDBUtil();
            DataSet dsMaster = new DataSet();

            string szError = "";
            try
            {
                // DateTime.MinValue is taken to mean no current sale date was found. In that case
                // the export uses DateTime.Today, the server's local date at midnight.
                System.DateTime saleDate = ClassLibPOS.GetCurrentSaleDate(linkDB, utilDB, iShopID);
                if (saleDate == DateTime.MinValue)
                    saleDate = DateTime.Today;
                // dsMaster goes by ref so the export can fill or replace the DataSet instance.
                // szError is filled when the export returns false.
                if (POSWebManageTransaction.ExportProductDataToDataSet(utilDB, linkDB, saleDate, iShopID, ref dsMaster, ref szError) == true)
                {
                    LogInfo.WriteLogInfo("+ ExportProductDataToDataSet Success.");
                    // The null check only writes a log line. GenerateMasterData is still called
                    // with whatever dsMaster holds.
                    if (dsMaster == null)
                        LogInfo.WriteLogInfo("+ dsProduct = null");
                        
                    return ClassLibMasterData.GenerateMasterData(dsMaster, iShopID, szDeviceCode);
                }
                else
                {
                    LogInfo.WriteLogInfo("- Error ExportProductDataToDataSet : " + szError);
                    return "-1";    // cannot load master data
                }
            }
            catch (Exception error)
            {
                // The bare "99" is logged first, then the full exception text on the next line.
                LogInfo.WriteLogInfo("99");
                LogInfo.WriteLogInfo("- Error LoadShopMasterData : " + error);
                return "99";    // cannot load data because program error.
            }
            finally
            {
                // The finally block runs on all three exits. On success it runs after
                // GenerateMasterData has produced the return value, so the connection stays
                // available while the master data is built.
                utilDB.CloseConnection(linkDB);
            }
        }
        
        /// <summary>
        /// Deserializes a sale transaction and passes it, with shop, computer and staff ids, to
        /// ClassLibOrderTrans.PerformEndDaySaleTransaction. This method opens no connection of its
        /// own. szDeviceCode is only logged. The reply is SUCCESS, or ERROR carrying szError from
        /// the library or the exception message.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_SendSaleTransactionData2(int iShopID, int iComputerID, int iStaffID, string szDeviceCode, string szJsonSaleTransData)
        {
            // The complete JSON payload is written to the log on every call.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_SendSaleTransactionData2 : iShopID={0}, iComputerID={1}, szDeviceCode={2}, szJSonData={3}", iShopID, iComputerID, szDeviceCode, szJsonSaleTransData));
         
            try
            {
                // If the payload deserializes to null, or has no xTableSession, the logging lines
                // below throw. The catch block turns that into an ERROR result carrying the
                // exception message.
                POSData_SaleTransaction saleTrans = JsonConvert.DeserializeObject<POSData_SaleTransaction>(szJsonSaleTransData);

                LogInfo.WriteLogInfo("+ SessionDate = " + saleTrans.xTableSession.dtSessionDate);
                LogInfo.WriteLogInfo("+ OpenSessionDate = " + saleTrans.xTableSession.dtOpenSessionDateTime);
                LogInfo.WriteLogInfo("+ CloseSessionDate = " + saleTrans.xTableSession.dtCloseSessionDateTime);

                WS_ResultInfo xResult = new WS_ResultInfo();

                string szError = "";
                if (ClassLibOrderTrans.PerformEndDaySaleTransaction(saleTrans, iShopID, iComputerID, iStaffID, ref szError) == false)
                {
                    // szResultData is set only on failure. On success it keeps whatever
                    // WS_ResultInfo starts with.
                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szError;
                }
                else
                    xResult.iResultID = (int)WS_ResultID.SUCCESS;          // success

                return JsonConvert.SerializeObject(xResult);
           }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!..." + ex);
                WS_ResultInfo xResult = new WS_ResultInfo();
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = ex.Message;

                return JsonConvert.SerializeObject(xResult);
            }
        }

        /// <summary>
        /// Every call returns an ERROR result with the text "Skip Data". The JSON is logged but
        /// never deserialized or stored.
        /// </summary>
        [WebMethod]
        public string  WSmPOS_JSON_SendSalePartialTransactionData(int iShopID, int iComputerID, int iStaffID, string szDeviceCode, string szJsonSaleTransData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_SendSalePartialTransactionData : iShopID={0}, iComputerID={1}, szDeviceCode={2}, szJSonData={3}", iShopID, iComputerID, szDeviceCode, szJsonSaleTransData));

            WS_ResultInfo xResult = new WS_ResultInfo();
            xResult.iResultID = (int)WS_ResultID.ERROR;
            xResult.szResultData = "Skip Data";

            return JsonConvert.SerializeObject(xResult);
        }
        
        /// <summary>
        /// Takes a whole day's sales, with end-of-day session details, as a
        /// POSData_EndDaySaleTransaction. It inserts the data in one call to
        /// InsertAllSaleDataInOneDayFromMPOSInToDB. The reply is SUCCESS, or ERROR with the
        /// callee's szError or the exception message.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_SendSaleAllTransactionDataWithEndDay(int iShopID, int iComputerID, 
            int iStaffID, string szDeviceCode, string szJsonSaleTransData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_SendSaleAllTransactionDataWithEndDay : iShopID={0}, " + 
                "iComputerID={1}, szDeviceCode={2}, szJSonData={3}", iShopID, iComputerID, szDeviceCode, szJsonSaleTransData));
            
            try
            {
                POSData_EndDaySaleTransaction saleTrans = JsonConvert.DeserializeObject<POSData_EndDaySaleTransaction>(szJsonSaleTransData);

                // Both log lines read xTableSessionEndDay. A payload without that object throws
                // here, before any connection is opened, and ends up in the catch as ERROR.
                LogInfo.WriteLogInfo("+ SessionDate = " + saleTrans.xTableSessionEndDay.dtSessionDate);
                LogInfo.WriteLogInfo("+ CloseSessionDate = " + saleTrans.xTableSessionEndDay.dtEndDayDateTime);

                WS_ResultInfo xResult = new WS_ResultInfo();

                string szError = "";

                MySqlConnection linkDB = ClassLibPOS.GetDatabaseConnection();
                POSControl.CDBUtil utilDB = new POSControl.CDBUtil();

                // This insert takes an extra literal true argument after iShopID, which the
                // unsent-transaction variant below does not have. Failure text arrives through
                // szError.
                if (POSConvertDataFrommPOS.InsertAllSaleDataInOneDayFromMPOSInToDB(utilDB, linkDB, saleTrans, iShopID, true, ref szError) == false)
                {
                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szError;
                    LogInfo.WriteLogInfo("- Error!..." + szError);
                }
                else
                    xResult.iResultID = (int)WS_ResultID.SUCCESS;          // success
                // The connection is closed here after both the success and the failure branch,
                // before the reply is serialized.
                utilDB.CloseConnection(linkDB);

                return JsonConvert.SerializeObject(xResult);
           }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!..." + ex);
                WS_ResultInfo xResult = new WS_ResultInfo();
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = ex.Message;

                return JsonConvert.SerializeObject(xResult);
            }
        }
        
        /// <summary>
        /// Has the same shape as the all-data end-of-day method, but inserts through
        /// InsertUnsendTransactionAtEndDayFromMPOSInToDB, which takes no boolean flag. Payload
        /// logging, connection handling and the reply format are identical.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_SendUnsendSaleTransactionDataWithEndDay(int iShopID, int iComputerID, int iStaffID, string szDeviceCode, string szJsonSaleTransData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_SendUnsendSaleTransactionDataWithEndDay : iShopID={0}, iComputerID={1}, szDeviceCode={2}, szJSonData={3}", iShopID, iComputerID, szDeviceCode, szJsonSaleTransData));
            
            try
            {
                POSData_EndDaySaleTransaction saleTrans = JsonConvert.DeserializeObject<POSData_EndDaySaleTransaction>(szJsonSaleTransData);

                LogInfo.WriteLogInfo("+ SessionDate = " + saleTrans.xTableSessionEndDay.dtSessionDate);
                LogInfo.WriteLogInfo("+ CloseSessionDate = " + saleTrans.xTableSessionEndDay.dtEndDayDateTime);

                WS_ResultInfo xResult = new WS_ResultInfo();

                string szError = "";

                MySqlConnection linkDB = ClassLibPOS.GetDatabaseConnection();
                POSControl.CDBUtil utilDB = new POSControl.CDBUtil();

                if (POSConvertDataFrommPOS.InsertUnsendTransactionAtEndDayFromMPOSInToDB(utilDB, linkDB, saleTrans, iShopID, ref szError) == false)
                {
                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szError;
                    LogInfo.WriteLogInfo("- Error!..." + szError);
                }
                else
                    xResult.iResultID = (int)WS_ResultID.SUCCESS;          // success
                utilDB.CloseConnection(linkDB);

                return JsonConvert.SerializeObject(xResult);
           }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!..." + ex);
                WS_ResultInfo xResult = new WS_ResultInfo();
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = ex.Message;

                return JsonConvert.SerializeObject(xResult);
            }
        }
        
        /// <summary>
        /// Receives a list of inventory documents and stores the whole list in one call to
        /// InsertInventoryDocumentDataFromMPOSInToDB. It replies with SUCCESS, or ERROR with
        /// szError or the exception message.
        /// </summary>
        [WebMethod]
        public string WSmPOS_JSON_SendInventoryDocumentData(int iShopID, int iComputerID, int iStaffID, string szDeviceCode, string szJsonListInvDocData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSmPOS_JSON_SendInventoryDocumentData : iShopID={0}, iComputerID={1}, szDeviceCode={2}, szJSonData={3}", iShopID, iComputerID, szDeviceCode, szJsonListInvDocData));
            
            try
            {
                List<POSData_InventoryDocument> listInvDocData = JsonConvert.DeserializeObject<List<POSData_InventoryDocument>>(szJsonListInvDocData);

                // A JSON "null" gives a null list, so this foreach throws and the catch replies
                // ERROR. An empty array "[]" skips the logging, and the insert is still called
                // with an empty list.
                foreach(POSData_InventoryDocument invDoc in listInvDocData)
                {
                    // Both lines concatenate objects, so the log shows whatever their ToString
                    // returns rather than the JSON fields.
                    LogInfo.WriteLogInfo("+ Inv Document = " + invDoc.xInvDocument);
                    LogInfo.WriteLogInfo("+ List of Inv DocDetail = " + invDoc.xAryInvDocDetail);
                    LogInfo.WriteLogInfo("-----------------------------------------------------------------------------");
                }

                WS_ResultInfo xResult = new WS_ResultInfo();
                string szError = "";

                MySqlConnection linkDB = ClassLibPOS.GetDatabaseConnection();
                POSControl.CDBUtil utilDB = new POSControl.CDBUtil();

                if (POSConvertDataFrommPOS.InsertInventoryDocumentDataFromMPOSInToDB(utilDB, linkDB, listInvDocData, iShopID, ref szError) == false)
                {
                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szError;
                    LogInfo.WriteLogInfo("- Error!..." + szError);
                }
                else
                    xResult.iResultID = (int)WS_ResultID.SUCCESS;          // success
                utilDB.CloseConnection(linkDB);

                return JsonConvert.SerializeObject(xResult);
           }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!..." + ex);
                WS_ResultInfo xResult = new WS_ResultInfo();
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = ex.Message;

                return JsonConvert.SerializeObject(xResult);
            }
        }

        [WebMethod]
        public string WSmPOS_JSON_SendNewUpdateMemberData(int iShopID, int iComputerID, int iStaffID, string szDeviceCode, string szJsonMemberData)
        {
            return string.Empty;
        }


        /// <summary>
        /// Exposes the sale-transaction deserialization as its own web method. On success szResult
        /// is cleared and the object is returned. On failure szResult receives ex.ToString(),
        /// including the stack trace, and the method returns null.
        /// </summary>
        [WebMethod]
        public POSData_SaleTransaction WSmPOS_JSONString2SaleTransaction(string szJsonSaleTransaction, ref string szResult)
        {
            try
            {
                POSData_SaleTransaction saleTransPOS = JsonConvert.DeserializeObject<POSData_SaleTransaction>(szJsonSaleTransaction);
                szResult = "";
                return saleTransPOS;
            }
            catch (Exception ex)
            {
                szResult = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Same pattern as the sale-transaction converter, for the end-of-day structure. An empty
        /// szResult means success and a null return pairs with the exception text in szResult.
        /// </summary>
        [WebMethod]
        public POSData_EndDaySaleTransaction WSmPOS_JSONString2EndDaySaleTransaction(string szJsonEndDaySaleTrans, ref string szResult)
        {
            try
            {
                POSData_EndDaySaleTransaction saleTransPOS = JsonConvert.DeserializeObject<POSData_EndDaySaleTransaction>(szJsonEndDaySaleTrans);
                szResult = "";
                return saleTransPOS;
            }
            catch (Exception ex)
            {
                szResult = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Works in the reverse direction: it reads one day's sales for a shop and computer from
        /// the database into the end-of-day structure and sends it back. That structure is
        /// serialized into szResultData, and then the whole WS_ResultInfo is serialized again. A
        /// client therefore has to deserialize twice, first the envelope and then the payload
        /// string.
        /// </summary>
        [WebMethod]
        public string WSmPOS_GenerateAllSaleTransBackToMPos(int iShopID, int iComputerID, 
            DateTime dtSaleDate)
        {
            MySqlConnection linkDB = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil utilDB = new POSControl.CDBUtil();

            WS_ResultInfo xResult = new WS_ResultInfo();
 
            string szError = "";

            // The structure is created up front and passed by ref, so the retrieval can fill it in
            // or replace it.
            POSData_EndDaySaleTransaction xDataEndDaySaleTransaction = new POSData_EndDaySaleTransaction();

            try
            {
                if (POSConvertDataFrommPOS.RetrieveSaleAllDataInOneDayFromDBToMPOSStructure(utilDB, linkDB, iShopID, iComputerID, dtSaleDate, ref xDataEndDaySaleTransaction, ref szError) == true)
                {
                    string szJSonOutput2mPOS = JsonConvert.SerializeObject(xDataEndDaySaleTransaction);

                    xResult.iResultID = (int)WS_ResultID.SUCCESS;
                    xResult.szResultData = szJSonOutput2mPOS;

                    // On success the complete outgoing payload is logged.
                    LogInfo.WriteLogInfo("+ Success : " + szJSonOutput2mPOS);
                }
                else
                {
                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szError;
                    LogInfo.WriteLogInfo("- Error!..." + szError);
                }

                return JsonConvert.SerializeObject(xResult);
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!..." + ex);

                // Exceptions here are reported with the literal id -2, not a WS_ResultID member. A
                // false return from the retrieval reports WS_ResultID.ERROR instead.
                xResult.iResultID = -2;
                xResult.szResultData = ex.Message;

                return JsonConvert.SerializeObject(xResult);
            }
            finally
            {
                // Closes the connection after either reply has been serialized, including when the
                // retrieval throws.
                utilDB.CloseConnection(linkDB);
            }
        }
        
        /// <summary>
        /// Creates a fast-food order from the device's order JSON. It calls
        /// ClassLibFastFoodTrans.CreateFastFoodOrderTransaction with member id 0 and the literal 1
        /// in the argument after iStaffID. A positive receipt id means success. The reply then puts
        /// "Q : " followed by the assigned queue into szExtraString; for example, a queue of A12
        /// gives "Q : A12".
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SendFastFoodOrderTransactionData(int iShopID, int iComputerID, int iStaffID, string szQueueName,
            int iCustQty, string szDeviceCode, string szJSon_OrderTransData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendFastFoodOrderTransactionData : " + 
                "iShopID={0}, iComputerID={1}, iStaffID={2}, szQueueName={3}, iCustQty={4}, szDeviceCode={5}, szJSonData={6}", 
                iShopID, iComputerID, iStaffID, szQueueName, iCustQty, szDeviceCode, szJSon_OrderTransData));

            WS_ResultInfo xResult = new WS_ResultInfo();

            // szQueue is filled by ref from the library call. If the call leaves it untouched, the
            // success reply reads "Q : " with nothing after it.
            string szQueue = "";

            try
            {
                POSData_OderTransInfo orderTransInfoFromMPOS = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);

                string szError = "";
                int iReceiptID = ClassLibFastFoodTrans.CreateFastFoodOrderTransaction(iShopID, iComputerID, 0, iStaffID, 1, szQueueName, 
                    iCustQty, orderTransInfoFromMPOS, ref szError, ref szQueue);
                // Only a receipt id above 0 counts as success. Zero or a negative id returns the
                // fixed error text, and the library's szError is not put into the reply.
                if (iReceiptID > 0)
                {
                    LogInfo.WriteLogInfo("+ Success...Send WSiOrder_JSON_SendFastFoodNewTransactionDataWithProductID");
                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot create new fast food order transaction");

                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = "Error!...Cannot create new fast food order transaction";
                    return JsonConvert.SerializeObject(xResult);
                }
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!..." + ex);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = ex.ToString();

                return JsonConvert.SerializeObject(xResult);
            }

            // This point is reached only when the try block neither returned nor threw, so SUCCESS
            // is set only after a positive receipt id.
            xResult.iResultID = (int)WS_ResultID.SUCCESS;
            xResult.szExtraString = "Q : " + szQueue;
            
            return JsonConvert.SerializeObject(xResult);
        }

        // ส่งraw data แบบconvert เท่ากับ 1 ( รองรับ Product Option, Topping, Promotion )
        [WebMethod]
        public string WSiOrder_JSON_SendFastFoodOrderTransactionWithTableID(int iShopID, int iComputerID, int iStaffID,
            string szQueueName, int iCustQty, int iSaleMode, int iTableID, string szDeviceCode, string szJSon_OrderTransData)
        {
            // Follows the same flow as the plain fast-food order, but calls
            // CreateFastFoodOrderTransactionWithTableID, passing the caller's iSaleMode and
            // iTableID where the plain variant passes 1 and no table. The member id is still 0.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendFastFoodOrderTransactionData : " +
                "iShopID={0}, iComputerID={1}, iStaffID={2}, szQueueName={3}, iCustQty={4}, iSaleMode={5}, iTableID={6}, szDeviceCode={7}, szJSonData={8}",
                iShopID, iComputerID, iStaffID, szQueueName, iCustQty, iSaleMode, iTableID, szDeviceCode, szJSon_OrderTransData));

            WS_ResultInfo xResult = new WS_ResultInfo();

            string szQueue = "";

            try
            {
                POSData_OderTransInfo orderTransInfoFromMPOS = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);

                string szError = "";
                int iReceiptID = ClassLibFastFoodTrans.CreateFastFoodOrderTransactionWithTableID(iShopID, iComputerID, 0, iStaffID, iSaleMode, iTableID, szQueueName,
                    iCustQty, orderTransInfoFromMPOS, ref szError, ref szQueue);
                if (iReceiptID > 0)
                {
                    LogInfo.WriteLogInfo("+ Success...Send WSiOrder_JSON_SendFastFoodNewTransactionDataWithProductID");
                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot create new fast food order transaction");

                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = "Error!...Cannot create new fast food order transaction";
                    return JsonConvert.SerializeObject(xResult);
                }
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!..." + ex);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = ex.ToString();

                return JsonConvert.SerializeObject(xResult);
            }

            xResult.iResultID = (int)WS_ResultID.SUCCESS;
            xResult.szExtraString = "Q : " + szQueue;

            return JsonConvert.SerializeObject(xResult);
        }

        #region Fast food
        // ส่งraw data แบบconvert เท่ากับ 1 ( รองรับ Product Option, Topping, Promotion )
        [WebMethod]
        public string WSiOrder_JSON_SendFastFoodSaleModeOrderTransactionData(int iShopID, int iComputerID, int iStaffID, int iSaleMode,
            string szQueueName, int iCustQty, string szDeviceCode, string szJSon_OrderTransData)
        {
            // Calls CreateFastFoodSaleModeOrderTransaction with the caller's iSaleMode and a
            // literal 0 in the position where the table-id variant passes iTableID. Error handling
            // and the "Q : " queue reply are the same as in the other fast-food methods.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendFastFoodSaleModeOrderTransactionData : " +
                "iShopID={0}, iComputerID={1}, iStaffID={2}, iSaleMode={3}, szQueueName={4}, iCustQty={5}, szDeviceCode={6}, szJSonData={7}",
                iShopID, iComputerID, iStaffID, iSaleMode, szQueueName, iCustQty, szDeviceCode, szJSon_OrderTransData));

            WS_ResultInfo xResult = new WS_ResultInfo();

            string szQueue = "";

            try
            {
                POSData_OderTransInfo orderTransInfoFromMPOS = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);

                string szError = "";
                int iReceiptID = ClassLibFastFoodTrans.CreateFastFoodSaleModeOrderTransaction(iShopID, iComputerID, 0, iStaffID, iSaleMode, 0, szQueueName,
                    iCustQty, orderTransInfoFromMPOS, ref szError, ref szQueue);
                if (iReceiptID > 0)
                {
                    LogInfo.WriteLogInfo("+ Success...Send WSiOrder_JSON_SendFastFoodNewTransactionDataWithProductID");
                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot create new fast food order transaction");

                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = "Error!...Cannot create new fast food order transaction";
                    return JsonConvert.SerializeObject(xResult);
                }
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!..." + ex);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = ex.ToString();

                return JsonConvert.SerializeObject(xResult);
            }

            xResult.iResultID = (int)WS_ResultID.SUCCESS;
            xResult.szExtraString = "Q : " + szQueue;

            return JsonConvert.SerializeObject(xResult);
        }

        // ส่งraw data แบบconvert เท่ากับ 1 ( รองรับ Product Option, Topping, Promotion )
        [WebMethod]
        public string WSiOrder_JSON_SendFastFoodOrderTransactionDataWithMemberID(int iShopID, int iComputerID, int iMemberID, int iStaffID, string szQueueName,
            int iCustQty, string szDeviceCode, string szJSon_OrderTransData)
        {
            // Identical to the plain fast-food order except that the caller's iMemberID is passed
            // instead of 0, linking the order to that member.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendFastFoodOrderTransactionDataWithMemberID : " + 
                "iShopID={0}, iComputerID={1}, iMemberID={2}, iStaffID={3}, szQueueName={4}, iCustQty={5}, szDeviceCode={6}, szJSonData={7}", 
                iShopID, iComputerID, iMemberID, iStaffID, szQueueName, iCustQty, szDeviceCode, szJSon_OrderTransData));

            WS_ResultInfo xResult = new WS_ResultInfo();

            string szQueue = "";

            try
            {
                POSData_OderTransInfo orderTransInfoFromMPOS = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);

                string szError = "";
                int iReceiptID = ClassLibFastFoodTrans.CreateFastFoodOrderTransaction(iShopID, iComputerID, iMemberID, iStaffID, 1, szQueueName, 
                    iCustQty, orderTransInfoFromMPOS, ref szError, ref szQueue);
                if (iReceiptID > 0)
                {
                    LogInfo.WriteLogInfo("+ Success...Send WSiOrder_JSON_SendFastFoodNewTransactionDataWithProductID");
                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot create new fast food order transaction");

                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = "Error!...Cannot create new fast food order transaction";
                    return JsonConvert.SerializeObject(xResult);
                }
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!..." + ex);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = ex.ToString();

                return JsonConvert.SerializeObject(xResult);
            }

            xResult.iResultID = (int)WS_ResultID.SUCCESS;
            xResult.szExtraString = "Q : " + szQueue;
            
            return JsonConvert.SerializeObject(xResult);
        }
        #endregion

        #endregion mPOS Methods

        #region iOrder Methods

        /// <summary>
        /// Opens a table order with no member attached, enforcing the computer-access check by
        /// passing true to CreateTableOrderTransaction.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SendTableOrderTransactionData(int iShopID, int iComputerID, int iStaffID, int iTableID, int iCustomerQty,
            string szDeviceCode, string szJSon_OrderTransData)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendTableOrderTransactionData : " + 
                "iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, iCustomerQty={4}, szDeviceCode={5}, szJSonData={6}", 
                iShopID, iComputerID, iStaffID, iTableID, iCustomerQty, szDeviceCode, szJSon_OrderTransData));

            return CreateTableOrderTransaction(iShopID, iComputerID, iStaffID, 0, iTableID, iCustomerQty,
               szDeviceCode, szJSon_OrderTransData, true);

        }


        [WebMethod]
        public string WSiOrder_JSON_SendTableOrderTransactionDataByPassAccessComputer(int iShopID, int iComputerID,
           int iStaffID, int iTableID, int iCustomerQty, string szDeviceCode, string szJSon_OrderTransData)
        {
            // Same as the table-order method above, but passes false, so CheckTableAccessComputer
            // is not consulted before the order is created.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendTableOrderTransactionDataByPassAccessComputer : " +
               "iShopID={0}, iComputerID={1}, iStaffID={2}, iTableID={3}, iCustomerQty={4}, szDeviceCode={5}, szJSonData={6}",
               iShopID, iComputerID, iStaffID, iTableID, iCustomerQty, szDeviceCode, szJSon_OrderTransData));

            return CreateTableOrderTransaction(iShopID, iComputerID, iStaffID, 0, iTableID, iCustomerQty,
               szDeviceCode, szJSon_OrderTransData, false);
        }


        // ส่งหลายโต๊ะ
        [WebMethod]
        public string WSiOrder_JSON_SendMultiTableOrderTransactionData(int iShopID, int iComputerID, int iStaffID, int iMemberID, int iCustomerQty,
            string szDeviceCode, string szJSon_OrderTransDataList)
        {
            // Places orders for several tables in one call. The table id comes from each entry's
            // iTableID, while staff, member and customer count are shared by all entries. Each
            // entry is serialized back to JSON because CreateTableOrderTransaction takes a string.
            // Example: with three tables where the second fails, the first order is created, the
            // second's ERROR reply is returned, and the third is never attempted. The first order
            // is not rolled back here.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SendMultiTableOrderTransactionData : " + 
                "iShopID={0}, iComputerID={1}, iStaffID={2}, iMemberID={3}, iCustomerQty={4}, szDeviceCode={5}, szJSonData={6}", 
                iShopID, iComputerID, iStaffID, iMemberID, iCustomerQty, szDeviceCode, szJSon_OrderTransDataList));

            // This call is outside any try block. A JSON "null" yields a null list and goes to the
            // "Invalid data format!" reply below.
            List<POSData_OderTransInfo> xAryOrderTransDataFromMPOS = JsonConvert.DeserializeObject<List<POSData_OderTransInfo>>(szJSon_OrderTransDataList);

            if (xAryOrderTransDataFromMPOS != null)
            {
                string szReceiptID = "";
                foreach (POSData_OderTransInfo orderTransInfoMPOS in xAryOrderTransDataFromMPOS)
                {
                    string szOrderTransJson = JsonConvert.SerializeObject(orderTransInfoMPOS);
                    szReceiptID = CreateTableOrderTransaction(iShopID, iComputerID, iStaffID, iMemberID, orderTransInfoMPOS.iTableID, iCustomerQty,
                        szDeviceCode, szOrderTransJson, true);
                    // The first table that fails ends the list, and its answer is the reply.
                    if (JsonConvert.DeserializeObject<WS_ResultInfo>(szReceiptID).iResultID != (int)WS_ResultID.SUCCESS) break;
                }
                // szReceiptID holds the WS_ResultInfo JSON of the last table processed. For an
                // empty array "[]" the loop never runs, and the method returns an empty string.
                return szReceiptID;
            }
            else
            {
                return JsonConvert.SerializeObject(new WS_ResultInfo()
                {
                     iResultID = (int)WS_ResultID.ERROR,
                     szResultData = "Invalid data format!"
                });
            }
        }

        /// <summary>
        /// Reports whether a table is free. The result starts as ERROR and becomes SUCCESS only if
        /// a non-deleted row for tableId has status 0. Example: status 1, or no matching row,
        /// leaves ERROR; if several rows match, any one at 0 is enough.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_CheckTableStatus(int tableId)
        {
            WS_ResultInfo xResult = new WS_ResultInfo();
            xResult.iResultID = (int)WS_ResultID.ERROR;

            string sql = "select status from tableno where deleted=@deleted and tableId=@tableId";
            MySqlConnection linkDB = ClassLibPOS.GetDatabaseConnection();
            try
            {
                MySqlCommand command = new MySqlCommand(sql, linkDB);
                // The deleted flag is bound as the string "0" and tableId as an int, so neither
                // value is spliced into the SQL text.
                command.Parameters.AddWithValue("@deleted", "0");
                command.Parameters.AddWithValue("@tableId", tableId);
                using (MySqlDataReader sqldata = command.ExecuteReader())
                {
                    while (sqldata.Read())
                    {
                        if (sqldata.GetInt32(0) == 0)
                            xResult.iResultID = (int)WS_ResultID.SUCCESS;
                    }
                }
            }
            finally
            {
                // There is no catch here, so a query or read error leaves the method as an
                // exception after this finally block has closed the connection.
                linkDB.Close();
            }
            return JsonConvert.SerializeObject(xResult);
        }
        // เปิด โต๊ะ หลัก
        private string CreateTableOrderTransaction(int iShopID, int iComputerID, int iStaffID,
            int iMemberID, int iTableID, int iCustomerQty, string szDeviceCode, string szJSon_OrderTransData, bool isCheckComputerAccess)
        {
            // Opens a table order and is shared by all three table-order endpoints. When
            // isCheckComputerAccess is true, it first asks CheckTableAccessComputer about the
            // table. It then deserializes the order, calls
            // ClassLibTableTrans.CreateTableOrderTransaction, and replies SUCCESS for a positive
            // receipt id, otherwise ERROR with szError or the exception text. The receipt id
            // itself is not included in the reply.
            WS_ResultInfo xResult = new WS_ResultInfo();

            MySqlConnection linkDB = ClassLibPOS.GetDatabaseConnection();
            POSControl.CDBUtil utilDB = new POSControl.CDBUtil();

            //==== Check Access Computer ==== //
            if(isCheckComputerAccess)
            {
                string szResult = "";
                // A return of 0 or more is treated as a refusal, and the szResult text becomes
                // both the log line and the reply. A negative return lets the order go ahead.
                if (ClassLibPOS.CheckTableAccessComputer(linkDB, utilDB, iTableID, ref szResult) >= 0)
                {
                    // This early exit comes before the try/finally, so it closes the connection
                    // itself.
                    utilDB.CloseConnection(linkDB);
                    linkDB.Close();
                    LogInfo.WriteLogInfo(szResult);

                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szResult;

                    return JsonConvert.SerializeObject(xResult);
                }
            }

            try
            {
                POSData_OderTransInfo orderTransInfoFromMPOS = JsonConvert.DeserializeObject<POSData_OderTransInfo>(szJSon_OrderTransData);

                string szError = "";
                int iReceiptID = ClassLibTableTrans.CreateTableOrderTransaction(iShopID, iComputerID, iMemberID, iStaffID, iTableID
                   , iCustomerQty, orderTransInfoFromMPOS, ref szError);
                if (iReceiptID > 0)
                {
                    LogInfo.WriteLogInfo("+ Success...Send WSiOrder_JSON_SendTableOrderTransactionData");
                }
                else
                {
                    LogInfo.WriteLogInfo("- Error!...Cannot create table order transaction");
                    LogInfo.WriteLogInfo(szError);

                    xResult.iResultID = (int)WS_ResultID.ERROR;
                    xResult.szResultData = szError;
                    return JsonConvert.SerializeObject(xResult);
                }
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("- Error!..." + ex);
                xResult.iResultID = (int)WS_ResultID.ERROR;
                xResult.szResultData = ex.ToString();

                return JsonConvert.SerializeObject(xResult);
            }
            finally
            {
                // Runs on every path through the try, including both early returns inside it. The
                // connection is therefore already closed when SUCCESS is set below.
                linkDB.Close();
            }
            // Reached only when the library returned a receipt id above 0.
            xResult.iResultID = (int)WS_ResultID.SUCCESS;
            return JsonConvert.SerializeObject(xResult);
        }
        #endregion iOrder Methods

    }
}
