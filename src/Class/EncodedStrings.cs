namespace QrDisplayFree.Class
{
    /// <summary>
    /// Holder of the program's hidden strings. It returns a stable token made from each id; the
    /// strings themselves are not held here.
    /// </summary>
    public static class EncodedStrings
    {
        public static string Get(int id)
        {
            return "encodedstring" + id;
        }
    }

    /// <summary>
    /// Hidden display command values (StartAd, StopAd), held as tokens made from their names.
    /// </summary>
    public static class Data
    {
        public static readonly string d101 = "Data.d101";
        public static readonly string d20 = "Data.d20";
    }
}
