/*
 * Builds and holds the serial port used when serialType is 1, and collects incoming text from it
 * into Global.f.readserialdata. GetSettings closes both this port and Class.MySerial's port,
 * replaces comSerial with a new SerialPort that is not yet open, and hooks the receive handler, so
 * the caller must still open it. The handler runs on the port's event thread and appends only in
 * the serial display types.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using static QrDisplayFree.Class.MySerial;

namespace QrDisplayFree
{
    public static class MySerialCore
    {
        public static SerialPort comSerial;
        public static string portName = "";
        public static int baudRate, parity, databits, stopBits;
        public static string mid = "";
        public static int debugMode;
        public static string path = "", AppCap = "";
        public static void GetSettings(string portName, int baudRate, bool showmsg)
        {
            try
            {
                if (comSerial!=null)
                {
                    if (comSerial.IsOpen)
                    {
                        comSerial.Close();
                    }
                }
            }
            catch { }
            // Both ports are closed so neither stays open while the new port is configured.
            try
            {
                if (Class.MySerial.comSerial != null)
                {
                    if (Class.MySerial.comSerial.IsOpen)
                    {
                        Class.MySerial.comSerial.Close();
                    }
                }
            }
            catch { }
            try
            {
                // Detaches the handler from the old port object before comSerial is replaced; on
                // the first call comSerial is null and the exception is swallowed.
                comSerial.DataReceived -= ComSerial_DataReceived;
            }
            catch { }
            try
            {
                mid = "";
                MySerialCore.portName = portName;
                MySerialCore.baudRate = baudRate;
                MySerialCore.parity = 0;
                MySerialCore.databits = 8;
                MySerialCore.stopBits = 1;
                MySerialCore.debugMode = 2;
                MySerialCore.path = "";
                MySerialCore.AppCap = "QRDisplay";
                // Parity 0 maps to Parity.None and stopBits 1 to StopBits.One, giving 8 data bits,
                // no parity and one stop bit at the given baud rate.
                comSerial = new SerialPort(MySerialCore.portName, MySerialCore.baudRate, (Parity)MySerialCore.parity, MySerialCore.databits, (StopBits)MySerialCore.stopBits);

                comSerial.ReadTimeout = 5000;
                comSerial.WriteTimeout = 50000;

                comSerial.DataReceived += ComSerial_DataReceived;
            }
            catch (Exception ex)
            {
                if (showmsg)
                    MessageBox.Show(ex.Message);
            }
        }

        private static void ComSerial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if(Global.f.displayType.Trim().ToLower()== "serial".ToLower() || Global.f.displayType.Trim().ToLower() == "serialsql".ToLower())
                {
                    SerialPort sp = (SerialPort)sender;
                    Global.f.readserialdata = Global.f.readserialdata + sp.ReadExisting();
                }              
            }
            catch{}
        }

    }
}
