using System;
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    /// <summary>
    /// Database helper every class of the service goes through: one connection per call, SQL text
    /// in, a DataTable or a row count out.
    /// </summary>
    public class CDBUtil
    {
        /// <summary>
        /// Opens a connection to the database that Web.config names (DBServer, DBPort, DBName,
        /// DBUser, DBPassword). The port falls back to 3307, as in ClassLibPOS.GetDatabaseConnection.
        /// </summary>
        public MySqlConnection EstablishConnection()
        {
            string szDbPort = ConfigurationManager.AppSettings["DBPort"];
            if (szDbPort == null) szDbPort = "3307";

            string szParam = "database={0}; server={1}; user id={2}; password={3}; pooling=true; Port={4}; CharSet=utf8mb4; Max Pool Size=200;Connect Timeout=200";
            MySqlConnection conn = new MySqlConnection(string.Format(szParam,
                ConfigurationManager.AppSettings["DBName"], ConfigurationManager.AppSettings["DBServer"],
                ConfigurationManager.AppSettings["DBUser"], ConfigurationManager.AppSettings["DBPassword"], szDbPort));
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Runs a query and returns its rows, with the statement's values passed as parameters
        /// (@name in the SQL). A closed connection is opened first, since some callers hand in
        /// one that was only built.
        /// </summary>
        public DataTable List(string szSql, MySqlConnection conn, params MySqlParameter[] parameters)
        {
            if (conn.State != ConnectionState.Open) conn.Open();

            DataTable dtResult = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(szSql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                {
                    adapter.Fill(dtResult);
                }
            }
            return dtResult;
        }

        /// <summary>
        /// Runs a statement that returns no rows and gives the number of rows it changed, with the
        /// statement's values passed as parameters (@name in the SQL).
        /// </summary>
        public int sqlExecute(string szSql, MySqlConnection conn, params MySqlParameter[] parameters)
        {
            if (conn.State != ConnectionState.Open) conn.Open();

            using (MySqlCommand cmd = new MySqlCommand(szSql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteNonQuery();
            }
        }

        public void CloseConnection(MySqlConnection conn)
        {
            if (conn != null) conn.Close();
        }
    }
}
