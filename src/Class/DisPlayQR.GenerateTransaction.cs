/*
 * Builds the payment string for one transaction, draws it as a QR code with the amount on a
 * background picture, previews the result in Global.mainform.pictureBox1 and delivers it to the
 * device kind named by Global.f.displayType. The string comes from the Transaction.qrString
 * template with the pa, pn, am and tr values filled in, and checkVpa decides whether any drawing
 * happens at all. Three layouts are drawn: a background with the code below the amount, an 800x480
 * landscape screen and a 480x800 portrait screen whose backgrounds come from the screens folders.
 * Delivery is by multipart JPEG upload, a handshake-and-chunk transfer over the serial link,
 * 16-bit bitmap bytes, an external console call, an HTTP query or an MQTT message. The whole call
 * holds Global.f.lockscreen, and errors are shown only when showMsg is true and are passed to
 * Writer.Log.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.IO;
using System.IO.Pipes;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using QrDisplayFree.Forms;
using System.Web;
using uPLibrary.Networking.M2Mqtt;
using RJCP.IO.Ports;
using RestSharp;
namespace QrDisplayFree.Class
{
    public partial class DisPlayQR
    {
        /// <summary>
        /// Returns "" when the display type is empty, the "ST" timestamp id when checkVpa returns
        /// false or fails, and otherwise the filled payment string, which is the text encoded in
        /// the QR code. The result is returned whether or not a device accepted the image, so it
        /// does not signal delivery. orderid becomes the tr value, mnoid is printed only on the
        /// background layout, and amount is both inserted into the string and drawn.
        /// </summary>
        public string GenerateTransaction(string amount, string orderid, string invoiceid, string mnoid, string qrcode_id, bool showMsg)
        {
            // The lock is held across everything below, including HTTP calls with 10-second or
            // 30-second timeouts and serial waits of at least 5 seconds when no reply comes, so a
            // second caller, or any other code locking the same object, waits until the current
            // display update has finished.
            lock (Global.f.lockscreen)
            {
                // Fallback result used when checkVpa rejects the request: "ST" followed by day,
                // hour, minute, second and ten-thousandths of a second. On the 5th at
                // 14:03:27.1234 this gives "ST051403271234"; month and year are not part of it.
                string ReturnTxnID = "ST" + DateTime.Now.ToString("ddHHmmssffff");
                Size szBackground;
                Size szAmount;
                Image imgqror = null;
                Image imgfinal = null;
                // These Trim calls run before the try block, so a null orderid, invoiceid, mnoid,
                // qrcode_id or amount throws NullReferenceException out of the method (the lock is
                // still released); callers must pass non-null strings.
                orderid = orderid.Trim();
                invoiceid = invoiceid.Trim();
                mnoid = mnoid.Trim();
                qrcode_id = qrcode_id.Trim();
                amount = amount.Trim();
                // amt keeps the raw trimmed amount because amount itself is later overwritten with
                // display text such as "₹ 150.50"; the HTTP-query branch sends amt, while the MQTT
                // message carries the formatted amount.
                String amt = amount.Trim();
                Image imgbhim = null;
                Image imgcurrency = null;
                Graphics graphic = null;
                // Reused for two things: the currency prefix in the background layout, and the
                // chosen background file path in the paytm, listener and wifijpg layouts.
                string checkTransaction = "";
                try
                {
                    // An empty type stops the call before checkVpa: the message box appears
                    // regardless of showMsg, SetDisplay opens modally, and "" is returned even if
                    // a device is chosen in the dialog, so the caller has to call again. A null
                    // displayType throws here and ends in the ERROR_M17 handler with the "ST" id
                    // returned.
                    if (Global.f.displayType.Trim().ToLower() == "")
                    {
                        MessageBox.Show("Please select Device for Display");
                        SetDisplay fslm = new SetDisplay();
                        fslm.ShowDialog();
                        return "";
                    }
                    // Everything that draws or sends sits behind checkVpa; when it returns false
                    // nothing is previewed or delivered and the "ST" id from above is returned
                    // unchanged.
                    if (checkVpa(showMsg, amount))
                    {
                        // From here ReturnTxnID holds the payment text: it is what the QR code
                        // encodes, what the serial, MQTT and HTTP-query paths carry, and what the
                        // method returns.
                        ReturnTxnID = Transaction.qrString.ToString();
                        // Each of these four patterns matches the key together with its value up
                        // to the next '&' or the end, and the match is replaced by the key with
                        // the given value. A key that is absent from the template is left absent.
                        ReturnTxnID = Regex.Replace(ReturnTxnID, @"pa=([^&]+)", "pa=" + Transaction.vpa, RegexOptions.IgnoreCase);
                        // The patterns are not anchored to the start or to '&', and IgnoreCase is
                        // set, so a key that merely ends in these letters, for example an "xpn="
                        // key, is rewritten as well, and every occurrence in the template is
                        // replaced, not only the first.
                        ReturnTxnID = Regex.Replace(ReturnTxnID, @"pn=([^&]+)", "pn=" + Transaction.vpn, RegexOptions.IgnoreCase);
                        // [^&]+ needs at least one character, so a template holding an empty value
                        // such as "am=&" does not match and keeps no amount. The replacement text
                        // follows .NET substitution syntax, so a '$' followed by a digit in the
                        // inserted values is expanded instead of copied.
                        ReturnTxnID = Regex.Replace(ReturnTxnID, @"am=([^&]+)", "am=" + amount, RegexOptions.IgnoreCase);
                        // orderid goes in as given, without URL encoding, so an '&' inside it
                        // would start a new key in the payment text.
                        ReturnTxnID = Regex.Replace(ReturnTxnID, @"tr=([^&]+)", "tr=" + orderid, RegexOptions.IgnoreCase);


                        #region for .net applications
                        //------------------------------------------------------qr/bhimupi/currency making image on .net application start----------------------
                        try
                        {
                            // The three named types take the screen layouts in the else branch
                            // further down; every other type, including "none", "http", "serial",
                            // "callapi", "101" and unknown names, uses the background layout built
                            // from paybhimupi.png.
                            if (Global.f.displayType.Trim().ToLower() != "paytm" && Global.f.displayType.Trim().ToLower() != "listener" && Global.f.displayType.Trim().ToLower() != "wifijpg")
                            {
                                try
                                {
                                    // Invoke runs the assignment on the UI thread, which owns the
                                    // picture box; clearing it first keeps the previous code from
                                    // staying visible while the new one is drawn. Any exception,
                                    // such as one from a form whose handle is not yet created, is
                                    // ignored so rendering continues.
                                    Global.mainform.pictureBox1.Invoke(new Action(delegate
                                    {
                                        Global.mainform.pictureBox1.Image = null;
                                    }));
                                }
                                catch
                                {
                                }
                                // checkTransaction is still "" at this point in every call, so the
                                // prefix is always set here; it is only drawn when w.png is
                                // missing.
                                if (string.IsNullOrEmpty(checkTransaction))
                                {
                                    checkTransaction = "₹ ";
                                }
                                // 280x280 pixels with no quiet zone and error-correction level H,
                                // the highest QR level, which lets roughly 30 percent of the code
                                // be recovered when damaged or covered; DisableECI leaves out the
                                // character-set marker although the text is encoded as UTF-8.
                                BarcodeWriter writer1 = new BarcodeWriter()
                                {
                                    Options = new QrCodeEncodingOptions
                                    {
                                        DisableECI = true,
                                        CharacterSet = "UTF-8",
                                        Width = 280,
                                        Height = 280,
                                        Margin = 0,
                                        ErrorCorrection = global::ZXing.QrCode.Internal.ErrorCorrectionLevel.H
                                    },
                                    Format = BarcodeFormat.QR_CODE
                                };
                                // The bitmap is kept in imgqror and disposed in the finally block;
                                // ZXing throws if the payment text is too long for a level-H code,
                                // and that lands in the ERROR_M16 handler.
                                Bitmap bmp = writer1.Write(ReturnTxnID);
                                // The background PNG is read from disk once per process and its
                                // bytes kept in Global.f.Streamqrbackground; a missing file throws
                                // FileNotFoundException into the ERROR_M16 handler, and later
                                // edits to the file are not seen while the stream is kept.
                                if (Global.f.Streamqrbackground == null)
                                {
                                    byte[] imageBytes = System.IO.File.ReadAllBytes(Transaction.resource_folder + @"\paybhimupi.png");
                                    Global.f.Streamqrbackground = new MemoryStream(imageBytes);
                                }
                                // A new Image is decoded from the cached stream on every call, so
                                // drawing never alters the cached bytes; GDI+ needs the source
                                // stream to stay open while an image made from it lives, and here
                                // only the image is disposed in the finally block, not the stream.
                                imgfinal = Image.FromStream(Global.f.Streamqrbackground);


                                imgqror = bmp;
                                
                                // w.png is optional; when it exists it is cached in
                                // Global.f.Streamcurrency the same way, and its presence selects
                                // the amount layout that draws a currency picture next to the
                                // text.
                                if (File.Exists(Transaction.resource_folder + @"\w.png"))
                                {
                                    if (Global.f.Streamcurrency == null)
                                    {
                                        byte[] imageBytes = System.IO.File.ReadAllBytes(Transaction.resource_folder + @"\w.png");
                                        Global.f.Streamcurrency = new MemoryStream(imageBytes);
                                    }
                                    imgcurrency = Image.FromStream(Global.f.Streamcurrency);
                                }
                                // Graphics.FromImage throws for images with an indexed pixel
                                // format, so paybhimupi.png must be a full-colour image or the
                                // call ends in the ERROR_M16 handler.
                                graphic = Graphics.FromImage(imgfinal);
                                // Both offsets are computed from the background width, so the code
                                // is centred horizontally and set 160 pixels lower than a square
                                // centring would put it; for a 400-pixel-wide background the
                                // 280-pixel code lands at (60, 220). Width and height arguments
                                // are passed in the opposite order, which gives the same size for
                                // the square code.
                                graphic.DrawImage(imgqror, (imgfinal.Width - imgqror.Width) / 2, (imgfinal.Width - imgqror.Width) / 2 + 160, imgqror.Height, imgqror.Width);



                                // The logo is drawn after the code with the same formula, so their
                                // centres coincide: a 60-pixel logo on the 400-wide background
                                // goes to (170, 330), centred at (200, 360) like the code placed
                                // at (60, 220). Modules under the logo have to be recovered
                                // through the code's error correction.
                                if (File.Exists(Transaction.resource_folder + @"\bharat-upi-sub.png"))
                                {
                                    if (Global.f.Streambhimupi == null)
                                    {
                                        byte[] imageBytes = System.IO.File.ReadAllBytes(Transaction.resource_folder + @"\bharat-upi-sub.png");
                                        Global.f.Streambhimupi = new MemoryStream(imageBytes);
                                    }
                                    imgbhim = Image.FromStream(Global.f.Streambhimupi);
                                    graphic.DrawImage(imgbhim, (imgfinal.Width - imgbhim.Width) / 2, (imgfinal.Width - imgbhim.Width) / 2 + 160, imgbhim.Height, imgbhim.Width);
                                }

                                // The font is 47 pixels high regardless of screen DPI because
                                // GraphicsUnit.Pixel is used, and it replaces whatever font
                                // Transaction.font held before.
                                Transaction.font = new Font("Microsoft Sans Serif", 47, FontStyle.Bold, GraphicsUnit.Pixel);
                                // With w.png the currency is shown both by the picture and by the
                                // text prefix; without it only the text prefix appears.
                                if (imgcurrency != null)
                                {
                                    // Only the first number in the input is kept: "Rs 150.50"
                                    // gives "₹ 150.50", "1,200" gives "₹ 1", and input with no
                                    // digits gives "₹ " alone.
                                    amount = "₹ " + Regex.Match(amount, @"\d+(\.\d+)?").Value;
                                    szAmount = TextRenderer.MeasureText(amount, Transaction.font);
                                    szBackground = imgfinal.Size;
                                    
                                    // The currency picture and the text are centred as one group,
                                    // with the picture shifted 8 pixels right: on a 400-wide
                                    // background with text 200 wide and a picture 40 wide, the
                                    // picture starts at (400-200-40)/2+8 = 88 and the text at
                                    // (400-200+40)/2 = 120.
                                    graphic.DrawImage(imgcurrency, (szBackground.Width - szAmount.Width - imgcurrency.Width) / 2+8, 73, imgcurrency.Width, imgcurrency.Height);
                                    // Amount and picture share the top y of 73; the width from
                                    // TextRenderer.MeasureText drives both x values, so a longer
                                    // amount moves both further left.
                                    graphic.DrawString(amount, Transaction.font, Brushes.Black, (szBackground.Width - szAmount.Width + imgcurrency.Width) / 2, 73);
                                    // mnoid is printed at the fixed point (10, 150) in 14-point
                                    // text whatever its length, so a long value can run past the
                                    // right edge.
                                    graphic.DrawString(mnoid, new Font("Microsoft Sans Serif", 14), Brushes.Black, 10, 150);
                                }
                                else
                                {
                                    // checkTransaction holds "₹ " here, so the text gets the same
                                    // prefix as in the picture layout.
                                    amount = checkTransaction + Regex.Match(amount, @"\d+(\.\d+)?").Value;
                                    szAmount = TextRenderer.MeasureText(amount, Transaction.font);
                                    szBackground = imgfinal.Size;

                                    // Centred alone: on a 400-wide background an amount 200 pixels
                                    // wide starts at x = (400-200)/2 = 100, y 73.
                                    graphic.DrawString(amount, Transaction.font, Brushes.Black, (szBackground.Width - szAmount.Width) / 2, 73);
                                    graphic.DrawString(mnoid, new Font("Microsoft Sans Serif", 14), Brushes.Black, 10, 150);
                                }
                                // Type "101" takes the 240x320 output sent as RGB565; every other
                                // type reaching this point gets 320x480 and the dispatch chain
                                // below.
                                if (Global.f.displayType.Trim().ToLower() != "101" )
                                {
                                    // The cast holds because Image.FromStream returns a Bitmap for
                                    // PNG data.
                                    Bitmap bitmap = (Bitmap)imgfinal;
                                    // Two separate scaled copies are made: resized goes to the
                                    // preview box and the JPEG encoders, finalBitmap2 to ToBmp16
                                    // and the console path. Scaling to a fixed size does not keep
                                    // the background's aspect ratio.
                                    Bitmap resized = new Bitmap(bitmap, new Size(320, 480));
                                    Bitmap finalBitmap2 = new Bitmap(bitmap, new Size(320, 480));

                            try
                            {
                                // resized is left out of the finally block's disposals, so the
                                // bitmap the preview holds stays valid after the call.
                                Global.mainform.pictureBox1.Invoke(new Action(delegate
                                {
                                    Global.mainform.pictureBox1.Image = resized;
                                }));
                            }
                            catch
                            {
                            }

                            // From here amount holds the trimmed display text, for example "₹
                            // 150.50", not the raw input; amt still has the raw value.
                            orderid = orderid.Trim();
                            invoiceid = invoiceid.Trim();
                            mnoid = mnoid.Trim();
                            qrcode_id = qrcode_id.Trim();
                            amount = amount.Trim();

                            // Branches are tested in order and only the first match runs; a type
                            // none of them names falls through to the last branch, which sends
                            // 16-bit bitmap bytes when checkPort allows.
                            if (Global.f.displayType.Trim().ToLower() == "none")
                            {
                                // preview only, nothing is sent to a device
                            }
                            else if (Global.f.displayType.Trim().ToLower() == "http")
                            {
                                // The first encoding uses the encoder's default JPEG quality; its
                                // size decides whether the quality loop runs.
                                byte[] byteImage;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    resized.Save(ms, ImageFormat.Jpeg);
                                    byteImage = ms.ToArray();
                                }
                                byte[] compressedImageBytes;
                                // Global.f.imagesize is a limit in kilobytes, and zero or less
                                // turns the limit off. With imagesize 50 the limit is 51,200
                                // bytes: a 70,000-byte first encoding starts re-encoding at
                                // quality 100, then 95, 90 and so on, stopping at the first result
                                // of 51,200 bytes or less.
                                if (Global.f.imagesize > 0)
                                {
                                    int maxSize = Global.f.imagesize * 1024;
                                    int quality = 100;
                                    // When the first encoding already fits, it is sent unchanged.
                                    // At most 20 re-encodings run, the last at quality 5, and that
                                    // last result is sent even if it is still over the limit.
                                    if (byteImage.Length > maxSize)
                                    {
                                        do
                                        {
                                            using (MemoryStream outputStream = new MemoryStream())
                                            {
                                                // The JPEG codec is found by its format GUID on
                                                // every pass of the loop.
                                                ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                EncoderParameters encoderParams = new EncoderParameters(1);
                                                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                                                resized.Save(outputStream, imageCodecInfo, encoderParams);
                                                compressedImageBytes = outputStream.ToArray();
                                            }

                                            // Quality is lowered after the encoding, so an
                                            // accepted result was made with the value before this
                                            // subtraction.
                                            quality -= 5;

                                            if (compressedImageBytes.Length <= maxSize)
                                            {
                                                break;
                                            }

                                        } while (quality > 0);
                                    }
                                    else
                                    {
                                        compressedImageBytes = byteImage;
                                    }
                                }
                                else
                                {
                                    compressedImageBytes = byteImage;
                                }

                                #region WriteProcess
                                try
                                {
                                    // label31 is set to "IMAGE" on the UI thread; failures are
                                    // ignored.
                                    Global.mainform.label31.Invoke(new Action(delegate
                                    {
                                        Global.mainform.label31.Text = "IMAGE";
                                    }));
                                }
                                catch
                                {

                                }
                                // Multipart POST of the JPEG to wifijpgApi plus
                                // "/setSplashScreen", field "file", file name from the current
                                // ticks and type "image/jpg", with a 10-second timeout. The
                                // response is not inspected, and RestSharp's Execute reports
                                // transport errors in the response instead of throwing, so a
                                // failed upload passes without notice.
                                var client = new RestClient(Global.f.wifijpgApi + @"/setSplashScreen");
                                client.Timeout = 10000;
                                var request = new RestRequest(Method.POST);
                                request.AlwaysMultipartFormData = true;

                                request.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "image/jpg");
                                IRestResponse response = client.Execute(request);
                                try
                                {
                                    // When audio is enabled a GET to "/playTone" follows the
                                    // upload, also with a 10-second timeout; its errors are
                                    // swallowed.
                                    if (Global.f.playaudio)
                                    {
                                        var client1 = new RestClient(Global.f.wifijpgApi + @"/playTone");
                                        client1.Timeout = 10000;
                                        var request1 = new RestRequest(Method.GET);
                                        IRestResponse response1 = client1.Execute(request1);
                                    }
                                }
                                catch { }
                                #endregion
                            }
                            else if (Global.f.displayType.Trim().ToLower() == "serial")
                            {
                                #region serialjpg- - -  onsole
                                // Serial image transfer: the picture is encoded as JPEG, announced
                                // with a header, and sent in chunks only after the device answers.
                                byte[] byteImage;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    resized.Save(ms, ImageFormat.Jpeg);
                                    byteImage = ms.ToArray();
                                }

                                byte[] compressedImageBytes;
                                // The port is opened before encoding without a checkPort test,
                                // unlike the bitmap branches further down.
                                Open(showMsg);
                                if (Global.f.imagesize > 0)
                                {
                                    int maxSize = Global.f.imagesize * 1024;
                                    int quality = 100;
                                    if (byteImage.Length > maxSize)
                                    {
                                        do
                                        {
                                            using (MemoryStream outputStream = new MemoryStream())
                                            {
                                                ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                EncoderParameters encoderParams = new EncoderParameters(1);
                                                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                                                resized.Save(outputStream, imageCodecInfo, encoderParams);
                                                compressedImageBytes = outputStream.ToArray();
                                            }

                                            quality -= 5;

                                            if (compressedImageBytes.Length <= maxSize)
                                            {
                                                break;
                                            }

                                        } while (quality > 0);
                                    }
                                    else
                                    {
                                        compressedImageBytes = byteImage;
                                    }
                                }
                                else
                                {
                                    compressedImageBytes = byteImage;
                                }

                                #region ProcessV2
                                try
                                {
                                    Global.mainform.label31.Invoke(new Action(delegate
                                    {
                                        Global.mainform.label31.Text = "IMAGE";
                                    }));
                                }
                                catch
                                {

                                }
                                // The shared reply buffer is cleared before the header goes out so
                                // that text left from an earlier exchange is not taken as this
                                // device's answer.
                                Global.f.readserialdata = "";
                                // Header layout is "<$>", the current ticks, "<@>", the byte count
                                // and "<###>"; a 48,213-byte image gives a header ending
                                // "<@>48213<###>".
                                SendByte.WriteWithoutNewLine("<$>" + DateTime.Now.Ticks.ToString() + "<@>" + compressedImageBytes.Length.ToString() + "<###>"); //reqImageForDisplay
                                bool waitForResponse = true;
                                int cnt = 0;
                                string response = "";
                                // Polls Global.f.readserialdata up to 500 times with 10 ms sleeps,
                                // at least 5 seconds in all; this thread only reads and sleeps, so
                                // the buffer has to be filled by another thread. A reply
                                // containing either ready token sets response to "#####"; other
                                // non-blank text is kept and polling goes on.
                                while (waitForResponse)
                                {
                                    if (cnt >= 500)
                                        break;
                                    try
                                    {
                                        string resp = Global.f.readserialdata;
                                        if (!string.IsNullOrWhiteSpace(resp))
                                        {
                                            response = resp;
                                            if (resp.ToLower().ToString().Trim().Contains("resproceedwritingimage") || resp.ToLower().ToString().Trim().Contains("#####"))
                                            {
                                                response = "#####";
                                                break;
                                            }
                                        }
                                    }
                                    catch (ObjectDisposedException) { }
                                    catch { }
                                    Thread.Sleep(10);
                                    cnt++;
                                }
                                // The image is sent only after a ready token; on timeout or any
                                // other reply the branch ends with no retry, no message and no log
                                // entry.
                                if (response.ToLower().ToString().Trim() == "resproceedwritingimage" || response.ToLower().ToString().Trim() == "#####")
                                {

                                    try
                                    {
                                        // Cleared again so the ready reply is not read as the end
                                        // marker.
                                        Global.f.readserialdata = "";
                                        // WriteWithChunk is given the whole compressed array at
                                        // once.
                                        SendByte.WriteWithChunk(compressedImageBytes);
                                        try
                                        {
                                            bool waitForResponse1 = true;
                                            int cnt1 = 0;
                                            // Waits up to 500 more polls of 10 ms for
                                            // "endwriteimage" or "$$$$$"; a timeout is treated
                                            // like success and the tone request below is still
                                            // sent.
                                            while (waitForResponse1)
                                            {
                                                if (cnt1 >= 500)
                                                    break;
                                                try
                                                {
                                                    string resp = Global.f.readserialdata;
                                                    if (!string.IsNullOrWhiteSpace(resp))
                                                    {
                                                        if (resp.ToLower().ToString().Trim().Contains("endwriteimage")|| resp.ToLower().ToString().Trim().Contains("$$$$$"))
                                                            break;
                                                    }
                                                }
                                                catch (ObjectDisposedException) { }
                                                catch { }
                                                Thread.Sleep(10);
                                                cnt1++;
                                            }
                                        }
                                        catch
                                        {

                                        }
                                        try
                                        {
                                            if (Global.f.playaudio)
                                            {
                                                // "<playTone>" goes out without a trailing newline,
                                                // like the header.
                                                SendByte.WriteWithoutNewLine("<playTone>");
                                            }
                                        }
                                        catch { }
                                    }
                                    catch { }
                                }
                                #endregion ProcessV2 
                                #endregion
                            }
                            else if (Global.f.displayType.Trim().ToLower() == "callapi" || Global.f.displayType.Trim().ToLower() == "demo_panel")
                            {
                                try
                                {
                                    // androidApi is the start of the request URL; if it is null
                                    // the ToString call throws and the ERROR_M14 handler reports
                                    // it.
                                    var url = Global.f.androidApi;
                                    if (url.ToString().Trim().ToLower() != "")
                                    {
                                        // "https" anywhere in the URL, in any case, sets the
                                        // process-wide ServicePointManager protocol to TLS 1.2
                                        // alone, which also applies to every later HTTPS request
                                        // the process makes.
                                        if (url.ToString().ToLower().Contains("https"))
                                        {
                                            ServicePointManager.SecurityProtocol =
                                                    SecurityProtocolType.Tls12;
                                        }


                                        #region url
                                        // Query text appended directly to androidApi, so the
                                        // configured URL must end where a query can follow.
                                        // Each key=value of the template is replaced by the key
                                        // with its value, as in the payment string.
                                        string url1 = @"method=p2pqrPay&qr=0&amount=0&merchantName=0&txnNote=0";
                                        url1 = Regex.Replace(url1, @"method=([^&]+)", "method=p2pqrPay", RegexOptions.IgnoreCase);
                                        // qr is URL-encoded because the payment text contains '&'
                                        // and '=' that would otherwise split the query; amount
                                        // uses amt, the raw input, so it carries no currency
                                        // symbol.
                                        url1 = Regex.Replace(url1, @"qr=([^&]+)", "qr=" + HttpUtility.UrlEncode(ReturnTxnID.Trim()), RegexOptions.IgnoreCase);
                                        url1 = Regex.Replace(url1, @"amount=([^&]+)", "amount=" + amt.Trim(), RegexOptions.IgnoreCase);
                                        try
                                        {
                                            // A null companyName makes Trim throw and the catch
                                            // leaves merchantName empty; the name is inserted
                                            // without URL encoding, so spaces or '&' reach the URL
                                            // unchanged.
                                            url1 = Regex.Replace(url1, @"merchantName=([^&]+)", "merchantName=" + Global.f.companyName.Trim(), RegexOptions.IgnoreCase);
                                        }
                                        catch
                                        {
                                            url1 = Regex.Replace(url1, @"merchantName=([^&]+)", "merchantName=", RegexOptions.IgnoreCase);
                                        }
                                        try
                                        {
                                            // shopName is handled the same way for txnNote: null
                                            // gives an empty value, other text goes in unencoded.
                                            url1 = Regex.Replace(url1, @"txnNote=([^&]+)", "txnNote=" + Global.f.shopName.Trim(), RegexOptions.IgnoreCase);
                                        }
                                        catch
                                        {
                                            url1 = Regex.Replace(url1, @"txnNote=([^&]+)", "txnNote=", RegexOptions.IgnoreCase);
                                        }
                                        #endregion


                                        // Sent as a GET with a 30-second timeout; the response is
                                        // logged, not checked, so the caller learns nothing of the
                                        // outcome.
                                        var client = new RestClient(url + url1);
                                        client.Timeout = 30000;
                                        var request = new RestRequest(Method.GET);
                                        IRestResponse response = client.Execute(request);
                                        var content = response.Content;
                                        try
                                        {
                                            // The error message and exception are appended even on
                                            // success, when they are empty, so such a log entry
                                            // ends with " - ".
                                            content = content + Environment.NewLine + response.ErrorMessage + " - " + response.ErrorException;
                                        }
                                        catch { }
                                        try
                                        {
                                            // Writer.Write records the time and the response text;
                                            // logging errors are ignored.
                                            Writer.Write(Environment.NewLine + DateTime.Now + Environment.NewLine + content);
                                        }
                                        catch { }
                                    }
                                    else if (showMsg)
                                    {
                                        // With no URL configured the branch does nothing unless
                                        // showMsg is true.
                                        MessageBox.Show("Please enter android api to call on android\nOTP API Link");
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // Errors from this branch stay here: shown when showMsg is
                                    // true and logged as ERROR_M14, so the outer handlers do not
                                    // see them.
                                    if (showMsg)
                                    {
                                        MessageBox.Show(ex.Message);
                                    }
                                    try
                                    {
                                        Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "ERROR_M14: " + ex.Message.ToString() + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.StackTrace.ToString());
                                    }
                                    catch { }
                                }
                            }
                            else if (Global.f.displayType.Trim().ToLower() == "smqttl_ss" || Global.f.displayType.Trim().ToLower() == "sqnqr")
                            {
                                // The MQTT client is created on first use and reused by later
                                // calls through Global.f.mqttClient. The broker is the first
                                // address Dns.GetHostAddresses returns for mqttdomain, the port is
                                // parsed from mqttport, and each connect uses a new GUID as client
                                // id; resolution, parsing or connect failures end in the ERROR_M16
                                // handler.
                                if (Global.f.mqttClient == null)
                                {
                                    Global.f.mqttClient = new MqttClient(Dns.GetHostAddresses(Global.f.mqttdomain)[0], Convert.ToInt32(Global.f.mqttport), false, null, null, MqttSslProtocols.TLSv1_2);
                                    Global.f.mqttClient.Connect(System.Guid.NewGuid().ToString(), Global.f.mqttusername, Global.f.mqttpassword);
                                }
                                // A client that has lost its connection is replaced by a new
                                // instance rather than reconnected; the old instance is simply
                                // dropped.
                                if (!Global.f.mqttClient.IsConnected)
                                {
                                    Global.f.mqttClient = new MqttClient(Dns.GetHostAddresses(Global.f.mqttdomain)[0], Convert.ToInt32(Global.f.mqttport), false, null, null, MqttSslProtocols.TLSv1_2);
                                    Global.f.mqttClient.Connect(System.Guid.NewGuid().ToString(), Global.f.mqttusername, Global.f.mqttpassword);
                                }

                                // The JSON is joined as plain text: qr is the payment text, amt
                                // the display amount such as "₹ 150.50", co and store the company
                                // and shop names.
                                string message = "{\"qr\":\"" + ReturnTxnID + "\""
                                                 + ",\"amt\":\"" + amount + "\""
                                                 + ",\"co\":\"" + Global.f.companyName + "\""
                                                 + ",\"store\":\"" + Global.f.shopName + "\"}";

                                // The message is published as UTF-8 bytes to mqtttopic with the
                                // library's default publish settings.
                                Global.f.mqttClient.Publish(Global.f.mqtttopic, Encoding.UTF8.GetBytes(message));
                            }
                            else if (Global.f.displayType.Trim().ToLower() == "serial".ToLower())
                            {
                                if (checkPort(showMsg))
                                {
                                    Open(showMsg);
                                    SendByte.Write("<startbuffer>" + ReturnTxnID.Trim() + "<@>" + amount + "<@>" + Transaction.vpa);
                                }
                            }
                            else if (Global.f.displayType.Trim().ToLower() == "012".ToLower())
                            {
                                #region goimage- - -  onsole
                                // Console transfer: the 16-bit bitmap is compressed, written to a
                                // file and handed with the port settings to ConsoleCall.start.
                                if (checkPort(showMsg))
                                {
                                    // ToBmp16 works on finalBitmap2, the 320x480 copy, and the
                                    // compressed bytes returned here are what the delay table
                                    // below measures.
                                    byte[] byteImage = ToBmp16(finalBitmap2); // Buffer (Image - Resized)
                                    byte[] ResizedByteImage = new ImageCompressor().CompressAndSaveImage(byteImage); // Compressed Buffer (Image - Resized)
                                    #region closeSerial
                                    try
                                    {
                                        // serialType 1 selects the MySerialCore port object, any
                                        // other value MySerial; the open port is closed and
                                        // disposed before its name and baud rate are passed to
                                        // ConsoleCall.start, so this process holds no handle on it
                                        // during that call. Close and Dispose failures are ignored
                                        // one by one.
                                        if (Global.f.serialType != 1)
                                        {
                                            if (MySerial.comSerial != null && MySerial.comSerial.IsOpen)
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
                                        else
                                        {
                                            if (MySerialCore.comSerial != null && MySerialCore.comSerial.IsOpen)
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
                                                catch { }
                                            }
                                        }
                                    }
                                    catch { }
                                    #endregion
                                    // Values used when no table row matches: delayinsec 2 and
                                    // RectangleY 1000.
                                    int delayinsec = 2;
                                    int RectangleY = 1000;
                                    #region calculateDelay
                                    // The table applies only when callconsoletype is "2value".
                                    // Each Global.f.chunk row is "min-max,seconds,rectY" and the
                                    // first row whose byte range contains the compressed length
                                    // wins: for a 15,000-byte image and the row "0-20000,1.5,600",
                                    // delayinsec becomes 1500 and RectangleY 600.
                                    if (Global.f.callconsoletype == "2value" && Global.f.chunk != null && Global.f.chunk.Length > 0)
                                    {
                                        try
                                        {
                                            for (int i = 0; i < Global.f.chunk.Length; i++)
                                            {
                                                string[] fields = Global.f.chunk[i].Split(',');
                                                if ((fields.Length) >= 3)
                                                {
                                                    string[] range = fields[0].ToString().Split('-');
                                                    if ((range.Length) >= 2)
                                                    {
                                                        // Both range ends are inclusive; rows with fewer
                                                        // than three fields or no '-' are skipped, and a
                                                        // parse error stops the scan, keeping the values set
                                                        // so far.
                                                        if (ResizedByteImage.Length >= Convert.ToInt32(range[0]) && ResizedByteImage.Length <= Convert.ToInt32(range[1]))
                                                        {
                                                            // The seconds value is multiplied by 1000 and
                                                            // rounded to an integer, so "1.5" becomes 1500.
                                                            delayinsec = Convert.ToInt32(Convert.ToDouble(fields[1].ToString()) * 1000);
                                                            RectangleY = Convert.ToInt32(fields[2].ToString());
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    #endregion

                                    // QR_Output.bin in the application folder is overwritten on
                                    // every call, so it only ever holds the latest image.
                                    System.IO.File.WriteAllBytes(Application.StartupPath + @"\QR_Output.bin", ResizedByteImage);



                                    ConsoleCall call = new ConsoleCall();
                                    // The same serialType switch chooses which port object
                                    // supplies the name and baud rate.
                                    if (Global.f.serialType != 1)
                                    {
                                        call.start(MySerial.portName, MySerial.baudRate.ToString(), Application.StartupPath + @"\QR_Output.bin", Global.f.callconsoletype, delayinsec, RectangleY);
                                    }
                                    else
                                    {
                                        call.start(MySerialCore.portName, MySerialCore.baudRate.ToString(), Application.StartupPath + @"\QR_Output.bin", Global.f.callconsoletype, delayinsec, RectangleY);
                                    }

                                    Thread.Sleep(100);
                                }
                                #endregion
                            }
                            else if (Global.f.displayType.Trim().ToLower() == "double".ToLower())
                            {
                                // "double" sends the 16-bit bitmap and then, if Global.f.atqr is
                                // set, that text as a separate line.
                                if (checkPort(showMsg))
                                {
                                    Open(showMsg);
                                    SendByte.Write(ToBmp16(finalBitmap2));
                                    if (!string.IsNullOrWhiteSpace(Global.f.atqr))
                                    {
                                        // The 500 ms pause separates the bitmap bytes from the
                                        // following text line on the serial link.
                                        Thread.Sleep(500);
                                        SendByte.Write(Global.f.atqr + Environment.NewLine);
                                    }
                                }
                            }

                            else if (checkPort(showMsg))
                            {
                                // Fallback for any type the chain above did not name: after
                                // checkPort passes, the port is opened and the 16-bit bitmap of
                                // finalBitmap2 is written.
                                Open(showMsg);
                                SendByte.Write(ToBmp16(finalBitmap2));
                            }



                        }
                                else
                                {
                                    // Type "101" skips the dispatch chain: the picture is scaled
                                    // to 240x320, previewed and sent as RGB565 data when checkPort
                                    // passes.
                                    Bitmap bitmap = (Bitmap)imgfinal;
                                    Bitmap resized = new Bitmap(bitmap, new Size(240, 320));
                                    Bitmap finalBitmap2 = new Bitmap(bitmap, new Size(240, 320));

                                    try
                                    {
                                        Global.mainform.pictureBox1.Invoke(new Action(delegate
                                        {
                                            Global.mainform.pictureBox1.Image = resized;
                                        }));
                                    }
                                    catch
                                    {
                                    }
                                    if (checkPort(showMsg))
                                    {
                                        Open(showMsg);
                                        // RGB565 is the 16-bit colour layout with 5 bits red, 6
                                        // green and 5 blue; the conversion is done by
                                        // Global.f.RGB565.
                                        SendByte.Write(Global.f.RGB565(finalBitmap2));
                                    }
                                }
                            }
                            else
                            {
                                // Landscape 800x480 screen uploaded over HTTP to wifijpgApi1: a
                                // random background from screens\1, the code in the right-hand
                                // 320-pixel strip and two text lines above it.
                                if (Global.f.displayType.Trim().ToLower() == "paytm")
                                {
                                    try
                                    {
                                        Global.mainform.pictureBox1.Invoke(new Action(delegate
                                        {
                                            Global.mainform.pictureBox1.Image = null;
                                        }));
                                    }
                                    catch
                                    {
                                    }
                                    BarcodeWriter writer1 = new BarcodeWriter()
                                    {
                                        Options = new QrCodeEncodingOptions
                                        {
                                            DisableECI = true,
                                            CharacterSet = "UTF-8",
                                            Width = 280,
                                            Height = 280,
                                            Margin = 0,
                                            ErrorCorrection = global::ZXing.QrCode.Internal.ErrorCorrectionLevel.H
                                        },
                                        Format = BarcodeFormat.QR_CODE
                                    };
                                    // Same 280-pixel, level-H code as the background layout.
                                    Bitmap bmp = writer1.Write(ReturnTxnID);
                                    checkTransaction = "";
                                    string folder = Transaction.resource_folder + @"\screens\1";
                                    ImageChanger.imageExtensions = Global.f.imageExtensions;
                                    // Directory.GetFiles throws DirectoryNotFoundException when
                                    // screens\1 is missing, ending in the ERROR_M16 handler.
                                    var files = Directory.GetFiles(folder, "*.*").Where(ImageChanger.IsImage).ToArray();
                                    if (files.Length > 0)
                                    {
                                        // Random is seeded from the clock, and each background the
                                        // filter accepts has an equal chance.
                                        var random = new Random();
                                        checkTransaction = files[random.Next(files.Length)];
                                    }
                                    else
                                    {
                                        // With no matching files background1.png is used; if it
                                        // does not exist either, Image.FromFile throws
                                        // FileNotFoundException.
                                        checkTransaction = Transaction.resource_folder + @"\screens\1\background1.png";
                                    }
                                    if (string.IsNullOrWhiteSpace(checkTransaction))
                                    {
                                        checkTransaction = Transaction.resource_folder + @"\screens\1\background1.png";
                                    }

                                    // Image.FromFile keeps the file locked until the image is
                                    // disposed, so drawing happens on a scaled 800x480 copy and
                                    // the loaded image is released at once.
                                    using (Image loaded = Image.FromFile(checkTransaction))
                                    {
                                        imgfinal = new Bitmap(loaded, new Size(800, 480));
                                    }


                                    imgqror = bmp;

                                    if (File.Exists(Transaction.resource_folder + @"\w.png"))
                                    {
                                        imgcurrency = Image.FromFile(Transaction.resource_folder + @"\w.png");
                                    }
                                    graphic = Graphics.FromImage(imgfinal);
                                    // The code is centred in the strip from x 480 to 800:
                                    // (800-280+480)/2 = 500 and (800-280-480)/2+130 = 150, so it
                                    // covers 500-780 across and 150-430 down.
                                    graphic.DrawImage(imgqror, (imgfinal.Width - imgqror.Width + 480) / 2, (imgfinal.Width - imgqror.Width - 480) / 2 + 130, imgqror.Height, imgqror.Width);
                                    var bpath = Transaction.resource_folder + @"\bharat-upi-sub.png";
                                    if (File.Exists(bpath))
                                    {
                                        imgbhim = Image.FromFile(bpath);
                                        // The logo uses the same formula with its own size, so it
                                        // is centred on the code's centre at (640, 290).
                                        graphic.DrawImage(imgbhim, (imgfinal.Width - imgbhim.Width + 480) / 2, (imgfinal.Width - imgbhim.Width - 480) / 2 + 130, imgbhim.Height, imgbhim.Width);
                                    }

                                    // 20-point bold here, measured in points unlike the 47-pixel
                                    // font of the background layout.
                                    Transaction.font = new Font("Microsoft Sans Serif", 20, FontStyle.Bold);
                                    // The prefix has two spaces after the symbol; only the first
                                    // number of the input is kept.
                                    amount = "₹  " + Regex.Match(amount, @"\d+(\.\d+)?").Value;
                                    szAmount = TextRenderer.MeasureText(amount, Transaction.font);
                                    var szAmtTxt = TextRenderer.MeasureText("Scan to Pay", Transaction.font);
                                    var f2 = Transaction.font;
                                    var f3 = new Font("Microsoft Sans Serif", 14);
                                    // Colour comes from Global.f.r, g and b; Color.FromArgb throws
                                    // ArgumentException if any of them is outside 0-255.
                                    var b1 = new SolidBrush(Color.FromArgb(Global.f.r, Global.f.g, Global.f.b));
                                    szBackground = imgfinal.Size;
                                    // Both lines are centred in the 320-pixel strip: a heading 140
                                    // pixels wide starts at (320-140)/2+480 = 570, at y 23, and
                                    // the amount sits at y 73.
                                    graphic.DrawString("Scan to Pay", f2, b1, (320 - szAmtTxt.Width) / 2 + 480, 23);
                                    graphic.DrawString(amount, f2, b1, (320 - szAmount.Width) / 2 + 480, 73);

                                    Bitmap bitmap = (Bitmap)imgfinal;
                                    // imgfinal is already 800x480, so these are same-size copies
                                    // for the preview and the upload.
                                    Bitmap resized = new Bitmap(bitmap, new Size(800, 480));
                                    Bitmap finalBitmap2 = new Bitmap(bitmap, new Size(800, 480));

                                    try
                                    {
                                        Global.mainform.pictureBox1.Invoke(new Action(delegate
                                        {
                                            Global.mainform.pictureBox1.Image = resized;
                                        }));
                                    }
                                    catch
                                    {
                                    }


                                    orderid = orderid.Trim();
                                    invoiceid = invoiceid.Trim();
                                    mnoid = mnoid.Trim();
                                    qrcode_id = qrcode_id.Trim();
                                    amount = amount.Trim();


                                    // Encoded and shrunk toward the Global.f.imagesize limit the
                                    // same way as in the http branch.
                                    byte[] byteImage;
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        resized.Save(ms, ImageFormat.Jpeg);
                                        byteImage = ms.ToArray();
                                    }
                                    byte[] compressedImageBytes;


                                    if (Global.f.imagesize > 0)
                                    {
                                        int maxSize = Global.f.imagesize * 1024;
                                        int quality = 100;
                                        if (byteImage.Length > maxSize)
                                        {
                                            do
                                            {
                                                using (MemoryStream outputStream = new MemoryStream())
                                                {
                                                    ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                    EncoderParameters encoderParams = new EncoderParameters(1);
                                                    encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                                                    resized.Save(outputStream, imageCodecInfo, encoderParams);
                                                    compressedImageBytes = outputStream.ToArray();
                                                }

                                                quality -= 5;

                                                if (compressedImageBytes.Length <= maxSize)
                                                {
                                                    break;
                                                }

                                            } while (quality > 0);
                                        }
                                        else
                                        {
                                            compressedImageBytes = byteImage;
                                        }
                                    }
                                    else
                                    {
                                        compressedImageBytes = byteImage;
                                    }

                                    #region WriteProcess
                                    try
                                    {
                                        Global.mainform.label31.Invoke(new Action(delegate
                                        {
                                            Global.mainform.label31.Text = "IMAGE";
                                        }));
                                    }
                                    catch
                                    {

                                    }
                                    // Uploaded to wifijpgApi1, not the wifijpgApi used by the http
                                    // branch, with the same field, file naming and 10-second
                                    // timeout; the response is not checked.
                                    var client = new RestClient(Global.f.wifijpgApi1 + @"/setSplashScreen");
                                    client.Timeout = 10000;
                                    var request = new RestRequest(Method.POST);
                                    request.AlwaysMultipartFormData = true;

                                    request.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "image/jpg");
                                    IRestResponse response = client.Execute(request);
                                    try
                                    {
                                        // Optional tone request to the same wifijpgApi1 host.
                                        if (Global.f.playaudio)
                                        {
                                            var client1 = new RestClient(Global.f.wifijpgApi1 + @"/playTone");
                                            client1.Timeout = 10000;
                                            var request1 = new RestRequest(Method.GET);
                                            IRestResponse response1 = client1.Execute(request1);
                                        }
                                    }
                                    catch { }
                                    #endregion
                                }

                                else if (Global.f.displayType.Trim().ToLower() == "listener")
                                {

                                    #region listener

                                    try
                                    {
                                        Global.mainform.pictureBox1.Invoke(new Action(delegate
                                        {
                                            Global.mainform.pictureBox1.Image = null;
                                        }));
                                    }
                                    catch
                                    {
                                    }
                                    // Portrait 480x800 screen uploaded to wifijpgApi1: a random
                                    // background from screens\2, a 200-pixel code near the top
                                    // left and two text lines beside it.
                                    BarcodeWriter writer1 = new BarcodeWriter()
                                    {
                                        Options = new QrCodeEncodingOptions
                                        {
                                            DisableECI = true,
                                            CharacterSet = "UTF-8",
                                            Width = 200,
                                            Height = 200,
                                            Margin = 0,
                                            ErrorCorrection = global::ZXing.QrCode.Internal.ErrorCorrectionLevel.H
                                        },
                                        Format = BarcodeFormat.QR_CODE
                                    };
                                    var bmptmp = writer1.Write(ReturnTxnID);

                                    // A 32-bit ARGB copy lets white modules become transparent so
                                    // the background shows through: pure white (255,255,255) turns
                                    // transparent and any other colour, even (254,255,255),
                                    // becomes opaque black. For a 200x200 code that is 40,000
                                    // GetPixel and SetPixel calls.
                                    var bmp = new Bitmap(bmptmp.Width, bmptmp.Height, PixelFormat.Format32bppArgb);

                                    for (var i = 0; i < bmptmp.Height; i++)
                                        for (var j = 0; j < bmptmp.Width; j++)
                                        {
                                            var c = bmptmp.GetPixel(j, i);
                                            if (c.R == 255 && c.G == 255 && c.B == 255)
                                                bmp.SetPixel(j, i, Color.Transparent);
                                            else
                                                bmp.SetPixel(j, i, Color.FromArgb(0,0,0));
                                        }

                                    checkTransaction = "";
                                    // Same random choice as the landscape screen but from
                                    // screens\2, with background2.png as fallback.
                                    string folder = Transaction.resource_folder + @"\screens\2";
                                    ImageChanger.imageExtensions = Global.f.imageExtensions;
                                    var files = Directory.GetFiles(folder, "*.*").Where(ImageChanger.IsImage).ToArray();
                                    if (files.Length > 0)
                                    {
                                        var random = new Random();
                                        checkTransaction = files[random.Next(files.Length)];
                                    }
                                    else
                                    {
                                        checkTransaction = Transaction.resource_folder + @"\screens\2\background2.png";
                                    }
                                    if (string.IsNullOrWhiteSpace(checkTransaction))
                                    {
                                        checkTransaction = Transaction.resource_folder + @"\screens\2\background2.png";
                                    }

                                    using (Image loaded = Image.FromFile(checkTransaction))
                                    {
                                        // Scaled to 480x800; the loaded file is released when the
                                        // using block ends.
                                        imgfinal = new Bitmap(loaded, new Size(480, 800));
                                    }


                                    // imgqror holds the original code so the finally block
                                    // disposes it; the transparent copy bmp is what gets drawn.
                                    imgqror = bmptmp;

                                    if (File.Exists(Transaction.resource_folder + @"\w.png"))
                                    {
                                        imgcurrency = Image.FromFile(Transaction.resource_folder + @"\w.png");
                                    }

                                    graphic = Graphics.FromImage(imgfinal);
                                    // The 200-pixel code covers x 60-260 and y 45-245.
                                    graphic.DrawImage(bmp, 60, 45, bmp.Height, bmp.Width);
                                    Transaction.font = new Font("Microsoft Sans Serif", 20, FontStyle.Bold);
                                    amount = "₹  " + Regex.Match(amount, @"\d+(\.\d+)?").Value;
                                    szAmount = TextRenderer.MeasureText(amount, Transaction.font);
                                    var szAmtTxt = TextRenderer.MeasureText("Scan to Pay", Transaction.font);
                                    var f2 = Transaction.font;
                                    var f3 = new Font("Microsoft Sans Serif", 14);
                                    var b1 = new SolidBrush(Color.FromArgb(Global.f.r, Global.f.g, Global.f.b));
                                    szBackground = imgfinal.Size;
                                    // Text is centred on a 140-pixel column starting at x 280: a
                                    // heading 100 pixels wide starts at (140-100)/2+280 = 300, at
                                    // y 120, with the amount at y 170. Text wider than 140 pixels
                                    // starts left of 280.
                                    graphic.DrawString("Scan to Pay", f2, b1, (140 - szAmtTxt.Width) / 2 + 280, 120);
                                    graphic.DrawString(amount, f2, b1, (140 - szAmount.Width) / 2 + 280, 170);

                                    Bitmap bitmap = (Bitmap)imgfinal;
                                    // Same-size copies for the preview and the upload.
                                    Bitmap resized = new Bitmap(bitmap, new Size(480, 800));
                                    Bitmap finalBitmap2 = new Bitmap(bitmap, new Size(480, 800));

                                    try
                                    {
                                        Global.mainform.pictureBox1.Invoke(new Action(delegate
                                        {
                                            Global.mainform.pictureBox1.Image = resized;
                                        }));
                                    }
                                    catch
                                    {
                                    }


                                    orderid = orderid.Trim();
                                    invoiceid = invoiceid.Trim();
                                    mnoid = mnoid.Trim();
                                    qrcode_id = qrcode_id.Trim();
                                    amount = amount.Trim();


                                    // Encoded and size-limited as in the other upload paths.
                                    byte[] byteImage;
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        resized.Save(ms, ImageFormat.Jpeg);
                                        byteImage = ms.ToArray();
                                    }
                                    byte[] compressedImageBytes;


                                    if (Global.f.imagesize > 0)
                                    {
                                        int maxSize = Global.f.imagesize * 1024;
                                        int quality = 100;
                                        if (byteImage.Length > maxSize)
                                        {
                                            do
                                            {
                                                using (MemoryStream outputStream = new MemoryStream())
                                                {
                                                    ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                    EncoderParameters encoderParams = new EncoderParameters(1);
                                                    encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                                                    resized.Save(outputStream, imageCodecInfo, encoderParams);
                                                    compressedImageBytes = outputStream.ToArray();
                                                }

                                                quality -= 5;

                                                if (compressedImageBytes.Length <= maxSize)
                                                {
                                                    break;
                                                }

                                            } while (quality > 0);
                                        }
                                        else
                                        {
                                            compressedImageBytes = byteImage;
                                        }
                                    }
                                    else
                                    {
                                        compressedImageBytes = byteImage;
                                    }

                                    #region WriteProcess
                                    try
                                    {
                                        Global.mainform.label31.Invoke(new Action(delegate
                                        {
                                            Global.mainform.label31.Text = "IMAGE";
                                        }));
                                    }
                                    catch
                                    {

                                    }
                                    // Sent to wifijpgApi1 "/setSplashScreen" with the 10-second
                                    // timeout; the response is not examined.
                                    var client = new RestClient(Global.f.wifijpgApi1 + @"/setSplashScreen");
                                    client.Timeout = 10000;
                                    var request = new RestRequest(Method.POST);
                                    request.AlwaysMultipartFormData = true;

                                    request.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "image/jpg");
                                    IRestResponse response = client.Execute(request);
                                    try
                                    {
                                        if (Global.f.playaudio)
                                        {
                                            var client1 = new RestClient(Global.f.wifijpgApi1 + @"/playTone");
                                            client1.Timeout = 10000;
                                            var request1 = new RestRequest(Method.GET);
                                            IRestResponse response1 = client1.Execute(request1);
                                        }
                                    }
                                    catch { }
                                    #endregion
                                    #endregion
                                }
                                else
                                {
                                    // Reached only for "wifijpg", the one type of the three left.
                                    // The screen is drawn landscape or portrait according to
                                    // Global.f.portrait and then sent over the serial link;
                                    // compressedImageBytes starts null so the send below runs only
                                    // when an encoding was produced.
                                    byte[] compressedImageBytes = null;
                                    #region destinimage
                                    // Landscape layout, drawn as for "paytm" from screens\1.
                                    if (!Global.f.portrait)
                                    {
                                        #region createImage
                                        try
                                        {
                                            Global.mainform.pictureBox1.Invoke(new Action(delegate
                                            {
                                                Global.mainform.pictureBox1.Image = null;
                                            }));
                                        }
                                        catch
                                        {
                                        }
                                        BarcodeWriter writer1 = new BarcodeWriter()
                                        {
                                            Options = new QrCodeEncodingOptions
                                            {
                                                DisableECI = true,
                                                CharacterSet = "UTF-8",
                                                Width = 280,
                                                Height = 280,
                                                Margin = 0,
                                                ErrorCorrection = global::ZXing.QrCode.Internal.ErrorCorrectionLevel.H
                                            },
                                            Format = BarcodeFormat.QR_CODE
                                        };
                                        Bitmap bmp = writer1.Write(ReturnTxnID);
                                        checkTransaction = "";
                                        string folder = Transaction.resource_folder + @"\screens\1";
                                        ImageChanger.imageExtensions = Global.f.imageExtensions;
                                        var files = Directory.GetFiles(folder, "*.*").Where(ImageChanger.IsImage).ToArray();
                                        if (files.Length > 0)
                                        {
                                            var random = new Random();
                                            // One background is picked at random from screens\1
                                            // for each call.
                                            checkTransaction = files[random.Next(files.Length)];
                                        }
                                        else
                                        {
                                            checkTransaction = Transaction.resource_folder + @"\screens\1\background1.png";
                                        }
                                        if (string.IsNullOrWhiteSpace(checkTransaction))
                                        {
                                            checkTransaction = Transaction.resource_folder + @"\screens\1\background1.png";
                                        }

                                        using (Image loaded = Image.FromFile(checkTransaction))
                                        {
                                            // The background is copied at 800x480 so the file lock
                                            // ends with the using block.
                                            imgfinal = new Bitmap(loaded, new Size(800, 480));
                                        }


                                        imgqror = bmp;
                                        if (File.Exists(Transaction.resource_folder + @"\w.png"))
                                        {
                                            imgcurrency = Image.FromFile(Transaction.resource_folder + @"\w.png");
                                        }
                                        graphic = Graphics.FromImage(imgfinal);
                                        // As in the paytm layout, the 280-pixel code lands at
                                        // (500, 150) on the 800x480 screen.
                                        graphic.DrawImage(imgqror, (imgfinal.Width - imgqror.Width + 480) / 2, (imgfinal.Width - imgqror.Width - 480) / 2 + 130, imgqror.Height, imgqror.Width);
                                        var bpath = Transaction.resource_folder + @"\bharat-upi-sub.png";
                                        if (File.Exists(bpath))
                                        {
                                            imgbhim = Image.FromFile(bpath);
                                            graphic.DrawImage(imgbhim, (imgfinal.Width - imgbhim.Width + 480) / 2, (imgfinal.Width - imgbhim.Width - 480) / 2 + 130, imgbhim.Height, imgbhim.Width);
                                        }
                                        Transaction.font = new Font("Microsoft Sans Serif", 20, FontStyle.Bold);
                                        amount = "₹  " + Regex.Match(amount, @"\d+(\.\d+)?").Value;
                                        szAmount = TextRenderer.MeasureText(amount, Transaction.font);
                                        var szAmtTxt = TextRenderer.MeasureText("Scan to Pay", Transaction.font);
                                        var f2 = Transaction.font;
                                        var f3 = new Font("Microsoft Sans Serif", 14);
                                        var b1 = new SolidBrush(Color.FromArgb(Global.f.r, Global.f.g, Global.f.b));
                                        szBackground = imgfinal.Size;
                                        graphic.DrawString("Scan to Pay", f2, b1, (320 - szAmtTxt.Width) / 2 + 480, 23);
                                        // Heading at y 23 and amount at y 73, both centred in the
                                        // right-hand strip.
                                        graphic.DrawString(amount, f2, b1, (320 - szAmount.Width) / 2 + 480, 73);


                                        Bitmap bitmap = (Bitmap)imgfinal;
                                        Bitmap resized = new Bitmap(bitmap, new Size(800, 480));
                                        Bitmap finalBitmap2 = new Bitmap(bitmap, new Size(800, 480));

                                        try
                                        {
                                            Global.mainform.pictureBox1.Invoke(new Action(delegate
                                            {
                                                Global.mainform.pictureBox1.Image = resized;
                                            }));
                                        }
                                        catch
                                        {
                                        }


                                        orderid = orderid.Trim();
                                        invoiceid = invoiceid.Trim();
                                        mnoid = mnoid.Trim();
                                        qrcode_id = qrcode_id.Trim();
                                        amount = amount.Trim();


                                        byte[] byteImage;
                                        using (MemoryStream ms = new MemoryStream())
                                        {
                                            resized.Save(ms, ImageFormat.Jpeg);
                                            byteImage = ms.ToArray();
                                        }


                                        // Limit example: imagesize 30 allows 30,720 bytes; the
                                        // loop re-encodes from quality 100 down in steps of 5
                                        // until the result fits or quality 5 has been tried.
                                        if (Global.f.imagesize > 0)
                                        {
                                            int maxSize = Global.f.imagesize * 1024;
                                            int quality = 100;
                                            if (byteImage.Length > maxSize)
                                            {
                                                do
                                                {
                                                    using (MemoryStream outputStream = new MemoryStream())
                                                    {
                                                        ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                                                        resized.Save(outputStream, imageCodecInfo, encoderParams);
                                                        compressedImageBytes = outputStream.ToArray();
                                                    }

                                                    quality -= 5;

                                                    if (compressedImageBytes.Length <= maxSize)
                                                    {
                                                        break;
                                                    }

                                                } while (quality > 0);
                                            }
                                            else
                                            {
                                                compressedImageBytes = byteImage;
                                            }
                                        }
                                        else
                                        {
                                            compressedImageBytes = byteImage;
                                        }

                                        try
                                        {
                                            // Status label update on the UI thread; failures
                                            // ignored.
                                            Global.mainform.label31.Invoke(new Action(delegate
                                            {
                                                Global.mainform.label31.Text = "IMAGE";
                                            }));
                                        }
                                        catch
                                        {

                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        #region regionPortrait
                                        // Portrait layout, drawn as for "listener" from screens\2.
                                        try
                                        {
                                            Global.mainform.pictureBox1.Invoke(new Action(delegate
                                            {
                                                Global.mainform.pictureBox1.Image = null;
                                            }));
                                        }
                                        catch
                                        {
                                        }
                                        BarcodeWriter writer1 = new BarcodeWriter()
                                        {
                                            Options = new QrCodeEncodingOptions
                                            {
                                                DisableECI = true,
                                                CharacterSet = "UTF-8",
                                                Width = 200,
                                                Height = 200,
                                                Margin = 0,
                                                ErrorCorrection = global::ZXing.QrCode.Internal.ErrorCorrectionLevel.H
                                            },
                                            Format = BarcodeFormat.QR_CODE
                                        };
                                        var bmptmp = writer1.Write(ReturnTxnID);

                                        // White pixels become transparent and all others opaque
                                        // black, as in the listener layout.
                                        var bmp = new Bitmap(bmptmp.Width, bmptmp.Height, PixelFormat.Format32bppArgb);

                                        for (var i = 0; i < bmptmp.Height; i++)
                                            for (var j = 0; j < bmptmp.Width; j++)
                                            {
                                                var c = bmptmp.GetPixel(j, i);
                                                if (c.R == 255 && c.G == 255 && c.B == 255)
                                                    bmp.SetPixel(j, i, Color.Transparent);
                                                else
                                                    bmp.SetPixel(j, i, Color.FromArgb(0,0,0));
                                            }

                                        checkTransaction = "";

                                        string folder = Transaction.resource_folder + @"\screens\2";
                                        ImageChanger.imageExtensions = Global.f.imageExtensions;
                                        var files = Directory.GetFiles(folder, "*.*").Where(ImageChanger.IsImage).ToArray();
                                        if (files.Length > 0)
                                        {
                                            var random = new Random();
                                            checkTransaction = files[random.Next(files.Length)];
                                        }
                                        else
                                        {
                                            checkTransaction = Transaction.resource_folder + @"\screens\2\background2.png";
                                        }
                                        if (string.IsNullOrWhiteSpace(checkTransaction))
                                        {
                                            checkTransaction = Transaction.resource_folder + @"\screens\2\background2.png";
                                        }

                                        using (Image loaded = Image.FromFile(checkTransaction))
                                        {
                                            // The background is copied at 480x800 and the file
                                            // released at once.
                                            imgfinal = new Bitmap(loaded, new Size(480, 800));
                                        }


                                        imgqror = bmptmp;

                                        if (File.Exists(Transaction.resource_folder + @"\w.png"))
                                        {
                                            imgcurrency = Image.FromFile(Transaction.resource_folder + @"\w.png");
                                        }
                                        graphic = Graphics.FromImage(imgfinal);
                                        // The transparent code covers x 60-260 and y 45-245.
                                        graphic.DrawImage(bmp, 60, 45, bmp.Height, bmp.Width);

                                        Transaction.font = new Font("Microsoft Sans Serif", 20, FontStyle.Bold);
                                        amount = "₹  " + Regex.Match(amount, @"\d+(\.\d+)?").Value;
                                        szAmount = TextRenderer.MeasureText(amount, Transaction.font);
                                        var szAmtTxt = TextRenderer.MeasureText("Scan to Pay", Transaction.font);
                                        var f2 = Transaction.font;
                                        var f3 = new Font("Microsoft Sans Serif", 14);
                                        var b1 = new SolidBrush(Color.FromArgb(Global.f.r, Global.f.g, Global.f.b));
                                        szBackground = imgfinal.Size;
                                        // Heading at y 120 and amount at y 170, centred on the
                                        // 140-pixel column from x 280.
                                        graphic.DrawString("Scan to Pay", f2, b1, (140 - szAmtTxt.Width) / 2 + 280, 120);
                                        graphic.DrawString(amount, f2, b1, (140 - szAmount.Width) / 2 + 280, 170);

                                        Bitmap bitmap = (Bitmap)imgfinal;
                                        Bitmap resized = new Bitmap(bitmap, new Size(480, 800));
                                        Bitmap finalBitmap2 = new Bitmap(bitmap, new Size(480, 800));

                                        try
                                        {
                                            Global.mainform.pictureBox1.Invoke(new Action(delegate
                                            {
                                                Global.mainform.pictureBox1.Image = resized;
                                            }));
                                        }
                                        catch
                                        {
                                        }


                                        orderid = orderid.Trim();
                                        invoiceid = invoiceid.Trim();
                                        mnoid = mnoid.Trim();
                                        qrcode_id = qrcode_id.Trim();
                                        amount = amount.Trim();


                                        byte[] byteImage;
                                        using (MemoryStream ms = new MemoryStream())
                                        {
                                            resized.Save(ms, ImageFormat.Jpeg);
                                            byteImage = ms.ToArray();
                                        }


                                        // Same kilobyte limit and quality steps as the landscape
                                        // path.
                                        if (Global.f.imagesize > 0)
                                        {
                                            int maxSize = Global.f.imagesize * 1024;
                                            int quality = 100;
                                            if (byteImage.Length > maxSize)
                                            {
                                                do
                                                {
                                                    using (MemoryStream outputStream = new MemoryStream())
                                                    {
                                                        ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                                                        resized.Save(outputStream, imageCodecInfo, encoderParams);
                                                        compressedImageBytes = outputStream.ToArray();
                                                    }

                                                    quality -= 5;

                                                    if (compressedImageBytes.Length <= maxSize)
                                                    {
                                                        break;
                                                    }

                                                } while (quality > 0);
                                            }
                                            else
                                            {
                                                compressedImageBytes = byteImage;
                                            }
                                        }
                                        else
                                        {
                                            compressedImageBytes = byteImage;
                                        }

                                        try
                                        {
                                            Global.mainform.label31.Invoke(new Action(delegate
                                            {
                                                Global.mainform.label31.Text = "IMAGE";
                                            }));
                                        }
                                        catch
                                        {

                                        }
                                        #endregion
                                    }
                                    #endregion


                                    // Serial handshake as in the "serial" branch: header, ready
                                    // token, chunks, end marker and optional tone, each wait
                                    // bounded by 500 polls of 10 ms.
                                    if (compressedImageBytes != null)
                                    {
                                        #region allScreen900
                                        // The port is opened here without a checkPort test.
                                        Open(showMsg);
                                        Global.f.readserialdata = "";
                                        // For a 32,000-byte image the header ends with
                                        // "<@>32000<###>".
                                        SendByte.WriteWithoutNewLine("<$>" + DateTime.Now.Ticks.ToString() + "<@>" + compressedImageBytes.Length.ToString() + "<###>"); //reqImageForDisplay
                                        bool waitForResponse = true;
                                        int cnt = 0;
                                        string response = "";
                                        // Any ready token found in the buffer sets response to
                                        // "#####"; other non-blank text is kept while polling
                                        // continues.
                                        while (waitForResponse)
                                        {
                                            if (cnt >= 500)
                                                break;
                                            try
                                            {
                                                string resp = Global.f.readserialdata;
                                                if (!string.IsNullOrWhiteSpace(resp))
                                                {
                                                    response = resp;
                                                    if (resp.ToLower().ToString().Trim().Contains("resproceedwritingimage") || resp.ToLower().ToString().Trim().Contains("#####"))
                                                    {
                                                        response = "#####";
                                                        break;
                                                    }
                                                }
                                            }
                                            catch (ObjectDisposedException) { }
                                            catch { }
                                            Thread.Sleep(10);
                                            cnt++;
                                        }
                                        // Without a ready token the image is not sent and nothing
                                        // is reported.
                                        if (response.ToLower().ToString().Trim() == "resproceedwritingimage" || response.ToLower().ToString().Trim() == "#####")
                                        {

                                            try
                                            {
                                                Global.f.readserialdata = "";
                                                // The compressed array is written in chunks after
                                                // the buffer is cleared, so the end marker is not
                                                // confused with the ready reply.
                                                SendByte.WriteWithChunk(compressedImageBytes);
                                                try
                                                {
                                                    bool waitForResponse1 = true;
                                                    int cnt1 = 0;
                                                    // A timeout here is not told apart from a received
                                                    // end marker.
                                                    while (waitForResponse1)
                                                    {
                                                        if (cnt1 >= 500)
                                                            break;
                                                        try
                                                        {
                                                            string resp = Global.f.readserialdata;
                                                            if (!string.IsNullOrWhiteSpace(resp))
                                                            {
                                                                if (resp.ToLower().ToString().Trim().Contains("endwriteimage") || resp.ToLower().ToString().Trim().Contains("$$$$$"))
                                                                    break;
                                                            }
                                                        }
                                                        catch (ObjectDisposedException) { }
                                                        catch { }
                                                        Thread.Sleep(10);
                                                        cnt1++;
                                                    }
                                                }
                                                catch
                                                {

                                                }
                                                try
                                                {
                                                    if (Global.f.playaudio)
                                                    {
                                                        // Tone command sent after the transfer when audio is
                                                        // enabled.
                                                        SendByte.WriteWithoutNewLine("<playTone>");
                                                    }
                                                }
                                                catch { }
                                            }
                                            catch { }
                                        }

                                        #endregion
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // Handles errors from drawing and delivery: the message is shown only
                            // when showMsg is true and the entry is logged as ERROR_M16; the
                            // method still returns the payment text as if delivery had worked.
                            if (showMsg)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            try
                            {
                                Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "ERROR_M16: " + ex.Message.ToString() + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.StackTrace.ToString());
                            }
                            catch { }
                        }
                        //------------------------------------------------------qr/bhimupi/currency making image on .net application end----------------------
                        #endregion

                    }
                }
                catch (Exception ex)
                {
                    // Outer handler for failures outside the inner one, such as a null displayType
                    // or an exception from checkVpa or the template replacements; logged as
                    // ERROR_M17, and ReturnTxnID is returned as it stood.
                    if (showMsg)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    try
                    {
                        Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "ERROR_M17: " + ex.Message.ToString() + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.StackTrace.ToString());
                    }
                    catch { }
                }
                finally
                {
                    // Releases the drawing objects; resized and finalBitmap2 are not in this list,
                    // so the bitmap shown in the preview stays usable. A failure in one Dispose
                    // skips the ones after it.
                    try
                    {
                        if (imgfinal != null) imgfinal.Dispose();
                        if (graphic != null) graphic.Dispose();
                        if (imgqror != null) imgqror.Dispose();
                        if (imgbhim != null) imgbhim.Dispose();
                        if (imgcurrency != null) imgcurrency.Dispose();
                    }
                    catch { }
                }

                // Reached after success, after a handled error or when checkVpa returns false;
                // only the empty-display-type check returns earlier.
                return ReturnTxnID;
            }
        }
    }
}
