/*
 * Builds a "payment failed" screen and delivers it to whichever customer display
 * Global.f.displayType names. For the locally drawn types, the amount and bank reference are
 * painted onto fail.jpg and scaled. The scaled image is shown in the main form's picture box and
 * sent as serial bytes, an HTTP upload, an MQTT message, a URL call or a console job. The three
 * API types skip drawing; they pick a random picture from the receipt folder, JPEG-encode it under
 * an optional size cap, and upload it or push it over serial with an acknowledgement handshake.
 * Everything runs under Global.f.lockscreen, and errors inside the try blocks are logged, and
 * shown only when showMsg is set.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using RestSharp;
using System.Threading;
using ZXing;
using System.Drawing.Drawing2D;
using uPLibrary.Networking.M2Mqtt;

namespace QrDisplayFree.Class
{
    public partial class DisPlayQR
    {
        /// <summary>
        /// The amount is drawn or sent only through its leading numeric part, with a prefix added.
        /// orderid and bankrrn feed the serial text, URL placeholders and MQTT payload. showMsg is
        /// passed to checkPort and Open, and decides whether caught errors pop up a message box.
        /// Passing null for any string parameter throws before any try block is entered.
        /// </summary>
        public void ShowFail(string amount, string orderid, string invoiceid, string mnoid, string qrcode_id, string bankrrn, bool showMsg)
        {
            // Only one screen update runs at a time. A second caller blocks here until this call
            // finishes, including its HTTP timeouts of up to 30 seconds and serial waits of about
            // 5 seconds each.
            lock (Global.f.lockscreen)
            {
                // These trims sit outside every try block, so a null argument raises
                // NullReferenceException straight to the caller instead of being logged.
                orderid = orderid.Trim();
                invoiceid = invoiceid.Trim();
                mnoid = mnoid.Trim();
                qrcode_id = qrcode_id.Trim();
                amount = amount.Trim();
                bankrrn = bankrrn.Trim();
                Size siz;
                // The disposable objects are declared before the try so the finally block can
                // release whichever of them were actually created.
                Image background = null;
                Image image2 = null;
                Image failIcon = null;
                Graphics g = null;
                string currencysymbol = "";
                try
                {
                    // An empty setting opens the display setup dialog modally and draws nothing.
                    // The lock stays held until the dialog closes, and the return still passes
                    // through finally. A null displayType throws here and is caught by the outer
                    // catch.
                    if (Global.f.displayType.Trim().ToLower() == "")
                    {
                        MessageBox.Show("Please select display type (PORT / Serial port / Refresh api / USB HID)");
                        Forms.SetDisplay setDisplay = new Forms.SetDisplay();
                        setDisplay.ShowDialog();
                        return;
                    }

                    try
                    {
                        // currencysymbol starts empty, so this always selects the baht sign. It is
                        // used only in the layout without fail.png.
                        if (string.IsNullOrEmpty(currencysymbol))
                        {
                            currencysymbol = @"฿";
                        }
                        // The three API types take the else branch far below and send a
                        // receipt-folder picture. Every other type draws the failure screen on
                        // fail.jpg here.
                        if (Global.f.displayType.Trim().ToLower() != "wificallphpapi" && Global.f.displayType.Trim().ToLower() != "wificallfilenewapi" && Global.f.displayType.Trim().ToLower() != "customapi")
                        {
                            // The preview is cleared first. Invoke runs the assignment on the UI
                            // thread, and the empty catch keeps a missing or closed form from
                            // stopping the send.
                            try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = null)); } catch { }
                            // fail.jpg must exist in the resource folder. If it is missing,
                            // FileNotFoundException is caught by the inner catch and logged, and
                            // nothing is sent. Image.FromFile keeps the file locked until
                            // background is disposed in finally.
                            background = Image.FromFile(Transaction.resource_folder + "fail.jpg");
                            g = Graphics.FromImage(background);
                            // fail.png is optional. Its presence switches the layout to an icon
                            // beside a minus-prefixed amount; without it, a currency-prefixed
                            // amount is centred alone.
                            if (File.Exists(Transaction.resource_folder + "fail.png"))
                            {
                                failIcon = Image.FromFile(Transaction.resource_folder + "fail.png");
                            }

                            // The shared Transaction.font is replaced on every call. It is used
                            // both to measure and to draw the amount, so the centring arithmetic
                            // below depends on this 36-pixel bold size.
                            Transaction.font = new Font("HelveticaNeue-Medium", 36, FontStyle.Bold, GraphicsUnit.Pixel);
                            if (failIcon != null)
                            {
                                // Keeps only the leading digits and commas, one following
                                // character and up to two more digits. For example, "1,250.50 THB"
                                // becomes "-1,250.50" and "12.345" becomes "-12.34". Text that
                                // starts with no digit gives an empty match, leaving just "-".
                                amount = "-" + Regex.Match(amount, "^[0-9,]+.?[0-9]{0,2}").Value;


                                // The measured width lets the icon and the text be centred
                                // together as one group.
                                Size textSize = TextRenderer.MeasureText(amount, Transaction.font);
                                siz = background.Size;
                                // The icon's left edge is placed so the whole icon-plus-text group
                                // is centred, nudged 4 pixels right. Worked example: a 480-wide
                                // background, 200-wide text and 40-wide icon give (480-200-40)/2+4
                                // = 124.
                                g.DrawImage(failIcon, (siz.Width - textSize.Width - failIcon.Width) / 2 + 4, 230, failIcon.Width, failIcon.Height);

                                var f3 = Transaction.font;
                                var b1 = Brushes.Black;
                                siz = background.Size;
                                // The text starts where the icon ends, less the 4-pixel nudge.
                                // With the same numbers, (480-200+40)/2 = 160, so the icon spans
                                // 124 to 164 and overlaps the text start by 4 pixels.
                                g.DrawString(amount, f3, b1, (siz.Width - textSize.Width + failIcon.Width) / 2, 230);


                                // The bank reference uses a small font in the default point unit.
                                // It is left-aligned at x 10, y 280, below the amount row at y
                                // 230.
                                var f4 = new Font("HelveticaNeue-Medium", 5);
                                g.DrawString(bankrrn, f4, b1, 10, 280);
                            }
                            else
                            {
                                // Without an icon the amount gets the currency prefix, so "250"
                                // becomes "฿250".
                                amount = currencysymbol + Regex.Match(amount, "^[0-9,]+.?[0-9]{0,2}").Value;


                                Size textSize = TextRenderer.MeasureText(amount, Transaction.font);

                                var f3 = Transaction.font;
                                var b1 = Brushes.Black;
                                siz = background.Size;
                                // The amount is centred alone: a 480-wide background and 120-wide
                                // text give x = (480-120)/2 = 180.
                                g.DrawString(amount, f3, b1, (siz.Width - textSize.Width) / 2, 230);

                                var f4 = new Font("HelveticaNeue-Medium", 5);
                                g.DrawString(bankrrn, f4, b1, 10, 280);
                            }

                            // "wificallfile" alone takes the 240x320 RGB565 path in the else
                            // below. Every other locally drawn type is scaled to 320x480 and
                            // dispatched by type here.
                            if (Global.f.displayType.Trim().ToLower() != "wificallfile")
                            {
                                Bitmap bitmap = (Bitmap)background;
                                // The bitmap is rescaled into a new bitmap independent of background.
                                // This lets the finally block dispose background while the preview
                                // still shows this copy.
                                Bitmap bitmap320x480 = new Bitmap(bitmap, new Size(
                                            320, 480));

                                // A second, identical copy is used for every send below, so
                                // encoding and conversion never touch the bitmap handed to the
                                // picture box.
                                Bitmap bitmaporginal = new Bitmap(bitmap, new Size(
                                          320, 480));

                                // The preview gets the 320x480 copy. Errors from the UI thread are
                                // ignored so they cannot block delivery.
                                try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = bitmap320x480)); } catch { }


                                orderid = orderid.Trim();
                                invoiceid = invoiceid.Trim();
                                mnoid = mnoid.Trim();
                                qrcode_id = qrcode_id.Trim();
                                amount = amount.Trim();
                                bankrrn = bankrrn.Trim();



                                if (Global.f.displayType.Trim().ToLower() == "wificall")
                                {
                                }
                                else if (Global.f.displayType.Trim().ToLower() == "wificallraw")
                                {
                                    // "wificallraw" JPEG-encodes the screen, shrinks it under the
                                    // optional size cap, and uploads it over HTTP to
                                    // Global.f.wifijpgApi.
                                    byte[] compressedImageBytes = null;
                                    byte[] bytes;
                                    using (var ms = new MemoryStream())
                                    {
                                        // This first encode uses the default JPEG quality. It is
                                        // kept as-is whenever no cap applies or it already fits.
                                        bitmaporginal.Save(ms, ImageFormat.Jpeg);
                                        bytes = ms.ToArray();
                                    }

                                    // Global.f.imagesize is a limit in kilobytes. Zero or a
                                    // negative value disables the cap, and the default-quality
                                    // bytes are sent.
                                    if (Global.f.imagesize > 0)
                                    {
                                        // For example, imagesize 50 gives 50 * 1024 = 51200 bytes.
                                        int maxSizeInBytes = Global.f.imagesize * 1024;
                                        int quality = 100;

                                        if (bytes.Length > maxSizeInBytes)
                                        {
                                            // If the image is larger than maxSizeInBytes, reduce the quality
                                            while (quality > 0)
                                            {
                                                // Each pass re-encodes bitmaporginal at the current
                                                // quality, stepping 100, 95, 90 and down to 5, so at
                                                // most 20 encodes run. If even quality 5 is over the
                                                // cap, the loop ends and that last result is sent
                                                // anyway.
                                                using (MemoryStream outStream = new MemoryStream())
                                                {
                                                    System.Drawing.Imaging.ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                    System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                                                    encoderParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                    bitmaporginal.Save(outStream, jpegCodec, encoderParams);
                                                    compressedImageBytes = outStream.ToArray();
                                                }

                                                quality -= 5; // Decrease quality further
                                                // The first encode at or under the cap is kept. The
                                                // quality decrement just before it has no further
                                                // effect once the loop breaks.
                                                if (compressedImageBytes.Length <= maxSizeInBytes)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When the default encode already fits, it is sent
                                            // unchanged and no quality loop runs.
                                            compressedImageBytes = bytes;
                                        }
                                    }
                                    else
                                    {
                                        compressedImageBytes = bytes;
                                    }


                                    // label31 shows the byte count actually sent, so the effect of
                                    // the size cap can be checked on screen.
                                    try { Global.mainform.label31.Invoke((Action)(() => Global.mainform.label31.Text = compressedImageBytes.Length.ToString())); } catch { }

                                    // The upload is a multipart POST to upload.php under
                                    // Global.f.wifijpgApi with a 10-second timeout. The file field
                                    // is imageFiledata, and the file name comes from the current
                                    // ticks, so each upload has a distinct name. The response is
                                    // not inspected.
                                    RestClient restClient = new RestClient(Global.f.wifijpgApi + @"upload.php");
                                    restClient.Timeout = 10000;
                                    RestRequest request = new RestRequest(Method.POST);
                                    request.AlwaysMultipartFormData = true;

                                    request.AddFile("imageFiledata", compressedImageBytes, DateTime.Now.Ticks + ".jpg");
                                    restClient.Execute(request);
                                    try
                                    {
                                        // When audio is enabled, a separate GET to playaudio.php
                                        // follows the upload. Any failure in it is swallowed.
                                        if (Global.f.playaudio)
                                        {
                                            RestClient restClient1 = new RestClient(Global.f.wifijpgApi + @"playaudio.php");
                                            restClient1.Timeout = 10000;
                                            RestRequest request1 = new RestRequest(Method.GET);
                                            restClient1.Execute(request1);
                                        }
                                    }
                                    catch { }
                                }
                                else if (Global.f.displayType.Trim().ToLower() == "connectserialcoreapi")
                                {
                                    // "connectserialcoreapi" sends the same capped JPEG over
                                    // serial, using an announce, acknowledge, send, confirm
                                    // exchange with the device.
                                    byte[] compressedImageBytes = null;
                                    byte[] bytes;
                                    using (var ms = new MemoryStream())
                                    {
                                        bitmaporginal.Save(ms, ImageFormat.Jpeg);
                                        bytes = ms.ToArray();
                                    }

                                    // The port is opened before encoding so it is ready when the
                                    // announce line is written below.
                                    Open(showMsg);

                                    if (Global.f.imagesize > 0)
                                    {
                                        int maxSizeInBytes = Global.f.imagesize * 1024;
                                        int quality = 100;

                                        if (bytes.Length > maxSizeInBytes)
                                        {
                                            // If the image is larger than maxSizeInBytes, reduce the quality
                                            while (quality > 0)
                                            {
                                                using (MemoryStream outStream = new MemoryStream())
                                                {
                                                    System.Drawing.Imaging.ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                    System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                                                    encoderParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                    bitmaporginal.Save(outStream, jpegCodec, encoderParams);
                                                    compressedImageBytes = outStream.ToArray();
                                                }

                                                quality -= 5; // Decrease quality further
                                                if (compressedImageBytes.Length <= maxSizeInBytes)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            compressedImageBytes = bytes;
                                        }
                                    }
                                    else
                                    {
                                        compressedImageBytes = bytes;
                                    }

                                    try { Global.mainform.label31.Invoke((Action)(() => Global.mainform.label31.Text = compressedImageBytes.Length.ToString())); } catch { }

                                    // Clearing the shared reply field first means an answer left
                                    // over from an earlier exchange cannot be taken as this
                                    // image's acknowledgement.
                                    Global.f.readserialdata = "";
                                    // The announce line carries the current ticks and the exact
                                    // byte length, so the device knows how much data will follow.
                                    SendByte.WriteWithoutNewLine("console://start?photo=received:" + DateTime.Now.Ticks.ToString() + "&length=" + compressedImageBytes.Length.ToString());

                                    bool isproceed = true;
                                    int count = 0;
                                    string serialdatain = "";
                                    // This is a polling loop, not an event wait. It runs 500
                                    // passes with a 10 ms sleep each, so it gives up after roughly
                                    // 5 seconds. Any reply must arrive in Global.f.readserialdata
                                    // during those sleeps, because the loop only reads it.
                                    while (isproceed)
                                    {
                                        if (count >= 500)
                                        {
                                            break;
                                        }
                                        try
                                        {
                                            // The field is read once into a local, so the blank
                                            // check and the content test both see the same value
                                            // even if the field is replaced between them.
                                            string rdd = Global.f.readserialdata;
                                            if (!string.IsNullOrWhiteSpace(rdd))
                                            {
                                                serialdatain = rdd;
                                                if (rdd.ToLower().ToString().Trim().Contains("photoreceived.") || rdd.ToLower().ToString().Trim().Contains("photoreloadok"))
                                                {
                                                    // Either acknowledgement is normalised to
                                                    // "photoreloadok", even if the reply held extra text
                                                    // around it, so the exact-equality test after the
                                                    // loop succeeds.
                                                    serialdatain = "photoreloadok";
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
                                        count = count + 1;
                                    }

                                    // On a timeout, serialdatain holds the last non-matching reply
                                    // or stays empty. The equality fails and the image bytes are
                                    // never written.
                                    if (serialdatain.ToLower().ToString().Trim() == "photoreceived." ||
                                    serialdatain.ToLower().ToString().Trim() == "photoreloadok")
                                    {
                                        try
                                        {
                                            // The field is cleared again so the end-of-transfer
                                            // wait below only sees replies that came after the
                                            // image.
                                            Global.f.readserialdata = "";
                                            // The payload is split and written by
                                            // SendByte.WriteWithChunk. The device was already told
                                            // the total length in the announce line.
                                            SendByte.WriteWithChunk(compressedImageBytes);

                                            try
                                            {
                                                // This waits up to about 5 seconds for "payment.og"
                                                // or "photo_eof!" as the end of transfer. A timeout
                                                // is not treated as an error; the code simply moves
                                                // on.
                                                bool isproceed1 = true;
                                                int count1 = 0;
                                                while (isproceed1)
                                                {
                                                    if (count1 >= 500)
                                                    {
                                                        break;
                                                    }
                                                    try
                                                    {
                                                        string rdd = Global.f.readserialdata;
                                                        if (!string.IsNullOrWhiteSpace(rdd))
                                                        {
                                                            if (rdd.ToLower().ToString().Trim().Contains("payment.og") || rdd.ToLower().ToString().Trim().Contains("photo_eof!"))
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
                                                    count1 = count1 + 1;
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            try
                                            {
                                                if (Global.f.playaudio)
                                                {

                                                    // The audio command is sent only after the transfer
                                                    // wait ends, whether by a reply or by timeout.
                                                    SendByte.WriteWithoutNewLine(@"console://start?audioplay=payment.og");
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
                                else if (Global.f.displayType.Trim().ToLower() == "androidapi" || Global.f.displayType.Trim().ToLower() == "androidapiandhttpget")
                                {
                                    try
                                    {
                                        // "androidapi" and "androidapiandhttpget" do not send the
                                        // image. They call a configured URL with order details
                                        // filled in, and log the response.
                                        string urlapi = Global.f.androidApi;
                                        if (urlapi.ToString().Trim().ToLower() != "")
                                        {
                                            if (urlapi.ToString().ToLower().Contains("https:"))
                                            {
                                                // This changes ServicePointManager for the whole
                                                // process, so every later HTTPS connection also
                                                // offers TLS 1.0, 1.1 and 1.2.
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                                            }
                                            // Placeholders in Global.f.paramsstr are replaced
                                            // case-insensitively, then appended to the base URL.
                                            // For example, "?id={orderid}&rrn={BANKRRN}" with
                                            // orderid "A1" and bankrrn "R9" becomes
                                            // "?id=A1&rrn=R9".
                                            string urlparams = Global.f.paramsstr;
                                            urlparams = Regex.Replace(urlparams, "{ORDERID}", orderid.Trim(), RegexOptions.IgnoreCase);
                                            // The timestamp uses local time in year-month-day
                                            // hour:minute:second form.
                                            urlparams = Regex.Replace(urlparams, "{TIMESTAMP}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), RegexOptions.IgnoreCase);
                                            urlparams = Regex.Replace(urlparams, "{BANKRRN}", bankrrn.Trim(), RegexOptions.IgnoreCase);
                                            RestClient restClient1 = new RestClient(urlapi + urlparams);
                                            // This call allows 30 seconds, three times the upload
                                            // timeout, and the screen lock is held the whole time.
                                            restClient1.Timeout = 30000;
                                            RestRequest request1 = new RestRequest(Method.GET);
                                            IRestResponse response1 = restClient1.Execute(request1);
                                            string responsemsg = response1.Content;
                                            // The response body is logged together with any
                                            // transport error text and exception, so failed calls
                                            // still leave a record.
                                            try { responsemsg = responsemsg + Environment.NewLine + response1.ErrorMessage + "-" + response1.ErrorException; } catch { }
                                            try { Writer.Write(Environment.NewLine + DateTime.Now + Environment.NewLine + responsemsg); } catch { }
                                        }
                                        else
                                        {
                                            // An empty URL is reported only when messages are
                                            // enabled; otherwise nothing happens and nothing is
                                            // logged.
                                            if (showMsg)
                                            {
                                                MessageBox.Show("Please input API url");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // These errors use the same "sendserial:" log format as
                                        // the outer handlers. They are handled here, so the rest
                                        // of the dispatch is not aborted.
                                        if (showMsg)
                                        {
                                            MessageBox.Show(ex.Message);
                                        }
                                        try
                                        {
                                            Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "sendserial:" + ex.Message.ToString() + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.StackTrace.ToString());
                                        }
                                        catch { }
                                    }


                                }
                                else if (Global.f.displayType.Trim().ToLower() == "mqtttopic" || Global.f.displayType.Trim().ToLower() == "mqttapi")
                                {

                                    // The MQTT client is kept in Global.f.mqttClient and reused
                                    // across calls. It is created and connected on first use.
                                    if (Global.f.mqttClient == null)
                                    {
                                        // The broker host is resolved through DNS and the first
                                        // address is used. The port text is converted to an
                                        // integer, and each connection gets a fresh GUID as its
                                        // client id.
                                        Global.f.mqttClient = new MqttClient(Dns.GetHostAddresses(Global.f.mqttdomain)[0], Convert.ToInt32(Global.f.mqttport), false, null, null, MqttSslProtocols.TLSv1_2);
                                        Global.f.mqttClient.Connect(Guid.NewGuid().ToString(), Global.f.mqttusername, Global.f.mqttpassword);
                                    }

                                    // If the stored client has lost its connection, a new client
                                    // is built and connected, and it replaces the stored one.
                                    if (!Global.f.mqttClient.IsConnected)
                                    {
                                        Global.f.mqttClient = new MqttClient(Dns.GetHostAddresses(Global.f.mqttdomain)[0], Convert.ToInt32(Global.f.mqttport), false, null, null, MqttSslProtocols.TLSv1_2);
                                        Global.f.mqttClient.Connect(Guid.NewGuid().ToString(),
                                            Global.f.mqttusername, Global.f.mqttpassword);
                                    }

                                    DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                    // This gives whole seconds since the Unix epoch in UTC; the
                                    // cast drops the fraction.
                                    long timeStamp = ((long)(DateTime.UtcNow - unixStart).TotalSeconds);

                                    // The JSON payload marks the event as failed. It carries
                                    // orderid as reference, bankrrn as transactionId, and the
                                    // prefixed amount string. For example, amount "-100.00"
                                    // appears as "amount":"-100.00", and the timestamp is an
                                    // unquoted number.
                                    string topicmsg = @"{""type"":""failed"",""reference"":""" + orderid + @""",""transactionId"":""" + bankrrn + @""",""amount"":""" + amount + @""",""timestamp"":" + timeStamp + @"}";
                                    // The payload is published as UTF-8 bytes to the configured
                                    // topic.
                                    Global.f.mqttClient.Publish(Global.f.mqtttopic, Encoding.UTF8.GetBytes(topicmsg));


                                }
                                else if (Global.f.displayType.Trim().ToLower() == "serialport")
                                {

                                    // checkPort runs before Open, and both receive showMsg. If the
                                    // check fails, nothing is sent for this type.
                                    if (checkPort(showMsg))
                                    {
                                        Open(showMsg);
                                        // A plain text command is sent, not an image. It is built
                                        // from bankrrn, orderid and the local time, with fixed
                                        // control sequences and line breaks between them.
                                        SendByte.Write("~Q" + bankrrn + "\r\n~WP51~R{NBKRRN}" + orderid + Environment.NewLine + "~R{NBKRRN}" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                    }
                                }
                                else if (Global.f.displayType.Trim().ToLower() == callconsoleprefix.ToLower())
                                {
                                    // This display type receives the 320x480 copy as ToBmp16
                                    // bytes, optionally followed by a text command.
                                    if (checkPort(showMsg))
                                    {
                                        Open(showMsg);
                                        SendByte.Write(ToBmp16(bitmaporginal));
                                        if (!string.IsNullOrWhiteSpace(Global.f.atfail))
                                        {
                                            // A 500 ms pause separates the image bytes from the
                                            // configured Global.f.atfail command line, which is
                                            // sent only when that setting is non-blank.
                                            Thread.Sleep(500);
                                            SendByte.Write(Global.f.atfail + Environment.NewLine);
                                        }
                                    }
                                }
                                else if (Global.f.displayType.Trim().ToLower() == rae1prefix.ToLower())
                                {
                                    if (checkPort(showMsg))
                                    {
                                        // The screen is converted with ToBmp16 and then compressed
                                        // by ImageCompressor. The compressed length also chooses
                                        // the timing entry below.
                                        byte[] data = ToBmp16(bitmaporginal);
                                        var compressedSlip = new ImageCompressor().CompressAndSaveImage(data);
                                        try
                                        {
                                            // serialType 1 selects MySerialCore; any other value
                                            // selects MySerial. The chosen port is closed and
                                            // disposed so it is released before ConsoleCall.start
                                            // is given the same port name. Each step has its own
                                            // empty catch, so a failed close still lets the
                                            // dispose be tried.
                                            if (Global.f.serialType != 1)
                                            {
                                                if (MySerial.comSerial != null)
                                                {
                                                    if (MySerial.comSerial.IsOpen)
                                                    {
                                                        try
                                                        {
                                                            MySerial.comSerial.Close();
                                                        }
                                                        catch { }

                                                        try
                                                        {
                                                            MySerial.comSerial.Dispose();
                                                        }
                                                        catch { }

                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (MySerialCore.comSerial != null)
                                                {
                                                    if (MySerialCore.comSerial.IsOpen)
                                                    {
                                                        try
                                                        {
                                                            MySerialCore.comSerial.Close();
                                                        }
                                                        catch { }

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
                                        }
                                        catch { }
                                        // These defaults are used unless a matching timing entry
                                        // is found: psydelay 2 and psydelayend 1000.
                                        int psydelay = 2;
                                        int psydelayend = 1000;
                                        // The timing table in Global.f.chunk is consulted only for
                                        // the PSYC1 console type. Other types keep the defaults.
                                        if (Global.f.callconsoletype == PSYC1prefix)
                                        {
                                            if (Global.f.chunk != null && Global.f.chunk.Length > 0)
                                            {
                                                try
                                                {
                                                    for (int i = 0; i < Global.f.chunk.Length; i++)
                                                    {
                                                        // Each entry reads "min-max,delaySeconds,endDelay".
                                                        // Entries with fewer than three fields are skipped.
                                                        var fields = Global.f.chunk[i].Split(',');
                                                        if (fields.Length >= 3)
                                                        {//94000-94999
                                                            var range = fields[0].ToString().Split('-');
                                                            // Both bounds are inclusive, and the first matching
                                                            // entry wins. For example, with
                                                            // "94000-94999,0.2,100" and a 94500-byte slip,
                                                            // psydelay becomes 0.2 * 1000 = 200 and psydelayend
                                                            // becomes 100.
                                                            if (range.Length >= 2 && Convert.ToInt32(range[0]) <= compressedSlip.Length && Convert.ToInt32(range[1]) >= compressedSlip.Length)
                                                            {
                                                                psydelay = Convert.ToInt32(Convert.ToDouble(fields[1].ToString()) * 1000);//0.2
                                                                psydelayend = Convert.ToInt32(fields[2].ToString());//100
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                catch { }
                                            }
                                        }

                                        // The compressed slip overwrites receipt.jpg in the
                                        // console folder under the startup path on every call. If
                                        // that folder is missing, the write throws and the inner
                                        // catch logs it.
                                        File.WriteAllBytes(Application.StartupPath + @"\console\receipt.jpg", compressedSlip);
                                        ConsoleCall consolecall = new ConsoleCall();

                                        // The same serialType split as above picks whose port name
                                        // and baud rate are passed to the console job, together
                                        // with the file path and timing values.
                                        if (Global.f.serialType != 1)
                                        {
                                            consolecall.start(MySerial.portName, MySerial.baudRate.ToString(), Application.StartupPath + @"\console\receipt.jpg", Global.f.callconsoletype, psydelay, psydelayend);
                                        }
                                        else
                                        {

                                            consolecall.start(MySerialCore.portName, MySerialCore.baudRate.ToString(), Application.StartupPath + @"\console\receipt.jpg", Global.f.callconsoletype, psydelay, psydelayend);
                                        }



                                        // A short 100 ms pause follows the console start before
                                        // the method moves on to disposal.
                                        Thread.Sleep(100);
                                    }
                                }
                                else
                                {
                                    // Any other locally drawn type that no branch above names
                                    // receives the 320x480 copy as ToBmp16 bytes over serial.
                                    if (checkPort(showMsg))
                                    {
                                        Open(showMsg);
                                        SendByte.Write(ToBmp16(bitmaporginal));
                                    }
                                }
                            }
                            else
                            {
                                //240x320
                                Bitmap bitmap = (Bitmap)background;
                                // "wificallfile" uses a smaller 240x320 screen. Again, one copy
                                // goes to the preview and a separate copy is sent.
                                Bitmap bitmap240x320 = new Bitmap(bitmap, new Size(
                                            240, 320));

                                Bitmap bitmaporginal = new Bitmap(bitmap, new Size(
                                          240, 320));

                                try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = bitmap240x320)); } catch { }
                                if (checkPort(showMsg))
                                {
                                    Open(showMsg);
                                    // This type receives the image converted by Global.f.RGB565
                                    // instead of ToBmp16.
                                    SendByte.Write(Global.f.RGB565(bitmaporginal));
                                }
                            }
                        }
                        else
                        {
                            // "wificallphpapi" ignores the amount. It uploads a landscape picture
                            // from the receipt folder to Global.f.wifijpgApi1.
                            if (Global.f.displayType.Trim().ToLower() == "wificallphpapi")
                            {
                                byte[] compressedImageBytes = null;
                                try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = null)); } catch { }
                                string filename = "";



                                // The folder path is built with a backslash separator. If the
                                // folder is missing, GetFiles throws, and the inner catch logs it
                                // and nothing is sent.
                                string folderpath = Transaction.resource_folder + "receipt\\";

                                var imageExtensions = Global.f.imageExtensions;

                                // Extensions are lowercased with their leading dot before the
                                // lookup, so Global.f.imageExtensions must hold lowercase entries
                                // such as ".jpg" to match.
                                string[] files = Directory.GetFiles(folderpath, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();



                                if (files.Length > 0)
                                {
                                    // One file is chosen uniformly at random, so each failure can
                                    // show a different picture.
                                    Random random = new Random();

                                    filename = files[random.Next(files.Length)];
                                }
                                else
                                {
                                    // An empty or unmatched folder falls back to the single
                                    // receipt.jpg in the resource folder.
                                    filename = Transaction.resource_folder + "receipt.jpg";
                                }
                                if (string.IsNullOrWhiteSpace(filename))
                                {
                                    filename = Transaction.resource_folder + "receipt.jpg";
                                }


                                var image = (Bitmap)Image.FromFile(filename);
                                // This type sends a landscape 800x480 image.
                                Size newSize = new Size(800, 480);
                                // The source is stretched to exactly 800x480 whatever its aspect
                                // ratio. Two copies are made, one for the preview.
                                Bitmap bitmap800x480 = new Bitmap(image, newSize);
                                Bitmap bitmaporginal = new Bitmap(image, newSize);
                                // Disposing the loaded file right after copying releases the lock
                                // that Image.FromFile holds on it, so the receipt pictures can be
                                // replaced while the program runs.
                                image.Dispose();



                                try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = bitmap800x480)); } catch { }

                                byte[] bytes;
                                using (var ms = new MemoryStream())
                                {
                                    bitmap800x480.Save(ms, ImageFormat.Jpeg);
                                    bytes = ms.ToArray();

                                }

                                // This uses the same size cap and quality loop as above: a 100 to
                                // 5 step of 5, with the last attempt sent even if it is still over
                                // the cap.
                                if (Global.f.imagesize > 0)
                                {
                                    int maxSizeInBytes = Global.f.imagesize * 1024;
                                    int quality = 100;

                                    if (bytes.Length > maxSizeInBytes)
                                    {
                                        // If the image is larger than maxSizeInBytes, reduce the quality
                                        while (quality > 0)
                                        {
                                            using (MemoryStream outStream = new MemoryStream())
                                            {
                                                System.Drawing.Imaging.ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                                                encoderParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                bitmap800x480.Save(outStream, jpegCodec, encoderParams);
                                                compressedImageBytes = outStream.ToArray();
                                            }

                                            quality -= 5; // Decrease quality further
                                            if (compressedImageBytes.Length <= maxSizeInBytes)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        compressedImageBytes = bytes;
                                    }
                                }
                                else
                                {
                                    compressedImageBytes = bytes;
                                }

                                try { Global.mainform.label31.Invoke((Action)(() => Global.mainform.label31.Text = compressedImageBytes.Length.ToString())); } catch { }

                                // This upload goes to Global.f.wifijpgApi1, not to
                                // Global.f.wifijpgApi as the "wificallraw" path does.
                                RestClient restClient = new RestClient(Global.f.wifijpgApi1 + @"upload.php");
                                restClient.Timeout = 10000;
                                RestRequest request = new RestRequest(Method.POST);
                                request.AlwaysMultipartFormData = true;
                                request.AddFile("imageFiledata", compressedImageBytes, DateTime.Now.Ticks + ".jpg");
                                restClient.Execute(request);
                                try
                                {
                                    if (Global.f.playaudio)
                                    {
                                        RestClient restClient1 = new RestClient(Global.f.wifijpgApi1 + @"playaudio.php");
                                        restClient1.Timeout = 10000;
                                        RestRequest request1 = new RestRequest(Method.GET);
                                        restClient1.Execute(request1);
                                    }
                                }
                                catch { }
                            }
                            else if (Global.f.displayType.Trim().ToLower() == "wificallfilenewapi")
                            {
                                byte[] compressedImageBytes = null;
                                // "wificallfilenewapi" follows the same steps as "wificallphpapi"
                                // with a portrait 480x800 size and the same endpoint setting.
                                try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = null)); } catch { }

                                string filename = "";



                                string folderpath = Transaction.resource_folder + "receipt\\";

                                var imageExtensions = Global.f.imageExtensions;

                                string[] files = Directory.GetFiles(folderpath, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();



                                if (files.Length > 0)
                                {
                                    Random random = new Random();

                                    filename = files[random.Next(files.Length)];
                                }
                                else
                                {
                                    filename = Transaction.resource_folder + "receipt.jpg";
                                }
                                if (string.IsNullOrWhiteSpace(filename))
                                {
                                    filename = Transaction.resource_folder + "receipt.jpg";
                                }



                                var image = (Bitmap)Image.FromFile(filename);
                                // Width and height are swapped compared with the branch above, so
                                // the picture is stretched to portrait.
                                Size newSize = new Size(480, 800);
                                Bitmap bitmap480x800 = new Bitmap(image, newSize);
                                Bitmap bitmaporginal = new Bitmap(image, newSize);
                                image.Dispose();

                                try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = bitmap480x800)); } catch { }

                                byte[] bytes;
                                using (var ms = new MemoryStream())
                                {
                                    bitmap480x800.Save(ms, ImageFormat.Jpeg);
                                    bytes = ms.ToArray();

                                }

                                if (Global.f.imagesize > 0)
                                {
                                    int maxSizeInBytes = Global.f.imagesize * 1024;
                                    int quality = 100;

                                    if (bytes.Length > maxSizeInBytes)
                                    {
                                        // If the image is larger than maxSizeInBytes, reduce the quality
                                        while (quality > 0)
                                        {
                                            using (MemoryStream outStream = new MemoryStream())
                                            {
                                                System.Drawing.Imaging.ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                                                encoderParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                bitmap480x800.Save(outStream, jpegCodec, encoderParams);
                                                compressedImageBytes = outStream.ToArray();
                                            }

                                            quality -= 5; // Decrease quality further
                                            if (compressedImageBytes.Length <= maxSizeInBytes)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        compressedImageBytes = bytes;
                                    }
                                }
                                else
                                {
                                    compressedImageBytes = bytes;
                                }

                                try { Global.mainform.label31.Invoke((Action)(() => Global.mainform.label31.Text = compressedImageBytes.Length.ToString())); } catch { }

                                // The upload and optional audio call match the "wificallphpapi"
                                // branch, including the endpoint, timeout and field name.
                                RestClient restClient = new RestClient(Global.f.wifijpgApi1 + @"upload.php");
                                restClient.Timeout = 10000;
                                RestRequest request = new RestRequest(Method.POST);
                                request.AlwaysMultipartFormData = true;

                                request.AddFile("imageFiledata", compressedImageBytes, DateTime.Now.Ticks + ".jpg");

                                restClient.Execute(request);
                                try
                                {
                                    if (Global.f.playaudio)
                                    {
                                        RestClient restClient1 = new RestClient(Global.f.wifijpgApi1 + @"playaudio.php");
                                        restClient1.Timeout = 10000;
                                        RestRequest request1 = new RestRequest(Method.GET);
                                        restClient1.Execute(request1);
                                    }
                                }
                                catch { }
                            }
                            else
                            {

                                // Given the outer test, this branch runs only for "customapi".
                                // Global.f.portrait chooses 480x800 over 800x480, and the result
                                // goes out over serial rather than HTTP.
                                byte[] compressedImageBytes = null;

                                if (!Global.f.portrait)
                                {
                                    try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = null)); } catch { }
                                    string filename = "";

                                    string folderpath = Transaction.resource_folder + "receipt\\";

                                    var imageExtensions = Global.f.imageExtensions;

                                    string[] files = Directory.GetFiles(folderpath, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();



                                    if (files.Length > 0)
                                    {
                                        Random random = new Random();

                                        filename = files[random.Next(files.Length)];
                                    }
                                    else
                                    {
                                        filename = Transaction.resource_folder + "receipt.jpg";
                                    }
                                    if(string.IsNullOrWhiteSpace(filename))
                                    {
                                        filename = Transaction.resource_folder + "receipt.jpg";
                                    }

                                    // As in the other branches, the picture is stretched to the
                                    // target size and the loaded file is disposed at once to
                                    // release it.
                                    var image = (Bitmap)Image.FromFile(filename);
                                    Size newSize = new Size(800, 480);
                                    Bitmap bitmap800x480 = new Bitmap(image, newSize);
                                    Bitmap bitmaporginal = new Bitmap(image, newSize);
                                    image.Dispose();

                                    try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = bitmap800x480)); } catch { }

                                    byte[] bytes;
                                    using (var ms = new MemoryStream())
                                    {
                                        bitmap800x480.Save(ms, ImageFormat.Jpeg);
                                        bytes = ms.ToArray();

                                    }

                                    // With the cap applied, compressedImageBytes holds the capped
                                    // encode. Without it, the default-quality encode is used.
                                    if (Global.f.imagesize > 0)
                                    {
                                        int maxSizeInBytes = Global.f.imagesize * 1024;
                                        int quality = 100;

                                        if (bytes.Length > maxSizeInBytes)
                                        {
                                            // If the image is larger than maxSizeInBytes, reduce the quality
                                            while (quality > 0)
                                            {
                                                using (MemoryStream outStream = new MemoryStream())
                                                {
                                                    System.Drawing.Imaging.ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                    System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                                                    encoderParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                    bitmap800x480.Save(outStream, jpegCodec, encoderParams);
                                                    compressedImageBytes = outStream.ToArray();
                                                }

                                                quality -= 5; // Decrease quality further
                                                if (compressedImageBytes.Length <= maxSizeInBytes)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            compressedImageBytes = bytes;
                                        }
                                    }
                                    else
                                    {
                                        compressedImageBytes = bytes;
                                    }

                                    try { Global.mainform.label31.Invoke((Action)(() => Global.mainform.label31.Text = compressedImageBytes.Length.ToString())); } catch { }
                                }
                                else
                                {
                                    try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = null)); } catch { }
                                    string filename = "";
                                    string folderpath = Transaction.resource_folder + "receipt\\";

                                    var imageExtensions = Global.f.imageExtensions;

                                    string[] files = Directory.GetFiles(folderpath, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();



                                    if (files.Length > 0)
                                    {
                                        Random random = new Random();

                                        filename = files[random.Next(files.Length)];
                                    }
                                    else
                                    {
                                        filename = Transaction.resource_folder + "receipt.jpg";
                                    }
                                    if (string.IsNullOrWhiteSpace(filename))
                                    {
                                        filename = Transaction.resource_folder + "receipt.jpg";
                                    }

                                    // In portrait mode the same selection and encoding run with a
                                    // 480x800 size.
                                    var image = (Bitmap)Image.FromFile(filename);
                                    Size newSize = new Size(480, 800);
                                    Bitmap bitmap480x800 = new Bitmap(image, newSize);
                                    Bitmap bitmaporginal = new Bitmap(image, newSize);
                                    image.Dispose();

                                    try { Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.Image = bitmap480x800)); } catch { }

                                    byte[] bytes;
                                    using (var ms = new MemoryStream())
                                    {
                                        bitmap480x800.Save(ms, ImageFormat.Jpeg);
                                        bytes = ms.ToArray();

                                    }

                                    if (Global.f.imagesize > 0)
                                    {
                                        int maxSizeInBytes = Global.f.imagesize * 1024;
                                        int quality = 100;

                                        if (bytes.Length > maxSizeInBytes)
                                        {
                                            // If the image is larger than maxSizeInBytes, reduce the quality
                                            while (quality > 0)
                                            {
                                                using (MemoryStream outStream = new MemoryStream())
                                                {
                                                    System.Drawing.Imaging.ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                    System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                                                    encoderParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                    bitmap480x800.Save(outStream, jpegCodec, encoderParams);
                                                    compressedImageBytes = outStream.ToArray();
                                                }

                                                quality -= 5; // Decrease quality further
                                                if (compressedImageBytes.Length <= maxSizeInBytes)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            compressedImageBytes = bytes;
                                        }
                                    }
                                    else
                                    {
                                        compressedImageBytes = bytes;
                                    }

                                    try { Global.mainform.label31.Invoke((Action)(() => Global.mainform.label31.Text = compressedImageBytes.Length.ToString())); } catch { }
                                }


                                // The serial exchange runs only when an encoded image exists. An
                                // exception in either orientation block skips this part and goes
                                // to the inner catch.
                                if (compressedImageBytes != null)
                                {
                                    // Unlike "connectserialcoreapi", the port is opened only after
                                    // encoding, just before the announce line.
                                    Open(showMsg);

                                    Global.f.readserialdata = "";
                                    // The announce, acknowledge, chunked write, end wait and
                                    // optional audio steps below repeat the "connectserialcoreapi"
                                    // exchange with the same 500-pass, 10 ms limits.
                                    SendByte.WriteWithoutNewLine("console://start?photo=received:" + DateTime.Now.Ticks.ToString() + "&length=" + compressedImageBytes.Length.ToString());

                                    bool isproceed = true;
                                    int count = 0;
                                    string serialdatain = "";
                                    while (isproceed)
                                    {
                                        if (count >= 500)
                                        {
                                            break;
                                        }
                                        try
                                        {
                                            string rdd = Global.f.readserialdata;
                                            if (!string.IsNullOrWhiteSpace(rdd))
                                            {
                                                serialdatain = rdd;
                                                if (rdd.ToLower().ToString().Trim().Contains("photoreceived.") || rdd.ToLower().ToString().Trim().Contains("photoreloadok"))
                                                {
                                                    serialdatain = "photoreloadok";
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
                                        count = count + 1;
                                    }


                                    // If no acknowledgement arrived within about 5 seconds, this
                                    // test fails and the image bytes are not written.
                                    if (serialdatain.ToLower().ToString().Trim() == "photoreceived." ||
                                        serialdatain.ToLower().ToString().Trim() == "photoreloadok")
                                    {
                                        try
                                        {
                                            Global.f.readserialdata = "";
                                            SendByte.WriteWithChunk(compressedImageBytes);

                                            try
                                            {
                                                bool isproceed1 = true;
                                                int count1 = 0;
                                                while (isproceed1)
                                                {
                                                    if (count1 >= 500)
                                                    {
                                                        break;
                                                    }
                                                    try
                                                    {
                                                        string rdd = Global.f.readserialdata;
                                                        if (!string.IsNullOrWhiteSpace(rdd))
                                                        {
                                                            if (rdd.ToLower().ToString().Trim().Contains("payment.og") || rdd.ToLower().ToString().Trim().Contains("photo_eof!"))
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
                                                    count1 = count1 + 1;
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            try
                                            {
                                                if (Global.f.playaudio)
                                                {

                                                    SendByte.WriteWithoutNewLine(@"console://start?audioplay=payment.og");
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
                    catch (Exception ex)
                    {
                        // This handler covers every dispatch branch. Errors are shown only when
                        // showMsg is set, and always logged with the type and stack trace.
                        if (showMsg)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        try
                        {
                            Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "sendserial:" + ex.Message.ToString() + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.StackTrace.ToString());
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    // The outer handler catches failures raised before the inner try, such as a
                    // null displayType, and logs them in the same format.
                    if (showMsg)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    try
                    {
                        Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "sendserial:" + ex.Message.ToString() + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.StackTrace.ToString());
                    }
                    catch { }
                }
                finally
                {
                    // The drawing surface, the loaded background and the icon are released on
                    // every path, including the early return. All the checks share one try, so an
                    // exception in one dispose skips the ones after it.
                    try
                    {
                        if (background != null)
                        {
                            background.Dispose();
                        }
                        if (g != null)
                        {
                            g.Dispose();
                        }
                        if (failIcon != null)
                        {
                            failIcon.Dispose();
                        }
                        if (image2 != null)
                        {
                            image2.Dispose();
                        }
                    }
                    catch { }
                }
            }
        }
    }
}
