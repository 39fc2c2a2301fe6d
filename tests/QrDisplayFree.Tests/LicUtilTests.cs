/*
 * Checks that modLicUtil.encrypt reverses the first 256 bytes of a file in place and leaves the
 * rest unchanged, so a second call restores the file. A 300-byte file is used so the untouched
 * tail is tested too.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace QrDisplayFree.Tests
{
    public class LicUtilTests
    {
        [Fact]
        public void EncryptReversesTheFirst256BytesAndASecondCallRestoresThem()
        {
            string file = Path.GetTempFileName();
            byte[] original = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, original);

            // The path is passed by ref, and the same variable is reused for the second call.
            new modLicUtil().encrypt(ref file);
            byte[] once = File.ReadAllBytes(file);
            Assert.Equal(original.Take(256).Reverse(), once.Take(256));
            Assert.Equal(original.Skip(256), once.Skip(256));

            new modLicUtil().encrypt(ref file);
            Assert.Equal(original, File.ReadAllBytes(file));
            File.Delete(file);
        }
    }
}
