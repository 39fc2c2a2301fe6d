/*
 * Exercises DisPlayQR against the shared main window that Ui starts, one display type at a time.
 * Each test picks a type with Ui.Use and points the shared settings on Global.f at a local fake
 * peer. It then calls a screen method and checks what arrived: the preview picture box, a fake
 * HTTP display, a one-client MQTT broker, or the far end of a socat serial pair. Global.f,
 * Transaction and MySerialCore are static and shared, so each test sets the fields it relies on
 * and restores the ones later tests need.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Web;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using QrDisplayFree.Forms;
using System.Threading;
using System.Threading.Tasks;
using QrDisplayFree.Class;
using Xunit;

namespace QrDisplayFree.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// The expected string combines vpa "shop@upi" and vpn "Shop" from Ui's static constructor
        /// with this call's amount 12.50 (am) and order ORD1 (tr).
        /// </summary>
        [Fact]
        public void QrPaymentStringKeepsEachKeyWithItsValue()
        {
            Ui.Use("none");
            // Clearing the picture box first makes the NotNull check prove that this call drew a
            // picture, not an earlier test.
            Ui.ClearPreview();
            string payment = new DisPlayQR().GenerateTransaction("12.50", "ORD1", "", "", "", false);
            Assert.Equal("upi://pay?pa=shop@upi&pn=Shop&am=12.50&tr=ORD1&cu=INR", payment);
            Assert.NotNull(Ui.Preview());
        }

        /// <summary>
        /// Each row pairs a screen with a display type; "Welcome" has no case of its own and
        /// reaches WelcomeString through the default branch.
        /// </summary>
        [Theory]
        [InlineData("Success", "backup")]
        [InlineData("Fail", "wificall")]
        [InlineData("Pending", "prn")]
        [InlineData("Welcome", "mucedisplay")]
        public void EachScreenDrawsItsPreview(string screen, string displayType)
        {
            Ui.Use(displayType);
            Ui.ClearPreview();
            DisPlayQR display = new DisPlayQR();
            switch (screen)
            {
                case "Success": display.ShowSuccess("7", "ORD2", "", "", "", "RRN2", false); break;
                case "Fail": display.ShowFail("7", "ORD2", "", "", "", "RRN2", false); break;
                case "Pending": display.ShowPending("7", "ORD2", "", "", "", "RRN2", false); break;
                default: display.WelcomeString(false); break;
            }
            Assert.NotNull(Ui.Preview());
        }

        [Fact]
        public void SuccessIsPublishedToTheMqttTopic()
        {
            // The broker is listening before the screen runs; published() waits up to 10 s and
            // returns null on timeout, which fails StartsWith.
            Func<string> published = Ui.UseMqtt("mqtt");
            new DisPlayQR().ShowSuccess("7", "ORD3", "", "", "", "RRN3", false);
            string message = published();
            // The broker reports "topic payload", so the payload must open with ref1 as the order
            // id and ref2 as the bank RRN.
            Assert.StartsWith("counter/1 {\"ref1\": \"ORD3\",\"ref2\": \"RRN3\"", message);
            // \D* accepts any non-digit text before 7, so the test does not fix how the amount is
            // prefixed.
            Assert.Matches("\"amount\": \"\\D*7\"", message);
        }

        [Fact]
        public void FailIsPublishedToTheMqttTopicAsFailed()
        {
            // The "mqtttopic" type is expected to publish a different shape from the "mqtt" type:
            // a failed record keyed by reference.
            Func<string> published = Ui.UseMqtt("mqtttopic");
            new DisPlayQR().ShowFail("7", "ORD9", "", "", "", "RRN9", false);
            Assert.StartsWith("counter/1 {\"type\":\"failed\",\"reference\":\"ORD9\"", published());
        }

        [Fact]
        public void WifiSuccessUploadsAPictureFromTheAdFolder()
        {
            MainModule f = Ui.Use("wifi");
            var requests = Ui.HttpDisplay("OK", out string url);
            // Points the picture upload at the fake display, which answers "OK" to every request.
            f.wifijpgApi1 = url;
            new DisPlayQR().ShowSuccess("7", "ORD5", "", "", "", "RRN5", false);
            Assert.True(requests.TryTake(out string request, 10000));
            // PathAndQuery must be exactly "/upload.php", so the upload carries no query string.
            Assert.Equal("/upload.php", request);
        }

        [Fact]
        public void HttpsApiCallsDoNotEnableSsl3()
        {
            MainModule f = Ui.Use("androidapi");
            // Only Tls12 is set before the call, so the flags found afterwards must have been
            // written by the call. Nothing listens on the FreePort port once its listener stops,
            // so only the protocol setting is checked.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            f.androidApi = "https://127.0.0.1:" + Ui.FreePort() + "/fail?";
            new DisPlayQR().ShowFail("7", "ORD4", "", "", "", "RRN4", false);
            Assert.Equal(SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);
        }

        [Fact]
        public void QrCallsTheApiWithTheQrAndTheAmount()
        {
            MainModule f = Ui.Use("callapi");
            var requests = Ui.HttpDisplay("OK", out string url);
            f.androidApi = url + "pay?";
            string payment = new DisPlayQR().GenerateTransaction("9", "ORD7", "", "", "", false);
            Assert.True(requests.TryTake(out string request, 10000));
            Assert.StartsWith("/pay?method=p2pqrPay&qr=", request);
            // Substring(5) drops "/pay?", and the decoded qr value must equal the string
            // GenerateTransaction returned.
            Assert.Equal(payment, HttpUtility.ParseQueryString(request.Substring(5))["qr"]);
            Assert.Contains("&amount=9&", request);
        }

        [Fact]
        public void PendingCallsTheAndroidApiWithTheAmountAndBankReference()
        {
            MainModule f = Ui.Use("android_api_v1");
            var requests = Ui.HttpDisplay("OK", out string url);
            f.androidApi = url + "pending?";
            new DisPlayQR().ShowPending("7", "ORD8", "", "", "", "RRN8", false);
            Assert.True(requests.TryTake(out string request, 10000));
            // After unescaping and splitting on '&', field 0 holds the path plus order id, field 2
            // the amount and field 3 the RRN; field 1 is not checked.
            string[] fields = Uri.UnescapeDataString(request).Split('&');
            Assert.Equal("/pending?ORD8", fields[0]);
            Assert.Matches("^\\D*7$", fields[2]);
            Assert.Equal("RRN8", fields[3]);
        }

        [Fact]
        public void FailCallsTheAndroidApiWithTheFilledTemplate()
        {
            MainModule f = Ui.Use("androidapi");
            var requests = Ui.HttpDisplay("OK", out string url);
            f.androidApi = url + "fail?";
            // The template's {orderid} and {BANKRRN} are filled in, and " ORD4 " is passed padded
            // so the expected "ORD4" shows the order id is trimmed.
            f.paramsstr = "order={orderid}&rrn={BANKRRN}";
            new DisPlayQR().ShowFail("7", " ORD4 ", "", "", "", "RRN4", false);
            Assert.True(requests.TryTake(out string request, 10000));
            Assert.Equal("/fail?order=ORD4&rrn=RRN4", request);
        }

        [Fact]
        public void AdsSendTheirCommandsOverTheSerialPort()
        {
            Ui.Use("serial");
            // SerialPair routes the program's serial port to one pty and exposes the other as
            // Device; Dispose closes both.
            using (var pair = new Ui.SerialPair())
            {
                DisPlayQR display = new DisPlayQR();
                display.StartAd();
                display.StopAd();
                // StartAd then StopAd must put d101 followed by d20 on the wire with nothing
                // between, so exactly their combined length is read.
                string sent = Class.Data.d101 + Class.Data.d20;
                Assert.Equal(sent, Encoding.ASCII.GetString(pair.Read(sent.Length)));
            }
        }

        [Fact]
        public void SerialQrIsSentAfterTheDisplayAnswersItsHeader()
        {
            // A zero post-connect delay keeps the send from waiting before the header goes out.
            Ui.Use("serial").usbdisplaysenddelaytimeafterconnect = 0;
            using (var pair = new Ui.SerialPair())
            {
                // Plays the device: read the header up to "<###>", acknowledge with "#####", read
                // the byte count written after "<@>", then acknowledge with "$$$$$". A header
                // ending "<@>1234" makes it read 1234 bytes.
                Task<byte[]> display = Task.Run(() =>
                {
                    string header = pair.Device.ReadTo("<###>");
                    pair.Device.Write("#####");
                    byte[] image = pair.Read(int.Parse(header.Substring(header.IndexOf("<@>") + 3)));
                    pair.Device.Write("$$$$$");
                    return image;
                });
                new DisPlayQR().GenerateTransaction("9", "ORD5", "", "", "", false);
                Assert.True(display.Wait(15000));
                // 0xFF 0xD8 is the JPEG start-of-image marker.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, display.Result.Take(2));
            }
        }

        [Fact]
        public void SmartphoneSuccessIsShrunkAsJpegToTheSizeCap()
        {
            MainModule f = Ui.Use("smartphone");
            // An imagesize of 5 corresponds to the 5 * 1024 byte upper bound asserted below.
            f.imagesize = 5;
            using (var pair = new Ui.SerialPair())
            {
                Task<byte[]> display = Task.Run(() =>
                {
                    // The device's header is one line carrying the byte count after its first
                    // comma; the device answers "downloaded".
                    string header = pair.Device.ReadLine();
                    pair.Device.Write("downloaded");
                    return pair.Read(int.Parse(header.Substring(header.IndexOf(',') + 1).Trim()));
                });
                new DisPlayQR().ShowSuccess("7", "ORD10", "", "", "", "RRN10", false);
                // Reset right after the call returns so no later test inherits the 5 KB cap.
                f.imagesize = 0;
                Assert.True(display.Wait(15000));
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, display.Result.Take(2));
                Assert.InRange(display.Result.Length, 1, 5 * 1024);
            }
        }

        [Fact]
        public void ChecksRefuseMissingSettingsWithoutAMessage()
        {
            Ui.Use("serial").serialType = 1;
            DisPlayQR display = new DisPlayQR();
            // "1" passes as an amount and "one" does not.
            Assert.True(display.checkVpa(false, "1"));
            Assert.False(display.checkVpa(false, "one"));
            // A blank VPA fails the check; the VPA is restored before the port check because other
            // tests expect "shop@upi".
            Transaction.vpa = " ";
            Assert.False(display.checkVpa(false, "1"));
            Transaction.vpa = "shop@upi";
            // A blank port name must make checkPort return false.
            Transaction.ApplyPort(" ", "115200");
            Assert.False(display.checkPort(false));
        }

        [Fact]
        public void ConsoleTypesHandTheFrameToTheConsoleSender()
        {
            Ui.Use("012");
            using (var pair = new Ui.SerialPair())
            {
                new DisPlayQR().GenerateTransaction("9", "ORD6", "", "", "", false);
                // The frame the program wrote to QR_Output.bin in the startup folder must match,
                // byte for byte, what reached the serial pair.
                byte[] frame = File.ReadAllBytes(Path.Combine(Application.StartupPath, "QR_Output.bin"));
                Assert.Equal(frame, pair.Read(frame.Length));
            }
        }

        [Fact]
        public void VolumeFormReadsAndSetsTheLevelOnTheHttpDisplay()
        {
            MainModule f = Ui.Use("WIFI_DISPLAY_TYPE_A");
            // The fake display answers "7" to every request, including the volume read.
            var requests = Ui.HttpDisplay("7", out string url);
            f.wifijpgApi1 = url;
            f.playaudio = true;
            // Forms belong to the UI thread, so the form is shown, clicked and read there through
            // OnUi.
            int level = Ui.OnUi(() =>
            {
                ShowVolumeControl.Show(true);
                VolumeControl form = Application.OpenForms.OfType<VolumeControl>().Single();
                // Calls the private click handler by reflection; the assertions expect the level
                // to go from the reported 7 to 8.
                typeof(VolumeControl).GetMethod("button1_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                form.Close();
                return ((TrackBar)typeof(VolumeControl).GetField("trackBar1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Value;
            });
            Assert.Equal(8, level);
            // The first request reads the volume and the second sets it to the new level.
            Assert.Equal(new[] { "/VOLUME_GET_PATH", "/VOLUME_SET_PATH8" }, requests.Take(2));
        }

        [Fact]
        public void VolumeFormWithAudioOffClosesAfterItsMessage()
        {
            Ui.Use("WIFI_DISPLAY_TYPE_A").playaudio = false;
            bool closed = Ui.OnUi(() =>
            {
                // Every 200 ms the timer closes any modal form, so a message raised while the form
                // opens cannot block the UI thread.
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList().ForEach(form => form.Close());
                timer.Start();
                VolumeControl volume = new VolumeControl();
                volume.Show();
                // Pumps pending messages so the timer ticks and any close the form requested can
                // complete.
                for (int i = 0; i < 5; i++)
                {
                    Application.DoEvents();
                }
                timer.Dispose();
                // True only if no VolumeControl is left open.
                return !Application.OpenForms.OfType<VolumeControl>().Any();
            });
            Assert.True(closed);
        }

        [Fact]
        public void DisplaySetupSavesTheTypeAndAppliesThePort()
        {
            Ui.Use("none").serialType = 1;
            Ui.OnUi(() =>
            {
                using (SetDisplay form = new SetDisplay())
                {
                    // The private combo boxes get their text by reflection before the private
                    // Save_Click handler runs.
                    foreach (var (field, value) in new[] { ("displayType", "mqtt"), ("portName", "/dev/ttyQR9"), ("baudRate", "9600") })
                    {
                        ((ComboBox)typeof(SetDisplay).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text = value;
                    }
                    typeof(SetDisplay).GetMethod("Save_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                }
                return 0;
            });
            // The saved type must reach Global.f and the port settings must reach MySerialCore.
            Assert.Equal("mqtt", Global.f.displayType);
            Assert.Equal("/dev/ttyQR9", MySerialCore.portName);
            Assert.Equal(9600, MySerialCore.baudRate);
        }
    }
}
