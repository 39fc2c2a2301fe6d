/*
 * Builds the main window in code: amount and bank RRN boxes, a preview picture, and a grid of
 * buttons that either start display jobs or open the volume, report and display windows. On load
 * it has Global.f read every setting and copies a few of them into fields. It then sets up the
 * serial wrapper from comport.txt and baudrate.txt and starts a 50 ms timer that appends waiting
 * serial replies to Global.f.readserialdata. Screen jobs run on background STA threads, and result
 * jobs also record their outcome in the database. The order id made by the QR button is kept and
 * reused by later result buttons.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using QrDisplayFree.Class;
using QrDisplayFree.Forms;

namespace QrDisplayFree
{
    /// <summary>
    /// The main window: loads the settings, keeps the serial port fed and runs each screen job,
    /// with a preview of what was last drawn.
    /// </summary>
    public class Transaction : Form
    {
        /// <summary>
        /// vpa, vpn and qrString are set from vpa.txt, vpn.txt and qrstring.txt at load. The files
        /// are created with their defaults when missing.
        /// </summary>
        public static string vpa;
        public static string vpn;
        public static string qrString;
        /// <summary>
        /// Ends with a backslash, so a file name can be appended directly.
        /// </summary>
        public static string resource_folder = Application.StartupPath + @"\resources\";
        public static Font font;

        /// <summary>
        /// Copied from Global.f at load. They are not re-read when SetDisplay saves.
        /// </summary>
        public string wifijpgApi;
        public string wifijpgApi1;
        public PictureBox pictureBox1;
        public Label label31;

        private TextBox amountBox;
        private TextBox rrnBox;
        private System.Windows.Forms.Timer serialTimer;
        /// <summary>
        /// Set by the QR button and kept until the next QR press, so Success, Fail and Pending
        /// presses for one sale share an id. It is null until the first QR or result press.
        /// </summary>
        private string orderid;

        public Transaction()
        {
            Text = "QR Display";
            ClientSize = new Size(560, 500);
            pictureBox1 = new PictureBox { Location = new Point(230, 10), Size = new Size(320, 480), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle, BackgroundImageLayout = ImageLayout.Zoom };
            label31 = new Label { Location = new Point(10, 470), Size = new Size(210, 20) };
            amountBox = new TextBox { Location = new Point(90, 10), Width = 130 };
            rrnBox = new TextBox { Location = new Point(90, 40), Width = 130 };
            Controls.AddRange(new Control[] { pictureBox1, label31, amountBox, rrnBox,
                new Label { Text = "Amount", Location = new Point(10, 13), AutoSize = true },
                new Label { Text = "Bank RRN", Location = new Point(10, 43), AutoSize = true } });
            AddButton("QR", 0, () =>
            {
                // Amount and id are copied on the UI thread before the job starts, because a
                // WinForms text box should not be read from another thread.
                string amount = amountBox.Text, id = orderid = GetOrderId.getOrderID();
                Run(() => new DisPlayQR().GenerateTransaction(amount, id, "", "", "", true));
            });
            // ShowResult supplies the display object, amount, order id and RRN. Each lambda passes
            // empty strings for the three middle arguments.
            AddButton("Success", 1, () => ShowResult("Success", (d, a, o, r) => d.ShowSuccess(a, o, "", "", "", r, true)));
            AddButton("Fail", 2, () => ShowResult("Fail", (d, a, o, r) => d.ShowFail(a, o, "", "", "", r, true)));
            AddButton("Pending", 3, () => ShowResult("Pending", (d, a, o, r) => d.ShowPending(a, o, "", "", "", r, true)));
            AddButton("Welcome", 4, () => Run(() => new DisPlayQR().WelcomeString(true)));
            AddButton("Start ad", 5, () => Run(() => new DisPlayQR().StartAd()));
            AddButton("Stop ad", 6, () => Run(() => new DisPlayQR().StopAd()));
            AddButton("Volume", 7, () => ShowVolumeControl.Show(Global.f.playaudio));
            AddButton("Report", 8, () => new TeleUserReport().Show());
            AddButton("Display", 9, () => new SetDisplay().ShowDialog());
            serialTimer = new System.Windows.Forms.Timer { Interval = 50 };
            serialTimer.Tick += SerialTimer_Tick;
            Load += Transaction_Load;
        }

        private void AddButton(string text, int index, Action click)
        {
            // Two columns 110 px apart and rows 35 px apart, starting at y=80. For example, index
            // 5 gives x=10+1*110=120 and y=80+2*35=150.
            Button button = new Button { Text = text, Location = new Point(10 + index % 2 * 110, 80 + index / 2 * 35), Size = new Size(100, 28) };
            button.Click += (s, e) => click();
            Controls.Add(button);
        }

        // The screens marshal onto this form and may wait seconds for a reply, so they run off
        // the UI thread.
        private static void Run(Action job)
        {
            // Background threads do not keep the process alive once the main window closes.
            Thread thread = new Thread(() => job()) { IsBackground = true };
            // The apartment state must be set before Start, because it cannot be changed once the
            // thread is running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void ShowResult(string status, Action<DisPlayQR, string, string, string> show)
        {
            // A result pressed before any QR press gets a fresh id, and later presses keep using
            // it.
            if (orderid == null)
            {
                orderid = GetOrderId.getOrderID();
            }
            string amount = amountBox.Text, id = orderid, rrn = rrnBox.Text;
            Run(() =>
            {
                show(new DisPlayQR(), amount, id, rrn);
                try
                {
                    Database.insertData(id, amount, status);
                }
                catch (Exception ex)
                {
                    Writer.Log(Environment.NewLine + DateTime.Now + " insertData: " + ex.Message);
                }
            });
        }

        private void Transaction_Load(object sender, EventArgs e)
        {
            MainModule f = Global.f;
            // Every setting is read before ApplyPort and the timer run, because both branch on
            // serialType.
            f.ReadDisplayType();
            f.ReadserialType();
            f.Readplayaudio();
            f.Readimagesize();
            f.ReadchunkSize();
            f.Readdelayinmillisecond();
            f.Readusbdisplaysenddelaytimeafterconnect();
            f.Readcallconsoletype();
            f.ReadChunk();
            f.ReadPortrait();
            f.Readcolorr();
            f.Readcolorg();
            f.Readcolorb();
            f.ReadimageExtensions();
            f.Readatwelcome();
            f.Readatpending();
            f.Readatsuccess();
            f.Readatfail();
            f.Readatcancel();
            f.Readatqr();
            f.Readmqttdomain();
            f.Readmqttport();
            f.Readmqttusername();
            f.Readmqttpassword();
            f.Readmqtttopic();
            f.ReadWelcomeText();
            f.ReadCompanyName();
            f.ReadShopName();
            f.ReadAndroidApi();
            f.ReadwifijpgApi();
            f.ReadwifijpgApi1();
            f.Readparamsstr();
            f.ReadGrammar();
            // Replaced with an empty string so that SetDisplay and other readers never get null.
            if (f.displayType == null)
            {
                f.displayType = "";
            }
            wifijpgApi = f.wifijpgApi;
            wifijpgApi1 = f.wifijpgApi1;
            vpa = ReadSetting("vpa.txt", "");
            vpn = ReadSetting("vpn.txt", "");
            qrString = ReadSetting("qrstring.txt", "upi://pay?pa=payee@upi&pn=Payee&am=0&tr=0&cu=INR");
            // Sets up the wrapper but does not open the port; the screens open it when they send.
            ApplyPort(ReadSetting("comport.txt", "COM1"), ReadSetting("baudrate.txt", "115200"));
            serialTimer.Start();
        }

        /// <summary>
        /// Reads a setting file in the startup folder, creating it with the default when missing.
        /// </summary>
        public static string ReadSetting(string file, string defaultValue)
        {
            string path = Application.StartupPath + "//" + file;
            // Any IO error, whether reading or writing the default, is swallowed and the default
            // is returned. Content is trimmed, so a trailing newline in the file never reaches
            // callers.
            try
            {
                if (File.Exists(path))
                {
                    return File.ReadAllText(path).Trim();
                }
                File.WriteAllText(path, defaultValue);
            }
            catch
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// Sets up the serial wrapper that serialType selects; the screens open it when they send.
        /// </summary>
        public static void ApplyPort(string portName, string baudRate)
        {
            int baud;
            // Text that does not parse leaves baud at 0, which is passed on unchanged.
            int.TryParse(baudRate, out baud);
            // Only a serialType of 1 selects MySerialCore; every other value selects MySerial.
            if (Global.f.serialType != 1)
            {
                MySerial.GetSettings(portName, baud, false);
            }
            else
            {
                MySerialCore.GetSettings(portName, baud, false);
            }
        }

        // Mono never raises DataReceived, so the display's replies are read here while a port is
        // open.
        private void SerialTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Mono's read waits for data, so it runs only when bytes are waiting.
                if (Global.f.serialType != 1 ? MySerial.comSerial.IsOpen : MySerialCore.comSerial.IsOpen && MySerialCore.comSerial.BytesToRead > 0)
                {
                    // By operator precedence, the BytesToRead test belongs to the MySerialCore
                    // branch only, so with MySerial a read happens whenever the port is open. Text
                    // is appended to what is already held, and any error is swallowed so the next
                    // tick tries again.
                    Global.f.readserialdata += SendByte.readAll();
                }
            }
            catch
            {
            }
        }
    }
}
