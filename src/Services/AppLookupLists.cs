/*
 * Fetches the app's lookup lists (equipment types, attachment types for profiles and for
 * shipments, US states, residency statuses and endorsement options) from their API clients and
 * keeps each one in a field. Each getter works on its own: it awaits its client only while its own
 * field is null, then returns the stored list. Later callers on the same instance therefore get
 * the list without another network call. Nothing clears the fields, so a list stays as first
 * loaded for the life of the instance.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SYSAREN.Mobile.ApiContracts;

namespace SYSAREN.Mobile.Services
{
    public class AppLookupLists : IAppLookupLists
    {
        private readonly IAttachmentTypesApiClient _attachmentTypesApiClient;
        private readonly IEquipmentTypesApiClient _equipmentTypesApiClient;
        private readonly IUsStateApiClient _usStateApiClient;
        private readonly IEndorsementsApiClient _endorsementsApiClient;
        private readonly IResidencyStatusApiClient _residencyStatusApiClient;

        /// <summary>
        /// Each cache field stays null until its getter's first call completes; a null result from
        /// the API leaves it null, so the next call asks the API again.
        /// </summary>
        private IEnumerable<EquipmentType> _equipmentTypes;
        private ICollection<AttachmentType> _attachmentsProfile;
        private ICollection<AttachmentType> _attachmentsShipment;
        private IEnumerable<UsState> _usStates;
        private IEnumerable<ResidencyStatus> _residencyStatuses;
        private IEnumerable<Endorsement2> _endorsementOptions;

        public AppLookupLists(
            IAttachmentTypesApiClient attachmentTypesApiClient,
            IEquipmentTypesApiClient equipmentTypesApiClient,
            IUsStateApiClient usStateApiClient,
            IEndorsementsApiClient endorsementsApiClient,
            IResidencyStatusApiClient residencyStatusApiClient)
        {
            _attachmentTypesApiClient = attachmentTypesApiClient;
            _equipmentTypesApiClient = equipmentTypesApiClient;
            _usStateApiClient = usStateApiClient;
            _endorsementsApiClient = endorsementsApiClient;
            _residencyStatusApiClient = residencyStatusApiClient;
        }

        public async Task<IEnumerable<EquipmentType>> GetEquipmentTypeOptionsAsync()
        {
            // Two calls made before the first await finishes both see null and both call the API;
            // the later result overwrites the earlier one.
            return _equipmentTypes ??= await _equipmentTypesApiClient.GetEquipmentTypesAsync();
        }

        public async Task<ICollection<AttachmentType>> GetAttachmentTypeOptionsForProfileAsync()
        {
            // Profile and shipment lists come from the same client with argument 1 or 2 and are
            // cached in separate fields, so loading one does not fill the other.
            return _attachmentsProfile ??= await _attachmentTypesApiClient.GetAttachmentTypesAsync(1);
        }

        public async Task<ICollection<AttachmentType>> GetAttachmentTypeOptionsForShipmentAsync()
        {
            return _attachmentsShipment ??= await _attachmentTypesApiClient.GetAttachmentTypesAsync(2);
        }

        public async Task<IEnumerable<UsState>> GetUsStatesAsync()
        {
            return _usStates ??= await _usStateApiClient.GetUsStateAllAsync();
        }

        public async Task<IEnumerable<ResidencyStatus>> GetResidencyStatusOptionsAsync()
        {
            return _residencyStatuses ??= await _residencyStatusApiClient.GetResidencyStatusesAsync();
        }

        public async Task<IEnumerable<Endorsement2>> GetEndorsementOptionsAsync()
        {
            return _endorsementOptions ??= await _endorsementsApiClient.GetEndorsementTypesAsync();
        }
    }
}
