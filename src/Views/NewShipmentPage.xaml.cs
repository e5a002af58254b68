/*
 * Modal form page that binds its own Shipment to the XAML; Save broadcasts that shipment under
 * "AddShipment" and closes the modal, while Cancel closes it without sending anything.
 */
using System;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SYSAREN.Mobile.ApiContracts;

namespace SYSAREN.Mobile.Views {
    [DesignTimeVisible(false)]
    public partial class NewShipmentPage : ContentPage {
        public Shipment Shipment { get; set; }
        public NewShipmentPage() {
            InitializeComponent();

            Shipment = new Shipment {
                Description = "This is a Shipment description."
            };

            // Bindings resolve through this page's Shipment property, so the default Shipment is
            // created first.
            BindingContext = this;
        }

        async void Save_Clicked(object sender, EventArgs e) {
            // Sent before the modal is popped.
            MessagingCenter.Send(this, "AddShipment", Shipment);
            await Navigation.PopModalAsync();
        }

        async void Cancel_Clicked(object sender, EventArgs e) {
            await Navigation.PopModalAsync();
        }
    }
}
