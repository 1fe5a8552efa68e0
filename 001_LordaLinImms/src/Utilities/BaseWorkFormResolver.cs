/*
 * Collects, without change tracking, the work-form records that a concrete resolver's Resolve
 * works on. The form-data and revision loaders drop rows that lack sync ids, and the PDF loaders
 * also drop rows whose file digest the file manager already holds. The task queries map each of
 * four task types and each form type to form-data ids, either by task status or by a user's latest
 * completions, and bundle the eight sets and their union into a WorkFormIdsForTaskStatus.
 * GetFormTypeRevisionIdsAsync builds the revision-id map the status query takes, and the native
 * revision loader takes the result of GetWorkFormNativeDataAsync.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.ViewModels;


namespace LordaLin.Imms.Utilities;

#pragma warning disable CS9113

public abstract partial class BaseWorkFormResolver(
  IDataActionExecutor dataActionExecutor,
  IDownloadManager downloadManager,
  IFileManager fileManager
) : IWorkFormResolver {
  /// <summary>
  /// A null dependency throws ArgumentNullException at construction, so later members can use these
  /// fields without checks.
  /// </summary>
  protected readonly IDataActionExecutor DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
  protected readonly IDownloadManager DownloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
  /// <summary>
  /// Used only by the PDF loaders to skip files whose digest is already present.
  /// </summary>
  private readonly IFileManager fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));

  private ILogger? logger;

  /// <summary>
  /// Created on first use and then reused; GetType() gives the concrete subclass, so log entries
  /// carry the derived resolver's type.
  /// </summary>
  protected ILogger Logger => this.logger ??= Diagnostics.Logging.GetLogger(this.GetType());
  public IProgress<ProgressUpdate>? Progress { get; init; }

  public abstract Task Resolve(CancellationToken ct = default);

  protected static Task<List<WorkFormNativeData>> GetWorkFormNativeDataAsync(
    DbContext dc,
    HashSet<long> formDataIds,
    CancellationToken ct
  ) {
    // Only form data with a revision and a SyncId is returned. Revision is included because
    // GetWorkFormNativeRevisionsAsync reads it.Revision.Id from these results.
    return LoadEntitiesByIdsAsync<WorkFormNativeData>(dc, formDataIds, query => query.Include(it => it.Revision).Where(
      it => it.Revision != null && it.SyncId != null
    ), ct);
  }

  protected static async Task<List<WorkFormNativeRevision>> GetWorkFormNativeRevisionsAsync(
    DbContext dc,
    IEnumerable<WorkFormNativeData> formData,
    CancellationToken ct
  ) {
    // Expects form data loaded with its Revision, as GetWorkFormNativeDataAsync returns it; the
    // set removes revisions shared by several form-data rows.
    var revisionIds = formData.Select(it => it.Revision.Id).ToHashSet();
    return await dc.Set<WorkFormNativeRevision>().AsNoTracking().Where(
      it => revisionIds.Contains(it.Id) && it.SyncId != null
    ).ToListAsync(ct);
  }

  protected async Task<List<WorkFormPDFData>> GetWorkFormPdfDataAsync(
    DbContext dc,
    HashSet<long> formDataIds,
    CancellationToken ct
  ) {
    // The database filter keeps rows with a SyncId, a revision and a file that has a SyncId, a
    // digest and a size under 10 MiB (10 × 1024 × 1024 = 10,485,760 bytes). The digest check
    // against the file manager then runs in memory on the loaded rows, so only PDFs whose file is
    // not yet present remain.
    return (await LoadEntitiesByIdsAsync<WorkFormPDFData>(dc, formDataIds, query => query.Include(it => it.Revision)
      .Include(it => it.File)
      .Where(
        it => it.SyncId != null &&
          it.Revision != null &&
          it.File != null &&
          it.File.SyncId != null &&
          it.File.Digest != null &&
          it.File.Size < 10L * 1024 * 1024
      ), ct
    )).Where(it => !this.fileManager.Exists(FileManagerType.File, it.File.Digest)).ToList();
  }

  protected async Task<List<WorkFormPDFRevision>> GetWorkFormPdfRevisionsAsync(
    DbContext dc,
    ISet<long> workFormPdfRevisionIds,
    CancellationToken ct
  ) {
    // Same pattern for PDF revisions through FileMetaData, but with no size limit: the query needs
    // synced metadata with a digest, and revisions whose digest already exists are then dropped in
    // memory.
    return (await LoadEntitiesByIdsAsync<WorkFormPDFRevision>(dc, workFormPdfRevisionIds, query => query.Include(it => it.FileMetaData)
      .Where(
        it => it.SyncId != null && it.FileMetaData != null && it.FileMetaData.SyncId != null && it.FileMetaData.Digest != null
      ), ct
    )).Where(it => !this.fileManager.Exists(
      FileManagerType.File,
      it.FileMetaData.Digest
    )).ToList();
  }

  protected static async Task<Dictionary<WorkFormType, ICollection<long>>> GetFormTypeRevisionIdsAsync(
      DbContext dc,
      CancellationToken ct
    ) {
    // Only PDF and native revisions are read, each projected to its id and a native flag instead
    // of loading whole entities.
    var revisions = await dc.Set<WorkFormRevision>()
      .AsNoTracking()
      .Where(it => it is WorkFormPDFRevision || it is WorkFormNativeRevision)
      .Select(it => new FormTypeRevisionRow {
        Id = it.Id,
        IsNative = it is WorkFormNativeRevision,
      }).ToListAsync(ct);

    var result = new Dictionary<WorkFormType, ICollection<long>>();

    foreach (var revision in revisions) {
      // Anything not native counts as Pdf. A type with no revisions gets no key, so callers read
      // the map with a default.
      var type = revision.IsNative ? WorkFormType.Native : WorkFormType.Pdf;
      if (result.TryGetValue(type, out var ids)) {
        ids.Add(revision.Id);
      }
      else {
        // For an ICollection<long> target the collection expression builds a List<long>, so later
        // revisions of the same type can be added to it.
        result[type] = [revision.Id];
      }
    }

    return result;
  }

  /// <summary>
  /// Projection row for GetFormTypeRevisionIdsAsync.
  /// </summary>
  private sealed class FormTypeRevisionRow {
    public long Id { get; init; }
    public bool IsNative { get; init; }
  }

  /// <summary>
  /// Intermediate row from the task-to-form-data join, before the form's current revision is joined
  /// in.
  /// </summary>
  private sealed class TaskFormDataInfo {
    public long FormId { get; init; }
    public long FormDataRevisionId { get; init; }
    public long FormDataId { get; init; }
  }

  /// <summary>
  /// Row after the WorkForm join, carrying both the form data's revision and the form's current
  /// revision so either can match.
  /// </summary>
  private sealed class TaskFormInfo {
    public long FormDataRevisionId { get; init; }
    public long FormRevisionId { get; init; }
    public long FormDataId { get; init; }
  }

  /// <summary>
  /// Row used to pick the most recently completed form data per revision.
  /// </summary>
  private sealed class CompletedTaskIntermediateData {
    public DateTime Completed { get; init; }
    public long FormDataRevisionId { get; init; }
    public long FormDataId { get; init; }
  }

  protected static async Task<WorkFormIdsForTaskStatus> GetTaskFormDataIdsForStatusAsync(
    DbContext dc,
    TaskStatus status,
    Dictionary<WorkFormType,
    ICollection<long>> formTypeRevisionIds,
    CancellationToken ct
  ) {
    // Eight queries run one after another on the same context, four task types each with the PDF
    // and the native revision ids. A missing map key becomes an empty collection, and the generic
    // overload then returns an empty set without querying.
    var deviceTaskPdfWorkFormIds = await GetTaskFormDataIdsForStatusAsync<DeviceTask>(
      dc, status, formTypeRevisionIds.GetOrDefault(WorkFormType.Pdf, _ => []), ct
    );

    var deviceTaskNativeWorkFormIds = await GetTaskFormDataIdsForStatusAsync<DeviceTask>(
      dc, status, formTypeRevisionIds.GetOrDefault(WorkFormType.Native, _ => []), ct
    );

    var pmTaskPdfWorkFormIds = await GetTaskFormDataIdsForStatusAsync<PMTask>(
      dc, status, formTypeRevisionIds.GetOrDefault(WorkFormType.Pdf, _ => []), ct
    );

    var pmTaskNativeWorkFormIds = await GetTaskFormDataIdsForStatusAsync<PMTask>(
      dc, status, formTypeRevisionIds.GetOrDefault(WorkFormType.Native, _ => []), ct
    );

    var srFormTaskPdfWorkFormIds = await GetTaskFormDataIdsForStatusAsync<SRFormTask>(
      dc, status, formTypeRevisionIds.GetOrDefault(WorkFormType.Pdf, _ => []), ct
    );

    var srFormTaskNativeWorkFormIds = await GetTaskFormDataIdsForStatusAsync<SRFormTask>(
      dc, status, formTypeRevisionIds.GetOrDefault(WorkFormType.Native, _ => []), ct
    );

    var wtFormTaskPdfWorkFormIds = await GetTaskFormDataIdsForStatusAsync<WTFormTask>(
      dc, status, formTypeRevisionIds.GetOrDefault(WorkFormType.Pdf, _ => []), ct
    );

    var wtFormTaskNativeWorkFormIds = await GetTaskFormDataIdsForStatusAsync<WTFormTask>(
      dc, status, formTypeRevisionIds.GetOrDefault(WorkFormType.Native, _ => []), ct
    );

    return new() {
      DeviceTaskPdfWorkFormIds = deviceTaskPdfWorkFormIds,
      DeviceTaskNativeWorkFormIds = deviceTaskNativeWorkFormIds,
      PmTaskPdfWorkFormIds = pmTaskPdfWorkFormIds,
      PmTaskNativeWorkFormIds = pmTaskNativeWorkFormIds,
      SrFormTaskPdfWorkFormIds = srFormTaskPdfWorkFormIds,
      SrFormTaskNativeWorkFormIds = srFormTaskNativeWorkFormIds,
      WtFormTaskPdfWorkFormIds = wtFormTaskPdfWorkFormIds,
      WtFormTaskNativeWorkFormIds = wtFormTaskNativeWorkFormIds,
      AllWorkFormIds = Flatten2DLists(
        deviceTaskPdfWorkFormIds,
        deviceTaskNativeWorkFormIds,
        pmTaskPdfWorkFormIds,
        pmTaskNativeWorkFormIds,
        srFormTaskPdfWorkFormIds,
        srFormTaskNativeWorkFormIds,
        wtFormTaskPdfWorkFormIds,
        wtFormTaskNativeWorkFormIds
      ),
    };
  }

  /// <summary>
  /// Limits work to the given user's latest completed tasks. The revision ids are first split into
  /// PDF and native ones; ids that belong to neither type drop out.
  /// </summary>
  protected static async Task<WorkFormIdsForTaskStatus> GetTaskFormDataIdsForLastCompletedAsync(
    DbContext dc,
    User user,
    ISet<long> revisionIds,
    CancellationToken ct
  ) {
    var pdfRevisionIds = await GetRevisionIdsForTypeAsync<WorkFormPDFRevision>(dc, revisionIds, ct);
    var nativeRevisionIds = await GetRevisionIdsForTypeAsync<WorkFormNativeRevision>(dc, revisionIds, ct);

    var deviceTaskPdfWorkFormIds = await GetCompletedTaskFormDataIdsForRevisionIdsAsync<DeviceTask>(
      dc, user, pdfRevisionIds, ct
    );

    var deviceTaskNativeWorkFormIds = await GetCompletedTaskFormDataIdsForRevisionIdsAsync<DeviceTask>(
      dc, user, nativeRevisionIds, ct
    );

    var pmTaskPdfWorkFormIds = await GetCompletedTaskFormDataIdsForRevisionIdsAsync<PMTask>(
      dc, user, pdfRevisionIds, ct
    );

    var pmTaskNativeWorkFormIds = await GetCompletedTaskFormDataIdsForRevisionIdsAsync<PMTask>(
      dc, user, nativeRevisionIds, ct
    );

    var srFormTaskPdfWorkFormIds = await GetCompletedTaskFormDataIdsForRevisionIdsAsync<SRFormTask>(
      dc, user, pdfRevisionIds, ct
    );

    var srFormTaskNativeWorkFormIds = await GetCompletedTaskFormDataIdsForRevisionIdsAsync<SRFormTask>(
      dc, user, nativeRevisionIds, ct
    );

    var wtFormTaskPdfWorkFormIds = await GetCompletedTaskFormDataIdsForRevisionIdsAsync<WTFormTask>(
      dc, user, pdfRevisionIds, ct
    );

    var wtFormTaskNativeWorkFormIds = await GetCompletedTaskFormDataIdsForRevisionIdsAsync<WTFormTask>(
      dc, user, nativeRevisionIds, ct
    );

    return new() {
      DeviceTaskPdfWorkFormIds = deviceTaskPdfWorkFormIds,
      DeviceTaskNativeWorkFormIds = deviceTaskNativeWorkFormIds,
      PmTaskPdfWorkFormIds = pmTaskPdfWorkFormIds,
      PmTaskNativeWorkFormIds = pmTaskNativeWorkFormIds,
      SrFormTaskPdfWorkFormIds = srFormTaskPdfWorkFormIds,
      SrFormTaskNativeWorkFormIds = srFormTaskNativeWorkFormIds,
      WtFormTaskPdfWorkFormIds = wtFormTaskPdfWorkFormIds,
      WtFormTaskNativeWorkFormIds = wtFormTaskNativeWorkFormIds,
      AllWorkFormIds = Flatten2DLists(
        deviceTaskPdfWorkFormIds,
        deviceTaskNativeWorkFormIds,
        pmTaskPdfWorkFormIds,
        pmTaskNativeWorkFormIds,
        srFormTaskPdfWorkFormIds,
        srFormTaskNativeWorkFormIds,
        wtFormTaskPdfWorkFormIds,
        wtFormTaskNativeWorkFormIds
      ),
    };
  }

  /// <summary>
  /// Returns the ids of form data attached to tasks with the given status. Only tasks that have
  /// both a form and form data, and only forms with a current revision, survive the inner joins.
  /// </summary>
  private static async Task<ISet<long>> GetTaskFormDataIdsForStatusAsync<TEntity>(
    DbContext dc,
    TaskStatus taskStatus,
    ICollection<long> revisionIds,
    CancellationToken ct
  ) where TEntity : Data.Entities.Task {
    if (revisionIds.Count == 0) {
      return new HashSet<long>();
    }

    var tasks = dc.Set<TEntity>().AsNoTracking()
      .Where(it => it.Status == taskStatus && it.FormId != null);

    var formData = dc.Set<WorkFormData>().AsNoTracking()
      .Where(it => it.RevisionId != null);

    // FormDataId is nullable, so formData.Id is cast to long? to give both join keys the same
    // type.
    var result = await tasks.Join(
      formData,
      task => task.FormDataId,
      formData => (long?)formData.Id,
      (task, formData) => new TaskFormDataInfo {
        FormId = task.FormId!.Value,
        FormDataRevisionId = formData.RevisionId!.Value,
        FormDataId = formData.Id,
      }
    )
      .Join(
      dc.Set<WorkForm>().AsNoTracking().Where(it => it.CurrentId != null),
      data => data.FormId,
      form => form.Id,
      (data, form) => new TaskFormInfo {
        FormDataRevisionId = data.FormDataRevisionId,
        FormRevisionId = form.CurrentId!.Value,
        FormDataId = data.FormDataId,
      }
    )
      .Where(it => revisionIds.Contains(it.FormDataRevisionId) || revisionIds.Contains(it.FormRevisionId))
      .Select(it => it.FormDataId).ToHashSetAsync(ct);

    return result;
  }

  /// <summary>
  /// Returns which of pdfRevisionIds are used by tasks in any of the given statuses, across all
  /// four task types. An empty status list or id list returns an empty set without querying.
  /// </summary>
  protected static async Task<HashSet<long>> GetTaskWorkFormPdfRevisionIdsAsync(
    DbContext dc,
    ICollection<TaskStatus> taskStatuses,
    ICollection<long> pdfRevisionIds,
    CancellationToken ct
  ) {
    if (taskStatuses.Count == 0 || pdfRevisionIds.Count == 0) return
      [];

    var result = new HashSet<long>();
    result.UnionWith(await DoGetTaskWorkFormPdfRevisionIdsForStatusAsync<DeviceTask>(dc, taskStatuses, pdfRevisionIds, ct));
    result.UnionWith(await DoGetTaskWorkFormPdfRevisionIdsForStatusAsync<PMTask>(dc, taskStatuses, pdfRevisionIds, ct));
    result.UnionWith(await DoGetTaskWorkFormPdfRevisionIdsForStatusAsync<SRFormTask>(dc, taskStatuses, pdfRevisionIds, ct));
    result.UnionWith(await DoGetTaskWorkFormPdfRevisionIdsForStatusAsync<WTFormTask>(dc, taskStatuses, pdfRevisionIds, ct));
    return result;
  }

  private static async Task<HashSet<long>> DoGetTaskWorkFormPdfRevisionIdsForStatusAsync<TEntity>(
    DbContext dc,
    ICollection<TaskStatus> taskStatuses,
    ICollection<long> pdfRevisionIds,
    CancellationToken ct
  ) where TEntity : Data.Entities.Task {
    // Tasks with a null status are excluded. This query is composed but not run here; both joins
    // below reuse it.
    var tasks = dc.Set<TEntity>().AsNoTracking()
      .Where(it => it.Status != null && taskStatuses.Contains(it.Status.Value));

    // The blank revision the task's form currently points at: an open task has no form data yet.
    var result = await tasks.Where(it => it.FormId != null).Join(
      dc.Set<WorkForm>().AsNoTracking().Where(it => it.CurrentId != null),
      task => task.FormId!.Value,
      form => form.Id,
      (task, form) => form.CurrentId!.Value
    ).Where(id => pdfRevisionIds.Contains(id)).ToHashSetAsync(ct);

    // The revision the task's form data was filled in on.
    result.UnionWith(await tasks.Where(it => it.FormDataId != null).Join(
      dc.Set<WorkFormData>().AsNoTracking().Where(it => it.RevisionId != null),
      task => task.FormDataId!.Value,
      formData => formData.Id,
      (task, formData) => formData.RevisionId!.Value
    ).Where(id => pdfRevisionIds.Contains(id)).ToHashSetAsync(ct));

    return result;
  }

  /// <summary>
  /// Null sets are skipped and duplicates merge, so {1, 2}, null and {2, 3} give {1, 2, 3}.
  /// </summary>
  protected static HashSet<long> Flatten2DLists(params ISet<long>?[] inputData) {
    var result = new HashSet<long>();

    foreach (var innerList in inputData) {
      if (innerList != null) {
        result.UnionWith(innerList);
      }
    }

    return result;
  }

  /// <summary>
  /// Returns the subset of revisionIds that are revisions of TType; an empty input returns an empty
  /// set without a query.
  /// </summary>
  private static Task<HashSet<long>> GetRevisionIdsForTypeAsync<TType>(
    DbContext dc,
    ISet<long> revisionIds,
    CancellationToken ct
  ) where TType : WorkFormRevision {
    if (revisionIds.Count == 0) {
      return Task.FromResult(new HashSet<long>());
    }

    return dc.Set<TType>().AsNoTracking().Where(it => revisionIds.Contains(it.Id)).Select(it => it.Id).ToHashSetAsync(ct);
  }

  private static async Task<ISet<long>> GetCompletedTaskFormDataIdsForRevisionIdsAsync<TEntity>(
    DbContext dc,
    User user,
    ISet<long> revisionIds,
    CancellationToken ct
  ) where TEntity : Data.Entities.Task {
    if (revisionIds.Count == 0) {
      return new HashSet<long>();
    }

    // Only tasks completed by this user that have a completion time are considered.
    var completedTasks = dc.Set<TEntity>().AsNoTracking()
      .Where(it =>
        it.Status == TaskStatus.Completed &&
        it.Completed.HasValue &&
        it.CompletedById == user.Id
      );

    var formData = dc.Set<WorkFormData>().AsNoTracking()
      .Where(it => it.RevisionId.HasValue && revisionIds.Contains(it.RevisionId.Value));

    // Groups matches by revision and keeps, for each revision, the form data of the latest
    // completion. If revision 5 was completed at 10:00 with form data 40 and at 12:00 with form
    // data 41, the map holds 5 → 41.
    var map = await completedTasks.Join(
      formData,
      task => task.FormDataId,
      formData => (long?)formData.Id,
      (task, formData) => new CompletedTaskIntermediateData {
        Completed = task.Completed!.Value,
        FormDataRevisionId = formData.RevisionId!.Value,
        FormDataId = formData.Id,
      }
    ).GroupBy(
      it => it.FormDataRevisionId
    ).ToDictionaryAsync(
      it => it.Key,
      it => it.MaxBy(x => x.Completed)!.FormDataId,
      ct
    );

    // The result has at most one form-data id per revision, drawn from every revision that has a
    // completed task by this user.
    return map.Values.ToHashSet();
  }
}
