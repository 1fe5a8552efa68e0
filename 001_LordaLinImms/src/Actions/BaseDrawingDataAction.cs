/*
 * Queues drawing file downloads in batches limited by count and size, then waits for the download
 * manager to drain them. Execute asks the subclass for candidate drawings and keeps those whose
 * digest the drawing manager does not already match. It packs them into DrawingBatch jobs, each
 * identified by a SHA-512 digest of its id-to-digest map, and reports progress after each job.
 * Both injected managers are required at construction.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

using Microsoft.Extensions.Logging;

using System.Text;

namespace LordaLin.Imms.Actions;

public abstract class BaseDrawingDataAction(IDrawingManager drawingManager, IDownloadManager downloadManager) : IDataAction
{
    /// <summary>
    /// Created on first use by Logger, so the logger category is the concrete subclass type rather
    /// than this base class.
    /// </summary>
    private ILogger? logger;

    private readonly IDrawingManager drawingManager =
        drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
    private readonly IDownloadManager downloadManager =
        downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));

    private const long MaximumIdsPerRequest = 200;

    protected ILogger Logger => LazyInitializer.EnsureInitialized(ref logger,
        () => LordaLin.Imms.Diagnostics.Logging.GetLogger(GetType()));

    public IProgress<ProgressUpdate>? Progress { get; init; }

    public async Task Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        long totalStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

        Logger.LogInformation("Executing {TypeName} ...", GetType().Name);

        Progress?.Report(new()
        {
            Message = AppResources.GeneratingDrawingDownloads
        });

        var drawings = await GetDrawingsAsync(dc, ct);
        if (drawings.Count == 0)
        {
            Logger.LogInformation("{TypeName} completed. No drawings downloaded. Elapsed: {Elapsed}",
                GetType().Name, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
            return;
        }

        // Drawings with no sync id or no file metadata are dropped, as are those the drawing
        // manager reports as matching, so only changed or missing files reach the queue.
        var drawingsToDownloadList = drawings
            .Where(it => it.SyncId.HasValue && it.FileMetaData is not null && !drawingManager.DigestMatch(
                it.SyncId!.Value, it.FileMetaData.Digest)).ToList();
        if (drawingsToDownloadList.Count == 0)
        {
            Logger.LogInformation("{TypeName} completed. No drawings downloaded. Elapsed: {Elapsed}",
                GetType().Name, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
            return;
        }

        Logger.LogInformation("Downloading: {Count} Drawing records", drawingsToDownloadList.Count);

        Progress?.Report(new()
        {
            Message = $"{drawingsToDownloadList.Count} {AppResources.RemainingDrawingsToAddToDownloadQueue}"
        });

        int drawingIndex = 0;
        while (drawingIndex < drawingsToDownloadList.Count)
        {
            // Pack as many drawings as fit within the per-request id and byte caps.
            long batchBytes = 0;
            var batchIdMap = new Dictionary<long, byte[]>();
            // The byte cap is checked before each addition, so a batch can overshoot it by one
            // drawing: at 10,000,000 bytes, a further 2,000,000-byte drawing is still added,
            // giving 12,000,000. A batch closes at 200 ids, at 10,485,760 bytes or more, or at the
            // end of the list.
            while (drawingIndex < drawingsToDownloadList.Count &&
                   batchBytes < 10485760L && batchIdMap.Count < MaximumIdsPerRequest)
            {
                var drawing = drawingsToDownloadList[drawingIndex++];
                if (drawing.SyncId.HasValue)
                {
                    Logger.LogDebug("{TypeName} adding drawing {DrawingName} to download queue",
                        GetType().Name, drawing.Name);
                    // Keyed by sync id, so a repeated id replaces the earlier entry while its size
                    // is still added to batchBytes.
                    batchIdMap[drawing.SyncId.Value] = drawing.FileMetaData!.Digest;
                    batchBytes += drawing.FileMetaData.Size;
                }
            }

            if (batchIdMap.Count == 0)
                continue;

            // FileSize is the summed sizes of the drawings packed into this batch.
            await AddDownloadJob(DownloadType.DrawingBatch, GetDigest(batchIdMap), batchBytes, batchIdMap, ct);
            int remaining = drawingsToDownloadList.Count - drawingIndex;
            Progress?.Report(new ProgressUpdate
            {
                Message = $"{remaining} {AppResources.RemainingDrawingsToAddToDownloadQueue}"
            });
        }

        Logger.LogInformation("Added {Count} Drawing records to download manager", drawingsToDownloadList.Count);

        Progress?.Report(new()
        {
            Message = AppResources.DownloadingDrawings
        });

        // Execute does not return until the queue is empty or blocked, so completion is logged
        // only after the queued work has finished or stalled.
        await downloadManager.WhenQueueIsEmptyOrBlockedWithoutRecoveryBackoff(ct);

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            GetType().Name, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
    }

    protected abstract Task<List<Drawing>> GetDrawingsAsync(DataContext dc, CancellationToken ct);

    /// <summary>
    /// Serializes the map, encodes it as UTF-8 and returns its 64-byte SHA-512 hash, so maps that
    /// serialize alike give equal job digests.
    /// </summary>
    private static byte[] GetDigest(IDictionary<long, byte[]> idToDigestMap)
    {
        string map = SimpleCoreJsonSerializer.SerializeOrderedDigestMap(idToDigestMap);
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(map));
        using System.Security.Cryptography.SHA512 sha512 = System.Security.Cryptography.SHA512.Create();
        byte[] hash = sha512.ComputeHash(stream);
        stream.Close();
        return hash;
    }

    private Task AddDownloadJob(DownloadType downloadType, byte[] digest, long fileSize,
        IDictionary<long, byte[]> idToDigestMap, CancellationToken ct)
    {
        // The drawings travel in ZipIdDigests, and EntityId is set to 0 in place of a single
        // entity id.
        var job = new DownloadJob
        {
            Type = downloadType,
            EntityId = 0,
            Digest = digest,
            FileSize = fileSize,
            ZipIdDigests = idToDigestMap
        };

        return downloadManager.Add(job, ct);
    }
}
