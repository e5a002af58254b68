/*
 * Serves the option lists that pickers show, one method per list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SYSAREN.Mobile.ApiContracts;

namespace SYSAREN.Mobile.Services
{
    public interface IAppLookupLists
    {
        Task<IEnumerable<EquipmentType>> GetEquipmentTypeOptionsAsync();
        /// <summary>
        /// Attachment types come as two lists, for the profile and for shipments, the split
        /// AttachmentTypesApiClient makes with its category.
        /// </summary>
        Task<ICollection<AttachmentType>> GetAttachmentTypeOptionsForProfileAsync();
        Task<ICollection<AttachmentType>> GetAttachmentTypeOptionsForShipmentAsync();
        Task<IEnumerable<UsState>> GetUsStatesAsync();
        Task<IEnumerable<ResidencyStatus>> GetResidencyStatusOptionsAsync();
        Task<IEnumerable<Endorsement2>> GetEndorsementOptionsAsync();
    }
}
