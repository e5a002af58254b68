using Xunit;

namespace SYSAREN.Mobile.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsOnTheLoginOptionsAndOpensTheWebsite()
        {
            var screen = TestApp.StartSignedOut();

            Assert.Contains("Log in with Facebook", screen);
            Assert.Contains("Log in with BelteVex Account", screen);
            var opened = TestApp.ConsoleOutput(() => TestApp.Tap("Visit the BelteVex Website"));
            Assert.Contains($"Opened in browser: {AppSingleton.Configuration.AppWebUrl}", opened);
        }
    }
}
