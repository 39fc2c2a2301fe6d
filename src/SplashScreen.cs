using System;
using System.Drawing;
using System.Windows.Forms;

namespace QrDisplayFree
{
    /// <summary>
    /// Shows the splash picture, then hands over to the main window; closing the main window ends
    /// the program.
    /// </summary>
    public class SplashScreen : Form
    {
        private readonly Timer timer = new Timer { Interval = 1500 };

        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackgroundImage = Properties.Resources.SplashScreen;
            ClientSize = BackgroundImage.Size;
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            Hide();
            Global.mainform.FormClosed += (s, a) => Close();
            Global.mainform.Show();
        }
    }
}
