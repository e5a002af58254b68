/*
 * Covers a driver's shipments on the web API: the current and past lists, a single shipment,
 * insert and update, the possible statuses, batch pause and resume, position reports and notes.
 * Lists arrive wrapped in an Items property, while a single shipment arrives bare. Calls whose
 * answer isn't used go through the untyped SendAsync, which still throws ApiException on a failed
 * status.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SYSAREN.Mobile.ApiContracts
{
    public interface IShipmentsApiClient
    {
        Task<ItemsResponse<Shipment>> ListShipmentsAsync();
        Task<ItemsResponse<Shipment>> ListShipmentHistoryAsync();
        Task<Shipment> GetShipmentAsync(int id);
        Task<Shipment> InsertShipmentAsync(Shipment shipment);
        Task UpdateShipmentAsync(int id, Shipment shipment);
        Task<ItemsResponse<ShipmentStatus>> GetShipmentStatusesAsync();
        Task PauseShipmentsAsync(PauseShipmentsRequest request);
        Task ResumeShipmentsAsync(ResumeShipmentsRequest request);
        Task InsertLocationAsync(InsertLocationRequest request);
        Task InsertNoteAsync(int shipmentId, ChangeNoteRequest request);
        Task DeleteNoteAsync(int shipmentId, int noteId, ChangeNoteRequest request);
    }

    public class ShipmentsApiClient : ApiClientBase, IShipmentsApiClient
    {
        public ShipmentsApiClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { }

        public Task<ItemsResponse<Shipment>> ListShipmentsAsync() => GetAsync<ItemsResponse<Shipment>>("shipments");
        /// <summary>
        /// Same Shipment shape as the current list, read from the history route.
        /// </summary>
        public Task<ItemsResponse<Shipment>> ListShipmentHistoryAsync() => GetAsync<ItemsResponse<Shipment>>("shipments/history");
        public Task<Shipment> GetShipmentAsync(int id) => GetAsync<Shipment>($"shipments/{id}");
        /// <summary>
        /// Returns the shipment the server answers with after the insert.
        /// </summary>
        public Task<Shipment> InsertShipmentAsync(Shipment shipment) => SendAsync<Shipment>(HttpMethod.Post, "shipments", shipment);
        /// <summary>
        /// Update returns nothing, so a caller that needs the server's copy must fetch it with
        /// GetShipmentAsync.
        /// </summary>
        public Task UpdateShipmentAsync(int id, Shipment shipment) => SendAsync(HttpMethod.Put, $"shipments/{id}", shipment);
        public Task<ItemsResponse<ShipmentStatus>> GetShipmentStatusesAsync() => GetAsync<ItemsResponse<ShipmentStatus>>("shipments/statuses");
        /// <summary>
        /// Pause and resume act on a batch of ids; only pausing carries a note.
        /// </summary>
        public Task PauseShipmentsAsync(PauseShipmentsRequest request) => SendAsync(HttpMethod.Post, "shipments/pause", request);
        public Task ResumeShipmentsAsync(ResumeShipmentsRequest request) => SendAsync(HttpMethod.Post, "shipments/resume", request);
        /// <summary>
        /// The request holds only coordinates, with no shipment id.
        /// </summary>
        public Task InsertLocationAsync(InsertLocationRequest request) => SendAsync(HttpMethod.Post, "shipments/locations", request);
        public Task InsertNoteAsync(int shipmentId, ChangeNoteRequest request) => SendAsync(HttpMethod.Post, $"shipments/{shipmentId}/notes", request);
        /// <summary>
        /// This DELETE also carries a JSON body with the note text, besides the two ids in the
        /// path.
        /// </summary>
        public Task DeleteNoteAsync(int shipmentId, int noteId, ChangeNoteRequest request) => SendAsync(HttpMethod.Delete, $"shipments/{shipmentId}/notes/{noteId}", request);
    }

    /// <summary>
    /// Newtonsoft writes enums as numbers by default: Active 0, Paused 1, Completed 2.
    /// </summary>
    public enum ShipmentState
    {
        Active,
        Paused,
        Completed
    }

    public class Shipment
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Origin { get; set; }
        public string Destination { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        /// <summary>
        /// State is a separate field from StatusId and StatusName, which come from the server's
        /// status list.
        /// </summary>
        public ShipmentState State { get; set; }
        /// <summary>
        /// Nullable, so a shipment that hasn't departed or arrived reads as null.
        /// </summary>
        public DateTimeOffset? Departed { get; set; }
        public DateTimeOffset? Arrived { get; set; }
        public ICollection<Attachment> Attachments { get; set; }
        public ICollection<ShipmentNoteResponse> Notes { get; set; }
    }

    public class ShipmentStatus
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class ShipmentNoteResponse
    {
        public int Id { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the offset that the server sent with the note's time.
        /// </summary>
        public DateTimeOffset DateTime { get; set; }
    }

    /// <summary>
    /// The note travels with the ids; when it is null, it is serialized as null.
    /// </summary>
    public class PauseShipmentsRequest
    {
        public ICollection<int> ShipmentIds { get; set; }
        public string Note { get; set; }
    }

    public class ResumeShipmentsRequest
    {
        public ICollection<int> ShipmentIds { get; set; }
    }

    public class InsertLocationRequest
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class ChangeNoteRequest
    {
        public string Text { get; set; }
    }
}
