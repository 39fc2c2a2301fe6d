using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;

namespace QrDisplayFree
{
    /// <summary>
    /// The payment results shown on the display, kept in a SQLite file in the program's folder
    /// for the date-wise report.
    /// </summary>
    public class Database
    {
        public static string path = Path.Combine(Application.StartupPath, "QrDisplay.db");

        public Database()
        {
            using (SQLiteConnection con = Open())
            using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE IF NOT EXISTS results (time TEXT NOT NULL, orderid TEXT, amount REAL NOT NULL, status TEXT NOT NULL)", con))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private static SQLiteConnection Open()
        {
            SQLiteConnection con = new SQLiteConnection("Data Source=" + path);
            con.Open();
            return con;
        }

        /// <summary>
        /// Records a shown result; status is Success, Fail or Pending.
        /// </summary>
        public static void insertData(string orderid, string amount, string status)
        {
            using (SQLiteConnection con = Open())
            using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO results (time, orderid, amount, status) VALUES (@time, @orderid, @amount, @status)", con))
            {
                cmd.Parameters.AddWithValue("@time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.Parameters.AddWithValue("@orderid", orderid);
                cmd.Parameters.AddWithValue("@amount", Convert.ToDouble(amount));
                cmd.Parameters.AddWithValue("@status", status);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The results recorded from the date of from to the date of to, both days included, with
        /// each amount in the column of its status.
        /// </summary>
        public static DataTable selectDataDateWise(DateTime from, DateTime to)
        {
            using (SQLiteConnection con = Open())
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT time, orderid, " +
                "CASE WHEN status = 'Success' THEN amount END AS Success, " +
                "CASE WHEN status = 'Fail' THEN amount END AS Fail, " +
                "CASE WHEN status = 'Pending' THEN amount END AS Pending " +
                "FROM results WHERE date(time) BETWEEN @from AND @to ORDER BY time", con))
            {
                cmd.Parameters.AddWithValue("@from", from.ToString("yyyy-MM-dd"));
                cmd.Parameters.AddWithValue("@to", to.ToString("yyyy-MM-dd"));
                DataTable dt = new DataTable();
                dt.Load(cmd.ExecuteReader());
                return dt;
            }
        }
    }
}
