/*
 * Plain data holder with one boolean flag and eleven string properties, each a direct get/set over
 * a private field with no validation, so callers must allow for unset strings being null.
 */
namespace QrDisplayFree.Class
{
    public class QrCodePojo
    {
        private bool _status;
        private string _image;
        private string _statusMsg;
        private string _id;
        private string _bnId;
        private string _qrString;
        private string _amt;
        private string _res;
        private string _qrCodeId;
        private string _resultStatus;
        private string _resultCode;
        private string _resultMsg;
        /// <summary>
        /// Only bnId is initialised, so on a new instance it reads as an empty string, while the
        /// other ten strings read as null and status reads as false.
        /// </summary>
        public QrCodePojo()
        {
            _bnId = "";
        }
        public bool status
        {
            get => _status;
            set => _status = value;
        }

        public string image
        {
            get => _image;
            set => _image = value;
        }

        public string statusMsg
        {
            get => _statusMsg;
            set => _statusMsg = value;
        }

        public string id
        {
            get => _id;
            set => _id = value;
        }

        public string bnId
        {
            get => _bnId;
            set => _bnId = value;
        }

        public string qrString
        {
            get => _qrString;
            set => _qrString = value;
        }

        public string amt
        {
            get => _amt;
            set => _amt = value;
        }

        public string res
        {
            get => _res;
            set => _res = value;
        }

        public string qrCodeId
        {
            get => _qrCodeId;
            set => _qrCodeId = value;
        }

        public string resultStatus
        {
            get => _resultStatus;
            set => _resultStatus = value;
        }

        public string resultCode
        {
            get => _resultCode;
            set => _resultCode = value;
        }

        public string resultMsg
        {
            get => _resultMsg;
            set => _resultMsg = value;
        }
    }
}
