// Stand-in for the SYSAREN web API and its sign-in services (in memory; sign-in is a plain stand-in with no login form).
// Store: every piece of the server's state, in memory, behind one lock. Tests read it through
// app.Services.GetRequiredService<Store>(); what it hands out are copies.
using System.Security.Cryptography;
using SYSAREN.Mobile.ApiContracts;

namespace WebApi;

public record Driver(int Id, string UserId, string Email, string GivenName, string FamilyName);
public record PositionReport(int DriverId, double Latitude, double Longitude, DateTimeOffset Time);
public record AuthCode(string Code, int DriverId, string ClientId, string RedirectUri, string CodeChallenge, string Nonce);

public class StoredShipment
{
    public int Id { get; set; }
    public int DriverId { get; set; }
    public string Description { get; set; }
    public string Origin { get; set; }
    public string Destination { get; set; }
    public int StatusId { get; set; }
    public DateTimeOffset? Departed { get; set; }
    public DateTimeOffset? Arrived { get; set; }
    public List<ShipmentNoteResponse> Notes { get; set; } = new();
}

public class StoredAttachment
{
    public int Id { get; set; }
    public int DriverId { get; set; }
    public int? ShipmentId { get; set; }
    public int AttachmentTypeId { get; set; }
    public string FileDescription { get; set; }
    public bool IsPublic { get; set; }
    /// <summary>The size the app announced; after an upload, the bytes' length.</summary>
    public long Size { get; set; }
    /// <summary>The uploaded bytes; null until the blob is written.</summary>
    public byte[] Bytes { get; set; }
    /// <summary>The blob name handed out last (attachment-{id}-{n}).</summary>
    public string BlobName { get; set; }
    public int Uploads { get; set; }
    public StoredAttachment Copy() => (StoredAttachment)MemberwiseClone();
}

public enum BlobWrite { Written, UnknownBlob, BadSignature }

public class Store
{
    public static readonly string[] StatusNames = { "", "Assigned", "In Transit", "Paused", "Delivered" };
    readonly object _lock = new();
    DriverProfile _profile;
    readonly List<StoredShipment> _shipments = new();
    readonly List<StoredAttachment> _attachments = new();
    readonly List<PositionReport> _positions = new();
    readonly Dictionary<string, int> _tokens = new();
    readonly Dictionary<string, AuthCode> _codes = new();
    readonly Dictionary<string, (int AttachmentId, string Sig)> _blobs = new();
    int _nextShipment = 1, _nextAttachment = 1, _nextNote = 1, _nextBlob = 1;

    public Store(string accountEmail)
    {
        Driver = new Driver(1, "driver-1", accountEmail, "Dana", "Driver");
        _profile = new DriverProfile { Id = Driver.Id, Email = accountEmail };
    }

    // ---- for tests ----
    /// <summary>The one account; a test may swap it, e.g. for one without an email.</summary>
    public Driver Driver { get; set; }
    public string AccountEmail => Driver.Email;
    public DriverProfile Profile { get { lock (_lock) return CopyProfile(_profile); } }
    /// <summary>Every shipment as the API shows it, with status, notes and attachments.</summary>
    public IReadOnlyList<Shipment> Shipments { get { lock (_lock) return _shipments.Select(s => View(s, true)).ToList(); } }
    public IReadOnlyList<StoredAttachment> Attachments { get { lock (_lock) return _attachments.Select(a => a.Copy()).ToList(); } }
    public byte[] AttachmentBytes(int attachmentId) { lock (_lock) return _attachments.FirstOrDefault(a => a.Id == attachmentId)?.Bytes; }
    public IReadOnlyList<PositionReport> Positions { get { lock (_lock) return _positions.ToList(); } }
    public IReadOnlyCollection<string> Tokens { get { lock (_lock) return _tokens.Keys.ToList(); } }
    /// <summary>Forgets every access and refresh token, as a restarted server would.</summary>
    public void ForgetTokens() { lock (_lock) _tokens.Clear(); }

    // ---- tokens ----
    public static string NewSecret(int bytes = 24) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    public string IssueToken(int driverId) { var t = NewSecret(); lock (_lock) _tokens[t] = driverId; return t; }
    public Driver DriverOfToken(string token) { lock (_lock) return token != null && _tokens.ContainsKey(token) ? Driver : null; }
    public string IssueCode(string clientId, string redirectUri, string challenge, string nonce)
    {
        var c = NewSecret();
        lock (_lock) _codes[c] = new AuthCode(c, Driver.Id, clientId, redirectUri, challenge, nonce);
        return c;
    }
    /// <summary>A code works once.</summary>
    public AuthCode TakeCode(string code) { lock (_lock) return code != null && _codes.Remove(code, out var c) ? c : null; }

    // ---- profile ----
    public DriverProfile SaveProfile(int driverId, DriverProfile p)
    {
        lock (_lock)
        {
            _profile = CopyProfile(p);
            _profile.Id = Driver.Id;
            _profile.Email = Driver.Email;
            return CopyProfile(_profile);
        }
    }
    static DriverProfile CopyProfile(DriverProfile p)
    {
        return System.Text.Json.JsonSerializer.Deserialize<DriverProfile>(System.Text.Json.JsonSerializer.Serialize(p));
    }

    // ---- shipments ----
    Shipment View(StoredShipment s, bool details) => new()
    {
        Id = s.Id, Description = s.Description, Origin = s.Origin, Destination = s.Destination,
        StatusId = s.StatusId, StatusName = s.StatusId is >= 1 and <= 4 ? StatusNames[s.StatusId] : null,
        State = s.StatusId == 3 ? ShipmentState.Paused : s.StatusId == 4 ? ShipmentState.Completed : ShipmentState.Active,
        Departed = s.Departed, Arrived = s.Arrived,
        Attachments = details ? _attachments.Where(a => a.ShipmentId == s.Id).Select(AttachmentView).ToList() : null,
        Notes = details ? s.Notes.Select(n => new ShipmentNoteResponse { Id = n.Id, Text = n.Text, DateTime = n.DateTime }).ToList() : null,
    };
    StoredShipment Find(int driverId, int id) => _shipments.FirstOrDefault(s => s.Id == id && s.DriverId == driverId);

    public List<Shipment> ListShipments(int driverId, bool delivered)
    {
        lock (_lock) return _shipments.Where(s => s.DriverId == driverId && (s.StatusId == 4) == delivered).Select(s => View(s, false)).ToList();
    }
    public Shipment GetShipment(int driverId, int id) { lock (_lock) { var s = Find(driverId, id); return s == null ? null : View(s, true); } }
    public Shipment InsertShipment(int driverId, Shipment r)
    {
        lock (_lock)
        {
            var now = DateTimeOffset.UtcNow;
            var s = new StoredShipment
            {
                Id = _nextShipment++, DriverId = driverId, Description = r.Description, Origin = r.Origin, Destination = r.Destination,
                StatusId = r.StatusId == 0 ? 1 : r.StatusId, Departed = now, Arrived = r.StatusId == 4 ? now : null,
            };
            _shipments.Add(s);
            return View(s, true);
        }
    }
    public Shipment UpdateShipment(int driverId, int id, Shipment r)
    {
        lock (_lock)
        {
            var s = Find(driverId, id);
            if (s == null) return null;
            if (r.StatusId == 4 && s.StatusId != 4) s.Arrived = DateTimeOffset.UtcNow;
            (s.Description, s.Origin, s.Destination) = (r.Description, r.Origin, r.Destination);
            if (r.StatusId != 0) s.StatusId = r.StatusId;
            return View(s, true);
        }
    }
    public void Pause(int driverId, IEnumerable<int> ids, string note)
    {
        lock (_lock)
            foreach (var s in (ids ?? []).Select(i => Find(driverId, i)).Where(s => s != null))
            {
                s.StatusId = 3;
                if (!string.IsNullOrEmpty(note)) s.Notes.Add(NewNote(note));
            }
    }
    public void Resume(int driverId, IEnumerable<int> ids)
    {
        lock (_lock)
            foreach (var s in (ids ?? []).Select(i => Find(driverId, i)).Where(s => s?.StatusId == 3))
                s.StatusId = 2;
    }
    ShipmentNoteResponse NewNote(string text) => new() { Id = _nextNote++, Text = text, DateTime = DateTimeOffset.UtcNow };
    public ShipmentNoteResponse AddNote(int driverId, int shipmentId, string text)
    {
        lock (_lock) { var s = Find(driverId, shipmentId); if (s == null) return null; var n = NewNote(text); s.Notes.Add(n); return n; }
    }
    public bool DeleteNote(int driverId, int shipmentId, int noteId)
    {
        lock (_lock) return Find(driverId, shipmentId)?.Notes.RemoveAll(n => n.Id == noteId) > 0;
    }
    public void AddPosition(int driverId, double lat, double lon) { lock (_lock) _positions.Add(new(driverId, lat, lon, DateTimeOffset.UtcNow)); }
    public bool OwnsShipment(int driverId, int shipmentId) { lock (_lock) return Find(driverId, shipmentId) != null; }

    // ---- attachments ----
    static Attachment AttachmentView(StoredAttachment a) => new()
    {
        Id = a.Id, AttachmentTypeId = a.AttachmentTypeId, DriverId = a.DriverId, FileDescription = a.FileDescription, IsPublic = a.IsPublic,
    };
    public List<AttachmentsListItem> ProfileAttachments(int driverId)
    {
        lock (_lock)
            return _attachments.Where(a => a.DriverId == driverId && a.ShipmentId == null).Select(a => new AttachmentsListItem
            {
                Id = a.Id, AttachmentTypeId = a.AttachmentTypeId, DriverId = a.DriverId, ShipmentId = a.ShipmentId,
                FileDescription = a.FileDescription, IsPublic = a.IsPublic,
            }).ToList();
    }
    /// <summary>Creates an attachment (shipmentId null: a profile one) and hands out where to upload it.</summary>
    public AddAttachmentResponse AddAttachment(int driverId, int? shipmentId, AddAttachmentRequest r, string baseUrl)
    {
        lock (_lock)
        {
            var a = new StoredAttachment { Id = _nextAttachment++, DriverId = driverId, ShipmentId = shipmentId };
            _attachments.Add(a);
            return Change(a, r, baseUrl);
        }
    }
    /// <summary>Null when the attachment isn't the driver's one in that place (profile, or that shipment).</summary>
    public AddAttachmentResponse UpdateAttachment(int driverId, int? shipmentId, UpdateAttachmentRequest r, string baseUrl)
    {
        lock (_lock)
        {
            var a = _attachments.FirstOrDefault(x => x.Id == r.AttachmentId && x.DriverId == driverId && x.ShipmentId == shipmentId);
            return a == null ? null : Change(a, r, baseUrl);
        }
    }
    AddAttachmentResponse Change(StoredAttachment a, AddAttachmentRequest r, string baseUrl)
    {
        (a.AttachmentTypeId, a.FileDescription, a.IsPublic, a.Size) = (r.AttachmentTypeId, r.FileDescription, r.IsPublic, r.Size);
        a.BlobName = $"attachment-{a.Id}-{_nextBlob++}";
        var sig = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)); // like a real SAS signature: + / = included
        _blobs[a.BlobName] = (a.Id, sig);
        return new AddAttachmentResponse { Id = a.Id, Url = baseUrl + "blobs/" + a.BlobName, Token = Sas("cw", sig) };
    }
    static string Sas(string permissions, string sig) =>
        $"sv=2018-03-28&sr=b&sp={permissions}&se={Uri.EscapeDataString(DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ"))}&sig={Uri.EscapeDataString(sig)}";
    public void DeleteAttachments(int driverId, IEnumerable<int> ids)
    {
        lock (_lock)
        {
            var set = (ids ?? []).ToHashSet();
            _attachments.RemoveAll(a => a.DriverId == driverId && set.Contains(a.Id));
        }
    }
    public GetAttachmentResponse GetAttachment(int driverId, int id, string baseUrl)
    {
        lock (_lock)
        {
            var a = _attachments.FirstOrDefault(x => x.Id == id && x.DriverId == driverId);
            if (a == null) return null;
            return new GetAttachmentResponse { Attachment = AttachmentView(a), Url = $"{baseUrl}blobs/{a.BlobName}?{Sas("r", _blobs[a.BlobName].Sig)}" };
        }
    }

    // ---- blobs ----
    public BlobWrite WriteBlob(string name, string sig, byte[] bytes)
    {
        lock (_lock)
        {
            if (!_blobs.TryGetValue(name, out var b)) return BlobWrite.UnknownBlob;
            if (sig != b.Sig) return BlobWrite.BadSignature;
            var a = _attachments.FirstOrDefault(x => x.Id == b.AttachmentId);
            if (a == null) return BlobWrite.UnknownBlob;
            (a.Bytes, a.Size) = (bytes, bytes.Length);
            a.Uploads++;
            return BlobWrite.Written;
        }
    }
}
