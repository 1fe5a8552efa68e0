/*
 * Downloads one drawing by sync id and stores it through the drawing manager with the given
 * digest. If a remote download service is supplied and the local Drawing row has a RemoteFileURL,
 * that service handles the download. Otherwise, or when the service reports NotRemote, the file
 * comes from the server's drawing endpoint. HttpRequestException raised inside Execute's try block
 * is logged and ignored. Remote HTTP and JSON failures, and unsuccessful remote results, are
 * rethrown as RemoteDrawingException.
 */
using Microsoft.EntityFrameworkCore;
using System.Net.Http;
using System.Text.Json;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.RemoteDrawings;

namespace LordaLin.Imms.Actions.Network;

public sealed class DownloadDrawingNetworkAction : AbstractNetworkAction, INetworkAction
{
    private readonly IDrawingManager drawingManager;
    private readonly IRemoteDrawingDownloadService? remoteDrawingDownloadService;
    private readonly long drawingSyncId;
    private readonly byte[] digest;

    public DownloadDrawingNetworkAction(IDrawingManager drawingManager, long drawingSyncId, byte[] digest, IRemoteDrawingDownloadService? remoteDrawingDownloadService = null)
    {
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));

        // A sync id of 0 is rejected, so both the database lookup and the server request always
        // use a nonzero id.
        if (drawingSyncId == 0) throw new ArgumentNullException(nameof(drawingSyncId));

        this.drawingSyncId = drawingSyncId;

        this.digest = digest ?? throw new ArgumentNullException(nameof(digest));

        // This service is optional. When it is null, TryDownloadRemoteDrawing returns false at
        // once and every download goes to the server endpoint.
        this.remoteDrawingDownloadService = remoteDrawingDownloadService;
    }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        if (dc is null) throw new ArgumentNullException(nameof(dc));

        if (client is null) throw new ArgumentNullException(nameof(client));

        try
        {
            // True means the remote service reported success, so the server request and the save
            // below are skipped.
            if (await TryDownloadRemoteDrawing(dc, ct)) return;

            using var result = await client.Drawing.FileContent(drawingSyncId, ct);

            // Checked before saving, so a cancelled request leaves the stored drawing untouched.
            ct.ThrowIfCancellationRequested();

            await drawingManager.Save(drawingSyncId, result.Content, digest, ct);
        }
        catch (HttpRequestException e)
        {
            ExceptionHandler.OnIgnoredException(e);
        }
    }

    private async Task<bool> TryDownloadRemoteDrawing(DataContext dc, CancellationToken ct)
    {
        if (remoteDrawingDownloadService is null) return false;

        // AsNoTracking keeps this read-only lookup out of the context's change tracker. The first
        // row with the matching sync id is used.
        var drawing = await dc.Set<Data.Entities.Drawing>()
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.SyncId == drawingSyncId, ct);

        // A missing row or a blank RemoteFileURL falls back to the server endpoint.
        if (drawing is null || string.IsNullOrWhiteSpace(drawing.RemoteFileURL)) return false;

        RemoteDrawingDownloadResult result;

        try
        {
            result = await remoteDrawingDownloadService.DownloadAsync(drawing, digest, ct);
        }
        catch (Exception e) when (e is HttpRequestException or JsonException)
        {
            // HTTP and JSON failures are logged first, then turned into a download-failed
            // exception.
            ExceptionHandler.OnIgnoredException(e);

            Uri? uri;
            // TryCreate leaves uri null when the stored URL is not absolute, so DownloadFailed can
            // receive null.
            Uri.TryCreate(drawing.RemoteFileURL, UriKind.Absolute, out uri);
            throw RemoteDrawingException.DownloadFailed(uri);
        }

        // NotRemote is treated as a fallback to the server endpoint, not as an error.
        if (result.ErrorCode == RemoteDrawingErrorCode.NotRemote)
        {
            return false;
        }

        if (!result.IsSuccess)
        {
            // Every other unsuccessful result becomes an exception built from that result.
            throw RemoteDrawingException.FromResult(result);
        }

        return true;
    }
}
