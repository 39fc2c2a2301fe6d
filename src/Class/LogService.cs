/*
 * Appends text to a daily file whose name is the given prefix, then the date as dd-MM-yyyy, then
 * ".txt", under the lock on Global.f.lockLog.
 */
using System;
using System.IO;
namespace QrDisplayFree.Class
{
    public class LogService
    {
        public void Write(string file, string s)
        {
            try
            {
                lock (Global.f.lockLog)
                {
                    // No newline is added, and every error, including a failure to take the lock,
                    // is swallowed.
                    File.AppendAllText(file + DateTime.Now.Date.ToString("dd-MM-yyyy") + ".txt", s);
                }
            }
            catch
            {
            }
        }
    }
}
