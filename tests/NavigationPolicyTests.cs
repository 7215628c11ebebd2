using Xunit;

namespace Obbera.Tests;

public class NavigationPolicyTests
{
    [Theory]
    [InlineData(NavigationPolicy.Home)]
    [InlineData("https://PORTAL.Service-Host.EXAMPLE/account")]
    [InlineData("https://portal.service-host.example:443/news?page=2")]
    public void TrustsThePortalOverHttps(string address)=>Assert.True(NavigationPolicy.Trusted(address));

    [Theory]
    [InlineData("http://portal.service-host.example:443/")]
    [InlineData("https://service-host.example/")]
    [InlineData("https://portal.service-host.example.evil.test/")]
    [InlineData("https://portal.service-host.example:8443/")]
    [InlineData("https://user:secret@portal.service-host.example/")]
    [InlineData("portal.service-host.example/account")]
    [InlineData("not an address")]
    public void RefusesAnyOtherAddress(string address)=>Assert.False(NavigationPolicy.Trusted(address));

    [Theory]
    [InlineData("https://example.org/page")]
    [InlineData("http://example.org/")]
    [InlineData("mailto:support@service-host.example")]
    public void SendsWebAndMailLinksToTheSystemBrowser(string address)=>Assert.True(NavigationPolicy.External(address));

    [Theory]
    [InlineData("javascript:alert(1)")]
    [InlineData("file:///C:/Windows/win.ini")]
    [InlineData("not an address")]
    public void KeepsOtherSchemesInside(string address)=>Assert.False(NavigationPolicy.External(address));
}
