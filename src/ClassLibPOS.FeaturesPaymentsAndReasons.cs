/*
 * Builds the lookup tables that a point-of-sale client reads. These cover a fixed list of program
 * features with values taken from settings, bank and credit card lists, pay types (optionally
 * narrowed to one computer), payment amount buttons, reason groups and texts, and the promotions
 * for the current sale date. Each public method runs its queries through dbFunc.List on the
 * caller's connection, copies chosen columns into a new DataTable with fixed column names, and
 * sets a fixed TableName. Private helpers each read one scalar column and give 0 when the query
 * returns no row. The methods are static and share no state, so they can be called in any order;
 * two small lookups at the end map a table ID to its name and to the head count of its current
 * transaction.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Data.OleDb;
using POSMySQL.POSControl;
using MySql.Data.MySqlClient;


namespace WebService_mPOS
{
    public static partial class ClassLibPOS
    {
        /// <summary>
        /// Returns exactly 30 rows with FeatureID 1 to 30 in that order, and every row fills all
        /// five columns. FeatureValue comes from one of three places: GetProgramPropertyInt for a
        /// property number scoped to this shop and computer, a ProductLevel or Property column read
        /// by the helpers below, or a constant written here. The property numbers are passed as
        /// they stand, and FeatureDesc carries the legend of value codes that the client shows or
        /// reads.
        /// </summary>
        public static DataTable GetProgramFeature(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iComputerID)
        {
            LogInfo.WriteLogInfo("+ GetProgramFeature.");
            DataTable dt = new DataTable("ProgramFeature");
            // FeatureValue is typed int, so every source assigned to it below must yield something
            // the DataRow can store as an int.
            dt.Columns.Add("FeatureID", typeof(int));
            dt.Columns.Add("FeatureName", typeof(string));
            dt.Columns.Add("FeatureValue", typeof(int));
            dt.Columns.Add("FeatureText", typeof(string));
            dt.Columns.Add("FeatureDesc", typeof(string));

            DataRow objNewRow;
            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 1;
            objNewRow["FeatureName"] = "Enable Queue Feature";
            // Only rows that call GetProgramPropertyInt depend on iComputerID; the ProductLevel
            // helpers use the shop ID alone, and the Property helper uses neither.
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 1078);  
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);   

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 2;
            objNewRow["FeatureName"] = "Search Product Column";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 54);  
            // Row 2 is the only row whose FeatureText is filled: it reads property 54 twice, once
            // as an int for FeatureValue and once as a string for FeatureText.
            objNewRow["FeatureText"] = GetProgramPropertyString(conn, dbFunc, iShopID, iComputerID, 54);  
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);    

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 3;
            objNewRow["FeatureName"] = "Add every order by 1 item";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 46);  
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 4;
            objNewRow["FeatureName"] = "Set open table option";
            // Uses the enum member cast to int instead of a literal property number; the legend in
            // FeatureDesc lists the four open-table modes 0 to 3.
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, (int)POSMasterEnum.ProgramPropertyEnum.QUESTION_PROGRAM_TYPE); 
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=Open table with member, 1=Open table with question, 2=Open table with count total customer. 3=Open Table with All numberic option (3 Gorups)";
            dt.Rows.Add(objNewRow);       

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 5;
            objNewRow["FeatureName"] = "Show comment option";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 52);   
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=Show global comment (Every menu will show same comment), 1=Show fix comment, 2=Show fix comment, if no comment then show global";
            dt.Rows.Add(objNewRow);       

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 6;
            objNewRow["FeatureName"] = "Assign Seat No. Feature";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 101);   
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No use seat feature, 1=Show use seat feature";
            dt.Rows.Add(objNewRow);     

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 7;
            objNewRow["FeatureName"] = "Show/Hide switch sale mode";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 1010);  
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=Hide switch Mode, 1=Show switch Sale Mode.";
            dt.Rows.Add(objNewRow);        

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 8;
            objNewRow["FeatureName"] = "Assign Course Feature";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 104);   
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No use course feature, 1=Show use course feature";
            dt.Rows.Add(objNewRow);        

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 9;
            objNewRow["FeatureName"] = "Enable KDS System Feature";
            // Comes from ProductLevel.HasCheckerSystem for this shop rather than from a program
            // property, and the legend treats any value above 0 as enabled.
            objNewRow["FeatureValue"] = GetCheckerSystem(conn, dbFunc, iShopID);   
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No KDS, >0 has KDS Feature";
            dt.Rows.Add(objNewRow);      

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 10;
            objNewRow["FeatureName"] = "Call Check Bill Type";
            // Also read from ProductLevel for the shop; the value is passed through unchanged, and
            // FeatureDesc gives its codes 0 to 3.
            objNewRow["FeatureValue"] = GetCallCheckBillType(conn, dbFunc, iShopID);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No call check bill button, 1=Call Check Bill, 2=Print Long Bill, 3=Input Payment Cash";
            dt.Rows.Add(objNewRow);       

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 11;
            objNewRow["FeatureName"] = "Show Discount Bill Feature";
            // A constant 1, not read from the database, so every client receives this feature as
            // on regardless of shop or computer.
            objNewRow["FeatureValue"] = 1;
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No Show Discount, 1=Set/Show Discount Bill Feature";
            dt.Rows.Add(objNewRow);    

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 12;
            objNewRow["FeatureName"] = "Queue MutiPrinter Feature";
            // Also a constant 1 with no database read.
            objNewRow["FeatureValue"] = 1;
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No use multi printer, 1=Select multi printer feature";
            dt.Rows.Add(objNewRow);    


            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 13;
            objNewRow["FeatureName"] = "Set max display char for merge table";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 1038);  
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "Integer for maxinum display character for merge table";
            dt.Rows.Add(objNewRow);     
            
            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 14;
            objNewRow["FeatureName"] = "Set display min - max of table no for merge table";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 1039);  
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No use display min - max, 1=Use display mix - max table no";
            dt.Rows.Add(objNewRow);    

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 15;
            objNewRow["FeatureName"] = "Buffet Feature Type";
            // Read from ProductLevel.HasBuffetFeature; FeatureDesc gives 0 for none and 1 or 2 for
            // the point at which timing starts.
            objNewRow["FeatureValue"] = GetBuffetFeatureType(conn, dbFunc, iShopID);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No buffet feature, 1=Start time from open table,2=Start time from first order to customer";
            dt.Rows.Add(objNewRow);        

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 16;
            objNewRow["FeatureName"] = "Use Mapping TableID when open Transaction (Fast Food)";
            // Takes its value from the same GetBuffetFeatureType call as row 15, so rows 15 and 16
            // always carry equal values.
            objNewRow["FeatureValue"] = GetBuffetFeatureType(conn, dbFunc, iShopID);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No feature, 1=Use Mapping TableID when open transaction (Fast Food)";
            dt.Rows.Add(objNewRow);       

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 17;
            objNewRow["FeatureName"] = "Auto Ordering Page (Fast Food)";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 1082);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No feature, 1=Use auto ordering page (Fast Food)";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 18;
            objNewRow["FeatureName"] = "Use feature Loyalty Service";
            // A fixed 0 with no database read.
            objNewRow["FeatureValue"] =0;
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No use, 1=pRoMiSe Loyalty, 2=BoxBox.me";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 19;
            objNewRow["FeatureName"] = "Calculate VAT When Free Bill";
            // Read from the Property table with no shop or computer filter, so it is the same for
            // every caller.
            objNewRow["FeatureValue"] = GetCalculateVatWhenFreeBill(conn, dbFunc);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 20;
            objNewRow["FeatureName"] = "Show Popup Order List When Send Order";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 1090);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "0=No Use, 1=Show Popup Order List When Send Order";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 21;
            objNewRow["FeatureName"] = "Edit Order After Print Bill";
            // Passes the shop ID and a literal 1 to GetEditOrderAfterPrintBill and no computer ID.
            objNewRow["FeatureValue"] = GetEditOrderAfterPrintBill(conn, dbFunc, iShopID, 1);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 22;
            objNewRow["FeatureName"] = "Print Order Summary after Send Order";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 125);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 23;
            objNewRow["FeatureName"] = "Send partial order item to kitchen";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 1098);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 24;
            objNewRow["FeatureName"] = "Enable iOrder can set finish order in kds";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 1100);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 25;
            objNewRow["FeatureName"] = "Send order with open multiple table";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 1101);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 26;
            objNewRow["FeatureName"] = "Enable show last order process of table";
            objNewRow["FeatureValue"] = GetProgramPropertyInt(conn, dbFunc, iShopID, iComputerID, 1102);
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            // Rows 27 to 30 all carry the name Reserve Feature, a fixed value 0 and empty texts,
            // and read nothing from the database.
            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 27;
            objNewRow["FeatureName"] = "Reserve Feature";
            objNewRow["FeatureValue"] = 0;
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 28;
            objNewRow["FeatureName"] = "Reserve Feature";
            objNewRow["FeatureValue"] = 0;
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 29;
            objNewRow["FeatureName"] = "Reserve Feature";
            objNewRow["FeatureValue"] = 0;
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);

            objNewRow = dt.NewRow();
            objNewRow["FeatureID"] = 30;
            objNewRow["FeatureName"] = "Reserve Feature";
            objNewRow["FeatureValue"] = 0;
            objNewRow["FeatureText"] = "";
            objNewRow["FeatureDesc"] = "";
            dt.Rows.Add(objNewRow);




            // The table keeps the name ProgramFeature set in the constructor.
            return dt;
        }

        /// <summary>
        /// Formats the shop ID into the WHERE clause and returns the first column of the first row
        /// parsed as int, or 0 when no ProductLevel row matches. A NULL column turns into an empty
        /// string through ToString, which int.Parse rejects with a FormatException.
        /// </summary>
        private static int GetCheckerSystem(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string strSQL = "SELECT HasCheckerSystem FROM ProductLevel WHERE ProductLevelID={0}";
            strSQL = String.Format(strSQL, iShopID);

            DataTable dt = dbFunc.List(strSQL, conn);
            return (dt.Rows.Count == 0) ? 0 : int.Parse(dt.Rows[0][0].ToString());
        }
        /// <summary>
        /// Same pattern as GetCheckerSystem, reading HasCallForCheckBillFeature: 0 when no row
        /// matches, otherwise the parsed first column.
        /// </summary>
        private static int GetCallCheckBillType(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string strSQL = "SELECT HasCallForCheckBillFeature FROM ProductLevel WHERE ProductLevelID={0}";
            strSQL = String.Format(strSQL, iShopID);

            DataTable dt = dbFunc.List(strSQL, conn);
            return (dt.Rows.Count == 0) ? 0 : int.Parse(dt.Rows[0][0].ToString());
        }
        /// <summary>
        /// Same pattern again for HasBuffetFeature; rows 15 and 16 of GetProgramFeature both use
        /// its result.
        /// </summary>
        private static int GetBuffetFeatureType(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string strSQL = "SELECT HasBuffetFeature FROM ProductLevel WHERE ProductLevelID={0}";
            strSQL = String.Format(strSQL, iShopID);

            DataTable dt = dbFunc.List(strSQL, conn);
            return (dt.Rows.Count == 0) ? 0 : int.Parse(dt.Rows[0][0].ToString());
        }
        /// <summary>
        /// Has no WHERE clause, so it parses the first row the Property table returns, or gives 0
        /// when the table is empty.
        /// </summary>
        private static int GetCalculateVatWhenFreeBill(MySqlConnection conn, CDBUtil dbFunc)
        {
            string strSQL = "SELECT CalculateVatWhenFreeBill FROM Property";           

            DataTable dt = dbFunc.List(strSQL, conn);
            return (dt.Rows.Count == 0) ? 0 : int.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Copies BankNameID and BankName for each bank whose Deleted flag is 0. The query has no
        /// ORDER BY, so rows come in whatever order the database returns them, and an empty result
        /// gives a table with columns and no rows.
        /// </summary>
        public static DataTable GetBankInfo(MySqlConnection conn, CDBUtil dbFunc)
        {
            LogInfo.WriteLogInfo("+ GetBankInfo.");
            DataTable dt = new DataTable("BankName");
            dt.Columns.Add("BankNameID", typeof(int));
            dt.Columns.Add("BankName", typeof(string));

            string strSQL = "SELECT * FROM BankName WHERE Deleted=0";
            DataTable dtBank = dbFunc.List(strSQL, conn);

            for (int i = 0; i < dtBank.Rows.Count; i++)            
            {
                DataRow objNewRow;
                objNewRow = dt.NewRow();
                objNewRow["BankNameID"] = dtBank.Rows[i]["BankNameID"];
                objNewRow["BankName"] = dtBank.Rows[i]["BankName"];
                dt.Rows.Add(objNewRow);
            }
            // Sets the same name already given in the constructor, so the table serializes as
            // BankName either way.
            dt.TableName = "BankName";

            return dt;
        }        

        /// <summary>
        /// Both columns are added without a type, so DataTable makes them strings and the IDs are
        /// stored as text rather than ints. The other tables in this class type their ID columns as
        /// int.
        /// </summary>
        public static DataTable GetCreditCardTypeInfo(MySqlConnection conn, CDBUtil dbFunc)
        {
            LogInfo.WriteLogInfo("+ GetCreditCardTypeInfo.");
            DataTable dt = new DataTable("CreditCardType");
            dt.Columns.Add("CreditCardTypeID");
            dt.Columns.Add("CreditCardTypeName");

            string strSQL = "SELECT * FROM CreditCardType WHERE Deleted=0";
            DataTable dtCC = dbFunc.List(strSQL, conn);

            for (int i = 0; i < dtCC.Rows.Count; i++)            
            {
                DataRow objNewRow;
                objNewRow = dt.NewRow();
                // The source column CCTypeID is renamed to CreditCardTypeID, and CreditCardType to
                // CreditCardTypeName, for the client.
                objNewRow["CreditCardTypeID"] = dtCC.Rows[i]["CCTypeID"];
                objNewRow["CreditCardTypeName"] = dtCC.Rows[i]["CreditCardType"];
                dt.Rows.Add(objNewRow);
            }
            dt.TableName = "CreditCardType";

            return dt;
        }


        /// <summary>
        /// Returns the query result as it is, with every column of edc_mappingbankdetail and no row
        /// filter; only the table name is changed.
        /// </summary>
        public static DataTable GetEdcMappingBankDetail(MySqlConnection conn, CDBUtil dbUtil)
        {
            string strSQL = "select * from edc_mappingbankdetail";
            DataTable dtTemp = dbUtil.List(strSQL, conn);
            dtTemp.TableName = "EDCMappingBankDetail";
            return dtTemp;
        }

        /// <summary>
        /// Lists the pay types enabled for one computer. The allowed IDs come from
        /// ComputerName.PayTypeAvailable, the PayType query is limited to them, and the result
        /// comes back ordered by PayTypeOrdering. When no ComputerName row exists or the column is
        /// blank, the method returns the empty table with its four columns.
        /// </summary>
        public static DataTable GetPayTypeInfo(MySqlConnection conn, CDBUtil dbFunc, int iComputerID)
        {
            LogInfo.WriteLogInfo("+ GetPayTypeInfo. ComputerID=" + iComputerID);
            DataTable dt = new DataTable("PayType");
            dt.Columns.Add("PayTypeID", typeof(int));
            dt.Columns.Add("PayTypeCode", typeof(string));
            dt.Columns.Add("PayTypeName", typeof(string));
            dt.Columns.Add("Ordering", typeof(int));

            string strSQL = "SELECT PayTypeAvailable FROM ComputerName WHERE ComputerID=" + iComputerID;
            DataTable dtComp = dbFunc.List(strSQL, conn);

            if (dtComp.Rows.Count > 0)
            {
                string strPayTypeAvailable = dtComp.Rows[0][0].ToString();
                if (strPayTypeAvailable.Trim() != "")
                {
                    // Drops the first and last character of PayTypeAvailable, so the column is
                    // read as one wrapping character on each side of a comma list. A list with no
                    // number in it gives the empty table.
                    strPayTypeAvailable = strPayTypeAvailable.Remove(0, 1);
                    // Example: a stored ",1,2,x,5," loses its first character and then its last,
                    // leaving "1,2,x,5".
                    strPayTypeAvailable = strPayTypeAvailable.Remove(strPayTypeAvailable.Length - 1);
                    // Example: "1,2,x,5" becomes "1,2,5", so only integers reach the IN clause
                    // built below.
                    strPayTypeAvailable = ToIntegerList(strPayTypeAvailable);
                    if (strPayTypeAvailable == "") return dt;

                    // Besides being in the computer's list, a pay type must have IsAvailable 1,
                    // Deleted 0 and IsOtherReceipt 0. IDs in the list that match no such row are
                    // simply absent from the result.
                    strSQL = "SELECT * FROM PayType WHERE IsAvailable=1 AND Deleted=0 AND IsOtherReceipt=0 AND TypeID IN (" +
                            strPayTypeAvailable + ") ORDER BY PayTypeOrdering";

                    LogInfo.WriteLogInfo(strSQL);
                    DataTable dtPayType = dbFunc.List(strSQL, conn);

                    for (int i = 0; i < dtPayType.Rows.Count; i++)
                    {
                        DataRow objNewRow;
                        objNewRow = dt.NewRow();
                        objNewRow["PayTypeID"] = dtPayType.Rows[i]["TypeID"];
                        objNewRow["PayTypeCode"] = dtPayType.Rows[i]["PayTypeCode"];
                        // Uses DisplayName when it is set, and falls back to PayType only when
                        // DisplayName is NULL; an empty DisplayName is kept as the name.
                        objNewRow["PayTypeName"] = (dtPayType.Rows[i]["DisplayName"] == DBNull.Value) ? dtPayType.Rows[i]["PayType"] : dtPayType.Rows[i]["DisplayName"];
                        // Ordering repeats PayTypeOrdering, which already set the row order
                        // through the ORDER BY.
                        objNewRow["Ordering"] = dtPayType.Rows[i]["PayTypeOrdering"];
                        dt.Rows.Add(objNewRow);
                    }
                }
            }
            dt.TableName = "PayType";
            return dt;
        }

        /// <summary>
        /// Splits on commas, trims each piece, keeps only pieces that int.TryParse accepts, and
        /// joins the kept values back with commas. Example: "1, 02,x,,7" gives "1,2,7". Duplicates
        /// stay, order is preserved, and input with no integer gives "", which GetPayTypeInfo
        /// checks before building its query.
        /// </summary>
        private static string ToIntegerList(string strList)
        {
            List<string> listID = new List<string>();
            foreach (string strItem in strList.Split(','))
            {
                int iValue;
                if (int.TryParse(strItem.Trim(), out iValue))
                    listID.Add(iValue.ToString());
            }
            return string.Join(",", listID.ToArray());
        }

        /// <summary>
        /// Overload without a computer ID: it lists every pay type with IsAvailable 1, Deleted 0
        /// and IsOtherReceipt 0 and no per-computer limit. Unlike the per-computer overload, it
        /// also returns an EDCType column.
        /// </summary>
        public static DataTable GetPayTypeInfo(MySqlConnection conn, CDBUtil dbFunc)
        {
            DataTable dt = new DataTable("PayType");
            dt.Columns.Add("PayTypeID", typeof(int));
            dt.Columns.Add("PayTypeCode", typeof(string));
            dt.Columns.Add("PayTypeName", typeof(string));
            dt.Columns.Add("EDCType", typeof(string));
            dt.Columns.Add("Ordering", typeof(int));


            string strSQL = "SELECT * FROM PayType WHERE IsAvailable=1 AND Deleted=0 AND IsOtherReceipt=0 ORDER BY PayTypeOrdering";

            LogInfo.WriteLogInfo(strSQL);
            DataTable dtPayType = dbFunc.List(strSQL, conn);

            for (int i = 0; i < dtPayType.Rows.Count; i++)
            {
                DataRow objNewRow;
                objNewRow = dt.NewRow();
                objNewRow["PayTypeID"] = dtPayType.Rows[i]["TypeID"];
                objNewRow["PayTypeCode"] = dtPayType.Rows[i]["PayTypeCode"];
                // Same name rule as the other overload: DisplayName unless it is NULL, then
                // PayType.
                objNewRow["PayTypeName"] = (dtPayType.Rows[i]["DisplayName"] == DBNull.Value) ? dtPayType.Rows[i]["PayType"] : dtPayType.Rows[i]["DisplayName"];
                objNewRow["EDCType"] = dtPayType.Rows[i]["EDCType"];
                objNewRow["Ordering"] = dtPayType.Rows[i]["PayTypeOrdering"];
                dt.Rows.Add(objNewRow);
            }
            dt.TableName = "PayType";
            return dt;
        }

        /// <summary>
        /// Copies every PaymentAmountButton row, with no Deleted filter, in ButtonOrder order;
        /// ButtonOrder is also returned as Ordering. PaymentAmount is typed decimal, so the source
        /// value must convert to decimal when the row is filled.
        /// </summary>
        public static DataTable GetPaymentAmountButton(MySqlConnection conn, CDBUtil dbFunc)
        {
            DataTable dt = new DataTable("PaymentAmountButton");
            dt.Columns.Add("PaymentAmountID", typeof(int));
            dt.Columns.Add("PaymentAmount", typeof(decimal));
            dt.Columns.Add("Ordering", typeof(int));

            string strSQL = "SELECT * FROM PaymentAmountButton ORDER BY ButtonOrder";

            DataTable dtPayAmtBut = dbFunc.List(strSQL, conn);

            for (int i = 0; i < dtPayAmtBut.Rows.Count; i++)
            {
                DataRow objNewRow;
                objNewRow = dt.NewRow();
                objNewRow["PaymentAmountID"] = dtPayAmtBut.Rows[i]["PaymentAmountID"];
                objNewRow["PaymentAmount"] = dtPayAmtBut.Rows[i]["PaymentAmount"];
                objNewRow["Ordering"] = dtPayAmtBut.Rows[i]["ButtonOrder"];
                dt.Rows.Add(objNewRow);

            }
            dt.TableName = "PaymentAmountButton";

            return dt;
        }

        /// <summary>
        /// Copies every ReasonTextGroup row, with no Deleted filter, ordered by ReasonGroupID.
        /// </summary>
        public static DataTable GetReasonGroup(MySqlConnection conn, CDBUtil dbFunc)
        {
            DataTable dt = new DataTable("ReasonGroup");
            dt.Columns.Add("ReasonGroupID", typeof(int));
            dt.Columns.Add("ReasonGroupName", typeof(string));
            dt.Columns.Add("Ordering", typeof(int));

            string strSQL = "SELECT * FROM ReasonTextGroup ORDER BY ReasonGroupID";
            DataTable dtReGroup = dbFunc.List(strSQL, conn);
            for (int i = 0; i < dtReGroup.Rows.Count; i++)
            {
                DataRow objNewRow;
                objNewRow = dt.NewRow();
                objNewRow["ReasonGroupID"] = dtReGroup.Rows[i]["ReasonGroupID"];
                objNewRow["ReasonGroupName"] = dtReGroup.Rows[i]["ReasonGroupName"];
                // Ordering takes ReasonGroupID, so groups always sort by their ID; a group with ID
                // 3 gets Ordering 3.
                objNewRow["Ordering"] = dtReGroup.Rows[i]["ReasonGroupID"];
                dt.Rows.Add(objNewRow);
            }
            dt.TableName = "ReasonGroup";
            return dt;
        }
        /// <summary>
        /// Lists reason texts whose Deleted flag is 0, sorted by group and then by the stored
        /// Ordering within each group. The client links each row to GetReasonGroup through
        /// ReasonGroupID; a text whose group is missing from ReasonTextGroup is still returned.
        /// </summary>
        public static DataTable GetReasonDetail(MySqlConnection conn, CDBUtil dbFunc)
        {
            DataTable dt = new DataTable("ReasonDetail");
            dt.Columns.Add("ReasonID", typeof(int));
            dt.Columns.Add("ReasonGroupID", typeof(int));
            dt.Columns.Add("ReasonText", typeof(string));
            dt.Columns.Add("Ordering", typeof(int));

            string strSQL = "SELECT * FROM ReasonText WHERE Deleted=0 ORDER BY ReasonGroupID, Ordering";
            DataTable dtReDetail = dbFunc.List(strSQL, conn);
            for (int i = 0; i < dtReDetail.Rows.Count; i++)
            {
                DataRow objNewRow;
                objNewRow = dt.NewRow();
                objNewRow["ReasonID"] = dtReDetail.Rows[i]["ReasonID"];
                objNewRow["ReasonGroupID"] = dtReDetail.Rows[i]["ReasonGroupID"];
                objNewRow["ReasonText"] = dtReDetail.Rows[i]["ReasonText"];
                objNewRow["Ordering"] = dtReDetail.Rows[i]["Ordering"];
                dt.Rows.Add(objNewRow);
            }
            dt.TableName = "ReasonDetail";
            return dt;
        }
        /// <summary>
        /// Fills the two ref tables with promotion price groups and per-product discounts for the
        /// shop's current sale date. It returns true only when the export succeeds and both copies
        /// finish. It returns false when the export reports failure, after logging strErrorText, or
        /// when any exception is thrown, after logging the exception.
        /// </summary>
        public static bool GetPromotionDetail( MySqlConnection conn, CDBUtil dbFunc, 
			int iShopID, 
            ref DataTable dtPromotionPriceGroup, ref DataTable dtPromotionProductDiscount)
        {
            LogInfo.WriteLogInfo("+ Start Call GetPromotionDetail");

            // Both ref tables are replaced with new empty tables before anything else runs, so a
            // caller always gets the full column layout back, empty when the method returns false.
            dtPromotionPriceGroup = new DataTable("PromotionPriceGroup");
            dtPromotionPriceGroup.Columns.Add("PriceGroupID", typeof(int));
            dtPromotionPriceGroup.Columns.Add("PromotionTypeID", typeof(int));
            dtPromotionPriceGroup.Columns.Add("PromotionCode", typeof(string));
            dtPromotionPriceGroup.Columns.Add("PromotionName", typeof(string));
            dtPromotionPriceGroup.Columns.Add("ButtonName", typeof(string));
            dtPromotionPriceGroup.Columns.Add("CouponHeader", typeof(string));
            dtPromotionPriceGroup.Columns.Add("PriceFromDate", typeof(string));
            dtPromotionPriceGroup.Columns.Add("PriceToDate", typeof(string));
            dtPromotionPriceGroup.Columns.Add("PriceFromTime", typeof(string));
            dtPromotionPriceGroup.Columns.Add("PriceToTime", typeof(string));
            dtPromotionPriceGroup.Columns.Add("PromotionWeekly", typeof(string));
            dtPromotionPriceGroup.Columns.Add("PromotionMonthly", typeof(string));
            dtPromotionPriceGroup.Columns.Add("IsAllowUseOtherPromotion", typeof(int));
            dtPromotionPriceGroup.Columns.Add("VoucherAmount", typeof(decimal));
            dtPromotionPriceGroup.Columns.Add("OverPrice", typeof(decimal));
            dtPromotionPriceGroup.Columns.Add("PromotionAmountType", typeof(int));

            dtPromotionProductDiscount = new DataTable("PromotionProductDiscount");
            dtPromotionProductDiscount.Columns.Add("PriceGroupID", typeof(int));
            dtPromotionProductDiscount.Columns.Add("ProductID", typeof(int));
            dtPromotionProductDiscount.Columns.Add("SaleMode", typeof(int));
            dtPromotionProductDiscount.Columns.Add("DiscountAmount", typeof(decimal));
            dtPromotionProductDiscount.Columns.Add("DiscountPercent", typeof(decimal));
            dtPromotionProductDiscount.Columns.Add("AmountOrPercent", typeof(int));

            DataSet dsPromotion = new DataSet();
            string strErrorText = "";
            try
            {
                DateTime saleDate = GetCurrentSaleDate(conn,dbFunc,iShopID);
                // GetCurrentSaleDate signals no sale date with DateTime.MinValue, so today's date
                // is used instead. Promotions are therefore exported for either the open sale date
                // or the calendar day.
                if(saleDate == DateTime.MinValue) saleDate = DateTime.Today;
				// The export fills dsPromotion and strErrorText through ref; only its true result
				// leads into the copying below.
				if (WebManageTransaction.POSWebManageTransaction.ExportPromotionDataToDataSet(dbFunc, conn,saleDate, iShopID,  ref dsPromotion, ref strErrorText))
				{
                    if (dsPromotion == null)
                        LogInfo.WriteLogInfo("+ dsPromotion = null");

                    // A dataset without a PromotionPriceGroup table leaves the output price group
                    // table empty, but the method still goes on to the discounts and can return
                    // true.
                    DataTable dt = dsPromotion.Tables["PromotionPriceGroup"];
                    if (dt != null)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Deleted and Activated are parsed from their string form, so a NULL
                            // in either throws, and the catch below turns that into a false
                            // return. A row is copied only when Deleted is 0 and Activated is 1:
                            // Deleted 0 with Activated 0 is skipped.
                            int iDeleted = int.Parse(dt.Rows[i]["Deleted"].ToString());
                            int iActivated = int.Parse(dt.Rows[i]["Activated"].ToString());

                            if (iDeleted == 0 && iActivated == 1)
                            {
                                DataRow objNewRow;
                                objNewRow = dtPromotionPriceGroup.NewRow();
                                objNewRow["PriceGroupID"] = dt.Rows[i]["PriceGroupID"];
                                objNewRow["PromotionTypeID"] = dt.Rows[i]["TypeID"];
                                objNewRow["PromotionCode"] = dt.Rows[i]["PromotionCode"];
                                objNewRow["PromotionName"] = dt.Rows[i]["PromotionName"];
                                objNewRow["ButtonName"]=dt.Rows[i]["ButtonName"];
                                objNewRow["CouponHeader"]=dt.Rows[i]["CouponHeader"];
                                // Dates are sent as "yyyy-MM-dd HH:mm:ss" strings, and NULL
                                // becomes "".
                                objNewRow["PriceFromDate"] = (dt.Rows[i]["PriceFromDate"] == DBNull.Value) ? "" : Convert.ToDateTime(dt.Rows[i]["PriceFromDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                                objNewRow["PriceToDate"] = (dt.Rows[i]["PriceToDate"] == DBNull.Value) ? "" : Convert.ToDateTime(dt.Rows[i]["PriceToDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                                // The two time columns go through the same full date-time
                                // formatting, so the client receives a complete "yyyy-MM-dd
                                // HH:mm:ss" string for them as well, not a bare time.
                                objNewRow["PriceFromTime"] = (dt.Rows[i]["PriceFromTime"] == DBNull.Value) ? "" : Convert.ToDateTime(dt.Rows[i]["PriceFromTime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                                objNewRow["PriceToTime"] = (dt.Rows[i]["PriceToTime"] == DBNull.Value) ? "" : Convert.ToDateTime(dt.Rows[i]["PriceToTime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                                // Source columns are renamed here: WeeklyString, MonthlyString,
                                // AllowOtherPromo and AmountType become PromotionWeekly,
                                // PromotionMonthly, IsAllowUseOtherPromotion and
                                // PromotionAmountType.
                                objNewRow["PromotionWeekly"] = dt.Rows[i]["WeeklyString"];
                                objNewRow["PromotionMonthly"] = dt.Rows[i]["MonthlyString"];
                                objNewRow["IsAllowUseOtherPromotion"] = dt.Rows[i]["AllowOtherPromo"];
                                objNewRow["VoucherAmount"] = dt.Rows[i]["VoucherAmount"];
                                objNewRow["OverPrice"] = dt.Rows[i]["OverPrice"];
                                objNewRow["PromotionAmountType"] = dt.Rows[i]["AmountType"];
                                dtPromotionPriceGroup.Rows.Add(objNewRow);
                            }
                        }
                    }
                    dtPromotionPriceGroup.TableName = "PromotionPriceGroup";

                    //Call Additional PromotionProductDiscount Data
                    DataTable dtPromotionProductDiscount1 = dsPromotion.Tables["PromotionProductDiscount"];
                    if (dtPromotionProductDiscount1 != null)
                    {
						LogInfo.WriteLogInfo("71");
                        // Every discount row is copied with no Deleted or Activated check, so a
                        // row can reference a PriceGroupID that the filter above left out of
                        // dtPromotionPriceGroup.
                        for (int i = 0; i < dtPromotionProductDiscount1.Rows.Count; i++)
                        {
                            DataRow objNewRow;
                            objNewRow = dtPromotionProductDiscount.NewRow();
                            objNewRow["PriceGroupID"] = dtPromotionProductDiscount1.Rows[i]["PriceGroupID"];
                            objNewRow["ProductID"] = dtPromotionProductDiscount1.Rows[i]["ProductID"];
                            objNewRow["SaleMode"] = dtPromotionProductDiscount1.Rows[i]["SaleMode"];
                            objNewRow["DiscountAmount"] = dtPromotionProductDiscount1.Rows[i]["DiscountAmount"];
                            objNewRow["DiscountPercent"] = dtPromotionProductDiscount1.Rows[i]["DiscountPercent"];
                            objNewRow["AmountOrPercent"] = dtPromotionProductDiscount1.Rows[i]["AmountOrPercent"];
                            dtPromotionProductDiscount.Rows.Add(objNewRow);
                        }
                    }															
                    dtPromotionProductDiscount.TableName = "PromotionProductDiscount";

                    // True is reached even when one or both source tables were absent, in which
                    // case the matching output table stays empty.
                    return true;
                }
                else
                {
                    LogInfo.WriteLogInfo("- Error ExportPromotionDataToDataSet : " + strErrorText);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogInfo.WriteLogInfo("99");
                LogInfo.WriteLogInfo("- Error GetPromotionDetail : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns the TableName of the first TableNo row matching the ID, or "" when no row
        /// matches.
        /// </summary>
        public static string GetTableNameFromTableID(MySqlConnection conn, CDBUtil dbFunc, int iTableID)
        {
            string strSQL = "SELECT TableName FROM TableNo WHERE TableID={0}";
            
            strSQL = String.Format(strSQL, iTableID);                                

            DataTable dt = dbFunc.List(strSQL, conn);
            return (dt.Rows.Count == 0) ? "" : dt.Rows[0][0].ToString();

        }

        /// <summary>
        /// Looks for the table's row in OrderTransactionFront for this shop with
        /// TransactionStatusID 1 and a SaleDate equal to today's date formatted by
        /// POSFuncLib.FormatDate. It returns that row's NoCustomer, and 1 when no row matches, so
        /// callers always get at least one guest unless the stored value itself is lower.
        /// </summary>
        public static int GetNoCustomerFromTableID(MySqlConnection conn, CDBUtil dbFunc, int iTableID, int iShopID)
        {
            string strSQL = "SELECT NoCustomer FROM OrderTransactionFront WHERE TableID={0} AND ShopID={1} AND SaleDate={2} AND TransactionStatusID=1";

            strSQL = String.Format(strSQL, iTableID,iShopID,POSFuncLib.FormatDate(DateTime.Today));

            

            DataTable dt = dbFunc.List(strSQL, conn);
            // When several rows match, only the first one returned is used; a NULL NoCustomer
            // becomes an empty string that int.Parse rejects.
            return (dt.Rows.Count == 0) ? 1 : int.Parse(dt.Rows[0][0].ToString());

        }

    }
}
