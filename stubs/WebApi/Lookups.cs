// Stand-in for the SYSAREN web API and its sign-in services (in memory; sign-in is a plain stand-in with no login form).
// Lookups: the server's fixed lists, as plain data.
using SYSAREN.Mobile.ApiContracts;

namespace WebApi;

public static class Lookups
{
    public static readonly EquipmentType[] EquipmentTypes = List<EquipmentType>(
        (1, "Dry Van"), (2, "Reefer"), (3, "Flatbed"), (4, "Step Deck"), (5, "Tanker"), (6, "Power Only"));

    public static readonly ResidencyStatus[] ResidencyStatuses = List<ResidencyStatus>(
        (1, "US Citizen"), (2, "Permanent Resident"), (3, "Work Visa"));

    public static readonly Endorsement2[] Endorsements = List<Endorsement2>(
        (1, "H - Hazardous Materials"), (2, "N - Tank Vehicle"), (3, "P - Passenger"),
        (4, "S - School Bus"), (5, "T - Double/Triple Trailers"), (6, "X - Tank + Hazmat"));

    /// <summary>Category 1: profile attachments.</summary>
    public static readonly AttachmentType[] ProfileAttachmentTypes = List<AttachmentType>(
        (15001, "Driver License"), (15002, "Medical Card"), (15003, "Insurance"), (15004, "Vehicle Registration"));

    /// <summary>Category 2: shipment attachments; 15100 is the one a delivery needs.</summary>
    public static readonly AttachmentType[] ShipmentAttachmentTypes = List<AttachmentType>(
        (15101, "Bill of Lading"), (15102, "Photo of Cargo"), (15103, "Damage Report"), (15100, "Proof of Delivery"));

    public static readonly UsState[] UsStates = "Alabama,Alaska,Arizona,Arkansas,California,Colorado,Connecticut,Delaware,District of Columbia,Florida,Georgia,Hawaii,Idaho,Illinois,Indiana,Iowa,Kansas,Kentucky,Louisiana,Maine,Maryland,Massachusetts,Michigan,Minnesota,Mississippi,Missouri,Montana,Nebraska,Nevada,New Hampshire,New Jersey,New Mexico,New York,North Carolina,North Dakota,Ohio,Oklahoma,Oregon,Pennsylvania,Rhode Island,South Carolina,South Dakota,Tennessee,Texas,Utah,Vermont,Virginia,Washington,West Virginia,Wisconsin,Wyoming"
        .Split(',').Select((name, i) => new UsState { Id = i + 1, Name = name }).ToArray();

    public static readonly ShipmentStatus[] ShipmentStatuses =
        Enumerable.Range(1, 4).Select(i => new ShipmentStatus { Id = i, Name = Store.StatusNames[i] }).ToArray();

    static T[] List<T>(params (int Id, string Name)[] items) where T : new() =>
        items.Select(x =>
        {
            var t = new T();
            typeof(T).GetProperty("Id").SetValue(t, x.Id);
            typeof(T).GetProperty("Name").SetValue(t, x.Name);
            return t;
        }).ToArray();
}
