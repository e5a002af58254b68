/*
 * Backs the About tab. Three commands open fixed web pages through Xamarin.Essentials Launcher,
 * and the logout command signs the account out through the app environment, then rebuilds the main
 * page.
 */
using System;
using System.Windows.Input;
using SYSAREN.Mobile.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SYSAREN.Mobile.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel(IAppEnvironment appEnvironment, IPageHelpers pageHelpers)
        {
            Title = "About";
            // The Launcher tasks are not awaited, so each command returns at once.
            OpenWebCommand = new Command(() => Launcher.OpenAsync(new Uri("https://product.example")));
            OpenTermsOfServiceCommand = new Command(() => Launcher.OpenAsync(new Uri("https://legal.example/terms-of-use")));
            OpenPrivacyPolicyCommand = new Command(() => Launcher.OpenAsync(new Uri("https://legal.example/privacy-policy")));
            // Logging out before replacing the root page drops the whole navigation stack, so the
            // pages opened before logout can't be reached with back.
            LogoutCommand = new Command(() => { appEnvironment.LogoutAccount(); pageHelpers.NavigateToMainPage(); });
        }

        public ICommand OpenWebCommand { get; }
        public ICommand LogoutCommand { get; }
        public ICommand OpenTermsOfServiceCommand { get; }
        public ICommand OpenPrivacyPolicyCommand { get; }
    }
}
