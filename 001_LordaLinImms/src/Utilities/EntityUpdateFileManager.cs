using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Coordinates entity-update file downloads, image pages, and file presentation.
/// </summary>
public sealed class EntityUpdateFileManager : IEntityUpdateFileManager
{
    private readonly IEventBus eventBus;

    private readonly IFilePresenter filePresenter;

    private readonly IFileManager fileManager;

    private readonly INetworkActionExecutor networkActionExecutor;

    private readonly INetworkActionMonitor networkActionMonitor;

    private readonly IViewModelNavigator navigator;

    /// <summary>
    ///     Initializes a new instance of the <see cref="EntityUpdateFileManager" /> class.
    /// </summary>
    /// <param name="filePresenter">Presents downloaded files using platform-specific presentation behavior.</param>
    /// <param name="networkActionExecutor">Executes network actions used for download and upload work.</param>
    /// <param name="fileManager">Manages local file lookup and storage.</param>
    /// <param name="navigator">Controls alerts and progress displays related to file workflows.</param>
    /// <param name="networkActionMonitor">Tracks network action state changes.</param>
    /// <param name="eventBus">Coordinates event publishing across the application.</param>
    public EntityUpdateFileManager(IFilePresenter filePresenter, INetworkActionExecutor networkActionExecutor, IFileManager fileManager, IViewModelNavigator navigator, INetworkActionMonitor networkActionMonitor, IEventBus eventBus)
    {
        this.filePresenter = filePresenter ?? throw new ArgumentNullException(nameof(filePresenter));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    /// <summary>
    ///     Displays a file from the specified attachment model.
    /// </summary>
    /// <param name="model">The attachment model containing file metadata and display information.</param>
    /// <param name="ct">A cancellation token to observe while waiting for the operation to complete.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task DisplayFile(BaseUpdateListModel.AttachmentModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));

        ct.ThrowIfCancellationRequested();

        // An attachment without metadata cannot be sized or located, so it is treated as an
        // invalid state rather than silently ignored.
        var fileMetaData = model.FileMetaData ?? throw new InvalidOperationException(nameof(FileMetaData));
        // The size policy is checked before any branch, so unsupported files are rejected even
        // when they are images or already cached.
        if (await FileSizePolicy.ShowUnsupportedFileSizeMessageIfNeeded(navigator, fileMetaData, ct: ct))
            return;

        // Images go through the photo viewer as a single-item page list instead of the generic
        // file presenter.
        if (fileMetaData.IsImage)
        {
            await DisplayImages(
            [
                model,
            ], ct: ct);
            return;
        }

        // A cached copy is shown directly, skipping both the size prompt and the download.
        if (fileManager.Exists(FileManagerType.File, fileMetaData.Digest))
        {
            await filePresenter.DisplayFile(fileMetaData, model.FileName, ct);
            return;
        }

        // 26214400 bytes is 25 MiB (25 × 1024 × 1024); larger files need the user's confirmation
        // before downloading.
        if (fileMetaData.Size > AppConstants.FileWarningSize && !await FileDownloadManager.ConfirmDownload(navigator, fileMetaData.Size, ct: ct))
            return;

        // A failed or cancelled download returns quietly; any error message was already shown
        // inside DownloadFile.
        if (!await DownloadFile(model, ct: ct))
            return;

        await filePresenter.DisplayFile(fileMetaData, model.FileName, ct);
    }

    /// <summary>
    ///     Displays a collection of image attachments. The image view will be loaded with those models first.
    /// </summary>
    /// <param name="models">The collection of image attachment models to display.</param>
    /// <param name="pageIndex">The index of the image page to display first. Defaults to 0 (the first page).</param>
    /// <param name="ct">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation of displaying the images.</returns>
    public async Task DisplayImages(IList<BaseUpdateListModel.AttachmentModel> models, int pageIndex = 0, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(models, nameof(models));

        // An out-of-range start page is ignored rather than thrown, so an empty list also does
        // nothing.
        if (pageIndex < 0 || pageIndex >= models.Count)
            return;

        var model = models[pageIndex];
        // Only the page being opened can block with a message; other unsupported pages are dropped
        // silently below.
        if (await FileSizePolicy.ShowUnsupportedFileSizeMessageIfNeeded(navigator, model.FileMetaData, ct: ct))
            return;

        var supportedModels = models.Where(it => FileSizePolicy.IsSupportedFile(it.FileMetaData)).ToArray();
        // The start index is recomputed against the filtered list, since dropping unsupported
        // models shifts positions. For example, if page 2 is requested and page 0 is unsupported,
        // the viewer opens at index 1.
        var supportedPageIndex = Array.IndexOf(supportedModels, model);
        if (supportedPageIndex < 0)
            return;

        // Only the first page shown asks for large-download confirmation; other pages are queued
        // without prompting.
        if (!fileManager.Exists(FileManagerType.File, model.FileMetaData.Digest)
            && model.FileMetaData.Size > AppConstants.FileWarningSize
            && !await FileDownloadManager.ConfirmDownload(navigator, model.FileMetaData.Size, ct: ct))
        {
            return;
        }

        // Downloads are queued only for supported pages not yet on disk, and models missing their
        // sync ids are dropped because no action can be built for them.
        var networkActions = supportedModels
            .Where(it => !fileManager.Exists(FileManagerType.File, it.FileMetaData.Digest))
            .Select(it => GetDownloadAction(it, FileManagerType.File))
            .Where(action => action != null)
            .ToArray();

        var displayManager = new PhotoDisplayManager(networkActionExecutor, navigator, networkActionMonitor, eventBus);
        await displayManager.DisplayPhotosAsync(
            [
                .. supportedModels.Select(it => new PhotoModel { Name = it.FileName, Digest = it.FileMetaData.Digest, ContentType = it.FileMetaData.ContentType }),
            ],
            networkActions!,
            pageIndex: supportedPageIndex,
            ct: ct);
    }

    private async Task<bool> DownloadFile(BaseUpdateListModel.AttachmentModel model, FileManagerType fileType = FileManagerType.File, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));
        ct.ThrowIfCancellationRequested();

        var downloadAction = GetDownloadAction(model, fileType);

        if (downloadAction is null)
            return false;

        // Progress and error dialogs appear only for full file downloads; other file types
        // download silently.
        var displayProgress = fileType == FileManagerType.File;
        await using var progressContext = displayProgress ? await navigator.DisplayProgressAsync(ct: ct) : null;
        if (displayProgress)
            progressContext!.Report(AppResources.DownloadingFile);

        try
        {
            // With progress shown, cancellation comes from the progress view's token, so
            // dismissing the dialog stops the download; the caller's token is used only when no
            // dialog exists.
            await networkActionExecutor.Run(downloadAction, displayProgress ? progressContext!.ViewModel.GetCancellationToken() : ct);
            // Success is judged by the file being on disk afterwards, not just by Run returning
            // without an exception.
            return fileManager.Exists(fileType, model.FileMetaData.Digest);
        }
        catch (OperationCanceledException)
        {
            // Cancellation counts as a plain failure and shows no error message.
            return false;
        }
        catch (Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);
            if (displayProgress)
                await ShowFileDownloadErrorAsync();
            return false;
        }
    }

    private DownloadFileNetworkAction? GetDownloadAction(BaseUpdateListModel.AttachmentModel model, FileManagerType fileType)
    {
        // All three sync ids are required to address the server file; if any is missing, no
        // download is possible and null is returned.
        if (model.EntitySyncId is null || model.UpdateSyncId is null || model.UpdateFileSyncId is null)
            return null;

        // Any other entity type throws, so adding a new UpdateEntityType needs a matching case
        // here.
        return model.UpdateEntityType switch
        {
            UpdateEntityType.Device => new DownloadDeviceUpdateFile(fileManager, model.EntitySyncId.Value, model.UpdateSyncId.Value, model.UpdateFileSyncId.Value, model.FileMetaData.Digest, fileType, NetworkActionType.Interactive),
            UpdateEntityType.Case => new DownloadSrUpdateFile(fileManager, model.EntitySyncId.Value, model.UpdateSyncId.Value, model.UpdateFileSyncId.Value, model.FileMetaData.Digest, fileType, NetworkActionType.Interactive),
            UpdateEntityType.WorkTicket => new DownloadWtUpdateFile(fileManager, model.EntitySyncId.Value, model.UpdateSyncId.Value, model.UpdateFileSyncId.Value, model.FileMetaData.Digest, fileType, NetworkActionType.Interactive),
            _ => throw new ArgumentOutOfRangeException(),
        };
    }

    private Task ShowFileDownloadErrorAsync(CancellationToken ct = default)
    {
        return navigator.NavigateMessage(AppResources.FailedToDownloadFile, ct: ct);
    }
}
