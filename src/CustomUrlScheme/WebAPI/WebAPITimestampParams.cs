/*
 * Timestamp authority settings made of the URL, user and password kept by TSAParams, plus whether
 * a timestamp is required and whether one is allowed. All values are fixed at construction, and
 * the constructor logs them.
 */
namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    public class WebAPITimestampParams : LTDClient.Core.TSAParams
    {
        private bool m_Required;
        private bool m_Allowed;
        public bool Required
        {
            get
            {
                return m_Required;
            }
            private set
            {
                m_Required = value;
            }
        }
        public bool Allowed
        {
            get { return m_Allowed; }
            private set { m_Allowed = value; }
        }
        public WebAPITimestampParams(string url, string username, string password, bool required, bool allowed)
        {
            Url = url;
            User = username;
            Password = password;
            Required = required;
            Allowed = allowed;

            // The password is masked when it is non-empty, so "secret" is logged as ********. A
            // null or empty password is passed through as is.
            Logger.Log(string.Format("New TSA params: url={0}, login={1}, password={2}, required={3}, allowed={4}.",
                            Util.StringValueOrNullStr(url),
                            Util.StringValueOrNullStr(username),
                            Util.StringValueOrNullStr(string.IsNullOrEmpty(password) ? password : "********"),
                            required, allowed));
        }
    }
}
