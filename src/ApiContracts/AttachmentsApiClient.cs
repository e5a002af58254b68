/*
 * Maps attachment operations onto the web API and defines the JSON shapes they send and receive.
 * Profile and shipment attachments use parallel routes: a POST adds and a PUT updates on the same
 * attachments/profile/{driverId} or attachments/shipment/{shipmentId} path, and the update body is
 * the add body plus the attachment's id. Adds and updates answer with an AddAttachmentResponse.
 * Deletion posts a batch of ids, and reads return either one attachment with a URL or the
 * profile's list.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SYSAREN.Mobile.ApiContracts
{
    public interface IAttachmentsApiClient
    {
        Task<AddAttachmentResponse> AddProfileAttachmentAsync(int driverId, AddAttachmentRequest request);
        Task<AddAttachmentResponse> UpdateProfileAttachmentAsync(int driverId, UpdateAttachmentRequest request);
        Task<AddAttachmentResponse> AddShipmentAttachmentAsync(int shipmentId, AddAttachmentRequest request);
        Task<AddAttachmentResponse> UpdateShipmentAttachmentAsync(int shipmentId, UpdateAttachmentRequest request);
        Task DeleteAttachmentsAsync(DeleteAttachmentsRequest request);
        Task<GetAttachmentResponse> GetAttachmentAsync(int attachmentId);
        Task<ItemsResponse<AttachmentsListItem>> GetProfileAttachmentsAsync(int driverId);
    }

    public class AttachmentsApiClient : ApiClientBase, IAttachmentsApiClient
    {
        public AttachmentsApiClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { }

        public Task<AddAttachmentResponse> AddProfileAttachmentAsync(int driverId, AddAttachmentRequest request) => SendAsync<AddAttachmentResponse>(HttpMethod.Post, $"attachments/profile/{driverId}", request);
        /// <summary>
        /// Same path as the add; only the HTTP method and the AttachmentId inside the body differ.
        /// </summary>
        public Task<AddAttachmentResponse> UpdateProfileAttachmentAsync(int driverId, UpdateAttachmentRequest request) => SendAsync<AddAttachmentResponse>(HttpMethod.Put, $"attachments/profile/{driverId}", request);
        public Task<AddAttachmentResponse> AddShipmentAttachmentAsync(int shipmentId, AddAttachmentRequest request) => SendAsync<AddAttachmentResponse>(HttpMethod.Post, $"attachments/shipment/{shipmentId}", request);
        public Task<AddAttachmentResponse> UpdateShipmentAttachmentAsync(int shipmentId, UpdateAttachmentRequest request) => SendAsync<AddAttachmentResponse>(HttpMethod.Put, $"attachments/shipment/{shipmentId}", request);
        /// <summary>
        /// Deletion is a POST to a fixed path with every id in the body, so one call can remove
        /// several attachments; no answer is read.
        /// </summary>
        public Task DeleteAttachmentsAsync(DeleteAttachmentsRequest request) => SendAsync(HttpMethod.Post, "attachments/delete", request);
        public Task<GetAttachmentResponse> GetAttachmentAsync(int attachmentId) => GetAsync<GetAttachmentResponse>($"attachments/{attachmentId}");
        /// <summary>
        /// A GET on the path that the profile add and update use; the list arrives wrapped in an
        /// Items property.
        /// </summary>
        public Task<ItemsResponse<AttachmentsListItem>> GetProfileAttachmentsAsync(int driverId) => GetAsync<ItemsResponse<AttachmentsListItem>>($"attachments/profile/{driverId}");
    }

    /// <summary>
    /// An attachment as the server describes it; DriverId is nullable, so an attachment without a
    /// driver deserializes with null there.
    /// </summary>
    public class Attachment
    {
        public int Id { get; set; }
        public int AttachmentTypeId { get; set; }
        public int? DriverId { get; set; }
        public string FileDescription { get; set; }
        public bool IsPublic { get; set; }

        // Set on the client for the attachments panel: the type's name and the row's check box.
        public AttachmentType AttachmentType { get; set; }
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// The list form of an attachment; unlike Attachment it carries an optional ShipmentId and has
    /// no client-side fields.
    /// </summary>
    public class AttachmentsListItem
    {
        public int Id { get; set; }
        public int AttachmentTypeId { get; set; }
        public int? DriverId { get; set; }
        public int? ShipmentId { get; set; }
        public string FileDescription { get; set; }
        public bool IsPublic { get; set; }
    }

    public class AddAttachmentRequest
    {
        public string FileDescription { get; set; }
        public bool IsPublic { get; set; }
        /// <summary>
        /// Size is a long, so a byte count above int's range of about 2 GB still fits.
        /// </summary>
        public long Size { get; set; }
        public int AttachmentTypeId { get; set; }
    }

    /// <summary>
    /// Inherits every add field, so an update's JSON is the add JSON plus AttachmentId.
    /// </summary>
    public class UpdateAttachmentRequest : AddAttachmentRequest
    {
        public int AttachmentId { get; set; }
    }

    /// <summary>
    /// Where the picture goes: the blob URL and its shared-access token.
    /// </summary>
    public class AddAttachmentResponse
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public string Token { get; set; }
    }

    /// <summary>
    /// Serialized as an AttachmentIds JSON array, whatever collection type holds the ids.
    /// </summary>
    public class DeleteAttachmentsRequest
    {
        public ICollection<int> AttachmentIds { get; set; }
    }

    public class GetAttachmentResponse
    {
        public Attachment Attachment { get; set; }
        /// <summary>
        /// The URL comes beside the attachment data, not inside the Attachment object.
        /// </summary>
        public string Url { get; set; }
    }
}
