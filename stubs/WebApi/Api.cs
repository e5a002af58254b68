// Stand-in for the SYSAREN web API and its sign-in services (in memory; sign-in is a plain stand-in with no login form).
// Api: the routes under api/ that the clients in src/ApiContracts call; the driver is the bearer token's driver.
using System.Globalization;
using SYSAREN.Mobile.ApiContracts;

namespace WebApi;

public static class Api
{
    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("/api");
        static Driver D(HttpContext c) => StandInServer.DriverOf(c);
        static IResult OkOr404(object o) => o == null ? Results.NotFound() : Results.Ok(o);
        static IResult Items<T>(IEnumerable<T> items) => Results.Ok(new ItemsResponse<T> { Items = items.ToList() });

        api.MapGet("/identity/account", (HttpContext c) => new AccountResponse { Id = D(c).UserId, Email = D(c).Email });
        api.MapGet("/driverprofile", (HttpContext c, Store s) => s.Profile);
        api.MapPut("/driverprofile", (HttpContext c, Store s, DriverProfile p) => s.SaveProfile(D(c).Id, p));

        // Lookup lists: bare JSON arrays of {id, name}.
        api.MapGet("/equipmenttypes", () => Lookups.EquipmentTypes);
        api.MapGet("/usstates", () => Lookups.UsStates);
        api.MapGet("/residencystatuses", () => Lookups.ResidencyStatuses);
        api.MapGet("/endorsements", () => Lookups.Endorsements);
        api.MapGet("/attachmenttypes/{category:int}", (int category) => category switch
        {
            1 => Results.Ok(Lookups.ProfileAttachmentTypes),
            2 => Results.Ok(Lookups.ShipmentAttachmentTypes),
            _ => Results.NotFound(),
        });

        // Shipments.
        api.MapGet("/shipments/statuses", () => Items(Lookups.ShipmentStatuses));
        api.MapGet("/shipments", (HttpContext c, Store s) => Items(s.ListShipments(D(c).Id, delivered: false)));
        api.MapGet("/shipments/history", (HttpContext c, Store s) => Items(s.ListShipments(D(c).Id, delivered: true)));
        api.MapGet("/shipments/{id:int}", (int id, HttpContext c, Store s) => OkOr404(s.GetShipment(D(c).Id, id)));
        api.MapPost("/shipments", (HttpContext c, Store s, Shipment sh) =>
            sh.StatusId is < 0 or > 4 ? Results.BadRequest("unknown statusId") : Results.Ok(s.InsertShipment(D(c).Id, sh)));
        api.MapPut("/shipments/{id:int}", (int id, HttpContext c, Store s, Shipment sh) =>
            sh.StatusId is < 0 or > 4 ? Results.BadRequest("unknown statusId") : OkOr404(s.UpdateShipment(D(c).Id, id, sh)));
        api.MapPost("/shipments/pause", (HttpContext c, Store s, PauseShipmentsRequest r) => { s.Pause(D(c).Id, r.ShipmentIds, r.Note); return Results.Ok(); });
        api.MapPost("/shipments/resume", (HttpContext c, Store s, ResumeShipmentsRequest r) => { s.Resume(D(c).Id, r.ShipmentIds); return Results.Ok(); });
        api.MapPost("/shipments/locations", (HttpContext c, Store s, InsertLocationRequest r) => { s.AddPosition(D(c).Id, r.Latitude, r.Longitude); return Results.Ok(); });
        api.MapPost("/shipments/{id:int}/notes", (int id, HttpContext c, Store s, ChangeNoteRequest r) =>
            s.AddNote(D(c).Id, id, r?.Text) == null ? Results.NotFound() : Results.Ok());
        // The body (ChangeNoteRequest) is ignored.
        api.MapDelete("/shipments/{id:int}/notes/{noteId:int}", (int id, int noteId, HttpContext c, Store s) =>
            s.DeleteNote(D(c).Id, id, noteId) ? Results.Ok() : Results.NotFound());

        // Attachments.
        string B(HttpContext c) => StandInServer.BaseUrl(c.Request);
        api.MapGet("/attachments/profile/{driverId:int}", (int driverId, HttpContext c, Store s) =>
            driverId != D(c).Id ? Results.StatusCode(403) : Items(s.ProfileAttachments(driverId)));
        api.MapPost("/attachments/profile/{driverId:int}", (int driverId, HttpContext c, Store s, AddAttachmentRequest r) =>
            driverId != D(c).Id ? Results.StatusCode(403) : Results.Ok(s.AddAttachment(driverId, null, r, B(c))));
        api.MapPut("/attachments/profile/{driverId:int}", (int driverId, HttpContext c, Store s, UpdateAttachmentRequest r) =>
            driverId != D(c).Id ? Results.StatusCode(403) : OkOr404(s.UpdateAttachment(driverId, null, r, B(c))));
        api.MapPost("/attachments/shipment/{shipmentId:int}", (int shipmentId, HttpContext c, Store s, AddAttachmentRequest r) =>
            !s.OwnsShipment(D(c).Id, shipmentId) ? Results.NotFound() : Results.Ok(s.AddAttachment(D(c).Id, shipmentId, r, B(c))));
        api.MapPut("/attachments/shipment/{shipmentId:int}", (int shipmentId, HttpContext c, Store s, UpdateAttachmentRequest r) =>
            !s.OwnsShipment(D(c).Id, shipmentId) ? Results.NotFound() : OkOr404(s.UpdateAttachment(D(c).Id, shipmentId, r, B(c))));
        api.MapPost("/attachments/delete", (HttpContext c, Store s, DeleteAttachmentsRequest r) => { s.DeleteAttachments(D(c).Id, r.AttachmentIds); return Results.Ok(); });
        api.MapGet("/attachments/{id:int}", (int id, HttpContext c, Store s) => OkOr404(s.GetAttachment(D(c).Id, id, B(c))));

        // Reverse geocoding: an address made from the coordinates, best first, then a coarser one.
        api.MapGet("/geocoding", (double latitude, double longitude) =>
        {
            string Format(string f) => string.Format(CultureInfo.InvariantCulture, "{0} {1}, {2} {3}",
                Math.Abs(latitude).ToString(f, CultureInfo.InvariantCulture), latitude >= 0 ? "N" : "S",
                Math.Abs(longitude).ToString(f, CultureInfo.InvariantCulture), longitude >= 0 ? "E" : "W");
            return new GeocodingResponse { Addresses = new List<string> { Format("F5"), "near " + Format("F1") } };
        });
    }
}
