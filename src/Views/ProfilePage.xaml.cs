/*
 * Builds the profile screen: the page model comes from the app container and is the binding
 * context, while a separate attachments view model, given the page's attachment types and the
 * Profile parent page, is bound to the attachments component and also stored on the page model.
 * Each time the page appears, the profile reloads.
 */
using System;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.ViewModels.Attachments;
using SYSAREN.Mobile.ViewModels.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SYSAREN.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        ProfilePageModel ViewModel { get; set; }
        public ProfilePage()
        {
            InitializeComponent();

            ViewModel = AppSingleton.Instance.Container.GetInstance<ProfilePageModel>();
            BindingContext = ViewModel;
            ViewModel.LoadProfileAsync();

            var attachmentsViewModel = AppSingleton.Instance.Container.GetInstance<AttachmentsComponentViewModel>();
            attachmentsViewModel.AttachmentTypes = ViewModel.AttachmentTypes;
            attachmentsViewModel.ParentPage = AppPages.Profile;
            ViewModel.AttachmentsComponentViewModel = attachmentsViewModel;
            attachmentsComponent.BindingContext = attachmentsViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ViewModel.LoadProfileAsync();
            // After the reload, a non-empty handle locks the entry. Nothing here sets IsReadOnly
            // back to false.
            if (!string.IsNullOrEmpty(ViewModel.Handle))
            {
                Handle.IsReadOnly = true;
            }
        }
    }
}
