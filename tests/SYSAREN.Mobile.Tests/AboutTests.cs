/*
 * Drives the About tab of the signed-in app. Terms of Use is checked through the line the Browser
 * stub prints. Log out is checked through the login page, the emptied account store, the
 * HttpClient's cleared Authorization header, and a fresh App start that again lands on the login
 * page.
 */
using System.Net.Http;
using SYSAREN.Mobile.Persistence;
using Xunit;

namespace SYSAREN.Mobile.Tests
{
    public class AboutTests
    {
        [Fact]
        public void OpensTheTermsOfUse()
        {
            TestApp.StartSignedIn("About");

            var opened = TestApp.ConsoleOutput(() => TestApp.Tap("Terms of Use"));

            Assert.Contains("Opened in browser: https://legal.example/terms-of-use", opened);
        }

        [Fact]
        public void LogsOutToTheLoginPage()
        {
            TestApp.StartSignedIn("About");
            var container = AppSingleton.Instance.Container;
            Assert.NotNull(container.GetInstance<HttpClient>().DefaultRequestHeaders.Authorization);

            TestApp.Tap("Log out");

            Assert.Contains("Log in with Google", TestApp.WaitFor("Log in with Google"));
            Assert.Null(container.GetInstance<ISecureStorageAccountStore>().GetAccountAsync().Result);
            Assert.Null(container.GetInstance<HttpClient>().DefaultRequestHeaders.Authorization);
            // With no stored account left, a new App has to open on the login page rather than the
            // signed-in tabs.
            TestApp.Platform.Start(() => new App());
            Assert.Contains("Log in with Google", TestApp.WaitFor("Log in with"));
        }
    }
}
