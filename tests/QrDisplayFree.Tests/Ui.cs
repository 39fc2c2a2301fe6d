/*
 * Shared harness for the screen tests. A static constructor shows the main form on an STA thread
 * running a message loop and seeds the Transaction settings; helpers then switch the display type,
 * run work on that thread, and start local fakes: an HTTP listener, a socat pseudo-terminal pair
 * and a one-client MQTT broker. All of this state is static, so the assembly attribute turns off
 * parallel test runs to stop tests interleaving on it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading.Tasks;
using System.IO;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QrDisplayFree.Tests
{
    /// <summary>
    /// Creates the main window on a thread that pumps messages, as the program does, so the
    /// screens can Invoke onto it from the test thread.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Runs once before any Ui member is used; the ready event holds the caller until the form
        /// is shown, so Invoke has a window handle to post to.
        /// </summary>
        static Ui()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                Global.mainform.Show();
                ready.Set();
                // A message loop with no form keeps running for the life of the process;
                // IsBackground lets the test host exit anyway.
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            // Seeds the image extensions, VPA, payee name and a default QR string that the screens
            // read.
            Global.f.imageExtensions = new[] { ".png", ".jpg" };
            Transaction.vpa = "shop@upi";
            Transaction.vpn = "Shop";
            Transaction.qrString = "upi://pay?pa=x&pn=y&am=0&tr=0&cu=INR";
        }

        public static MainModule Use(string displayType)
        {
            Global.f.displayType = displayType;
            // Each switch also clears readserialdata so a previous test's serial data is not seen.
            Global.f.readserialdata = "";
            return Global.f;
        }

        public static T OnUi<T>(Func<T> job)
        {
            // Invoke blocks until the job has run on the UI thread, then returns its result as an
            // object, which is cast back to T.
            return (T)Global.mainform.Invoke(job);
        }

        public static Image Preview()
        {
            // Screens may set either property, so Image is used when present and BackgroundImage
            // otherwise.
            return OnUi(() => Global.mainform.pictureBox1.Image ?? Global.mainform.pictureBox1.BackgroundImage);
        }

        public static void ClearPreview()
        {
            OnUi(() => Global.mainform.pictureBox1.Image = Global.mainform.pictureBox1.BackgroundImage = null);
        }

        public static void Write(string file, string text)
        {
            // The path is relative to Application.StartupPath, the folder the console test reads
            // QR_Output.bin from.
            File.WriteAllText(Path.Combine(Application.StartupPath, file), text);
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS choose a free port, which is read back before the
            // listener is released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// An HTTP display on a free local port that answers every request with reply and keeps
        /// each path and query it was asked for.
        /// </summary>
        public static BlockingCollection<string> HttpDisplay(string reply, out string url)
        {
            // HttpListener prefixes must end with '/', and callers append their own path after it.
            url = "http://127.0.0.1:" + FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            BlockingCollection<string> requests = new BlockingCollection<string>();
            // Serves for the life of the process; the reply is sent and closed before the path is
            // recorded, so a TryTake that succeeds comes after the caller was answered.
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    requests.Add(context.Request.Url.PathAndQuery);
                }
            });
            return requests;
        }

        /// <summary>
        /// Two linked pseudo-terminals: the program's port is set to one end, the test reads and
        /// answers on the other.
        /// </summary>
        public sealed class SerialPair : IDisposable
        {
            private readonly Process socat;
            public readonly SerialPort Device;

            public SerialPair()
            {
                // A fresh temp directory per pair keeps the link names from colliding.
                string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                // socat joins two raw, non-echoing ptys linked as "app" (the program's end) and
                // "dev" (the test's end).
                socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/app pty,raw,echo=0,link={dir}/dev");
                // Polls up to 50 × 100 ms = 5 s for the "dev" link to appear.
                for (int i = 0; i < 50 && !File.Exists(dir + "/dev"); i++) Thread.Sleep(100);
                Device = new SerialPort(dir + "/dev", 115200) { ReadTimeout = 10000 };
                Device.Open();
                // serialType 1 together with ApplyPort sends the program's serial output to the
                // "app" end.
                Global.f.serialType = 1;
                Transaction.ApplyPort(dir + "/app", "115200");
            }

            public byte[] Read(int count)
            {
                byte[] data = new byte[count];
                // SerialPort.Read can return fewer bytes than requested, so it loops; the 10 s
                // ReadTimeout throws if the program stops sending.
                for (int read = 0; read < count;)
                {
                    read += Device.Read(data, read, count - read);
                }
                return data;
            }

            public void Dispose()
            {
                // Closes the program's port first, then the test's end, then stops socat.
                MySerialCore.comSerial.Close();
                Device.Close();
                socat.Kill();
            }
        }

        /// <summary>
        /// Sets the display type and points the MQTT settings at a broker for one client on a free
        /// local port, topic counter/1; returns what the broker receives.
        /// </summary>
        public static Func<string> UseMqtt(string displayType)
        {
            MainModule f = Use(displayType);
            int port = FreePort();
            Func<string> published = MqttBroker(port);
            f.mqttdomain = "127.0.0.1";
            f.mqttport = port.ToString();
            f.mqtttopic = "counter/1";
            // Clearing the client forces the next publish to connect to this new broker.
            f.mqttClient = null;
            return published;
        }

        /// <summary>
        /// A broker for one client: accepts CONNECT and returns the first PUBLISH as topic and
        /// payload.
        /// </summary>
        public static Func<string> MqttBroker(int port)
        {
            // Listening starts before returning, so the program's connect is never refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var published = System.Threading.Tasks.Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    ReadPacket(stream);
                    // Discards the CONNECT body and answers CONNACK: type 0x20, remaining length
                    // 2, flags 0, return code 0 (accepted).
                    stream.Write(new byte[] { 0x20, 2, 0, 0 }, 0, 4);
                    byte[] publish = ReadPacket(stream);
                    listener.Stop();
                    // A PUBLISH body starts with a 2-byte big-endian topic length, then the topic,
                    // then the payload. "counter/1" gives bytes 0, 9, so the payload starts at
                    // offset 11.
                    int topicLength = publish[0] << 8 | publish[1];
                    return Encoding.UTF8.GetString(publish, 2, topicLength) + " " + Encoding.UTF8.GetString(publish, 2 + topicLength, publish.Length - 2 - topicLength);
                }
            });
            // Waits up to 10 s for the publish and yields null if none arrives.
            return () => published.Wait(10000) ? published.Result : null;
        }

        private static byte[] ReadPacket(NetworkStream stream)
        {
            // Skips the fixed-header type byte and decodes the remaining length 7 bits at a time
            // while the high bit is set. For example, 0xC8 0x01 gives 0x48 + (1 << 7) = 200.
            stream.ReadByte();
            int length = 0, shift = 0, digit;
            do
            {
                digit = stream.ReadByte();
                length |= (digit & 0x7F) << shift;
                shift += 7;
            } while ((digit & 0x80) != 0);
            byte[] body = new byte[length];
            for (int read = 0; read < length;)
            {
                read += stream.Read(body, read, length - read);
            }
            return body;
        }
    }
}
