/*
 * Reads and saves the signed-in driver's profile through the driverprofile route and defines the
 * profile's JSON shape. Both calls use the same path: a GET reads the profile, and a PUT sends the
 * whole profile and hands back the profile the server answers with.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SYSAREN.Mobile.ApiContracts
{
    public interface IDriverProfileApiClient
    {
        Task<DriverProfile> GetDriverProfileAsync();
        Task<DriverProfile> SaveDriverProfileAsync(DriverProfile profile);
    }

    /// <summary>
    /// The signed-in driver's own profile; the server knows the driver from the bearer token.
    /// </summary>
    public class DriverProfileApiClient : ApiClientBase, IDriverProfileApiClient
    {
        public DriverProfileApiClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { }

        public Task<DriverProfile> GetDriverProfileAsync() => GetAsync<DriverProfile>("driverprofile");
        /// <summary>
        /// The PUT carries every property, and Newtonsoft writes nulls by default, so a field left
        /// null is sent as null.
        /// </summary>
        public Task<DriverProfile> SaveDriverProfileAsync(DriverProfile profile) => SendAsync<DriverProfile>(HttpMethod.Put, "driverprofile", profile);
    }

    public class DriverProfile
    {
        public int Id { get; set; }
        public string Handle { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string MobilePhoneNumber { get; set; }
        public string CompanyName { get; set; }
        public string CompanyPhoneNumber { get; set; }
        public string DotNumber { get; set; }
        public string Mc { get; set; }
        /// <summary>
        /// The nullable ids serialize as null when nothing is chosen, rather than as 0.
        /// </summary>
        public int? EquipmentTypeId { get; set; }
        public string TruckNumber { get; set; }
        public string TrailerNumber { get; set; }
        public string TagNumber { get; set; }
        public int? TagStateId { get; set; }
        public int? ResidencyStatusId { get; set; }
        public string TrailerLength { get; set; }
        public string LengthIfOther { get; set; }
        public bool IsTeam { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// The ids of the chosen endorsements, sent as a JSON array.
        /// </summary>
        public ICollection<int> EndorsementIds { get; set; }
    }
}
