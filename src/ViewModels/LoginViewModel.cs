/*
 * Starts sign-in with one of three authentication services and reacts to their outcome events.
 * Each login command stores its service in _requested for as long as RequestAuthenticationAsync
 * runs. The success and failure handlers are subscribed on all three services, but they act only
 * when the event's sender is that stored service. Success navigates to the main page, and failure
 * shows the reason in an alert.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using SYSAREN.Mobile.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SYSAREN.Mobile.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly IPageHelpers _pageHelpers;
        // The sign-in this instance started; the services are shared, so other instances ignore its events.
        private IAuthenticationService _requested;

        public ICommand LoginGoogleCommand { get; }
        public ICommand LoginFacebookCommand { get; }
        public ICommand LoginSysarenCommand { get; }
        public ICommand VisitWebCommand { get; }

        public LoginViewModel(
            IOAuthServiceGoogle google,
            IAuthenticationServiceFacebook facebook,
            IAuthenticationServiceSysaren sysaren,
            IPageHelpers pageHelpers)
        {
            _pageHelpers = pageHelpers;

            LoginGoogleCommand = new Command(async () => await LoginAsync(google));
            LoginFacebookCommand = new Command(async () => await LoginAsync(facebook));
            LoginSysarenCommand = new Command(async () => await LoginAsync(sysaren));
            VisitWebCommand = new Command(async () => await Launcher.OpenAsync(new Uri(AppSingleton.Configuration.AppWebUrl)));

            foreach (var service in new IAuthenticationService[] { google, facebook, sysaren })
            {
                service.AuthSucceeded += AuthSucceeded;
                service.AuthFailed += AuthFailed;
            }
        }

        async Task LoginAsync(IAuthenticationService service)
        {
            _requested = service;
            try
            {
                await service.RequestAuthenticationAsync();
            }
            finally
            {
                // Clearing _requested in finally means any event raised after
                // RequestAuthenticationAsync returns or throws is ignored. A service therefore has
                // to raise its outcome event before its task completes.
                _requested = null;
            }
        }

        void AuthSucceeded(object sender, EventArgs e)
        {
            // This is a reference comparison, so a service has to pass itself as the sender for
            // its event to be handled.
            if (sender == _requested)
                _pageHelpers.NavigateToMainPage();
        }

        async void AuthFailed(object sender, string reason)
        {
            if (sender == _requested)
                await _pageHelpers.DisplayAlertAsync("Login failed", reason);
        }
    }
}
