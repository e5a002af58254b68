/*
 * Tests sign-in through each login option and the app's restart behaviour. They check which
 * account ends up in secure storage, and when a stored account is accepted or sends the app back
 * to the login options.
 */
using System.Linq;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.Persistence;
using Xamarin.Forms;
using Xunit;

namespace SYSAREN.Mobile.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Reads the account the app saved in secure storage, blocking on the async call; null
        /// means nothing was saved.
        /// </summary>
        static Models.User StoredAccount() =>
            AppSingleton.Instance.Container.GetInstance<ISecureStorageAccountStore>().GetAccountAsync().Result;

        /// <summary>
        /// Each visible login option must store an account with the matching provider.
        /// </summary>
        [Theory]
        [InlineData("Log in with Google", AuthProvider.Google)]
        [InlineData("Log in with Facebook", AuthProvider.Facebook)]
        [InlineData("Log in with BelteVex Account", AuthProvider.SysarenAccount)]
        public void SignsInAndShowsTheTabs(string option, AuthProvider provider)
        {
            TestApp.StartSignedOut();

            TestApp.Tap(option);

            // The account email only appears once the signed-in Profile tab is shown.
            var screen = TestApp.WaitFor(TestApp.Store.AccountEmail);
            Assert.Contains("tabs: [1] *Profile* | [2] Shipments | [3] History | [4] About", screen);
            Assert.DoesNotContain("Log in with", screen);
            var account = StoredAccount();
            Assert.Equal(provider, account.AuthProvider);
            Assert.Equal(TestApp.Store.AccountEmail, account.Email);
            Assert.Contains(account.Claims, claim => claim.Type == "sub");
        }

        [Theory]
        [InlineData("Log in with Google")]
        [InlineData("Log in with Facebook")]
        public void AWebLoginWithoutAnEmailFails(string option)
        {
            // The store is shared by every test in the process, so the original driver is restored
            // in the finally block.
            var driver = TestApp.Store.Driver;
            TestApp.Store.Driver = driver with { Email = null };
            try
            {
                TestApp.StartSignedOut();

                TestApp.Tap(option);

                Assert.Contains("*** alert: Login failed ***", TestApp.WaitFor("Login failed"));
                // Dismissing the alert returns to the login options without saving an account.
                Assert.Contains("Log in with Google", TestApp.Do("ok"));
                Assert.Null(StoredAccount());
            }
            finally
            {
                TestApp.Store.Driver = driver;
            }
        }

        [Fact]
        public void StartsOnTheTabsWithAStoredAccountUntilTheServerForgetsIt()
        {
            TestApp.StartSignedIn();

            // A fresh App with the stored account goes straight to the tabs.
            TestApp.Platform.Start(() => new App());
            Assert.Contains("*Profile*", TestApp.WaitFor(TestApp.Store.AccountEmail));

            // Once the server forgets the tokens, the same stored account no longer works, and a
            // restart falls back to the login options.
            TestApp.Store.ForgetTokens();
            TestApp.Platform.Start(() => new App());
            Assert.Contains("Log in with Google", TestApp.WaitFor("Log in with"));
        }

        [Fact]
        public void AnExpiredBelteVexTokenAsksToSignInAgain()
        {
            TestApp.StartSignedOut();
            TestApp.Tap("Log in with BelteVex Account");
            TestApp.WaitFor("tabs: [1]");
            var account = StoredAccount();
            // Back-dates the token expiry by one minute and saves it, so the next start sees an
            // expired token.
            account.AccessTokenExpiration = System.DateTimeOffset.Now.AddMinutes(-1);
            AppSingleton.Instance.Container.GetInstance<ISecureStorageAccountStore>().SaveAccountAsync(account).Wait();

            TestApp.Platform.Start(() => new App());

            Assert.Contains("Log in with Google", TestApp.WaitFor("Log in with"));
        }
    }
}
