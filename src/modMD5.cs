namespace QrDisplayFree
{
    /// <summary>
    /// Created once in Global's static constructor; no member of it is called.
    /// </summary>
    public class modMD5
    {
    }
}
