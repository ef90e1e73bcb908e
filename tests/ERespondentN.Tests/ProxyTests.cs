using System;
using System.Net;
using ERespondentN.Properties;
using ERespondentN.Send;
using Xunit;

namespace ERespondentN.Tests
{
    public class ProxyTests
    {
        private static readonly Uri Destination = new Uri("http://rc.example/ServiceReceive.svc");

        [Fact]
        public void SetProxyFollowsTheProxyMode()
        {
            Settings.Default.ProxyAuthorization = true;
            Settings.Default.ProxyUser = "user";
            Settings.Default.ProxyPass = "pass";
            Settings.Default.ProxyAddress = "proxy.example";
            Settings.Default.ProxyPort = "3128";

            Settings.Default.ProxyMode = 0;
            WebRequest.DefaultWebProxy = new WebProxy("http://old.example:8080");
            new CustomUserProxy().SetProxy();
            Assert.Null(WebRequest.DefaultWebProxy);

            Settings.Default.ProxyMode = 1;
            WebRequest.DefaultWebProxy = new WebProxy("http://system.example:8080");
            new CustomUserProxy().SetProxy();
            var systemProxy = Assert.IsType<CustomUserProxy>(WebRequest.DefaultWebProxy);
            Assert.Equal(new Uri("http://system.example:8080/"), systemProxy.GetProxy(Destination));
            Assert.Equal("user", ((NetworkCredential)systemProxy.Credentials).UserName);

            Settings.Default.ProxyMode = 2;
            Settings.Default.ProxyAuthorization = false;
            new CustomUserProxy().SetProxy();
            var userProxy = Assert.IsType<CustomUserProxy>(WebRequest.DefaultWebProxy);
            Assert.Equal(new Uri("http://proxy.example:3128/"), userProxy.GetProxy(Destination));
            Assert.Null(userProxy.Credentials);
        }
    }
}
