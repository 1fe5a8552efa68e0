// Stand-in for the maintenance server: POST File (kept with its SHA-512 digest) and the file downloads (single files and ZIPs by id, filled forms by their data ids).
using System.IO.Compression;
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>
/// Files come in through POST File and go out by the id of the file or of the part that holds
/// it (an update file, a custom-field file, a drawing, a form revision).
/// </summary>
public static class FileEndpoints
{
    public static void Map(RouteGroupBuilder secured)
    {
        secured.MapPost("File", async (HttpRequest request, ServerState state) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            IFormFile file = form.Files["file"] ?? form.Files.FirstOrDefault();
            if (file is null)
                return Results.BadRequest();
            using var buffer = new MemoryStream();
            await file.CopyToAsync(buffer);
            return Wire.List(state, [state.AddFile(file.FileName, file.ContentType, buffer.ToArray())]);
        }).DisableAntiforgery();

        foreach (string what in new[] { "content", "thumbnail" })
        {
            secured.MapGet("{kind}/{id:long}/File/{fileId:long}/" + what, (long fileId, ServerState state) => Send(state, fileId));
            secured.MapGet("{kind}/{id:long}/Update/{updateId:long}/File/{fileId:long}/" + what, (long fileId, ServerState state) => Send(state, fileId));
            secured.MapGet("{kind}/{id:long}/" + what, (long id, ServerState state) => Send(state, id));
        }
        secured.MapGet("{kind}/{taskId:long}/WorkFormImage/{imageId:long}/content", (long imageId, ServerState state) => Send(state, imageId));
        // Blank forms (Drawing|WorkFormRevision/zip) and filled forms ({SR|WT}/FormTask/WorkFormData, {DeviceTask|PMTask}/WorkFormData).
        secured.MapGet("{kind}/zip", (HttpRequest request, ServerState state) => Zip(state, Wire.Longs(request, "id")));
        secured.MapGet("{kind}/WorkFormData", (HttpRequest request, ServerState state) => Zip(state, Wire.Longs(request, "id")));
        secured.MapGet("{kind}/FormTask/WorkFormData", (HttpRequest request, ServerState state) => Zip(state, Wire.Longs(request, "id")));
        // Filled forms by the ids of their data: the PDFs in a ZIP (WorkFormData/batchpdf), the native data with its values (batchnative).
        secured.MapPost("WorkFormData/batchpdf", async (HttpRequest request, ServerState state) => Zip(state, await DataIds(state, request)));
        secured.MapPost("WorkFormData/batchnative", async (HttpRequest request, ServerState state) =>
            Wire.List(state, state.NativeFormData(await DataIds(state, request))));
    }

    private static async Task<HashSet<long>> DataIds(ServerState state, HttpRequest request) =>
        (await Wire.Read<WorkFormDataBatchGet>(state, request)).Elements?.Select(e => e.WorkFormDataId).ToHashSet() ?? [];

    private static IResult Send(ServerState state, long id) =>
        state.File(id) is StoredFile file ? Results.Bytes(file.Content, file.ContentType ?? "application/octet-stream", file.Name) : Results.NotFound();

    /// <summary>A ZIP whose entries are named by the ids asked for; ids without a file are left out.</summary>
    private static IResult Zip(ServerState state, IEnumerable<long> ids)
    {
        var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (long id in ids)
            {
                if (state.File(id) is not StoredFile file)
                    continue;
                using Stream entry = zip.CreateEntry(id.ToString(System.Globalization.CultureInfo.InvariantCulture)).Open();
                entry.Write(file.Content);
            }
        }
        return Results.Bytes(buffer.ToArray(), "application/zip");
    }
}
