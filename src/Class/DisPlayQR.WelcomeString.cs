/*
 * Pushes a welcome screen to the customer display named by Global.f.displayType, which is trimmed
 * and lower-cased before every comparison. Types other than android, wifi and wifihttp scale
 * welcome-bg.jpg to 320x480 (240x320 for audio) and preview it in the main form's pictureBox1.
 * They then send it as JPEG over HTTP or a serial handshake, as ToBmp16 or RGB565 bytes, as a text
 * command, through a console call on a file, as a REST call, or as an MQTT message carrying the
 * welcome text. The android, wifi and wifihttp types pick a random picture from the barcode
 * folder, scale it to 800x480 or 480x800, shrink the JPEG toward the configured size and upload it
 * or send it over serial. The whole method holds the lockscreen lock, so overlapping calls run one
 * after another, and the serial handshakes clear readserialdata and then poll it for a reply
 * written elsewhere.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace QrDisplayFree.Class {
    public partial class DisPlayQR {
        // 2025-01-19 prevent threading slow downs, use lock
        public void WelcomeString(bool showMsg, bool setMode = false, bool isPortrait = false) {

            // Every path, including the early return and any exception, leaves this block and so
            // releases the lock; a second caller waits here until the first push has finished.
            lock (QrDisplayFree.Global.f.lockscreen) {
                // These four locals start null and are only disposed in the finally block if they
                // were set.
                System.Drawing.Image motifQR = null;
                System.Drawing.Image qrOverlay = null;
                System.Drawing.Image newimg = null;
                System.Drawing.Graphics grD = null;

                try {
                    // An empty or whitespace-only type stops the method after telling the user and
                    // showing the SetDisplay dialog modally; nothing is sent and the finally block
                    // still runs. A null displayType throws at Trim and ends in the outer catch.
                    if (QrDisplayFree.Global.f.displayType.Trim().ToLower() == "") {
                        System.Windows.Forms.MessageBox.Show("Please set display type");
                        QrDisplayFree.Forms.SetDisplay sd = new QrDisplayFree.Forms.SetDisplay();
                        sd.ShowDialog();
                        return;
                    } else if (QrDisplayFree.Global.f.displayType.Trim().ToLower() != "android" && QrDisplayFree.Global.f.displayType.Trim().ToLower() != "wifi" && QrDisplayFree.Global.f.displayType.Trim().ToLower() != "wifihttp") {
                        try {
                            // Invoke runs the assignment on the UI thread and blocks until it has
                            // run. Any failure, such as a form whose handle does not exist yet, is
                            // swallowed so the push goes on without a preview.
                            QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                QrDisplayFree.Global.mainform.pictureBox1.Image = null;
                            }));
                        } catch { }

                        // audio takes the smaller 240x320 path at the end of this branch; every
                        // other type here works from a 320x480 image.
                        if (QrDisplayFree.Global.f.displayType.Trim().ToLower() != "audio") {
                            // A missing or unreadable welcome-bg.jpg makes FromFile throw, which
                            // lands in the outer catch and shows or logs the error.
                            Bitmap img = (Bitmap)Bitmap.FromFile(Transaction.resource_folder + "\\welcome-bg.jpg");

                            // resized becomes the preview and, for wifijpg and wifijpg2, the JPEG
                            // source. resized2 is a second, independent scaled copy that the
                            // ToBmp16 and console paths read.
                            var resized = new Bitmap(img, new Size(320, 480));

                            Bitmap resized2 = new Bitmap(img, new Size(320, 480));
                            // Both scaled copies are new bitmaps, so the source can be disposed
                            // here, which also releases the file handle that FromFile keeps open
                            // on the picture.
                            img.Dispose();

                            try {
                                // The picture box now holds resized, yet the wifijpg branches
                                // below still save the same bitmap to JPEG on this thread.
                                QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                    QrDisplayFree.Global.mainform.pictureBox1.Image = resized;
                                }));
                            } catch { }

                            // mucedisplay ends after the preview: none of the sending branches
                            // below run for it.
                            if (QrDisplayFree.Global.f.displayType.Trim().ToLower() != "mucedisplay") {
                                // wifijpg sends the JPEG to an HTTP endpoint instead of a serial
                                // port.
                                if (QrDisplayFree.Global.f.displayType.Trim().ToLower() == "wifijpg") {
                                    byte[] resized2_array = null;

                                    // The first encoding uses the default JPEG settings and is
                                    // kept as it is when no size limit is set or the result
                                    // already fits.
                                    using (MemoryStream memoryStream = new MemoryStream()) {
                                        resized.Save(memoryStream, ImageFormat.Jpeg);
                                        resized2_array = memoryStream.ToArray();
                                    }

                                    // imagesize is a limit in kilobytes. Zero or less turns the
                                    // shrinking off. For example, imagesize 40 gives a limit of
                                    // 40960 bytes.
                                    if (QrDisplayFree.Global.f.imagesize > 0) {
                                        int size = QrDisplayFree.Global.f.imagesize * 1024;
                                        int qr = 100;
                                        // The loop is entered only when the first encoding is too
                                        // big. It re-encodes at quality 100, 95, 90 and so on,
                                        // keeps the newest bytes and stops at the first result at
                                        // or under the limit. If the quality-5 result is still too
                                        // big, the loop also ends after that attempt, the
                                        // twentieth, and those bytes are used.
                                        if (resized2_array.Length > size) {
                                            do {
                                                using (MemoryStream memoryStream = new MemoryStream()) {
                                                    // The JPEG codec is found by its MIME type and
                                                    // passed to Save together with the quality
                                                    // parameter.
                                                    ImageCodecInfo jpegInfo =
                                                    ImageCodecInfo.GetImageDecoders().FirstOrDefault(info =>
                                                    info.MimeType == "image/jpeg");

                                                    // A single encoder parameter carries the current
                                                    // quality step qr.
                                                    var qrParams = new EncoderParameters(1);
                                                    qrParams.Param[0] = new EncoderParameter(
                                                        System.Drawing.Imaging
                                                         .Encoder.Quality, qr);

                                                    resized.Save(memoryStream, jpegInfo, qrParams);
                                                    resized2_array = memoryStream.ToArray();
                                                }

                                                // qr is lowered before the size test. After the
                                                // quality-5 pass it reads 0, so the while condition
                                                // ends the loop even when the bytes are still over
                                                // the limit.
                                                qr = qr - 5;

                                                if (resized2_array.Length <= size) {
                                                    break;
                                                }

                                            } while (qr > 0);
                                        }
                                    }

                                    // Shows the final byte count in kilobytes rounded to two
                                    // places; for example 45120 bytes reads Image size : 44.06 KB.
                                    try {
                                        QrDisplayFree.Global.mainform.label31.Invoke(new Action(() => {
                                            QrDisplayFree.Global.mainform.label31.Text = "Image size : " + Math.Round(((double)resized2_array.Length / 1024), 2) + " KB";
                                        }));
                                    } catch { }

                                    // The upload goes to wifijpgApi followed by /qdisplay/upload
                                    // with a 10 second timeout. Execute's response is not
                                    // inspected, so the method carries on whether or not the
                                    // device accepted the picture.
                                    RestSharp.RestClient restcl = new RestSharp.RestClient(QrDisplayFree.Global.f.wifijpgApi + "/qdisplay/upload");
                                    restcl.Timeout = 10000;
                                    RestSharp.RestRequest restre = new RestSharp.RestRequest(RestSharp.Method.POST);

                                    // The JPEG travels as a multipart file field named qdisplay,
                                    // with a file name made from the current tick count.
                                    restre.AlwaysMultipartFormData = true;
                                    restre.AddFile("qdisplay", resized2_array, DateTime.Now.Ticks + ".jpg", "image/jpeg");
                                    restcl.Execute(restre);

                                    // Play audio
                                    try {
                                        // When playaudio is set, a separate GET to /qdisplay/audio
                                        // on the same base follows the upload. Its failures are
                                        // swallowed by the surrounding catch.
                                        if (QrDisplayFree.Global.f.playaudio) {
                                            RestSharp.RestClient restcla = new RestSharp.RestClient(QrDisplayFree.Global.f.wifijpgApi + "/qdisplay/audio");
                                            restcla.Timeout = 10000;
                                            RestSharp.RestRequest restrea = new RestSharp.RestRequest(RestSharp.Method.GET);
                                            restcla.Execute(restrea);
                                        }
                                    } catch { }
                                } else if (QrDisplayFree.Global.f.displayType.Trim().ToLower() == "wifijpg2") {
                                    // wifijpg2 sends the same kind of JPEG over the serial link,
                                    // using a header, acknowledgement and body handshake.
                                    byte[] resized2_array = null;

                                    using (MemoryStream memoryStream = new MemoryStream()) {
                                        resized.Save(memoryStream, ImageFormat.Jpeg);
                                        resized2_array = memoryStream.ToArray();
                                    }

                                    // The port is opened before the size loop, so the re-encoding
                                    // time passes with the port already open.
                                    Open(showMsg);

                                    // Same shrinking rule as the wifijpg branch: the limit is
                                    // imagesize kilobytes, quality falls from 100 in steps of 5,
                                    // and the loop stops at the first result that fits or after
                                    // quality 5.
                                    if (QrDisplayFree.Global.f.imagesize > 0) {
                                        int size = QrDisplayFree.Global.f.imagesize * 1024;
                                        int qr = 100;
                                        if (resized2_array.Length > size) {
                                            do {
                                                using (MemoryStream memoryStream = new MemoryStream()) {
                                                    ImageCodecInfo jpegInfo =
                                                    ImageCodecInfo.GetImageDecoders().FirstOrDefault(info =>
                                                    info.MimeType == "image/jpeg");

                                                    var qrParams = new EncoderParameters(1);
                                                    qrParams.Param[0] = new EncoderParameter(
                                                        System.Drawing.Imaging
                                                         .Encoder.Quality, qr);

                                                    resized.Save(memoryStream, jpegInfo, qrParams);
                                                    resized2_array = memoryStream.ToArray();
                                                }

                                                qr = qr - 5;

                                                if (resized2_array.Length <= size) {
                                                    break;
                                                }

                                            } while (qr > 0);
                                        }
                                    }

                                    // The label shows the size that will actually be sent over the
                                    // serial link.
                                    try {
                                        QrDisplayFree.Global.mainform.label31.Invoke(new Action(() => {
                                            QrDisplayFree.Global.mainform.label31.Text = "Image size : " + Math.Round(((double)(resized2_array.Length) / 1024), 2) + " KB";
                                        }));
                                    } catch { }

                                    // Clearing the shared reply field first means the poll below
                                    // only sees text written after the header. The header reads
                                    // Data_jpg(T,L), with T the current tick count and L the byte
                                    // count, for example Data_jpg(T,45120), for a 45120-byte
                                    // image.
                                    QrDisplayFree.Global.f.readserialdata = "";
                                    SendByte.WriteWithoutNewLine("Data_jpg(" + DateTime.Now.Ticks.ToString() + "," + resized2_array.Length.ToString() + "),");

                                    // The poll checks every 10 ms for at most 500 rounds, so it
                                    // gives up after roughly five seconds plus the time spent
                                    // reading. Any non-empty reply is remembered in headerReply,
                                    // even if it holds neither word.
                                    bool trs1 = true;
                                    int loopr = 0;
                                    string headerReply = "";
                                    while (trs1) {
                                        if (loopr >= 500) {
                                            break;
                                        }
                                        // Matching is a substring test on the lower-cased, trimmed
                                        // reply, so OK, ok with line endings or a longer line
                                        // containing startdata all count. A match is normalised to
                                        // startdata so the test after the loop passes.
                                        try {
                                            string xp = QrDisplayFree.Global.f.readserialdata;
                                            if (!string.IsNullOrWhiteSpace(xp)) {
                                                headerReply = xp;
                                                if (xp.ToLower().ToString().Trim().Contains("ok") || xp.ToLower().ToString().Trim().Contains("startdata")) {
                                                    headerReply = "startdata";
                                                    break;
                                                }
                                            }
                                        } catch (ObjectDisposedException) { } catch { }
                                        System.Threading.Thread.Sleep(10);
                                        loopr++;
                                    }

                                    // The body is only sent after a real acknowledgement. On
                                    // timeout, headerReply is either empty or the last reply that
                                    // held neither word, so the image is skipped without an error.
                                    if (headerReply.ToLower().ToString().Trim() == "ok" || headerReply.ToLower().ToString().Trim() == "startdata") {
                                        // Any exception during the body, the end wait or the audio
                                        // command is swallowed here, so a failed transfer never
                                        // reaches the outer catch.
                                        try {
                                            // The field is cleared again so the end wait below
                                            // cannot mistake the earlier startdata reply for the
                                            // end of the transfer.
                                            QrDisplayFree.Global.f.readserialdata = "";
                                            // The whole JPEG is handed to WriteWithChunk in one
                                            // call, and the end wait starts once that call
                                            // returns.
                                            SendByte.WriteWithChunk(resized2_array);

                                            try {
                                                // The end wait uses the same 500 rounds of 10 ms and
                                                // accepts a reply containing ok or endgetdata.
                                                // Nothing depends on which way it ends, so the steps
                                                // after it run either way.
                                                bool trs2 = true;
                                                int loopr2 = 0;
                                                while (trs2) {
                                                    if (loopr2 >= 500) {
                                                        break;
                                                    }
                                                    try {
                                                        string xp = QrDisplayFree.Global.f.readserialdata;
                                                        if (!string.IsNullOrWhiteSpace(xp)) {
                                                            if (xp.ToLower().ToString().Trim().Contains("ok") || xp.ToLower().ToString().Trim().Contains("endgetdata")) {
                                                                break;
                                                            }
                                                        }
                                                    } catch (ObjectDisposedException) { } catch { }
                                                    System.Threading.Thread.Sleep(10);
                                                    loopr2++;
                                                }
                                            } catch { }

                                            // Play Audio
                                            try {
                                                // Data_audio() follows the body whenever playaudio
                                                // is set, after the end wait has finished or timed
                                                // out.
                                                if (QrDisplayFree.Global.f.playaudio) {
                                                    SendByte.WriteWithoutNewLine("Data_audio()");
                                                }
                                            } catch { }
                                        } catch { }
                                    }
                                } else if (QrDisplayFree.Global.f.displayType.Trim().ToLower() == "datexsign" || QrDisplayFree.Global.f.displayType.Trim().ToLower() == "datexsignopenvideo") {
                                    // Both datexsign types make a single GET request that carries
                                    // the welcome text in the URL; no image is sent.
                                    try {
                                        // androidApi is the base URL. If it is empty or only
                                        // whitespace, the user is asked for it, and only when
                                        // showMsg is true.
                                        string restUrl = QrDisplayFree.Global.f.androidApi;
                                        if (restUrl.ToString().Trim().ToLower() != "") {
                                            // A URL containing https, in any letter case, switches
                                            // the process-wide ServicePointManager protocols to
                                            // TLS 1.0, 1.1 and 1.2. The setting stays in force for
                                            // every later request in the process.
                                            if (restUrl.ToString().ToLower().Contains("https"))
                                                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                                            // The URL suffix starts as the placeholder alone. The
                                            // pattern then removes CRLF, CR and LF sequences, and
                                            // the braces in the {wlcm} pattern are taken literally
                                            // because they do not form a quantifier.
                                            string Url = "{wlcm}";
                                            Url = System.Text.RegularExpressions.Regex.Replace(Url, @"\r\n?|\n", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                                            try {
                                                // The welcome text is URL-encoded before it is put in
                                                // as the replacement, so no "$" is left to be read as
                                                // a substitution token. If welcomeText is null, Trim
                                                // throws and the placeholder is replaced with an
                                                // empty string instead.
                                                Url = System.Text.RegularExpressions.Regex.Replace(Url, @"{wlcm}", Uri.EscapeDataString(QrDisplayFree.Global.f.welcomeText.Trim()), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                            } catch {
                                                Url = System.Text.RegularExpressions.Regex.Replace(Url, @"{wlcm}", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                            }

                                            // The encoded text is appended to the base URL.
                                            RestSharp.RestClient cl = new RestSharp.RestClient(restUrl + Url);
                                            // The request URL is the base followed directly by the
                                            // encoded text, with nothing added between them. For
                                            // example, the text Hi there is appended as
                                            // Hi%20there. The call has a 30 second timeout.
                                            cl.Timeout = 30000;
                                            RestSharp.RestRequest re = new RestSharp.RestRequest(RestSharp.Method.GET);
                                            // Execute returns a response object; the outcome is
                                            // only written to the log and never checked.
                                            RestSharp.IRestResponse reply = cl.Execute(re);
                                            string replyy = reply.Content;
                                            try {
                                                // The log text is the response body, a line break,
                                                // then the error message and the exception joined by
                                                // a dash. When the call succeeds, those last two
                                                // parts are usually empty, so little more than the
                                                // dash remains.
                                                replyy = replyy + Environment.NewLine + reply.ErrorMessage + "-" + reply.ErrorException;
                                            } catch { }

                                            try {
                                                // The entry is preceded by a line holding the
                                                // current time, and any failure to write it is
                                                // ignored.
                                                Writer.Write(Environment.NewLine + DateTime.Now + Environment.NewLine + replyy);
                                            } catch { }
                                        } else {
                                            // With showMsg false, an empty base URL leaves this
                                            // branch with no message and no request.
                                            if (showMsg) {
                                                System.Windows.Forms.MessageBox.Show("Please key In REST API URL and try again");
                                            }
                                        }
                                    } catch (Exception ex) {
                                        // Errors in this branch stop here instead of at the outer
                                        // catch, with the same message box rule and the same log
                                        // wording.
                                        if (showMsg) {
                                            System.Windows.Forms.MessageBox.Show(ex.Message);
                                        }
                                        try {
                                            Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "save welcome File execption  " + ex.Message.ToString() + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.StackTrace.ToString());
                                        } catch { }
                                    }
                                } else if (QrDisplayFree.Global.f.displayType.Trim().ToLower() == "mqtt" || QrDisplayFree.Global.f.displayType.Trim().ToLower() == "mqttpower") {
                                    // The MQTT client is created on first use and kept in
                                    // Global.f.mqttClient, so later calls reuse it. The broker
                                    // name is resolved by DNS and its first address is used; a
                                    // name that does not resolve throws into the outer catch. Each
                                    // connection uses a fresh GUID as client id, together with the
                                    // stored user name and password.
                                    if (QrDisplayFree.Global.f.mqttClient == null) {
                                        QrDisplayFree.Global.f.mqttClient = new uPLibrary.Networking.M2Mqtt.MqttClient(System.Net.Dns.GetHostAddresses(QrDisplayFree.Global.f.mqttdomain)[0], Convert.ToInt32(QrDisplayFree.Global.f.mqttport), false, null, null, uPLibrary.Networking.M2Mqtt.MqttSslProtocols.TLSv1_2);
                                        QrDisplayFree.Global.f.mqttClient.Connect(Guid.NewGuid().ToString(), QrDisplayFree.Global.f.mqttusername, QrDisplayFree.Global.f.mqttpassword);
                                    }

                                    // A kept client that is no longer connected is replaced by a
                                    // newly built and connected one instead of being reconnected;
                                    // the old instance is overwritten in Global.f.mqttClient.
                                    if (!QrDisplayFree.Global.f.mqttClient.IsConnected) {
                                        QrDisplayFree.Global.f.mqttClient = new uPLibrary.Networking.M2Mqtt.MqttClient(System.Net.Dns.GetHostAddresses(QrDisplayFree.Global.f.mqttdomain)[0], Convert.ToInt32(QrDisplayFree.Global.f.mqttport), false, null, null, uPLibrary.Networking.M2Mqtt.MqttSslProtocols.TLSv1_2);
                                        QrDisplayFree.Global.f.mqttClient.Connect(Guid.NewGuid().ToString(), QrDisplayFree.Global.f.mqttusername, QrDisplayFree.Global.f.mqttpassword);
                                    }

                                    var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                    var unixTimeStampInTicks = (DateTime.UtcNow - time).TotalSeconds;

                                    // The payload is JSON put together by hand, with the text
                                    // escaped. For example, the welcome text Hello gives
                                    // {"main": "Hello"}.
                                    string payload = "{\"main\": \"" + System.Web.HttpUtility.JavaScriptStringEncode(QrDisplayFree.Global.f.welcomeText) + "\"}";

                                    // The JSON text goes to mqtttopic as UTF-8 bytes. A publish
                                    // happens on every call, even when the welcome text has not
                                    // changed.
                                    QrDisplayFree.Global.f.mqttClient.Publish(QrDisplayFree.Global.f.mqtttopic, Encoding.UTF8.GetBytes(payload));
                                } else if (QrDisplayFree.Global.f.displayType.Trim().ToLower() == "usb".ToLower()) {
                                    // checkPort guards each serial branch. When it returns false,
                                    // nothing is opened or written, and showMsg is passed through
                                    // to it.
                                    if (checkPort(showMsg)) {
                                        Open(showMsg);
                                        // A null welcome text, or one that cannot be read, becomes
                                        // empty, so the command is at least INIT. For example, the
                                        // welcome text Hello gives INITHello.
                                        string lc_welcometext = "";
                                        try {
                                            lc_welcometext = QrDisplayFree.Global.f.welcomeText;
                                        } catch { }
                                        if (lc_welcometext == null) {
                                            lc_welcometext = "";
                                        }
                                        SendByte.Write("INIT" + lc_welcometext);
                                    }
                                } else if (QrDisplayFree.Global.f.displayType.Trim().ToLower() == "cf2.9".ToLower()) {
                                    // cf2.9 hands the image to a console call instead of writing
                                    // to the port itself. The ToBmp16 bytes of the 320x480 copy
                                    // are run through ImageCompressor, and the compressed length
                                    // picks the timing.
                                    if (checkPort(showMsg)) {
                                        byte[] barr = ToBmp16(resized2);
                                        byte[] compimg = new ImageCompressor().CompressAndSaveImage(barr);
                                        // Without a matching chunk entry, the console call gets
                                        // sleepy 2 and chk 1000.
                                        int sleepy = 2;
                                        int chk = 1000;
                                        // The chunk table is consulted only for callconsoletype
                                        // mucecf with a non-empty list. Each entry reads
                                        // min-max,seconds,count, and the first one whose inclusive
                                        // range holds the compressed length wins. For example,
                                        // 0-5000,0.5,512 with a 4200-byte image sets sleepy to 500
                                        // and chk to 512.
                                        if (QrDisplayFree.Global.f.callconsoletype == "mucecf" && QrDisplayFree.Global.f.chunk != null && QrDisplayFree.Global.f.chunk.Length > 0) {
                                            try {
                                                for (int a = 0; a < QrDisplayFree.Global.f.chunk.Length; a++) {
                                                    var chunk = QrDisplayFree.Global.f.chunk[a].Split(',');
                                                    // Entries with fewer than three comma fields, or a
                                                    // range without a dash, are skipped. A value that
                                                    // fails to parse ends the whole scan through the
                                                    // catch, keeping whatever had been set so far.
                                                    if (chunk.Length >= 3) {
                                                        var range = chunk[0].ToString().Split('-');
                                                        if (range.Length >= 2) {
                                                            if (compimg.Length >= Convert.ToInt32(range[0]) && compimg.Length <= Convert.ToInt32(range[1])) {
                                                                // Seconds become milliseconds: 0.5 gives 500 and
                                                                // 0.25 gives 250. If the count in the same entry
                                                                // then fails to parse, sleepy keeps the new value
                                                                // while chk stays 1000.
                                                                sleepy = Convert.ToInt32(Convert.ToDouble(chunk[1].ToString()) * 1000);
                                                                chk = Convert.ToInt32(chunk[2].ToString());
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            } catch { }
                                        }

                                        try {
                                            // serialType 1 selects MySerialCore and any other
                                            // value selects MySerial. Only that class's port is
                                            // closed and disposed, and only when it is open. Each
                                            // step ignores its own failure, and the console call
                                            // is given that same port name and baud rate.
                                            if (QrDisplayFree.Global.f.serialType != 1) {
                                                if (MySerial.comSerial != null) {
                                                    if (MySerial.comSerial.IsOpen == true) {
                                                        try {
                                                            MySerial.comSerial.Close();
                                                        } catch { }
                                                        try {
                                                            MySerial.comSerial.Dispose();
                                                        } catch { }
                                                    }
                                                }
                                            } else {
                                                if (MySerialCore.comSerial != null) {
                                                    if (MySerialCore.comSerial.IsOpen == true) {
                                                        try {
                                                            MySerialCore.comSerial.Close();
                                                        } catch { }
                                                        try {
                                                            MySerialCore.comSerial.Dispose();
                                                        } catch { }
                                                    }
                                                }
                                            }
                                        } catch { }

                                        // The compressed bytes are written to img.dat next to the
                                        // executable, replacing any earlier file, and that path is
                                        // what the console call receives.
                                        System.IO.File.WriteAllBytes(System.Windows.Forms.Application.StartupPath + "\\img.dat", compimg);
                                        ConsoleCall cl = new ConsoleCall();
                                        if (QrDisplayFree.Global.f.serialType != 1) {
                                            // Besides the port and the file, the console call gets
                                            // callconsoletype and the sleepy and chk values chosen
                                            // above.
                                            cl.start(MySerial.portName, MySerial.baudRate.ToString(), System.Windows.Forms.Application.StartupPath + "\\img.dat", QrDisplayFree.Global.f.callconsoletype, sleepy, chk);
                                        } else {
                                            cl.start(MySerialCore.portName, MySerialCore.baudRate.ToString(), System.Windows.Forms.Application.StartupPath + "\\img.dat", QrDisplayFree.Global.f.callconsoletype, sleepy, chk);
                                        }
                                        // A fixed 100 ms pause follows the start call, while the
                                        // lock is still held.
                                        System.Threading.Thread.Sleep(100);
                                    }
                                } else if (QrDisplayFree.Global.f.displayType.Trim().ToLower() == "inch3.5") {
                                    // inch3.5 writes the ToBmp16 bytes of the 320x480 copy, like
                                    // the default branch, and can add a follow-up command.
                                    if (checkPort(showMsg)) {
                                        Open(showMsg);
                                        SendByte.Write(ToBmp16(resized2));
                                        // When atwelcome holds text, it is written after a 500 ms
                                        // pause, as a separate line that ends with the platform
                                        // newline.
                                        if (!string.IsNullOrWhiteSpace(QrDisplayFree.Global.f.atwelcome)) {
                                            Thread.Sleep(500);
                                            SendByte.Write(QrDisplayFree.Global.f.atwelcome + Environment.NewLine);
                                        }
                                    }
                                } else {
                                    // Any other serial type not named above gets only the ToBmp16
                                    // bytes of the 320x480 copy after checkPort and Open.
                                    if (checkPort(showMsg)) {
                                        Open(showMsg);
                                        SendByte.Write(ToBmp16(resized2));
                                    }
                                }
                            }
                        } else {
                            // The audio type reads the same welcome-bg.jpg but works from 240x320
                            // copies.
                            Bitmap img = (Bitmap)Bitmap.FromFile(Transaction.resource_folder + "\\welcome-bg.jpg");

                            var resized = new Bitmap(img, new Size(240, 320));

                            // resized2 is again an independent copy, so the bytes sent to the port
                            // come from a bitmap the picture box does not hold.
                            Bitmap resized2 = new Bitmap(img, new Size(240, 320));
                            img.Dispose();

                            try {
                                QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                    QrDisplayFree.Global.mainform.pictureBox1.Image = resized;
                                }));
                            } catch { }

                            // The audio image is sent through Global.f.RGB565 rather than ToBmp16,
                            // behind the same checkPort gate.
                            if (checkPort(showMsg)) {
                                Open(showMsg);
                                SendByte.Write(QrDisplayFree.Global.f.RGB565(resized2));
                            }
                        }
                    } else {
                        // android, wifi and wifihttp work from a picture picked at random instead
                        // of the fixed welcome-bg.jpg.
                        if (QrDisplayFree.Global.f.displayType.Trim().ToLower() == "android") {
                            try {
                                QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                    QrDisplayFree.Global.mainform.pictureBox1.Image = null;
                                }));
                            } catch { }
                            // Only files whose lower-cased extension appears in imageExtensions
                            // count, so the list must hold lower-case entries in the form
                            // Path.GetExtension returns, such as .jpg. A missing barcode folder
                            // makes GetFiles throw into the outer catch.
                            string imgpath2 = "";
                            string pics2 = Transaction.resource_folder + "\\barcode\\";
                            var imageExtensions = QrDisplayFree.Global.f.imageExtensions;
                            var files2 = Directory.GetFiles(pics2, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();
                            if (files2.Length > 0) {
                                // Each call builds a new Random and picks one index from 0 to the
                                // file count minus one; an empty folder falls back to
                                // welcome-bg7.jpg.
                                Random random2 = new Random();
                                imgpath2 = files2[random2.Next(files2.Length)];
                            } else {
                                imgpath2 = Transaction.resource_folder + "\\welcome-bg7.jpg";
                            }

                            if (String.IsNullOrWhiteSpace(imgpath2)) {
                                imgpath2 = Transaction.resource_folder + "\\welcome-bg7.jpg";
                            }
                            // The chosen file is scaled to 800x480 landscape, and the source is
                            // disposed at once to release the file.
                            Bitmap img2 = (Bitmap)Bitmap.FromFile(imgpath2);

                            Bitmap resized = new Bitmap(img2, new Size(800, 480));
                            img2.Dispose();
                            // compressedImageBytes ends up holding either the first encoding or
                            // the last re-encoding, and it is what gets uploaded.
                            byte[] compressedImageBytes = null;

                            try {
                                QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                    QrDisplayFree.Global.mainform.pictureBox1.Image = resized;
                                }));
                            } catch { }

                            byte[] resized2_array = null;

                            using (MemoryStream memoryStream = new MemoryStream()) {
                                resized.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                resized2_array = memoryStream.ToArray();
                            }

                            // The limit is imagesize kilobytes, as in the serial branches, but
                            // re-encodings go into compressedImageBytes and the first encoding
                            // stays in resized2_array.
                            if (QrDisplayFree.Global.f.imagesize > 0) {
                                int size = QrDisplayFree.Global.f.imagesize * 1024;
                                int qr = 100;
                                if (resized2_array.Length > size) {
                                    do {
                                        using (MemoryStream memoryStream = new MemoryStream()) {
                                            ImageCodecInfo jpegInfo =
                                                ImageCodecInfo.GetImageDecoders().FirstOrDefault(
                                                    info => info.MimeType == "image/jpeg");

                                            var qrParams = new EncoderParameters(1);
                                            qrParams.Param[0] = new EncoderParameter(
                                                System.Drawing.Imaging
                                                 .Encoder.Quality, qr);

                                            resized.Save(memoryStream, jpegInfo, qrParams);
                                            compressedImageBytes = memoryStream.ToArray();
                                        }

                                        qr = qr - 5;

                                        if (compressedImageBytes.Length <= size) {
                                            break;
                                        }

                                    } while (qr > 0);
                                } else {
                                    // When the first encoding already fits, it is sent unchanged.
                                    compressedImageBytes = resized2_array;
                                }
                            } else {
                                // With no limit set, the first encoding is sent at the default
                                // JPEG settings.
                                compressedImageBytes = resized2_array;
                            }

                            try {
                                QrDisplayFree.Global.mainform.label31.Invoke(new Action(() => {
                                    // The label reports the bytes that are about to be uploaded,
                                    // rounded to two decimal kilobytes.
                                    QrDisplayFree.Global.mainform.label31.Text = "Image size : " + Math.Round(((double)(compressedImageBytes.Length) / 1024), 2) + " KB";
                                }));
                            } catch { }

                            // android and wifi upload to wifijpgApi1, while the wifijpg type uses
                            // wifijpgApi. The timeout is 10 seconds and the response is not
                            // inspected.
                            RestSharp.RestClient restcl = new RestSharp.RestClient(QrDisplayFree.Global.f.wifijpgApi1 + "/qdisplay/upload");
                            restcl.Timeout = 10000;
                            RestSharp.RestRequest restre = new RestSharp.RestRequest(RestSharp.Method.POST);

                            restre.AlwaysMultipartFormData = true;
                            // The field name qdisplay and the tick-based file name match the
                            // wifijpg upload.
                            restre.AddFile("qdisplay", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "image/jpeg");
                            restcl.Execute(restre);

                            // Play audio
                            try {
                                // When playaudio is set, the audio GET goes to the wifijpgApi1
                                // base.
                                if (QrDisplayFree.Global.f.playaudio) {
                                    RestSharp.RestClient restcla = new RestSharp.RestClient(QrDisplayFree.Global.f.wifijpgApi1 + "/qdisplay/audio");
                                    restcla.Timeout = 10000;
                                    RestSharp.RestRequest restrea = new RestSharp.RestRequest(RestSharp.Method.GET);
                                    restcla.Execute(restrea);
                                }
                            } catch { }
                        } else if (QrDisplayFree.Global.f.displayType.Trim().ToLower() == "wifi") {
                            // wifi follows the android steps but in portrait: 480x800, with
                            // welcome-bg2.jpg as the fallback, and the same wifijpgApi1 endpoints.
                            try {
                                QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                    QrDisplayFree.Global.mainform.pictureBox1.Image = null;
                                }));
                            } catch { }
                            string imgpath2 = "";
                            string pics2 = Transaction.resource_folder + "\\barcode\\";
                            var imageExtensions = QrDisplayFree.Global.f.imageExtensions;
                            // Same extension filter as android; a picture from the same barcode
                            // folder may be picked.
                            var files2 = Directory.GetFiles(pics2, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();
                            if (files2.Length > 0) {
                                Random random2 = new Random();
                                imgpath2 = files2[random2.Next(files2.Length)];
                            } else {
                                imgpath2 = Transaction.resource_folder + "\\welcome-bg2.jpg";
                            }

                            if (String.IsNullOrWhiteSpace(imgpath2)) {
                                imgpath2 = Transaction.resource_folder + "\\welcome-bg2.jpg";
                            }
                            Bitmap img2 = (Bitmap)Bitmap.FromFile(imgpath2);

                            // Width 480 and height 800 make the preview and the upload portrait.
                            Bitmap resized = new Bitmap(img2, new Size(480, 800));
                            img2.Dispose();
                            byte[] compressedImageBytes = null;

                            try {
                                QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                    QrDisplayFree.Global.mainform.pictureBox1.Image = resized;
                                }));
                            } catch { }

                            byte[] resized2_array = null;

                            using (MemoryStream memoryStream = new MemoryStream()) {
                                resized.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                resized2_array = memoryStream.ToArray();
                            }

                            // Same shrinking rule: quality falls from 100 in steps of 5 until the
                            // bytes fit imagesize kilobytes or quality 5 has been tried.
                            if (QrDisplayFree.Global.f.imagesize > 0) {
                                int size = QrDisplayFree.Global.f.imagesize * 1024;
                                int qr = 100;
                                if (resized2_array.Length > size) {
                                    do {
                                        using (MemoryStream memoryStream = new MemoryStream()) {
                                            ImageCodecInfo jpegInfo =
                                                ImageCodecInfo.GetImageDecoders().FirstOrDefault(
                                                    info => info.MimeType == "image/jpeg");

                                            var qrParams = new EncoderParameters(1);
                                            qrParams.Param[0] = new EncoderParameter(
                                                System.Drawing.Imaging
                                                 .Encoder.Quality, qr);

                                            resized.Save(memoryStream, jpegInfo, qrParams);
                                            compressedImageBytes = memoryStream.ToArray();
                                        }

                                        qr = qr - 5;

                                        if (compressedImageBytes.Length <= size) {
                                            break;
                                        }

                                    } while (qr > 0);
                                } else {
                                    // An image that already fits is uploaded as first encoded.
                                    compressedImageBytes = resized2_array;
                                }
                            } else {
                                compressedImageBytes = resized2_array;
                            }

                            try {
                                QrDisplayFree.Global.mainform.label31.Invoke(new Action(() => {
                                    QrDisplayFree.Global.mainform.label31.Text = "Image size : " + Math.Round(((double)(compressedImageBytes.Length) / 1024), 2) + " KB";
                                }));
                            } catch { }

                            // Upload and optional audio request mirror the android branch exactly,
                            // including the endpoint base.
                            RestSharp.RestClient restcl = new RestSharp.RestClient(QrDisplayFree.Global.f.wifijpgApi1 + "/qdisplay/upload");
                            restcl.Timeout = 10000;
                            RestSharp.RestRequest restre = new RestSharp.RestRequest(RestSharp.Method.POST);

                            restre.AlwaysMultipartFormData = true;
                            restre.AddFile("qdisplay", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "image/jpeg");
                            restcl.Execute(restre);

                            // Play audio
                            try {
                                if (QrDisplayFree.Global.f.playaudio) {
                                    RestSharp.RestClient restcla = new RestSharp.RestClient(QrDisplayFree.Global.f.wifijpgApi1 + "/qdisplay/audio");
                                    restcla.Timeout = 10000;
                                    RestSharp.RestRequest restrea = new RestSharp.RestRequest(RestSharp.Method.GET);
                                    restcla.Execute(restrea);
                                }
                            } catch { }
                        } else {
                            // Only wifihttp reaches here, because the outer test sends every other
                            // type to the first branch. The JPEG is prepared first and then sent
                            // over serial with the Data_jpg handshake.
                            byte[] compressedImageBytes = null;

                            // The portrait field in Global.f, not the isPortrait argument, decides
                            // between landscape 800x480 with welcome-bg7.jpg and portrait 480x800
                            // with welcome-bg2.jpg. isPortrait only picks the Set_mode command
                            // below.
                            if (!QrDisplayFree.Global.f.portrait) {
                                try {
                                    QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                        QrDisplayFree.Global.mainform.pictureBox1.Image = null;
                                    }));
                                } catch { }
                                string imgpath2 = "";
                                string pics2 = Transaction.resource_folder + "\\barcode\\";
                                var imageExtensions = QrDisplayFree.Global.f.imageExtensions;
                                // Same random pick from the barcode folder as android, filtered by
                                // imageExtensions.
                                var files2 = Directory.GetFiles(pics2, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();
                                if (files2.Length > 0) {
                                    Random random2 = new Random();
                                    imgpath2 = files2[random2.Next(files2.Length)];
                                } else {
                                    imgpath2 = Transaction.resource_folder + "\\welcome-bg7.jpg";
                                }

                                if (String.IsNullOrWhiteSpace(imgpath2)) {
                                    imgpath2 = Transaction.resource_folder + "\\welcome-bg7.jpg";
                                }
                                Bitmap img2 = (Bitmap)Bitmap.FromFile(imgpath2);

                                // Landscape size, matching the android branch.
                                Bitmap resized = new Bitmap(img2, new Size(800, 480));
                                img2.Dispose();

                                try {
                                    QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                        QrDisplayFree.Global.mainform.pictureBox1.Image = resized;
                                    }));
                                } catch { }

                                byte[] resized2_array = null;

                                using (MemoryStream memoryStream = new MemoryStream()) {
                                    resized.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    resized2_array = memoryStream.ToArray();
                                }

                                // Shrinking rule as above: a limit of imagesize kilobytes, quality
                                // falling in steps of 5 from 100, with the last attempt kept.
                                if (QrDisplayFree.Global.f.imagesize > 0) {
                                    int size = QrDisplayFree.Global.f.imagesize * 1024;
                                    int qr = 100;
                                    if (resized2_array.Length > size) {
                                        do {
                                            using (MemoryStream memoryStream = new MemoryStream()) {
                                                ImageCodecInfo jpegInfo =
                                                ImageCodecInfo.GetImageDecoders().FirstOrDefault(info =>
                                                info.MimeType == "image/jpeg");

                                                var qrParams = new EncoderParameters(1);
                                                qrParams.Param[0] = new EncoderParameter(
                                                    System.Drawing.Imaging
                                                     .Encoder.Quality, qr);

                                                resized.Save(memoryStream, jpegInfo, qrParams);
                                                compressedImageBytes = memoryStream.ToArray();
                                            }

                                            qr = qr - 5;

                                            if (compressedImageBytes.Length <= size) {
                                                break;
                                            }

                                        } while (qr > 0);
                                    } else {
                                        compressedImageBytes = resized2_array;
                                    }
                                } else {
                                    compressedImageBytes = resized2_array;
                                }

                                // The label shows the byte count that the header below will
                                // announce.
                                try {
                                    QrDisplayFree.Global.mainform.label31.Invoke(new Action(() => {
                                        QrDisplayFree.Global.mainform.label31.Text = "Image size : " + Math.Round(((double)(compressedImageBytes.Length) / 1024), 2) + " KB";
                                    }));
                                } catch { }
                            } else {
                                // Portrait path: same steps with 480x800 and welcome-bg2.jpg as
                                // the fallback.
                                try {
                                    QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                        QrDisplayFree.Global.mainform.pictureBox1.Image = null;
                                    }));
                                } catch { }
                                string imgpath2 = "";
                                string pics2 = Transaction.resource_folder + "\\barcode\\";
                                var imageExtensions = QrDisplayFree.Global.f.imageExtensions;
                                var files2 = Directory.GetFiles(pics2, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();
                                if (files2.Length > 0) {
                                    Random random2 = new Random();
                                    imgpath2 = files2[random2.Next(files2.Length)];
                                } else {
                                    imgpath2 = Transaction.resource_folder + "\\welcome-bg2.jpg";
                                }

                                if (String.IsNullOrWhiteSpace(imgpath2)) {
                                    imgpath2 = Transaction.resource_folder + "\\welcome-bg2.jpg";
                                }
                                Bitmap img2 = (Bitmap)Bitmap.FromFile(imgpath2);

                                // Width 480 and height 800 for the portrait screen.
                                Bitmap resized = new Bitmap(img2, new Size(480, 800));
                                img2.Dispose();

                                try {
                                    QrDisplayFree.Global.mainform.pictureBox1.Invoke(new Action(() => {
                                        QrDisplayFree.Global.mainform.pictureBox1.Image = resized;
                                    }));
                                } catch { }

                                byte[] resized2_array = null;

                                using (MemoryStream memoryStream = new MemoryStream()) {
                                    resized.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    resized2_array = memoryStream.ToArray();
                                }

                                // The same size loop, so both orientations obey the same imagesize
                                // limit.
                                if (QrDisplayFree.Global.f.imagesize > 0) {
                                    int size = QrDisplayFree.Global.f.imagesize * 1024;
                                    int qr = 100;
                                    if (resized2_array.Length > size) {
                                        do {
                                            using (MemoryStream memoryStream = new MemoryStream()) {
                                                ImageCodecInfo jpegInfo =
                                                    ImageCodecInfo.GetImageDecoders().FirstOrDefault(
                                                        info => info.MimeType == "image/jpeg");

                                                var qrParams = new EncoderParameters(1);
                                                qrParams.Param[0] = new EncoderParameter(
                                                    System.Drawing.Imaging
                                                     .Encoder.Quality, qr);

                                                resized.Save(memoryStream, jpegInfo, qrParams);
                                                compressedImageBytes = memoryStream.ToArray();
                                            }

                                            qr = qr - 5;

                                            if (compressedImageBytes.Length <= size) {
                                                break;
                                            }

                                        } while (qr > 0);
                                    } else {
                                        compressedImageBytes = resized2_array;
                                    }
                                } else {
                                    compressedImageBytes = resized2_array;
                                }

                                // The reported size is the portrait JPEG that is about to be sent.
                                try {
                                    QrDisplayFree.Global.mainform.label31.Invoke(new Action(() => {
                                        QrDisplayFree.Global.mainform.label31.Text = "Image size : " + Math.Round(((double)(compressedImageBytes.Length) / 1024), 2) + " KB";
                                    }));
                                } catch { }
                            }

                            // The serial transfer starts only once JPEG bytes exist.
                            if (compressedImageBytes != null) {
                                // The port is opened here, after the image is ready, unlike
                                // wifijpg2, which opens it before shrinking.
                                Open(showMsg);

                                // Set_mode is written before the image header when setMode is
                                // true. With setMode false, no mode command is sent and the device
                                // keeps its current mode.
                                if (setMode) {
                                    if (isPortrait) {
                                        SendByte.WriteWithoutNewLine("Set_mode(4)");  // portrait
                                    } else {
                                        SendByte.WriteWithoutNewLine("Set_mode(2)");    // landscape
                                    }
                                }

                                // The reply field is cleared so the header wait only sees text
                                // written after the header, for example Data_jpg(T,61440), for a
                                // 61440-byte image.
                                QrDisplayFree.Global.f.readserialdata = "";
                                SendByte.WriteWithoutNewLine("Data_jpg(" + DateTime.Now.Ticks.ToString() + "," + compressedImageBytes.Length.ToString() + "),");

                                // The header wait is up to 500 rounds of 10 ms. A reply containing
                                // ok or startdata, in any case, ends it early and is normalised to
                                // startdata.
                                bool trs1 = true;
                                int loopr = 0;
                                string headerReply = "";
                                while (trs1) {
                                    if (loopr >= 500) {
                                        break;
                                    }
                                    try {
                                        string xp = QrDisplayFree.Global.f.readserialdata;
                                        if (!string.IsNullOrWhiteSpace(xp)) {
                                            headerReply = xp;
                                            if (xp.ToLower().ToString().Trim().Contains("ok") || xp.ToLower().ToString().Trim().Contains("startdata")) {
                                                headerReply = "startdata";
                                                break;
                                            }
                                        }
                                    } catch (ObjectDisposedException) { } catch { }
                                    System.Threading.Thread.Sleep(10);
                                    loopr++;
                                }

                                // Without an acknowledgement, the body, the end wait and the audio
                                // command are all skipped, with no message and no log entry.
                                if (headerReply.ToLower().ToString().Trim() == "ok" || headerReply.ToLower().ToString().Trim() == "startdata") {
                                    try {
                                        // The field is cleared again so the end wait cannot match
                                        // the earlier startdata reply.
                                        QrDisplayFree.Global.f.readserialdata = "";
                                        // The whole JPEG is passed to WriteWithChunk in one call
                                        // before the end wait starts.
                                        SendByte.WriteWithChunk(compressedImageBytes);

                                        try {
                                            // Waits up to about five seconds for ok or endgetdata;
                                            // the code after it runs whichever way the wait ends.
                                            bool trs2 = true;
                                            int loopr2 = 0;
                                            while (trs2) {
                                                if (loopr2 >= 500) {
                                                    break;
                                                }
                                                try {
                                                    string xp = QrDisplayFree.Global.f.readserialdata;
                                                    if (!string.IsNullOrWhiteSpace(xp)) {
                                                        if (xp.ToLower().ToString().Trim().Contains("ok") || xp.ToLower().ToString().Trim().Contains("endgetdata")) {
                                                            break;
                                                        }
                                                    }
                                                } catch (ObjectDisposedException) { } catch { }
                                                System.Threading.Thread.Sleep(10);
                                                loopr2++;
                                            }
                                        } catch { }

                                        // Play Audio
                                        try {
                                            // Data_audio() goes out when playaudio is set,
                                            // regardless of the end reply.
                                            if (QrDisplayFree.Global.f.playaudio) {
                                                SendByte.WriteWithoutNewLine("Data_audio()");
                                            }
                                        } catch { }
                                    } catch { }
                                }
                            }
                        }
                    }
                } catch (Exception ex) {
                    // Any exception not swallowed earlier lands here, such as a missing picture, a
                    // missing barcode folder, a DNS failure or a failed MQTT connect. It is shown
                    // only when showMsg is true and is always logged.
                    if (showMsg) {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                    try {
                        // The log entry holds the time, the message, the exception type and the
                        // stack trace, each on its own line.
                        Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "save welcome File execption  " + ex.Message.ToString() + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.StackTrace.ToString());
                    } catch { }
                } finally {
                    // The finally block runs on every path, including the early return after the
                    // display-type dialog, and any error while disposing is ignored.
                    try {
                        if (motifQR != null) {
                            motifQR.Dispose();
                        }
                        if (grD != null) {
                            grD.Dispose();
                        }

                        if (newimg != null) {
                            newimg.Dispose();
                        }

                        if (qrOverlay != null) {
                            qrOverlay.Dispose();
                        }
                    } catch { }
                }
            }
        }
    }
}
