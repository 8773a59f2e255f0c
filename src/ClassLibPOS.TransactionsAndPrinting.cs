/*
 * Reads and advances per-computer and per-shop counters in the POS MySQL database, looks up
 * product, table, sale mode and program settings, and pushes print, queue and display commands to
 * other machines over TCP. The database helpers all take an open MySqlConnection and a CDBUtil and
 * build SQL text by formatting integers into it. Most read the first cell of the first row and
 * fall back to a default when no row comes back. The socket senders share one shape: resolve an IP
 * and port, connect a TcpClient, write one line (pipe-separated fields ending in "|" and a NUL, or
 * one JSON object for queue displays), pause 100 ms, close and return true, while any exception
 * closes the client, is logged and yields false. SendMessageToAllQueueDisplay and
 * SendMessageToSignageCallQueue fan out to every queue display computer listed in ComputerName, so
 * one unreachable display does not stop the others.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;
using POSMySQL;

using POSTypeClass;


namespace WebService_mPOS
{
    public static partial class ClassLibPOS
    {
        /// <summary>
        /// Picks the highest transaction number used so far by a computer from three sources: the
        /// stored counter in MaxTransactionNo, open transactions in OrderTransactionFront and
        /// closed ones in OrderTransaction. It then writes the next value back to the counter table
        /// and returns the highest used value, not the next one. Example: counter 7, front max 5
        /// and closed max 9 give iMax 9, store 10 and return 9. With all three empty it inserts a
        /// counter of 1 and returns 0.
        /// </summary>
        public static int GetMaxTransactionID(MySqlConnection conn, CDBUtil dbFunc, int iComputerID)
        {
            string pSQLCommand = "SELECT MAX(MaxTransactionNo) FROM MaxTransactionNo WHERE ComputerID={0}";
            string pSQLText = string.Format(pSQLCommand, iComputerID);
            LogInfo.WriteLogInfo(pSQLText);
            DataTable dtMax = dbFunc.List(pSQLText, conn);
            int iMaxFront1;
            // MAX over no matching rows yields one row holding NULL rather than no rows, so
            // Rows[0] exists and the DBNull check turns "no history" into 0.
            if (dtMax.Rows[0][0] == DBNull.Value) iMaxFront1 = 0;
            else iMaxFront1 = Int32.Parse(dtMax.Rows[0][0].ToString());

            int iMaxFront;

            pSQLCommand = "SELECT MAX(TransactionID) FROM OrderTransactionFront WHERE ComputerID={0}";
            pSQLText = string.Format(pSQLCommand, iComputerID);
            LogInfo.WriteLogInfo(pSQLText);
            dtMax = dbFunc.List(pSQLText, conn);

            if (dtMax.Rows[0][0] == DBNull.Value) iMaxFront = 0;
            else iMaxFront = Int32.Parse(dtMax.Rows[0][0].ToString());


            int iMaxClose;
            pSQLCommand = "SELECT MAX(TransactionID) FROM OrderTransaction WHERE ComputerID={0}";
            pSQLText = string.Format(pSQLCommand, iComputerID);
            LogInfo.WriteLogInfo(pSQLText);
            dtMax = dbFunc.List(pSQLText, conn);

            if (dtMax.Rows[0][0] == DBNull.Value) iMaxClose = 0;
            else iMaxClose = Int32.Parse(dtMax.Rows[0][0].ToString());

            // Taking the maximum across all three tables keeps the number ahead of whichever
            // source is furthest along, for example when transactions exist but the counter row is
            // lower.
            int iMax = Math.Max(iMaxClose, iMaxFront);
            iMax = Math.Max(iMaxFront1, iMax);


            // Zero means none of the three tables had any row for this computer, so a counter row
            // is created; otherwise the existing row is moved to iMax + 1.
            if (iMax == 0)
            {
                pSQLCommand = "INSERT INTO MaxTransactionNo (ComputerID, MaxTransactionNo) VALUES ({0}, {1})";
                pSQLText = String.Format(pSQLCommand,iComputerID,1);
                LogInfo.WriteLogInfo(pSQLText);
            }
            else
            {
                pSQLCommand = "UPDATE MaxTransactionNo SET MaxTransactionNo={1} WHERE ComputerID={0}";
                pSQLText = String.Format(pSQLCommand, iComputerID, iMax + 1);
                LogInfo.WriteLogInfo(pSQLText);
            }
            // Only one of the two statements built above is executed; the value returned is iMax
            // either way, which is one less than the stored counter after an update.
            dbFunc.sqlExecute(pSQLText, conn);

            return iMax;
        }

        /// <summary>
        /// Finds the open transaction currently seated at a table on a given sale date. The result
        /// is inverted: it returns true and zeroes both ref IDs when nothing matches, and false
        /// after filling iTransID and iCompID from the first matching row. The derived table ipt
        /// keeps only the newest InputID per table in TableNoForOrder, so older assignments of the
        /// same table to earlier transactions are ignored. Deleted transactions are excluded, and a
        /// transaction only counts when its status and the table's status form one of two pairs: 1
        /// with 1, or 2 with 3.
        /// </summary>
        public static bool GetTransactionIDFromTableID(MySqlConnection conn, CDBUtil dbFunc, int iTableID, 
            DateTime dtSaleDate, ref int iTransID, ref int iCompID)
        {
            string pSQLCommand =
                "Select tOrder.TableNo, trans.TransactionID, trans.ComputerID, trans.HasOrder, " +
                "trans.NoPrintBillDetail, trans.NoCustomer, trans.NoCustomerWhenOpen, " +
                "trans.OpenTime, trans.MemberDiscountID, trans.BeginTime, trans.EndTime, trans.PrintWarningTime, " +
                "trans.PrintBeginTime, trans.CallForCheckBill, trans.IsSplitTransaction " +
                "From OrderTransactionFront trans, TableNoForOrder tOrder, TableNo tn, " +
                "(Select TableNo, Max(InputID) as InputID From TableNoForOrder Group By TableNo) ipt " +
                "Where " +
                "trans.TransactionID = tOrder.TransactionID AND " +
                "trans.ComputerID = tOrder.ComputerID AND " +
                "tn.TableID = tOrder.TableNo AND " +
                "ipt.TableNo = tOrder.TableNo AND " +
                "ipt.InputID = tOrder.InputID AND " +
                "trans.Deleted = 0 And " +
                "((trans.TransactionStatusID = 1 AND tn.Status = 1) OR (trans.TransactionStatusID = 2 AND tn.Status = 3)) AND " +
                "tn.TableID=" + iTableID + " AND " +
                "trans.SaleDate=" + POSFuncLib.FormatDate(dtSaleDate);

            // The sale date is turned into an SQL literal by POSFuncLib.FormatDate, and only rows
            // with exactly that SaleDate match.
            DataTable dtExist = dbFunc.List(pSQLCommand, conn);
            if (dtExist.Rows.Count == 0)
            {
                iTransID = iCompID = 0;
                return true;
            }

            iTransID = Int32.Parse(dtExist.Rows[0]["TransactionID"].ToString());
            iCompID = Int32.Parse(dtExist.Rows[0]["ComputerID"].ToString());
            return false;
        }


        /// <summary>
        /// Returns ProductSet as an integer, or 0 when the product ID does not exist. A NULL
        /// ProductSet would make Int32.Parse throw, since DBNull converts to an empty string.
        /// </summary>
        public static int GetProductTypeFromProductID(MySqlConnection conn, CDBUtil dbFunc, int iProductID)
        {
            string pSQLCommand = "SELECT ProductSet FROM Products WHERE ProductID=" + iProductID;

            DataTable dt = dbFunc.List(pSQLCommand, conn);
            if (dt.Rows.Count == 0) return 0;
            return Int32.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Returns ProductCode as text, or an empty string for an unknown product ID.
        /// </summary>
        public static string GetProductCodeFromProductID(MySqlConnection conn, CDBUtil dbFunc, int iProductID)
        {
            string pSQLCommand = "SELECT ProductCode FROM Products WHERE ProductID=" + iProductID;

            DataTable dt = dbFunc.List(pSQLCommand, conn);
            if (dt.Rows.Count == 0) return "";
            return dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// Returns the largest OrderDetailID stored for a transaction in OrderDetailFront, or 1
        /// when it has no details yet. So from this value alone a caller cannot tell "no details"
        /// from "highest ID is 1".
        /// </summary>
        public static int GetMaxOrderDetailID(MySqlConnection conn, CDBUtil dbFunc, int iTransID, int iCompID)
        {
            string pSQLCommand = "SELECT MAX(OrderDetailID) FROM OrderDetailFront WHERE TransactionID={0} AND ComputerID={1}";
            string pSQLText = string.Format(pSQLCommand, iTransID, iCompID);
            DataTable dt = dbFunc.List(pSQLText, conn);
            if (dt.Rows[0][0] == DBNull.Value)
                return 1;
            else
                return Int32.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Hands out the next queue number for a shop on the current day, keeping one counter row
        /// per shop and date in QueueItemPPC. The first call of a day inserts a row with index 1
        /// and sale mode 1 and returns 1. Later calls read the stored index, add one and save it.
        /// Example: a stored 4 gives 5, which is both written and returned. DateTime.Today is the
        /// server's local date, so numbering starts again at 1 when that date changes.
        /// </summary>
        public static int GetAutoGenerateQueue(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string pSQLQuery = "SELECT QueueIndex FROM QueueItemPPC WHERE ShopID={0} AND QueueDate={1}";
            string pSQLCommand = string.Format(pSQLQuery, iShopID, POSFuncLib.FormatDate(DateTime.Today));
            DataTable dt = dbFunc.List(pSQLCommand, conn);

            if (dt.Rows.Count == 0)
            {
                string pInSQLQuery = "INSERT INTO QueueItemPPC (ShopID, QueueIndex, QueueDate, SaleMode) VALUES ({0}, {1}, {2}, {3})";
                pSQLCommand = string.Format(pInSQLQuery, iShopID, 1, POSFuncLib.FormatDate(DateTime.Today), 1);
                dbFunc.sqlExecute(pSQLCommand, conn);
                return 1;
            }

            // The update is restricted to SaleMode 1, which matches the row inserted by the first
            // call of the day.
            int iQueueIndex = Int32.Parse(dt.Rows[0][0].ToString()) + 1;
            string pUpSQLQuery = "UPDATE QueueItemPPC SET QueueIndex={2} WHERE ShopID={0} AND QueueDate={1} AND SaleMode=1";
            pSQLCommand = string.Format(pUpSQLQuery, iShopID, POSFuncLib.FormatDate(DateTime.Today), iQueueIndex);
            dbFunc.sqlExecute(pSQLCommand, conn);

            return iQueueIndex;
        }
        /// <summary>
        /// Reads the per-computer PrintToKitchen setting as an integer and returns 1 as the default
        /// when the computer ID has no row.
        /// </summary>
        public static int GetPrintToKitchen(MySqlConnection conn, CDBUtil dbFunc, int iComputerID)
        {
            string pSQLCommand = "SELECT PrintToKitchen FROM ComputerName WHERE ComputerID=" + iComputerID;

            DataTable dt = dbFunc.List(pSQLCommand, conn);
            if (dt.Rows.Count == 0)
                return 1;

            return Int32.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Looks up PrintToKitchen for a sale mode, matching iShopID against the ProductLevelID
        /// column. It returns 0 when no row exists for that pair.
        /// </summary>
        public static int GetSaleModePrintToKitchen(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iSaleMode)
        {
            string pSQLQuery = "SELECT PrintToKitchen FROM SaleModeProductLevelProperty WHERE SaleMode={0} AND ProductLevelID={1}";
            string pSQLCommand = string.Format(pSQLQuery, iSaleMode, iShopID);

            DataTable dt = dbFunc.List(pSQLCommand, conn);
            if (dt.Rows.Count == 0)
                return 0;

            return Int32.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Asks the print manager to print an order by sending one line over TCP. Host and port
        /// come from the PrintIPServer and PrintPortServer app settings. An empty host returns
        /// false without connecting, and an empty port falls back to 5005. On any exception
        /// szResult receives the exception text and the result is false. A missing setting gives
        /// null, which passes the empty-string checks, makes IPAddress.Parse or Int32.Parse throw
        /// and so ends in the catch.
        /// </summary>
        public static bool SendToPrintManager(int iFromCompID, int iTableID, int iTransID, int iCompID, int iStaffID, ref string szResult)
        {
            LogInfo.WriteLogInfo("+ Send to print manager");
            string pSep = "|";

            System.Net.Sockets.TcpClient tcpClientConnection = null;
            try
            {
                System.Net.IPAddress ipPrintServer = null;

                string szIPServer = ConfigurationManager.AppSettings["PrintIPServer"];

                if (szIPServer == "")
                    return false;
                ipPrintServer = System.Net.IPAddress.Parse(szIPServer);

                tcpClientConnection = new System.Net.Sockets.TcpClient();
                string szPortServer = ConfigurationManager.AppSettings["PrintPortServer"];
                int iPortServer = szPortServer == "" ? 5005 : Int32.Parse(szPortServer);

                tcpClientConnection.Connect(new System.Net.IPEndPoint(ipPrintServer, iPortServer));

                System.Net.Sockets.NetworkStream networkStream = tcpClientConnection.GetStream();

                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);

                if (networkStream.CanWrite)
                {
                    // Fields are joined with "|" in this order: command, source computer, table,
                    // transaction, the transaction's computer and staff, then a trailing "|" and a
                    // NUL, and WriteLine adds a line break. Example with 3, 12, 45, 3 and 7: the
                    // command value followed by "|3|12|45|3|7|", the NUL and the newline.
                    string szMessage = CMD_PRINTORDER + pSep + iFromCompID + pSep + iTableID + pSep + iTransID + pSep + iCompID + pSep + iStaffID + pSep + "\0";
                    streamWriter.WriteLine(szMessage);
                    LogInfo.WriteLogInfo("Message : " + szMessage);
                    // Here the pause comes before Flush, so the text is still in the writer's
                    // buffer during the wait and is pushed to the socket by the Flush below.
                    System.Threading.Thread.Sleep(100);
                }

                // Flush runs even when CanWrite was false; in that case nothing was written and
                // the method still returns true.
                streamWriter.Flush();

                // Closing the writer also closes the NetworkStream it wraps; the client is then
                // closed to release the connection.
                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();

                return true;
            }
            catch (Exception ex)
            {
                // The client is closed here because an exception can skip the normal close calls
                // above.
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                szResult = ex.ToString();
                LogInfo.WriteLogInfo("- Error Printing ..." + ex);
                return false;
            }
        }

        /// <summary>
        /// Sends a print-queue-number command for a shop to the print manager, with the same
        /// settings, port default and empty-host rule as SendToPrintManager. The message fields are
        /// command, queue ID and shop ID, each followed by "|", then a NUL and a line break. Errors
        /// are only logged; there is no error-text parameter.
        /// </summary>
        public static bool SendQueueToPrintManager(int iQueueID, int iShopID)
        {
            string pSep = "|";

            System.Net.Sockets.TcpClient tcpClientConnection = null;
            try
            {
                System.Net.IPAddress ipPrintServer = null;

                string szIPServer = ConfigurationManager.AppSettings["PrintIPServer"];

                if (szIPServer == "")
                    return false;
                ipPrintServer = System.Net.IPAddress.Parse(szIPServer);

                tcpClientConnection = new System.Net.Sockets.TcpClient();
                string szPortServer = ConfigurationManager.AppSettings["PrintPortServer"];
                int iPortServer = szPortServer == "" ? 5005 : Int32.Parse(szPortServer);

                tcpClientConnection.Connect(new System.Net.IPEndPoint(ipPrintServer, iPortServer));

                System.Net.Sockets.NetworkStream networkStream = tcpClientConnection.GetStream();

                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);

                if (networkStream.CanWrite)
                {
                    // Flush runs before the 100 ms pause here, so the line is handed to the socket
                    // before the wait and the close.
                    string szMessage = CMD_PRINT_QUEUENO + pSep + iQueueID + pSep + iShopID + pSep + "\0";                  
                    streamWriter.WriteLine(szMessage);
                    streamWriter.Flush();
                    System.Threading.Thread.Sleep(100);                    
                }

                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                LogInfo.WriteLogInfo("- Error Print QueueNo ..." + ex);
                return false;
            }
        }
        /// <summary>
        /// Works like SendQueueToPrintManager but also names a target printer. The printer ID comes
        /// before the shop ID in the message even though the parameters list the shop first. For
        /// queue 8, shop 2 and printer 5 the fields after the command are 8, 5, 2.
        /// </summary>
        public static bool SendQueueToPrintManagerWithSelectPrinter(int iQueueID, int iShopID, int iPrinterID)
        {
            string pSep = "|";

            System.Net.Sockets.TcpClient tcpClientConnection = null;
            try
            {
                System.Net.IPAddress ipPrintServer = null;

                string szIPServer = ConfigurationManager.AppSettings["PrintIPServer"];

                if (szIPServer == "")
                    return false;
                ipPrintServer = System.Net.IPAddress.Parse(szIPServer);

                tcpClientConnection = new System.Net.Sockets.TcpClient();
                string szPortServer = ConfigurationManager.AppSettings["PrintPortServer"];
                int iPortServer = szPortServer == "" ? 5005 : Int32.Parse(szPortServer);

                tcpClientConnection.Connect(new System.Net.IPEndPoint(ipPrintServer, iPortServer));

                System.Net.Sockets.NetworkStream networkStream = tcpClientConnection.GetStream();

                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);

                if (networkStream.CanWrite)
                {
                    string szMessage = CMD_PRINT_QUEUENO_TOPRINTER + pSep + iQueueID + pSep + iPrinterID + pSep + iShopID + pSep + "\0";
                    streamWriter.WriteLine(szMessage);
                    streamWriter.Flush();
                    System.Threading.Thread.Sleep(100);
                }

                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                LogInfo.WriteLogInfo("- Error Print QueueNo with Printer ..." + ex);
                return false;
            }
        }

        /// <summary>
        /// Sends a reprint request for chosen orders of a transaction to the print manager, with
        /// the same host and port rules as the other print senders. szAryOrderID is placed into the
        /// message unchanged as one field, so any "|" inside it shows up as extra field separators
        /// in the text that is sent. On failure szError holds the exception text.
        /// </summary>
        public static bool SendReprintToPrintManager(int iTableID, int iShopID, int iFromComputer, int iStaffID, int iTransID, int iCompID, string szAryOrderID, ref string szError)
        {
            LogInfo.WriteLogInfo("+ Send reprint to print manager");
            string pSep = "|";

            System.Net.Sockets.TcpClient tcpClientConnection = null;
            try
            {
                System.Net.IPAddress ipPrintServer = null;

                string szIPServer = ConfigurationManager.AppSettings["PrintIPServer"];

                if (szIPServer == "")
                    return false;
                ipPrintServer = System.Net.IPAddress.Parse(szIPServer);

                tcpClientConnection = new System.Net.Sockets.TcpClient();
                string szPortServer = ConfigurationManager.AppSettings["PrintPortServer"];
                int iPortServer = szPortServer == "" ? 5005 : Int32.Parse(szPortServer);

                tcpClientConnection.Connect(new System.Net.IPEndPoint(ipPrintServer, iPortServer));

                System.Net.Sockets.NetworkStream networkStream = tcpClientConnection.GetStream();

                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);

                if (networkStream.CanWrite)
                {
                    // Field order is command, source computer, staff, table, transaction, the
                    // transaction's computer, then the order ID list; staff comes before table
                    // here, unlike in SendToPrintManager.
                    string szMessage = CMD_REPRINT_QUICKENORDER + pSep + iFromComputer + pSep + iStaffID + pSep + 
                        iTableID + pSep + iTransID + pSep + iCompID + pSep + szAryOrderID + pSep + "\0";
                    streamWriter.WriteLine(szMessage);
                    System.Threading.Thread.Sleep(100);
                    streamWriter.Flush();
                }

                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();

                return true;
            }
            catch (Exception ex)
            {
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                szError = ex.ToString();
                LogInfo.WriteLogInfo("- Error Reprint Quicken Order ..." + ex);
                return false;
            }
        }

        /// <summary>
        /// Connects straight to a KDS at the address the caller gives, on fixed port 5050, instead
        /// of the configured print server. An empty address returns false without connecting. A
        /// malformed one makes IPAddress.Parse throw and returns false through the catch, with
        /// szError set.
        /// </summary>
        public static bool SendPrintToKDS(int iTableID, int iShopID, int iFromComputer, int iStaffID, int iTransID, 
            int iCompID, string szKdsIPServer, ref string szError)
        {
            LogInfo.WriteLogInfo("+ Send print to KDS");

            System.Net.Sockets.TcpClient tcpClientConnection = null;
            try
            {
                System.Net.IPAddress ipKdsServer = null;


                if (szKdsIPServer == "")
                    return false;
                ipKdsServer = System.Net.IPAddress.Parse(szKdsIPServer);

                tcpClientConnection = new System.Net.Sockets.TcpClient();
                int iPortServer = 5050;

                tcpClientConnection.Connect(new System.Net.IPEndPoint(ipKdsServer, iPortServer));

                System.Net.Sockets.NetworkStream networkStream = tcpClientConnection.GetStream();

                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);

                if (networkStream.CanWrite)
                {
                    // The message is built only from the literal values "100", "1" and "2", giving
                    // "100|1|2|" plus a NUL and a line break.
                    string szFormat = "{0}|{1}|{2}|\0";
                    string szMessage = string.Format(szFormat, "100", "1", "2");
                    LogInfo.WriteLogInfo("+ Send Message to KDS : " + szMessage + " to IP : " + szKdsIPServer);
                    streamWriter.WriteLine(szMessage);  
                    System.Threading.Thread.Sleep(100);
                    streamWriter.Flush();
                }

                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                szError = ex.ToString();
                LogInfo.WriteLogInfo("- Error Print to KDS ..." + ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the same fixed "100|1|2|" line as SendPrintToKDS, but to the host and port from
        /// the PrintIPServer and PrintPortServer settings rather than to a given KDS address.
        /// Failures set szError and return false.
        /// </summary>
        public static bool SendPrintToKDS2(int iTableID, int iShopID, int iFromComputer, int iStaffID, int iTransID,
            int iCompID,  ref string szError)
        {
            LogInfo.WriteLogInfo("+ Send print to KDS");

            System.Net.Sockets.TcpClient tcpClientConnection = null;
            try
            {
                System.Net.IPAddress ipPrintServer = null;

                string szIPServer = ConfigurationManager.AppSettings["PrintIPServer"];

                if (szIPServer == "")
                    return false;
                ipPrintServer = System.Net.IPAddress.Parse(szIPServer);

                tcpClientConnection = new System.Net.Sockets.TcpClient();
                string szPortServer = ConfigurationManager.AppSettings["PrintPortServer"];
                int iPortServer = szPortServer == "" ? 5005 : Int32.Parse(szPortServer);

                tcpClientConnection.Connect(new System.Net.IPEndPoint(ipPrintServer, iPortServer));

                System.Net.Sockets.NetworkStream networkStream = tcpClientConnection.GetStream();

                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);

                if (networkStream.CanWrite)
                {
                    string szFormat = "{0}|{1}|{2}|\0";
                    string szMessage = string.Format(szFormat, "100", "1", "2");
                    streamWriter.WriteLine(szMessage);
                    System.Threading.Thread.Sleep(100);
                    streamWriter.Flush();
                }

                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                szError = ex.ToString();
                LogInfo.WriteLogInfo("- Error Print to KDS ..." + ex);
                return false;
            }
        }
        /// <summary>
        /// Asks the print manager to print a long bill for a transaction on a chosen printer. The
        /// fields after the command are source computer, transaction ID, the transaction's
        /// computer, staff and printer, each ending in "|", then a NUL and a line break. The
        /// message is logged before it is written, so the log shows it even when the write then
        /// fails.
        /// </summary>
        public static bool SendTableToPrintLongBill(int iShopID, int iFromComputerID, int iDbTransID, int iDbCompID, int iStaffID, 
            int iPrinterID,ref string szError)
        {
            LogInfo.WriteLogInfo("+ Send from tablet to print long bill");
            string pSep = "|";

            System.Net.Sockets.TcpClient tcpClientConnection = null;
            try
            {
                System.Net.IPAddress ipPrintServer = null;

                string szIPServer = ConfigurationManager.AppSettings["PrintIPServer"];

                if (szIPServer == "")
                    return false;
                ipPrintServer = System.Net.IPAddress.Parse(szIPServer);

                tcpClientConnection = new System.Net.Sockets.TcpClient();
                string szPortServer = ConfigurationManager.AppSettings["PrintPortServer"];
                int iPortServer = szPortServer == "" ? 5005 : Int32.Parse(szPortServer);

                tcpClientConnection.Connect(new System.Net.IPEndPoint(ipPrintServer, iPortServer));

                System.Net.Sockets.NetworkStream networkStream = tcpClientConnection.GetStream();

                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);

                if (networkStream.CanWrite)
                {
                    string szMessage = CMD_TABLET_PRINTLONGBILL + pSep + iFromComputerID + pSep + 
                        iDbTransID + pSep + iDbCompID + pSep + iStaffID + pSep + iPrinterID + pSep + "\0";
                    LogInfo.WriteLogInfo("+ Message : " + szMessage);
                    streamWriter.WriteLine(szMessage);
                    streamWriter.Flush();
                    System.Threading.Thread.Sleep(100);
                }

                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                LogInfo.WriteLogInfo("- Error Print from tablet to print long bill ..." + ex);
                return false;
            }
        }
        /// <summary>
        /// Asks the print manager for a manual order summary printout. Unlike the other senders,
        /// this one passes a printer by name and a print-group string as raw text fields, after
        /// source computer, transaction, the transaction's computer and staff. As with the reprint
        /// list, a "|" inside either string reads as a field separator.
        /// </summary>
        public static bool SendManualPrintOrderSummartFromTablet(int iShopID, int iFromComputerID, int iDbTransID, int iDbCompID, 
            int iStaffID, string szPrinterName, string szGroupOfPrintNo, ref string szError)
        {
            LogInfo.WriteLogInfo("+ Send manual print order summary from tablet");
            string pSep = "|";
            System.Net.Sockets.TcpClient tcpClientConnection = null;
            try
            {
                System.Net.IPAddress ipPrintServer = null;


                string szIPServer = ConfigurationManager.AppSettings["PrintIPServer"];

                if (szIPServer == "")
                    return false;
                ipPrintServer = System.Net.IPAddress.Parse(szIPServer);

                tcpClientConnection = new System.Net.Sockets.TcpClient();
                string szPortServer = ConfigurationManager.AppSettings["PrintPortServer"];
                int iPortServer = szPortServer == "" ? 5005 : Int32.Parse(szPortServer);

                tcpClientConnection.Connect(new System.Net.IPEndPoint(ipPrintServer, iPortServer));

                System.Net.Sockets.NetworkStream networkStream = tcpClientConnection.GetStream();

                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);

                if (networkStream.CanWrite)
                {
                    string szMessage = CMD_TABLET_MANUAL_PRINTSUMMARY + pSep + iFromComputerID + pSep + iDbTransID + pSep + iDbCompID + pSep +
                        iStaffID + pSep + szPrinterName + pSep + szGroupOfPrintNo + pSep + "\0";
                    LogInfo.WriteLogInfo("+ Message : " + szMessage);
                    streamWriter.WriteLine(szMessage);
                    streamWriter.Flush();
                    System.Threading.Thread.Sleep(100);
                }

                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                LogInfo.WriteLogInfo("- Error Send manual print order summary from tablet : " + ex);
                return false;
            }
        }



        /// <summary>
        /// Resolves an integer program setting whose scope comes from ProgramProperty.KeyTypeID: 1
        /// reads the single global value, 2 the value keyed by the shop ID and 3 the value keyed by
        /// the computer ID. Example: property 20 with KeyTypeID 3 and computer 4 reads the
        /// ProgramPropertyValue row with PropertyID 20 and KeyID 4. It returns 0 when the property
        /// is not defined or no value row exists for that key.
        /// </summary>
        public static int GetProgramPropertyInt(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iComputerID, int iPropID)
        {
            string pSQLCommand = "SELECT KeyTypeID FROM ProgramProperty WHERE ProgramTypeID=1 AND PropertyID={0}";
            string pSQLText = string.Format(pSQLCommand, iPropID);
            DataTable dt = dbFunc.List(pSQLText, conn);
            if (dt.Rows.Count == 0) return 0;

            int iKeyTypeID = Int32.Parse(dt.Rows[0][0].ToString());
            // Both the definition lookup and every value lookup are limited to ProgramTypeID 1.
            if (iKeyTypeID == 1)
            {
                pSQLCommand = "SELECT PropertyValue FROM ProgramPropertyValue WHERE ProgramTypeID=1 AND PropertyID={0}";
                pSQLText = string.Format(pSQLCommand, iPropID);
            }
            else if (iKeyTypeID == 2)
            {
                pSQLCommand = "SELECT PropertyValue FROM ProgramPropertyValue WHERE ProgramTypeID=1 AND PropertyID={0} AND KeyID={1}";
                pSQLText = string.Format(pSQLCommand, iPropID, iShopID);
            }
            else if (iKeyTypeID == 3)
            {
                pSQLCommand = "SELECT PropertyValue FROM ProgramPropertyValue WHERE ProgramTypeID=1 AND PropertyID={0} AND KeyID={1}";
                pSQLText = string.Format(pSQLCommand, iPropID, iComputerID);
            }

            dt = dbFunc.List(pSQLText, conn);
            if (dt.Rows.Count == 0) return 0;

            return Int32.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Text counterpart of GetProgramPropertyInt. It uses the same KeyTypeID scoping but reads
        /// PropertyTextValue and returns an empty string when the property or its value row is
        /// missing.
        /// </summary>
        static string GetProgramPropertyString(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iComputerID, int iPropID)
        {
            string pSQLCommand = "SELECT KeyTypeID FROM ProgramProperty WHERE ProgramTypeID=1 AND PropertyID={0}";
            string pSQLText = string.Format(pSQLCommand, iPropID);
            DataTable dt = dbFunc.List(pSQLText, conn);
            if (dt.Rows.Count == 0) return "";

            int iKeyTypeID = Int32.Parse(dt.Rows[0][0].ToString());
            if (iKeyTypeID == 1)
            {
                pSQLCommand = "SELECT PropertyTextValue FROM ProgramPropertyValue WHERE ProgramTypeID=1 AND PropertyID={0}";
                pSQLText = string.Format(pSQLCommand, iPropID);
            }
            else if (iKeyTypeID == 2)
            {
                pSQLCommand = "SELECT PropertyTextValue FROM ProgramPropertyValue WHERE ProgramTypeID=1 AND PropertyID={0} AND KeyID={1}";
                pSQLText = string.Format(pSQLCommand, iPropID, iShopID);
            }
            else if (iKeyTypeID == 3)
            {
                pSQLCommand = "SELECT PropertyTextValue FROM ProgramPropertyValue WHERE ProgramTypeID=1 AND PropertyID={0} AND KeyID={1}";
                pSQLText = string.Format(pSQLCommand, iPropID, iComputerID);
            }

            dt = dbFunc.List(pSQLText, conn);
            if (dt.Rows.Count == 0) return "";

            return dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// Returns the computer ID stored in CurrentAccessComputer for a table, or 0 when the table
        /// does not exist, so an unknown table reads the same as a stored value of 0.
        /// </summary>
        public static int GetCurrentAccessTable(MySqlConnection conn, CDBUtil dbFunc, int iTableID)
        {
            string pSQLCommand = "SELECT CurrentAccessComputer FROM TableNo WHERE TableID=" + iTableID;

            DataTable dt = dbFunc.List(pSQLCommand, conn);
            if (dt.Rows.Count == 0) return 0;

            return Int32.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Decides whether a staff member may change an order after its bill detail was printed,
        /// using the shop's LockEditOrderAfterPrintBillDetail value. 0 allows everyone, 1 defers to
        /// CheckStaffPermission with permission item 515, and any other value refuses. The shop
        /// must have a ProductLevel row; with none, Rows[0] throws.
        /// </summary>
        public static bool CanEditOrderAfterPrintBill(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iStaffID)
        {
            string pSQLCommand = "SELECT LockEditOrderAfterPrintBillDetail FROM ProductLevel WHERE ProductLevelID={0}";
            string pSQLText = string.Format(pSQLCommand, iShopID);

            DataTable dt = dbFunc.List(pSQLText, conn);
            int iLockEdit = Int32.Parse(dt.Rows[0][0].ToString()); 
            if (iLockEdit == 0) return true;
            if (iLockEdit == 1) return CheckStaffPermission(conn, dbFunc, iShopID, iStaffID, 515);
            return false;
        }
        /// <summary>
        /// Returns the raw LockEditOrderAfterPrintBillDetail value for a shop and leaves its
        /// meaning to the caller. It also throws when the shop has no ProductLevel row.
        /// </summary>
        public static int GetEditOrderAfterPrintBill(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iStaffID)
        {
            string pSQLCommand = "SELECT LockEditOrderAfterPrintBillDetail FROM ProductLevel WHERE ProductLevelID={0}";
            string pSQLText = string.Format(pSQLCommand, iShopID);

            DataTable dt = dbFunc.List(pSQLText, conn);
            return Int32.Parse(dt.Rows[0][0].ToString());
        }
        /// <summary>
        /// Reads NoPrintBillDetail for one open transaction, identified by the pair of transaction
        /// ID and computer ID; it returns 0 when that pair is not in OrderTransactionFront.
        /// </summary>
        public static int GetNoPrintBillDetail(MySqlConnection conn, CDBUtil dbFunc, int iTransID, int iCompID)
        {
            string pSQLCommand = "SELECT NoPrintBillDetail FROM OrderTransactionFront WHERE TransactionID={0} AND ComputerID={1}";
            string pSQLText = string.Format(pSQLCommand, iTransID, iCompID);

            DataTable dt = dbFunc.List(pSQLText, conn);
            if (dt.Rows.Count == 0) return 0;

            return Int32.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// Sale modes of 1 or below return 0 without a query. Higher modes read
        /// SaleMode.HasServiceCharge and return 0 when the mode is not found.
        /// </summary>
        public static int GetHasServiceChargeSaleMode(MySqlConnection conn, CDBUtil dbFunc, int iSaleMode)
        {
            if (iSaleMode > 1)
            {
                string pSQLCommand = "SELECT HasServiceCharge FROM SaleMode WHERE SaleModeID=" + iSaleMode;

                DataTable dt = dbFunc.List(pSQLCommand, conn);
                if (dt.Rows.Count == 0) return 0;

                return Int32.Parse(dt.Rows[0][0].ToString());
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Grants a permission when the staff member's role has a StaffPermission row for the item.
        /// The join goes through Staffs.StaffRoleID, so permissions come from the role rather than
        /// from the individual. Any number of matching rows above zero counts as true.
        /// </summary>
        public static bool CheckStaffPermission(MySqlConnection conn, CDBUtil dbFunc, int iShopID, int iStaffID, int iPermissionID)
        {
            string pSQLCommand = "SELECT * FROM StaffPermission A JOIN Staffs B ON A.StaffRoleID=B.StaffRoleID WHERE B.StaffID={0}  AND A.PermissionItemID={1} ";
            string pSQLText = string.Format(pSQLCommand, iStaffID, iPermissionID);
            DataTable dt = dbFunc.List(pSQLText, conn);
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Pushes the current queue list to each computer of ComputerType 4 that is not deleted,
        /// skipping rows whose IPAddress is NULL or blank. Each send opens its own connection and
        /// reports failure only through the log, so one unreachable display does not stop the loop.
        /// The sends run one after another, each with its own 100 ms pause.
        /// </summary>
        public static void SendMessageToAllQueueDisplay(MySqlConnection conn, CDBUtil dbFunc, int iShopID)
        {
            string pSQLCommand = "SELECT * FROM ComputerName WHERE ComputerType=4 AND Deleted=0";
            DataTable dt = dbFunc.List(pSQLCommand, conn);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (!(dt.Rows[i]["IPAddress"] == DBNull.Value))
                {
                    if (dt.Rows[i]["IPAddress"].ToString().Trim() != "")
                        SendSocketToQueueDisplay(conn, dbFunc, iShopID, dt.Rows[i]["IPAddress"].ToString());
                }
            }
        }
        /// <summary>
        /// Uses the same fan-out as SendMessageToAllQueueDisplay, but each display receives a
        /// call-queue command carrying szQueueName instead of the full queue list.
        /// </summary>
        public static void SendMessageToSignageCallQueue(MySqlConnection conn, CDBUtil dbFunc, int iShopID, string szQueueName)
        {
            string pSQLCommand = "SELECT * FROM ComputerName WHERE ComputerType=4 AND Deleted=0";
            DataTable dt = dbFunc.List(pSQLCommand, conn);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (!(dt.Rows[i]["IPAddress"] == DBNull.Value))
                {
                    if (dt.Rows[i]["IPAddress"].ToString().Trim() != "")
                        SendSocketToCallQueue(conn, dbFunc, iShopID, dt.Rows[i]["IPAddress"].ToString(), szQueueName);
                }
            }
        }

        /// <summary>
        /// Checks whether another computer holds a table. It returns 0 with an error text when the
        /// table ID does not exist, and the holding computer's ID with an error text naming the
        /// table when CurrentAccessComputer is above 0. It returns -1 when the table is free.
        /// Example: a stored 6 returns 6; a stored 0 returns -1 and leaves szErrorResult untouched.
        /// </summary>
        public static int CheckTableAccessComputer(MySqlConnection conn, CDBUtil dbFunc, int iTableID, ref string szErrorResult)
        {
            string pSQLCommand = "SELECT CurrentAccessComputer, TableName FROM TableNo WHERE TableID=" + iTableID;

            DataTable dt = dbFunc.List(pSQLCommand, conn);
            if (dt.Rows.Count == 0)
            {
                szErrorResult = "- Error...TableID not found : " + iTableID;
                return 0;
            }

            if (Int32.Parse(dt.Rows[0][0].ToString()) > 0)
            {
                szErrorResult = "- Error...Found computer access table : " + dt.Rows[0][1];
                return Int32.Parse(dt.Rows[0][0].ToString());
            }
            return -1;
        }

        /// <summary>
        /// Connects to one queue display on the iPortQueueDisplay port and sends a single JSON
        /// line. The line is a QueueSignage_QueueData with the QueueData command type and the
        /// shop's current queues from ClassLibTableQueue.GetCurrentAllQueueDisplay. The queue data
        /// is read from the database only after the connection succeeds, and is rebuilt for every
        /// display the caller loops over. Any failure, including a malformed address or a failed
        /// query, is logged and returns false.
        /// </summary>
        static bool SendSocketToQueueDisplay(MySqlConnection conn, CDBUtil dbFunc,
            int iShopID, string szQueueIPAddress)
        {
            LogInfo.WriteLogInfo("+ Send socket to queue display");

            System.Net.Sockets.TcpClient tcpClientConnection = null;
            try
            {
                System.Net.IPAddress ipQueueDisplay = null;


                if (szQueueIPAddress == "")
                    return false;
                ipQueueDisplay = System.Net.IPAddress.Parse(szQueueIPAddress);

                tcpClientConnection = new System.Net.Sockets.TcpClient();

                tcpClientConnection.Connect(new System.Net.IPEndPoint(ipQueueDisplay, iPortQueueDisplay));

                System.Net.Sockets.NetworkStream networkStream = tcpClientConnection.GetStream();

                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);

                if (networkStream.CanWrite)
                {
                    QueueSignage_QueueData pData = new QueueSignage_QueueData();
                    pData.iCmdType = eQueueSignaneCmdType.QueueData;
                    pData.xQueueData = ClassLibTableQueue.GetCurrentAllQueueDisplay(conn, dbFunc, iShopID);
                    // Newtonsoft.Json writes the object on one line by default, so the line break
                    // from WriteLine marks the end of the message.
                    string szMessage = Newtonsoft.Json.JsonConvert.SerializeObject(pData);

                    streamWriter.WriteLine(szMessage);
                    streamWriter.Flush();
                    System.Threading.Thread.Sleep(100);
                }

                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                LogInfo.WriteLogInfo("- Error SendSocketToQueueDisplay ..." + ex);
                return false;
            }
        }
        /// <summary>
        /// Sends a QueueSignage_CallQueue object as one JSON line to a single queue display, with
        /// the CallQueue command type and the queue name to announce. Connection, port, pause and
        /// error handling follow SendSocketToQueueDisplay.
        /// </summary>
        static bool SendSocketToCallQueue(MySqlConnection conn, CDBUtil dbFunc,
            int iShopID, string szQueueIPAddress, string szQueueName)
        {
            LogInfo.WriteLogInfo("+ Send socket to call queue");

            System.Net.Sockets.TcpClient tcpClientConnection = null;
            try
            {
                System.Net.IPAddress ipQueueDisplay = null;


                if (szQueueIPAddress == "")
                    return false;
                ipQueueDisplay = System.Net.IPAddress.Parse(szQueueIPAddress);

                tcpClientConnection = new System.Net.Sockets.TcpClient();

                tcpClientConnection.Connect(new System.Net.IPEndPoint(ipQueueDisplay, iPortQueueDisplay));

                System.Net.Sockets.NetworkStream networkStream = tcpClientConnection.GetStream();

                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);

                if (networkStream.CanWrite)
                {

                    QueueSignage_CallQueue pData = new QueueSignage_CallQueue();
                    pData.iCmdType = eQueueSignaneCmdType.CallQueue ;
                    pData.szQueueName = szQueueName;
                    string szMessage = Newtonsoft.Json.JsonConvert.SerializeObject(pData);

                    streamWriter.WriteLine(szMessage);
                    streamWriter.Flush();
                    System.Threading.Thread.Sleep(100);
                }

                streamWriter.Close();
                networkStream.Close();
                tcpClientConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                if (tcpClientConnection != null)
                    tcpClientConnection.Close();
                LogInfo.WriteLogInfo("- Error SendSocketToQueueDisplay ..." + ex);
                return false;
            }
        }
    }
}
