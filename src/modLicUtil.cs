/*
 * Reverses the order of the first 256 bytes of a file in place, treating the file as one-byte
 * random-access records. It reads them into a buffer, rewinds, then writes the buffer back
 * starting from its end. Applying it twice restores the original bytes.
 */
using System;

namespace QrDisplayFree
{
    /// <summary>
    /// Parameter types of the CreateProcessA import below; that import is never called.
    /// </summary>
    public struct STARTUPINFO
    {
    }

    public struct PROCESS_INFORMATION
    {
    }

    public class modLicUtil
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject")]
        private static extern long WaitForSingleObject(long hHandle, long dwMilliseconds);
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CreateProcessA")]
        private static extern long CreateProcessA(long lpApplicationName, string lpCommandLine, long lpProcessAttributes, long lpThreadAttributes, long bInheritHandles, long dwCreationFlags, long lpEnvironment, long lpCurrentDirectory, STARTUPINFO lpStartupInfo, PROCESS_INFORMATION lpProcessInformation);
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        private static extern long CloseHandle(long hObject);
        public object encrypt(ref string fileName)
        {
            byte[] s1 = null;
            Microsoft.VisualBasic.FileSystem.FileOpen(1, fileName, Microsoft.VisualBasic.OpenMode.Random, Microsoft.VisualBasic.OpenAccess.ReadWrite, Microsoft.VisualBasic.OpenShare.Shared, 1);
            s1 = new byte[(256 - 1) + 1];
            // Records are numbered from 1, so reading starts at the first byte.
            Microsoft.VisualBasic.FileSystem.Seek(1, 1);
            var loopTo = (short)(256 - 1);
            for (short i = 0; i <= loopTo; i++)
            {
                // Record length is 1, so each call reads the next byte; a file shorter than 256 bytes
                // fails here before anything is written.
                Microsoft.VisualBasic.FileSystem.FileGet(1, ref s1[i]);
            }
            // Rewinds so the writes overwrite the same 256 bytes, and anything after them is left
            // unchanged.
            Microsoft.VisualBasic.FileSystem.Seek(1, 1);
            var loopTo1 = (short)(256 - 1);
            for (short i = 0; i <= loopTo1; i++)
            {
                // Writes the buffer backwards; for example, i = 0 puts the byte read last (index
                // 255) in first place.
                Microsoft.VisualBasic.FileSystem.FilePut(1, s1[255 - i]);
            }
            Microsoft.VisualBasic.FileSystem.FileClose(new int[] { 1 });
            // The result is always null, so the caller gets only the change to the file.
            return null;
        }
    }
}
