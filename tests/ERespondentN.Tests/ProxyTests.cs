/*
 * Sets each proxy mode in the application settings, applies it through CustomUserProxy and reads
 * back the process-wide default proxy and credentials. The settings and default proxies are
 * static, so one run goes through the modes in a fixed order.
 */
using System;
using System.Net;
using System.Net.Http;
using ERespondentN.Properties;
using ERespondentN.Send;
using Xunit;

namespace ERespondentN.Tests
{
    public class ProxyTests
    {
        /// <summary>
        /// It is only passed to GetProxy and IsBypassed and is never contacted.
        /// </summary>
        private static readonly Uri Destination = new Uri("http://rc.example/ServiceReceive.svc");

        /// <summary>
        /// Checks HttpClient.DefaultProxy, which the WCF client sends through. The system proxy is
        /// stood in for by a proxy set before CustomUserProxy is first used in this process.
        /// </summary>
        [Fact]
        public void SetProxyFollowsTheProxyMode()
        {
            HttpClient.DefaultProxy = new WebProxy("http://system.example:8080");
            Settings.Default.ProxyUser = "user";
            Settings.Default.ProxyPass = "pass";
            Settings.Default.ProxyAddress = "proxy.example";
            Settings.Default.ProxyPort = "3128";

            // Mode 2 builds the proxy from the stored address and port and leaves out credentials
            // while authorization is off.
            Settings.Default.ProxyMode = 2;
            Settings.Default.ProxyAuthorization = false;
            new CustomUserProxy().SetProxy();
            Assert.Equal(new Uri("http://proxy.example:3128/"), HttpClient.DefaultProxy.GetProxy(Destination));
            Assert.Null(HttpClient.DefaultProxy.Credentials);

            // Mode 1 goes back to the system proxy and still attaches the stored user and
            // password, because authorization is on.
            Settings.Default.ProxyMode = 1;
            Settings.Default.ProxyAuthorization = true;
            new CustomUserProxy().SetProxy();
            Assert.Equal(new Uri("http://system.example:8080/"), HttpClient.DefaultProxy.GetProxy(Destination));
            // The older WebRequest default must point the same way as HttpClient's.
            Assert.Equal(new Uri("http://system.example:8080/"), WebRequest.DefaultWebProxy.GetProxy(Destination));
            var credentials = (NetworkCredential)HttpClient.DefaultProxy.Credentials;
            Assert.Equal(("user", "pass"), (credentials.UserName, credentials.Password));

            // Mode 0 sends straight to the destination, which shows up as the address being
            // bypassed.
            Settings.Default.ProxyMode = 0;
            new CustomUserProxy().SetProxy();
            Assert.True(HttpClient.DefaultProxy.IsBypassed(Destination));
        }
    }
}
