/*
 * Collects the PDF work-form files still needed for one device and its sub-devices, then passes
 * them to a composite downloader. Execute resolves the device ids first. From those it finds the
 * cases reached through device issues, and then the work tickets of those cases. Each id set
 * limits the task queries for its level. GetInProgressFormDataAsync fills the four per-kind id
 * fields as a side effect, so Execute must call it before building the downloader configuration.
 * Revisions come from two places: the pending form data and the current forms of open tasks. These
 * are merged into one set, and anything whose file digest the file manager already reports as
 * existing is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Actions;

/// <summary>
/// DataAction to download all in progress WorkFormPDF entities for a device, case, and work ticket entities
/// </summary>
public sealed class BatchWorkFormPdfDataAction : IDataAction
{
    private readonly long deviceId;
    private readonly IDownloadManager downloadManager;
    private readonly IFileManager fileManager;
    private readonly ILogger logger = Logging.GetLogger<BatchWorkFormPdfDataAction>();
    /// <summary>
    /// These four lists hold form data ids per task kind. GetInProgressFormDataAsync replaces them,
    /// and Execute later copies them into the configuration.
    /// </summary>
    private List<long> deviceTaskWorkFormIds = [];
    private List<long> pmTaskWorkFormIds = [];
    private List<long> srFormTaskWorkFormIds = [];
    private List<long> wtFormTaskWorkFormIds = [];

    private const string TypeName = nameof(BatchWorkFormPdfDataAction);

    public BatchWorkFormPdfDataAction(IFileManager fileManager, IDownloadManager downloadManager, long id)
    {
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
        // This id is matched against Device.SyncId in GetDeviceAsync, not against Device.Id.
        deviceId = id;
    }

    /// <inheritdoc/>
    public async Task Execute(DataContext dc, CancellationToken ct = default)
    {
        if (dc is null)
            throw new ArgumentNullException(nameof(dc));

        var totalStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // A device that is not found stops the action before any further query runs.
        var device = await GetDeviceAsync(dc, ct) ?? throw new InvalidOperationException("device");
        List<long> deviceIds;

        // When there is no usable materialized path, the scope is just this device. That is the
        // only route by which a disabled device can be included.
        if (device.MaterializedPath is null || string.IsNullOrWhiteSpace(device.MaterializedPath.Path))
        {
            deviceIds = [device.Id];
        }
        else
        {
            // Devices are matched by path prefix. For example, a root path "/1/4/" selects both
            // "/1/4/" and "/1/4/9/", as long as each device is not disabled.
            deviceIds = await GetDeviceIdsAsync(dc, device, ct);
        }

        List<long> caseIds = await GetCaseIdsAsync(dc, deviceIds, ct);
        List<long> workTicketIds = await GetWorkTicketIdsAsync(dc, caseIds, ct);
        // This call must come before the configuration is built, because it sets the per-kind id
        // fields that the configuration reads.
        List<WorkFormPDFData> formData = await GetInProgressFormDataAsync(dc, deviceIds, caseIds, workTicketIds, ct);
        List<WorkFormPDFRevision> formRevisionsTask = await GetFormDataRevisionsAsync(dc, formData, ct);
        // All queries run on the same tracking context, so a revision reached through both form
        // data and open tasks is the same instance, and the set keeps it once.
        HashSet<WorkFormPDFRevision> formRevisions = [.. formRevisionsTask];
        HashSet<WorkFormPDFRevision> openTaskFormDataTask = await GetOpenTaskFormRevisionsAsync(dc, deviceIds, caseIds, workTicketIds, ct);
        formRevisions.UnionWith(openTaskFormDataTask);

        var configuration = new WorkFormDownloaderConfiguration
        {
            DeviceTaskPdfWorkFormIds = [.. deviceTaskWorkFormIds],
            PmTaskPdfWorkFormIds = [.. pmTaskWorkFormIds],
            SrFormTaskPdfWorkFormIds = [.. srFormTaskWorkFormIds],
            WtFormTaskPdfWorkFormIds = [.. wtFormTaskWorkFormIds],
            WorkFormPdfData = formData,
            WorkFormPdfRevisions = [.. formRevisions],
            // This batch loads PDF forms only.
            DeviceTaskNativeWorkFormIds = [],
            PmTaskNativeWorkFormIds = [],
            SrFormTaskNativeWorkFormIds = [],
            WtFormTaskNativeWorkFormIds = [],
            WorkFormNativeData = null,
            WorkFormNativeRevisions = null
        };

        // No progress reporter is passed. The native-form parts of the configuration are left
        // empty or null.
        var routine = new WorkFormCompositeDownloader(downloadManager, configuration, progress: null);
        await routine.DownloadAsync(ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
    }

    private Task<Device?> GetDeviceAsync(DbContext dc, CancellationToken ct)
    {
        return dc
            .Set<Device>()
            .Include(it => it.MaterializedPath)
            .FirstOrDefaultAsync(it => it.SyncId == deviceId, ct);
    }

    private static Task<List<long>> GetDeviceIdsAsync(DbContext dc, Device device, CancellationToken ct)
    {
        return dc
            .Set<Device>()
            .Where(it => it.MaterializedPath != null && it.MaterializedPath.Path.StartsWith(device.MaterializedPath!.Path) && !it.Disabled)
            .Select(it => it.Id)
            .ToListAsync(ct);
    }

    private static Task<List<long>> GetCaseIdsAsync(DbContext dc, ICollection<long> deviceIds, CancellationToken ct)
    {
        // An empty input returns an empty list without touching the database. Distinct is applied
        // to the cases before taking ids, so a case with several issues on these devices appears
        // once.
        return deviceIds.Count == 0
            ? Task.FromResult(new List<long>())
            : dc
                .Set<DeviceIssue>()
                .Where(it => deviceIds.Contains(it.Device.Id))
                .Select(it => it.Sr)
                .Distinct()
                .Select(it => it.Id)
                .ToListAsync(ct);
    }

    private static Task<List<long>> GetWorkTicketIdsAsync(DbContext dc, ICollection<long> caseIds, CancellationToken ct)
    {
        // Selects the work tickets belonging to any of the cases found above. No cases means no
        // tickets, with no query.
        return caseIds.Count == 0
            ? Task.FromResult(new List<long>())
            : dc
                .Set<WT>()
                .Where(it => caseIds.Contains(it.Sr.Id))
                .Select(it => it.Id)
                .ToListAsync(ct);
    }

    /// <summary>
    /// Runs the four per-kind queries in sequence and stores each result in its field. It then
    /// loads form data for the union of the four results.
    /// </summary>
    private async Task<List<WorkFormPDFData>> GetInProgressFormDataAsync(DbContext dc, ICollection<long> deviceIds, ICollection<long> caseIds, ICollection<long> workTicketIds, CancellationToken ct)
    {
        deviceTaskWorkFormIds = await GetInProgressDeviceTaskFormRevisionIds(dc, deviceIds, ct);
        pmTaskWorkFormIds = await GetInProgressPmTaskFormRevisionIds(dc, deviceIds, ct);
        srFormTaskWorkFormIds = await GetInProgressSrFormTaskFormRevisionIds(dc, caseIds, ct);
        wtFormTaskWorkFormIds = await GetInProgressWtFormTaskFormRevisionIds(dc, workTicketIds, ct);

        // The union removes ids shared across kinds. An id found by both a device task and a WT
        // form task is loaded once, but it stays in both per-kind lists.
        HashSet<long> formDataIds = [];
        formDataIds.UnionWith(deviceTaskWorkFormIds);
        formDataIds.UnionWith(pmTaskWorkFormIds);
        formDataIds.UnionWith(srFormTaskWorkFormIds);
        formDataIds.UnionWith(wtFormTaskWorkFormIds);

        return await GetWorkFormDataAsync(dc, formDataIds, ct);
    }

    /// <summary>
    /// The selected values are form data ids, which GetWorkFormDataAsync matches against
    /// WorkFormPDFData.Id. Only tasks that have form data and belong to the given devices are
    /// queried.
    /// </summary>
    private static Task<List<long>> GetInProgressDeviceTaskFormRevisionIds(DbContext dc, ICollection<long> deviceIds, CancellationToken ct)
    {
        if (deviceIds.Count == 0)
            return Task.FromResult(new List<long>());

        return dc
            .Set<DeviceTask>()
            .Where(it => it.FormData != null && deviceIds.Contains(it.Device.Id))
            .GetInProgressTasks()
            .Select(it => it.FormData!.Id)
            .ToListAsync(ct);
    }

    /// <summary>
    /// PM tasks link to a device through a nullable DeviceId. Tasks without a device are excluded
    /// before the Contains check.
    /// </summary>
    private static Task<List<long>> GetInProgressPmTaskFormRevisionIds(DbContext dc, ICollection<long> deviceIds, CancellationToken ct)
    {
        if (deviceIds.Count == 0)
            return Task.FromResult(new List<long>());

        return dc
            .Set<PMTask>()
            .Where(it => it.FormData != null && it.DeviceId != null && deviceIds.Contains(it.DeviceId.Value))
            .GetInProgressTasks()
            .Select(it => it.FormData!.Id)
            .ToListAsync(ct);
    }

    /// <summary>
    /// SR form tasks are scoped by their nullable SrId against the case ids. Tasks with no case are
    /// excluded.
    /// </summary>
    private static Task<List<long>> GetInProgressSrFormTaskFormRevisionIds(DbContext dc, ICollection<long> caseIds, CancellationToken ct)
    {
        if (caseIds.Count == 0)
            return Task.FromResult(new List<long>());

        return dc
            .Set<SRFormTask>()
            .Where(it => it.FormData != null && it.SrId != null && caseIds.Contains(it.SrId.Value))
            .GetInProgressTasks()
            .Select(it => it.FormData!.Id)
            .ToListAsync(ct);
    }

    /// <summary>
    /// WT form tasks are scoped by their work ticket's id. No ticket ids means an empty result with
    /// no query.
    /// </summary>
    private static Task<List<long>> GetInProgressWtFormTaskFormRevisionIds(DbContext dc, ICollection<long> workTicketIds, CancellationToken ct)
    {
        if (workTicketIds.Count == 0)
            return Task.FromResult(new List<long>());

        return dc
            .Set<WTFormTask>()
            .Where(it => it.FormData != null && workTicketIds.Contains(it.Wt.Id))
            .GetInProgressTasks()
            .Select(it => it.FormData!.Id)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Loads form data that has a sync id and a file with a sync id and digest, and whose size is
    /// under AppConstants.MaximumFileDownloadSize. Revision and File are included because later
    /// steps read them.
    /// </summary>
    private async Task<List<WorkFormPDFData>> GetWorkFormDataAsync(DbContext dc, ICollection<long> formDataIds, CancellationToken ct)
    {
        if (formDataIds.Count == 0)
            return new List<WorkFormPDFData>();

        var formData = await dc
            .Set<WorkFormPDFData>()
            .Include(it => it.Revision)
            .Include(it => it.File)
            .Where(it => it.SyncId != null && it.File != null && it.File.SyncId != null && it.File.Digest != null && it.File.Size < AppConstants.MaximumFileDownloadSize
                         && formDataIds.Contains(it.Id))
            .ToListAsync(ct);

        // The existence check runs in memory after the query, because it calls the file manager.
        // Rows whose file digest is already present are dropped.
        return formData.Where(it => !fileManager.Exists(FileManagerType.File, it.File!.Digest!)).ToList();
    }

    private async Task<List<WorkFormPDFRevision>> GetFormDataRevisionsAsync(DbContext dc, IEnumerable<WorkFormPDFData> formData, CancellationToken ct)
    {
        // Revision is available here because it was included when the form data was loaded. If
        // there is no form data, no revision query runs.
        var revisionIds = formData.Select(it => it.Revision.Id).ToHashSet();
        if (revisionIds.Count == 0)
            return new List<WorkFormPDFRevision>();

        // Keeps only revisions with a sync id and file metadata that has a sync id and digest.
        // FileMetaData is included so its digest can be checked below.
        var revisions = await dc
            .Set<WorkFormPDFRevision>()
            .Include(it => it.FileMetaData)
            .Where(it => it.SyncId != null && it.FileMetaData != null && it.FileMetaData.SyncId != null && it.FileMetaData.Digest != null && revisionIds.Contains(it.Id))
            .ToListAsync(ct);

        return revisions.Where(it => !fileManager.Exists(FileManagerType.File, it.FileMetaData!.Digest!)).ToList();
    }

    /// <summary>
    /// Gathers the current form revision ids of open tasks at three levels. Device level uses
    /// ImmsTask by DeviceId, case level uses SRFormTask by SrId, and ticket level uses WTFormTask
    /// by work ticket.
    /// </summary>
    private async Task<HashSet<WorkFormPDFRevision>> GetOpenTaskFormRevisionsAsync(DbContext dc, ICollection<long> deviceIds, ICollection<long> caseIds, ICollection<long> workTicketIds, CancellationToken ct)
    {
        HashSet<long> revisionIds = [];

        // Each level is queried only when it has ids. Its results are added into one id set, so a
        // revision shared across levels is loaded once.
        if (deviceIds.Count != 0)
        {
            revisionIds.UnionWith(await dc.Set<ImmsTask>()
                .Where(it => it.Status == TaskStatus.Open && it.Form.Current != null && it.DeviceId != null && deviceIds.Contains(it.DeviceId.Value))
                .Select(it => it.Form.Current!.Id)
                .Distinct()
                .ToListAsync(ct));
        }

        if (caseIds.Count != 0)
        {
            revisionIds.UnionWith(await dc.Set<SRFormTask>()
                .Where(it => it.Status == TaskStatus.Open && it.Form.Current != null && it.SrId != null && caseIds.Contains(it.SrId.Value))
                .Select(it => it.Form.Current!.Id)
                .Distinct()
                .ToListAsync(ct));
        }

        if (workTicketIds.Count != 0)
        {
            revisionIds.UnionWith(await dc.Set<WTFormTask>()
                .Where(it => it.Status == TaskStatus.Open && it.Form.Current != null && workTicketIds.Contains(it.Wt.Id))
                .Select(it => it.Form.Current!.Id)
                .Distinct()
                .ToListAsync(ct));
        }

        // If no open task at any level has a current form, this returns an empty set and skips the
        // revision query.
        if (revisionIds.Count == 0)
            return new HashSet<WorkFormPDFRevision>();

        var revisions = await dc
            .Set<WorkFormPDFRevision>()
            .Include(it => it.FileMetaData)
            .Where(it => it.SyncId != null && it.FileMetaData != null && it.FileMetaData.SyncId != null && it.FileMetaData.Digest != null && revisionIds.Contains(it.Id))
            .ToListAsync(ct);

        // Returns a set so Execute can merge it with the form data revisions. Revisions whose file
        // digest the file manager already has are excluded, as with the form data.
        return revisions.Where(it => !fileManager.Exists(FileManagerType.File, it.FileMetaData!.Digest!)).ToHashSet();
    }
}
