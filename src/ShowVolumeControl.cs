/*
 * Opens the volume control window when checkPlayAudio is true, reusing an open one: an existing
 * VolumeControl is brought to the front and focused, otherwise a new one is shown.
 */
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

                    // Searches Application.OpenForms, so a closed window is not found and a new
                    // one is created.
                    VolumeControl openForm = System.Windows.Forms.Application.OpenForms.OfType<VolumeControl>().FirstOrDefault();
                    if (openForm != null)
                    {
                        openForm.BringToFront();
                        openForm.Focus();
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
