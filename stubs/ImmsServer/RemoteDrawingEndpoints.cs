// Stand-in for the remote-drawing stores: the APS Data Management and OSS calls of the ACC connector, and the Microsoft Graph share calls of the SharePoint connector.
using System.Text;

namespace ImmsServer;

/// <summary>
/// ACC: /data/v1/projects/{project}/… (item tip, a version's downloads, a download, a new download,
/// a download job) with storage links https://{StorageHost}/oss/v2/buckets/…/objects/{key}, and
/// …/signeds3download giving a one-time link. SharePoint: /v1.0/shares/{u!id}/driveItem giving a
/// one-time download URL. Each call but the one-time links needs a bearer token.
/// </summary>
public static class RemoteDrawingEndpoints
{
    public static void Map(WebApplication app)
    {
        var acc = app.MapGroup("data/v1/projects/{project}").AddEndpointFilter(RequireBearer);
        acc.MapGet("items/{item}/tip", (string project, string item, RemoteDrawingStore store) =>
            store.ByItem(project, item) is RemoteDrawing d
                ? Results.Json(new { data = new { type = "versions", id = d.Version, relationships = Storage(store, d) } })
                : Results.NotFound());
        acc.MapGet("versions/{version}/downloads", (string project, string version, HttpRequest request, RemoteDrawingStore store) =>
        {
            if (store.ByVersion(project, version) is not RemoteDrawing d)
                return Results.NotFound();
            string fileType = request.Query["filter[format.fileType]"].FirstOrDefault();
            var list = fileType is null || string.Equals(fileType, d.FileType, StringComparison.OrdinalIgnoreCase) ? new[] { DownloadData(store, store.NewDownload(d), d) } : [];
            return Results.Json(new { data = list });
        });
        acc.MapGet("downloads/{id}", (string id, RemoteDrawingStore store) =>
            store.Download(id) is RemoteDrawing d ? Results.Json(new { data = DownloadData(store, id, d) }) : Results.NotFound());
        acc.MapPost("downloads", async (string project, HttpRequest request, RemoteDrawingStore store) =>
        {
            using var body = await System.Text.Json.JsonDocument.ParseAsync(request.Body);
            var data = body.RootElement.GetProperty("data");
            string version = data.GetProperty("relationships").GetProperty("source").GetProperty("data").GetProperty("id").GetString();
            if (store.ByVersion(project, version) is not RemoteDrawing d)
                return Results.NotFound();
            // The job is always created finished here. In the Data Management API a download job
            // runs asynchronously and can still be in progress when it is first read.
            return Results.Json(new { data = new[] { new { type = "jobs", id = store.NewDownload(d), attributes = new { status = "finished" } } } });
        });
        acc.MapGet("jobs/{id}", (string id, RemoteDrawingStore store) =>
            store.Download(id) is null ? Results.NotFound() : Results.Json(new { data = new { type = "jobs", id, attributes = new { status = "finished" } } }));

        app.MapGet("oss/v2/buckets/{bucket}/objects/{key}/signeds3download", (string key, HttpRequest request, RemoteDrawingStore store) =>
            store.ByObject(key) is RemoteDrawing d
                ? Results.Json(new { url = $"{request.Scheme}://{request.Host}/oss/v2/signed/{store.NewSignedLink(d)}" })
                : Results.NotFound()).AddEndpointFilter(RequireBearer);
        app.MapGet("oss/v2/signed/{key}", (string key, RemoteDrawingStore store) => Content(store.TakeSignedLink(key)));

        app.MapGet("v1.0/shares/{shareId}/driveItem", (string shareId, HttpRequest request, RemoteDrawingStore store) =>
        {
            if (!shareId.StartsWith("u!", StringComparison.Ordinal))
                return Results.BadRequest();
            string encoded = shareId[2..].Replace('-', '+').Replace('_', '/');
            string link = Encoding.UTF8.GetString(Convert.FromBase64String(encoded.PadRight(encoded.Length + (4 - encoded.Length % 4) % 4, '=')));
            return store.ByShareLink(link) is RemoteDrawing d
                ? Results.Json(new Dictionary<string, object>
                {
                    ["id"] = d.Item, ["name"] = d.Name, ["size"] = d.Bytes.Length,
                    ["@microsoft.graph.downloadUrl"] = $"{request.Scheme}://{request.Host}/graph/download/{store.NewSignedLink(d)}",
                })
                : Results.NotFound();
        }).AddEndpointFilter(RequireBearer);
        app.MapGet("graph/download/{key}", (string key, RemoteDrawingStore store) => Content(store.TakeSignedLink(key)));
    }

    private static object Storage(RemoteDrawingStore store, RemoteDrawing d) =>
        new { storage = new { data = new { type = "objects", id = d.ObjectKey }, meta = new { link = new { href = $"https://{store.StorageHost}/oss/v2/buckets/wip.dm.prod/objects/{d.ObjectKey}" } } } };

    private static object DownloadData(RemoteDrawingStore store, string id, RemoteDrawing d) =>
        new { type = "downloads", id, attributes = new { format = new { fileType = d.FileType } }, relationships = Storage(store, d) };

    private static IResult Content(RemoteDrawing drawing) =>
        drawing is null ? Results.NotFound() : Results.Bytes(drawing.Bytes, "application/octet-stream", drawing.Name);

    private static async ValueTask<object> RequireBearer(EndpointFilterInvocationContext context, EndpointFilterDelegate next) =>
        string.IsNullOrEmpty(OidcEndpoints.Bearer(context.HttpContext.Request)) ? Results.StatusCode(StatusCodes.Status401Unauthorized) : await next(context);
}
