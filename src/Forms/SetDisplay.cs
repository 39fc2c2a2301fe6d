/*
 * Shows three editable combo boxes for display type, serial port and baud rate, filled from the
 * current settings. On Save it writes each trimmed value to its own text file in the startup
 * folder. It then makes the running program take up the new values: the display type is read back
 * from file through Global.f.ReadDisplayType, and the serial wrapper is set up again through
 * Transaction.ApplyPort. Because the boxes are editable, values outside the lists can be typed in
 * and saved.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace QrDisplayFree.Forms
{
    /// <summary>
    /// Sets the display type, the serial port and the baud rate, and applies them at once.
    /// </summary>
    public class SetDisplay : Form
    {
        private readonly ComboBox displayType = new ComboBox { Location = new Point(110, 10), Width = 180 };
        private readonly ComboBox portName = new ComboBox { Location = new Point(110, 40), Width = 180 };
        private readonly ComboBox baudRate = new ComboBox { Location = new Point(110, 70), Width = 180 };

        public SetDisplay()
        {
            Text = "Display";
            ClientSize = new Size(300, 140);
            // The list is split on single spaces, so no entry may contain a space. A type that is
            // not listed can still be typed in.
            displayType.Items.AddRange("none serial serialsql serialhd serialport serial_port_esp8266 serialjpg usb 012 cf2.9 com_RGB565_CallConsole com_RGB565_CallConsole_dw_dh callconsole rae1 inch3.5 ABT-DISPLAY ABTDISPLAY double demo_panel sqnqr datexsign datexsignopenvideo smartphone prn com_preview connectserialcoreapi wifi wifi1 wifi_jpg wifijpg wifijpg2 wifihttp wifi_preview wificall wificallraw wificallphpapi wificallfilenewapi http callapi customapi android android_tv androidfull androidapi androidapiandhttpget android_api_v1 android_api_update_v1 mqtt mqttapi mqttfull mqttpower mqtttopic mqttbonbon smqttl_ss backup mucedisplay paytm listener".Split(' '));
            // Only ports present when the window opens are listed. A saved port that is no longer
            // present still shows, because it is set through Text.
            portName.Items.AddRange(SerialPort.GetPortNames());
            baudRate.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200", "230400", "460800", "921600" });
            displayType.Text = Global.f.displayType;
            // ReadSetting creates comport.txt or baudrate.txt with these defaults when missing, so
            // merely opening this window can write files.
            portName.Text = Transaction.ReadSetting("comport.txt", "COM1");
            baudRate.Text = Transaction.ReadSetting("baudrate.txt", "115200");
            Button save = new Button { Text = "Save", Location = new Point(110, 105), Width = 80 };
            save.Click += Save_Click;
            Controls.AddRange(new Control[] { displayType, portName, baudRate, save,
                new Label { Text = "Display type", Location = new Point(10, 13), AutoSize = true },
                new Label { Text = "Serial port", Location = new Point(10, 43), AutoSize = true },
                new Label { Text = "Baud rate", Location = new Point(10, 73), AutoSize = true } });
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // The files are written before ReadDisplayType and ApplyPort run, so both see the new
            // values. The path is formed the same way as in ReadSetting, so both refer to the same
            // files.
            File.WriteAllText(Application.StartupPath + "//" + "DisplayType.txt", displayType.Text.Trim());
            File.WriteAllText(Application.StartupPath + "//" + "comport.txt", portName.Text.Trim());
            File.WriteAllText(Application.StartupPath + "//" + "baudrate.txt", baudRate.Text.Trim());
            Global.f.ReadDisplayType();
            // Baud text that does not parse as an integer reaches the serial wrapper as 0.
            Transaction.ApplyPort(portName.Text.Trim(), baudRate.Text.Trim());
            Close();
        }
    }
}
