/*
 * Turns the records and id sets held by a WorkFormDownloaderConfiguration into DownloadJob objects
 * and hands them to an IDownloadManager. The PDF downloader packs PDF data and then PDF revisions
 * into batches limited to 200 entries or about 10 MiB of summed file size, gives each job a map
 * from SyncId to file digest plus a SHA-512 over that map, and adds jobs one at a time. The native
 * downloader packs up to 1000 data ids per job with no digests and adds all jobs in one call at
 * the end. A data record is used only when it has a SyncId and its Id is in one of the
 * configuration's id sets for its kind, and that set decides its WorkFormDataType; revisions only
 * need a SyncId.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Management.DownloadManager;

public abstract class BaseWorkFormDownloader
{
    private ILogger? logger;
    private readonly IDownloadManager downloadManager;
    protected readonly WorkFormDownloaderConfiguration Configuration;
    protected readonly IProgress<ProgressUpdate>? Progress;
    /// <summary>
    /// Upper bound on entries in the id-to-digest map of one PDF batch.
    /// </summary>
    protected const long MaximumFileIdsPerRequest = 200;
    /// <summary>
    /// Upper bound on accepted records in one native batch.
    /// </summary>
    protected const long MaximumDataIdsPerRequest = 1000;

    protected BaseWorkFormDownloader(
        IDownloadManager downloadManager,
        WorkFormDownloaderConfiguration configuration,
        IProgress<ProgressUpdate>? progress)
    {
        this.downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        Progress = progress;
    }

    /// <summary>
    /// Created on first use with GetType(), so the log category is the concrete downloader rather
    /// than this base class.
    /// </summary>
    protected ILogger Logger => LazyInitializer.EnsureInitialized(ref logger, () => Logging.GetLogger(GetType()));

    /// <summary>
    /// Serializes the map to JSON with SerializeOrderedDigestMap, encodes it as UTF-8 and returns
    /// the 64-byte SHA-512 of those bytes; an empty map still yields a hash.
    /// </summary>
    protected static byte[] GetDigest(IDictionary<long, byte[]> idToDigestMap)
    {
        string jsonString = SimpleCoreJsonSerializer.SerializeOrderedDigestMap(idToDigestMap);
        var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
        using SHA512 sha512 = SHA512.Create();
        byte[] hashByteArray = sha512.ComputeHash(stream);
        stream.Close();
        return hashByteArray;
    }

    /// <summary>
    /// Builds one job with CreateDownloadJob and returns the manager's Add task unchanged, so
    /// callers awaiting it wait for the manager's Add.
    /// </summary>
    protected Task AddDownloadJob(
        DownloadType downloadType,
        byte[] digest,
        long fileSize,
        IDictionary<long, byte[]> idToDigestMap,
        ICollection<WorkFormDataDownloadConfiguration> configurationList,
        CancellationToken ct)
    {
        var downloadJob = CreateDownloadJob(downloadType, digest, fileSize, idToDigestMap, configurationList);
        return downloadManager.Add(downloadJob, ct);
    }

    protected Task AddDownloadJobs(
        IEnumerable<DownloadJob> jobs,
        CancellationToken ct)
    {
        return downloadManager.AddRange(jobs, ct);
    }

    /// <summary>
    /// EntityId is fixed at 0; callers in this file pass null for the digest, map or configuration
    /// list when a job kind has no use for them.
    /// </summary>
    protected static DownloadJob CreateDownloadJob(
        DownloadType downloadType,
        byte[] digest,
        long fileSize,
        IDictionary<long, byte[]> idToDigestMap,
        ICollection<WorkFormDataDownloadConfiguration> configurationList)
    {
        return new DownloadJob
        {
            Type = downloadType,
            EntityId = 0, // Not a generic table record.
            Digest = digest,
            FileSize = fileSize,
            ZipIdDigests = idToDigestMap,
            WorkFormDataConfigElements = configurationList,
        };
    }
}

/// <summary>
/// Handles the process of downloading pdf external form definitions from the server by joining the newly
/// created download jobs in the download queue based on the ZIP size and file count constraints.
/// </summary>
public sealed class WorkFormPdfDownloader : BaseWorkFormDownloader
{
    public WorkFormPdfDownloader(
        IDownloadManager downloadManager,
        WorkFormDownloaderConfiguration configuration,
        IProgress<ProgressUpdate>? progress)
        : base(downloadManager, configuration, progress)
    {
    }

    public async Task DownloadAsync(
        CancellationToken ct = default)
    {
        Stopwatch totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} ...", nameof(WorkFormPdfDownloader));

        // HasWorkFormPdfDataToDownload can be true from non-empty id sets alone while the list is
        // null, so the list is checked here as well.
        if (Configuration.HasWorkFormPdfDataToDownload && Configuration.WorkFormPdfData is not null)
        {
            await DownloadZippedFormDataAsync(DownloadType.WorkFormDataBatchPdf, Configuration.WorkFormPdfData, ct);
        }

        // This property is true only for a non-null, non-empty list, so the list passed on is
        // never null.
        if (Configuration.HasWorkFormPdfRevisionsToDownload)
        {
            await DownloadZippedFormRevisionsAsync(Configuration.WorkFormPdfRevisions, ct);
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", nameof(WorkFormPdfDownloader), totalWatch.Elapsed);
    }

    private async Task DownloadZippedFormDataAsync(
        DownloadType downloadType,
        List<WorkFormPDFData> formData,
        CancellationToken ct)
    {
        Logger.LogDebug("Downloading: {Count} WorkFormPDFData records", formData.Count);

        Progress?.Report(AppResources.GeneratingPdfWorkFormDataDownloadRecords);

        // The cursor runs through the list once; each outer pass builds and queues one batch.
        int cursor = 0;
        while (cursor < formData.Count)
        {
            long sizeCounter = 0;
            Dictionary<long, byte[]> idToDigestMap = new();
            List<WorkFormDataDownloadConfiguration> configurationList = [];
            // Both limits are checked before taking the next record, so the last file can push a
            // batch past 10 MiB; with 9 MiB collected and a 5 MiB file next, that batch ends at 14
            // MiB and the following record starts a new one.
            while (cursor < formData.Count && sizeCounter < 10 * 1024 * 1024L && idToDigestMap.Count < MaximumFileIdsPerRequest)
            {
                WorkFormPDFData workFormPDFData = formData[cursor++];
                // Skipped records move the cursor but add nothing to the size or the count.
                if (workFormPDFData.SyncId is null || !Configuration.PdfDataContainsId(workFormPDFData.Id))
                    continue;

                configurationList.Add(new WorkFormDataDownloadConfiguration
                {
                    WorkFormDataId = workFormPDFData.SyncId.Value,
                    WorkFormDataType = ResolvePdfWorkFormDataType(workFormPDFData.Id),
                });
                idToDigestMap[workFormPDFData.SyncId.Value] = workFormPDFData.File.Digest;
                sizeCounter += workFormPDFData.File.Size;
            }

            // The job digest is the hash of this batch's map and its size is the summed file
            // sizes.
            await AddDownloadJob(downloadType, GetDigest(idToDigestMap), sizeCounter, idToDigestMap, configurationList, ct);
            // Counts records not yet examined; with 450 records and a first batch that stops at
            // cursor 200, it reports 250.
            Progress?.Report(new ProgressUpdate { Message = $"{formData.Count - cursor} {AppResources.RemainingWorkFormPdfData} {AppResources.ToAddToDownloadQueueLowercase}" });
        }
    }

    /// <summary>
    /// Batches like the data path with the same size and count limits, but filters only on SyncId
    /// and sends a null configuration list with the revision zip type.
    /// </summary>
    private async Task DownloadZippedFormRevisionsAsync(
        List<WorkFormPDFRevision> workFormPdfRevisions,
        CancellationToken ct)
    {
        Logger.LogDebug("Downloading: {Count} WorkFormPDFRevision records", workFormPdfRevisions.Count);

        Progress?.Report(AppResources.GeneratingPdfWorkFormRevisionDownloadRecords);

        int cursor = 0;
        while (cursor < workFormPdfRevisions.Count)
        {
            long sizeCounter = 0;
            Dictionary<long, byte[]> idToDigestMap = new();
            while (cursor < workFormPdfRevisions.Count && sizeCounter < 10 * 1024 * 1024L && idToDigestMap.Count < MaximumFileIdsPerRequest)
            {
                WorkFormPDFRevision workFormPDFRevision = workFormPdfRevisions[cursor++];
                if (workFormPDFRevision.SyncId is null)
                    continue;

                idToDigestMap[workFormPDFRevision.SyncId.Value] = workFormPDFRevision.FileMetaData.Digest;
                sizeCounter += workFormPDFRevision.FileMetaData.Size;
            }

            await AddDownloadJob(DownloadType.WorkFormRevisionZip, GetDigest(idToDigestMap), sizeCounter, idToDigestMap, null, ct);
            Progress?.Report(new ProgressUpdate { Message = $"{workFormPdfRevisions.Count - cursor} {AppResources.RemainingWorkFormPdfRevisions} {AppResources.ToAddToDownloadQueueLowercase}" });
        }
    }

    /// <summary>
    /// Sets are tried in a fixed order, device task, PM task, SR form task, then WT form task, so
    /// an id in several sets gets the first match. The throw is not reached from the data loop,
    /// which first checks PdfDataContainsId over the same four sets.
    /// </summary>
    private WorkFormDataType ResolvePdfWorkFormDataType(long workFormDataId)
    {
        if (Configuration.DeviceTaskPdfWorkFormIds.Contains(workFormDataId))
            return WorkFormDataType.DeviceTaskPdf;
        if (Configuration.PmTaskPdfWorkFormIds.Contains(workFormDataId))
            return WorkFormDataType.PmTaskPdf;
        if (Configuration.SrFormTaskPdfWorkFormIds.Contains(workFormDataId))
            return WorkFormDataType.SrFormTaskPdf;
        if (Configuration.WtFormTaskPdfWorkFormIds.Contains(workFormDataId))
            return WorkFormDataType.WtFormTaskPdf;

        throw new InvalidOperationException("workFormDataId is not contained within the configuration");
    }
}

/// <summary>
/// Handles the process of downloading native external form definitions from the server by joining the newly
/// created download jobs in the download queue based on the item count constraint.
/// </summary>
public sealed class WorkFormNativeDownloader : BaseWorkFormDownloader
{
    public WorkFormNativeDownloader(
        IDownloadManager downloadManager,
        WorkFormDownloaderConfiguration configuration,
        IProgress<ProgressUpdate>? progress)
        : base(downloadManager, configuration, progress)
    {
    }

    public async Task DownloadAsync(
        CancellationToken ct = default)
    {
        Stopwatch totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} ...", nameof(WorkFormNativeDownloader));

        // This can be true with a null data list; the called method returns early in that case.
        if (Configuration.HasWorkFormNativeDataToDownload)
        {
            await DownloadNativeFormDataAsync(DownloadType.WorkFormDataBatchNative, Configuration.WorkFormNativeData, ct);
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", nameof(WorkFormNativeDownloader), totalWatch.Elapsed);
    }

    private async Task DownloadNativeFormDataAsync(
        DownloadType downloadType,
        List<WorkFormNativeData>? formData,
        CancellationToken ct)
    {
        if (formData is null)
            return;

        Progress?.Report(AppResources.GeneratingNativeWorkFormDataDownloadRecords);

        Logger.LogDebug("Downloading: {Count} WorkFormNativeData records", formData.Count);

        // The first report shows the full record count before any batching.
        Progress?.Report(new ProgressUpdate { Message = $"{formData.Count} {AppResources.RemainingNativeWorkForms} {AppResources.ToAddToDownloadQueueLowercase}" });

        List<DownloadJob> downloadJobs = [];
        int cursor = 0;
        while (cursor < formData.Count)
        {
            // The batching loop has no await, so cancellation is checked once per batch.
            ct.ThrowIfCancellationRequested();
            var itemCounter = 0;
            List<WorkFormDataDownloadConfiguration> configurationList = [];
            // Only accepted records count toward the limit; 2500 accepted records give jobs of
            // 1000, 1000 and 500.
            while (cursor < formData.Count && itemCounter < MaximumDataIdsPerRequest)
            {
                WorkFormNativeData workFormNativeData = formData[cursor++];
                if (workFormNativeData.SyncId is null || !Configuration.NativeDataContainsId(workFormNativeData.Id))
                    continue;

                configurationList.Add(new WorkFormDataDownloadConfiguration
                {
                    WorkFormDataId = workFormNativeData.SyncId.Value,
                    WorkFormDataType = ResolveNativeWorkFormDataType(workFormNativeData.Id),
                });
                itemCounter++;
            }

            // A pass in which every record was skipped produces no job.
            if (configurationList.Count is not 0)
            {
                // Native jobs carry no digest, no digest map and a size of 0; only the
                // configuration list says what to fetch.
                var job = CreateDownloadJob(downloadType, null, 0, null, configurationList);
                downloadJobs.Add(job);
            }

            Progress?.Report(new ProgressUpdate { Message = $"{formData.Count - cursor} {AppResources.RemainingNativeWorkForms} {AppResources.ToAddToDownloadQueueLowercase}" });
        }

        // All jobs are queued in one AddRange after the whole list has been scanned, so
        // cancellation during the scan leaves none of them queued.
        if (downloadJobs.Count is not 0)
        {
            Progress?.Report(AppResources.AddingNativeWorkFormDataDownloadRecordsToQueue);
            await AddDownloadJobs(downloadJobs, ct);
        }
    }

    /// <summary>
    /// Same lookup order and throw as the PDF resolver, over the native id sets; the data loop
    /// checks NativeDataContainsId first.
    /// </summary>
    private WorkFormDataType ResolveNativeWorkFormDataType(long workFormDataId)
    {
        if (Configuration.DeviceTaskNativeWorkFormIds.Contains(workFormDataId))
            return WorkFormDataType.DeviceTaskNative;
        if (Configuration.PmTaskNativeWorkFormIds.Contains(workFormDataId))
            return WorkFormDataType.PmTaskNative;
        if (Configuration.SrFormTaskNativeWorkFormIds.Contains(workFormDataId))
            return WorkFormDataType.SrFormTaskNative;
        if (Configuration.WtFormTaskNativeWorkFormIds.Contains(workFormDataId))
            return WorkFormDataType.WtFormTaskNative;

        throw new InvalidOperationException("workFormDataId is not contained within the configuration");
    }
}

/// <summary>
/// Configuration needed to fetch work form data.
/// </summary>
public sealed class WorkFormDownloaderConfiguration
{
    /// <summary>
    /// Each id set holds record Ids (not SyncIds) of one task kind in one format; the downloaders
    /// use them to filter records and to pick their WorkFormDataType.
    /// </summary>
    public required HashSet<long> DeviceTaskPdfWorkFormIds { get; init; }
    public required HashSet<long> DeviceTaskNativeWorkFormIds { get; init; }
    public required HashSet<long> PmTaskPdfWorkFormIds { get; init; }
    public required HashSet<long> PmTaskNativeWorkFormIds { get; init; }
    public required HashSet<long> SrFormTaskPdfWorkFormIds { get; init; }
    public required HashSet<long> SrFormTaskNativeWorkFormIds { get; init; }
    public required HashSet<long> WtFormTaskPdfWorkFormIds { get; init; }
    public required HashSet<long> WtFormTaskNativeWorkFormIds { get; init; }
    public required List<WorkFormPDFData>? WorkFormPdfData { get; init; }
    public required List<WorkFormPDFRevision>? WorkFormPdfRevisions { get; init; }
    public required List<WorkFormNativeData>? WorkFormNativeData { get; init; }
    public required List<WorkFormNativeRevision>? WorkFormNativeRevisions { get; init; }

    /// <summary>
    /// True when the Id is in any of the four PDF sets; the PDF data loop uses it to skip records
    /// that match none.
    /// </summary>
    public bool PdfDataContainsId(long workFormDataId)
    {
        return
            DeviceTaskPdfWorkFormIds.Contains(workFormDataId) ||
            PmTaskPdfWorkFormIds.Contains(workFormDataId) ||
            SrFormTaskPdfWorkFormIds.Contains(workFormDataId) ||
            WtFormTaskPdfWorkFormIds.Contains(workFormDataId);
    }

    public bool NativeDataContainsId(long workFormDataId)
    {
        return
            DeviceTaskNativeWorkFormIds.Contains(workFormDataId) ||
            PmTaskNativeWorkFormIds.Contains(workFormDataId) ||
            SrFormTaskNativeWorkFormIds.Contains(workFormDataId) ||
            WtFormTaskNativeWorkFormIds.Contains(workFormDataId);
    }

    /// <summary>
    /// True when the data list has items or any PDF id set has items, so it does not ensure the
    /// list is non-null.
    /// </summary>
    public bool HasWorkFormPdfDataToDownload =>
        (WorkFormPdfData is not null && WorkFormPdfData.Count is not 0) || (
            (DeviceTaskPdfWorkFormIds is not null && DeviceTaskPdfWorkFormIds.Any()) ||
            (PmTaskPdfWorkFormIds is not null && PmTaskPdfWorkFormIds.Any()) ||
            (SrFormTaskPdfWorkFormIds is not null && SrFormTaskPdfWorkFormIds.Any()) ||
            (WtFormTaskPdfWorkFormIds is not null && WtFormTaskPdfWorkFormIds.Any())
        );

    /// <summary>
    /// Like the PDF check: any non-empty native id set makes it true even when the native data list
    /// is null.
    /// </summary>
    public bool HasWorkFormNativeDataToDownload =>
        (WorkFormNativeData is not null && WorkFormNativeData.Count is not 0) || (
            (DeviceTaskNativeWorkFormIds != null && DeviceTaskNativeWorkFormIds.Any()) ||
            (PmTaskNativeWorkFormIds != null && PmTaskNativeWorkFormIds.Any()) ||
            (SrFormTaskNativeWorkFormIds != null && SrFormTaskNativeWorkFormIds.Any()) ||
            (WtFormTaskNativeWorkFormIds != null && WtFormTaskNativeWorkFormIds.Any())
        );

    /// <summary>
    /// True only for a non-null list with at least one revision.
    /// </summary>
    public bool HasWorkFormPdfRevisionsToDownload => WorkFormPdfRevisions is not null && WorkFormPdfRevisions.Count is not 0;

    public bool HasWorkFormNativeRevisionsToDownload => WorkFormNativeRevisions is not null && WorkFormNativeRevisions.Count is not 0;
}

/// <summary>
/// Configuration needed to fetch work form data by type and actual work form data id.
/// </summary>
public sealed class WorkFormDataDownloadConfiguration
{
    public required WorkFormDataType WorkFormDataType { get; init; }

    /// <summary>
    /// Filled by the downloaders with the record's SyncId, not its Id.
    /// </summary>
    public required long WorkFormDataId { get; init; }
}
