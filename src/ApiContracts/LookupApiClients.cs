/*
 * Fetches the option lists that pickers offer: attachment types, equipment types, US states,
 * endorsements and residency statuses. Each list has its own interface and a client whose single
 * method GETs a fixed route. The answer is a bare JSON array, not an Items wrapper, deserialized
 * into id-and-name records. Only attachment types take a parameter, the category, which goes into
 * the path.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SYSAREN.Mobile.ApiContracts
{
    public interface IAttachmentTypesApiClient
    {
        /// <summary>category 1: profile attachment types, 2: shipment attachment types.</summary>
        Task<ICollection<AttachmentType>> GetAttachmentTypesAsync(int category);
    }

    public class AttachmentTypesApiClient : ApiClientBase, IAttachmentTypesApiClient
    {
        public AttachmentTypesApiClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { }

        /// <summary>
        /// The category goes into the path unchecked: attachmenttypes/1 for profile types and
        /// attachmenttypes/2 for shipment types.
        /// </summary>
        public Task<ICollection<AttachmentType>> GetAttachmentTypesAsync(int category) => GetAsync<ICollection<AttachmentType>>($"attachmenttypes/{category}");
    }

    public interface IEquipmentTypesApiClient
    {
        Task<ICollection<EquipmentType>> GetEquipmentTypesAsync();
    }

    public class EquipmentTypesApiClient : ApiClientBase, IEquipmentTypesApiClient
    {
        public EquipmentTypesApiClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { }

        /// <summary>
        /// Like the other lookups here, the answer is a top-level array, so ItemsResponse isn't
        /// used.
        /// </summary>
        public Task<ICollection<EquipmentType>> GetEquipmentTypesAsync() => GetAsync<ICollection<EquipmentType>>("equipmenttypes");
    }

    public interface IUsStateApiClient
    {
        Task<ICollection<UsState>> GetUsStateAllAsync();
    }

    public class UsStateApiClient : ApiClientBase, IUsStateApiClient
    {
        public UsStateApiClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { }

        public Task<ICollection<UsState>> GetUsStateAllAsync() => GetAsync<ICollection<UsState>>("usstates");
    }

    public interface IEndorsementsApiClient
    {
        Task<ICollection<Endorsement2>> GetEndorsementTypesAsync();
    }

    public class EndorsementsApiClient : ApiClientBase, IEndorsementsApiClient
    {
        public EndorsementsApiClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { }

        public Task<ICollection<Endorsement2>> GetEndorsementTypesAsync() => GetAsync<ICollection<Endorsement2>>("endorsements");
    }

    public interface IResidencyStatusApiClient
    {
        Task<ICollection<ResidencyStatus>> GetResidencyStatusesAsync();
    }

    public class ResidencyStatusApiClient : ApiClientBase, IResidencyStatusApiClient
    {
        public ResidencyStatusApiClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { }

        public Task<ICollection<ResidencyStatus>> GetResidencyStatusesAsync() => GetAsync<ICollection<ResidencyStatus>>("residencystatuses");
    }

    /// <summary>
    /// Each lookup record here has the same two fields: the id stored on other objects and the name
    /// shown.
    /// </summary>
    public class AttachmentType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class EquipmentType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class UsState
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class ResidencyStatus
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Same id-and-name shape as the other lookup records.
    /// </summary>
    public class Endorsement2
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
