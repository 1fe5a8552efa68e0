/*
 * Base view model for lists of update attachments. It opens a clicked attachment, showing images
 * as an ordered gallery, builds thumbnail download actions from synchronized update files, and
 * reloads when thumbnails for shown attachments are created. On activation it subscribes to the
 * event bus, and on deactivation it cancels any pending download token. Subclasses supply the
 * attachment models and handle finished downloads, while SetNeedsUiRefresh flips a reactive flag
 * to request a redraw.
 */
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseAttachmentListViewModel : DeferredInitializationViewModel
{
    private readonly IEntityUpdateFileManager entityUpdateFileManager;
    protected readonly IDataActionExecutor DataActionExecutor;

    /// <summary>
    /// Token source for running downloads, shared with subclasses and reset to null by
    /// CancelAndDisposeDownloadToken.
    /// </summary>
    protected CancellationTokenSource? DownloadCancellationTokenSource;

    /// <summary>
    /// Flipped only to raise a change notification; its true or false value has no meaning.
    /// </summary>
    [Reactive]
    private bool refreshUiToggle;

    /// <summary>
    /// Supplies the attachments currently shown, used both for gallery ordering on click and for
    /// matching thumbnail events.
    /// </summary>
    protected abstract IEnumerable<BaseUpdateListModel.AttachmentModel> GetAttachmentModels();

    /// <summary>
    /// Gets the event bus.
    /// </summary>
    /// <value>
    /// The event bus.
    /// </value>
    public IEventBus EventBus { get; }

    /// <summary>
    /// Gets the file manager.
    /// </summary>
    /// <value>
    /// The file manager.
    /// </value>
    public IFileManager FileManager { get; }

    /// <summary>
    /// Gets or sets the id of the entity.
    /// </summary>
    /// <value>
    /// The id of the entity.
    /// </value>
    public long EntityId { get; set; }

    /// <summary>
    /// Gets the click command
    /// </summary>
    /// <value>
    /// The  click command.
    /// </value>
    public ReactiveCommand<BaseUpdateListModel.AttachmentModel, Unit> AttachmentClickedCommand { get; }

    protected BaseAttachmentListViewModel(IEntityUpdateFileManager entityUpdateFileManager, IDataActionExecutor dataActionExecutor, IEventBus eventBus, IFileManager fileManager)
    {
        this.entityUpdateFileManager = entityUpdateFileManager ?? throw new ArgumentNullException(nameof(entityUpdateFileManager));
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));

        AttachmentClickedCommand = ReactiveCommand.Create<BaseUpdateListModel.AttachmentModel>(HandleAttachmentClicked);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // The subscription joins the activation disposables, so events reach this view model only
        // while it is active.
        EventBus.Subscribe(this).DisposeWith(disposables);
    }

    protected override void OnDeactivated()
    {
        // Cancels before base deactivation so downloads started for this view stop once it is
        // inactive.
        CancelAndDisposeDownloadToken();

        base.OnDeactivated();
    }

    protected void DownloadActionCompleted(INetworkAction downloadAction)
    {
        // Other network action kinds are ignored, and processing is fire-and-forget so the caller
        // is not held up.
        if (downloadAction is DownloadUpdateFileBase downloadUpdateFileAction)
        {
            ProcessDownloadActionAsync(downloadUpdateFileAction).RunAndForget();
        }
    }

    /// <summary>
    /// Does nothing by default; subclasses override it to act on a finished download.
    /// </summary>
    protected virtual Task ProcessDownloadActionAsync(DownloadUpdateFileBase downloadAction, CancellationToken ct = default)
        => Task.CompletedTask;
    
    /// <summary>
    /// Flags the attachment with id updateFileId as having its thumbnail downloaded, in place, in
    /// every update that holds it, and returns just those updates; if two of three updates contain
    /// id 7, two are returned.
    /// </summary>
    protected static ICollection<BaseUpdateListModel.UpdateModel> GetUpdateModelsWithUpdatedAttachmentThumbnailStatus(IEnumerable<BaseUpdateListModel.UpdateModel> updateModels, long updateFileId)
    {
        List<BaseUpdateListModel.UpdateModel> result = [];

        foreach (var updateModel in updateModels)
        {
            var attachment = updateModel.AttachmentModels.FirstOrDefault(it => it.Id == updateFileId);
            if (attachment is null)
                continue;

            attachment.IsThumbnailDownloaded = true;
            result.Add(updateModel);
        }

        return result;
    }

    /// <summary>
    /// Negating the flag always changes its value, so every call raises a notification.
    /// </summary>
    protected void SetNeedsUiRefresh() => RefreshUiToggle = !RefreshUiToggle;

    /// <summary>
    /// Finds the update file with this sync id, with its metadata loaded, and skips files without
    /// metadata; the result is null when none matches.
    /// </summary>
    protected Task<UpdateFile?> GetUpdateFileAsync(long syncId, CancellationToken ct) =>
        DataActionExecutor.Run(
            action: (dc, ct2) =>
                dc.Set<UpdateFile>()
                .Include(it => it.MetaData)
                .FirstOrDefaultAsync(it => it.SyncId == syncId && it.MetaData != null, ct2), 
            ct);

    /// <summary>
    /// Builds one thumbnail download action of type T for each requested update file, created by
    /// reflection with the file manager, sync ids, digest and non-interactive mode.
    /// </summary>
    protected async Task<List<T>> GetDownloadUpdateThumbnailsAsync<T>(long entitySyncId, ICollection<long> entityUpdateFileIds, CancellationToken ct)
        where T : DownloadUpdateFileBase
    {
        return (await DataActionExecutor.Run(
            action: (dc, ct2) =>
            {
                // The inner joins drop files without an update or metadata; the filter keeps only
                // requested ids where both file and update are synchronized and have a sync id.
                return dc.Set<UpdateFile>()
                    .Join(
                        dc.Set<EntityUpdate>(),
                        updateFile => updateFile.UpdateId,
                        entityUpdate => entityUpdate.Id,
                        (updateFile, entityUpdate) => new { UpdateFile = updateFile, Update = entityUpdate })
                    .Join(
                        dc.Set<FileMetaData>(),
                        data => data.UpdateFile.MetaDataId,
                        fileMetaData => fileMetaData.Id,
                        (data, fileMetaData) => new
                        {
                            data.UpdateFile,
                            data.Update,
                            fileMetaData.Digest
                        })
                    .Where(it => entityUpdateFileIds.Contains(it.UpdateFile.Id) &&
                                 it.UpdateFile.SyncStatus == DataSyncStatus.Synchronized &&
                                 it.UpdateFile.SyncId.HasValue &&
                                 it.Update.SyncStatus == DataSyncStatus.Synchronized &&
                                 it.Update.SyncId.HasValue)
                    .Select(it => new
                    {
                        UpdateFileSyncId = it.UpdateFile.SyncId!.Value,
                        EntityUpdateSyncId = it.Update.SyncId!.Value,
                        it.Digest
                    })
                    .ToListAsync(ct2);
            },
            ct)).Select(it => (T)Activator.CreateInstance(typeof(T),FileManager,  entitySyncId, it.EntityUpdateSyncId,
            it.UpdateFileSyncId, it.Digest, FileManagerType.Thumbnail, NetworkActionType.NonInteractive)!).ToList();
    }

    /// <summary>
    /// Cancels and disposes the download token.
    /// </summary>
    protected void CancelAndDisposeDownloadToken()
    {
        // Nothing to do when there is no source or it was already cancelled.
        if (DownloadCancellationTokenSource == null || DownloadCancellationTokenSource.IsCancellationRequested)
            return;

        DownloadCancellationTokenSource?.Cancel();
        DownloadCancellationTokenSource?.Dispose();
        // Cleared so later calls find no source and return early.
        DownloadCancellationTokenSource = null;
    }

    /// <summary>
    /// Handles attachment clicked.
    /// </summary>
    /// <param name="model">The model.</param>
    private void HandleAttachmentClicked(BaseUpdateListModel.AttachmentModel model)
    {
        if (model.FileMetaData.IsImage)
        {
            // Only images form the gallery, newest first by last modified time and then by file
            // name, so the clicked image's position in this list is where the gallery starts.
            var models = GetAttachmentModels().Where(it => it.FileMetaData.IsImage).OrderByDescending(it => it.FileMetaData.LastModified)
                .ThenBy(it => it.FileName)
                .ToList();

            // IndexOf gives -1 when the clicked model is not in the freshly built list.
            int index = models.IndexOf(model);
            entityUpdateFileManager.DisplayImages(models, index).RunAndForget();
        }
        else
        {
            entityUpdateFileManager.DisplayFile(model);
        }
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnThumbnailCreatedComplete(ThumbnailsCreatedEvent @event)
    {
        var fileMetaDataIds = @event.FileMetaDataIds;
        if (GetAttachmentModels().Any(it => fileMetaDataIds.Contains(it.FileMetaData.Id)))
        {
            // Reloads only when at least one created thumbnail belongs to the metadata of a shown
            // attachment.
            DataActionExecutor.Run(RefreshAsync).RunAndForget();
        }
    }
}
