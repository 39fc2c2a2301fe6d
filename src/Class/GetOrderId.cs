/*
 * Builds order identifiers by wrapping the current tick count in random characters drawn from the
 * string Local.m.Symbolchr.
 */
using System;
using System.Linq;

namespace QrDisplayFree.Class
{
    public class GetOrderId
    {

        public static Random numgenerator = new Random();
        public static Random random = new Random();
        public static string RandomString(int length)
        {
            try
            {
                // Each of the length characters is drawn independently from Symbolchr; any
                // exception while sampling gives the fixed "QR" instead.
                return new string(Enumerable.Repeat(QrDisplayFree.Data.Local.m.Symbolchr, length).Select(s => s[random.Next(s.Length)]).ToArray());
            }
            catch
            {
                return "QR";
            }
        }
        public static string getOrderID()
        {
            // The result is 4 random characters, then DateTime.Now.Ticks in decimal, then 5 more
            // random characters.
            return RandomString(4) + DateTime.Now.Ticks + RandomString(5);
        }
    }
}
