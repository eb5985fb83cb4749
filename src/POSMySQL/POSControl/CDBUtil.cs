/*
 * Opens MySQL connections from the "POSConnection" connection string and runs SQL text on a
 * connection the caller passes in. Queries fill a DataTable, and statements run without returning
 * rows. None of the methods close the connection.
 */
using System.Configuration;
using System.Data;

using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        public MySqlConnection EstablishConnection()
        {
            // Returns the connection already open, so callers can pass it straight to List or
            // sqlExecute and must close it themselves.
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["POSConnection"].ConnectionString);
            conn.Open();
            return conn;
        }

        public DataTable List(string qry, MySqlConnection conn)
        {
            DataTable rs = new DataTable();
            new MySqlDataAdapter(qry, conn).Fill(rs);
            return rs;
        }

        public void sqlExecute(string qry, MySqlConnection conn)
        {
            new MySqlCommand(qry, conn).ExecuteNonQuery();
        }
    }
}
