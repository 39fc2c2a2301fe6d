/*
 * Carries one result as three mutable properties, a Status flag, a Msg string and a bitmap, with
 * no logic; a new instance holds false, null and null.
 */
namespace QrDisplayFree.Class
{
    public class DisplayQrPojo
    {
        private bool _status;
        private string _msg;
        private System.Drawing.Bitmap _bitmap;

        public bool Status
        {
            get => _status;
            set => _status = value;
        }

        public string Msg
        {
            get => _msg;
            set => _msg = value;
        }

        public System.Drawing.Bitmap bitmap
        {
            get => _bitmap;
            set => _bitmap = value;
        }
    }
}
