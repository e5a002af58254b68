// Stand-in for the SYSAREN web API and its sign-in services (in memory; sign-in is a plain stand-in with no login form).
// StandInServer: builds the app (settings: --urls http://localhost:PORT, --account EMAIL), checks the bearer token
// on every /api route, and serves the blob storage that attachment uploads go to.
using System.Security.Cryptography;

namespace WebApi;

public static class StandInServer
{
    public const string DefaultAccount = "driver@beltevex.test";

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args ?? []);
        var account = builder.Configuration["account"];
        builder.Services.AddSingleton(new Store(string.IsNullOrWhiteSpace(account) ? DefaultAccount : account.Trim()));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();

        // Every /api route needs "Authorization: Bearer TOKEN" with a token this server issued.
        app.Use(async (ctx, next) =>
        {
            if (ctx.Request.Path.StartsWithSegments("/api"))
            {
                var driver = ctx.RequestServices.GetRequiredService<Store>().DriverOfToken(BearerToken(ctx.Request));
                if (driver == null)
                {
                    ctx.Response.StatusCode = 401;
                    ctx.Response.Headers.WWWAuthenticate = "Bearer";
                    return;
                }
                ctx.Items[typeof(Driver)] = driver;
            }
            await next(ctx);
        });

        SignIn.Map(app);
        Api.Map(app);
        MapBlobs(app);
        return app;
    }

    /// <summary>scheme://host:port/ of the incoming request: the base of every URL the server hands out.</summary>
    public static string BaseUrl(HttpRequest r) => $"{r.Scheme}://{r.Host}/";

    public static string BearerToken(HttpRequest r)
    {
        var h = r.Headers.Authorization.ToString();
        return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : null;
    }

    public static Driver DriverOf(HttpContext ctx) => (Driver)ctx.Items[typeof(Driver)];

    // Blob storage as WindowsAzure.Storage's CloudBlockBlob uses it: one PUT with the SAS (plus api-version) in the
    // query; the answer must be exactly 201.
    static void MapBlobs(WebApplication app)
    {
        app.MapPut("/blobs/{name}", async (string name, HttpContext ctx, Store store) =>
        {
            using var ms = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(ms);
            var bytes = ms.ToArray();
            var md5 = Convert.ToBase64String(MD5.HashData(bytes));
            var sentMd5 = ctx.Request.Headers["Content-MD5"].ToString();
            if (sentMd5.Length > 0 && sentMd5 != md5)
                return Results.Text("Md5Mismatch", statusCode: 400);
            switch (store.WriteBlob(name, ctx.Request.Query["sig"], bytes))
            {
                case BlobWrite.UnknownBlob: return Results.NotFound();
                case BlobWrite.BadSignature: return Results.StatusCode(403);
            }
            var h = ctx.Response.Headers;
            h.ETag = $"\"0x{DateTime.UtcNow.Ticks:X}\"";
            h.LastModified = DateTime.UtcNow.ToString("R");
            h["Content-MD5"] = md5;
            h["x-ms-request-id"] = Guid.NewGuid().ToString();
            h["x-ms-version"] = "2018-03-28";
            h["x-ms-request-server-encrypted"] = "true";
            return Results.StatusCode(201);
        });
    }
}
