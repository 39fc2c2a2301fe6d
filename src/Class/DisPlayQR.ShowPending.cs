/*
 * Draws a "pending" screen for a payment and pushes it to the display device named by
 * Global.f.displayType, all inside DisPlayQR.ShowPending. Under the lockscreen lock the inputs are
 * trimmed. Most types then draw the amount and bank reference onto pending.jpg and scale it, while
 * "wifi", "wifi_jpg" and "android_tv" pick a random background image instead. The frame is shown
 * in Global.mainform.pictureBox1 and sent by an HTTP upload, a serial header-and-reply handshake,
 * MQTT, a plain serial write or ConsoleCall. The serial handshakes depend on other code filling
 * Global.f.readserialdata while this method polls it, and one outer catch logs failures before
 * finally disposes the drawing objects.
 */
namespace QrDisplayFree.Class
{
    using Microsoft.VisualBasic;
    using uPLibrary.Networking.M2Mqtt;
    using System;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Authentication;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;
    using RestSharp;
    using RJCP.IO.Ports;
    using QrDisplayFree.Forms;

    public partial class DisPlayQR
    {
        /// <summary>
        /// Draws and sends the pending screen for one transaction. Of the arguments, amount,
        /// orderid and bankrrn are the ones that appear in the picture or in the data sent. showMsg
        /// decides whether errors pop up message boxes, and it is passed on to Open and checkPort.
        /// Nothing is returned. Exceptions thrown inside the try block are logged instead of
        /// reaching the caller.
        /// </summary>
        public void ShowPending(string amount, string orderid, string invoiceid, string mnoid, string qrcode_id, string bankrrn, bool showMsg)
        {
            // All screen updates go through this lock, so only one pending screen is drawn and
            // sent at a time. A second caller waits here until the serial handshakes below, which
            // can take several seconds each, have finished.
            lock (Global.f.lockscreen)
            {
                // The inputs are trimmed before use. A null argument throws here, before the try
                // block, so it is not caught or logged by the handlers below.
                orderid = orderid.Trim();
                invoiceid = invoiceid.Trim();
                mnoid = mnoid.Trim();
                qrcode_id = qrcode_id.Trim();
                amount = amount.Trim();
                bankrrn = bankrrn.Trim();

                // The three disposable objects are declared before the try so that the finally
                // block can reach them. Each starts as null and is set only on the
                // template-drawing path, so the Wi-Fi and android_tv paths leave all three null.
                Image template = null;
                Image currencyIcon = null;
                Graphics graphics = null;
                try
                {
                    string message = "";
                    // With no display type configured, the user is asked to pick one and nothing
                    // is sent. The finally block still runs but has nothing to dispose yet.
                    if (Global.f.displayType.Trim().ToLower() == "")
                    {
                        // This dialog appears whatever showMsg says. ShowDialog is modal, so this
                        // thread keeps holding lockscreen until the user closes SetDisplay, and
                        // every other caller waiting on the lock waits that long too.
                        MessageBox.Show("Please set display first");
                        SetDisplay new2 = new SetDisplay();
                        new2.ShowDialog();
                        return;
                    }
                    // The message starts empty, so it always becomes "Pending". It is used only as
                    // the text prefix when no currency icon exists.
                    if (string.IsNullOrEmpty(message))
                    {
                        message = "Pending";
                    }
                    // The "wifi", "wifi_jpg" and "android_tv" types skip the template and the
                    // amount text and send a random background instead. Every other type draws on
                    // pending.jpg. The later else branch is reached only by "android_tv".
                    if (((Global.f.displayType.Trim().ToLower() != "wifi") && (Global.f.displayType.Trim().ToLower() != "wifi_jpg")) && (Global.f.displayType.Trim().ToLower() != "android_tv"))
                    {
                        try
                        {
                            // The preview is cleared before redrawing. Invoke marshals the change
                            // to the UI thread, and any failure, such as a form that is not
                            // created yet, is ignored so the device is still updated.
                            Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.BackgroundImage = null));
                        }
                        catch
                        {
                        }
                        // Image.FromFile keeps pending.jpg locked until the image is disposed in
                        // finally. A missing file throws and ends up in the outer catch.
                        template = Image.FromFile(Transaction.resource_folder + "pending.jpg");
                        // Graphics.FromImage draws straight onto the loaded template. Everything
                        // drawn below changes only the in-memory copy of pending.jpg, not the file
                        // on disk, and the scaled bitmaps made later are taken from this drawn-on
                        // image.
                        graphics = Graphics.FromImage(template);

                        // The currency icon is optional. Its presence decides whether the amount
                        // gets a drawn icon or the text prefix.
                        if (File.Exists(Transaction.resource_folder + "Thai_Baht.png"))
                        {
                            // Loading the icon locks Thai_Baht.png in the same way as the
                            // template, until finally disposes currencyIcon.
                            currencyIcon = Image.FromFile(Transaction.resource_folder + "Thai_Baht.png");
                        }

                        // The font is sized in pixels, so the text height does not depend on
                        // screen DPI.
                        Transaction.font = new Font("Microsoft Sans Serif", 36f, FontStyle.Bold, GraphicsUnit.Pixel);
                        if (currencyIcon != null)
                        {
                            // Only the leading run of digits, dots and commas is kept. The pattern
                            // can match zero characters, so an amount that starts with any other
                            // character becomes just the currency sign and a space.
                            amount = "฿ " + Regex.Match(amount, @"[0-9.,]*").Value;
                            // MeasureText returns the rendered size in pixels. Because the font is
                            // pixel-sized, the width can be compared directly with the template
                            // width when centring the icon and text.
                            Size size = TextRenderer.MeasureText(amount, Transaction.font);
                            // The icon and the text are centred together, using integer division.
                            // Example: a 320-wide image, 200-wide text and a 40-wide icon give
                            // (320-200-40)/2+4 = 44 for the icon x.
                            graphics.DrawImage(currencyIcon, (((template.Size.Width - size.Width) - currencyIcon.Width) / 2) + 4, 230, currencyIcon.Width, currencyIcon.Height);
                            // The text starts half the icon width to the right of plain centring.
                            // With the same numbers, (320-200+40)/2 = 80.
                            graphics.DrawString(amount, Transaction.font, Brushes.Black, (float)((template.Size.Width - size.Width + currencyIcon.Width) / 2), 230f);
                            // This small font has no unit argument, so it is sized in points,
                            // unlike the pixel-sized amount font. Its pixel height therefore
                            // depends on the resolution of the image it is drawn on.
                            Font font2 = new Font("Microsoft Sans Serif", 5f);
                            // The bank reference is drawn in tiny type at a fixed spot below the
                            // amount.
                            graphics.DrawString(bankrrn, font2, Brushes.Black, 10f, 280f);
                        }
                        else
                        {
                            // With no icon, the amount is shown as "Pending" directly followed by
                            // the digits, with no space, for example "Pending12.50".
                            amount = message + Regex.Match(amount, @"[0-9.,]*").Value;
                            // The regex keeps only the leading digits, so trailing text is
                            // dropped: an input of "12.50 THB" gives the same label as "12.50". An
                            // input with text before the digits, such as "THB 12.50", leaves just
                            // "Pending".
                            Size size2 = TextRenderer.MeasureText(amount, Transaction.font);
                            // The text is centred plainly, using integer division: a 320-wide
                            // template and a 240-wide label give (320-240)/2 = 40. A label wider
                            // than the template gives a negative x, and the part left of zero is
                            // cut off.
                            graphics.DrawString(amount, Transaction.font, Brushes.Black, (float)((template.Size.Width - size2.Width) / 2), 230f);
                            Font font3 = new Font("Microsoft Sans Serif", 5f);
                            // The bank reference goes to the same fixed spot as in the icon
                            // branch, so both layouts put it at (10, 280) whatever the width of
                            // the amount.
                            graphics.DrawString(bankrrn, font3, Brushes.Black, 10f, 280f);
                        }
                        // Every type except "com_jpg" uses a 320x480 frame. "com_jpg" gets a
                        // 240x320 RGB565 frame in the else branch.
                        if (Global.f.displayType.Trim().ToLower() != "com_jpg")
                        {
                            // The cast relies on Image.FromFile returning a Bitmap for a JPEG
                            // file.
                            Bitmap bitmap2 = (Bitmap) template;
                            // "resized" feeds the preview and the JPEG paths. "dt" is a separate
                            // copy used for the RGB565 paths, so the two never share one bitmap
                            // across threads.
                            Bitmap resized = new Bitmap(bitmap2, new Size(320, 480));
                            // Both copies are new bitmaps scaled from the drawn template.
                            // Disposing template in finally therefore does not affect them.
                            Bitmap dt = new Bitmap(bitmap2, new Size(320, 480));
                            try
                            {
                                // The picture box keeps resized as its background after this
                                // method returns, so resized must stay undisposed. Invoke waits
                                // until the UI thread has made the change before this thread
                                // continues.
                                Global.mainform.pictureBox1.Invoke((Action)delegate {
                                    Global.mainform.pictureBox1.BackgroundImage = resized;
                                });
                            }
                            catch
                            {
                            }
                            // The amount now holds the drawn label, so this trim acts on the
                            // label, not on the raw input.
                            orderid = orderid.Trim();
                            invoiceid = invoiceid.Trim();
                            mnoid = mnoid.Trim();
                            qrcode_id = qrcode_id.Trim();
                            amount = amount.Trim();
                            bankrrn = bankrrn.Trim();
                            // For "prn", drawing the preview is all that happens. Nothing is sent
                            // to a device.
                            if (!(Global.f.displayType.Trim().ToLower() == "prn"))
                            {
                                // "wifi_preview" still draws the amount text on pending.jpg,
                                // unlike "wifi", because it is not one of the three types excluded
                                // by the check above.
                                if (Global.f.displayType.Trim().ToLower() == "wifi_preview")
                                {
                                    // This is the Wi-Fi preview path. The frame is uploaded as a
                                    // JPEG to the HTTP display.
                                    byte[] jpgBytes;
                                    // compressedImageBytes stays null until one of the branches
                                    // below sets it. The upload reads it afterwards.
                                    byte[] compressedImageBytes = null;
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        // The first encode uses the encoder's default quality.
                                        // This result is the one sent when no limit applies or
                                        // when it already fits.
                                        resized.Save(ms, ImageFormat.Jpeg);
                                        // ToArray copies the stream contents, so jpgBytes stays
                                        // valid after the using block disposes the stream.
                                        jpgBytes = ms.ToArray();
                                    }
                                    // The size limit is in KiB. Zero or a negative value turns the
                                    // limit off and sends the default-quality JPEG unchanged.
                                    if (Global.f.imagesize > 0)
                                    {
                                        // Example: an imagesize of 50 gives a 51,200-byte limit.
                                        int maxBytes = Global.f.imagesize * 1024;
                                        // quality holds the next JPEG quality to try, starting
                                        // from the highest value.
                                        int quality = 100;
                                        // Re-encoding happens only when the default JPEG is over
                                        // the limit. Quality drops from 100 in steps of 5 until
                                        // the result fits. If quality 5 still does not fit, the
                                        // quality-5 bytes are sent anyway.
                                        if (jpgBytes.Length > maxBytes)
                                        {
                                            // For example, with a 51,200-byte limit, suppose
                                            // qualities 100, 95, 90 and 85 each give more bytes
                                            // and quality 80 gives 49,000. The loop then encodes
                                            // five times and breaks with those 49,000 bytes, and
                                            // quality has already dropped to 75.
                                            do
                                            {
                                                using (MemoryStream stream2 = new MemoryStream())
                                                {
                                                    // This looks up the JPEG codec by format GUID so
                                                    // that an explicit quality parameter can be passed.
                                                    ImageCodecInfo encoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault<ImageCodecInfo>(codec => (codec.FormatID == ImageFormat.Jpeg.Guid));
                                                    // A fresh EncoderParameters holds the one quality
                                                    // value for this pass. Each pass encodes the resized
                                                    // bitmap from scratch, not the previous JPEG, so the
                                                    // losses from lower quality do not stack.
                                                    EncoderParameters encoderParams = new EncoderParameters(1);
                                                    // The quality is passed as a long, the type the JPEG
                                                    // Quality parameter takes. In this loop it runs from
                                                    // 100 down to 5.
                                                    encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long) quality);
                                                    resized.Save(stream2, encoder, encoderParams);
                                                    compressedImageBytes = stream2.ToArray();
                                                }
                                                // Quality is lowered after the attempt, so the size
                                                // check applies to the quality just tried. The loop
                                                // ends after quality 5, when quality reaches 0.
                                                quality -= 5;
                                                if (compressedImageBytes.Length <= maxBytes)
                                                {
                                                    break;
                                                }
                                            }
                                            while (quality > 0);
                                        }
                                        else
                                        {
                                            // The default-quality JPEG is at or under the limit
                                            // here, so it is kept as encoded, with no explicit
                                            // quality set.
                                            compressedImageBytes = jpgBytes;
                                        }
                                    }
                                    else
                                    {
                                        // With the limit off, the upload is as large as the
                                        // default encoder makes it.
                                        compressedImageBytes = jpgBytes;
                                    }
                                    try
                                    {
                                        // The label text is built from Global.mainform.wifijpgApi,
                                        // which is read from the main form, while the upload below
                                        // reads Global.f.wifijpgApi.
                                        Global.mainform.label31.Invoke((Action)delegate {
                                            Global.mainform.label31.Text = "For Iframe : " + Global.mainform.wifijpgApi;
                                        });
                                    }
                                    catch
                                    {
                                    }
                                    // The image goes up as a multipart file. The tick-based name
                                    // makes each upload name distinct. The response is not
                                    // checked.
                                    RestClient client = new RestClient(Global.f.wifijpgApi + "/add_image/");
                                    // 0x2710 is 10,000 ms.
                                    client.Timeout = 0x2710;
                                    // Execute runs synchronously with the 10-second timeout set
                                    // above, so lockscreen stays held for the whole upload.
                                    RestRequest request = new RestRequest(Method.POST);
                                    // Multipart form encoding is forced, so the image travels as a
                                    // form part named "file".
                                    request.AlwaysMultipartFormData = true;
                                    request.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + ".jpg");
                                    client.Execute(request);
                                    try
                                    {
                                        // playaudio is checked only after the upload call has
                                        // returned, so the sound request is made whatever the
                                        // upload got back.
                                        if (Global.f.playaudio)
                                        {
                                            // The sound request is sent only after the image
                                            // upload has returned. Its failures are ignored.
                                            new RestClient(Global.f.wifijpgApi + "/play_sound/") { Timeout = 0x2710 }.Execute(new RestRequest(Method.GET));
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    // This is the serial JPEG path. It uses a handshake: a header,
                                    // then the device's "fived" or "gived" reply, then the data,
                                    // then "img_done" or "image_done".
                                    if (Global.f.displayType.Trim().ToLower() == "com_preview")
                                    {
                                        // "com_preview" sends the same drawn 320x480 frame as on
                                        // the Wi-Fi preview path, but as a JPEG over the serial
                                        // port instead of over HTTP.
                                        byte[] jpg;
                                        // compressedBytes is captured by the label lambda below,
                                        // so it must hold its final value before that Invoke runs.
                                        byte[] compressedBytes = null;
                                        using (MemoryStream ms = new MemoryStream())
                                        {
                                            resized.Save(ms, ImageFormat.Jpeg);
                                            jpg = ms.ToArray();
                                        }
                                        // The port is opened before compressing, so the header can
                                        // go out as soon as the bytes are ready.
                                        Open(showMsg);
                                        // The size cap works as on the Wi-Fi preview path.
                                        // imagesize is in KiB, zero or less turns the cap off, and
                                        // quality drops from 100 in steps of 5 until the JPEG
                                        // fits.
                                        if (Global.f.imagesize > 0)
                                        {
                                            int maxBytes = Global.f.imagesize * 1024;
                                            int quality = 100;
                                            if (jpg.Length > maxBytes)
                                            {
                                                // For example, an imagesize of 30 gives a
                                                // 30,720-byte limit. If even quality 5 gives 34,000
                                                // bytes, the loop ends with quality at 0, and those
                                                // 34,000 bytes are announced in the header and sent.
                                                do
                                                {
                                                    using (MemoryStream stream4 = new MemoryStream())
                                                    {
                                                        ImageCodecInfo encoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault<ImageCodecInfo>(codec => (codec.FormatID == ImageFormat.Jpeg.Guid));
                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long) quality);
                                                        resized.Save(stream4, encoder, encoderParams);
                                                        compressedBytes = stream4.ToArray();
                                                    }
                                                    quality -= 5;
                                                    if (compressedBytes.Length <= maxBytes)
                                                    {
                                                        break;
                                                    }
                                                }
                                                while (quality > 0);
                                            }
                                            else
                                            {
                                                compressedBytes = jpg;
                                            }
                                        }
                                        else
                                        {
                                            compressedBytes = jpg;
                                        }
                                        try
                                        {
                                            Global.mainform.label31.Invoke((Action)delegate {
                                                // The label shows only the fixed "3104QRC" prefix
                                                // and the length. The ticks value in the real header
                                                // is not displayed.
                                                Global.mainform.label31.Text = "Serial Data : 3104QRC" + "\r\nData Length : " + compressedBytes.Length.ToString();
                                            });
                                        }
                                        catch
                                        {
                                        }
                                        // The shared receive buffer is cleared before the header
                                        // is sent, so that an earlier reply is not taken as this
                                        // acknowledgement.
                                        Global.f.readserialdata = "";
                                        // The header has the form "3104QRC" + ticks + ":" + byte
                                        // count + CR. The device learns from it how many JPEG
                                        // bytes follow.
                                        SendByte.WriteWithoutNewLine("3104QRC" + DateTime.Now.Ticks.ToString() + ":" + compressedBytes.Length.ToString() + "\r");
                                        // readyPolls counts the 10 ms waits for the ready reply.
                                        // reply holds the text that the check after the loop
                                        // compares.
                                        int readyPolls = 0;
                                        string reply = "";
                                        // The loop waits at most 500 polls of 10 ms, about 5
                                        // seconds, for the ready reply. It stores the last
                                        // non-blank text it saw.
                                        while (true)
                                        {
                                            // The limit is checked before each read, so there are
                                            // at most 500 reads and sleeps before the wait gives
                                            // up.
                                            if (readyPolls >= 500)
                                            {
                                                break;
                                            }
                                            try
                                            {
                                                // The shared field is copied into a local once per
                                                // poll. All the checks below then look at the same
                                                // string, even if another thread replaces
                                                // Global.f.readserialdata in the meantime.
                                                string readserialdata = Global.f.readserialdata;
                                                if (!string.IsNullOrWhiteSpace(readserialdata))
                                                {
                                                    // A non-blank reply that contains neither "fived"
                                                    // nor "gived" is kept in reply. It is not equal to
                                                    // either word, so the check after the loop fails and
                                                    // the image is not sent.
                                                    reply = readserialdata;
                                                    // The received text is matched case-insensitively
                                                    // and as a substring, so the reply can come with
                                                    // other text around it.
                                                    if (readserialdata.ToLower().ToString().Trim().Contains("fived") || readserialdata.ToLower().ToString().Trim().Contains("gived"))
                                                    {
                                                        // Both replies are normalised to "fived", so the
                                                        // check below passes for either.
                                                        reply = "fived";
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
                                            // Thread.Sleep(10) waits at least 10 ms and can wait
                                            // longer, depending on the system timer resolution, so
                                            // 500 polls can take well over 5 seconds.
                                            Thread.Sleep(10);
                                            readyPolls++;
                                        }
                                        // If no ready reply came within the wait, the image is not
                                        // sent at all and the method ends quietly.
                                        if ((reply.ToLower().ToString().Trim() == "fived") || (reply.ToLower().ToString().Trim() == "gived"))
                                        {
                                            try
                                            {
                                                // The buffer is cleared again, so the ready reply
                                                // cannot be mistaken for the completion reply.
                                                Global.f.readserialdata = "";
                                                // The JPEG bytes go out through WriteWithChunk. The
                                                // count in the header was taken from this same
                                                // compressedBytes array, so the announced length and
                                                // the data sent agree.
                                                SendByte.WriteWithChunk(compressedBytes);
                                                try
                                                {
                                                    // donePolls counts the wait for "img_done" or
                                                    // "image_done". Reaching 500 and seeing either word
                                                    // both just end the loop, and neither changes what
                                                    // happens next.
                                                    int donePolls = 0;
                                                    // The completion wait is also about 5 seconds.
                                                    // Timing out does not block the sound command that
                                                    // follows.
                                                    while (true)
                                                    {
                                                        if (donePolls >= 500)
                                                        {
                                                            break;
                                                        }
                                                        try
                                                        {
                                                            string readserialdata = Global.f.readserialdata;
                                                            // The match is lower-cased and by substring again,
                                                            // so "IMG_DONE" or a reply with extra text around it
                                                            // also ends the wait.
                                                            if (!string.IsNullOrWhiteSpace(readserialdata) && (readserialdata.ToLower().ToString().Trim().Contains("img_done") || readserialdata.ToLower().ToString().Trim().Contains("image_done")))
                                                            {
                                                                break;
                                                            }
                                                        }
                                                        catch (ObjectDisposedException)
                                                        {
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        Thread.Sleep(10);
                                                        donePolls++;
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    // With playaudio off, the method ends after the
                                                    // completion wait and no sound command is sent.
                                                    if (Global.f.playaudio)
                                                    {
                                                        // The sound command goes only after the image was
                                                        // acknowledged or the wait ran out.
                                                        SendByte.WriteWithoutNewLine("3104SND");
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
                                    else if ((Global.f.displayType.Trim().ToLower() == "android_api_update_v1") || (Global.f.displayType.Trim().ToLower() == "android_api_v1"))
                                    {
                                        // Failures on this path are caught by this branch's own
                                        // handler, which shows them when showMsg is set and logs
                                        // them, so they do not reach the outer catch.
                                        try
                                        {
                                            string androidApi = Global.f.androidApi;
                                            // With a blank Android API address, nothing is sent. A
                                            // message is shown only when showMsg is set.
                                            if (androidApi.ToString().Trim().ToLower() != "")
                                            {
                                                // The scheme test is a case-insensitive substring
                                                // search. Any address that contains "https"
                                                // anywhere, not only at the start, changes the
                                                // protocol setting.
                                                if (androidApi.ToString().ToLower().Contains("https"))
                                                {
                                                    // This changes ServicePointManager for the whole
                                                    // process, so every later HTTPS call here also uses
                                                    // these protocols.
                                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                                                }
                                                // These are the placeholders that get substituted
                                                // into the query appended to the API base.
                                                string pattern = "$image-b64$&$DateTime-dd/MM/yyyy$&$amount$&$bankrrn$";
                                                // The $image-b64$ placeholder receives the order id,
                                                // not image data.
                                                pattern = Regex.Replace(pattern, Regex.Escape("$image-b64$"), orderid.Trim(), RegexOptions.IgnoreCase);
                                                // The time is written along with the date. The "/"
                                                // and ":" in the format stand for the current
                                                // culture's date and time separators, so the text
                                                // can vary with regional settings. None of the
                                                // substituted values is URL-encoded here.
                                                pattern = Regex.Replace(pattern, Regex.Escape("$DateTime-dd/MM/yyyy$"), DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), RegexOptions.IgnoreCase);
                                                // amount holds the label drawn on the screen here,
                                                // such as "฿ 12.50" or "Pending12.50", because the
                                                // drawing step replaced the raw input.
                                                pattern = Regex.Replace(pattern, Regex.Escape("$amount$"), amount.Trim(), RegexOptions.IgnoreCase);
                                                pattern = Regex.Replace(pattern, Regex.Escape("$bankrrn$"), bankrrn.Trim(), RegexOptions.IgnoreCase);
                                                // The filled pattern is appended directly to the
                                                // base address, so the base must end where this
                                                // query text can follow.
                                                RestClient client2 = new RestClient(androidApi + pattern);
                                                // 0x7530 is 30,000 ms.
                                                client2.Timeout = 0x7530;
                                                RestRequest request2 = new RestRequest(Method.GET);
                                                // Execute blocks under the lock for as long as the
                                                // request takes, with the 30-second timeout set
                                                // above.
                                                IRestResponse response = client2.Execute(request2);
                                                string content = response.Content;
                                                try
                                                {
                                                    // The error message and exception are appended to
                                                    // the body, so transport failures show up in the
                                                    // log.
                                                    content = string.Concat(new object[] { content, Environment.NewLine, response.ErrorMessage, "฿ ", response.ErrorException });
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    // The response body and any error text go to
                                                    // Writer.Write, while exceptions on this path go to
                                                    // Writer.Log.
                                                    Writer.Write(Environment.NewLine + DateTime.Now + Environment.NewLine + content);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            else if (showMsg)
                                            {
                                                // A blank address is reported as "Wrong IP". Without
                                                // showMsg, the blank address is skipped with no
                                                // message and nothing is sent.
                                                MessageBox.Show("Wrong IP");
                                            }
                                        }
                                        catch (Exception exception14)
                                        {
                                            if (showMsg)
                                            {
                                                MessageBox.Show(exception14.Message);
                                            }
                                            try
                                            {
                                                // The log line holds the time, the message, the
                                                // exception type and the stack trace. Any failure
                                                // while writing it is swallowed by the empty catch.
                                                Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "exception in display : " + exception14.Message.ToString() + Environment.NewLine + exception14.GetType() + Environment.NewLine + exception14.StackTrace.ToString());
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    else if (Global.f.displayType.Trim().ToLower() == "mqttbonbon")
                                    {
                                        // The MQTT client is created on first use and rebuilt
                                        // whenever it is not connected. Each build uses the first
                                        // address DNS returns and a new random client id.
                                        if (Global.f.mqttClient == null)
                                        {
                                            // Dns.GetHostAddresses accepts a host name or an IP
                                            // literal, and only element 0 is used, so with several
                                            // addresses the first one returned decides.
                                            // Convert.ToInt32 throws on a non-numeric mqttport,
                                            // and the outer catch handles it.
                                            Global.f.mqttClient = new MqttClient(Dns.GetHostAddresses(Global.f.mqttdomain)[0], Convert.ToInt32(Global.f.mqttport), false, null, null, MqttSslProtocols.TLSv1_2);
                                            // Connect uses a new GUID string as the client id on
                                            // each build, so the broker treats every rebuilt
                                            // client as a new client.
                                            Global.f.mqttClient.Connect(Guid.NewGuid().ToString(), Global.f.mqttusername, Global.f.mqttpassword);
                                        }
                                        // This check also runs right after a fresh build. If that
                                        // build left the client unconnected, a second attempt is
                                        // made in the same call, and the old object is overwritten
                                        // instead of reconnected.
                                        if (!Global.f.mqttClient.IsConnected)
                                        {
                                            Global.f.mqttClient = new MqttClient(Dns.GetHostAddresses(Global.f.mqttdomain)[0], Convert.ToInt32(Global.f.mqttport), false, null, null, MqttSslProtocols.TLSv1_2);
                                            Global.f.mqttClient.Connect(Guid.NewGuid().ToString(), Global.f.mqttusername, Global.f.mqttpassword);
                                        }
                                        // The epoch is Unix seconds in UTC. For example,
                                        // 1970-01-01 00:01:40 UTC gives 100.
                                        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                        // The cast drops the fractional seconds, so 100.9 seconds
                                        // after the epoch gives 100.
                                        long nowepoch = (long)(DateTime.UtcNow - epoch).TotalSeconds;
                                        // The JSON is built by string concatenation. The values
                                        // are inserted as they stand.
                                        string transactiondata = "{"
                                            + "\"bankrefcode\":\"" + orderid + "\","
                                            + "\"inquiryref\":\"" + bankrrn + "\","
                                            + "\"amount\":\"" + amount + "\","
                                            + "\"epoch\":" + nowepoch + ","
                                            + "\"devicetype\":\"ESP8266\""
                                        + "}";
                                        // Publish uses the library's default QoS and retain
                                        // settings.
                                        Global.f.mqttClient.Publish(Global.f.mqtttopic, System.Text.Encoding.UTF8.GetBytes(transactiondata));
                                    }
                                    else if (Global.f.displayType.Trim().ToLower() == "serial_port_esp8266".ToLower())
                                    {
                                        if (checkPort(showMsg))
                                        {
                                            // The port is opened only after checkPort passes. For
                                            // example, a bankrrn of "R1" and an orderid of "O9" at
                                            // 14:05:30 give the text "3104QRR1,O9,14:05:30".
                                            Open(showMsg);
                                            // This sends a text line with the bank reference, the
                                            // order id and the local time instead of an image.
                                            SendByte.Write("3104QR" + bankrrn + "," + orderid + "," + DateTime.Now.ToString("HH:mm:ss"));
                                        }
                                    }
                                    else if (Global.f.displayType.Trim().ToLower() == "com_RGB565_CallConsole".ToLower())
                                    {
                                        if (checkPort(showMsg))
                                        {
                                            // The frame is converted to RGB565 bytes and then
                                            // compressed before being handed to ConsoleCall.
                                            byte[] data = ToBmp16(dt);
                                            ImageCompressor comp = new ImageCompressor();
                                            // The compressed result, not the raw RGB565 bytes,
                                            // decides which chunk rule applies below. It is also
                                            // what ConsoleCall receives through the file.
                                            byte[] callData = comp.CompressAndSaveImage(data);
                                            try
                                            {
                                                // serialType 1 selects MySerialCore and any other
                                                // value selects MySerial. The open port is closed
                                                // and disposed, so that ConsoleCall can open the
                                                // same port by name.
                                                if (Global.f.serialType != 1)
                                                {
                                                    // Only a port that exists and is open is closed and
                                                    // disposed. A null or already-closed port is left
                                                    // alone, and a failed close or dispose does not stop
                                                    // ConsoleCall from running.
                                                    if ((MySerial.comSerial != null) && MySerial.comSerial.IsOpen)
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
                                                else if ((MySerialCore.comSerial != null) && MySerialCore.comSerial.IsOpen)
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
                                            catch
                                            {
                                            }
                                            // These are the defaults: 2 ms before and 1000 ms
                                            // after. They are used when no chunk rule matches or a
                                            // rule fails to parse.
                                            int delayBeforeTime = 2;
                                            int delayAfterTime = 1000;
                                            // Chunk rules are applied only for console type "2".
                                            if ((Global.f.callconsoletype == "2") && ((Global.f.chunk != null) && (Global.f.chunk.Length != 0)))
                                            {
                                                try
                                                {
                                                    // Rules are tried in array order, so when ranges
                                                    // overlap, the rule that comes first decides.
                                                    for (int l = 0; l < Global.f.chunk.Length; l++)
                                                    {
                                                        // Each rule has the form
                                                        // "min-max,secondsBefore,msAfter". The first rule
                                                        // whose inclusive byte range holds the compressed
                                                        // size wins. Example: "0-20000,1.5,800" with 15,000
                                                        // bytes gives 1500 ms before and 800 ms after.
                                                        string[] strArray3 = Global.f.chunk[l].Split(new char[] { ',' });
                                                        // A rule with fewer than three comma-separated
                                                        // fields is skipped without error.
                                                        if (strArray3.Length >= 3)
                                                        {
                                                            string[] strArray4 = strArray3[0].ToString().Split(new char[] { '-' });
                                                            // For example, with 25,000 compressed bytes,
                                                            // "0-20000,1.5,800" fails the range test and the
                                                            // next rule is tried. If no rule matches, the 2 ms
                                                            // and 1000 ms defaults stay. A non-numeric bound
                                                            // throws, and the catch below then ends the search
                                                            // for all later rules.
                                                            if ((strArray4.Length >= 2) && (callData.Length >= Convert.ToInt32(strArray4[0])) && (callData.Length <= Convert.ToInt32(strArray4[1])))
                                                            {
                                                                // The before-delay is given in seconds, possibly
                                                                // fractional, and converted to milliseconds. The
                                                                // after-delay is taken as milliseconds already.
                                                                delayBeforeTime = Convert.ToInt32(Convert.ToDouble(strArray3[1].ToString()) * 1000.0);
                                                                delayAfterTime = Convert.ToInt32(strArray3[2].ToString());
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            // ConsoleCall reads the data from a file. This fixed
                                            // path is overwritten on every call.
                                            File.WriteAllBytes(Application.StartupPath + @"\ordercallconsole.png", callData);
                                            // ConsoleCall is given a file path, not the bytes, so
                                            // the file has to be written before start is called.
                                            ConsoleCall call = new ConsoleCall();
                                            if (Global.f.serialType != 1)
                                            {
                                                // ConsoleCall gets the port name and baud rate of
                                                // the same serial class whose port was closed above.
                                                call.start(MySerial.portName, MySerial.baudRate.ToString(), Application.StartupPath + @"\ordercallconsole.png", Global.f.callconsoletype, delayBeforeTime, delayAfterTime);
                                            }
                                            else
                                            {
                                                call.start(MySerialCore.portName, MySerialCore.baudRate.ToString(), Application.StartupPath + @"\ordercallconsole.png", Global.f.callconsoletype, delayBeforeTime, delayAfterTime);
                                            }
                                            // The short pause gives the console call time to start
                                            // before the lock is released.
                                            Thread.Sleep(100);
                                        }
                                    }
                                    else if (Global.f.displayType.Trim().ToLower() == "com_RGB565_CallConsole_dw_dh".ToLower())
                                    {
                                        if (checkPort(showMsg))
                                        {
                                            // After checkPort passes, the port is opened and the
                                            // RGB565 frame from ToBmp16 is written in one
                                            // SendByte.Write call.
                                            Open(showMsg);
                                            SendByte.Write(this.ToBmp16(dt));
                                            // The optional follow-up command is sent 500 ms after
                                            // the frame, with a newline appended.
                                            if (!string.IsNullOrWhiteSpace(Global.f.atpending))
                                            {
                                                Thread.Sleep(500);
                                                // The follow-up text is Global.f.atpending plus
                                                // Environment.NewLine, which is CR LF on Windows.
                                                SendByte.Write(Global.f.atpending + Environment.NewLine);
                                            }
                                        }
                                    }
                                    else if (checkPort(showMsg))
                                    {
                                        // Any display type not matched above, other than "prn" and
                                        // "com_jpg", ends here. It sends the 320x480 frame as
                                        // ToBmp16 output once checkPort passes.
                                        Open(showMsg);
                                        SendByte.Write(this.ToBmp16(dt));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // "com_jpg" sends a 240x320 frame in RGB565 through Global.f.RGB565
                            // rather than ToBmp16.
                            Bitmap bitmap3 = (Bitmap) template;
                            // This branch runs only for "com_jpg". It keeps the amount text
                            // already drawn but scales the frame to 240x320 for the preview.
                            Bitmap resized = new Bitmap(bitmap3, new Size(240, 320));
                            // fk is a second scaled copy, separate from the preview bitmap, and it
                            // is the one passed to Global.f.RGB565.
                            Bitmap fk = new Bitmap(bitmap3, new Size(240, 320));
                            try
                            {
                                Global.mainform.pictureBox1.Invoke((Action)delegate {
                                    Global.mainform.pictureBox1.BackgroundImage = resized;
                                });
                            }
                            catch
                            {
                            }
                            // If checkPort fails, the frame is only shown in the preview and
                            // nothing is written.
                            if (checkPort(showMsg))
                            {
                                Open(showMsg);
                                // The bytes that Global.f.RGB565 returns for the 240x320 copy are
                                // written in one SendByte.Write call.
                                SendByte.Write(Global.f.RGB565(fk));
                            }
                        }
                    }
                    else
                    {
                        // "wifi" draws no amount and no bank reference. The device gets only a
                        // background picture.
                        if (Global.f.displayType.Trim().ToLower() == "wifi")
                        {
                            Bitmap resized = null;
                            // compressedImageBytes remains null until the size step below assigns
                            // it.
                            byte[] compressedImageBytes = null;
                            try
                            {
                                Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.BackgroundImage = null));
                            }
                            catch
                            {
                            }
                            string filename = "";
                            // The background is picked from this folder. A missing folder makes
                            // GetFiles throw, which ends in the outer catch.
                            string path = Transaction.resource_folder + @"image_files\backgrounds_wifi";
                            // The extension list is read once into a local for the filter lambda
                            // below.
                            var imageExtensions = Global.f.imageExtensions;
                            // Extensions are upper-cased before the lookup, so the configured list
                            // must hold upper-case entries such as ".JPG".
                            string[] source = Directory.GetFiles(path, "*.*")
                                .Where(s => imageExtensions.Contains(Path.GetExtension(s).ToUpperInvariant()))
                                .ToArray<string>();
                            // source holds the full paths of files with an accepted extension,
                            // taken from the top folder only, not from subfolders.
                            if (source.Length != 0)
                            {
                                // A new Random per call is seeded from the clock, and one file is
                                // picked uniformly. An empty folder falls back to the default
                                // image.
                                Random random = new Random();
                                filename = source[random.Next(source.Length)];
                            }
                            else
                            {
                                // The fallback path is built from the resource folder. If that
                                // file is missing too, Image.FromFile throws and the outer catch
                                // logs it.
                                filename = Transaction.resource_folder + @"image_files\defualt_size_320_480_wifi.jpg";
                            }
                            if (string.IsNullOrWhiteSpace(filename))
                            {
                                filename = Transaction.resource_folder + @"image_files\defualt_size_320_480_wifi.jpg";
                            }
                            // The chosen file is released once the frame is copied from it.
                            Bitmap bitmap5 = (Bitmap) Image.FromFile(filename);
                            // The "wifi" type uses a landscape 800x480 frame and the "Arduino" API
                            // address.
                            resized = new Bitmap(bitmap5, new Size(800, 480));
                            new Bitmap(bitmap5, new Size(800, 480));
                            // Disposing the source releases its file lock, so background files can
                            // be replaced while the program runs.
                            bitmap5.Dispose();
                            try
                            {
                                Global.mainform.pictureBox1.Invoke((Action)delegate {
                                    Global.mainform.pictureBox1.BackgroundImage = resized;
                                });
                            }
                            catch
                            {
                            }
                            byte[] buffer;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                // This default-quality JPEG of the 800x480 frame is the candidate
                                // sent when no size limit applies.
                                resized.Save(ms, ImageFormat.Jpeg);
                                buffer = ms.ToArray();
                            }
                            if (Global.f.imagesize > 0)
                            {
                                // 0x400 is 1024, so this is the same KiB limit as above.
                                int maxBytes = Global.f.imagesize * 0x400;
                                int quality = 100;
                                // For example, an imagesize of 100 gives 102,400 bytes. A first
                                // encode of 90,000 bytes is sent as it is, and the quality loop
                                // never runs.
                                if (buffer.Length > maxBytes)
                                {
                                    do
                                    {
                                        using (MemoryStream ms = new MemoryStream())
                                        {
                                            ImageCodecInfo encoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault<ImageCodecInfo>(codec => (codec.FormatID == ImageFormat.Jpeg.Guid));
                                            EncoderParameters encoderParams = new EncoderParameters(1);
                                            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long) quality);
                                            resized.Save(ms, encoder, encoderParams);
                                            compressedImageBytes = ms.ToArray();
                                        }
                                        quality -= 5;
                                        if (compressedImageBytes.Length <= maxBytes)
                                        {
                                            break;
                                        }
                                    }
                                    while (quality > 0);
                                }
                                else
                                {
                                    compressedImageBytes = buffer;
                                }
                            }
                            else
                            {
                                compressedImageBytes = buffer;
                            }
                            try
                            {
                                // The label names wifijpgApi1 from the main form, the same setting
                                // name as the address this branch uploads to.
                                Global.mainform.label31.Invoke((Action)(() => Global.mainform.label31.Text = "For Arduino : " + Global.mainform.wifijpgApi1));
                            }
                            catch
                            {
                            }
                            // Both Wi-Fi background types upload to wifijpgApi1, not wifijpgApi.
                            RestClient client3 = new RestClient(Global.f.wifijpgApi1 + "/add_image/");
                            client3.Timeout = 0x2710;
                            RestRequest request3 = new RestRequest(Method.POST);
                            request3.AlwaysMultipartFormData = true;
                            request3.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + ".jpg");
                            // The request runs synchronously, so lockscreen stays held until the
                            // upload returns or times out.
                            client3.Execute(request3);
                            try
                            {
                                if (Global.f.playaudio)
                                {
                                    // The sound request goes to the same wifijpgApi1 base, after
                                    // the upload has returned.
                                    new RestClient(Global.f.wifijpgApi1 + "/play_sound/") { Timeout = 0x2710 }.Execute(new RestRequest(Method.GET));
                                }
                            }
                            catch
                            {
                            }
                        }
                        else if (Global.f.displayType.Trim().ToLower() == "wifi_jpg")
                        {
                            // "wifi_jpg" follows the same steps as "wifi" but makes a portrait
                            // frame and a different label.
                            Bitmap resized = null;
                            byte[] compressedImageBytes = null;
                            try
                            {
                                Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.BackgroundImage = null));
                            }
                            catch
                            {
                            }
                            string filename = "";
                            string path = Transaction.resource_folder + @"image_files\backgrounds_wifi";
                            var imageExtensions = Global.f.imageExtensions;
                            // The same background folder and extension filter as "wifi" are used,
                            // so both types choose from one pool of images.
                            string[] files = Directory.GetFiles(path, "*.*")
                                .Where(s => imageExtensions.Contains(Path.GetExtension(s).ToUpperInvariant()))
                                .ToArray<string>();
                            if (files.Length != 0)
                            {
                                Random random3 = new Random();
                                // Next(n) returns a value from 0 to n-1, so any listed file can be
                                // chosen. A folder holding one image always gives that image.
                                filename = files[random3.Next(files.Length)];
                            }
                            else
                            {
                                filename = Transaction.resource_folder + @"image_files\defualt_size_320_480_wifi.jpg";
                            }
                            if (string.IsNullOrWhiteSpace(filename))
                            {
                                filename = Transaction.resource_folder + @"image_files\defualt_size_320_480_wifi.jpg";
                            }
                            Bitmap bitmap7 = (Bitmap) Image.FromFile(filename);
                            // The "wifi_jpg" type uses a portrait 480x800 frame.
                            resized = new Bitmap(bitmap7, new Size(480, 800));
                            new Bitmap(bitmap7, new Size(480, 800));
                            // The source is disposed as soon as the portrait copy exists, which
                            // releases its file.
                            bitmap7.Dispose();
                            try
                            {
                                Global.mainform.pictureBox1.Invoke((Action)delegate {
                                    Global.mainform.pictureBox1.BackgroundImage = resized;
                                });
                            }
                            catch
                            {
                            }
                            byte[] buffer3;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                resized.Save(ms, ImageFormat.Jpeg);
                                // buffer3 is the default-quality JPEG of the 480x800 frame.
                                buffer3 = ms.ToArray();
                            }
                            if (Global.f.imagesize > 0)
                            {
                                int maxBytes = Global.f.imagesize * 0x400;
                                int quality = 100;
                                // Re-encoding starts only when the default JPEG is larger than
                                // imagesize KiB, and it works down from quality 100 as on the
                                // other paths.
                                if (buffer3.Length > maxBytes)
                                {
                                    do
                                    {
                                        using (MemoryStream ms = new MemoryStream())
                                        {
                                            ImageCodecInfo info3 = ImageCodecInfo.GetImageDecoders().FirstOrDefault<ImageCodecInfo>(codec => (codec.FormatID == ImageFormat.Jpeg.Guid));
                                            EncoderParameters parameters3 = new EncoderParameters(1);
                                            parameters3.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long) quality);
                                            resized.Save(ms, info3, parameters3);
                                            compressedImageBytes = ms.ToArray();
                                        }
                                        quality -= 5;
                                        if (compressedImageBytes.Length <= maxBytes)
                                        {
                                            break;
                                        }
                                    }
                                    while (quality > 0);
                                }
                                else
                                {
                                    compressedImageBytes = buffer3;
                                }
                            }
                            else
                            {
                                compressedImageBytes = buffer3;
                            }
                            try
                            {
                                // The label reads "For Iframe" here, while "wifi" labels the same
                                // address "For Arduino".
                                Global.mainform.label31.Invoke((Action)(() => Global.mainform.label31.Text = "For Iframe : " + Global.mainform.wifijpgApi1));
                            }
                            catch
                            {
                            }
                            RestClient client7 = new RestClient(Global.f.wifijpgApi1 + "/add_image/");
                            client7.Timeout = 0x2710;
                            RestRequest request7 = new RestRequest(Method.POST);
                            request7.AlwaysMultipartFormData = true;
                            request7.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + ".jpg");
                            // The upload goes to wifijpgApi1 with the 10-second timeout set above.
                            client7.Execute(request7);
                            try
                            {
                                if (Global.f.playaudio)
                                {
                                    new RestClient(Global.f.wifijpgApi1 + "/play_sound/") { Timeout = 0x2710 }.Execute(new RestRequest(Method.GET));
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // compressedImageBytes is declared outside the portrait branches, so
                            // the shared serial send after them can use whichever branch set it.
                            byte[] compressedImageBytes = null;
                            // For "android_tv", the portrait flag chooses between 800x480 and
                            // 480x800. The result is sent over serial with the same handshake as
                            // "com_preview".
                            if (!Global.f.portrait)
                            {
                                // With portrait off, the landscape frame has the same 800x480 size
                                // as the "wifi" type.
                                Bitmap resized = null;
                                try
                                {
                                    Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.BackgroundImage = null));
                                }
                                catch
                                {
                                }
                                string filename = "";
                                string path = Transaction.resource_folder + @"image_files\backgrounds_wifi";
                                var imageExtensions = Global.f.imageExtensions;
                                string[] files = Directory.GetFiles(path, "*.*")
                                    .Where(s => imageExtensions.Contains(Path.GetExtension(s).ToUpperInvariant()))
                                    .ToArray<string>();
                                if (files.Length != 0)
                                {
                                    Random random4 = new Random();
                                    filename = files[random4.Next(files.Length)];
                                }
                                else
                                {
                                    filename = Transaction.resource_folder + @"image_files\defualt_size_320_480_wifi.jpg";
                                }
                                if (string.IsNullOrWhiteSpace(filename))
                                {
                                    filename = Transaction.resource_folder + @"image_files\defualt_size_320_480_wifi.jpg";
                                }
                                Bitmap bitmap9 = (Bitmap) Image.FromFile(filename);
                                // The android_tv landscape frame is scaled from the randomly
                                // chosen background, not from pending.jpg, so it shows no amount.
                                resized = new Bitmap(bitmap9, new Size(800, 480));
                                new Bitmap(bitmap9, new Size(800, 480));
                                bitmap9.Dispose();
                                try
                                {
                                    Global.mainform.pictureBox1.Invoke((Action)delegate {
                                        Global.mainform.pictureBox1.BackgroundImage = resized;
                                    });
                                }
                                catch
                                {
                                }
                                byte[] buffer4;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    resized.Save(ms, ImageFormat.Jpeg);
                                    buffer4 = ms.ToArray();
                                }
                                // The size cap matches the other paths. With an imagesize of 0 or
                                // less, the default JPEG is sent however large it is.
                                if (Global.f.imagesize > 0)
                                {
                                    int maxBytes = Global.f.imagesize * 0x400;
                                    int quality = 100;
                                    if (buffer4.Length > maxBytes)
                                    {
                                        do
                                        {
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                ImageCodecInfo encoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault<ImageCodecInfo>(codec => (codec.FormatID == ImageFormat.Jpeg.Guid));
                                                EncoderParameters encoderParams = new EncoderParameters(1);
                                                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long) quality);
                                                resized.Save(ms, encoder, encoderParams);
                                                compressedImageBytes = ms.ToArray();
                                            }
                                            quality -= 5;
                                            if (compressedImageBytes.Length <= maxBytes)
                                            {
                                                break;
                                            }
                                        }
                                        while (quality > 0);
                                    }
                                    else
                                    {
                                        compressedImageBytes = buffer4;
                                    }
                                }
                                else
                                {
                                    compressedImageBytes = buffer4;
                                }
                                try
                                {
                                    // The lambda reads compressedImageBytes when the UI thread
                                    // runs it, and by then the size step above has set it.
                                    Global.mainform.label31.Invoke((Action)(() => Global.mainform.label31.Text = "Serial Data : 3104QRC" + "\r\nData Length : " + compressedImageBytes.Length.ToString()));
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // The portrait branch repeats the landscape steps with a 480x800
                                // frame.
                                Bitmap resized = null;
                                try
                                {
                                    Global.mainform.pictureBox1.Invoke((Action)(() => Global.mainform.pictureBox1.BackgroundImage = null));
                                }
                                catch
                                {
                                }
                                string filename = "";
                                string path = Transaction.resource_folder + @"image_files\backgrounds_wifi";
                                var imageExtensions = Global.f.imageExtensions;
                                string[] files = Directory.GetFiles(path, "*.*")
                                    .Where(s => imageExtensions.Contains(Path.GetExtension(s).ToUpperInvariant()))
                                    .ToArray<string>();
                                if (files.Length != 0)
                                {
                                    Random random8 = new Random();
                                    filename = files[random8.Next(files.Length)];
                                }
                                else
                                {
                                    filename = Transaction.resource_folder + @"image_files\defualt_size_320_480_wifi.jpg";
                                }
                                if (string.IsNullOrWhiteSpace(filename))
                                {
                                    filename = Transaction.resource_folder + @"image_files\defualt_size_320_480_wifi.jpg";
                                }
                                Bitmap bitmap13 = (Bitmap) Image.FromFile(filename);
                                resized = new Bitmap(bitmap13, new Size(480, 800));
                                new Bitmap(bitmap13, new Size(480, 800));
                                bitmap13.Dispose();
                                try
                                {
                                    Global.mainform.pictureBox1.Invoke((Action)delegate {
                                        Global.mainform.pictureBox1.BackgroundImage = resized;
                                    });
                                }
                                catch
                                {
                                }
                                byte[] buffer5;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    resized.Save(ms, ImageFormat.Jpeg);
                                    buffer5 = ms.ToArray();
                                }
                                if (Global.f.imagesize > 0)
                                {
                                    int maxBytes = Global.f.imagesize * 0x400;
                                    int quality = 100;
                                    if (buffer5.Length > maxBytes)
                                    {
                                        do
                                        {
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                ImageCodecInfo encoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault<ImageCodecInfo>(codec => (codec.FormatID == ImageFormat.Jpeg.Guid));
                                                EncoderParameters encoderParams = new EncoderParameters(1);
                                                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long) quality);
                                                resized.Save(ms, encoder, encoderParams);
                                                compressedImageBytes = ms.ToArray();
                                            }
                                            quality -= 5;
                                            if (compressedImageBytes.Length <= maxBytes)
                                            {
                                                break;
                                            }
                                        }
                                        while (quality > 0);
                                    }
                                    else
                                    {
                                        compressedImageBytes = buffer5;
                                    }
                                }
                                else
                                {
                                    compressedImageBytes = buffer5;
                                }
                                try
                                {
                                    Global.mainform.label31.Invoke((Action)(() => Global.mainform.label31.Text = "Serial Data : 3104QRC" + "\r\nData Length : " + compressedImageBytes.Length.ToString()));
                                }
                                catch
                                {
                                }
                            }
                            // The bytes are non-null only when one of the branches above produced
                            // a JPEG.
                            if (compressedImageBytes != null)
                            {
                                // Unlike "com_preview", the port is opened only after compression
                                // has finished.
                                Open(showMsg);
                                // Clearing the buffer before the header means that only text
                                // arriving after this point can count as the ready reply.
                                Global.f.readserialdata = "";
                                // For example, a 40,000-byte JPEG gives a header of "3104QRC",
                                // then the current tick count, then ":40000" and a carriage
                                // return.
                                SendByte.WriteWithoutNewLine("3104QRC" + DateTime.Now.Ticks.ToString() + ":" + compressedImageBytes.Length.ToString() + "\r");
                                int readyPolls = 0;
                                string reply = "";
                                // The ready wait is the same loop of at most 500 polls as in
                                // "com_preview".
                                while (true)
                                {
                                    if (readyPolls >= 500)
                                    {
                                        break;
                                    }
                                    try
                                    {
                                        string readserialdata = Global.f.readserialdata;
                                        if (!string.IsNullOrWhiteSpace(readserialdata))
                                        {
                                            reply = readserialdata;
                                            // The match is by lower-cased substring, and either
                                            // word is stored as "fived" before leaving the loop.
                                            if (readserialdata.ToLower().ToString().Trim().Contains("fived") || readserialdata.ToLower().ToString().Trim().Contains("gived"))
                                            {
                                                reply = "fived";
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
                                    readyPolls++;
                                }
                                // Without a ready reply within about 5 seconds, the image is not
                                // sent.
                                if ((reply.ToLower().ToString().Trim() == "fived") || (reply.ToLower().ToString().Trim() == "gived"))
                                {
                                    try
                                    {
                                        // Clearing the buffer again before the data means the
                                        // completion wait sees only text sent after the JPEG.
                                        Global.f.readserialdata = "";
                                        // The length in the header came from this same
                                        // compressedImageBytes array, so the announced count and
                                        // the bytes sent agree.
                                        SendByte.WriteWithChunk(compressedImageBytes);
                                        try
                                        {
                                            int donePolls = 0;
                                            while (true)
                                            {
                                                if (donePolls >= 500)
                                                {
                                                    break;
                                                }
                                                try
                                                {
                                                    string readserialdata = Global.f.readserialdata;
                                                    // The wait ends on "img_done" or "image_done" in any
                                                    // letter case, or after 500 polls.
                                                    if (!string.IsNullOrWhiteSpace(readserialdata) && (readserialdata.ToLower().ToString().Trim().Contains("img_done") || readserialdata.ToLower().ToString().Trim().Contains("image_done")))
                                                    {
                                                        break;
                                                    }
                                                }
                                                catch (ObjectDisposedException)
                                                {
                                                }
                                                catch
                                                {
                                                }
                                                Thread.Sleep(10);
                                                donePolls++;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            // The sound command follows the completion wait,
                                            // whether that wait ended on the reply or on the poll
                                            // limit.
                                            if (Global.f.playaudio)
                                            {
                                                SendByte.WriteWithoutNewLine("3104SND");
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
                catch (Exception exception23)
                {
                    // The error is shown only on interactive calls. It is always sent to the log.
                    if (showMsg)
                    {
                        MessageBox.Show(exception23.Message);
                    }
                    try
                    {
                        // The log line holds the time, the message, the exception type and the
                        // stack trace. Failures while logging are ignored, so the finally block
                        // still runs.
                        Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "exception in display : " + exception23.Message.ToString() + Environment.NewLine + exception23.GetType() + Environment.NewLine + exception23.StackTrace.ToString());
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // Only the template, the icon and the Graphics object are released here. Each
                    // is disposed separately and null-checked, because an early failure can leave
                    // any of them unset.
                    try
                    {
                        if (template != null)
                        {
                            // The preview and the frames that were sent are separate bitmaps
                            // scaled from template, so disposing it does not affect them.
                            // Disposing it releases the lock on pending.jpg.
                            template.Dispose();
                        }
                        if (graphics != null)
                        {
                            // graphics is not used again at this point, so disposing it after its
                            // image is harmless here.
                            graphics.Dispose();
                        }
                        if (currencyIcon != null)
                        {
                            // Disposing the icon releases the lock on Thai_Baht.png.
                            currencyIcon.Dispose();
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
