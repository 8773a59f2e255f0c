using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebService_mPOS.Tests
{
    /// <summary>
    /// Calls the running service the way a device does (HTTP POST to /WebService_mPOS.asmx/Method),
    /// and reaches its database and the device stand-in's log. scripts/run.sh test sets the addresses.
    /// </summary>
    public static class Service
    {
        static readonly HttpClient http = new HttpClient();
        static readonly string url = Environment.GetEnvironmentVariable("MPOS_URL") ?? "http://127.0.0.1:8080/WebService_mPOS.asmx";
        static readonly string db = Environment.GetEnvironmentVariable("MPOS_DB") ?? "Server=127.0.0.1;Port=3307;Database=mpos;Uid=mpos;Pwd=mpos";
        static readonly string deviceLog = Environment.GetEnvironmentVariable("MPOS_DEVICE_LOG");

        /// <summary>The site folder: WebService_mPOS.asmx, Web.config, bin/ and Resources/.</summary>
        public static readonly string Site = Environment.GetEnvironmentVariable("MPOS_SITE");

        /// <summary>The text the method answers (the content of its XML reply).</summary>
        public static string Call(string method, params (string Name, object Value)[] args)
        {
            var form = new FormUrlEncodedContent(args.Select(a => new KeyValuePair<string, string>(a.Name, Convert.ToString(a.Value))));
            HttpResponseMessage response = http.PostAsync(url + "/" + method, form).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, method + ": " + body);
            return XDocument.Parse(body).Root.Value;
        }

        /// <summary>
        /// A SOAP 1.1 call, for the methods whose ref parameters HTTP POST cannot carry; the
        /// answer's body.
        /// </summary>
        public static XElement Soap(string method, params (string Name, object Value)[] args)
        {
            XNamespace ns = "http://tempuri.org/", soap = "http://schemas.xmlsoap.org/soap/envelope/";
            var envelope = new XElement(soap + "Envelope", new XElement(soap + "Body",
                new XElement(ns + method, args.Select(a => new XElement(ns + a.Name, a.Value)))));
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(envelope.ToString(), System.Text.Encoding.UTF8, "text/xml") };
            request.Headers.Add("SOAPAction", "\"http://tempuri.org/" + method + "\"");
            HttpResponseMessage response = http.SendAsync(request).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, method + ": " + body);
            return XDocument.Parse(body).Root.Element(soap + "Body").Elements().First();
        }

        public static JsonElement Json(string method, params (string Name, object Value)[] args)
        {
            return JsonDocument.Parse(Call(method, args)).RootElement;
        }

        /// <summary>A WS_ResultInfo answer: its szResultData when iResultID is 0.</summary>
        public static JsonElement Result(string method, params (string Name, object Value)[] args)
        {
            JsonElement result = Json(method, args);
            Assert.True(result.GetProperty("iResultID").GetInt32() == 0, result.ToString());
            return JsonDocument.Parse(result.GetProperty("szResultData").GetString()).RootElement;
        }

        /// <summary>
        /// An open shop: ProductLevel row `shop`, named "Shop shop", with the columns and values
        /// given (its ShopType among them), its sale day open today, then the statements of sql.
        /// </summary>
        public static void OpenShop(int shop, string columns, string values, string sql)
        {
            Sql($@"INSERT INTO ProductLevel (ProductLevelID, ProductLevelName, {columns}) VALUES ({shop}, 'Shop {shop}', {values});
                   INSERT INTO SessionEndDayDetail (SessionDate, ProductLevelID, IsEndDay) VALUES (CURDATE(), {shop}, 0);
                   {sql}");
        }

        /// <summary>
        /// Bill `trans` of computer `shop`, opened now by staff `shop` on table `table`, which is
        /// occupied, with `customers` guests.
        /// </summary>
        public static void OpenBill(int shop, int table, int trans, int customers)
        {
            Sql($@"INSERT INTO OrderTransactionFront (TransactionID, ComputerID, OpenTime, OpenStaffID, NoCustomer, SaleDate, ShopID, TransactionStatusID, TableID)
                     VALUES ({trans}, {shop}, NOW(), {shop}, {customers}, CURDATE(), {shop}, 1, {table});
                   INSERT INTO TableNoForOrder (TransactionID, ComputerID, TableNo) VALUES ({trans}, {shop}, {table});
                   UPDATE TableNo SET Status=1 WHERE TableID={table};");
        }

        /// <summary>Runs SQL statements (separated by ';') against the service's database.</summary>
        public static void Sql(string sql)
        {
            using var conn = new MySqlConnection(db);
            conn.Open();
            new MySqlCommand(sql, conn).ExecuteNonQuery();
        }

        public static object Scalar(string sql)
        {
            using var conn = new MySqlConnection(db);
            conn.Open();
            return new MySqlCommand(sql, conn).ExecuteScalar();
        }

        /// <summary>What the device stand-in has received so far, one "port message" a line.</summary>
        public static string[] DeviceMessages()
        {
            return File.Exists(deviceLog) ? File.ReadAllLines(deviceLog) : new string[0];
        }

        /// <summary>
        /// The lines the device stand-in receives while the call runs ("port message"), waiting
        /// up to 5 s for the expected number.
        /// </summary>
        public static string[] DeviceMessagesDuring(Action call, int expected)
        {
            int before = DeviceMessages().Length;
            call();
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (DeviceMessages().Length < before + expected && DateTime.Now < deadline) Thread.Sleep(50);
            Thread.Sleep(200);
            return DeviceMessages().Skip(before).ToArray();
        }

        public static IEnumerable<JsonElement> Rows(JsonElement dataSet, string table)
        {
            return dataSet.GetProperty(table).EnumerateArray();
        }
    }
}
