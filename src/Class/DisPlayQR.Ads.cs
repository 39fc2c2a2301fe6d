/*
 * Sends one of two stored commands to the display, each after Open(true), while holding the shared
 * Global.f.lockscreen lock so the write cannot interleave with other code that locks the same
 * object.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;

using RJCP.IO.Ports;
using System.Security.Cryptography;
using System.IO.Ports;
namespace QrDisplayFree.Class
{
    public partial class DisPlayQR
    {

        public void StartAd()
        {
            try
            {

                lock (Global.f.lockscreen)
                {
                    Open(true);
                    SendByte.WriteWithoutNewLine(Data.d101);
                }
            }
            catch (Exception q)
            {
                // Any failure while opening or writing is shown to the user in a message box
                // instead of being thrown to the caller.
                MessageBox.Show((q).Message);
            }
        }
        public void StopAd()
        {
            try
            {
                lock (Global.f.lockscreen)
                {
                    Open(true);
                    SendByte.WriteWithoutNewLine(Data.d20);
                }
            }
            catch (Exception q)
            {
                MessageBox.Show((q).Message);
            }
        }
    }
}
