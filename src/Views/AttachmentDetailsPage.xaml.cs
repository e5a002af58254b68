/*
 * Code-behind for a Xamarin.Forms page that gets its attachment view model from the app-wide
 * container and makes it the binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SYSAREN.Mobile.ViewModels.Attachments;

namespace SYSAREN.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentDetailsPage : ContentPage
    {
        AttachmentDetailsViewModel ViewModel { get; set; }

        public AttachmentDetailsPage()
        {
            ViewModel = AppSingleton.Instance.Container.GetInstance<AttachmentDetailsViewModel>();
            // This is set before InitializeComponent, so bindings created from the XAML already
            // see this view model.
            BindingContext = ViewModel;

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
