/*
 * Converts bitmaps to big-endian RGB565 byte arrays and talks to a serial display for volume
 * commands. Global.f.serialType chooses between MySerial and MySerialCore: when it is 1, Open and
 * checkPort use MySerialCore, and otherwise MySerial. When Global.f.displayType matches one
 * encoded value, Open, checkPort and checkVpa return early. SetVolume and GetVolume hold
 * Global.f.lockscreen and call Open. They clear the shared Global.f.readserialdata, send a
 * command, then poll that field until a reply carrying a marker arrives or about five seconds
 * pass.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace QrDisplayFree.Class
{
    public partial class DisPlayQR
    {
        /// <summary>
        /// Emits two bytes per pixel, so the result holds Width*Height*2 bytes. Rows are written
        /// bottom-up: y=0 reads row Height-1. Only the internal copy is disposed, so the caller
        /// keeps ownership of source.
        /// </summary>
        public byte[] ToBmp16(Bitmap source)
        {
            Bitmap bitmap = new Bitmap(source);
            // Sized exactly for the loops below, which advance offset by 2 for every pixel and end
            // at the array's last byte.
            byte[] bytes = new byte[bitmap.Width * bitmap.Height * 2];
            ushort rgb565 = 0;
            ushort greenBits = 0;
            int offset = 0;
            int y = 0;
            while (y < bitmap.Height)
            {
                int x = 0;
                while (x < bitmap.Width)
                {
                    // Flips the row index so the last row of the image lands first in the output.
                    Color pixel = bitmap.GetPixel(x, bitmap.Height - y - 1);
                    byte red = (byte)(pixel.R >> 3 & 31);
                    pixel = bitmap.GetPixel(x, bitmap.Height - y - 1);
                    byte green = (byte)(pixel.G >> 2 & 63);
                    pixel = bitmap.GetPixel(x, bitmap.Height - y - 1);
                    byte blue = (byte)(pixel.B >> 3 & 31);
                    // Packs 5 red, 6 green and 5 blue bits. For R=255, G=128, B=0: red=31,
                    // green=32, blue=0, so the value is 63488|1024|0 = 64512 (0xFC00).
                    ushort redBits = (ushort)(red << 11);
                    greenBits = (ushort)(green << 5);
                    rgb565 = (ushort)(redBits | greenBits | blue);
                    // Writes the high byte first (big-endian), so 0xFC00 becomes 0xFC then 0x00.
                    bytes[offset] = (byte)(rgb565 >> 8);
                    bytes[offset + 1] = (byte)(rgb565 & 255);
                    offset += 2;
                    x++;
                }
                y++;
            }
            bitmap.Dispose();
            return bytes;
        }

        /// <summary>
        /// Returns without reporting failure. A failed Open is visible only through the message
        /// box, and only when showMsg is true. If the chosen port is already open, nothing happens.
        /// </summary>
        public void Open(bool showMsg)
        {
            if (Global.f.displayType.Trim().ToLower() == EncodedStrings.Get(20266))
            {
                return;
            }
            // Every serialType other than 1 goes to MySerial.
            if (Global.f.serialType != 1)
            {
                if (!MySerial.comSerial.IsOpen)
                {
                    try
                    {
                        MySerial.comSerial.Open();
                        // The post-connect delay runs only after a successful Open. A throwing
                        // Open skips straight to the catch.
                        if (Global.f.usbdisplaysenddelaytimeafterconnect > 0)
                        {
                            Thread.Sleep(Global.f.usbdisplaysenddelaytimeafterconnect);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (showMsg)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    // Ends the MySerial branch whether or not Open succeeded, so control never
                    // falls into the MySerialCore branch below.
                    return;
                }
            }
            else if (!MySerialCore.comSerial.IsOpen)
            {
                try
                {
                    MySerialCore.comSerial.Open();
                    if (Global.f.usbdisplaysenddelaytimeafterconnect > 0)
                    {
                        Thread.Sleep(Global.f.usbdisplaysenddelaytimeafterconnect);
                    }
                }
                catch (Exception ex2)
                {
                    if (showMsg)
                    {
                        MessageBox.Show(ex2.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Checks only that the port object and port name are set. It does not open or probe the
        /// port, so a true result does not prove the device is reachable.
        /// </summary>
        public bool checkPort(bool showMsg)
        {
            if (Global.f.displayType.Trim().ToLower() == EncodedStrings.Get(20266))
            {
                return true;
            }
            try
            {
                if (Global.f.serialType == 1)
                {
                    // Each missing field returns false; showMsg only decides whether it is shown.
                    if (MySerialCore.comSerial == null)
                    {
                        if (showMsg)
                        {
                            MessageBox.Show(EncodedStrings.Get(35386));
                        }
                        return false;
                    }
                    if (MySerialCore.portName == null)
                    {
                        if (showMsg)
                        {
                            MessageBox.Show(EncodedStrings.Get(35386));
                        }
                        return false;
                    }
                    // Trimming before comparing means a whitespace-only port name also fails.
                    // ToLower has no effect on this test.
                    if (MySerialCore.portName.Trim().ToLower() == "")
                    {
                        if (showMsg)
                        {
                            MessageBox.Show(EncodedStrings.Get(35386));
                        }
                        return false;
                    }
                }
                else
                {
                    if (MySerial.comSerial == null)
                    {
                        if (showMsg)
                        {
                            MessageBox.Show(EncodedStrings.Get(35386));
                        }
                        return false;
                    }
                    if (MySerial.portName == null)
                    {
                        if (showMsg)
                        {
                            MessageBox.Show(EncodedStrings.Get(35386));
                        }
                        return false;
                    }
                    if (MySerial.portName.Trim().ToLower() == "")
                    {
                        if (showMsg)
                        {
                            MessageBox.Show(EncodedStrings.Get(35386));
                        }
                        return false;
                    }
                }
                // Reaching here means every check passed.
                return true;
            }
            catch (Exception ex)
            {
                if (showMsg)
                {
                    MessageBox.Show(ex.Message);
                }
                try
                {
                    // Logs a blank line, the timestamp, an encoded label, the message, the
                    // exception type and the stack trace, each on its own line.
                    Writer.Log(string.Concat(new object[]
                    {
                        Environment.NewLine,
                        DateTime.Now,
                        Environment.NewLine,
                        EncodedStrings.Get(35444),
                        ex.Message.ToString(),
                        Environment.NewLine,
                        ex.GetType(),
                        Environment.NewLine,
                        ex.StackTrace.ToString()
                    }));
                    return false;
                }
                catch
                {
                    // A failure while logging still yields false, so callers always get a bool.
                    return false;
                }
            }
        }

        /// <summary>
        /// Checks vpa, qrString, vpn and then amount in that order. Only the message for the first
        /// failing check is shown, and the parsed amount is discarded.
        /// </summary>
        public bool checkVpa(bool showMsg, string amount)
        {
            if (Global.f.displayType.Trim().ToLower() == EncodedStrings.Get(20266))
            {
                return true;
            }
            try
            {
                // Like checkPort, each failed check returns false; showMsg only decides whether
                // it is shown.
                if (Transaction.vpa == null)
                {
                    if (showMsg)
                    {
                        MessageBox.Show(EncodedStrings.Get(35490));
                    }
                    return false;
                }
                if (Transaction.vpa.Trim().ToLower() == "")
                {
                    if (showMsg)
                    {
                        MessageBox.Show(EncodedStrings.Get(35490));
                    }
                    return false;
                }
                if (Transaction.qrString == null)
                {
                    if (showMsg)
                    {
                        MessageBox.Show(EncodedStrings.Get(35538));
                    }
                    return false;
                }
                if (Transaction.qrString.Trim().ToLower() == "")
                {
                    if (showMsg)
                    {
                        MessageBox.Show(EncodedStrings.Get(35538));
                    }
                    return false;
                }
                if (Transaction.vpn == null)
                {
                    if (showMsg)
                    {
                        MessageBox.Show(EncodedStrings.Get(35596));
                    }
                    return false;
                }
                if (Transaction.vpn.Trim().ToLower() == "")
                {
                    if (showMsg)
                    {
                        MessageBox.Show(EncodedStrings.Get(35596));
                    }
                    return false;
                }
                double num;
                // TryParse uses the current culture and returns false for null or empty text. For
                // example, "12.50" passes in a culture that uses '.' as the decimal separator,
                // while "" fails.
                if (!double.TryParse(amount, out num))
                {
                    if (showMsg)
                    {
                        MessageBox.Show(EncodedStrings.Get(35644));
                    }
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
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
                        EncodedStrings.Get(35680),
                        ex.Message.ToString(),
                        Environment.NewLine,
                        ex.GetType(),
                        Environment.NewLine,
                        ex.StackTrace.ToString()
                    }));
                }
                catch
                {
                }
                // Reached after any exception, including one thrown while logging, since that
                // inner catch is empty.
                return false;
            }
        }

        /// <summary>
        /// Returns a regex match from the device reply, or a fallback string with volume appended
        /// if no match or no reply arrives within the poll limit. If an exception escapes the
        /// polling setup, it returns a separate encoded string. The lock keeps screen and volume
        /// exchanges on the serial link from interleaving.
        /// </summary>
        public string SetVolume(string volume)
        {
            lock (Global.f.lockscreen)
            {
                try
                {
                    // Open(true) swallows its own errors, so the command is still sent even when
                    // the port failed to open. The later write may then throw into the outer
                    // catch.
                    this.Open(true);
                    // Clearing the shared reply field before sending keeps a stale earlier reply
                    // from being taken as the answer to this command.
                    Global.f.readserialdata = "";
                    SendByte.WriteWithoutNewLine(EncodedStrings.Get(35724) + volume);
                    // Each poll sleeps 10 ms, so 500 polls wait roughly 5 seconds, plus processing
                    // time, before giving up.
                    int polls = 0;
                    string reply = "";
                    while (true)
                    {
                        if (polls >= 500)
                        {
                            break;
                        }
                        try
                        {
                            // Copied to a local once so that the emptiness test and the marker
                            // test look at the same value, even if the field changes between them.
                            string readserialdata = Global.f.readserialdata;
                            if (!string.IsNullOrWhiteSpace(readserialdata))
                            {
                                reply = readserialdata;
                                // Replies without the marker are ignored and polling continues, so
                                // an unrelated message does not end the wait.
                                if (readserialdata.ToLower().ToString().Trim().Contains(EncodedStrings.Get(35750)))
                                {
                                    string pattern = EncodedStrings.Get(35774);
                                    Match match = Regex.Match(reply.ToLower().Trim(), pattern);
                                    if (match.Success)
                                    {
                                        return match.Value.ToString();
                                    }
                                    // A reply that has the marker but no regex match returns the
                                    // same fallback as a timeout, so callers cannot tell the two
                                    // cases apart.
                                    return EncodedStrings.Get(35814) + volume;
                                }
                            }
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch
                        {
                        }
                        // Read errors are swallowed above, so a failed read just uses up one of
                        // the 500 polls.
                        Thread.Sleep(10);
                        polls++;
                    }
                    return EncodedStrings.Get(35814) + volume;
                }
                catch
                {
                    return EncodedStrings.Get(35846);
                }
            }
        }

        /// <summary>
        /// Follows the same lock, clear, send and poll sequence as SetVolume, with its own command,
        /// marker and pattern. When no volume can be read, it returns a fallback ending in "-1".
        /// </summary>
        public string GetVolume()
        {
            lock (Global.f.lockscreen)
            {
                try
                {
                    this.Open(true);
                    Global.f.readserialdata = "";
                    SendByte.WriteWithoutNewLine(EncodedStrings.Get(35860));
                    int polls = 0;
                    string reply = "";
                    while (true)
                    {
                        if (polls >= 500)
                        {
                            break;
                        }
                        try
                        {
                            string readserialdata = Global.f.readserialdata;
                            if (!string.IsNullOrWhiteSpace(readserialdata))
                            {
                                reply = readserialdata;
                                if (readserialdata.ToLower().ToString().Trim().Contains(EncodedStrings.Get(34038)))
                                {
                                    string pattern = EncodedStrings.Get(35882);
                                    Match match = Regex.Match(reply.ToString().ToLower().Trim(), pattern);
                                    if (match.Success)
                                    {
                                        return match.Value.ToString();
                                    }
                                    // The fallback appends -1, unlike SetVolume, which appends the
                                    // requested volume.
                                    return EncodedStrings.Get(34070) + (-1).ToString();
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
                        polls++;
                    }
                    // On timeout, returns the same "-1" fallback as a marked reply that fails the
                    // regex.
                    return EncodedStrings.Get(34070) + (-1).ToString();
                }
                catch
                {
                    // Shares its failure string with SetVolume's outer catch.
                    return EncodedStrings.Get(35846);
                }
            }
        }
    }
}
