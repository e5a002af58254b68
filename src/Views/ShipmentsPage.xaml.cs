/*
 * Resolves the shipments view model from the app container, makes it the page's binding context,
 * and reloads shipments each time the page appears.
 */
using System;
using System.ComponentModel;
using SYSAREN.Mobile.ViewModels.Shipments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SYSAREN.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class ShipmentsPage : ContentPage
    {
        private ShipmentsViewModel ViewModel { get; set; }
        public ShipmentsPage()
        {
            this.ViewModel = AppSingleton.Instance.Container.GetInstance<ShipmentsViewModel>();
            // Set before InitializeComponent, so elements built from the XAML inherit this context
            // as they are created.
            this.BindingContext = ViewModel;
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including returning to this page, so the list is fetched
            // again each time.
            await this.ViewModel.LoadShipmentsAsync();
        }

    }
}
