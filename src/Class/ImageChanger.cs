using System;
using System.IO;
using System.Linq;

namespace QrDisplayFree.Class
{
    /// <summary>
    /// Picks the image files out of a folder listing by the configured extensions.
    /// </summary>
    public static class ImageChanger
    {
        public static string[] imageExtensions;

        public static bool IsImage(string path)
        {
            return imageExtensions.Any(e => string.Equals(Path.GetExtension(path), e.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
