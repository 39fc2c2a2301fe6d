/*
 * Sends bytes and text to the active serial port and reads replies from it. Every method picks the
 * port the same way: serialType 1 uses MySerialCore.comSerial and any other value uses
 * Class.MySerial.comSerial. Writes are serialized by _lock and reads by readlock, so a read can
 * run at the same time as a write. Failures are swallowed: writes log the message and reads return
 * an empty string.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace QrDisplayFree
{
    public class SendByte
    {
        /// <summary>
        /// Set only by the write methods, after the whole buffer has gone out; reads never touch
        /// it.
        /// </summary>
        public static DateTime lastSend;
        public static readonly object _lock = new object();
        public static object readlock = new object();
        /// <summary>
        /// One flag shared by writes and reads: each method sets it on entry and clears it when
        /// done, so it does not tell which operation is running.
        /// </summary>
        public static bool sending;
        public static void Write(byte[] byteArrya)
        {
            try
            {
                lock (_lock)
                {
                    sending = true;
                    if (Global.f.serialType != 1)
                    {
                        // On this port the buffer goes out one byte per call instead of as a
                        // single block write.
                        for (int i = 0; i < byteArrya.Length; i++)
                        {
                            Class.MySerial.comSerial.WriteByte(byteArrya[i]);
                        }
                    }
                    else
                    {
                        MySerialCore.comSerial.Write(byteArrya, 0, byteArrya.Length);
                    }
                    lastSend = System.DateTime.Now;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // The write failed, so lastSend keeps the time of the last write that went out.
                Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "SendByte: " + ex.Message);
            }
            // Cleared after the lock is released, also when the write failed.
            sending = false;
        }
        /// <summary>
        /// Splits the buffer into chunkSize pieces with an optional pause after each piece, the
        /// last one included. For example, 10 bytes with chunkSize 4 go out as 4, 4 and 2 bytes at
        /// offsets 0, 4 and 8.
        /// </summary>
        public static void WriteWithChunk(byte[] byteArrya)
        {
            try
            {
                lock (_lock)
                {
                    sending = true;
                    if (Global.f.serialType != 1)
                    {
                        for (int offset = 0; offset < byteArrya.Length; offset += Global.f.chunkSize)
                        {
                            int size = Math.Min(Global.f.chunkSize, byteArrya.Length - offset);
                            Class.MySerial.comSerial.Write(byteArrya, offset, size);
                            // The delay is read again on each pass, so a change to
                            // delayinmillisecond takes effect in the middle of a send.
                            if (Global.f.delayinmillisecond > 0)
                            {
                                Thread.Sleep(Global.f.delayinmillisecond);
                            }
                        }
                    }
                    else
                    {
                        for (int offset = 0; offset < byteArrya.Length; offset += Global.f.chunkSize)
                        {
                            int size = Math.Min(Global.f.chunkSize, byteArrya.Length - offset);
                            MySerialCore.comSerial.Write(byteArrya, offset, size);
                            if (Global.f.delayinmillisecond > 0)
                            {
                                Thread.Sleep(Global.f.delayinmillisecond);
                            }                            
                        }
                    }
                    lastSend = System.DateTime.Now;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "SendByte: " + ex.Message);
            }
            sending = false;
        }
        /// <summary>
        /// WriteLine appends the port's NewLine string after value, while WriteWithoutNewLine sends
        /// value as it is.
        /// </summary>
        public static void Write(string value)
        {
            try
            {
                lock (_lock)
                {
                    sending = true;
                    if (Global.f.serialType != 1)
                    {
                        Class.MySerial.comSerial.WriteLine(value);
                    }
                    else
                    {
                        MySerialCore.comSerial.WriteLine(value);
                    }
                    lastSend = System.DateTime.Now;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "SendByte: " + ex.Message);
            }
            sending = false;
        }
        public static void WriteWithoutNewLine(string value)
        {
            try
            {
                lock (_lock)
                {
                    sending = true;
                    if (Global.f.serialType != 1)
                    {
                        Class.MySerial.comSerial.Write(value);
                    }
                    else
                    {
                        MySerialCore.comSerial.Write(value);
                    }
                    lastSend = System.DateTime.Now;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "SendByte: " + ex.Message);
            }
            sending = false;
        }
        /// <summary>
        /// ReadLine blocks until the port's NewLine arrives or ReadTimeout expires, which is 5000
        /// ms on MySerialCore's port. A timeout, a closed port or any other failure all return an
        /// empty string, so callers cannot tell them apart from an empty line.
        /// </summary>
        public static string read()
        {
            try
            {
                lock (readlock)
                {
                    sending = true;
                    string str = "";
                    if (Global.f.serialType != 1)
                    {
                        str = Class.MySerial.comSerial.ReadLine();
                    }
                    else
                    {
                        str = MySerialCore.comSerial.ReadLine();
                    }
                    sending = false;
                    return str;
                }
            }
            catch (ObjectDisposedException)
            {
                sending = false;
                return "";
            }
            catch (ThreadAbortException)
            {
                sending = false;
                return "";
            }
            catch 
            {
                sending = false;
                return "";
            }
        }
        /// <summary>
        /// ReadExisting returns whatever is already buffered without waiting, which may be an empty
        /// string or a partial line.
        /// </summary>
        public static string readAll()
        {
            try
            {
                lock (readlock)
                {
                    sending = true;
                    string str = "";
                    if (Global.f.serialType != 1)
                    {
                        str = Class.MySerial.comSerial.ReadExisting();
                    }
                    else
                    {
                        // In the serial display types the DataReceived handler also calls
                        // ReadExisting on this port, so text it has already taken is not returned
                        // here.
                        str = MySerialCore.comSerial.ReadExisting();
                    }
                    sending = false;
                    return str;
                }
            }
            catch (ObjectDisposedException)
            {
                sending = false;
                return "";
            }
            catch (ThreadAbortException)
            {
                sending = false;
                return "";
            }
            catch
            {
                sending = false;
                return "";
            }
        }
    }
}
