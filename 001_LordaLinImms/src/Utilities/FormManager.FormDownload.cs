/*
 * Loads the form model for a PM, device, case form or work ticket form task, and fetches missing
 * pieces from the server on the way. Each Get...FormModelAsync method reads the task and downloads
 * a missing form revision through TryDownloadMissingFormAsync. It checks read permission when the
 * revision lacks full record data and ensures native form data is present. It then builds a native
 * or PDF entity whose editability and action rights feed a model action. Native data comes from
 * DownloadNativeFormDataAsync, which retries after re-authentication using
 * NativeFormAuthenticationWaiter. Failures show a message and return null.
 */
using System.Threading;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public sealed partial class FormManager
{
    /// <summary>
    /// Returns true when there is nothing to fetch: the status does not call for data, the revision
    /// is missing or not native, the task has no form data id, or local data already has values.
    /// Only otherwise does it need a ready server connection and a successful download, showing a
    /// message and returning false if either fails. Example: an Open native task whose
    /// WorkFormNativeData row exists but has all six value collections empty goes on to download.
    /// </summary>
    private async Task<bool> EnsureTaskNativeFormDataAvailableAsync(DataContext dc, Data.Entities.Task task, CancellationToken ct)
    {
        if (ShouldDownloadMissingNativeFormData(task) is false || task.FormRevision is null || task.FormRevision.FormType() != WorkFormType.Native || task.FormDataId is null)
        {
            return true;
        }

        if (await HasNativeFormDataAsync(dc, task.FormDataId.Value, ct))
        {
            return true;
        }

        // Logged only when a download is actually needed, after the cheap checks and the local
        // lookup have passed.
        logger.LogInformation(
            "Native form data missing for task {TaskId}, status {TaskStatus}, formDataId {FormDataId}. Starting download.",
            task.Id,
            task.Status,
            task.FormDataId);

        // The connection check comes after the local lookup, so offline users can still open tasks
        // whose data is already stored.
        if (networkStatusMonitor.IsServerConnectionReady() is false)
        {
            await ShowMessageAsync(AppResources.OfflineCheckConnection, ct);
            return false;
        }

        if (await DownloadNativeFormDataAsync(task, ct) is false)
        {
            await ShowMessageAsync(AppResources.NativeFormDataFailedToDownload, ct);
            return false;
        }

        return true;
    }

    private async Task<bool> DownloadNativeFormDataAsync(Data.Entities.Task task, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The request is keyed by the form data's sync id; without one no download can be
        // addressed, so this counts as failure.
        if (task.FormData?.SyncId is not { } workFormDataSyncId)
        {
            return false;
        }

        var workFormDataType = ResolveNativeWorkFormDataType(task);
        logger.LogInformation(
            "Downloading native form data directly for task {TaskId}, formDataSyncId {FormDataSyncId}, type {WorkFormDataType}",
            task.Id,
            workFormDataSyncId,
            workFormDataType);

        try
        {
            // Each pass makes one request. The loop repeats only after an authentication failure
            // followed by a successful re-authentication; every other outcome returns or throws.
            while (true)
            {
                // The waiter is created before the request so that an authentication or
                // cancellation event raised while the request is in flight is already captured
                // when the exception arrives. It is disposed at the end of each pass, which
                // removes its handlers.
                using var waiter = new NativeFormAuthenticationWaiter(networkActionMonitor, eventBus);

                try
                {
                    // Runs the batch native request as an interactive network action with a single
                    // element for this form data; the result is disposed when the pass ends.
                    using var result = await networkActionExecutor.Run(
                        (client, innerCt) => client.WorkFormData.WorkFormDataBatchNative(
                            new WorkFormDataBatchGet
                            {
                                Elements =
                                [
                                    new WorkFormDataConfig_MDTO
                                    {
                                        WorkFormDataId = workFormDataSyncId,
                                        WorkFormDataType = workFormDataType,
                                    }
                                ],
                            },
                            innerCt),
                        NetworkActionType.Interactive,
                        ct);

                    // A missing response, content or data list is a failed download.
                    if (result?.Content?.Data is null)
                    {
                        return false;
                    }

                    // An empty data list counts as success: there is nothing to import, and the
                    // caller goes on to open the form.
                    if (result.Content.Data.Any() is false)
                    {
                        return true;
                    }

                    // Imports the received data into the context and token supplied by the data
                    // action executor, and the import is awaited before the pass returns true.
                    await dataActionExecutor.Run(async (innerDc, innerCt) =>
                    {
                        await DataImport.NewDataModelImport(innerDc)
                            .AddRange(result.Content.Data!, innerCt)
                            .Build(innerCt)
                            .RunImport(innerDc, innerCt);
                    }, ct);

                    return true;
                }
                catch (UnauthorizedOperationCanceledException ex)
                {
                    logger.LogWarning(
                        ex,
                        "Native form data download requires authentication for task {TaskId}, formDataSyncId {FormDataSyncId}, type {WorkFormDataType}",
                        task.Id,
                        workFormDataSyncId,
                        workFormDataType);

                    // The waiter returns true after the user is authenticated, and the loop then
                    // retries. It returns false after re-authentication is canceled or an
                    // interactive network-unavailable event, and the download then gives up.
                    // Cancelling ct ends the wait with an exception instead.
                    if (await waiter.WaitAsync(ct) is false)
                    {
                        return false;
                    }
                }
            }
        }
        catch (OperationCanceledException ex) when (ct.IsCancellationRequested is false)
        {
            logger.LogWarning(
                ex,
                "Native form data download failed for task {TaskId}, formDataSyncId {FormDataSyncId}, type {WorkFormDataType}",
                task.Id,
                workFormDataSyncId,
                workFormDataType);
            return false;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (HttpStatusCodeException ex)
        {
            // HTTP status errors are logged and reported as failure without being passed to
            // ExceptionHandler.
            logger.LogWarning(ex,
                "Native form data download failed for task {TaskId}, formDataSyncId {FormDataSyncId}, type {WorkFormDataType}",
                task.Id,
                workFormDataSyncId,
                workFormDataType);
            return false;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex,
                "Native form data download failed for task {TaskId}, formDataSyncId {FormDataSyncId}, type {WorkFormDataType}",
                task.Id,
                workFormDataSyncId,
                workFormDataType);
            // Unexpected errors are also forwarded to ExceptionHandler.OnIgnoredException before
            // returning false.
            ExceptionHandler.OnIgnoredException(ex);
            return false;
        }
    }

    /// <summary>
    /// True only if a WorkFormNativeData row with this id exists and holds at least one value in
    /// any of its six value collections; a row with all collections empty counts as missing data.
    /// AsNoTracking keeps the check from loading entities into dc.
    /// </summary>
    private static Task<bool> HasNativeFormDataAsync(DataContext dc, long formDataId, CancellationToken ct)
    {
        return dc.Set<WorkFormNativeData>()
            .AsNoTracking()
            .AnyAsync(it => it.Id == formDataId &&
                            (it.ChoiceValues.Any() || it.DatetimeValues.Any() || it.DoubleValues.Any() ||
                             it.FileValues.Any() || it.LongValues.Any() || it.StringValues.Any()), ct);
    }

    /// <summary>
    /// Statuses counted as completed by IsCompleted, plus Open and InProgress, are the ones for
    /// which missing native data is downloaded; any other status skips the download.
    /// </summary>
    private static bool ShouldDownloadMissingNativeFormData(Data.Entities.Task task)
    {
        return task.Status.IsCompleted() ||
               task.Status is TaskStatus.Open or TaskStatus.InProgress;
    }

    /// <summary>
    /// Maps the concrete task class to the data type sent in the request; a task of any other class
    /// throws ArgumentOutOfRangeException carrying its type name.
    /// </summary>
    private static WorkFormDataType ResolveNativeWorkFormDataType(Data.Entities.Task task)
    {
        return task switch
        {
            DeviceTask => WorkFormDataType.DeviceTaskNative,
            PMTask => WorkFormDataType.PmTaskNative,
            SRFormTask => WorkFormDataType.SrFormTaskNative,
            WTFormTask => WorkFormDataType.WtFormTaskNative,
            _ => throw new ArgumentOutOfRangeException(nameof(task), task.GetType().Name, null),
        };
    }

    /// <summary>
    /// Downloads the work form for a task whose revision is missing, then refreshes the task's form
    /// references in dc. Returns the same task instance, updated in place, so callers can cast it
    /// back to their own task type. Returns null after a message when offline, when no action can
    /// be built, when the download fails or is canceled internally, or when the form or revision is
    /// still missing afterwards. Cancellation of ct itself propagates.
    /// </summary>
    public async Task<Data.Entities.Task?> TryDownloadMissingFormAsync(DataContext dc, Data.Entities.Task task, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(task);
        ct.ThrowIfCancellationRequested();

        logger.LogInformation(
            "Form revision missing for task {TaskId} ({TaskType}). Starting recovery.",
            task.Id,
            task.GetType().Name);

        if (networkStatusMonitor.IsServerConnectionReady() is false)
        {
            await ShowMessageAsync(AppResources.OfflineCheckConnection, ct);
            return null;
        }

        var downloadAction = CreateFormDownloadAction(task);
        if (downloadAction is null)
        {
            await ShowMessageAsync(AppResources.WorkFormFailedToDownload, ct);
            return null;
        }

        try
        {
            // No size is available for a whole work form here, so 0 is passed as the expected
            // size.
            var downloaded = await FileDownloadManager.DownloadFileAsync(
                downloadAction,
                0,
                AppResources.DownloadingWorkForms,
                navigator,
                networkActionExecutor,
                networkActionMonitor,
                eventBus,
                ct);

            if (downloaded is false)
            {
                await ShowMessageAsync(AppResources.WorkFormFailedToDownload, ct);
                return null;
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested is false)
        {
            await ShowMessageAsync(AppResources.WorkFormFailedToDownload, ct);
            return null;
        }

        // The task was read without tracking before the download, so its navigation properties
        // still hold the old state and must be reloaded before the check below.
        await RefreshTaskFormReferencesAsync(dc, task, ct);
        if (task.Form is null || task.FormRevision is null)
        {
            await ShowMessageAsync(AppResources.WorkFormFailedToDownload, ct);
            return null;
        }

        return task;
    }

    /// <summary>
    /// Reloads the task's form with its current revision, and the revision named by
    /// task.FormData.RevisionId, in a context from the data action executor. It then attaches both
    /// to dc and points the task at them, keeping CurrentId and RevisionId in step with the
    /// navigations. A task without FormId is left unchanged, and FormData is left as is when no
    /// revision is found.
    /// </summary>
    private async Task RefreshTaskFormReferencesAsync(DataContext dc, Data.Entities.Task task, CancellationToken ct)
    {
        if (task.FormId is null)
        {
            return;
        }

        var refreshed = await dataActionExecutor.Run(async (refreshDc, refreshCt) =>
        {
            var form = await refreshDc.Set<WorkForm>()
                                      .AsNoTracking()
                                      .Include(it => it.Current)
                                      .FirstOrDefaultAsync(it => it.Id == task.FormId!.Value, refreshCt);

            WorkFormRevision? revision = null;
            if (task.FormData?.RevisionId is { } revisionId)
            {
                revision = await refreshDc.Set<WorkFormRevision>()
                                          .AsNoTracking()
                                          .FirstOrDefaultAsync(it => it.Id == revisionId, refreshCt);
            }

            return new RefreshedFormReferences(form!, revision!);
        }, ct);

        if (refreshed.Form is not null)
        {
            // AttachEntity returns the instance dc tracks for that key, so the task references the
            // entity dc knows about rather than a second copy with the same id.
            task.Form = AttachEntity(dc, refreshed.Form);
            if (refreshed.Form.Current is not null)
            {
                task.Form.Current = AttachEntity(dc, refreshed.Form.Current);
                task.Form.CurrentId = task.Form.Current.Id;
            }
        }

        if (task.FormData is not null && refreshed.Revision is not null)
        {
            task.FormData.Revision = AttachEntity(dc, refreshed.Revision);
            task.FormData.RevisionId = task.FormData.Revision.Id;
        }
    }

    /// <summary>
    /// Lets an entity be used in dc without a key conflict. If dc already tracks an entity of this
    /// type with the same Id, the fresh values are copied onto that tracked instance and it is
    /// returned; otherwise the entity itself is attached and returned. Attaching a second instance
    /// with a key already tracked would make EF Core throw. Example: a tracked WorkForm 7 with
    /// stale values receives the reloaded form's scalar values and stays the instance in use.
    /// </summary>
    private static TEntity AttachEntity<TEntity>(DataContext dc, TEntity entity) where TEntity : DataEntity
    {
        var tracked = dc.ChangeTracker.Entries<TEntity>().FirstOrDefault(it => it.Entity.Id == entity.Id)?.Entity;
        if (tracked is not null)
        {
            dc.Entry(tracked).CurrentValues.SetValues(entity);
            return tracked;
        }

        return dc.Attach(entity).Entity;
    }

    /// <summary>
    /// Returns null when the task has no form id. When the form id exists but the loaded form has
    /// no sync id, it builds the action with an empty id set, which the warning names as the
    /// all-forms recovery endpoint. Otherwise it requests just that one form.
    /// </summary>
    private GetWorkFormNetworkAction? CreateFormDownloadAction(Data.Entities.Task task)
    {
        if (task.FormId is null)
        {
            logger.LogWarning("Task {TaskId} ({TaskType}) has no form id for missing revision recovery.", task.Id, task.GetType().Name);
            return null;
        }

        if (task.Form?.SyncId is not { } formSyncId)
        {
            logger.LogWarning("Task {TaskId} ({TaskType}) has no form sync id. Falling back to all work forms recovery endpoint.", task.Id, task.GetType().Name);
            return new GetWorkFormNetworkAction(new HashSet<long>());
        }

        return new GetWorkFormNetworkAction(new HashSet<long> { formSyncId });
    }

    /// <summary>
    /// Carries the two entities read inside the data action back to RefreshTaskFormReferencesAsync;
    /// either may be null when its lookup found nothing.
    /// </summary>
    private sealed record RefreshedFormReferences(WorkForm? Form, WorkFormRevision? Revision);

    /// <summary>
    /// Builds the form model for a PM task in a fixed order. A revision must exist, by download if
    /// needed, before HasFullRecordData and FormType can be read, and the permission check uses the
    /// task's SR. Editability and action rights are read from the entity before the model action
    /// runs. IncludePreviousTask is set from task.IsIncomplete only in this method's native branch.
    /// </summary>
    public async Task<EntityBaseFormModel?> GetPmTaskFormModelAsync(DataContext dc, long id,
        TransitionDetailsModel? transitionDetails = null, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // Loads the task without tracking, with Form.Current and FormData.Revision included, which
        // the revision checks below rely on.
        var task = await GetImmsTaskAsync(dc, id, ct);
        if (task is null)
        {
            logger.LogWarning("PM Task with Id: {Id} is not available", id);
            await ShowMessageAsync(AppResources.TaskIsNotAvailablePleaseRefresh, ct);
            return null;
        }

        if (task.FormRevision is null)
        {
            logger.LogInformation("Couldn't find form revision for PmTask with id: {Id}, form: {FormId}, formData: {FormDataId}",
                id, task.FormId, task.FormDataId);
            // The cast holds because TryDownloadMissingFormAsync returns either the task it was
            // given or null.
            task = (ImmsTask?)await TryDownloadMissingFormAsync(dc, task, ct);
            if (task is null)
            {
                return null;
            }
        }

        // Without full record data the revision can be shown only if the user may read work forms
        // for the task's SR; an SR that cannot be found is treated as no permission.
        if (task.FormRevision!.HasFullRecordData() is false)
        {
            var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
            var sr = await dc.Set<SR>().AsNoTracking().FirstOrDefaultAsync(it => it.Id == task.SrId, ct);

            if (sr is null || user.CanReadWorkForm(sr) is false)
            {
                logger.LogWarning("User has no permission to read work forms");
                await ShowMessageAsync(AppResources.FormRevisionIsNotAvailableContactAdministrator, ct);
                return null;
            }
        }

        // Runs after the revision checks because it reads the revision's form type.
        if (await EnsureTaskNativeFormDataAvailableAsync(dc, task, ct) is false)
        {
            return null;
        }

        // The revision's form type picks a native or a PDF entity. Each branch builds the entity
        // by id, then asks it for update and action rights, which are passed to the action as
        // flags.
        switch (task.FormRevision.FormType())
        {
            case WorkFormType.Native:
                var nativeFormEntity = new PmTaskNativeFormEntity(dataActionExecutor, hasUserSession, fileManager, id);
                var isNativeFormEditable = await nativeFormEntity.CanUpdateFormAsync(dc, ct);
                var canExecuteNativeFormAction = await nativeFormEntity.CanExecuteFormActionAsync(dc, ct);

                return await ExecuteNativeFormModelActionAsync(new GetEntityNativeFormModelAction<PmTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = nativeFormEntity,
                    TransitionDetails = transitionDetails,
                    FileManager = fileManager,
                    IsEditable = isNativeFormEditable,
                    CanExecuteAction = canExecuteNativeFormAction,
                    IncludePreviousTask = task.IsIncomplete,
                    ForcePreload = forcePreload,
                    IsBulk = isBulk,
                }, dc, ct);
            case WorkFormType.Pdf:
                var pdfFormEntity = new PmTaskPdfFormEntity(dataActionExecutor, hasUserSession, fileManager, id);
                var isPdfFormEditable = await pdfFormEntity.CanUpdateFormAsync(dc, ct);
                var canExecutePdfFormAction = await pdfFormEntity.CanExecuteFormActionAsync(dc, ct);

                return await ExecutePdfFormModelActionAsync(new GetEntityPdfFormModelAction<PmTaskPdfFormEntity>
                {
                    Entity = pdfFormEntity,
                    TransitionDetails = transitionDetails,
                    FileManager = fileManager,
                    IsEditable = isPdfFormEditable,
                    CanExecuteAction = canExecutePdfFormAction,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                    ForcePreload = forcePreload,
                    IsBulk = isBulk,
                }, dc, ct);
            // Form types other than native and PDF throw.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Follows the same steps as the PM variant, with two differences: the permission check reads
    /// the task's device, with contracts loaded through GetContracts, and the native model does not
    /// include a previous task.
    /// </summary>
    public async Task<EntityBaseFormModel?> GetDeviceTaskFormModelAsync(DataContext dc, long id,
        TransitionDetailsModel? transitionDetails = null, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var task = await GetImmsTaskAsync(dc, id, ct);
        if (task is null)
        {
            logger.LogWarning("Device Task with Id: {Id} is not available", id);
            await ShowMessageAsync(AppResources.TaskIsNotAvailablePleaseRefresh, ct);
            return null;
        }

        if (task.FormRevision is null)
        {
            logger.LogInformation("Couldn't find form revision for DeviceTask with id: {Id}, form: {FormId}, formData: {FormDataId}",
                id, task.FormId, task.FormDataId);
            task = (ImmsTask?)await TryDownloadMissingFormAsync(dc, task, ct);
            if (task is null)
            {
                return null;
            }
        }

        if (task.FormRevision!.HasFullRecordData() is false)
        {
            var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
            var device = await dc.Set<Device>().AsNoTrackingWithIdentityResolution().GetContracts().FirstOrDefaultAsync(it => it.Id == task.DeviceId, ct);

            if (device is null || user.CanReadWorkForm(device) is false)
            {
                logger.LogWarning("User has no permission to read work forms");
                await ShowMessageAsync(AppResources.FormRevisionIsNotAvailableContactAdministrator, ct);
                return null;
            }
        }

        if (await EnsureTaskNativeFormDataAvailableAsync(dc, task, ct) is false)
        {
            return null;
        }

        switch (task.FormRevision.FormType())
        {
            case WorkFormType.Native:
                var nativeFormEntity = new DeviceTaskNativeFormEntity(dataActionExecutor, hasUserSession, fileManager, id);
                var isNativeFormEditable = await nativeFormEntity.CanUpdateFormAsync(dc, ct);
                var canExecuteNativeFormAction = await nativeFormEntity.CanExecuteFormActionAsync(dc, ct);

                return await ExecuteNativeFormModelActionAsync(new GetEntityNativeFormModelAction<DeviceTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = nativeFormEntity,
                    TransitionDetails = transitionDetails,
                    FileManager = fileManager,
                    IsEditable = isNativeFormEditable,
                    CanExecuteAction = canExecuteNativeFormAction,
                    ForcePreload = forcePreload,
                    IsBulk = isBulk,
                }, dc, ct);
            case WorkFormType.Pdf:
                var pdfFormEntity = new DeviceTaskPdfFormEntity(dataActionExecutor, hasUserSession, fileManager, id);
                var isPdfFormEditable = await pdfFormEntity.CanUpdateFormAsync(dc, ct);
                var canExecutePdfFormAction = await pdfFormEntity.CanExecuteFormActionAsync(dc, ct);

                return await ExecutePdfFormModelActionAsync(new GetEntityPdfFormModelAction<DeviceTaskPdfFormEntity>
                {
                    Entity = pdfFormEntity,
                    TransitionDetails = transitionDetails,
                    FileManager = fileManager,
                    IsEditable = isPdfFormEditable,
                    CanExecuteAction = canExecutePdfFormAction,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                    ForcePreload = forcePreload,
                    IsBulk = isBulk,
                }, dc, ct);
            // None and PowerDb, like any unlisted type, throw with the form type as the reported
            // value.
            case WorkFormType.None:
            case WorkFormType.PowerDb:
            default:
                throw new ArgumentOutOfRangeException("formType", task.FormRevision.FormType(), null);
        }
    }

    /// <summary>
    /// Case form variant. It loads an SRFormTask, checks permission against its SR, and logs
    /// whether permission was found before refusing. No transition details reach either model
    /// action.
    /// </summary>
    public async Task<EntityBaseFormModel?> GetCaseFormTaskFormModelAsync(DataContext dc, long id,
        bool forcePreload = false, bool isBulk = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var task = await GetCaseFormTaskAsync(dc, id, ct);
        if (task is null)
        {
            logger.LogWarning("Case Form Task with Id: {Id} is not available", id);
            await ShowMessageAsync(AppResources.TaskIsNotAvailablePleaseRefresh, ct);
            return null;
        }

        if (task.FormRevision is null)
        {
            logger.LogInformation("Couldn't find form revision for CaseFormTask with id: {Id}, form: {FormId}, formData: {FormDataId}",
                                                  id, task.FormId, task.FormDataId);
            task = (SRFormTask?)await TryDownloadMissingFormAsync(dc, task, ct);
            if (task is null)
            {
                return null;
            }
        }

        // Unlike the PM and device variants, the permission outcome is logged here before any
        // message is shown.
        if (task.FormRevision!.HasFullRecordData() is false)
        {
            var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
            var sr = await dc.Set<SR>().AsNoTracking().FirstOrDefaultAsync(it => it.Id == task.SrId, ct);
            var canReadWorkForm = sr is not null && user.CanReadWorkForm(sr);
            logger.LogInformation("Couldn't find form revision for CaseFormTask with id: {Id}, form: {FormId}, formData: {FormDataId}, has permission: {CanReadWorkForm}",
                id, task.FormId, task.FormDataId, canReadWorkForm);

            if (canReadWorkForm is false)
            {
                await ShowMessageAsync(AppResources.FormRevisionIsNotAvailableContactAdministrator, ct);
                return null;
            }
        }

        if (await EnsureTaskNativeFormDataAvailableAsync(dc, task, ct) is false)
        {
            return null;
        }

        switch (task.FormRevision.FormType())
        {
            case WorkFormType.Native:
                var nativeFormEntity = new CaseFormTaskNativeFormEntity(dataActionExecutor, hasUserSession, fileManager, id);
                var isNativeFormEditable = await nativeFormEntity.CanUpdateFormAsync(dc, ct);
                var canExecuteNativeFormAction = await nativeFormEntity.CanExecuteFormActionAsync(dc, ct);

                return await ExecuteNativeFormModelActionAsync(new GetEntityNativeFormModelAction<CaseFormTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = nativeFormEntity,
                    FileManager = fileManager,
                    IsEditable = isNativeFormEditable,
                    CanExecuteAction = canExecuteNativeFormAction,
                    ForcePreload = forcePreload,
                    IsBulk = isBulk,
                }, dc, ct);
            case WorkFormType.Pdf:
                var pdfFormEntity = new CaseFormTaskPdfFormEntity(dataActionExecutor, hasUserSession, fileManager, id);
                var isPdfFormEditable = await pdfFormEntity.CanUpdateFormAsync(dc, ct);
                var canExecutePdfFormAction = await pdfFormEntity.CanExecuteFormActionAsync(dc, ct);

                return await ExecutePdfFormModelActionAsync(new GetEntityPdfFormModelAction<CaseFormTaskPdfFormEntity>
                {
                    Entity = pdfFormEntity,
                    FileManager = fileManager,
                    IsEditable = isPdfFormEditable,
                    CanExecuteAction = canExecutePdfFormAction,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                    ForcePreload = forcePreload,
                    IsBulk = isBulk,
                }, dc, ct);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Work ticket variant: loads a WTFormTask and checks permission against its WT; otherwise it
    /// follows the case form variant step for step.
    /// </summary>
    public async Task<EntityBaseFormModel?> GetWorkTicketFormTaskFormModelAsync(DataContext dc, long id,
        bool forcePreload = false, bool isBulk = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var task = await GetWorkTicketFormTaskAsync(dc, id, ct);
        if (task is null)
        {
            logger.LogWarning("Work Ticket Form Task with Id: {Id} is not available", id);
            await ShowMessageAsync(AppResources.TaskIsNotAvailablePleaseRefresh, ct);
            return null;
        }

        if (task.FormRevision is null)
        {
            logger.LogInformation("Couldn't find form revision for WorkTicketFormTask with id: {Id}, form: {FormId}, formData: {FormDataId}",
                                                              id, task.FormId, task.FormDataId);
            task = (WTFormTask?)await TryDownloadMissingFormAsync(dc, task, ct);
            if (task is null)
            {
                return null;
            }
        }

        if (task.FormRevision!.HasFullRecordData() is false)
        {
            var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
            var wt = await dc.Set<WT>().AsNoTracking().FirstOrDefaultAsync(it => it.Id == task.WtId, ct);
            var canReadWorkForm = wt is not null && user.CanReadWorkForm(wt);
            logger.LogInformation("Couldn't find form revision for WorkTicketFormTask with id: {Id}, form: {FormId}, formData: {FormDataId}, has permission: {CanReadWorkForm}",
                id, task.FormId, task.FormDataId, canReadWorkForm);

            if (canReadWorkForm is false)
            {
                await ShowMessageAsync(AppResources.FormRevisionIsNotAvailableContactAdministrator, ct);
                return null;
            }
        }

        if (await EnsureTaskNativeFormDataAvailableAsync(dc, task, ct) is false)
        {
            return null;
        }

        switch (task.FormRevision.FormType())
        {
            case WorkFormType.Native:
                var nativeFormEntity = new WorkTicketFormTaskNativeFormEntity(dataActionExecutor, hasUserSession, fileManager, id);
                var isNativeFormEditable = await nativeFormEntity.CanUpdateFormAsync(dc, ct);
                var canExecuteNativeFormAction = await nativeFormEntity.CanExecuteFormActionAsync(dc, ct);

                return await ExecuteNativeFormModelActionAsync(new GetEntityNativeFormModelAction<WorkTicketFormTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = nativeFormEntity,
                    FileManager = fileManager,
                    IsEditable = isNativeFormEditable,
                    CanExecuteAction = canExecuteNativeFormAction,
                    ForcePreload = forcePreload,
                    IsBulk = isBulk,
                }, dc, ct);
            case WorkFormType.Pdf:
                var pdfFormEntity = new WorkTicketFormTaskPdfFormEntity(dataActionExecutor, hasUserSession, fileManager, id);
                var isPdfFormEditable = await pdfFormEntity.CanUpdateFormAsync(dc, ct);
                var canExecutePdfFormAction = await pdfFormEntity.CanExecuteFormActionAsync(dc, ct);

                return await ExecutePdfFormModelActionAsync(new GetEntityPdfFormModelAction<WorkTicketFormTaskPdfFormEntity>
                {
                    Entity = pdfFormEntity,
                    FileManager = fileManager,
                    IsEditable = isPdfFormEditable,
                    CanExecuteAction = canExecutePdfFormAction,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                    ForcePreload = forcePreload,
                    IsBulk = isBulk,
                }, dc, ct);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Rebuilds an existing model with its entered data cleared, for the same entity. Only native
    /// and PDF models are handled; any other model type throws NotImplementedException.
    /// </summary>
    public async Task<EntityBaseFormModel?> GetModelWithDataRemovedAsync(DataContext dc, EntityBaseFormModel model,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        return model switch
        {
            EntityNativeFormModel nativeFormModel => await GetNativeFormModelWithDataRemovedAsync(dc, nativeFormModel, ct),
            EntityPdfFormModel pdfFormModel => await GetPdfFormModelWithDataRemovedAsync(dc, pdfFormModel, ct),
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Rebuilds an existing model as a copy through the IsCopied flag, dispatching on the model
    /// type as GetModelWithDataRemovedAsync does.
    /// </summary>
    public async Task<EntityBaseFormModel?> GetFormModelWithDataCopiedAsync(DataContext dc, EntityBaseFormModel model,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        return model switch
        {
            EntityNativeFormModel nativeFormModel => await GetNativeFormModelWithDataCopiedAsync(dc, nativeFormModel, ct),
            EntityPdfFormModel pdfFormModel => await GetPdfFormModelWithDataCopiedAsync(dc, pdfFormModel, ct),
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Picks the generic action by the entity's concrete class. It forces IsEditable and
    /// CanExecuteAction to true and sets IsCleared, unlike the first load, which asks the entity.
    /// Transition details are kept only for PM and device entities, and IncludePreviousTask only
    /// for PM. The action runs on the thread pool while a loading message is shown; an unknown
    /// entity class throws.
    /// </summary>
    private async Task<EntityNativeFormModel?> GetNativeFormModelWithDataRemovedAsync(DataContext dc, EntityNativeFormModel nativeFormModel,
        CancellationToken ct = default)
    {
        return nativeFormModel.Entity switch
        {
            PmTaskNativeFormEntity pmTaskNativeFormEntity =>
                await Task.Run(() => new GetEntityNativeFormModelAction<PmTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = pmTaskNativeFormEntity,
                    TransitionDetails = nativeFormModel.TransitionDetails,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCleared = true,
                    IncludePreviousTask = nativeFormModel.IncludePreviousTask,
                }.Execute(dc, ct), ct).WithProgressMessage(navigator, AppResources.LoadingForm, ct: ct),

            DeviceTaskNativeFormEntity deviceTaskNativeFormEntity =>
                await Task.Run(() => new GetEntityNativeFormModelAction<DeviceTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = deviceTaskNativeFormEntity,
                    TransitionDetails = nativeFormModel.TransitionDetails,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCleared = true,
                }.Execute(dc, ct), ct).WithProgressMessage(navigator, AppResources.LoadingForm, ct: ct),

            CaseFormTaskNativeFormEntity caseFormTaskNativeFormEntity =>
                await Task.Run(() => new GetEntityNativeFormModelAction<CaseFormTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = caseFormTaskNativeFormEntity,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCleared = true,
                }.Execute(dc, ct), ct).WithProgressMessage(navigator, AppResources.LoadingForm, ct: ct),

            WorkTicketFormTaskNativeFormEntity workTicketFormTaskNativeFormEntity =>
                await Task.Run(() => new GetEntityNativeFormModelAction<WorkTicketFormTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = workTicketFormTaskNativeFormEntity,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCleared = true,
                }.Execute(dc, ct), ct).WithProgressMessage(navigator, AppResources.LoadingForm, ct: ct),

            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// PDF counterpart of the native clear. The action is awaited directly, without Task.Run or a
    /// progress message, and also gets the user session and auto-save manager.
    /// </summary>
    private async Task<EntityPdfFormModel?> GetPdfFormModelWithDataRemovedAsync(DataContext dc, EntityPdfFormModel nativeFormModel,
        CancellationToken ct = default)
    {
        return nativeFormModel.Entity switch
        {
            PmTaskPdfFormEntity pmTaskPdfFormEntity =>
                await new GetEntityPdfFormModelAction<PmTaskPdfFormEntity>
                {
                    Entity = pmTaskPdfFormEntity,
                    TransitionDetails = nativeFormModel.TransitionDetails,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCleared = true,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                }.Execute(dc, ct),

            DeviceTaskPdfFormEntity deviceTaskPdfFormEntity =>
                await new GetEntityPdfFormModelAction<DeviceTaskPdfFormEntity>
                {
                    Entity = deviceTaskPdfFormEntity,
                    TransitionDetails = nativeFormModel.TransitionDetails,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCleared = true,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                }.Execute(dc, ct),

            CaseFormTaskPdfFormEntity caseFormTaskPdfFormEntity =>
                await new GetEntityPdfFormModelAction<CaseFormTaskPdfFormEntity>
                {
                    Entity = caseFormTaskPdfFormEntity,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCleared = true,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                }.Execute(dc, ct),

            WorkTicketFormTaskPdfFormEntity workTicketFormTaskPdfFormEntity =>
                await new GetEntityPdfFormModelAction<WorkTicketFormTaskPdfFormEntity>
                {
                    Entity = workTicketFormTaskPdfFormEntity,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCleared = true,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                }.Execute(dc, ct),

            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Same dispatch as the native clear, with IsCopied set instead of IsCleared.
    /// </summary>
    private async Task<EntityNativeFormModel?> GetNativeFormModelWithDataCopiedAsync(DataContext dc, EntityNativeFormModel nativeFormModel,
        CancellationToken ct = default)
    {
        return nativeFormModel.Entity switch
        {
            PmTaskNativeFormEntity pmTaskNativeFormEntity =>
                await Task.Run(() => new GetEntityNativeFormModelAction<PmTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = pmTaskNativeFormEntity,
                    TransitionDetails = nativeFormModel.TransitionDetails,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCopied = true,
                    IncludePreviousTask = nativeFormModel.IncludePreviousTask,
                }.Execute(dc, ct), ct).WithProgressMessage(navigator, AppResources.LoadingForm, ct: ct),

            DeviceTaskNativeFormEntity deviceTaskNativeFormEntity =>
                await Task.Run(() => new GetEntityNativeFormModelAction<DeviceTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = deviceTaskNativeFormEntity,
                    TransitionDetails = nativeFormModel.TransitionDetails,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCopied = true,
                }.Execute(dc, ct), ct).WithProgressMessage(navigator, AppResources.LoadingForm, ct: ct),

            CaseFormTaskNativeFormEntity caseFormTaskNativeFormEntity =>
                await Task.Run(() => new GetEntityNativeFormModelAction<CaseFormTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = caseFormTaskNativeFormEntity,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCopied = true,
                }.Execute(dc, ct), ct).WithProgressMessage(navigator, AppResources.LoadingForm, ct: ct),

            WorkTicketFormTaskNativeFormEntity workTicketFormTaskNativeFormEntity =>
                await Task.Run(() => new GetEntityNativeFormModelAction<WorkTicketFormTaskNativeFormEntity>(hasUserSession)
                {
                    Entity = workTicketFormTaskNativeFormEntity,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCopied = true,
                }.Execute(dc, ct), ct).WithProgressMessage(navigator, AppResources.LoadingForm, ct: ct),

            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Same dispatch as the PDF clear, with IsCopied set instead of IsCleared.
    /// </summary>
    private async Task<EntityPdfFormModel?> GetPdfFormModelWithDataCopiedAsync(DataContext dc, EntityPdfFormModel nativeFormModel,
        CancellationToken ct = default)
    {
        return nativeFormModel.Entity switch
        {
            PmTaskPdfFormEntity pmTaskPdfFormEntity =>
                await new GetEntityPdfFormModelAction<PmTaskPdfFormEntity>
                {
                    Entity = pmTaskPdfFormEntity,
                    TransitionDetails = nativeFormModel.TransitionDetails,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCopied = true,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                }.Execute(dc, ct),

            DeviceTaskPdfFormEntity deviceTaskPdfFormEntity =>
                await new GetEntityPdfFormModelAction<DeviceTaskPdfFormEntity>
                {
                    Entity = deviceTaskPdfFormEntity,
                    TransitionDetails = nativeFormModel.TransitionDetails,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCopied = true,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                }.Execute(dc, ct),

            CaseFormTaskPdfFormEntity caseFormTaskPdfFormEntity =>
                await new GetEntityPdfFormModelAction<CaseFormTaskPdfFormEntity>
                {
                    Entity = caseFormTaskPdfFormEntity,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCopied = true,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                }.Execute(dc, ct),

            WorkTicketFormTaskPdfFormEntity workTicketFormTaskPdfFormEntity =>
                await new GetEntityPdfFormModelAction<WorkTicketFormTaskPdfFormEntity>
                {
                    Entity = workTicketFormTaskPdfFormEntity,
                    FileManager = fileManager,
                    CanExecuteAction = true,
                    IsEditable = true,
                    IsCopied = true,
                    HasUserSession = hasUserSession,
                    FormAutoSaveManager = formAutoSaveManager,
                }.Execute(dc, ct),

            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Runs the native model action off the calling thread while the navigator shows a loading
    /// message. A null model triggers a not-available message and is still returned as null.
    /// </summary>
    private async Task<EntityNativeFormModel?> ExecuteNativeFormModelActionAsync<TEntity>(GetEntityNativeFormModelAction<TEntity> action,
        DataContext dc, CancellationToken ct) where TEntity : INativeFormEntity
    {
        var model = await Task.Run(() => action.Execute(dc, ct), ct).WithProgressMessage(navigator, AppResources.LoadingForm, ct: ct);

        if (model is null)
        {
            await ShowMessageAsync(AppResources.TaskIsNotAvailablePleaseRefresh, ct);
        }

        return model;
    }

    /// <summary>
    /// Awaits the PDF action directly; a null model shows the same not-available message and is
    /// returned as null.
    /// </summary>
    private async Task<EntityPdfFormModel?> ExecutePdfFormModelActionAsync<TEntity>(GetEntityPdfFormModelAction<TEntity> action,
        DataContext dc, CancellationToken ct) where TEntity : IPdfFormEntity
    {
        var model = await action.Execute(dc, ct);

        if (model is null)
        {
            await ShowMessageAsync(AppResources.TaskIsNotAvailablePleaseRefresh, ct);
        }

        return model;
    }

    /// <summary>
    /// Turns authentication outcomes into one boolean result for the retry loop in
    /// DownloadNativeFormDataAsync. The constructor registers with both the network action monitor
    /// and the event bus, and Dispose removes both registrations.
    /// </summary>
    private sealed class NativeFormAuthenticationWaiter : IDisposable
    {
        /// <summary>
        /// Continuations run asynchronously, so completing the result from an event handler does
        /// not resume the download loop inline inside that handler. TrySetResult makes every later
        /// signal a no-op, so the first of authentication, re-authentication canceled or
        /// interactive network loss decides the result.
        /// </summary>
        private readonly TaskCompletionSource<bool> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly INetworkActionMonitor networkActionMonitor;
        private readonly IEventBus eventBus;
        /// <summary>
        /// Guards Dispose so the handlers are removed only once, even if Dispose is called again.
        /// </summary>
        private bool disposed;

        public NativeFormAuthenticationWaiter(INetworkActionMonitor networkActionMonitor, IEventBus eventBus)
        {
            ArgumentNullException.ThrowIfNull(networkActionMonitor);
            ArgumentNullException.ThrowIfNull(eventBus);

            this.networkActionMonitor = networkActionMonitor;
            this.eventBus = eventBus;

            this.networkActionMonitor.AddEventHandler(OnUserAuthenticated);
            // Subscribe here and Unsubscribe in Dispose mark the span during which this waiter
            // receives bus events.
            this.eventBus.Subscribe(this);
        }

        public Task<bool> WaitAsync(CancellationToken ct)
        {
            // Task.WaitAsync throws OperationCanceledException when ct is canceled and leaves the
            // underlying result untouched.
            return result.Task.WaitAsync(ct);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            networkActionMonitor.RemoveEventHandler(OnUserAuthenticated);
            eventBus.Unsubscribe(this);
            disposed = true;
        }

        private void OnUserAuthenticated(object? sender, EventArgs eventArgs)
        {
            // A user-authenticated notification from the monitor means the failed request can be
            // retried.
            result.TrySetResult(true);
        }

        [Subscribe(EventHandlerType.MainThread)]
        private void OnNetworkUnavailable(NetworkUnavailableEvent @event)
        {
            // Network loss that is not interactive is ignored and the wait continues; only
            // interactive loss ends it with false.
            SetResultOnInteractiveNetworkUnavailable(@event);
        }

        [Subscribe(EventHandlerType.MainThread)]
        private void OnReAuthenticationCanceled(ReAuthenticationCanceledEvent @event)
        {
            // Re-authentication was abandoned, so the download gives up.
            result.TrySetResult(false);
        }

        private void SetResultOnInteractiveNetworkUnavailable(NetworkUnavailableEvent @event)
        {
            if (@event.Interactive)
            {
                result.TrySetResult(false);
            }
        }
    }
}
