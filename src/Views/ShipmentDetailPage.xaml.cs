/*
 * Code-behind for the shipment detail page. Each time the page appears, it takes its binding
 * context as the shipment view model, gets an attachments view model from the app container, binds
 * that to the attachments component, and then loads attachment types before loading the shipment.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.ViewModels.Attachments;
using SYSAREN.Mobile.ViewModels.Shipments;

namespace SYSAREN.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShipmentDetailPage : ContentPage
    {
        /// <summary>
        /// Reassigned from BindingContext on every appearance.
        /// </summary>
        private ShipmentDetailViewModel ViewModel { get; set; }
        public ShipmentDetailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Being async void, exceptions from the awaited loads are not returned to any caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // BindingContext must already hold a ShipmentDetailViewModel, or this cast throws.
            ViewModel = (ShipmentDetailViewModel)BindingContext;

            // Create an instance of AttachmentsComponentViewModel and pass it to ShipmentDetailViewModel
            AttachmentsComponentViewModel attachmentsComponentViewModel = AppSingleton.Instance.Container.GetInstance<AttachmentsComponentViewModel>();
            attachmentsComponentViewModel.ParentPage = AppPages.Shipment;
            ViewModel.AttachmentsComponentViewModel = attachmentsComponentViewModel;

            // Set binding for Attachments Component
            attachmentsComponent.BindingContext = attachmentsComponentViewModel;

            // Load Shipment Attachment Types
            await attachmentsComponentViewModel.LoadAttachmentTypesForShipmentAsync();

            // Load Shipment
            await ViewModel.LoadShipmentAsync();
        }

    }
}
