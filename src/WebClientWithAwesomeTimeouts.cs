/*
 * Extends WebClient with a per-request timeout: every WebRequest it creates gets Timeout, in
 * milliseconds, set before use, which plain WebClient does not offer.
 */
using System;
using System.Net;

namespace QrDisplayFree
{
    public class WebClientWithAwesomeTimeouts : WebClient
    {
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            try
            {
                var request = base.GetWebRequest(address);
                request.Timeout = Timeout;
                return request;
            }
            catch (Exception ex)
            {
                var request = base.GetWebRequest(address);
                request.Timeout = Timeout;
                return request;
            }
        }
    }
}
