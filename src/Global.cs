/*
 * Creates one shared instance of each helper type and of the Transaction form, and exposes them
 * through static fields so the rest of the program can reach them without passing references
 * around.
 */
using System.Windows;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.Cryptography;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System.Data.SQLite;
using QrDisplayFree;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Hosting;

namespace QrDisplayFree
{
    internal static class Global
    {
        public static MainModule f;
        public static Database f1;
        public static modDirectory modDirectory;
        public static modLicUtil modLicUtil;
        public static modMD5 modMD5;
        public static modSHA1 modSHA1;
        public static Transaction mainform;
        public static bool isRegisteredUser;

        /// <summary>
        /// Runs once, before the first use of any Global member, so the Transaction form and all
        /// helpers are built at that moment and isRegisteredUser starts false.
        /// </summary>
        static Global()
        {
            f = new MainModule();
            f1 = new Database();
            modDirectory = new modDirectory();
            modLicUtil = new modLicUtil();
            modMD5 = new modMD5();
            modSHA1 = new modSHA1();
            mainform = new Transaction();
            isRegisteredUser = false;
        }
    }
}
