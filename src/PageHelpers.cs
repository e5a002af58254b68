/*
 * Wraps Xamarin.Forms dialogs and navigation on the current application's main page, so view
 * models can show prompts, alerts and pages without handling UI types themselves. View models for
 * pages come from the container held by AppSingleton.Instance and are set as the page's
 * BindingContext. Whether a page gets a fresh or a shared view model therefore follows that type's
 * container registration. Every method goes through Application.Current.MainPage, so it must be
 * set before any call; NavigateToMainPage replaces it.
 */
using System;
using System.Threading.Tasks;
using SYSAREN.Mobile.Helpers;
using SYSAREN.Mobile.ViewModels;
using SYSAREN.Mobile.Views;
using Xamarin.Forms;

namespace SYSAREN.Mobile
{
    class PageHelpers : IPageHelpers
    {
        protected readonly IAppEnvironment _enviro;

        public PageHelpers(IAppEnvironment enviro)
        {
            _enviro = enviro;
        }

        /// <summary>
        /// Returns the text the user entered, as reported by the Xamarin.Forms prompt on the main
        /// page.
        /// </summary>
        public async Task<string> DisplayPromptAsync(string title, string message)
        {
            return await Application.Current.MainPage.DisplayPromptAsync(title, message);
        }

        public async Task DisplayAlertAsync(string title, string message)
        {
            await Application.Current.MainPage.DisplayAlert(title, message, "OK");
        }

        /// <summary>
        /// Builds the page with its parameterless constructor and wraps it in its own
        /// NavigationPage before pushing it; no view model is assigned here.
        /// </summary>
        public async Task NavigateToPageAsync<T>()
            where T: Page, new()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new NavigationPage(new T()));
        }

        public async Task NavigateToPageAsync<TPage, TViewModel>()
            where TPage : Page, new()
            where TViewModel : class
        {
            // Notes:
            // 1. To inject a view model to a View, assign BindingContext
            
            var page = new TPage { BindingContext = AppSingleton.Instance.Container.GetInstance<TViewModel>() };
            // The "NavigationPaneBackground" key must exist in the application resources and hold
            // a Color, or the lookup or the cast fails before anything is pushed.
            var navigationPage = new NavigationPage(page) { BarBackgroundColor = (Color)Application.Current.Resources["NavigationPaneBackground"] };
            await Application.Current.MainPage.Navigation.PushAsync(navigationPage);
        }

        public void NavigateToMainPage()
        {
            var page = new SYSAREN.Mobile.Views.MainPage { BindingContext = AppSingleton.Instance.Container.GetInstance<MainPageViewModel>() };
            // Replacing the root page discards the current navigation stack. The MainPageViewModel
            // singleton is reused, not rebuilt. As at start, a NavigationPage lets pages be pushed.
            Application.Current.MainPage = new NavigationPage(page);
        }

        public async Task PopModal()
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// The view model is resolved before the page exists, so a transient registration gives
        /// each modal a new instance. Returning it lets the caller read results from it or
        /// subscribe to it after the push completes.
        /// </summary>
        public async Task<TViewModel> PushModalAsync<TPage, TViewModel>()
            where TPage: Page, new()
            where TViewModel : class
        {
            var viewModel = AppSingleton.Instance.Container.GetInstance<TViewModel>();
            var page = new TPage() { BindingContext = viewModel };
            var navPage = new NavigationPage(page);
            await Application.Current.MainPage.Navigation.PushModalAsync(navPage);
            return viewModel;
        }

        /// <summary>
        /// Takes a view model the caller already built and skips the container, so the same
        /// instance can be shared with the caller or reused across pushes.
        /// </summary>
        public async Task<TViewModel> PushModalAsync<TPage, TViewModel>(TViewModel viewModal)
            where TPage : Page, new()
            where TViewModel : class
        {
            var page = new TPage() { BindingContext = viewModal };
            var navPage = new NavigationPage(page);
            await Application.Current.MainPage.Navigation.PushModalAsync(navPage);
            return viewModal;
        }

        public struct TaskResult<TResult>
        {
            public TResult Result { get; set; }
            public bool Success { get; set; }
        }
        
        public async Task<TaskResult<TResult>> TryTaskRequiringConnection<TResult>(Task<TResult> task)
        {
            return default;
        }
    }
}
