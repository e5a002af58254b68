/*
 * Page code-behind that passes an attachment selection on to the bound view model's EditSelected.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace SYSAREN.Mobile.Views
{
    [DesignTimeVisible(false)]
    public partial class AttachmentsPage : ContentPage
    {
        /// <summary>
        /// Null if BindingContext is unset or of another type, in which case the selection handler
        /// does nothing.
        /// </summary>
        ViewModels.Attachments.AttachmentsViewModel ViewModel => BindingContext as ViewModels.Attachments.AttachmentsViewModel;
        public AttachmentsPage()
        {
            InitializeComponent();
        }

        private async void OnAttachmentSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (ViewModel != null)
            {
                await ViewModel.EditSelected();
            }
        }
    }
}
