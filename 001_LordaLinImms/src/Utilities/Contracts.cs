/*
 * Declares the service contracts that other parts of the app program against. They cover file
 * storage and display, data loading and server synchronization, device, task, form and drawing
 * actions, saved screens, messages, permissions, main-thread dispatch and session storage. Several
 * contracts expose others as properties, such as the file managers handing out an IFileManager and
 * an IMimeTypeProvider, and the favourite and recent screen managers both extend IScreenManager.
 * Many async members take a CancellationToken as their last parameter, often with a default, and
 * several take a caller-supplied DataContext or DbContext.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// File handling for custom-field values, tied to the entity whose details are shown.
/// </summary>
public interface ICustomFieldFileManager
{
    /// <summary>
    /// These collaborators are exposed as properties, so callers holding this manager can reach the
    /// same file store, navigator, presenter, event bus and MIME-type source without resolving them
    /// separately.
    /// </summary>
    IFileManager FileManager { get; }

    IViewModelNavigator Navigator { get; }

    IMessagePresenter MessagePresenter { get; }

    IEventBus EventBus { get; }

    IMimeTypeProvider MimeTypeProvider { get; }

    /// <summary>
    /// The default is read-only display with no save callback; saveAction is only meaningful when
    /// isReadOnly is false. A default sourceBounds is an empty Rect at the origin.
    /// </summary>
    Task DisplayFile(CustomField customField, CustomFieldValue customFieldValue, EntityDetailsModel entityDetails, bool isReadOnly = true, Action? saveAction = null, Rect sourceBounds = default, CancellationToken ct = default);

    /// <summary>
    /// Reports success as a bool. The file kind defaults to FileManagerType.File, and isTaskForm is
    /// an extra flag the caller passes through.
    /// </summary>
    Task<bool> DownloadFile(CustomFieldValue customFieldValue, EntityDetailsModel entityDetails, FileManagerType fileType = FileManagerType.File, bool isTaskForm = false, CancellationToken ct = default);

    /// <summary>
    /// The single-item and collection forms both return only a Task, so callers learn of thumbnail
    /// results through other channels, not a return value.
    /// </summary>
    Task CreateThumbnail(FileMetaData fileMetadata, CancellationToken ct = default);
    Task CreateThumbnails(ICollection<FileMetaData> fileMetadata, CancellationToken ct = default);

    /// <summary>
    /// Unlike its siblings this member is synchronous and takes no cancellation token.
    /// </summary>
    void DeleteFile(CustomField customField, CustomFieldValue customFieldValue);

    Task RenameFile(CustomFieldValue customFieldValue, bool isTaskForm = false, CancellationToken ct = default);
}

/// <summary>
/// Runs one data load described by a DataLoadConfiguration.
/// </summary>
public interface IDataLoadExecutor
{
    /// <summary>
    /// Run reports an outcome as a bool, while RunWithAuthenticationHandler returns only a Task.
    /// </summary>
    Task<bool> Run(DataLoadConfiguration configuration, CancellationToken ct = default);
    Task RunWithAuthenticationHandler(DataLoadConfiguration configuration, CancellationToken ct = default);
}

/// <summary>
/// Entry points for the initial required load and for later loads and syncs, all driven by a
/// UserSession or a DataLoadConfiguration.
/// </summary>
public interface IDataLoadManager
{
    /// <summary>
    /// The progress sink and the session are required here, unlike the optional progress context
    /// elsewhere in this document.
    /// </summary>
    Task LoadRequiredDataAsync(UserSession userSession, IProgress<ProgressUpdate> progress, CancellationToken ct = default);

    Task LoadDataAsync(DataLoadConfiguration configuration, CancellationToken ct = default);

    Task SynchronizeDataAsync(DataLoadConfiguration configuration, CancellationToken ct = default);
}

/// <summary>
/// Server-facing sync operations; the connection test takes a NetworkActionType describing the
/// action it is checked for.
/// </summary>
public interface IDataSynchronizationManager
{
    Task TestServerConnectionAsync(NetworkActionType actionType, CancellationToken ct = default);
    /// <summary>
    /// The progress context may be omitted here, while IDataSynchronizationProvider requires it on
    /// its matching method.
    /// </summary>
    Task<PendingServerUpdatesSynchronizationResult> SynchronizePendingServerUpdatesAsync(ProgressContext progressContext = null, CancellationToken ct = default);
    Task SynchronizeDataAsync(DataLoadConfiguration configuration, CancellationToken ct = default);
}

/// <summary>
/// Both members yield a PendingServerUpdatesSynchronizationResult, so a full sync and a
/// pending-updates sync report in the same shape.
/// </summary>
public interface IDataSynchronizationProvider
{
    Task<PendingServerUpdatesSynchronizationResult> SynchronizeDataAsync(CancellationToken ct = default);
    Task<PendingServerUpdatesSynchronizationResult> SynchronizePendingServerUpdatesAsync(ProgressContext progressContext, CancellationToken ct = default);
}

/// <summary>
/// Creates device-level updates; only CreateDeviceUpdate hands back data, as an UpdateActionData.
/// </summary>
public interface IDeviceActionManager
{
    Task<UpdateActionData> CreateDeviceUpdate(DeviceUpdateModel model, ProgressContext pc = null, IViewPresenterOptions options = null, CancellationToken ct = default);

    /// <summary>
    /// Devices and transitions are identified by long ids; presenter options and cancellation are
    /// optional.
    /// </summary>
    Task CreateDeviceAssetTransition(long deviceId, long transitionId, IViewPresenterOptions options = null, CancellationToken ct = default);

    Task CreateDeviceAssetUpdate(DeviceAssetTransitionModel model, CancellationToken ct = default);

    Task RemoveAsset(long deviceId, DeviceAssetRemoveModel model, CancellationToken ct = default);

    Task SelectAsset(long deviceId, DeviceAssetSelectModel model, CancellationToken ct = default);
}

public interface IDeviceBorderColorCacheManager
{
    /// <summary>
    /// The cancellation token has no default on this interface's async members, so every caller
    /// must pass one.
    /// </summary>
    Task ParseAndCacheDeviceBorderColorsAsync(HashSet<long> deviceSyncIds, CancellationToken ct);
    /// <summary>
    /// A null device id is accepted by the signature.
    /// </summary>
    Task UpdateCacheAsync(long? deviceId, CancellationToken ct);
    /// <summary>
    /// Ids of the devices that hold a cached border colour.
    /// </summary>
    Task<HashSet<long>> GetPopulatedDeviceIdsAsync(CancellationToken ct);
    /// <summary>
    /// Drops the cached border colour of one device.
    /// </summary>
    void ResetDeviceCache(long deviceId);
}

public interface IDeviceBulkActionManager
{
    /// <summary>
    /// Applies one DeviceBulkActionModel; the model carries the whole bulk request.
    /// </summary>
    Task CreateUpdates(DeviceBulkActionModel model, CancellationToken ct = default);
}

public interface IDeviceConnectionsProcessor
{
    /// <summary>
    /// The caller supplies the IDrawingManager to use, and the drawing is identified by its sync id
    /// rather than a system id.
    /// </summary>
    Task ProcessDrawingAssemblyConnectionsAsync(long drawingSyncId, IDrawingManager drawingManager, CancellationToken ct = default);
}

public interface IDeviceDisplayManager
{
    /// <summary>
    /// A single switch, passed true to disable the screen lock.
    /// </summary>
    void SetScreenLockDisabled(bool disabled);
}

/// <summary>
/// Task lifecycle for device tasks, from creation through update, reset and display.
/// </summary>
public interface IDeviceTaskActionManager
{
    Task CreateTask(long taskTemplateId, long taskSetTemplateId, long deviceId, CancellationToken ct = default);

    /// <summary>
    /// Returns a bool outcome; custom fields and an extra completion comment are optional.
    /// </summary>
    Task<bool> UpdateTask(long taskId, TaskStatus taskStatus, EntityCustomFieldsModel customFieldsModel = null, string additionalCompletionComment = null, CancellationToken ct = default);

    /// <summary>
    /// resetToOpen defaults to false, so callers must opt in explicitly.
    /// </summary>
    Task ResetTask(long taskId, bool resetToOpen = false, CancellationToken ct = default);

    /// <summary>
    /// A null back stack and a default Point, which is (0, 0), are the defaults.
    /// </summary>
    Task ShowTask(long taskId, IImmutableStack<ViewModelBackStackEntry> backStack = null, Point formButtonLocation = default, CancellationToken ct = default);
}

public interface IDiskSpaceAvailabilityService
{
    /// <summary>
    /// Synchronous; the caller names the directory whose volume is measured.
    /// </summary>
    DiskSpaceAvailability GetAvailableBytes(string directoryPath);
}

/// <summary>
/// Combines a queue of DownloadJob items with the background-service and session-scoped contracts,
/// adding single and batch enqueue.
/// </summary>
public interface IDownloadManager : IQueueService<DownloadJob>, IBackgroundService, ISessionScopedService
{
    Task Add(DownloadJob job, CancellationToken ct = default);
    Task AddRange(IEnumerable<DownloadJob> jobs, CancellationToken ct = default);
}

public interface IDrawingActionManager
{
    /// <summary>
    /// Takes both the drawing id and the location id.
    /// </summary>
    Task EditDrawing(long drawingId, long locationId, CancellationToken ct = default);
}

public interface IDrawingNavigator
{
    /// <summary>
    /// The device container is nullable and optional, as are the navigation options.
    /// </summary>
    Task DisplayDrawingViewerAsync(long drawingId, DeviceContainer? deviceContainer = null, DrawingNavigationOptions options = null, CancellationToken ct = default);

    Task DisplayDrawingSelectorAsync(long drawingSetId, IImmutableStack<ViewModelBackStackEntry> backstack, DeviceContainer? deviceContainer = null, CancellationToken ct = default);

    /// <summary>
    /// Synchronous accessors for the drawing currently on screen, usable without awaiting.
    /// </summary>
    DrawingViewModel GetCurrentDrawingViewModel();

    bool IsDisplayingDrawing(long drawingId);

    /// <summary>
    /// Gets the drawing and device hierarchy containing the specified device
    /// </summary>
    /// <param name="deviceId">The system_id of the device to look up</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Container with drawing and device hierarchy, or null if device is not assigned to any drawing</returns>
    Task<DeviceContainer> ResolveDeviceContainerAsync(long deviceId, CancellationToken ct = default);
}

/// <summary>
/// Reposition state is read through get-only properties and changed only through the Set methods
/// and Reset; RepositionStateChanged carries DrawingPinRepositionEventArgs.
/// </summary>
public interface IDrawingPinRepositionManager
{
    event EventHandler<DrawingPinRepositionEventArgs> RepositionStateChanged;

    bool IsRepositioningPin { get; }

    bool AllowReposition { get; }

    DrawingPinModel CurrentPin { get; }

    void SetAllowReposition(bool allowReposition);

    /// <summary>
    /// Sets the pin and its state in one call, so the two are supplied together.
    /// </summary>
    void SetCurrentPin(DrawingPinModel pinModel, DrawingPinRepositionState state);

    void SetState(DrawingPinRepositionState state);

    void Reset();
}

public interface IDrawingSnapshotProvider
{
    /// <summary>
    /// Produces a DrawingSnapshotArtifact from a PdfExportConfiguration.
    /// </summary>
    Task<DrawingSnapshotArtifact> Snapshot(PdfExportConfiguration configuration, CancellationToken ct = default);
}

public interface IEntityUpdateFileManager
{
    Task DisplayFile(BaseUpdateListModel.AttachmentModel model, CancellationToken ct = default);
    /// <summary>
    /// Takes the full attachment list together with an int pageIndex.
    /// </summary>
    Task DisplayImages(IList<BaseUpdateListModel.AttachmentModel> models, int pageIndex, CancellationToken ct = default);

}

public interface IExceptionFeedbackGenerator
{
    /// <summary>
    /// The server URI is required and the username optional.
    /// </summary>
    Task CreateFeedbackIfNeeded(Exception e, string serverUri, string username = null, CancellationToken ct = default);
}

public interface IExportManager
{
    /// <summary>
    /// The manager takes only a configuration, while the writer below also takes the
    /// BaseExportModel to write; both return ExportResult.
    /// </summary>
    Task<ExportResult> ExportAsync(ExportConfiguration configuration, CancellationToken ct = default);
}

public interface IExportWriter
{
    /// <summary>
    /// No default token here, so every caller passes one.
    /// </summary>
    Task<ExportResult> WriteAsync(BaseExportModel exportModel, ExportConfiguration exportConfig, CancellationToken ct);
}

/// <summary>
/// Adds batch save, removal and lookup to IScreenManager.
/// </summary>
public interface IFavoriteScreenManager : IScreenManager, IDisposable
{
    void Save(IEnumerable<BaseScreenParameter> screens);

    void Remove(BaseScreenParameter screen);

    bool HasScreen(Guid uuid);

    /// <summary>
    /// Generic over BaseScreenParameter, so the result has the same static type as the screen
    /// passed in.
    /// </summary>
    TParameter GetSimilar<TParameter>(TParameter screen) where TParameter : BaseScreenParameter;
}

public interface IFeedbackActionManager
{
    /// <summary>
    /// Both feedback members take a FeedbackModel plus a required ProgressContext.
    /// </summary>
    Task CreateFeedback(FeedbackModel model, ProgressContext progressContext, CancellationToken ct = default);
}

public interface IFeedbackModelProcessor
{
    Task Process(FeedbackModel model, ProgressContext progressContext, CancellationToken ct = default);
}

/// <summary>
/// Files are addressed by a FileManagerType plus a byte-array hash; GetFileHash produces such a
/// byte array from a stream.
/// </summary>
public interface IFileManager
{
    bool Exists(FileManagerType type, byte[] hash);

    string GetPath(FileManagerType type, byte[] hash);

    /// <summary>
    /// Save is the only asynchronous member; existence checks, paths, sizes, deletes and reads are
    /// synchronous.
    /// </summary>
    Task Save(FileManagerType type, Stream stream, byte[] hash, CancellationToken ct = default);

    void Delete(FileManagerType type, byte[] hash);

    long GetFileSize(FileManagerType type, byte[] hash);

    byte[] GetFileHash(Stream stream);

    /// <summary>
    /// Returns a Stream, which the caller should dispose.
    /// </summary>
    Stream GetFileStream(FileManagerType type, byte[] hash);
}

public interface IFilePresenter
{
    Task DisplayFile(FileMetaData fileMetaData, string fileName, CancellationToken ct = default);
    /// <summary>
    /// Synchronous and keyed by a digest plus a file name, returning a path string.
    /// </summary>
    string GetFileCopy(byte[] digest, string fileName);
}

public interface IFormActionManager
{
    /// <summary>
    /// Returns the list of UpdateActionData produced for the form, while ResetFormData reports only
    /// a bool.
    /// </summary>
    Task<List<UpdateActionData>> UpdateFormData(EntityBaseFormModel model, TaskStatus taskStatus, ProgressContext pc = null, CancellationToken ct = default);

    Task<bool> ResetFormData(EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct = default);
}

/// <summary>
/// Every member is keyed by an IRestorable except GetAutoSavePath, which takes a raw id string.
/// </summary>
public interface IFormAutoSaveManager
{
    Task Store(IRestorable restorable, CancellationToken ct = default);
    Task Restore(IRestorable restorable, CancellationToken ct = default);
    Task<bool> HasAutoSaveAsync(IRestorable restorable, CancellationToken ct = default);
    /// <summary>
    /// A synchronous Clear and an awaitable ClearAsync are both offered.
    /// </summary>
    void Clear(IRestorable restorable);
    Task ClearAsync(IRestorable restorable, CancellationToken ct = default);
    /// <summary>
    /// Synchronous and nullable.
    /// </summary>
    DateTime? GetSaveDate(IRestorable restorable);
    string GetAutoSavePath(string restorableId);
}

public interface IFormFileManager
{
    /// <summary>
    /// Exposes the same file store, event bus and MIME-type source as the custom-field manager,
    /// without a navigator or message presenter.
    /// </summary>
    IFileManager FileManager { get; }

    IEventBus EventBus { get; }

    IMimeTypeProvider MimeTypeProvider { get; }

    Task DisplayFile(FileMetaData file, IList<FileMetaData> files, CancellationToken ct = default);

    /// <summary>
    /// Takes the file together with the list it belongs to.
    /// </summary>
    void DeleteFile(FileMetaData file, IList<FileMetaData> files);

    Task RenameFile(FileMetaData file, CancellationToken ct = default);

    Task CreateThumbnails(ICollection<FileMetaData> fileMetaData, CancellationToken ct = default);
}

/// <summary>
/// Each form kind has a Show method returning a nullable TaskStatus and a matching
/// Get...FormModelAsync that builds the EntityBaseFormModel without showing it.
/// </summary>
public interface IFormManager
{
    /// <summary>
    /// PM and device task forms accept transition details; case and work-ticket forms do not.
    /// </summary>
    Task<TaskStatus?> ShowPmTaskForm(DataContext dc, long id, TransitionDetailsModel transitionDetails = null, FormDisplayType formDisplayType = FormDisplayType.Editable, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default);

    Task<TaskStatus?> ShowDeviceTaskForm(DataContext dc, long id, TransitionDetailsModel transitionDetails = null, FormDisplayType formDisplayType = FormDisplayType.Editable, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default);

    Task<TaskStatus?> ShowCaseFormTaskForm(DataContext dc, long id, FormDisplayType formDisplayType = FormDisplayType.Editable, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default);
    Task<TaskStatus?> ShowWorkTicketFormTaskForm(DataContext dc, long id, FormDisplayType formDisplayType = FormDisplayType.Editable, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default);

    Task ShowWorkFormImageAsync(DataContext dc, WorkFormImageDisplayModel model, CancellationToken ct = default);

    Task<EntityBaseFormModel> GetPmTaskFormModelAsync(DataContext dc, long id, TransitionDetailsModel transitionDetails = null, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default);

    Task<EntityBaseFormModel> GetDeviceTaskFormModelAsync(DataContext dc, long id, TransitionDetailsModel transitionDetails = null, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default);

    Task<EntityBaseFormModel> GetCaseFormTaskFormModelAsync(DataContext dc, long id, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default);
    Task<EntityBaseFormModel> GetWorkTicketFormTaskFormModelAsync(DataContext dc, long id, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default);

    /// <summary>
    /// These two take an existing model and return an EntityBaseFormModel, so the caller receives a
    /// model back.
    /// </summary>
    Task<EntityBaseFormModel> GetModelWithDataRemovedAsync(DataContext dc, EntityBaseFormModel model, CancellationToken ct = default);

    Task<EntityBaseFormModel> GetFormModelWithDataCopiedAsync(DataContext dc, EntityBaseFormModel model, CancellationToken ct = default);
}

/// <summary>
/// A local update failure with a message safe to show the user instead of the exception
/// </summary>
interface IHandledLocalUpdateFailure
{
    /// <summary>
    /// Declared without an access modifier, the interface is internal to its assembly, while its
    /// members carry explicit public modifiers, which C# 8 and later allow on interface members.
    /// </summary>
    public bool ShouldTrackError { get; }
    public string UserMessage { get; }
}

public interface IHomeScreenStateProvider
{
    /// <summary>
    /// Loading is filtered by a set of contract sync ids, and saving takes the full model list.
    /// </summary>
    List<HomeScreenViewModel.ContractCategoriesExpandedModel> LoadModels(HashSet<long> contractSyncIds);
    void SaveModels(List<HomeScreenViewModel.ContractCategoriesExpandedModel> models);
}

public interface IInfiniteScrollLoader
{
    /// <summary>
    /// An interface constant is static, so implementing classes reach it as
    /// IInfiniteScrollLoader.DefaultThreshold rather than through an inherited bare name.
    /// </summary>
    const double DefaultThreshold = 0.8;

    /// <summary>
    /// Two read-only flags that callers can inspect before calling LoadMoreAsync.
    /// </summary>
    bool CanLoadMore { get; }

    bool IsLoadingMore { get; }

    Task LoadMoreAsync(CancellationToken ct = default);
}

/// <summary>
/// Each member takes a DbContext the caller owns, so its lifetime stays with the caller.
/// </summary>
public interface ILocalSettingManager
{
    Task<DateTime?> GetLastSync(DbContext dc, CancellationToken ct = default);

    Task SaveLastSync(DbContext dc, DateTime lastSync, CancellationToken ct = default);

    Task<DateTime?> GetLastStaticDataSync(DbContext dc, CancellationToken ct = default);

    Task SaveLastStaticDataSync(DbContext dc, DateTime lastStaticDataSync, CancellationToken ct = default);

    Task<DateTime?> GetInitialPreload(DbContext dc, CancellationToken ct = default);

    Task SaveInitialPreload(DbContext dc, DateTime initialPreload, CancellationToken ct = default);

    Task<DateTime?> GetLastSyncOrInitialPreload(DbContext dc, CancellationToken ct = default);

    /// <summary>
    /// Returns text instead of a DateTime.
    /// </summary>
    Task<string> GetLastSyncText(DbContext dc, CancellationToken ct = default);
}

public interface ILocationActionManager
{
    /// <summary>
    /// Returns a long id, and the caller supplies the DataContext.
    /// </summary>
    Task<long> EditLocation(DataContext dc, LocationUpdateModel model, CancellationToken ct = default);
}

public interface ILogFileProvider
{
    /// <summary>
    /// Returns FileInfo objects, while GenerateFileMetaDataAsync takes a plain path string.
    /// </summary>
    IEnumerable<FileInfo> GetLogFiles();

    Task<FileMetaData> GenerateFileMetaDataAsync(string logfilePath, CancellationToken ct = default);
}

public interface IMainThread
{
    /// <summary>
    /// Declared with an explicit public modifier, which interface members may carry.
    /// </summary>
    public bool IsMainThread { get; }

    void BeginInvokeOnMainThread(Action action);

    /// <summary>
    /// An async lambda with no return value fits both the Action and the Func&lt;Task&gt;
    /// overloads; C# prefers Func&lt;Task&gt;, so it is awaited rather than run as async void.
    /// </summary>
    Task InvokeOnMainThreadAsync(Action action);

    /// <summary>
    /// A lambda such as () =&gt; 5 binds the Func&lt;T&gt; overload and yields Task&lt;int&gt;.
    /// </summary>
    Task<T> InvokeOnMainThreadAsync<T>(Func<T> func);

    Task InvokeOnMainThreadAsync(Func<Task> funcTask);

    Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask);

    Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync();
}

public interface IMemoryAvailabilityService
{
    /// <summary>
    /// Both memory services return a MemoryUsage synchronously.
    /// </summary>
    MemoryUsage GetCurrentUsage();
}

public interface IMemoryUsageProvider
{
    MemoryUsage GetMemoryUsage();
}

public interface IMessagePresenter
{
    /// <summary>
    /// Present("Done") and Present("Done", true) bind this overload, because a bool second argument
    /// fits here only.
    /// </summary>
    Task<MessageViewModel> Present(string messageText, bool hasConfirmButton = false, string confirmationText = null, string dismissText = null, IViewPresenterOptions options = null, CancellationToken ct = default);

    /// <summary>
    /// Present("Title", "Body") binds this overload, since a string second argument cannot convert
    /// to bool.
    /// </summary>
    Task<MessageViewModel> Present(string messageTitle, string messageText, bool hasConfirmButton = false, string confirmationText = null, string dismissText = null, bool isConfirmButtonDestructiveStyle = true, bool isConfirmButtonPreferredAction = false, IViewPresenterOptions options = null, CancellationToken ct = default);

    /// <summary>
    /// The confirm button defaults to true here, unlike the false default on Present.
    /// </summary>
    Task<MessageViewModel> PresentContinueCancel(string messageText, bool hasConfirmButton = true, IViewPresenterOptions options = null, CancellationToken ct = default);
}

public interface IMimeTypeProvider
{
    /// <summary>
    /// The cancellation token is required.
    /// </summary>
    Task<IEnumerable<string>> GetValidMimeTypes(CancellationToken ct);
}

public interface INetworkManager
{
    Task<string> GetNetworkName(CancellationToken ct = default);
}

public interface INetworkStatusLogger
{
    /// <summary>
    /// Synchronous, unlike GetNetworkName.
    /// </summary>
    NetworkStatusData GetNetworkStatusData();
}

/// <summary>
/// Selections are kept per SelectedObjectType as sets of long ids, with SelectionChanged carrying
/// SelectionEventArgs.
/// </summary>
public interface IObjectSelectionManager
{
    event EventHandler<SelectionEventArgs> SelectionChanged;

    bool IsSelected(SelectedObjectType type, long id);

    bool AreSelected(SelectedObjectType type, ICollection<long> ids);

    void ToggleSelection(SelectedObjectType type, long id);

    void Select(SelectedObjectType type, IEnumerable<long> ids);

    /// <summary>
    /// Deselect is the only member with a notify flag; it defaults to true.
    /// </summary>
    void Deselect(SelectedObjectType type, IEnumerable<long> ids, bool notify = true);

    void DeselectAll(SelectedObjectType type);

    /// <summary>
    /// Returns a HashSet&lt;long&gt; for one object type.
    /// </summary>
    HashSet<long> GetSelected(SelectedObjectType type);
}

public interface IPdfFormBulkManager
{
    /// <summary>
    /// Works entirely through file paths plus import and export field maps, returning a
    /// string-to-string dictionary.
    /// </summary>
    Task<IDictionary<string, string>> CopyData(string pdfPath, string templateXfdfPath, string xfdfPath, IDictionary<string, object> importFormFieldMap, IDictionary<string, IList<string>> exportFormFieldMap, string exportPdfPath, CancellationToken ct = default);
}

public interface IPdfFormManager
{
    /// <summary>
    /// Takes XFDF content as a string, while ExportXfdf takes a destination path.
    /// </summary>
    Task<bool> ImportXfdf(string xfdf, CancellationToken ct = default);

    Task PreloadData(IDictionary<string, object> formFieldMap, CancellationToken ct = default);

    Task MakeReadOnly(CancellationToken ct = default);

    Task SetPageNumber(int page, bool isAnimated = false, CancellationToken ct = default);

    Task SaveInitialAnnotations(CancellationToken ct = default);

    Task<bool> IsFormDirty(CancellationToken ct = default);

    Task<bool> ValidateForm(CancellationToken ct = default);

    Task<FormResult> GetOverallResult(CancellationToken ct = default);

    Task<Dictionary<string, string>> ExportFields(IDictionary<string, IList<string>> formFieldMap, CancellationToken ct = default);

    Task<Dictionary<string, string>> ExportAutocomplete(CancellationToken ct = default);

    Task<bool> ExportPdf(string path, CancellationToken ct = default);

    Task<bool> ExportXfdf(string path, CancellationToken ct = default);

    /// <summary>
    /// Both restore members take a non-generic IEnumerable and are synchronous.
    /// </summary>
    void RestoreAnnotations(IEnumerable annotations);

    void RestoreFormFields(IEnumerable formFields);
}

public interface IPermissions
{
    /// <summary>
    /// Each member has the same generic shape and constraints as MAUI's Permissions API, so T must
    /// be a BasePermission with a parameterless constructor.
    /// </summary>
    Task<Microsoft.Maui.ApplicationModel.PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePermission, new();

    Task<Microsoft.Maui.ApplicationModel.PermissionStatus> RequestAsync<TPermission>() where TPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePermission, new();

    bool ShouldShowRationale<TPermission>() where TPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePermission, new();
}

public interface IPmTaskActionManager
{
    /// <summary>
    /// Links a task to a case inside the caller's DataContext.
    /// </summary>
    Task SetFollowupCase(DataContext dc, long taskId, long caseId, CancellationToken ct = default);
}

public interface IPmTaskWorkflowManager
{
    /// <summary>
    /// Context string and transition details are optional; display defaults to editable.
    /// </summary>
    Task<TaskStatus?> ShowForm(long id, string context = null, TransitionDetailsModel transitionDetails = null, FormDisplayType formDisplayType = FormDisplayType.Editable, CancellationToken ct = default);

    Task<bool> SelectFollowUpCase(long id, string context = null, CancellationToken ct = default);
}

public interface IProductionCellConfigurationManager
{
    /// <summary>
    /// Download reports progress through IProgress, and Process takes the set of contract sync ids
    /// to load.
    /// </summary>
    Task Download(IProgress<ProgressUpdate> progress, CancellationToken ct = default);
    Task<List<ProductionCellContractLoadConfiguration>> Process(ISet<long> contractSyncIdsToLoad, CancellationToken ct = default);
}

public interface IRecentScreenManager : IScreenManager, IDisposable
{
    /// <summary>
    /// T does not appear among the parameters, so it must be given explicitly; GetOrNew(container)
    /// binds the drawing overload below, and GetOrNew(container, "q") binds the search overload.
    /// </summary>
    T GetOrNew<T>(DeviceContainer deviceContainer, bool resetToDefault = false) where T : BaseScreenParameter, new();

    DrawingViewModel.Parameter GetOrNew(DeviceContainer deviceContainer, bool resetToDefault = false);

    SearchResultsViewModel.Parameter GetOrNew(DeviceContainer deviceContainer, string searchQuery, bool resetToDefault = false);

    /// <summary>
    /// The parameterless form returns the base type, and the generic form filters by type and
    /// device container.
    /// </summary>
    BaseScreenParameter GetLast();

    T GetLast<T>(DeviceContainer deviceContainer) where T : BaseScreenParameter;

    void ClearAll();

    void UpdateOrder();

    void ClearExpired();

    IEnumerable<T> GetScreensOfType<T>() where T : BaseScreenParameter;
}

public interface IRemoteContractResolver
{
    Task<ISet<long>> GetContractIds(CancellationToken ct = default);
    /// <summary>
    /// Takes the previously known contract sync ids and returns a RemoteContractChanges.
    /// </summary>
    Task<RemoteContractChanges> ResolveContractChanges(ISet<long> originalContractSyncIds, CancellationToken ct = default);
}

public interface IResourceUsageActionManager
{
    /// <summary>
    /// Reports success as a bool.
    /// </summary>
    Task<bool> UpdateResourceUsage(ResourceUsageUpdateModel model, CancellationToken ct = default);
}

public interface IScreenManager : IDisposable
{
    /// <summary>
    /// Screens are exposed as a DynamicData observable list, so callers can subscribe to changes.
    /// </summary>
    DynamicData.IObservableList<BaseScreenParameter> Screens { get; }

    bool HasScreens { get; }

    void Save(BaseScreenParameter screen, bool shouldInsert = true);

    /// <summary>
    /// One overload marks by screen type and system id, the other by system id and drawing id.
    /// </summary>
    void MarkInaccessible(Type type, long systemId);

    void MarkInaccessible(long systemId, long drawingId);
}

public interface ISearchHandler
{
    /// <summary>
    /// The system id may be null, and the search type defaults to SearchType.Default.
    /// </summary>
    Task<IList<Models.Search.BaseSearchListModel>> Search(string query, long? systemId, SearchType type = SearchType.Default, CancellationToken ct = default);
}

public interface ISecureSessionStorage
{
    /// <summary>
    /// Values are keyed by session id and string key; Get and Set are async and take no
    /// cancellation token, while Remove is synchronous and returns a bool.
    /// </summary>
    Task<string> GetAsync(Guid sessionId, string key);
    Task SetAsync(Guid sessionId, string key, string value);
    bool Remove(Guid sessionId, string key);
}

