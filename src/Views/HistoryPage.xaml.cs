/*
 * Code-behind for a history page that asks its view model to refresh every time the page appears.
 */
using System;
using SYSAREN.Mobile.ViewModels.History;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SYSAREN.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : ContentPage
    {
        private HistoryViewModel ViewModel => BindingContext as HistoryViewModel;

        public HistoryPage()
        {
            InitializeComponent();

            Appearing += OnAppearingAsync;
        }

        private async void OnAppearingAsync(object sender, EventArgs e)
        {
            // BindingContext must already hold a HistoryViewModel by now, because otherwise the
            // cast yields null.
            await ViewModel.Refresh();
        }
    }
}
