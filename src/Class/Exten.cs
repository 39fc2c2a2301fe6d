/*
 * Adds SafeInvoke, which runs a delegate on a control's UI thread only when the control and its
 * form both have live handles, and reports whether the delegate ran.
 */
using System.Windows.Forms;

namespace QrDisplayFree.Class
{
    public static class Exten
    {
        /// <summary>
        /// Returns false without running the delegate when the control is null, disposed or has no
        /// handle yet; Invoke blocks the calling thread until the delegate has finished.
        /// </summary>
        public static bool SafeInvoke(this Control control, MethodInvoker method)
        {
            if (control != null && !control.IsDisposed && control.IsHandleCreated)
            {
                if (control.FindForm().IsHandleCreated)
                {
                    if (control.InvokeRequired)
                    {
                        control.Invoke(method);
                    }
                    else
                    {
                        method();
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
