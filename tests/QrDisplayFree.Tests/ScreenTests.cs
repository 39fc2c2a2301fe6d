using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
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
            int port = Ui.FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task<string> query = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.Close();
                return context.Request.Url.Query;
            });
            f.androidApi = "http://127.0.0.1:" + port + "/fail?";
            f.paramsstr = "order={orderid}&rrn={BANKRRN}";
            new DisPlayQR().ShowFail("7", " ORD4 ", "", "", "", "RRN4", false);
            Assert.True(query.Wait(10000));
            Assert.Equal("?order=ORD4&rrn=RRN4", query.Result);
            listener.Stop();
        }

        [Fact]
        public void AdsSendTheirCommandsOverTheSerialPort()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Process socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/app pty,raw,echo=0,link={dir}/dev");
            try
            {
                for (int i = 0; i < 50 && !File.Exists(dir + "/dev"); i++) Thread.Sleep(100);
                using (SerialPort device = new SerialPort(dir + "/dev", 115200))
                {
                    device.Open();
                    Ui.Use("serial").serialType = 1;
                    Transaction.ApplyPort(dir + "/app", "115200");
                    DisPlayQR display = new DisPlayQR();
                    display.StartAd();
                    display.StopAd();
                    Thread.Sleep(500);
                    Assert.Equal(Class.Data.d101 + Class.Data.d20, device.ReadExisting());
                    MySerialCore.comSerial.Close();
                }
            }
            finally
            {
                socat.Kill();
            }
        }
    }
}
