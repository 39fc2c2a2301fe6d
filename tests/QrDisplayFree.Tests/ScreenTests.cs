using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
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
        [Fact]
        public void QrPaymentStringKeepsEachKeyWithItsValue()
        {
            Ui.Use("none");
            Ui.ClearPreview();
            string payment = new DisPlayQR().GenerateTransaction("12.50", "ORD1", "", "", "", false);
            Assert.Equal("upi://pay?pa=shop@upi&pn=Shop&am=12.50&tr=ORD1&cu=INR", payment);
            Assert.NotNull(Ui.Preview());
        }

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
            MainModule f = Ui.Use("mqtt");
            int port = Ui.FreePort();
            Func<string> published = Ui.MqttBroker(port);
            f.mqttdomain = "127.0.0.1";
            f.mqttport = port.ToString();
            f.mqtttopic = "counter/1";
            f.mqttClient = null;
            new DisPlayQR().ShowSuccess("7", "ORD3", "", "", "", "RRN3", false);
            string message = published();
            Assert.StartsWith("counter/1 {\"ref1\": \"ORD3\"", message);
            Assert.Contains("\"amount\": \"RRN3\"", message);
        }

        [Fact]
        public void FailCallsTheAndroidApiWithTheFilledTemplate()
        {
            MainModule f = Ui.Use("androidapi");
            var requests = Ui.HttpDisplay("OK", out string url);
            f.androidApi = url + "fail?";
            f.paramsstr = "order={orderid}&rrn={BANKRRN}";
            new DisPlayQR().ShowFail("7", " ORD4 ", "", "", "", "RRN4", false);
            Assert.True(requests.TryTake(out string request, 10000));
            Assert.Equal("/fail?order=ORD4&rrn=RRN4", request);
        }

        [Fact]
        public void AdsSendTheirCommandsOverTheSerialPort()
        {
            Ui.Use("serial");
            using (var pair = new Ui.SerialPair())
            {
                DisPlayQR display = new DisPlayQR();
                display.StartAd();
                display.StopAd();
                string sent = Class.Data.d101 + Class.Data.d20;
                Assert.Equal(sent, Encoding.ASCII.GetString(pair.Read(sent.Length)));
            }
        }

        [Fact]
        public void SerialQrIsSentAfterTheDisplayAnswersItsHeader()
        {
            Ui.Use("serial").usbdisplaysenddelaytimeafterconnect = 0;
            using (var pair = new Ui.SerialPair())
            {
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
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, display.Result.Take(2));
            }
        }

        [Fact]
        public void ConsoleTypesHandTheFrameToTheConsoleSender()
        {
            Ui.Use("012");
            using (var pair = new Ui.SerialPair())
            {
                new DisPlayQR().GenerateTransaction("9", "ORD6", "", "", "", false);
                byte[] frame = File.ReadAllBytes(Path.Combine(Application.StartupPath, "QR_Output.bin"));
                Assert.Equal(frame, pair.Read(frame.Length));
            }
        }

        [Fact]
        public void VolumeFormReadsAndSetsTheLevelOnTheHttpDisplay()
        {
            MainModule f = Ui.Use("WIFI_DISPLAY_TYPE_A");
            var requests = Ui.HttpDisplay("7", out string url);
            f.wifijpgApi1 = url;
            f.playaudio = true;
            int level = Ui.OnUi(() =>
            {
                ShowVolumeControl.Show(true);
                VolumeControl form = Application.OpenForms.OfType<VolumeControl>().Single();
                typeof(VolumeControl).GetMethod("button1_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                form.Close();
                return ((TrackBar)typeof(VolumeControl).GetField("trackBar1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Value;
            });
            Assert.Equal(8, level);
            Assert.Equal(new[] { "/VOLUME_GET_PATH", "/VOLUME_SET_PATH8" }, requests.Take(2));
        }

        [Fact]
        public void DisplaySetupSavesTheTypeAndAppliesThePort()
        {
            Ui.Use("none").serialType = 1;
            Ui.OnUi(() =>
            {
                using (SetDisplay form = new SetDisplay())
                {
                    foreach (var (field, value) in new[] { ("displayType", "mqtt"), ("portName", "/dev/ttyQR9"), ("baudRate", "9600") })
                    {
                        ((ComboBox)typeof(SetDisplay).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text = value;
                    }
                    typeof(SetDisplay).GetMethod("Save_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                }
                return 0;
            });
            Assert.Equal("mqtt", Global.f.displayType);
            Assert.Equal("/dev/ttyQR9", MySerialCore.portName);
            Assert.Equal(9600, MySerialCore.baudRate);
        }
    }
}
