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
    }
}
