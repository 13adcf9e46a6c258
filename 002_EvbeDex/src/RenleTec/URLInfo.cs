using System.Net;

namespace EvbeDex.RenleTec
{
    /// <summary>
    /// A service address with the login and password sent to it as network credentials.
    /// </summary>
    public class URLInfo
    {
        public string URL;
        private string login;
        private string password;

        public URLInfo(string url, string login, string password)
        {
            this.URL = url;
            this.login = login;
            this.password = password;
        }

        public NetworkCredential GetNetworkCredential()
        {
            return new NetworkCredential(login, password);
        }
    }
}
