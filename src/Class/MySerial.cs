/*
 * Holds one process-wide serial port and its settings in static fields. GetSettings tears down any
 * existing port on both MySerialCore and this class. It then builds a new SerialPortStream with
 * fixed framing and large buffers and attaches a DataReceived handler, but does not open the port.
 * The handler collects incoming text into Global.f.readserialdata only for the two ABT display
 * type spellings.
 */
using System;
using System.Timers;
using System.Windows.Forms;
namespace QrDisplayFree.Class
{
    public static class MySerial
    {
        public static RJCP.IO.Ports.SerialPortStream comSerial;
        public static string portName = "", mid = "";
        public static Int32 baudRate, parity, databits, stopBits;
        public static int debugMode;
        public static string path = "", AppCap = "";
        /// <summary>
        /// Each close, dispose and unsubscribe has its own empty catch, so one failure does not
        /// stop the rest. The handler is removed only after the old instance is disposed, and when
        /// comSerial is null that removal throws and is ignored.
        /// </summary>
        public static void GetSettings(string portName, int baudRate, bool showmsg)
        {
            try
            {
                if (MySerialCore.comSerial != null && MySerialCore.comSerial.IsOpen)
                {
                    MySerialCore.comSerial.Close();
                }
            }
            catch { }
            try
            {
                if (MySerialCore.comSerial != null)
                {
                    MySerialCore.comSerial.Dispose();
                }
            }
            catch { }
            try
            {
                if (comSerial != null && comSerial.IsOpen)
                {
                    comSerial.Close();
                }
            }
            catch { }
            try
            {
                if (comSerial != null)
                {
                    comSerial.Dispose();
                }
            }
            catch { }
            try
            {
                comSerial.DataReceived -= ComSerial_DataReceived;
            }
            catch { }
            try
            {
                // Only portName and baudRate come from the caller. Parity and stop bits are set to
                // numeric 0 and cast to the library enums, data bits to 8, and the remaining
                // fields are reset on every call.
                mid = "";
                MySerial.portName = portName;
                MySerial.baudRate = baudRate;
                MySerial.parity = 0;
                MySerial.databits = 8;
                MySerial.stopBits = 0;
                MySerial.debugMode = 2;
                MySerial.path = "";
                AppCap = "SerialUtilityCtrlPipe";

                comSerial = new RJCP.IO.Ports.SerialPortStream(MySerial.portName, MySerial.baudRate, MySerial.databits, (RJCP.IO.Ports.Parity)MySerial.parity, (RJCP.IO.Ports.StopBits)MySerial.stopBits);
                comSerial.RtsEnable = false;
                comSerial.DtrEnable = false;
                // Buffers are 1,000,000 bytes; reads time out after 5 seconds and writes after 50
                // seconds.
                comSerial.WriteBufferSize = 1000000;
                comSerial.ReadBufferSize = 1000000;
                comSerial.ReadTimeout = 5000;
                comSerial.WriteTimeout = 50000;
                comSerial.DataReceived += ComSerial_DataReceived;

            }
            catch (Exception exp)
            {
                // On failure comSerial keeps its previous value, which is already disposed, or
                // stays null.
                if (showmsg)
                {
                    MessageBox.Show(exp.Message);
                }
            }
        }
        private static void ComSerial_DataReceived(object sender, RJCP.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                // The display type is trimmed and compared in lower case, so "ABT-Display "
                // matches; for any other type the received data stays in the port's buffer.
                if (Global.f.displayType.Trim().ToLower() == "ABT-DISPLAY".ToLower() || Global.f.displayType.Trim().ToLower() == "ABTDISPLAY".ToLower())
                {
                    RJCP.IO.Ports.SerialPortStream sp = (RJCP.IO.Ports.SerialPortStream)sender;
                    // ReadExisting returns only what is buffered at that moment, so one message
                    // may arrive over several events and be concatenated; errors, including a null
                    // displayType, are swallowed.
                    Global.f.readserialdata = Global.f.readserialdata + sp.ReadExisting();

                }
            }
            catch
            {

            }
        }

    }
}
