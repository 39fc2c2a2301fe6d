using System.Web;
using System.Windows.Forms;
using QrDisplayFree.Class;
using QrDisplayFree.Data;
using RestSharp;
using RJCP.IO.Ports;
namespace QrDisplayFree.Class
{
    public partial class DisPlayQR
    {
        /// <summary>
        /// Display types compared in ShowFail, and the console type that selects PSYC1 timing.
        /// </summary>
        private const string callconsoleprefix = "callconsole";
        private const string rae1prefix = "rae1";
        private const string PSYC1prefix = "PSYC1";
    }
}
