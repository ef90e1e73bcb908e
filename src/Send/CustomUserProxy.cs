using System;
using System.Net;
using System.Net.Http;

namespace ERespondentN.Send
{
    /// <summary>
    /// IWebProxy wrapper over a WebProxy built from the saved proxy settings; SetProxy installs it,
    /// or in mode 1 the system proxy, as the process-wide default proxy, for WebRequest and for
    /// HttpClient, which WCF sends through.
    /// </summary>
    public class CustomUserProxy : IWebProxy
    {
        private WebProxy _webProxy;
        private string _port;
        private string _host;

        // HttpClient.DefaultProxy as it was before any SetProxy replaced it: the system proxy.
        private static readonly IWebProxy SystemProxy;

        static CustomUserProxy()
        {
            SystemProxy = HttpClient.DefaultProxy;
        }

        public string Port
        {
            // An empty setting reads back as "0", so an empty port becomes port 0 in mode 2.
            get { return string.IsNullOrEmpty(_port) ? "0" : _port; }
            private set { _port = value; }
        }

        public string Host
        {
            get { return string.IsNullOrEmpty(_host) ? "0" : _host; }
            private set { _host = value; }
        }

        public string Login { get; private set; }

        public string Password { get; private set; }


        public CustomUserProxy()
        {
            _webProxy = new WebProxy();

            Host = Properties.Settings.Default.ProxyAddress;
            Port = Properties.Settings.Default.ProxyPort.ToString();
            Login = Properties.Settings.Default.ProxyUser;
            Password = Properties.Settings.Default.ProxyPass;
        }

        private CustomUserProxy(Uri uri)
        {
            _webProxy = new WebProxy(uri);
        }

        public ICredentials Credentials
        {
            get { return _webProxy.Credentials; }
            // The setter does nothing; credentials are set only through SetCredentials from the
            // saved login and password.
            set { }
        }

        public Uri GetProxy(Uri destination)
        {
            return _webProxy.GetProxy(destination);
        }

        public bool IsBypassed(Uri host)
        {
            return _webProxy.IsBypassed(host);
        }

        private void SetCredentials(ICredentials credentials)
        {
            _webProxy.Credentials = credentials;
        }

        /// <summary>
        /// ProxyMode matches the SelectedIndex of the proxy combo box in the settings window: 0
        /// none, 1 system, 2 custom.
        /// </summary>
        public void SetProxy()
        {
            // 0 - не использовать прокси
            if (Properties.Settings.Default.ProxyMode == 0)
            {
                GlobalProxySelection.Select = null;
                HttpClient.DefaultProxy = new WebProxy();
                return;
            }

            // 1 - использовать системные настройки прокси
            // 2 - использовать пользоватескую конфигурацию прокси
            switch (Properties.Settings.Default.ProxyMode)
            {
                case 1:
                    var existingProxy = GlobalProxySelection.Select;
                    // If the current default proxy is neither a WebProxy nor a CustomUserProxy,
                    // _webProxy stays as the empty WebProxy made in the constructor.
                    if (existingProxy is WebProxy)
                    {
                        _webProxy = (WebProxy)existingProxy;
                    }

                    if (existingProxy is CustomUserProxy)
                    {
                        // Only the address is copied from an earlier CustomUserProxy; its
                        // credentials and bypass list are dropped.
                        _webProxy = new WebProxy((((CustomUserProxy)existingProxy)._webProxy).Address);
                    }

                    // 0 - не требуется аутентификация прокси
                    if (_webProxy != null && Properties.Settings.Default.ProxyAuthorization)
                    {
                        _webProxy.UseDefaultCredentials = false;
                        SetCredentials(new NetworkCredential(Login, Password));
                        SystemProxy.Credentials = _webProxy.Credentials;
                    }

                    // The default proxy is the system proxy as it was before any SetProxy, even
                    // when the authentication branch did not run.
                    GlobalProxySelection.Select = SystemProxy;
                    HttpClient.DefaultProxy = SystemProxy;


                    break;
                case 2:
                    // Convert.ToInt32 throws FormatException when the saved port is not a number.
                    _webProxy = new WebProxy(Host, Convert.ToInt32(Port));
                    _webProxy.UseDefaultCredentials = false;
                    // 0 - не требуется аутентификация прокси
                    if (Properties.Settings.Default.ProxyAuthorization)
                    {
                        SetCredentials(new NetworkCredential(Login, Password));
                    }
                    GlobalProxySelection.Select = this;
                    HttpClient.DefaultProxy = this;
                    break;
                default:
                    break;
            }
        }
    }
}
