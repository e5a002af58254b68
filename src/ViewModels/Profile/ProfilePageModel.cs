/*
 * Loads, edits and saves the signed-in driver's profile. A load fetches the lookup lists while
 * they are unset, then the profile. It copies the profile's fields into bindable properties,
 * matches its ids to lookup entries for the pickers and builds the endorsement rows. Last, it
 * pushes the profile's attachments into AttachmentsComponentViewModel. SaveAsync checks the
 * required fields, posts the edited profile and reloads. Attachment messages from MessagingCenter
 * lead to server calls and an attachment reload, but only for the profile page and only once a
 * profile has loaded.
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

namespace SYSAREN.Mobile.ViewModels.Profile
{
    /// <summary>
    /// The signed-in driver's profile, its lookup lists and its attachments.
    /// </summary>
    public class ProfilePageModel : BaseViewModel
    {
        private readonly IDriverProfileApiClient _profileApiClient;
        private readonly IAppLookupLists _lookupLists;
        private readonly IAttachmentsService _attachmentsService;
        /// <summary>
        /// Holds the last profile fetched, which supplies the Id for attachment calls. While it is
        /// null, the attachment handlers below do nothing.
        /// </summary>
        private DriverProfile _profile;
        /// <summary>
        /// Stays set after the load finishes; LoadProfileAsync replaces it only once IsCompleted is
        /// true.
        /// </summary>
        private Task _loading;

        string sysarenLabel, errorSummary, handle, firstName, lastName, emailAddress, mobilePhoneNumber, companyName,
            companyPhoneNumber, dotNumber, mc, truckNumber, trailerNumber, tagNumber, selectedTrailerLength, lengthIfOther, notes;
        bool isTeam;
        IList<EquipmentType> equipmentList;
        IList<UsState> usStateList;
        IList<ResidencyStatus> residencyStatuses;
        EquipmentType selectedEquipment;
        UsState tagUsState;
        ResidencyStatus selectedResidencyStatus;
        ObservableCollection<EndorsementListItem> endorsements;

        public ProfilePageModel(IDriverProfileApiClient profileApiClient, IAppLookupLists lookupLists, IAttachmentsService attachmentsService)
        {
            _profileApiClient = profileApiClient;
            _lookupLists = lookupLists;
            _attachmentsService = attachmentsService;

            SaveCommand = new Command(async () => await SaveAsync());
            CopyCommand = new Command(async () => await Clipboard.SetTextAsync(SysarenLabel));
            // Flips the row only in memory; the choice reaches the server only when SaveAsync
            // builds EndorsementIds from the selected rows.
            ToggleEndorsementCommand = new Command<EndorsementListItem>(item => item.IsSelected = !item.IsSelected);

            // Each handler acts only when the sender's ParentPage is AppPages.Profile.
            MessagingCenter.Subscribe<AttachmentDetailsViewModel>(this, Messages.AttachmentInserted, AttachmentInserted);
            MessagingCenter.Subscribe<AttachmentDetailsViewModel>(this, Messages.AttachmentUpdated, AttachmentUpdated);
            MessagingCenter.Subscribe<AttachmentsComponentViewModel>(this, Messages.AttachmentDeleted, AttachmentsDeleted);
        }

        public ICommand SaveCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand ToggleEndorsementCommand { get; }

        /// <summary>
        /// Set from outside; while it is null, attachments are still fetched but the
        /// null-conditional call drops them.
        /// </summary>
        public AttachmentsComponentViewModel AttachmentsComponentViewModel { get; set; }
        public ObservableCollection<AttachmentType> AttachmentTypes { get; } = new ObservableCollection<AttachmentType>();
        /// <summary>
        /// SelectedTrailerLength holds one of these strings, and LengthIfOther is saved as it
        /// stands whichever length is chosen.
        /// </summary>
        public IList<string> TrailerLengths { get; } = new List<string> { "20", "28", "40", "45", "48", "53", "Other" };

        public string SysarenLabel { get => sysarenLabel; set => SetProperty(ref sysarenLabel, value); }
        public string ErrorSummary { get => errorSummary; set => SetProperty(ref errorSummary, value); }
        public string Handle { get => handle; set => SetProperty(ref handle, value); }
        public string FirstName { get => firstName; set => SetProperty(ref firstName, value); }
        public string LastName { get => lastName; set => SetProperty(ref lastName, value); }
        public string EmailAddress { get => emailAddress; set => SetProperty(ref emailAddress, value); }
        public string MobilePhoneNumber { get => mobilePhoneNumber; set => SetProperty(ref mobilePhoneNumber, value); }
        public string CompanyName { get => companyName; set => SetProperty(ref companyName, value); }
        public string CompanyPhoneNumber { get => companyPhoneNumber; set => SetProperty(ref companyPhoneNumber, value); }
        public string DotNumber { get => dotNumber; set => SetProperty(ref dotNumber, value); }
        public string Mc { get => mc; set => SetProperty(ref mc, value); }
        public string TruckNumber { get => truckNumber; set => SetProperty(ref truckNumber, value); }
        public string TrailerNumber { get => trailerNumber; set => SetProperty(ref trailerNumber, value); }
        public string TagNumber { get => tagNumber; set => SetProperty(ref tagNumber, value); }
        public string SelectedTrailerLength { get => selectedTrailerLength; set => SetProperty(ref selectedTrailerLength, value); }
        public string LengthIfOther { get => lengthIfOther; set => SetProperty(ref lengthIfOther, value); }
        public string Notes { get => notes; set => SetProperty(ref notes, value); }
        public bool IsTeam { get => isTeam; set => SetProperty(ref isTeam, value); }
        public IList<EquipmentType> EquipmentList { get => equipmentList; set => SetProperty(ref equipmentList, value); }
        public IList<UsState> UsStateList { get => usStateList; set => SetProperty(ref usStateList, value); }
        public IList<ResidencyStatus> ResidencyStatuses { get => residencyStatuses; set => SetProperty(ref residencyStatuses, value); }
        public EquipmentType SelectedEquipment { get => selectedEquipment; set => SetProperty(ref selectedEquipment, value); }
        public UsState TagUsState { get => tagUsState; set => SetProperty(ref tagUsState, value); }
        public ResidencyStatus SelectedResidencyStatus { get => selectedResidencyStatus; set => SetProperty(ref selectedResidencyStatus, value); }
        public ObservableCollection<EndorsementListItem> Endorsements { get => endorsements; set => SetProperty(ref endorsements, value); }

        /// <summary>
        /// A call while a load runs waits for that load instead of starting another.
        /// </summary>
        public Task LoadProfileAsync()
        {
            // IsCompleted is also true for a faulted or cancelled task, so any finished load is
            // replaced by a new one.
            if (_loading == null || _loading.IsCompleted)
                _loading = LoadAsync();
            return _loading;
        }

        async Task LoadAsync()
        {
            // There is no IsBusy guard here, because overlapping loads are already prevented by
            // LoadProfileAsync.
            IsBusy = true;
            try
            {
                // The pickers get their lists before their selections.
                EquipmentList = EquipmentList ?? (await _lookupLists.GetEquipmentTypeOptionsAsync()).ToList();
                UsStateList = UsStateList ?? (await _lookupLists.GetUsStatesAsync()).ToList();
                ResidencyStatuses = ResidencyStatuses ?? (await _lookupLists.GetResidencyStatusOptionsAsync()).ToList();
                // Filled only while empty, so a reload does not add duplicate entries. An empty
                // result from the service is fetched again on the next load.
                if (AttachmentTypes.Count == 0)
                    foreach (var type in await _lookupLists.GetAttachmentTypeOptionsForProfileAsync())
                        AttachmentTypes.Add(type);
                // Unlike the lists above, endorsement options are fetched again on every load.
                var endorsementOptions = await _lookupLists.GetEndorsementOptionsAsync();

                var profile = await _profileApiClient.GetDriverProfileAsync();
                _profile = profile;
                // For example, a handle of "jdoe" gives "<AppName> handle: jdoe", while a null or
                // empty handle gives the "No … handle yet" text.
                SysarenLabel = string.IsNullOrEmpty(profile.Handle)
                    ? $"No {AppSingleton.Configuration.AppName} handle yet"
                    : $"{AppSingleton.Configuration.AppName} handle: {profile.Handle}";
                Handle = profile.Handle;
                FirstName = profile.FirstName;
                LastName = profile.LastName;
                EmailAddress = profile.Email;
                MobilePhoneNumber = profile.MobilePhoneNumber;
                CompanyName = profile.CompanyName;
                CompanyPhoneNumber = profile.CompanyPhoneNumber;
                DotNumber = profile.DotNumber;
                Mc = profile.Mc;
                // Matching by Id hands the picker an item from its own list. An id with no match
                // leaves the selection null, which GetMissingFields then reports as missing.
                SelectedEquipment = EquipmentList.FirstOrDefault(rec => rec.Id == profile.EquipmentTypeId);
                TruckNumber = profile.TruckNumber;
                TrailerNumber = profile.TrailerNumber;
                TagNumber = profile.TagNumber;
                TagUsState = UsStateList.FirstOrDefault(rec => rec.Id == profile.TagStateId);
                SelectedResidencyStatus = ResidencyStatuses.FirstOrDefault(rec => rec.Id == profile.ResidencyStatusId);
                SelectedTrailerLength = profile.TrailerLength;
                LengthIfOther = profile.LengthIfOther;
                IsTeam = profile.IsTeam;
                Notes = profile.Notes;
                Endorsements = new ObservableCollection<EndorsementListItem>(endorsementOptions.Select(rec => new EndorsementListItem
                {
                    Id = rec.Id,
                    Name = rec.Name,
                    IsSelected = profile.EndorsementIds?.Contains(rec.Id) == true
                }));

                // This runs after _profile is assigned, because LoadAttachmentsAsync reads its Id.
                await LoadAttachmentsAsync();
            }
            catch (Exception ex)
            {
                // A failure stops the remaining steps, and properties already assigned keep their
                // new values.
                CrashHelper.TrackError(ex, "ProfilePageModel-LoadProfileAsync", this);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task LoadAttachmentsAsync()
        {
            // Needs _profile to be set. Its callers either check it or run only after the
            // assignment in LoadAsync.
            var attachments = await _attachmentsService.GetProfileAttachmentsAsync(_profile.Id);
            // Each record is copied into a new Attachment carrying only these five fields, and the
            // whole list is replaced each time.
            AttachmentsComponentViewModel?.SetAttachmentList(new ObservableCollection<Attachment>(attachments.Select(rec => new Attachment
            {
                Id = rec.Id,
                AttachmentTypeId = rec.AttachmentTypeId,
                DriverId = rec.DriverId,
                FileDescription = rec.FileDescription,
                IsPublic = rec.IsPublic
            })));
        }

        /// <summary>
        /// The fields marked (*) on the page that are empty.
        /// </summary>
        IList<string> GetMissingFields()
        {
            // The array keeps the page's order, so the message lists the names in that order. For
            // example, an empty Handle and no Tag State give "Please fill in: Handle, Tag State".
            // A whitespace-only value counts as missing.
            var required = new (string Name, bool Missing)[]
            {
                ("Handle", string.IsNullOrWhiteSpace(Handle)),
                ("First Name", string.IsNullOrWhiteSpace(FirstName)),
                ("Last Name", string.IsNullOrWhiteSpace(LastName)),
                ("Email Address", string.IsNullOrWhiteSpace(EmailAddress)),
                ("Mobile Phone Number", string.IsNullOrWhiteSpace(MobilePhoneNumber)),
                ("Company Name", string.IsNullOrWhiteSpace(CompanyName)),
                ("Company Phone Number", string.IsNullOrWhiteSpace(CompanyPhoneNumber)),
                ("DOT#", string.IsNullOrWhiteSpace(DotNumber)),
                ("Equipment Type", SelectedEquipment == null),
                ("Truck Number", string.IsNullOrWhiteSpace(TruckNumber)),
                ("Trailer Number", string.IsNullOrWhiteSpace(TrailerNumber)),
                ("Tag Number", string.IsNullOrWhiteSpace(TagNumber)),
                ("Tag State", TagUsState == null),
                ("Residency Status", SelectedResidencyStatus == null),
                ("Trailer Length (FT)", string.IsNullOrWhiteSpace(SelectedTrailerLength))
            };
            return required.Where(rec => rec.Missing).Select(rec => rec.Name).ToList();
        }

        async Task SaveAsync()
        {
            // Validation returns before any network call, leaving the message in ErrorSummary for
            // the page.
            var missing = GetMissingFields();
            if (missing.Any())
            {
                ErrorSummary = "Please fill in: " + string.Join(", ", missing);
                return;
            }
            // Clears an earlier error once every required field is filled.
            ErrorSummary = null;

            // SelectedEquipment, TagUsState and SelectedResidencyStatus are non-null here, because
            // GetMissingFields reported none of them missing.
            await _profileApiClient.SaveDriverProfileAsync(new DriverProfile
            {
                Handle = Handle,
                FirstName = FirstName,
                LastName = LastName,
                MobilePhoneNumber = MobilePhoneNumber,
                CompanyName = CompanyName,
                CompanyPhoneNumber = CompanyPhoneNumber,
                DotNumber = DotNumber,
                Mc = Mc,
                EquipmentTypeId = SelectedEquipment.Id,
                TruckNumber = TruckNumber,
                TrailerNumber = TrailerNumber,
                TagNumber = TagNumber,
                TagStateId = TagUsState.Id,
                ResidencyStatusId = SelectedResidencyStatus.Id,
                TrailerLength = SelectedTrailerLength,
                LengthIfOther = LengthIfOther,
                IsTeam = IsTeam,
                Notes = Notes,
                EndorsementIds = Endorsements?.Where(rec => rec.IsSelected).Select(rec => rec.Id).ToList()
            });
            // Reloading after the save refreshes every field from the server. If a load is still
            // running, its task is awaited instead of starting a new one.
            await LoadProfileAsync();
        }

        /// <summary>
        /// This handler is async void because it is a MessagingCenter callback. Errors from the add
        /// or the reload are caught here and shown in an alert.
        /// </summary>
        async void AttachmentInserted(AttachmentDetailsViewModel vm)
        {
            if (vm.ParentPage == AppPages.Profile && _profile != null)
            {
                try
                {
                    // The image bytes are awaited before the add call, and the new attachment then
                    // appears through a full reload of the list.
                    await _attachmentsService.AddAsync(_profile.Id, await vm.GetImageBytes(), vm.Notes, vm.IsPublic, vm.AttachmentTypeVar.Id);
                    await LoadAttachmentsAsync();
                }
                catch (Exception e)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
                }
            }
        }

        async void AttachmentUpdated(AttachmentDetailsViewModel vm)
        {
            // An update needs AttachmentId, so a message without one is ignored.
            if (vm.ParentPage == AppPages.Profile && _profile != null && vm.AttachmentId.HasValue)
            {
                try
                {
                    await _attachmentsService.UpdateAsync(_profile.Id, vm.AttachmentId.Value, await vm.GetImageBytes(), vm.Notes, vm.IsPublic, vm.AttachmentTypeVar.Id);
                    await LoadAttachmentsAsync();
                }
                catch (Exception e)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
                }
            }
        }

        async void AttachmentsDeleted(AttachmentsComponentViewModel vm)
        {
            // Makes no server call of its own; it only reloads the list from the service.
            if (vm.ParentPage == AppPages.Profile && _profile != null)
                await LoadAttachmentsAsync();
        }
    }
}
