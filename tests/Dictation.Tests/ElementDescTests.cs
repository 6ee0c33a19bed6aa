/*
 * Checks the destination type AutomationUtils.describe gives for a framework, an executable and a
 * URL, comparing the enum's name. For example, an msedge page with an https URL gives
 * BrowserHttps, a Chrome framework inside slack gives EmbeddedBrowser, and WPF in devenv gives
 * Win32.
 */
using Xunit;

namespace Dictation.Tests
{
    public class ElementDescTests
    {
        [Theory]
        [InlineData("Chrome", "chrome", "http://example.com/", "BrowserHttp")]
        [InlineData("Chrome", "msedge", "https://example.com/", "BrowserHttps")]
        [InlineData("Gecko", "firefox", "about:blank", "BrowserOther")]
        [InlineData("Gecko", "firefox", null, "BrowserOther")]
        [InlineData("Win32", "WINWORD", null, "MsOffice")]
        [InlineData("Win32", "soffice.bin", null, "OpenOffice")]
        [InlineData("Chrome", "slack", null, "EmbeddedBrowser")]
        [InlineData("WPF", "devenv", null, "Win32")]
        public void describeTellsTheDestinationType(string framework, string exe, string url, string expected)
        {
            Assert.Equal(expected, AutomationUtils.describe(framework, exe, url).type.ToString());
        }
    }
}
