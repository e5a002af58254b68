/*
 * Tabbed main page that, on its first appearance only, applies the bearer token to the container's
 * shared HttpClient, then checks the auth token and the user account in that order. If either
 * check fails, it pushes the login options page modally and stops. Only when both checks pass does
 * it broadcast the login-success message through MessagingCenter.
 */
using Microsoft.WindowsAzure.Storage.Queue.Protocol;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.Helpers;
using SYSAREN.Mobile.ViewModels;
using SYSAREN.Mobile.Views.Login;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace SYSAREN.Mobile.Views
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Set on the first appearance so that later Appearing events skip the login checks.
        /// </summary>
        bool _wasLoadedBefore;
        MainPageViewModel ViewModel => BindingContext as MainPageViewModel;

        public MainPage()
        {
            InitializeComponent();

            // Android-only setting that places the tab bar at the bottom of the screen.
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);

            // Runs on every appearance; the flag in MainPage_Appearing limits the work to the
            // first one.
            Appearing += async (s, e) => await MainPage_Appearing(s, e);
        }

        async Task MainPage_Appearing(object sender, EventArgs e)
        {
            // The flag is set before any await, so an Appearing event raised while the checks are
            // still running also returns here.
            if (_wasLoadedBefore)
                return;
            else
                _wasLoadedBefore = true;

            // Make sure we're logged in with the correct stuff
            IAppEnvironment appEnvironment = AppSingleton.Instance.Container.GetInstance<IAppEnvironment>();
            IPageHelpers pageHelpers = AppSingleton.Instance.Container.GetInstance<IPageHelpers>();
            HttpClient _client = AppSingleton.Instance.Container.GetInstance<HttpClient>();

            // Awaited before the validity checks, so the shared client has the token applied
            // first.
            await appEnvironment.VerifyClientBearerTokenSetAsync(_client);

            if (await appEnvironment.IsAuthTokenValidAsync() == false)
            {
                // Display LoginView
                await pageHelpers.PushModalAsync<LoginOptionsPage, LoginViewModel>();
                return;
            }

            // Reached only when the auth token is valid; an invalid account also leads to the
            // login page.
            if (await appEnvironment.IsUserAccountValidAsync() == false)
            {
                // Display LoginView
                await pageHelpers.PushModalAsync<LoginOptionsPage, LoginViewModel>();
                // Either failure path returns before the send, so no login-success message goes
                // out after a failed check.
                return;
            }

            // Send all that good stuff
            MessagingCenter.Send<MainPage>(this, Messages.UserLoginSuccess);
        }
    }
}
