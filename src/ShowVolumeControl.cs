using QrDisplayFree.Forms;
using System.Linq;

namespace QrDisplayFree
{
    public static class ShowVolumeControl
    {
        public static void Show(bool checkPlayAudio)
        {
            try
            {
                if (checkPlayAudio)
                {

                    VolumeControl sf2 = System.Windows.Forms.Application.OpenForms.OfType<VolumeControl>().FirstOrDefault();
                    if (sf2 != null)
                    {
                        sf2.BringToFront();
                        sf2.Focus();
                    }
                    else
                    {
                        VolumeControl myNewForm = new VolumeControl();
                        myNewForm.Show();
                    }
                }
            }
            catch
            {

            }
        }
    }
}
