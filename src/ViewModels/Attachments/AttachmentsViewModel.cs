/*
 * Shows a driver's profile attachments as a bindable list and opens the details modal to add or
 * edit one. LoadProfileAttachments has to run first: it stores the driver id and refills the list
 * from the service, and until then inserted attachments are ignored. The details view model
 * reports back through MessagingCenter messages that the constructor subscribes to. The insert
 * handler adds a list item before the upload starts.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using SYSAREN.Mobile.ApiContracts;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.Helpers;
using SYSAREN.Mobile.Models;
using SYSAREN.Mobile.Services;
using SYSAREN.Mobile.Views;
using Xamarin.Forms;
using AttachmentsListItem = SYSAREN.Mobile.Models.AttachmentsListItem;

namespace SYSAREN.Mobile.ViewModels.Attachments
{
    internal class AttachmentsViewModel : BaseViewModel
    {
        #region fields

        /// <summary>
        /// Created on the first read of Attachments and then kept, so the bound page always sees
        /// the same collection; Clear and Add change it in place.
        /// </summary>
        private ObservableCollection<AttachmentsListItem> _attachments;
        private AttachmentsListItem _selectedAttachment;
        /// <summary>
        /// Null until LoadProfileAttachments runs; AttachmentInserted returns early while it is
        /// null.
        /// </summary>
        private int? _driverId;
        private readonly IPageHelpers _pageHelpers;
        private readonly IAttachmentsService _service;
        #endregion fields

        #region properties

        public ObservableCollection<AttachmentsListItem> Attachments => _attachments ?? (_attachments = LoadAttachments());

        public AttachmentsListItem SelectedAttachment
        {
            get => _selectedAttachment;
            set => SetProperty(ref _selectedAttachment, value);
        }
        #endregion properties

        private ObservableCollection<AttachmentsListItem> LoadAttachments()
        {
            return new ObservableCollection<AttachmentsListItem>();
        }

        /// <summary>
        /// Opens the details modal first, then copies the selected item's id, notes and visibility
        /// into the returned view model; with nothing selected, the modal opens with its own
        /// defaults, as in the add flow.
        /// </summary>
        public async Task EditSelected()
        {
            var viewModel = await _pageHelpers.PushModalAsync<AttachmentDetailsPage, AttachmentDetailsViewModel>();
            if (_selectedAttachment != null)
            {
                viewModel.AttachmentId = _selectedAttachment.Id;
                viewModel.Notes = _selectedAttachment.Notes;
                viewModel.IsPublic = _selectedAttachment.IsPublic;
            }
        }

        public ICommand AddAttachmentCommand { get; }
        public ICommand BackCommand { get; }

        public AttachmentsViewModel(IPageHelpers pageHelpers, IAttachmentsService service)
        {
            _pageHelpers = pageHelpers ?? throw new ArgumentNullException(nameof(pageHelpers));
            _service = service ?? throw new ArgumentNullException(nameof(service));

            Title = "Attachments";
            AddAttachmentCommand = new Command(AddAttachment);
            BackCommand = new Command(async () => await _pageHelpers.PopModal());

            // Passing this as the subscriber means these handlers run only for messages that an
            // AttachmentDetailsViewModel sends under these keys.
            MessagingCenter.Subscribe<AttachmentDetailsViewModel>(this, Messages.AttachmentInserted, AttachmentInserted);
            MessagingCenter.Subscribe<AttachmentDetailsViewModel>(this, Messages.AttachmentUpdated, AttachmentUpdated);
        }

        /// <summary>
        /// The list item is added before the upload and carries no Id or image; if AddAsync throws,
        /// the item is taken out of the list again and the error is shown.
        /// </summary>
        private async void AttachmentInserted(AttachmentDetailsViewModel vm)
        {
            // With no loaded driver there is no id to upload under, so the message is dropped and
            // no item appears.
            if (_driverId == null) return;
            var item = new AttachmentsListItem
            {
                IsPublic = vm.IsPublic,
                Notes = vm.Notes
            };
            Attachments.Add(item);

            try
            {
                // GetImageBytes is awaited inside the try, so a failure while reading the image
                // also removes the item and shows the alert.
                await _service.AddAsync(_driverId.Value,
                    await vm.GetImageBytes(),
                    vm.Notes,
                    vm.IsPublic,
                    vm.AttachmentTypeVar.Id);
            }
            catch (Exception e)
            {
                Attachments.Remove(item);
                await _pageHelpers.DisplayAlertAsync("Error", e.Message);
            }
        }

        private async void AttachmentUpdated(AttachmentDetailsViewModel vm)
        {
            var item = new AttachmentsListItem
            {
                Id = vm.AttachmentId.Value,
                IsPublic = vm.IsPublic,
                Notes = vm.Notes
            };
        }

        private async void AddAttachment()
        {
            await _pageHelpers.PushModalAsync<AttachmentDetailsPage, AttachmentDetailsViewModel>();
        }

        public async Task LoadProfileAttachments(int driverId)
        {
            // A call that arrives while a load is running returns at once, and its driver id is
            // not stored.
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                _driverId = driverId;
                // The list is cleared before the fetch, so if the fetch fails the list stays empty
                // rather than showing the previous driver's items.
                Attachments.Clear();
                foreach (var item in await _service.GetProfileAttachmentsAsync(driverId))
                {
                    // FileDescription maps to Notes and ShipmentId maps to DeliveryId.
                    Attachments.Add(new AttachmentsListItem
                    {
                        Id = item.Id,
                        DeliveryId = item.ShipmentId,
                        DriverId = item.DriverId,
                        Notes = item.FileDescription,
                        IsPublic = item.IsPublic
                    });
                }
            }
            catch (ApiException e)
            {
                // API failures open the network-unavailable modal; any other exception is only
                // reported, tagged "AttachmentsViewModel-LoadProfileAttachments".
                await _pageHelpers.PushModalAsync<NetworkIsUnavailableView, NetworkIsUnavailableViewModel>();
            }
            catch (Exception e)
            {
                CrashHelper.TrackError(e, $"{nameof(AttachmentsViewModel)}-{nameof(LoadProfileAttachments)}", this);
            }
            finally
            {
                // This is reset in finally so that a failed load does not block later calls.
                IsBusy = false;
            }
        }
    }
}
