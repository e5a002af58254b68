/*
 * Adds, updates, deletes and reads attachments for driver profiles and shipments. Each write
 * method first sends the attachment's metadata to the API client, which answers with a Url and
 * Token. It then hands the bytes to the blob storage service to upload to that place, so the API
 * call has to come first. Write failures are logged through CrashHelper and rethrown, so callers
 * still see them. The read methods pass the API client's results straight through.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using SYSAREN.Mobile.ApiContracts;
using SYSAREN.Mobile.Helpers;

namespace SYSAREN.Mobile.Services
{
    internal class AttachmentsService : IAttachmentsService
    {
        private readonly IAzureBlobStorage _blobStorage;
        private readonly IAttachmentsApiClient _api;

        public AttachmentsService(
            IAzureBlobStorage blobStorage, 
            IAttachmentsApiClient api)
        {
            // Both dependencies are required; a missing one fails at construction rather than on
            // the first upload.
            _blobStorage = blobStorage ?? throw new ArgumentNullException(nameof(blobStorage));
            _api = api ?? throw new ArgumentNullException(nameof(api));
        }

        /// <summary>
        /// A null buffer still records the attachment with size 0 but uploads nothing. An exception
        /// from either step is reported and passed on to the caller.
        /// </summary>
        public async Task AddAsync(int driverId, byte[] buffer, string notes, bool isPublic, int attachmentTypeId)
        {
            // For a 2048-byte buffer the request carries Size 2048, which matches what the blob
            // upload then writes.
            try
            {
                // ask api for place to put it
                var placeToPut = await _api.AddProfileAttachmentAsync(driverId, new AddAttachmentRequest
                {
                    FileDescription = notes,
                    IsPublic = isPublic,
                    Size = (buffer == null) ? 0 : buffer.Length,
                    AttachmentTypeId = attachmentTypeId
                });

                // upload to place
                if (buffer != null)
                    await _blobStorage.Save(placeToPut.Url, placeToPut.Token, buffer);
            }
            catch (Exception e)
            {
                // nameof gives the calling method's name, so each tracked error shows which
                // operation failed; the service instance is passed along with it.
                CrashHelper.TrackError(e, nameof(AddAsync), this);
                // The bare throw keeps the original stack trace, so the logged error and the one
                // the caller sees are the same exception.
                throw;
            }
        }

        public async Task UpdateAsync(int driverId, int attachmentId, byte[] buffer, string notes, bool isPublic, int attachmentTypeId)
        {
            // Same two steps as AddAsync; the request also carries attachmentId, and the upload
            // goes to whatever Url and Token the update call returns.
            try
            {
                // ask api for place to put it
                var placeToPut = await _api.UpdateProfileAttachmentAsync(driverId, new UpdateAttachmentRequest
                {
                    AttachmentId = attachmentId,
                    FileDescription = notes,
                    IsPublic = isPublic,
                    Size = (buffer == null) ? 0 : buffer.Length,
                    AttachmentTypeId = attachmentTypeId
                });

                // upload to place
                if (buffer != null)
                    await _blobStorage.Save(placeToPut.Url, placeToPut.Token, buffer);
            }
            catch (Exception e)
            {
                CrashHelper.TrackError(e, nameof(UpdateAsync), this);
                throw;
            }
        }

        public async Task AddToShipmentAsync(int shipmentId, byte[] buffer, string notes, bool isPublic, int attachmentTypeId)
        {
            // Shipment variant of AddAsync: the metadata goes to the shipment endpoint keyed by
            // shipmentId, and the same null-buffer rule and error handling apply.
            try
            {
                // ask api for place to put it
                var placeToPut = await _api.AddShipmentAttachmentAsync(shipmentId, new AddAttachmentRequest
                {
                    FileDescription = notes,
                    IsPublic = isPublic,
                    Size = (buffer == null) ? 0 : buffer.Length,
                    AttachmentTypeId = attachmentTypeId
                });

                // upload to place
                if (buffer != null)
                    await _blobStorage.Save(placeToPut.Url, placeToPut.Token, buffer);
            }
            catch (Exception e)
            {
                CrashHelper.TrackError(e, nameof(AddToShipmentAsync), this);
                throw;
            }
        }

        public async Task UpdateForShipmentAsync(int shipmentId, int attachmentId, byte[] buffer, string notes, bool isPublic, int attachmentTypeId)
        {
            // Shipment variant of UpdateAsync, keyed by shipmentId plus attachmentId.
            try
            {
                // ask api for place to put it
                var placeToPut = await _api.UpdateShipmentAttachmentAsync(shipmentId, new UpdateAttachmentRequest
                {
                    AttachmentId = attachmentId,
                    FileDescription = notes,
                    IsPublic = isPublic,
                    Size = (buffer == null) ? 0 : buffer.Length,
                    AttachmentTypeId = attachmentTypeId
                });

                // upload to place
                if (buffer != null)
                    await _blobStorage.Save(placeToPut.Url, placeToPut.Token, buffer);
            }
            catch (Exception e)
            {
                CrashHelper.TrackError(e, nameof(UpdateForShipmentAsync), this);
                throw;
            }
        }

        /// <summary>
        /// Sends all ids in one request; failures are reported and passed on like the upload methods.
        /// </summary>
        public async Task DeleteAsync(IList<int> attachmentIds)
        {
            // delete them

            try
            {
                // Only the API is called here; this method makes no blob storage call.
                await _api.DeleteAttachmentsAsync(new DeleteAttachmentsRequest
                {
                    AttachmentIds = attachmentIds
                });
            }
            catch (Exception e)
            {
                CrashHelper.TrackError(e, nameof(DeleteAsync), this);
                throw;
            }
        }

        /// <summary>
        /// Exceptions from the read methods reach the caller unreported.
        /// </summary>
        public async Task<GetAttachmentResponse> GetAttachment(int attachmentId)
        {
            return await _api.GetAttachmentAsync(attachmentId);
        }

        public async Task<ICollection<AttachmentsListItem>> GetProfileAttachmentsAsync(int driverId)
        { 
            var results = await _api.GetProfileAttachmentsAsync(driverId);
            // Only the Items list of the API response is returned; the rest of the response is
            // dropped.
            return results.Items;
        }
    }
}
