using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace QrDisplayFree
{
    /// <summary>
    /// Starts the console sender, which opens the display's serial port itself and sends a frame
    /// that a screen wrote to a file.
    /// </summary>
    public class ConsoleCall
    {
        public static string exe = Path.Combine(Application.StartupPath, "ConsoleSender.exe");

        public void start(string portName, string baudRate, string filePath, string callconsoletype, int delay, int value)
        {
            Process.Start(new ProcessStartInfo(exe, string.Join(" ", new[] { portName, baudRate, filePath, callconsoletype, delay.ToString(), value.ToString() }.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }
    }
}
