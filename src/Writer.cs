/*
 * Appends text to daily files under the application's startup folder, with the logs, Debug or
 * debug1 subfolder picked by method. It also declares a small status and message result type. The
 * file name is the current local date as yyyyMMdd, computed on each call, so output moves to a new
 * file when the date changes. Any failure, such as a missing subfolder, is swallowed and that text
 * is lost.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data.SQLite;
namespace QrDisplayFree
{
    public class Writer
    {
        /// <summary>
        /// Log, Write and Write11 share this lock, so they wait on each other even when writing to
        /// different folders.
        /// </summary>
        static object _lock = new object();
        /// <summary>
        /// Write1 has its own lock, so it can run alongside the other three.
        /// </summary>
        static object _lock1 = new object();
        public static void Log(string WriteString)
        {
            try
            {
                lock (_lock)
                {
                    // Each entry starts with a newline, so a new file begins with an empty line.
                    File.AppendAllText(Application.StartupPath + @"\logs\" + System.DateTime.Now.Date.ToString("yyyyMMdd") + ".txt",
                        Environment.NewLine + WriteString);
                }
            }
            catch
            {
            }
        }

        public static void Write(string WriteString)
        {
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(Application.StartupPath + @"\Debug\" + System.DateTime.Now.Date.ToString("yyyyMMdd") + ".txt", Environment.NewLine + WriteString);
                }
            }
            catch
            {
            }
        }

        public static void Write11(string WriteString)
        {
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(Application.StartupPath + @"\Debug\" + System.DateTime.Now.Date.ToString("yyyyMMdd") + ".txt", Environment.NewLine + WriteString);
                }
            }
            catch
            {
            }
        }

        public static void Write1(string WriteString)
        {
            try
            {
                lock (_lock1)
                {
                    File.AppendAllText(Application.StartupPath + @"\debug1\" + System.DateTime.Now.Date.ToString("yyyyMMdd") + ".txt",
                        Environment.NewLine + WriteString);
                }
            }
            catch
            {
            }
        }
    }

    public class CommanReturn
    {
        public bool status { get; set; }
        public string statusMsg { get; set; }
    }
}
