using System;
using System.IO;
using System.Net;

namespace LTDClient.Core.Subclasses
{
    /// <summary>
    /// The revocation flags of a certificate validation.
    /// </summary>
    public class SBBCertificateValidatorEx
    {
        public bool Revoked { get; set; }
        public bool CRLUsed { get; set; }
        public bool CRLError { get; set; }
        public bool OCSPUsed { get; set; }
        public bool OCSPError { get; set; }
    }

    /// <summary>
    /// A WebClient for one URL, with a timeout.
    /// </summary>
    public class WebClientEx : WebClient
    {
        private readonly string mUrl;
        private int mTimeoutMillis = -1;

        public WebClientEx(string url)
        {
            mUrl = url;
            Headers.Add("User-Agent", Common.AppUserAgent);
        }

        /// <summary>
        /// Opens the URL given to the constructor, with the timeout when it is positive.
        /// </summary>
        public Stream OpenRead(int timeoutSeconds)
        {
            mTimeoutMillis = timeoutSeconds * 1000;
            return OpenRead(mUrl);
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (mTimeoutMillis > 0)
            {
                request.Timeout = mTimeoutMillis;
            }
            return request;
        }
    }
}
