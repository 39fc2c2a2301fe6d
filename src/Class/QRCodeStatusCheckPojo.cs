/*
 * Holds a QR code payment status result as a flat set of settable properties: a boolean status
 * flag, with every other field, amounts and dates included, kept as a string that is not parsed or
 * checked here.
 */
namespace QrDisplayFree.Class
{
   public class QRCodeStatusCheckPojo
    {
        public bool status { get; set; }
        public string statusMsg { get; set; }
        public string paidstatus { get; set; }
        public string orderid { get; set; }
        public string txnid { get; set; }
        /// <summary>
        /// Amounts are strings, so callers must parse them before any arithmetic or comparison.
        /// </summary>
        public string amount { get; set; }
        public string id { get; set; }
        public string date { get; set; }
        public string txnStatus { get; set; }
        public string subMerchantId { get; set; }
        public string payerAmount { get; set; }
        public string payerName { get; set; }
        public string terminalId { get; set; }
        /// <summary>
        /// No date format is enforced, so any text is accepted.
        /// </summary>
        public string txnInitDate { get; set; }
        public string merchantTranId { get; set; }
        public string payerMobile { get; set; }
        public string bankRRN { get; set; }
        public string merchantId { get; set; }
        public string payerVA { get; set; }
        public string txnCompletionDate { get; set; }

    }
}
