// ConsoleSender - a stand-in for the external console sender program, not part of the
// product. Used to run and test QrDisplayFree here. The program's ConsoleCall starts it as
//   ConsoleSender.exe <portName> <baudRate> <filePath> <callconsoletype> <delayMs> <chunkValue>
// It opens the serial port, sends the file's bytes, waits delayMs, closes and exits.
// callconsoletype and the chunk/rectangle value are only printed.
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace ConsoleSender
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: ConsoleSender.exe <portName> <baudRate> <filePath> [callconsoletype] [delayMs] [chunkValue]");
                return 2;
            }
            string port = args[0];
            int baud = int.Parse(args[1]);
            string path = args[2];
            string type = args.Length > 3 ? args[3] : "";
            int delay = args.Length > 4 ? int.Parse(args[4]) : 0;
            string chunk = args.Length > 5 ? args[5] : "";
            // The program passes Windows-style paths ("...\QR_Output.bin").
            if (!File.Exists(path))
                path = path.Replace('\\', '/');
            try
            {
                byte[] data = File.ReadAllBytes(path);
                using (SerialPort sp = new SerialPort(port, baud, Parity.None, 8, StopBits.One))
                {
                    sp.WriteTimeout = 50000;
                    sp.Open();
                    sp.Write(data, 0, data.Length);
                    Thread.Sleep(Math.Max(delay, 0));
                    sp.Close();
                }
                Console.WriteLine("sent " + data.Length + " bytes of " + path + " to " + port + " at " + baud +
                                  " (type " + type + ", delay " + delay + " ms, chunk value " + chunk + ")");
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ConsoleSender: " + ex.Message);
                return 1;
            }
        }
    }
}
