/*
 * Exposes the Windows ANSI call that changes the process's current working directory.
 */
namespace QrDisplayFree
{
    public class modDirectory
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetCurrentDirectoryA")]
        public static extern bool SetCurrentDirectory(string lpPathName);
    }
}
