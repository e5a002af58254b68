/*
 * Drives an attachments panel inside the profile page or a shipment page. SetAttachmentList fills
 * each row's AttachmentType from AttachmentTypes, so the types must already be set, for a shipment
 * by LoadAttachmentTypesForShipmentAsync, or the rows keep a null type. Opening a row, or a new
 * attachment, pushes AttachmentDetailsPage and passes the same parent page and types on. Deleting
 * sends the checked ids to the service and then announces AttachmentDeleted.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SYSAREN.Mobile.ApiContracts;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.Services;
using SYSAREN.Mobile.Views;
using Xamarin.Forms;

namespace SYSAREN.Mobile.ViewModels.Attachments
{
    /// <summary>
    /// The attachments panel of the profile or of a shipment (ParentPage): lists them, opens one for
    /// editing or a new one, and deletes the checked ones.
    /// </summary>
    public class AttachmentsComponentViewModel : BaseViewModel
    {
        private readonly IPageHelpers _pageHelpers;
        private readonly IAttachmentsService _attachmentsService;
        private readonly IAppLookupLists _lookupLists;
        private ObservableCollection<Attachment> _attachmentList;

        public AppPages ParentPage { get; set; }
        /// <summary>
        /// A plain property without change notification; it is read when rows are resolved and when
        /// the details open.
        /// </summary>
        public ICollection<AttachmentType> AttachmentTypes { get; set; }

        public ObservableCollection<Attachment> AttachmentList
        {
            get => _attachmentList;
            set => SetProperty(ref _attachmentList, value);
        }

        public ICommand NewAttachmentCommand { get; }
        public ICommand OpenAttachmentDetailsCommand { get; }
        public ICommand DeleteAttachmentsCommand { get; }

        public AttachmentsComponentViewModel(IPageHelpers pageHelpers, IAttachmentsService attachmentsService, IAppLookupLists lookupLists)
        {
            _pageHelpers = pageHelpers;
            _attachmentsService = attachmentsService;
            _lookupLists = lookupLists;

            NewAttachmentCommand = new Command(async () => await OpenAttachmentDetailsAsync(null));
            OpenAttachmentDetailsCommand = new Command<Attachment>(async attachment => await OpenAttachmentDetailsAsync(attachment));
            DeleteAttachmentsCommand = new Command(async () =>
            {
                // Only rows with a ticked check box count; a null list gives null, and the command
                // then does nothing.
                var selected = AttachmentList?.Where(rec => rec.IsSelected).Select(rec => rec.Id).ToList();
                if (selected == null || selected.Count == 0)
                    return;
                try
                {
                    // Any exception from the service is shown as an alert and ends the command
                    // there, so no message is sent.
                    await _attachmentsService.DeleteAsync(selected);
                }
                catch (System.Exception e)
                {
                    await _pageHelpers.DisplayAlertAsync("Error", e.Message);
                    return;
                }
                // The deleted rows stay in AttachmentList; this view model does not remove them.
                MessagingCenter.Send(this, Messages.AttachmentDeleted);
            });
        }

        async Task OpenAttachmentDetailsAsync(Attachment attachment)
        {
            // The details are filled in after the push, and the bindable ones use SetProperty, so
            // the open page updates.
            var viewModel = await _pageHelpers.PushModalAsync<AttachmentDetailsPage, AttachmentDetailsViewModel>();
            viewModel.ParentPage = ParentPage;
            viewModel.AttachmentTypes = AttachmentTypes;
            if (attachment != null)
            {
                viewModel.AttachmentId = attachment.Id;
                viewModel.Notes = attachment.FileDescription;
                viewModel.IsPublic = attachment.IsPublic;
                // Looked up by id in this panel's list; a missing id or a null list leaves
                // AttachmentTypeVar null.
                viewModel.AttachmentTypeVar = AttachmentTypes?.FirstOrDefault(rec => rec.Id == attachment.AttachmentTypeId);
            }
        }

        /// <summary>
        /// Example: a row with AttachmentTypeId 3 gets the type whose Id is 3, or null when
        /// AttachmentTypes is null or lacks that id. Rows are changed in place, and the same
        /// collection becomes AttachmentList.
        /// </summary>
        public void SetAttachmentList(ObservableCollection<Attachment> attachments)
        {
            foreach (var attachment in attachments)
                attachment.AttachmentType = AttachmentTypes?.FirstOrDefault(rec => rec.Id == attachment.AttachmentTypeId);
            AttachmentList = attachments;
        }

        /// <summary>
        /// Only shipment types have a loader here; a profile panel's AttachmentTypes has to be set
        /// from outside.
        /// </summary>
        public async Task LoadAttachmentTypesForShipmentAsync()
        {
            AttachmentTypes = await _lookupLists.GetAttachmentTypeOptionsForShipmentAsync();
        }
    }
}
