/*
 * Shows a payment-success screen and pushes it, or a payment notice, to whichever customer display
 * is configured. Under a shared screen lock, most display types draw the amount and bank reference
 * onto background.png and then do one of four things: send a bitmap over serial, call an Android
 * app over HTTP, publish an MQTT JSON message, or only preview it. The three Wi-Fi types instead
 * take a random advertising image, fit its JPEG under a size cap, and then upload it or stream it
 * over serial. The main form's picture box is updated through Invoke before anything goes out, and
 * errors are swallowed per step or logged with an optional message box.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using QrDisplayFree.Forms;
using RestSharp;
using uPLibrary.Networking.M2Mqtt;

namespace QrDisplayFree.Class
{
    public partial class DisPlayQR
    {
        /// <summary>
        /// Handles one payment's success display. amount is cut down to its first number before it
        /// is drawn. orderid, bankrrn and the rewritten amount are the values sent by the Android,
        /// MQTT and serial paths. showMsg decides whether errors pop up message boxes, and it is
        /// passed on to checkPort and Open. Nothing is returned. Exceptions raised inside the try
        /// are logged through Writer.Log rather than passed to the caller.
        /// </summary>
        public void ShowSuccess(string amount, string orderid, string invoiceid, string mnoid, string qrcode_id, string bankrrn, bool showMsg)
        {
            // The whole body runs under Global.f.lockscreen, so drawing and serial handshakes from
            // two calls that share this lock cannot interleave. The lock stays held through every
            // HTTP call (10 s or 30 s timeouts) and every serial wait loop (about 5 s each at
            // most). Other callers waiting on the lock block for that long.
            lock (Global.f.lockscreen)
            {
                // These trims run before the try. A null argument therefore throws
                // NullReferenceException straight to the caller, with no message box and no log
                // entry. The lock is still released, because lock exits on exceptions. All six
                // strings must be non-null.
                orderid = orderid.Trim();
                invoiceid = invoiceid.Trim();
                mnoid = mnoid.Trim();
                qrcode_id = qrcode_id.Trim();
                amount = amount.Trim();
                bankrrn = bankrrn.Trim();
                // These are disposed in the finally block. Only the composed `background`,
                // its Graphics and the logo are tracked here. The resized bitmaps handed to the
                // picture box are not disposed, because the control keeps displaying them.
                Image background = null;
                Image logo = null;
                Image image3 = null;
                Graphics graphics = null;
                // `currency` is always empty at this point, so the check below always swaps in the
                // currency word used when no logo file is present.
                string currency = "";
                try
                {
                    // An empty display type (after trim and lower-case) means no display is set up
                    // yet. A message box is shown and the SetDisplay dialog opens modally, and
                    // this payment's screen is neither drawn nor sent. A null displayType throws
                    // at Trim and ends up in the outer catch, which logs it.
                    if (Global.f.displayType.Trim().ToLower() == "")
                    {
                        MessageBox.Show("ตั้งค่าหน้าจอ LCD ก่อนใช้งาน");
                        new SetDisplay().ShowDialog();
                    }
                    else
                    {
                        // This inner try wraps all display work. Its catch shows and logs the
                        // error, so a failed device update does not reach the caller. The outer
                        // try only catches what falls outside it.
                        try
                        {
                            if (string.IsNullOrEmpty(currency))
                            {
                                currency = "บาท";
                            }
                            // The three Wi-Fi types skip composition and use an advertising image,
                            // in the large else branch further down. Every other value, including
                            // unknown names, gets the amount drawn onto background.png. All
                            // comparisons use the trimmed, lower-cased type, so "WiFi " counts as
                            // "wifi".
                            if (Global.f.displayType.Trim().ToLower() != "wifi" && Global.f.displayType.Trim().ToLower() != "wifijpg" && Global.f.displayType.Trim().ToLower() != "wifi1")
                            {
                                try
                                {
                                    // The picture box is emptied on the UI thread before
                                    // background.png is loaded. Invoke is needed because this
                                    // method may run off the UI thread. Any exception, such as one
                                    // raised when the form's handle is gone, is ignored so the
                                    // device update still happens.
                                    Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                    {
                                        Global.mainform.pictureBox1.Image = null;
                                    });
                                }
                                catch
                                {
                                }
                                // Image.FromFile keeps background.png open until the image is
                                // disposed, which the finally block does. Graphics.FromImage
                                // cannot draw on an indexed pixel format, so this PNG must be a
                                // normal RGB or ARGB image. An indexed PNG throws here and the
                                // inner catch logs it.
                                background = Image.FromFile(Transaction.resource_folder + "background.png");
                                graphics = Graphics.FromImage(background);
                                // Only the presence of qrcode_logo.png picks the layout. With the
                                // file, the amount gets the baht sign and the logo sits to its
                                // left. Without it, the currency word set above is put in front
                                // instead.
                                if (File.Exists(Transaction.resource_folder + "qrcode_logo.png"))
                                {
                                    logo = Image.FromFile(Transaction.resource_folder + "qrcode_logo.png");
                                }
                                // Transaction.font is shared state and is replaced on every call.
                                // It is a 36-unit bold Tahoma measured in pixels rather than
                                // points, so the measured width and the drawn text are both in
                                // bitmap pixels.
                                Transaction.font = new Font("Tahoma", 36f, FontStyle.Bold, GraphicsUnit.Pixel);
                                if (logo != null)
                                {
                                    // The regex keeps the first number in amount, with an optional
                                    // sign and decimal part. For "Total 25.00 THB" the match is
                                    // "25.00", so the text becomes "฿25.00". An amount with no
                                    // digits matches nothing, and only the baht sign is drawn.
                                    amount = "฿" + Regex.Match(amount, "(\\-|\\+)? ?\\d+(\\.\\d+)?").Value;
                                    // TextRenderer measures with GDI while DrawString draws with
                                    // GDI+, so the measured width is used only to centre the
                                    // block. The drawn text can be a few pixels wider or narrower.
                                    Size size = TextRenderer.MeasureText(amount, Transaction.font);
                                    // Logo and amount are centred together as one block whose
                                    // width is logo plus text. Take a 480-pixel background, a
                                    // 200-pixel text and a 40-pixel logo. The logo x is
                                    // (480-200-40)/2+4 = 124 and the text x is (480-200+40)/2 =
                                    // 160, so the logo (124 to 164) overlaps the text's start by
                                    // the 4-pixel nudge. Both positions use integer division and y
                                    // = 230.
                                    graphics.DrawImage(logo, (background.Size.Width - size.Width - logo.Width) / 2 + 4, 230, logo.Width, logo.Height);
                                    graphics.DrawString(amount, Transaction.font, Brushes.Black, (float)((background.Size.Width - size.Width + logo.Width) / 2), 230f);
                                    Font font = new Font("Tahoma", 5f);
                                    // The bank reference goes in a small Tahoma at (10, 280),
                                    // left-aligned and 50 pixels below the amount line.
                                    graphics.DrawString(bankrrn, font, Brushes.Black, 10f, 280f);
                                }
                                else
                                {
                                    // Without a logo, the text alone is centred. With a 480-pixel
                                    // background and a 200-pixel measured width, it starts at x =
                                    // (480-200)/2 = 140.
                                    amount = currency + Regex.Match(amount, "(\\-|\\+)? ?\\d+(\\.\\d+)?").Value;
                                    Size size2 = TextRenderer.MeasureText(amount, Transaction.font);
                                    graphics.DrawString(amount, Transaction.font, Brushes.Black, (float)((background.Size.Width - size2.Width) / 2), 230f);
                                    Font font2 = new Font("Tahoma", 5f);
                                    graphics.DrawString(bankrrn, font2, Brushes.Black, 10f, 280f);
                                }
                                // Every type except fullscreen gets a 320x480 copy and the branch
                                // below. Fullscreen gets 240x320 and RGB565 output in the else
                                // branch.
                                if (Global.f.displayType.Trim().ToLower() != "fullscreen")
                                {
                                    // The cast holds because Image.FromFile decodes a PNG into a
                                    // Bitmap. resized is the copy shown in the picture box.
                                    // bmpFile is a second copy of the same size, passed to ToBmp16
                                    // for the serial encodings.
                                    Bitmap bitmap = (Bitmap)background;
                                    // new Bitmap(image, size) draws the source into a fresh bitmap
                                    // of the given size. resized and bmpFile therefore keep their
                                    // pixels after background is disposed in the finally block.
                                    Bitmap resized = new Bitmap(bitmap, new Size(320, 480));
                                    Bitmap bmpFile = new Bitmap(bitmap, new Size(320, 480));
                                    try
                                    {
                                        // Invoke blocks until the UI thread has set the new image.
                                        // The image it replaces is not disposed here.
                                        Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                        {
                                            Global.mainform.pictureBox1.Image = resized;
                                        });
                                    }
                                    catch
                                    {
                                    }
                                    orderid = orderid.Trim();
                                    invoiceid = invoiceid.Trim();
                                    mnoid = mnoid.Trim();
                                    qrcode_id = qrcode_id.Trim();
                                    amount = amount.Trim();
                                    bankrrn = bankrrn.Trim();
                                    // The backup type stops here. The composed screen only appears
                                    // in the picture box, and nothing is sent to any device.
                                    if (Global.f.displayType.Trim().ToLower() != "backup")
                                    {
                                        if (Global.f.displayType.Trim().ToLower() == "wifijpg")
                                        {
                                            byte[] compressedImageBytes = null;
                                            byte[] jpegBytes;
                                            using (MemoryStream memoryStream = new MemoryStream())
                                            {
                                                resized.Save(memoryStream, ImageFormat.Jpeg);
                                                jpegBytes = memoryStream.ToArray();
                                            }
                                            if (Global.f.imagesize > 0)
                                            {
                                                int maxBytes = Global.f.imagesize * 1024;
                                                int quality = 100;
                                                if (jpegBytes.Length > maxBytes)
                                                {
                                                    while (quality > 0)
                                                    {
                                                        using (MemoryStream memoryStream2 = new MemoryStream())
                                                        {
                                                            ImageCodecInfo encoder = (from _ in ImageCodecInfo.GetImageDecoders()
                                                                                      where _.FormatID == ImageFormat.Jpeg.Guid
                                                                                      select _).FirstOrDefault<ImageCodecInfo>();
                                                            EncoderParameters encoderParameters = new EncoderParameters(1);
                                                            encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                                                            resized.Save(memoryStream2, encoder, encoderParameters);
                                                            compressedImageBytes = memoryStream2.ToArray();
                                                        }
                                                        quality -= 5;
                                                        if (compressedImageBytes.Length <= maxBytes)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    compressedImageBytes = jpegBytes;
                                                }
                                            }
                                            else
                                            {
                                                compressedImageBytes = jpegBytes;
                                            }
                                            try
                                            {
                                                Global.mainform.label31.Invoke((MethodInvoker)delegate
                                                {
                                                    Global.mainform.label31.Text = compressedImageBytes.Length.ToString();
                                                });
                                            }
                                            catch
                                            {
                                            }
                                            RestClient restClient = new RestClient(Global.f.wifijpgApi + "upload.php");
                                            restClient.Timeout = 10000;
                                            RestRequest restRequest = new RestRequest(Method.POST);
                                            restRequest.AlwaysMultipartFormData = true;
                                            restRequest.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "image/jpg");
                                            restClient.Execute(restRequest);
                                            try
                                            {
                                                if (Global.f.playaudio)
                                                {
                                                    RestClient restClient2 = new RestClient(Global.f.wifijpgApi + "audio.php");
                                                    restClient2.Timeout = 10000;
                                                    RestRequest restRequest2 = new RestRequest(Method.GET);
                                                    restClient2.Execute(restRequest2);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        else
                                        {
                                            // The smartphone type sends the composed 320x480
                                            // screen as a JPEG over the serial link. It uses the
                                            // same announce, wait, send, wait exchange as the
                                            // wifi1 path near the end of the method.
                                            if (Global.f.displayType.Trim().ToLower() == "smartphone")
                                            {
                                                byte[] compressedImageBytes = null;
                                                byte[] jpegBytes;
                                                using (MemoryStream memoryStream3 = new MemoryStream())
                                                {
                                                    resized.Save(memoryStream3, ImageFormat.Jpeg);
                                                    jpegBytes = memoryStream3.ToArray();
                                                }
                                                // Open(showMsg) is called before compression starts,
                                                // so the port is ready by the time the payload
                                                // header is written below.
                                                this.Open(showMsg);
                                                // Take imagesize 60, which caps the JPEG at 61440
                                                // bytes. The first JPEG is saved with the codec's
                                                // default settings. If it is larger than the cap,
                                                // re-encoding starts at quality 100 and drops by 5
                                                // until a result fits. If none fits, the quality-5
                                                // bytes are sent anyway. An imagesize of 0 or less,
                                                // or a first JPEG already within the cap, sends that
                                                // first JPEG unchanged.
                                                if (Global.f.imagesize > 0)
                                                {
                                                    int maxBytes = Global.f.imagesize * 1024;
                                                    int quality = 100;
                                                    if (jpegBytes.Length > maxBytes)
                                                    {
                                                        while (quality > 0)
                                                        {
                                                            using (MemoryStream memoryStream4 = new MemoryStream())
                                                            {
                                                                // Each pass writes JPEG at a lower quality until the
                                                                // bytes fit the size limit.
                                                                ImageCodecInfo encoder2 = (from _ in ImageCodecInfo.GetImageDecoders()
                                                                                           where _.FormatID == ImageFormat.Jpeg.Guid
                                                                                           select _).FirstOrDefault<ImageCodecInfo>();
                                                                EncoderParameters encoderParameters2 = new EncoderParameters(1);
                                                                encoderParameters2.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                                                                resized.Save(memoryStream4, encoder2, encoderParameters2);
                                                                compressedImageBytes = memoryStream4.ToArray();
                                                            }
                                                            quality -= 5;
                                                            if (compressedImageBytes.Length <= maxBytes)
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        compressedImageBytes = jpegBytes;
                                                    }
                                                }
                                                else
                                                {
                                                    compressedImageBytes = jpegBytes;
                                                }
                                                try
                                                {
                                                    // label31 shows how many bytes will be sent, for
                                                    // example "48213", so the effect of imagesize can be
                                                    // read on screen.
                                                    Global.mainform.label31.Invoke((MethodInvoker)delegate
                                                    {
                                                        Global.mainform.label31.Text = compressedImageBytes.Length.ToString();
                                                    });
                                                }
                                                catch
                                                {
                                                }
                                                // readserialdata is cleared before the header goes
                                                // out, so an older reply still held there cannot end
                                                // the wait below early. The header is "payload:",
                                                // the current tick count, a comma and the byte
                                                // length, then a newline, for example
                                                // "payload:<ticks>,48213".
                                                Global.f.readserialdata = "";
                                                SendByte.WriteWithoutNewLine(string.Concat(new string[]
                                                {
                                                    "payload:",
                                                    DateTime.Now.Ticks.ToString(),
                                                    ",",
                                                    compressedImageBytes.Length.ToString(),
                                                    System.Environment.NewLine
                                                }));
                                                // The wait polls Global.f.readserialdata every 10 ms
                                                // for at most 500 tries, about five seconds plus
                                                // polling overhead. Any non-empty text is kept in
                                                // reply. Only text containing "downloaded" ends the
                                                // wait early, and it then sets reply to exactly that
                                                // word.
                                                bool waiting = true;
                                                int tries = 0;
                                                string reply = "";
                                                while (waiting)
                                                {
                                                    if (tries >= 500)
                                                    {
                                                        break;
                                                    }
                                                    try
                                                    {
                                                        string readserialdata = Global.f.readserialdata;
                                                        if (!string.IsNullOrWhiteSpace(readserialdata))
                                                        {
                                                            reply = readserialdata;
                                                            // Contains is used rather than equality, and case is
                                                            // ignored, so a reply such as "File Downloaded OK"
                                                            // counts. Errors while reading, including
                                                            // ObjectDisposedException, just use up one try.
                                                            if (readserialdata.ToLower().ToString().Trim().Contains("downloaded"))
                                                            {
                                                                reply = "downloaded";
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    catch (ObjectDisposedException)
                                                    {
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    Thread.Sleep(10);
                                                    tries++;
                                                }
                                                // Only a confirmed "downloaded" reply lets the image
                                                // bytes go out. After a timeout, reply holds
                                                // whatever text was last seen or stays empty. In
                                                // that case only the header was ever sent.
                                                if (reply.ToLower().ToString().Trim() == "downloaded")
                                                {
                                                    try
                                                    {
                                                        // Clearing the field again means only text that
                                                        // arrives after the chunked send is checked for
                                                        // "installed".
                                                        Global.f.readserialdata = "";
                                                        SendByte.WriteWithChunk(compressedImageBytes);
                                                        try
                                                        {
                                                            // This second wait has the same 500 × 10 ms limit.
                                                            // Running out has no effect on what follows: the
                                                            // audio command is sent whether or not "installed"
                                                            // arrived.
                                                            bool installing = true;
                                                            int installTries = 0;
                                                            while (installing)
                                                            {
                                                                if (installTries >= 500)
                                                                {
                                                                    break;
                                                                }
                                                                try
                                                                {
                                                                    string readserialdata2 = Global.f.readserialdata;
                                                                    if (!string.IsNullOrWhiteSpace(readserialdata2))
                                                                    {
                                                                        if (readserialdata2.ToLower().ToString().Trim().Contains("installed"))
                                                                        {
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                                catch (ObjectDisposedException)
                                                                {
                                                                }
                                                                catch
                                                                {
                                                                }
                                                                Thread.Sleep(10);
                                                                installTries++;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        try
                                                        {
                                                            if (Global.f.playaudio)
                                                            {
                                                                // With playaudio set, the play command is one plain
                                                                // line ending in CR LF, sent only after the install
                                                                // wait has finished.
                                                                SendByte.WriteWithoutNewLine("playaudio\r\n");
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // The Android types send no image. They call the
                                                // configured androidApi with a query string
                                                // describing the payment. A blank androidApi shows a
                                                // message only when showMsg is true, and otherwise
                                                // does nothing.
                                                if (Global.f.displayType.Trim().ToLower() == "android" || Global.f.displayType.Trim().ToLower() == "androidfull")
                                                {
                                                    try
                                                    {
                                                        // androidApi is read once. If it is null, ToString
                                                        // throws, and the catch below shows and logs the
                                                        // error like any other failure here.
                                                        string androidApi = Global.f.androidApi;
                                                        if (androidApi.ToString().Trim().ToLower() != "")
                                                        {
                                                            if (androidApi.ToString().ToLower().Contains("https:"))
                                                            {
                                                                // For an https address, the process-wide
                                                                // ServicePointManager protocol set is replaced with
                                                                // TLS 1.0, 1.1 and 1.2. The change lasts for later
                                                                // .NET web requests in the process, not just this
                                                                // one.
                                                                ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
                                                            }
                                                            // Placeholders are replaced case-insensitively. Take
                                                            // orderid "A12", bankrrn "998877" and a local time
                                                            // of 14:05:09. The query becomes
                                                            // "?action=paymentsuccess&pa=1&orderid=A12&paytype=qr2&tx=998877&datetime="
                                                            // followed by the date digits and "140509". It is
                                                            // appended directly after androidApi.
                                                            string query = "?action=paymentsuccess&pa=1&orderid=*orderid*&paytype=qr2&tx=*rrn*&datetime=*datetime*";
                                                            query = Regex.Replace(query, "\\*orderid\\*", orderid.Trim(), RegexOptions.IgnoreCase);
                                                            query = Regex.Replace(query, "\\*datetime\\*", DateTime.Now.ToString("yyyyMMddHHmmss"), RegexOptions.IgnoreCase);
                                                            query = Regex.Replace(query, "\\*rrn\\*", bankrrn.Trim(), RegexOptions.IgnoreCase);
                                                            // The call has a 30 s timeout. The response body,
                                                            // error message and exception are joined and written
                                                            // through Writer.Write as a timestamped block,
                                                            // whether the call succeeded or not. On success with
                                                            // no error, the block ends in the body, a newline
                                                            // and " : ".
                                                            RestClient restClient3 = new RestClient(androidApi + query);
                                                            restClient3.Timeout = 30000;
                                                            RestRequest request = new RestRequest(Method.GET);
                                                            IRestResponse restResponse = restClient3.Execute(request);
                                                            string text3 = restResponse.Content;
                                                            try
                                                            {
                                                                text3 = string.Concat(new object[]
                                                                {
                                                                    text3,
                                                                    Environment.NewLine,
                                                                    restResponse.ErrorMessage,
                                                                    " : ",
                                                                    restResponse.ErrorException
                                                                });
                                                            }
                                                            catch
                                                            {
                                                            }
                                                            try
                                                            {
                                                                // Responses go through Writer.Write, while failures
                                                                // in this method go through Writer.Log. The two
                                                                // records are written separately.
                                                                Writer.Write(Environment.NewLine + DateTime.Now + Environment.NewLine + text3);
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (showMsg)
                                                            {
                                                                MessageBox.Show("ยังไม่ระบุ โปรแกรม Android Full พร้อมเพย์");
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Exceptions in the Android branch are handled here,
                                                        // not in the inner catch below. The message box and
                                                        // the log entry, with time, fixed prefix, message,
                                                        // type and stack trace, therefore appear once.
                                                        if (showMsg)
                                                        {
                                                            MessageBox.Show(ex.Message);
                                                        }
                                                        try
                                                        {
                                                            Writer.Log(string.Concat(new object[]
                                                            {
                                                                Environment.NewLine,
                                                                DateTime.Now,
                                                                Environment.NewLine,
                                                                "การจ่ายเงินเกิดผิดพลาด ",
                                                                ex.Message,
                                                                Environment.NewLine,
                                                                ex.GetType(),
                                                                Environment.NewLine,
                                                                ex.StackTrace
                                                            }));
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The MQTT types publish a JSON notice instead of an
                                                    // image. Global.f.mqttClient is shared across calls.
                                                    // It is created and connected on first use, and
                                                    // replaced by a new client and connection whenever
                                                    // it reports not connected. Each connection uses a
                                                    // new GUID as its client id, so a reconnect never
                                                    // reuses the old session's id.
                                                    if (Global.f.displayType.Trim().ToLower() == "mqtt" || Global.f.displayType.Trim().ToLower() == "mqttfull")
                                                    {
                                                        if (Global.f.mqttClient == null)
                                                        {
                                                            // The broker host is resolved through DNS and the
                                                            // first address returned is used. The port text goes
                                                            // through Convert.ToInt32, which throws on
                                                            // non-numeric text. The client is built with secure
                                                            // set to false and no certificates. Any exception
                                                            // here reaches the inner catch and is logged.
                                                            Global.f.mqttClient = new MqttClient(Dns.GetHostAddresses(Global.f.mqttdomain)[0], Convert.ToInt32(Global.f.mqttport), false, null, null, MqttSslProtocols.TLSv1_2);
                                                            Global.f.mqttClient.Connect(Guid.NewGuid().ToString(), Global.f.mqttusername, Global.f.mqttpassword);
                                                        }
                                                        if (!Global.f.mqttClient.IsConnected)
                                                        {
                                                            Global.f.mqttClient = new MqttClient(Dns.GetHostAddresses(Global.f.mqttdomain)[0], Convert.ToInt32(Global.f.mqttport), false, null, null, MqttSslProtocols.TLSv1_2);
                                                            Global.f.mqttClient.Connect(Guid.NewGuid().ToString(), Global.f.mqttusername, Global.f.mqttpassword);
                                                        }
                                                        // paidtimestamp is whole Unix seconds: current UTC
                                                        // time minus the Unix epoch, with the fraction
                                                        // dropped by the cast. For example, 90.7 seconds
                                                        // after the epoch gives 90.
                                                        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                                        long unixSeconds = (long)(DateTime.UtcNow - epoch).TotalSeconds;
                                                        // The JSON is built by concatenation. ref1 is
                                                        // orderid, ref2 is bankrrn and ref3 is empty. amount
                                                        // and amount_paid both carry amount as rewritten
                                                        // above, such as "฿25.00" when the logo exists.
                                                        // Every value, timestamp included, is a quoted
                                                        // string. A quote or backslash in any value would
                                                        // break the JSON, so the values must not contain
                                                        // one.
                                                        string payload = string.Concat(new object[]
                                                        {
                                                            "{\"ref1\": \"",
                                                            orderid,
                                                            "\",\"ref2\": \"",
                                                            bankrrn,
                                                            "\",\"ref3\": \"\",\"amount\": \"",
                                                            amount,
                                                            "\",\"amount_paid\": \"",
                                                            amount,
                                                            "\", \"paidtimestamp\": \"",
                                                            unixSeconds,
                                                            "\"}"
                                                        });
                                                        // Publish uses the library's default delivery
                                                        // settings for the configured topic. The payload is
                                                        // UTF-8, so the baht sign goes out as multi-byte
                                                        // text.
                                                        Global.f.mqttClient.Publish(Global.f.mqtttopic, System.Text.Encoding.UTF8.GetBytes(payload));
                                                    }
                                                    else
                                                    {
                                                        // The serial type sends one text line, and only when
                                                        // checkPort(showMsg) succeeds. The fields are pa=1,
                                                        // datetime carrying bankrrn, ref carrying orderid,
                                                        // then a second ref carrying the local time as
                                                        // yyyyMMddHHmmss. Nothing is sent if checkPort
                                                        // fails.
                                                        if (Global.f.displayType.Trim().ToLower() == "serial")
                                                        {
                                                            if (this.checkPort(showMsg))
                                                            {
                                                                this.Open(showMsg);
                                                                SendByte.Write(string.Concat(new string[]
                                                                {
                                                                    "pa=1&datetime=",
                                                                    bankrrn,
                                                                    "&ref=",
                                                                    orderid,
                                                                    "&ref=",
                                                                    DateTime.Now.ToString("yyyyMMddHHmmss")
                                                                }));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // serialjpg does not write through SendByte. It
                                                            // saves a compressed 16-bit bitmap to image.gen and
                                                            // passes the file, the port name and the baud rate
                                                            // to ConsoleCall.
                                                            if (Global.f.displayType.Trim().ToLower() == "serialjpg")
                                                            {
                                                                if (this.checkPort(showMsg))
                                                                {
                                                                    // bmpFile is turned into 16-bit pixel data by
                                                                    // ToBmp16 and then packed by ImageCompressor. The
                                                                    // length of compressed picks the timing row below.
                                                                    byte[] bmp16 = this.ToBmp16(bmpFile);
                                                                    byte[] compressed = new ImageCompressor().CompressAndSaveImage(bmp16);
                                                                    try
                                                                    {
                                                                        // serialType 1 selects MySerialCore and any other
                                                                        // value selects MySerial. The same choice is made
                                                                        // again for the port name and baud rate passed to
                                                                        // ConsoleCall. An open port is closed and disposed
                                                                        // first, each step in its own try, so a failed close
                                                                        // still lets the dispose and the transfer go ahead.
                                                                        if (Global.f.serialType != 1)
                                                                        {
                                                                            if (MySerial.comSerial != null && MySerial.comSerial.IsOpen)
                                                                            {
                                                                                try
                                                                                {
                                                                                    MySerial.comSerial.Close();
                                                                                }
                                                                                catch
                                                                                {
                                                                                }
                                                                                try
                                                                                {
                                                                                    MySerial.comSerial.Dispose();
                                                                                }
                                                                                catch
                                                                                {
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if (MySerialCore.comSerial != null && MySerialCore.comSerial.IsOpen)
                                                                            {
                                                                                try
                                                                                {
                                                                                    MySerialCore.comSerial.Close();
                                                                                }
                                                                                catch
                                                                                {
                                                                                }
                                                                                try
                                                                                {
                                                                                    MySerialCore.comSerial.Dispose();
                                                                                }
                                                                                catch
                                                                                {
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    catch
                                                                    {
                                                                    }
                                                                    // The defaults are delay 2 and value 1000. Only when
                                                                    // callconsoletype is exactly "dr-m3a"
                                                                    // (case-sensitive, untrimmed) and chunk rows exist
                                                                    // do rows of the form "min-max,seconds,value"
                                                                    // override them. The first row whose range holds
                                                                    // compressed.Length wins.
                                                                    int delay = 2;
                                                                    int value = 1000;
                                                                    if (Global.f.callconsoletype == "dr-m3a" && Global.f.chunk != null && Global.f.chunk.Length != 0)
                                                                    {
                                                                        try
                                                                        {
                                                                            for (int i = 0; i < Global.f.chunk.Length; i++)
                                                                            {
                                                                                string[] fields = Global.f.chunk[i].Split(new char[]
                                                                                {
                                                                                    ','
                                                                                });
                                                                                // Rows with fewer than three comma fields, or a
                                                                                // first field without a dash, are skipped. A
                                                                                // non-numeric number throws, which ends the search,
                                                                                // and the catch leaves delay and value as they are.
                                                                                if (fields.Length >= 3)
                                                                                {
                                                                                    string[] sizeRange = fields[0].ToString().Split(new char[]
                                                                                    {
                                                                                        '-'
                                                                                    });
                                                                                    // Both range ends are inclusive. With row
                                                                                    // "0-30000,1.5,512" and 20000 compressed bytes, the
                                                                                    // row matches.
                                                                                    if (sizeRange.Length >= 2 && compressed.Length >= Convert.ToInt32(sizeRange[0]) && compressed.Length <= Convert.ToInt32(sizeRange[1]))
                                                                                    {
                                                                                        // Seconds become milliseconds. For 1.5 that is 1500.
                                                                                        // Convert.ToInt32 rounds halves to even, so 1.2345
                                                                                        // gives 1234.
                                                                                        delay = Convert.ToInt32(Convert.ToDouble(fields[1].ToString()) * 1000.0);
                                                                                        value = Convert.ToInt32(fields[2].ToString());
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        catch
                                                                        {
                                                                        }
                                                                    }
                                                                    // image.gen in the application folder is overwritten
                                                                    // on every call and given to ConsoleCall.start by
                                                                    // path. The method then sleeps 100 ms before leaving
                                                                    // this branch.
                                                                    File.WriteAllBytes(Application.StartupPath + "\\image.gen", compressed);
                                                                    ConsoleCall consoleCall = new ConsoleCall();
                                                                    consoleCall.start((Global.f.serialType != 1) ? MySerial.portName : MySerialCore.portName, (Global.f.serialType != 1) ? MySerial.baudRate.ToString() : MySerialCore.baudRate.ToString(), Application.StartupPath + "\\image.gen", Global.f.callconsoletype, delay, value);
                                                                    Thread.Sleep(100);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // serialhd sends the 16-bit bitmap first. If
                                                                // Global.f.atsuccess is not blank, it waits 500 ms
                                                                // and then sends that text plus a newline.
                                                                if (Global.f.displayType.Trim().ToLower() == "serialhd")
                                                                {
                                                                    if (this.checkPort(showMsg))
                                                                    {
                                                                        this.Open(showMsg);
                                                                        SendByte.Write(this.ToBmp16(bmpFile));
                                                                        if (!string.IsNullOrWhiteSpace(Global.f.atsuccess))
                                                                        {
                                                                            Thread.Sleep(500);
                                                                            SendByte.Write(Global.f.atsuccess + Environment.NewLine);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Any other non-Wi-Fi type, including unknown names,
                                                                    // sends the 16-bit bitmap over the serial port. This
                                                                    // only happens when checkPort passes.
                                                                    if (this.checkPort(showMsg))
                                                                    {
                                                                        this.Open(showMsg);
                                                                        SendByte.Write(this.ToBmp16(bmpFile));
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Fullscreen scales the composed screen to 240x320 and sends
                                    // Global.f.RGB565 output over the serial port, not ToBmp16.
                                    // bmpFile2 is a separate copy from the one shown on screen.
                                    Bitmap bitmap2 = (Bitmap)background;
                                    Bitmap resized2 = new Bitmap(bitmap2, new Size(240, 320));
                                    Bitmap bmpFile2 = new Bitmap(bitmap2, new Size(240, 320));
                                    try
                                    {
                                        Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                        {
                                            Global.mainform.pictureBox1.Image = resized2;
                                        });
                                    }
                                    catch
                                    {
                                    }
                                    if (this.checkPort(showMsg))
                                    {
                                        this.Open(showMsg);
                                        SendByte.Write(Global.f.RGB565(bmpFile2));
                                    }
                                }
                            }
                            else
                            {
                                // In the wifi type none of the payment values are drawn. An
                                // advertising image is chosen, scaled to 800x480 landscape,
                                // compressed and uploaded to wifijpgApi1.
                                if (Global.f.displayType.Trim().ToLower() == "wifi")
                                {
                                    byte[] compressedImageBytes = null;
                                    try
                                    {
                                        Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                        {
                                            Global.mainform.pictureBox1.Image = null;
                                        });
                                    }
                                    catch
                                    {
                                    }
                                    // Candidates are files directly inside adsvideo under the
                                    // resource folder. A file qualifies when its lower-cased
                                    // extension, dot included (such as ".jpg"), is found in
                                    // Global.f.imageExtensions. If the folder is missing, GetFiles
                                    // throws and the inner catch logs it. When no file qualifies,
                                    // background.jpg is used.
                                    string filename = "";
                                    string path = Transaction.resource_folder + "adsvideo\\";
                                    var imageExtensions = Global.f.imageExtensions;
                                    string[] files = Directory.GetFiles(path, "*.*");
                                    string[] images = files.Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray<string>();
                                    if (images.Length != 0)
                                    {
                                        // A new Random is created on each call, and
                                        // Next(images.Length) returns an index from 0 to Length-1.
                                        Random random = new Random();
                                        filename = images[random.Next(images.Length)];
                                    }
                                    else
                                    {
                                        filename = Transaction.resource_folder + "background.jpg";
                                    }
                                    if (string.IsNullOrWhiteSpace(filename))
                                    {
                                        filename = Transaction.resource_folder + "background.jpg";
                                    }
                                    // The chosen file is decoded, copied into a new 800x480
                                    // bitmap, and disposed straight away. That releases the file's
                                    // lock, and only the copy is shown and encoded. The cast needs
                                    // a raster image; a metafile would throw and be logged.
                                    Bitmap picked = (Bitmap)Image.FromFile(filename);
                                    Bitmap resized = new Bitmap(picked, new Size(800, 480));
                                    picked.Dispose();
                                    try
                                    {
                                        Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                        {
                                            Global.mainform.pictureBox1.Image = resized;
                                        });
                                    }
                                    catch
                                    {
                                    }
                                    byte[] jpegBytes;
                                    using (MemoryStream memoryStream5 = new MemoryStream())
                                    {
                                        resized.Save(memoryStream5, ImageFormat.Jpeg);
                                        jpegBytes = memoryStream5.ToArray();
                                    }
                                    // The cap is imagesize kilobytes of 1024 bytes. When the first
                                    // JPEG is over it, quality steps down by 5 from 100. That
                                    // allows at most 20 encodes, and the loop stops at the first
                                    // result within the cap.
                                    if (Global.f.imagesize > 0)
                                    {
                                        int maxBytes = Global.f.imagesize * 1024;
                                        int quality = 100;
                                        if (jpegBytes.Length > maxBytes)
                                        {
                                            while (quality > 0)
                                            {
                                                using (MemoryStream memoryStream6 = new MemoryStream())
                                                {
                                                    // Saving with explicit EncoderParameters fixes the
                                                    // quality value. The first Save above left quality
                                                    // at the codec's default.
                                                    ImageCodecInfo encoder3 = (from _ in ImageCodecInfo.GetImageDecoders()
                                                                               where _.FormatID == ImageFormat.Jpeg.Guid
                                                                               select _).FirstOrDefault<ImageCodecInfo>();
                                                    EncoderParameters encoderParameters3 = new EncoderParameters(1);
                                                    encoderParameters3.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                                                    resized.Save(memoryStream6, encoder3, encoderParameters3);
                                                    compressedImageBytes = memoryStream6.ToArray();
                                                }
                                                // quality is lowered after each encode, so the last
                                                // value tried is 5. The loop exits once quality
                                                // reaches 0, and the quality-5 bytes remain in
                                                // compressedImageBytes.
                                                quality -= 5;
                                                if (compressedImageBytes.Length <= maxBytes)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            compressedImageBytes = jpegBytes;
                                        }
                                    }
                                    else
                                    {
                                        compressedImageBytes = jpegBytes;
                                    }
                                    try
                                    {
                                        Global.mainform.label31.Invoke((MethodInvoker)delegate
                                        {
                                            Global.mainform.label31.Text = compressedImageBytes.Length.ToString();
                                        });
                                    }
                                    catch
                                    {
                                    }
                                    // The upload is a multipart POST to upload.php with a 10 s
                                    // timeout and one field, "file". The file is named after the
                                    // current tick count with a .jpg extension and the type
                                    // image/jpg. The response is not read.
                                    RestClient restClient4 = new RestClient(Global.f.wifijpgApi1 + "upload.php");
                                    restClient4.Timeout = 10000;
                                    RestRequest restRequest3 = new RestRequest(Method.POST);
                                    restRequest3.AlwaysMultipartFormData = true;
                                    restRequest3.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "image/jpg");
                                    restClient4.Execute(restRequest3);
                                    try
                                    {
                                        // When playaudio is set, a plain GET goes to audio.php on
                                        // the same base address. Its errors are ignored, so a
                                        // failed audio call never reaches the logging catch.
                                        if (Global.f.playaudio)
                                        {
                                            RestClient restClient5 = new RestClient(Global.f.wifijpgApi1 + "audio.php");
                                            restClient5.Timeout = 10000;
                                            RestRequest restRequest4 = new RestRequest(Method.GET);
                                            restClient5.Execute(restRequest4);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                else if (Global.f.displayType.Trim().ToLower() == "wifijpg")
                                {
                                    byte[] compressedImageBytes = null;
                                    try
                                    {
                                        Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                        {
                                            Global.mainform.pictureBox1.Image = null;
                                        });
                                    }
                                    catch
                                    {
                                    }
                                    string filename = "";
                                    string path2 = Transaction.resource_folder + "adsvideo\\";
                                    var imageExtensions2 = Global.f.imageExtensions;
                                    string[] files2 = Directory.GetFiles(path2, "*.*");
                                    string[] images = files2.Where(file => imageExtensions2.Contains(Path.GetExtension(file).ToLower())).ToArray<string>();
                                    if (images.Length != 0)
                                    {
                                        Random random2 = new Random();
                                        filename = images[random2.Next(images.Length)];
                                    }
                                    else
                                    {
                                        filename = Transaction.resource_folder + "background.jpg";
                                    }
                                    if (string.IsNullOrWhiteSpace(filename))
                                    {
                                        filename = Transaction.resource_folder + "background.jpg";
                                    }
                                    Bitmap picked = (Bitmap)Image.FromFile(filename);
                                    // Scaling ignores the source's aspect ratio. A landscape
                                    // advert is stretched to fill 480x800.
                                    Bitmap resized = new Bitmap(picked, new Size(480, 800));
                                    picked.Dispose();
                                    try
                                    {
                                        Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                        {
                                            Global.mainform.pictureBox1.Image = resized;
                                        });
                                    }
                                    catch
                                    {
                                    }
                                    byte[] jpegBytes;
                                    using (MemoryStream memoryStream7 = new MemoryStream())
                                    {
                                        resized.Save(memoryStream7, ImageFormat.Jpeg);
                                        jpegBytes = memoryStream7.ToArray();
                                    }
                                    // For example, imagesize 40 gives a cap of 40960 bytes. If
                                    // quality 100 gives 70000 bytes, 95 gives 52000 and 90 gives
                                    // 39000, the loop stops after the third encode and the
                                    // 39000-byte version is uploaded.
                                    if (Global.f.imagesize > 0)
                                    {
                                        int maxBytes = Global.f.imagesize * 1024;
                                        int quality = 100;
                                        if (jpegBytes.Length > maxBytes)
                                        {
                                            while (quality > 0)
                                            {
                                                using (MemoryStream memoryStream8 = new MemoryStream())
                                                {
                                                    ImageCodecInfo encoder4 = (from _ in ImageCodecInfo.GetImageDecoders()
                                                                               where _.FormatID == ImageFormat.Jpeg.Guid
                                                                               select _).FirstOrDefault<ImageCodecInfo>();
                                                    EncoderParameters encoderParameters4 = new EncoderParameters(1);
                                                    encoderParameters4.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                                                    resized.Save(memoryStream8, encoder4, encoderParameters4);
                                                    compressedImageBytes = memoryStream8.ToArray();
                                                }
                                                quality -= 5;
                                                if (compressedImageBytes.Length <= maxBytes)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            compressedImageBytes = jpegBytes;
                                        }
                                    }
                                    else
                                    {
                                        compressedImageBytes = jpegBytes;
                                    }
                                    try
                                    {
                                        Global.mainform.label31.Invoke((MethodInvoker)delegate
                                        {
                                            Global.mainform.label31.Text = compressedImageBytes.Length.ToString();
                                        });
                                    }
                                    catch
                                    {
                                    }
                                    // This is the same multipart upload as the wifi branch. Only
                                    // the image orientation differs between the two Wi-Fi HTTP
                                    // types.
                                    RestClient restClient6 = new RestClient(Global.f.wifijpgApi1 + "upload.php");
                                    restClient6.Timeout = 10000;
                                    RestRequest restRequest5 = new RestRequest(Method.POST);
                                    restRequest5.AlwaysMultipartFormData = true;
                                    restRequest5.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "image/jpg");
                                    restClient6.Execute(restRequest5);
                                    try
                                    {
                                        if (Global.f.playaudio)
                                        {
                                            RestClient restClient7 = new RestClient(Global.f.wifijpgApi1 + "audio.php");
                                            restClient7.Timeout = 10000;
                                            RestRequest restRequest6 = new RestRequest(Method.GET);
                                            restClient7.Execute(restRequest6);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    // The remaining Wi-Fi type, wifi1, builds the same kind of
                                    // advertising JPEG. Global.f.portrait picks the size: 800x480
                                    // when false, 480x800 when true. The result is sent over the
                                    // serial link with the payload exchange rather than over HTTP.
                                    byte[] compressedImageBytes = null;
                                    if (!Global.f.portrait)
                                    {
                                        try
                                        {
                                            Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                            {
                                                Global.mainform.pictureBox1.Image = null;
                                            });
                                        }
                                        catch
                                        {
                                        }
                                        string filename = "";
                                        string path3 = Transaction.resource_folder + "adsvideo\\";
                                        var imageExtensions3 = Global.f.imageExtensions;
                                        string[] files3 = Directory.GetFiles(path3, "*.*");
                                        string[] images = files3.Where(file => imageExtensions3.Contains(Path.GetExtension(file).ToLower())).ToArray<string>();
                                        if (images.Length != 0)
                                        {
                                            Random random3 = new Random();
                                            filename = images[random3.Next(images.Length)];
                                        }
                                        else
                                        {
                                            filename = Transaction.resource_folder + "background.jpg";
                                        }
                                        if (string.IsNullOrWhiteSpace(filename))
                                        {
                                            filename = Transaction.resource_folder + "background.jpg";
                                        }
                                        // As in the HTTP branches, the decoded file is disposed
                                        // straight after copying, so the adsvideo file is not held
                                        // open.
                                        Bitmap picked = (Bitmap)Image.FromFile(filename);
                                        Bitmap resized = new Bitmap(picked, new Size(800, 480));
                                        picked.Dispose();
                                        try
                                        {
                                            Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                            {
                                                Global.mainform.pictureBox1.Image = resized;
                                            });
                                        }
                                        catch
                                        {
                                        }
                                        byte[] jpegBytes;
                                        using (MemoryStream memoryStream9 = new MemoryStream())
                                        {
                                            resized.Save(memoryStream9, ImageFormat.Jpeg);
                                            jpegBytes = memoryStream9.ToArray();
                                        }
                                        if (Global.f.imagesize > 0)
                                        {
                                            // The same size cap applies as in the HTTP types, so
                                            // one imagesize setting governs every JPEG this method
                                            // sends.
                                            int maxBytes = Global.f.imagesize * 1024;
                                            int quality = 100;
                                            if (jpegBytes.Length > maxBytes)
                                            {
                                                while (quality > 0)
                                                {
                                                    using (MemoryStream memoryStream10 = new MemoryStream())
                                                    {
                                                        ImageCodecInfo encoder5 = (from _ in ImageCodecInfo.GetImageDecoders()
                                                                                   where _.FormatID == ImageFormat.Jpeg.Guid
                                                                                   select _).FirstOrDefault<ImageCodecInfo>();
                                                        EncoderParameters encoderParameters5 = new EncoderParameters(1);
                                                        encoderParameters5.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                                                        resized.Save(memoryStream10, encoder5, encoderParameters5);
                                                        compressedImageBytes = memoryStream10.ToArray();
                                                    }
                                                    quality -= 5;
                                                    if (compressedImageBytes.Length <= maxBytes)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                compressedImageBytes = jpegBytes;
                                            }
                                        }
                                        else
                                        {
                                            compressedImageBytes = jpegBytes;
                                        }
                                        try
                                        {
                                            // label31 is updated before anything is written to the
                                            // port, so the byte count shows even if the exchange
                                            // below times out.
                                            Global.mainform.label31.Invoke((MethodInvoker)delegate
                                            {
                                                Global.mainform.label31.Text = compressedImageBytes.Length.ToString();
                                            });
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                            {
                                                Global.mainform.pictureBox1.Image = null;
                                            });
                                        }
                                        catch
                                        {
                                        }
                                        string filename = "";
                                        string path4 = Transaction.resource_folder + "adsvideo\\";
                                        var imageExtensions4 = Global.f.imageExtensions;
                                        string[] files4 = Directory.GetFiles(path4, "*.*");
                                        string[] images = files4.Where(file => imageExtensions4.Contains(Path.GetExtension(file).ToLower())).ToArray<string>();
                                        if (images.Length != 0)
                                        {
                                            Random random4 = new Random();
                                            filename = images[random4.Next(images.Length)];
                                        }
                                        else
                                        {
                                            filename = Transaction.resource_folder + "background.jpg";
                                        }
                                        if (string.IsNullOrWhiteSpace(filename))
                                        {
                                            filename = Transaction.resource_folder + "background.jpg";
                                        }
                                        // The portrait path reads from the same adsvideo folder
                                        // and uses the same background.jpg fallback. Only the
                                        // target size differs.
                                        Bitmap picked = (Bitmap)Image.FromFile(filename);
                                        Bitmap resized = new Bitmap(picked, new Size(480, 800));
                                        picked.Dispose();
                                        try
                                        {
                                            Global.mainform.pictureBox1.Invoke((MethodInvoker)delegate
                                            {
                                                Global.mainform.pictureBox1.Image = resized;
                                            });
                                        }
                                        catch
                                        {
                                        }
                                        byte[] jpegBytes;
                                        using (MemoryStream memoryStream11 = new MemoryStream())
                                        {
                                            resized.Save(memoryStream11, ImageFormat.Jpeg);
                                            jpegBytes = memoryStream11.ToArray();
                                        }
                                        if (Global.f.imagesize > 0)
                                        {
                                            int maxBytes = Global.f.imagesize * 1024;
                                            int quality = 100;
                                            if (jpegBytes.Length > maxBytes)
                                            {
                                                while (quality > 0)
                                                {
                                                    using (MemoryStream memoryStream12 = new MemoryStream())
                                                    {
                                                        ImageCodecInfo encoder6 = (from _ in ImageCodecInfo.GetImageDecoders()
                                                                                   where _.FormatID == ImageFormat.Jpeg.Guid
                                                                                   select _).FirstOrDefault<ImageCodecInfo>();
                                                        EncoderParameters encoderParameters6 = new EncoderParameters(1);
                                                        encoderParameters6.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                                                        resized.Save(memoryStream12, encoder6, encoderParameters6);
                                                        compressedImageBytes = memoryStream12.ToArray();
                                                    }
                                                    quality -= 5;
                                                    if (compressedImageBytes.Length <= maxBytes)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                compressedImageBytes = jpegBytes;
                                            }
                                        }
                                        else
                                        {
                                            compressedImageBytes = jpegBytes;
                                        }
                                        try
                                        {
                                            Global.mainform.label31.Invoke((MethodInvoker)delegate
                                            {
                                                Global.mainform.label31.Text = compressedImageBytes.Length.ToString();
                                            });
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    // Both orientation branches assign compressedImageBytes, so
                                    // the send runs whenever compression finished without
                                    // throwing.
                                    if (compressedImageBytes != null)
                                    {
                                        // Open(showMsg) prepares the port before the header. The
                                        // exchange then runs in order: header
                                        // "payload:<ticks>,<length>", a wait of up to 500 polls of
                                        // 10 ms for "downloaded", the chunked bytes, a similar
                                        // wait for "installed", and finally an optional
                                        // "playaudio" line.
                                        this.Open(showMsg);
                                        Global.f.readserialdata = "";
                                        SendByte.WriteWithoutNewLine(string.Concat(new string[]
                                        {
                                            "payload:",
                                            DateTime.Now.Ticks.ToString(),
                                            ",",
                                            compressedImageBytes.Length.ToString(),
                                            System.Environment.NewLine
                                        }));
                                        bool waiting = true;
                                        int tries = 0;
                                        string reply = "";
                                        // The loop ends early only on text containing
                                        // "downloaded". Other non-empty text is kept in reply, so
                                        // the equality check after the loop fails and the image is
                                        // not sent.
                                        while (waiting)
                                        {
                                            if (tries >= 500)
                                            {
                                                break;
                                            }
                                            try
                                            {
                                                string readserialdata3 = Global.f.readserialdata;
                                                if (!string.IsNullOrWhiteSpace(readserialdata3))
                                                {
                                                    reply = readserialdata3;
                                                    if (readserialdata3.ToLower().ToString().Trim().Contains("downloaded"))
                                                    {
                                                        reply = "downloaded";
                                                        break;
                                                    }
                                                }
                                            }
                                            catch (ObjectDisposedException)
                                            {
                                            }
                                            catch
                                            {
                                            }
                                            Thread.Sleep(10);
                                            tries++;
                                        }
                                        // Without "downloaded", the method ends with only the
                                        // header written. The device gets no image bytes and no
                                        // audio command.
                                        if (reply.ToLower().ToString().Trim() == "downloaded")
                                        {
                                            try
                                            {
                                                Global.f.readserialdata = "";
                                                // readserialdata is cleared first, so only replies
                                                // to the chunked bytes are checked for "installed".
                                                // Errors from the send itself are swallowed by the
                                                // surrounding try.
                                                SendByte.WriteWithChunk(compressedImageBytes);
                                                try
                                                {
                                                    bool installing = true;
                                                    int installTries = 0;
                                                    while (installing)
                                                    {
                                                        if (installTries >= 500)
                                                        {
                                                            break;
                                                        }
                                                        try
                                                        {
                                                            string readserialdata4 = Global.f.readserialdata;
                                                            if (!string.IsNullOrWhiteSpace(readserialdata4))
                                                            {
                                                                if (readserialdata4.ToLower().ToString().Trim().Contains("installed"))
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        catch (ObjectDisposedException)
                                                        {
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        Thread.Sleep(10);
                                                        installTries++;
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    // The audio command goes out after the install wait,
                                                    // whether that wait ended on "installed" or after
                                                    // 500 polls.
                                                    if (Global.f.playaudio)
                                                    {
                                                        SendByte.WriteWithoutNewLine("playaudio\r\n");
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            // Exceptions from the display work above that were not swallowed in
                            // place end up here. A message box appears only when showMsg is true.
                            // Then a log entry is written with the time, a fixed Thai prefix, the
                            // message, the exception type and the stack trace.
                            if (showMsg)
                            {
                                MessageBox.Show(ex2.Message);
                            }
                            // Logging failures are swallowed so the catch does not throw. The
                            // MessageBox call above sits outside this try, so an exception from it
                            // goes to the outer catch.
                            try
                            {
                                Writer.Log(string.Concat(new object[]
                                {
                                    Environment.NewLine,
                                    DateTime.Now,
                                    Environment.NewLine,
                                    "การจ่ายเงินเกิดผิดพลาด ",
                                    ex2.Message,
                                    Environment.NewLine,
                                    ex2.GetType(),
                                    Environment.NewLine,
                                    ex2.StackTrace
                                }));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch (Exception ex4)
                {
                    // This catches what the inner handler cannot: a null displayType at the first
                    // check, a failure from the SetDisplay dialog, or an exception from the inner
                    // catch's MessageBox. The log format is the same.
                    if (showMsg)
                    {
                        MessageBox.Show(ex4.Message);
                    }
                    try
                    {
                        Writer.Log(string.Concat(new object[]
                        {
                            Environment.NewLine,
                            DateTime.Now,
                            Environment.NewLine,
                            "การจ่ายเงินเกิดผิดพลาด ",
                            ex4.Message,
                            Environment.NewLine,
                            ex4.GetType(),
                            Environment.NewLine,
                            ex4.StackTrace
                        }));
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // This runs on success and failure alike. It releases background.png's file
                    // handle and the logo file, each only if it was loaded. An exception during
                    // disposal is swallowed.
                    try
                    {
                        if (background != null)
                        {
                            background.Dispose();
                        }
                        if (graphics != null)
                        {
                            graphics.Dispose();
                        }
                        if (logo != null)
                        {
                            logo.Dispose();
                        }
                        if (image3 != null)
                        {
                            image3.Dispose();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
