namespace QrDisplayFree.Data.Local
{
    public static class m
    {
        /// <summary>
        /// The characters GetOrderId draws order ids from: upper-case letters and digits.
        /// </summary>
        public static string Symbolchr = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
    }
}
