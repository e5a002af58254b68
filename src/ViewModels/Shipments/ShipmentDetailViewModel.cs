/*
 * Backs a modal screen for viewing, creating and editing one shipment. Open takes a list item and
 * either loads the shipment through LoadShipmentAsync, or, for a new one, loads only the status
 * list and preselects its first entry. LoadShipmentAsync refreshes the statuses and then the
 * fields, attachments and notes from the API. Commands fill Origin or Destination from the device
 * location by reverse geocoding, add and delete notes, share a web link and save; each note change
 * and each saved insert reloads the whole shipment. Attachment edits arrive through
 * MessagingCenter from other view models and go to the attachments service before another reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SYSAREN.Mobile.ApiContracts;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.Helpers;
using SYSAREN.Mobile.Services;
using SYSAREN.Mobile.ViewModels.Attachments;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SYSAREN.Mobile.ViewModels.Shipments
{
    /// <summary>
    /// Each property setter raises its change notification on every assignment, even when the value
    /// is unchanged, so bound views refresh on each reload.
    /// </summary>
    class ShipmentDetailViewModel : BaseViewModel
    {
        readonly IPageHelpers _pageHelpers;
        readonly IAppLookupLists _lookupLists;
        readonly IShipmentsApiClient _shipmentApiClient;
        readonly IAttachmentsService _attachmentsService;
        readonly IGeocodingApiClient _geocodingApiClient;

        /// <summary>
        /// Replaced by a new collection on each load and handed to AttachmentsComponentViewModel,
        /// so the component and this view model share one instance.
        /// </summary>
        ObservableCollection<Attachment> _attachmentList;
        ObservableCollection<SYSAREN.Models.ShipmentNote> _shipmentNotes;
        ObservableCollection<ShipmentStatus> _shipmentStatuses;
        ShipmentStatus _shipmentStatus;

        /// <summary>
        /// Zero means an unsaved shipment. Open sets it from the list item and a successful insert
        /// replaces it with the server's Id. The attachment handlers read this field directly, not
        /// the Id property.
        /// </summary>
        private int _id;
        private string _description;
        private string _state;
        private bool _isCompleted;
        private string _destination;
        private string _origin;

        /// <summary>
        /// IsNotNew and IsNew are kept as opposites only by Open and LoadShipmentAsync; setting one
        /// alone does not update the other.
        /// </summary>
        private bool _isNotNew;
        public bool IsNotNew
        {
            get { return _isNotNew; }
            set
            {
                _isNotNew = value;
                OnPropertyChanged("IsNotNew");
            }
        }
        private bool _isNew;
        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                _isNew = value;
                OnPropertyChanged("IsNew");
            }
        }

        /// <summary>
        /// Assigned from outside; while it is null, loads skip pushing the attachment list to it.
        /// </summary>
        public AttachmentsComponentViewModel AttachmentsComponentViewModel { get; set; }

        public ObservableCollection<Attachment> AttachmentList
        {
            get => _attachmentList;
            private set
            {
                _attachmentList = value;
                OnPropertyChanged("AttachmentList");
            }
        }

        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }
        public ShipmentStatus ShipmentStatus
        {
            get => _shipmentStatus;
            set
            {
                _shipmentStatus = value;
                OnPropertyChanged("ShipmentStatus");
            }
        }
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }
        public bool IsCompleted
        {
            get { return _isCompleted; }
            set
            {
                _isCompleted = value;
                OnPropertyChanged("IsCompleted");
            }
        }
        public ObservableCollection<SYSAREN.Models.ShipmentNote> ShipmentNotes
        {
            get { return _shipmentNotes; }
            set
            {
                _shipmentNotes = value;
                OnPropertyChanged("ShipmentNotes");
            }
        }

        public ObservableCollection<ShipmentStatus> ShipmentStatuses
        {
            get => _shipmentStatuses;
            set
            {
                _shipmentStatuses = value;
                OnPropertyChanged("ShipmentStatuses");
            }
        }

        public string Origin
        {
            get => _origin;
            set
            {
                _origin = value;
                OnPropertyChanged("Origin");
            }
        }
        public string Destination
        {
            get => _destination;
            set
            {
                _destination = value;
                OnPropertyChanged("Destination");
            }
        }

        public ICommand AddShipmentNote { get; }
        public ICommand DeleteShipmentNote { get; set; }
        public ICommand AddAttachmentCommand { get; set; }
        public ICommand DeleteAttachmentsCommand { get; set; }

        public ICommand ToggleEndorsementCommand { get; }

        public ICommand BackCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand CopyLinkCommand { get; set; }
        public ICommand OpenLinkCommand { get; set; }

        public ICommand PickOriginAddressCommand { get; set; }
        public ICommand PickDestinationAddressCommand { get; set; }

        public ShipmentDetailViewModel(IPageHelpers pageHelpers, IAppLookupLists lookupLists, IShipmentsApiClient shipmentApiClient, IAttachmentsService attachmentsService, IGeocodingApiClient geocodingApiClient)
        {
            _pageHelpers = pageHelpers;
            _lookupLists = lookupLists;
            _shipmentApiClient = shipmentApiClient;
            _attachmentsService = attachmentsService;
            _geocodingApiClient = geocodingApiClient;

            PickOriginAddressCommand = new Command(async () =>
            {
                try
                {
                    // Asks for the best fix with a 10-second timeout. If that yields null, the
                    // last cached location is used; with neither, the command ends and Origin is
                    // unchanged.
                    var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                    var cts = new System.Threading.CancellationTokenSource();
                    var location = await Geolocation.GetLocationAsync(request, cts.Token);
                    if (location == null)
                        location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        var response = await _geocodingApiClient.GetAddressAsync(location.Latitude, location.Longitude);
                        // Only the first address of a non-empty result is taken; a null or empty
                        // list leaves Origin as it was.
                        if (response?.Addresses != null && response.Addresses.Count > 0)
                        {
                            Origin = response.Addresses.FirstOrDefault();
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is logged and rethrown inside an async lambda run by a Command, so
                    // it escapes as an async void exception that no caller can catch.
                    CrashHelper.TrackError(e, "ShipmentDetailsViewModel-PickOriginAddress", this);
                    throw e;
                }
            });

            // Same steps as PickOriginAddressCommand, writing Destination instead.
            PickDestinationAddressCommand = new Command(async () =>
            {
                try
                {
                    var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                    var cts = new System.Threading.CancellationTokenSource();
                    var location = await Geolocation.GetLocationAsync(request, cts.Token);
                    if (location == null)
                        location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        var response = await _geocodingApiClient.GetAddressAsync(location.Latitude, location.Longitude);
                        if (response?.Addresses != null && response.Addresses.Count > 0)
                        {
                            Destination = response.Addresses.FirstOrDefault();
                        }
                    }
                }
                catch (Exception e)
                {
                    CrashHelper.TrackError(e, "ShipmentDetailsViewModel-PickDestinationAddress", this);
                    throw e;
                }
            });

            BackCommand = new Command(async () => await _pageHelpers.PopModal());

            OpenLinkCommand = new Command(async () =>
            {

                // UriBase is joined as is, so it must end with its own slash. For Id 42 the path
                // ends in driver/shipmentdetails/42, and for an unsaved shipment it ends in /0.
                await Browser.OpenAsync($"{AppSingleton.Configuration.UriBase}driver/shipmentdetails/{Id.ToString()}", BrowserLaunchMode.SystemPreferred);
            });

            CopyLinkCommand = new Command(async () =>
            {
                await Clipboard.SetTextAsync($"{AppSingleton.Configuration.UriBase}driver/shipmentdetails/{Id.ToString()}");
            });

            AddShipmentNote = new Command(async (x) =>
            {
                // The prompt's message is the current local time as text. Whatever the user
                // returns is saved as the note text, and then the shipment is reloaded to show it.
                // Cancel returns null and adds no note.
                x = await _pageHelpers.DisplayPromptAsync("New Note", DateTime.Now.ToString());
                if (x == null)
                    return;
                await _shipmentApiClient.InsertNoteAsync(Id, new ChangeNoteRequest { Text = (string)x });
                await LoadShipmentAsync();
            }, x =>
            {
                return true;
            });

            // The parameter is the note bound to the tapped item; only its Id is sent, along with
            // an empty ChangeNoteRequest.
            DeleteShipmentNote = new Command<SYSAREN.Models.ShipmentNote>(async (x) =>
            {
                if (await App.Current.MainPage.DisplayAlert("Delete", "Do you really want to delete sected note?", "Yes", "No"))
                {
                    await _shipmentApiClient.DeleteNoteAsync(Id, x.Id, new ChangeNoteRequest());
                    await LoadShipmentAsync();
                }
            }, x =>
            {
                return true;
            });

            SaveCommand = new Command(async () =>
            {
                try
                {
                    // Validation runs first for new and existing shipments alike. Any error
                    // produces one alert listing them all, and nothing is saved.
                    var validationErrors = await GetValidationErrorsAsync();
                    if (!validationErrors.Any())
                    {
                        // An existing shipment is not sent to the API here. The view model
                        // broadcasts ShipmentUpdated and closes the modal, leaving the reaction to
                        // subscribers.
                        if (IsNotNew)
                        {
                            MessagingCenter.Send(this, Messages.ShipmentUpdated);
                            await _pageHelpers.PopModal();
                        }
                        else
                        {
                            // Validation adds no error for a null status, so a new shipment
                            // without one passes validation but is not saved, and no alert is
                            // shown.
                            if (ShipmentStatus != null)
                            {
                                var response = await _shipmentApiClient.InsertShipmentAsync(new Shipment
                                {
                                    Description = Description,
                                    Origin = Origin,
                                    Destination = Destination,
                                    StatusId = ShipmentStatus.Id
                                });
                                // Storing the server's Id makes the following LoadShipmentAsync
                                // set IsNotNew to true, so later saves on this screen take the
                                // existing-shipment branch.
                                Id = response.Id;
                                await LoadShipmentAsync();
                                await App.Current.MainPage.DisplayAlert("Status", "Shipment Saved", "Ok");
                            }
                        }
                    }
                    else
                    {
                        // With Origin and Description empty, the second line reads "Origin
                        // required, Description required".
                        string message = "Please resolve the following errors and save again:"
                            + System.Environment.NewLine + string.Join(", ", validationErrors);
                        await App.Current.MainPage.DisplayAlert("Validation", message, "Ok");
                    }
                }
                catch (Exception e)
                {
                    CrashHelper.TrackError(e, "ShipmentDetailsViewModel-SaveCommand", this);
                    throw e;
                }
            });

            // Subscriptions are keyed on this instance and on the sender type. Inserts and updates
            // come from AttachmentDetailsViewModel, deletions from AttachmentsComponentViewModel.
            MessagingCenter.Subscribe<AttachmentDetailsViewModel>(this, Messages.AttachmentInserted, AttachmentInserted);
            MessagingCenter.Subscribe<AttachmentDetailsViewModel>(this, Messages.AttachmentUpdated, AttachmentUpdated);
            MessagingCenter.Subscribe<AttachmentsComponentViewModel>(this, Messages.AttachmentDeleted, AttachmentsDeleted);
        }

        /// <summary>
        /// Text fields only count as missing when they are null or empty, so whitespace passes.
        /// A missing ShipmentStatus adds no error.
        /// </summary>
        private async Task<IList<string>> GetValidationErrorsAsync()
        {
            // Errors are added in the fixed order Destination, Origin, Description, then the
            // status check, and the alert lists them in that order.
            List<string> errors = new List<string>();

            if (string.IsNullOrEmpty(Destination))
                errors.Add("Destination required");
            if (string.IsNullOrEmpty(Origin))
                errors.Add("Origin required");
            if (string.IsNullOrEmpty(Description))
                errors.Add("Description required");
            if (ShipmentStatus?.Id == 4) // Delivered
            {
                // AttachmentList is only filled by LoadShipmentAsync. A new, never-loaded shipment
                // has a null list here, so choosing status 4 before the first save always fails
                // validation.
                if (AttachmentList == null || !AttachmentList.Any(rec => rec.AttachmentTypeId == 15100))
                {
                    errors.Add("Add proof of delivery to attachments to change stasus to Delivered.");
                }
            }
            return errors;
        }

        /// <summary>
        /// A closed shipment's view model still gets the attachment messages until it is collected.
        /// </summary>
        private bool IsOpen => Application.Current.MainPage.Navigation.ModalStack.Any(page => (page as NavigationPage)?.RootPage.BindingContext == this);

        private async void AttachmentsDeleted(AttachmentsComponentViewModel vm)
        {
            // Every AttachmentsComponentViewModel broadcasts deletions. ParentPage limits the
            // reaction to ones raised from the shipment screen, IsOpen to the shipment on screen.
            if (vm.ParentPage == AppPages.Shipment && IsOpen)
            {
                await LoadShipmentAsync();
            }
        }

        /// <summary>
        /// Reached from an attachment details screen; ParentPage and IsOpen limit it to the
        /// shipment currently shown.
        /// </summary>
        private async void AttachmentUpdated(AttachmentDetailsViewModel vm)
        {
            if (vm.ParentPage == AppPages.Shipment && IsOpen)
            {
                // Without an AttachmentId there is nothing to update, so the message is ignored.
                if (vm.AttachmentId.HasValue)
                {
                    try
                    {
                        // The image bytes are awaited before the service call. A failure in either
                        // is shown as an alert with the exception message and is not rethrown, and
                        // the reload is skipped.
                        await _attachmentsService.UpdateForShipmentAsync(_id, vm.AttachmentId.Value, await vm.GetImageBytes(), vm.Notes, vm.IsPublic, vm.AttachmentTypeVar.Id);
                        await LoadShipmentAsync();
                    }
                    catch (Exception e)
                    {
                        await _pageHelpers.DisplayAlertAsync("Error", e.Message);
                    }
                }
            }
        }
        private async void AttachmentInserted(AttachmentDetailsViewModel vm)
        {
            if (vm.ParentPage == AppPages.Shipment && IsOpen)
            {
                // Inserting needs a saved shipment; while _id is 0 the attachment is dropped
                // without any message.
                if (_id > 0)
                {
                    try
                    {
                        await _attachmentsService.AddToShipmentAsync(_id, await vm.GetImageBytes(), vm.Notes, vm.IsPublic, vm.AttachmentTypeVar.Id);
                        await LoadShipmentAsync();
                    }
                    catch (Exception e)
                    {
                        await _pageHelpers.DisplayAlertAsync("Error", e.Message);
                    }
                }
            }
        }

        public async Task LoadShipmentStatusesAsync()
        {
            var statuses = await _shipmentApiClient.GetShipmentStatusesAsync();
            // A new collection replaces the old one, so a ShipmentStatus picked from an earlier
            // list is not one of its members; LoadShipmentAsync re-picks it by Id afterwards.
            ShipmentStatuses = new ObservableCollection<ShipmentStatus>();
            foreach (var shipment in statuses.Items)
            {
                // Each API item is copied into a new ShipmentStatus carrying only Id and Name.
                ShipmentStatuses.Add(new SYSAREN.Mobile.ApiContracts.ShipmentStatus { Id = shipment.Id, Name = shipment.Name });
            }
        }

        public async Task LoadShipmentAsync()
        {
            try
            {
                // Nothing is fetched for an unsaved shipment, and IsNew and IsNotNew keep whatever
                // Open set.
                if (this.Id == 0)
                    return;
                // For Id 12 this gives IsNotNew true and IsNew false. A negative Id passes the
                // check above and marks the screen as new.
                IsNotNew = Id > 0;
                IsNew = !IsNotNew;

                // Statuses are loaded before the shipment so that its StatusId can be matched
                // against them below.
                await LoadShipmentStatusesAsync();

                var shipment = await _shipmentApiClient.GetShipmentAsync(this.Id);

                // A null result stops here after the status list has already been replaced; the
                // other fields keep their earlier values.
                if (shipment == null)
                    return;

                Origin = shipment.Origin;
                Destination = shipment.Destination;
                // Matching by Id yields an instance from ShipmentStatuses, which a bound picker
                // can select. An unknown StatusId gives null.
                ShipmentStatus = ShipmentStatuses.FirstOrDefault(rec => rec.Id == shipment.StatusId);
                Description = shipment.Description;
                // Only these five attachment fields are copied into new objects. Anything else in
                // the response's attachments is not carried over.
                AttachmentList = new ObservableCollection<Attachment>();

                if (shipment.Attachments != null)
                {
                    foreach (Attachment attach in shipment.Attachments)
                    {
                        AttachmentList.Add(new Attachment
                        {
                            AttachmentTypeId = attach.AttachmentTypeId,
                            DriverId = attach.DriverId,
                            FileDescription = attach.FileDescription,
                            Id = attach.Id,
                            IsPublic = attach.IsPublic
                        });
                    }
                }

                ShipmentNotes = new ObservableCollection<SYSAREN.Models.ShipmentNote>();
                if (shipment.Notes != null)
                {
                    foreach (ShipmentNoteResponse note in shipment.Notes)
                    {
                        // Each note keeps its Id so that DeleteShipmentNote can address it later.
                        ShipmentNotes.Add(new SYSAREN.Models.ShipmentNote { Id = note.Id, Text = note.Text, Time = note.DateTime.DateTime });
                    }
                }
                if (AttachmentsComponentViewModel != null)
                {
                    // The component gets the same collection instance that AttachmentList now
                    // holds.
                    AttachmentsComponentViewModel.SetAttachmentList(AttachmentList);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so callers such as the note commands and the
                // attachment handlers see the failure.
                CrashHelper.TrackError(ex, "ShipmentDetailsViewModel-LoadShipmentAsync", this);
                throw ex;
            }
        }

        /// <summary>
        /// Populates the screen after construction. IsNew and IsNotNew are set here as well,
        /// because LoadShipmentAsync returns early for Id 0.
        /// </summary>
        public async Task Open(ShipmentsListItem item)
        {
            this.Id = item.Id;
            this.IsNotNew = Id > 0;
            this.IsNew = !IsNotNew;

            if (IsNotNew)
                await LoadShipmentAsync();
            else
            {
                await LoadShipmentStatusesAsync();
                // The first status is preselected so a new shipment can pass SaveCommand's
                // null-status check; with an empty list this stays null and Save inserts nothing.
                if (ShipmentStatuses != null)
                    ShipmentStatus = ShipmentStatuses.FirstOrDefault();
            }
        }
    }
}
