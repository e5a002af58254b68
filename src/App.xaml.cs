/*
 * Sets up the app on start: enables App Center analytics and crash reporting, then shows the main
 * page bound to a view model resolved from the shared container. Sleep and resume do nothing.
 */
using SYSAREN.Mobile.Services;
using SYSAREN.Mobile.Views;
using SYSAREN.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace SYSAREN.Mobile
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        protected override void OnStart()
        {
            var test = AppSingleton.Instance.Container;
            AppCenter.Start("ios={ios-app-secret};" +
                  "android={android-app-secret}",
                  typeof(Analytics), typeof(Crashes));

            // Crash reports are sent without asking the user for confirmation.
            Crashes.NotifyUserConfirmation(UserConfirmation.AlwaysSend);

            var mainPage = new MainPage();
            mainPage.BindingContext = AppSingleton.Instance.Container.GetInstance<MainPageViewModel>();
            // The NavigationPage gives the main page a navigation stack that later pages can be
            // pushed onto.
            MainPage = new NavigationPage(mainPage);

        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
