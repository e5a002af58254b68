/*
 * Adds, updates, deletes and reads attachments for a driver profile or a shipment. The add and
 * update methods take the picture as raw bytes, together with its notes, visibility and type id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SYSAREN.Mobile.ApiContracts;

namespace SYSAREN.Mobile.Services
{
    public interface IAttachmentsService
    {
        Task AddAsync(int driverId, byte[] buffer, string notes, bool isPublic, int attachmentTypeId);
        Task UpdateAsync(int driverId, int attachmentId, byte[] buffer, string notes, bool isPublic, int attachmentTypeId);
        Task AddToShipmentAsync(int shipmentId, byte[] buffer, string notes, bool isPublic, int attachmentTypeId);
        Task UpdateForShipmentAsync(int shipmentId, int attachmentId, byte[] buffer, string notes, bool isPublic, int attachmentTypeId);
        /// <summary>
        /// Takes a list of ids, so several checked attachments go in one call.
        /// </summary>
        Task DeleteAsync(IList<int> attachmentIds);
        Task<GetAttachmentResponse> GetAttachment(int attachmentId);
        /// <summary>
        /// Returns the list itself, where IAttachmentsApiClient wraps it in ItemsResponse.
        /// </summary>
        Task<ICollection<AttachmentsListItem>> GetProfileAttachmentsAsync(int driverId);
    }
}
