/*
 * A WinForms dialog that reads and sets a display's audio volume on a 1–21 scale. On load it
 * checks Global.f.playaudio, then asks for the current volume and positions the track bar from the
 * reply. Wifi display types are queried over HTTP with RestSharp, and QR display types go through
 * DisPlayQR. After that, the buttons, a mouse release on the bar or an arrow key release each call
 * SendVolume. SendVolume pushes the bar value, shows the reply in label1 and re-reads the volume
 * from that text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

using RestSharp;

using QrDisplayFree.Class;

namespace QrDisplayFree.Forms
{
    public class VolumeControl : Form
    {
        private const string AudioDisabledMessage = "AUDIO_DISABLED_MESSAGE";
        private const string WifiDisplayTypeA = "WIFI_DISPLAY_TYPE_A";
        private const string WifiDisplayTypeB = "WIFI_DISPLAY_TYPE_B";
        private const string WifiDisplayTypeC = "WIFI_DISPLAY_TYPE_C";
        private const string QrDisplayTypeA = "QR_DISPLAY_TYPE_A";
        private const string QrDisplayTypeB = "QR_DISPLAY_TYPE_B";
        /// <summary>
        /// Appended to Global.f.wifijpgApi1 to build request URLs; the set path is followed
        /// directly by the volume number.
        /// </summary>
        private const string VolumeGetPath = "VOLUME_GET_PATH";
        private const string VolumeSetPath = "VOLUME_SET_PATH";
        private const string VolumeLabelPrefix = "VOLUME_LABEL_PREFIX";
        private const string QrGetVolumeMarker = "QR_GET_VOLUME_MARKER";
        private const string QrGetVolumePrefix = "QR_GET_VOLUME_PREFIX";
        private const string WifiVolumeToken = "WIFI_VOLUME_TOKEN";
        private const string QrVolumeToken = "QR_VOLUME_TOKEN";
        private const string ButtonFontFamily = "BUTTON_FONT_FAMILY";
        private const string VolumeUpText = "VOLUME_UP_TEXT";
        private const string VolumeDownText = "VOLUME_DOWN_TEXT";

        private IContainer components;
        private TrackBar trackBar1;
        private Button button1;
        private Button button2;
        private Label label1;

        public VolumeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Compares Global.f.displayType lowercased and trimmed against the three wifi type names,
        /// so displayType must be non-null.
        /// </summary>
        private bool IsWifiDisplay()
        {
            return Global.f.displayType.ToLower().Trim() == WifiDisplayTypeA.ToLower().Trim()
                || Global.f.displayType.ToLower().Trim() == WifiDisplayTypeB.ToLower().Trim()
                || Global.f.displayType.ToLower().Trim() == WifiDisplayTypeC.ToLower().Trim();
        }

        /// <summary>
        /// Same comparison against the two QR type names; a type matching neither the wifi nor the
        /// QR names makes SendVolume and the load query do nothing.
        /// </summary>
        private bool IsQrDisplay()
        {
            return Global.f.displayType.ToLower().Trim() == QrDisplayTypeA.ToLower().Trim()
                || Global.f.displayType.ToLower().Trim() == QrDisplayTypeB.ToLower().Trim();
        }

        /// <summary>
        /// If the lowercased label text contains token, removes it and parses the rest into the
        /// bar. A non-numeric remainder, or a number outside the bar's 1–21 range, throws inside
        /// the try and is dropped, leaving the bar unchanged.
        /// </summary>
        private void ApplyReportedVolume(string token)
        {
            if (label1.Text.ToLower().Contains(token))
            {
                string value = label1.Text.ToString().ToLower().Replace(token, "").Trim();
                try
                {
                    trackBar1.Value = Convert.ToInt32(value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Example: with the bar at 7 on a wifi display, the URL is wifijpgApi1 + VolumeSetPath +
        /// "7", and the reply text replaces label1 before ApplyReportedVolume syncs the bar to it.
        /// </summary>
        private void SendVolume()
        {
            if (IsWifiDisplay())
            {
                try
                {
                    RestClient client = new RestClient(string.Concat(Global.f.wifijpgApi1, VolumeSetPath, trackBar1.Value.ToString()));
                    // Execute is synchronous, so the UI thread can block for up to these 10
                    // seconds.
                    client.Timeout = 10000;
                    RestRequest request = new RestRequest(Method.GET);
                    string content = client.Execute(request).Content;
                    label1.Text = content;
                    ApplyReportedVolume(WifiVolumeToken);
                }
                catch
                {
                }
            }
            else if (IsQrDisplay())
            {
                // This branch has no try of its own; the mouse and key handlers wrap SendVolume in
                // try, the button handlers do not.
                DisPlayQR display = new DisPlayQR();
                label1.Text = display.SetVolume(trackBar1.Value.ToString());
                ApplyReportedVolume(QrVolumeToken);
            }
        }

        private void VolumeControl_Load(object sender, EventArgs e)
        {
            // With audio off the form closes once its load is done, so the caller's Show still
            // finds it whole.
            if (!Global.f.playaudio)
            {
                MessageBox.Show(AudioDisabledMessage);
                BeginInvoke((Action)Close);
                return;
            }
            trackBar1.MouseWheel += new MouseEventHandler(TrackBar1_MouseWheel);
            // These bounds match the hardcoded 1 and 21 used by the wifi reply check and both
            // button handlers.
            trackBar1.Maximum = 21;
            trackBar1.Minimum = 1;
            trackBar1.TickFrequency = 1;
            try
            {
                if (IsWifiDisplay())
                {
                    try
                    {
                        RestClient client = new RestClient(string.Concat(Global.f.wifijpgApi1, VolumeGetPath));
                        client.Timeout = 10000;
                        RestRequest request = new RestRequest(Method.GET);
                        string content = client.Execute(request).Content;
                        // The reply must parse as an integer from 1 to 21: "15" sets the label to
                        // the prefix plus "15" and the bar to 15. A non-numeric reply throws, and
                        // the inner catch shows its message in label1.
                        if (Convert.ToInt32(content) >= 1 && Convert.ToInt32(content) <= 21)
                        {
                            label1.Text = string.Concat(VolumeLabelPrefix, content);
                            trackBar1.Value = Convert.ToInt32(content);
                            Thread.Sleep(500);
                        }
                    }
                    catch (Exception ex)
                    {
                        label1.Text = ex.Message;
                    }
                }
                else if (IsQrDisplay())
                {
                    DisPlayQR display = new DisPlayQR();
                    label1.Text = display.GetVolume();
                    if (label1.Text.ToLower().Contains(QrGetVolumeMarker))
                    {
                        // The text is tested for QrGetVolumeMarker but stripped of
                        // QrGetVolumePrefix, so only the remainder after the prefix must be a
                        // number.
                        string value = label1.Text.ToString().ToLower().Replace(QrGetVolumePrefix, "").Trim();
                        try
                        {
                            trackBar1.Value = Convert.ToInt32(value);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                label1.Text = ex.Message;
                MessageBox.Show(ex.Message);
            }
        }

        private void TrackBar1_MouseWheel(object sender, MouseEventArgs e)
        {
            // Marking the wheel event handled stops the bar's default wheel scrolling, so the
            // wheel cannot change the value.
            HandledMouseEventArgs handled = e as HandledMouseEventArgs;
            if (handled != null)
            {
                handled.Handled = true;
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Clamps at 1; pressing at 1 keeps the bar at 1 but still sends the value.
            trackBar1.Value = trackBar1.Value > 1 ? trackBar1.Value - 1 : 1;
            SendVolume();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Clamps at 21 and, like the down button, sends even when the value did not change.
            trackBar1.Value = trackBar1.Value < 21 ? trackBar1.Value + 1 : 21;
            SendVolume();
        }

        /// <summary>
        /// Sending on release rather than on every value change means a drag produces one request.
        /// </summary>
        private void trackBar1_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                SendVolume();
            }
            catch (Exception ex)
            {
                label1.Text = ex.Message;
            }
        }

        private void trackBar1_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Only arrow key releases send; other keys the bar responds to change the value
                // without a send.
                if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
                {
                    SendVolume();
                }
            }
            catch (Exception ex)
            {
                label1.Text = ex.Message;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// LargeChange of 1 makes a click on the bar's track move it by a single step, matching the
        /// buttons.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VolumeControl));
            trackBar1 = new TrackBar();
            button1 = new Button();
            button2 = new Button();
            label1 = new Label();
            ((ISupportInitialize)trackBar1).BeginInit();
            SuspendLayout();
            trackBar1.LargeChange = 1;
            trackBar1.Location = new Point(36, 24);
            trackBar1.Name = "trackBar1";
            trackBar1.Size = new Size(222, 45);
            trackBar1.TabIndex = 1;
            trackBar1.TickStyle = TickStyle.TopLeft;
            trackBar1.KeyUp += new KeyEventHandler(trackBar1_KeyUp);
            trackBar1.MouseUp += new MouseEventHandler(trackBar1_MouseUp);
            button1.Font = new Font(ButtonFontFamily, 14.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            button1.Location = new Point(264, 24);
            button1.Name = "button1";
            button1.Size = new Size(35, 30);
            button1.TabIndex = 2;
            button1.Text = VolumeUpText;
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            button2.Font = new Font(ButtonFontFamily, 14.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            button2.Location = new Point(3, 22);
            button2.Name = "button2";
            button2.Size = new Size(35, 30);
            button2.TabIndex = 0;
            button2.Text = VolumeDownText;
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            label1.Location = new Point(7, 69);
            label1.Name = "label1";
            label1.Size = new Size(511, 49);
            label1.TabIndex = 3;
            label1.Text = VolumeLabelPrefix;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(530, 125);
            Controls.Add(label1);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(trackBar1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "VolumeControl";
            Text = "VolumeControl";
            Load += new EventHandler(VolumeControl_Load);
            ((ISupportInitialize)trackBar1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
