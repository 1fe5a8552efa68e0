using Sentry;

using System.Collections.Concurrent;
using System.Net;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Models;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Views;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Reusable helper for displaying photo attachments with download and slideshow support.
/// Can be used in any view model that needs to show photos.
/// Uses file path coordination (DownloadFileNetworkAction) for all downloads.
/// </summary>
public sealed class PhotoDisplayManager
{
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IViewModelNavigator navigator;
    private readonly INetworkActionMonitor networkActionMonitor;
    private readonly IEventBus eventBus;

    /// <summary>
    /// Creates a PhotoDisplayManager that downloads attachments through the network action queue.
    /// </summary>
    public PhotoDisplayManager(INetworkActionExecutor networkActionExecutor, IViewModelNavigator navigator, INetworkActionMonitor networkActionMonitor, IEventBus eventBus)
    {
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    /// <summary>
    /// Displays photos with download functionality.
    /// Downloads the file via DownloadFileNetworkAction.
    /// Supports both viewing and editing modes, with optional slideshow navigation.
    /// For callers that only need the change digest (no background actions).
    /// </summary>
    /// <returns>The digest of the photo replacing the original after editing, or null if unchanged.</returns>
    public async Task<byte[]?> DisplayPhotosAsync(IList<PhotoModel> photoModels, ICollection<DownloadFileNetworkAction> downloadActions, bool isEditable = false, bool isTaskForm = false, int pageIndex = 0, Action<int>? onPageIndexChanged = null, CancellationToken ct = default)
    {
        return (await DisplayPhotosForEditAsync(photoModels, downloadActions, isEditable, isTaskForm, pageIndex, onPageIndexChanged, ct))?.Digest;
    }

    /// <summary>
    /// Like <see cref="DisplayPhotosAsync"/> but returns a <see cref="PhotoEditResult"/> that
    /// carries the edited photo digest together with any actions queued by the edit, so the caller
    /// can wait on those actions instead of polling network status.
    /// </summary>
    /// <returns>The edit result, or null if unchanged.</returns>
    public async Task<PhotoEditResult?> DisplayPhotosForEditAsync(IList<PhotoModel> photoModels, ICollection<DownloadFileNetworkAction> downloadActions, bool isEditable = false, bool isTaskForm = false, int pageIndex = 0, Action<int>? onPageIndexChanged = null, CancellationToken ct = default)
    {
        if (photoModels == null)
        {
            throw new ArgumentNullException(nameof(photoModels));
        }
        if (downloadActions == null)
        {
            throw new ArgumentNullException(nameof(downloadActions));
        }

        ct.ThrowIfCancellationRequested();

        var options = isTaskForm ? new ViewPresenterOptions { Tag = "TaskFormViewModel" } : null;

        // Safety check: if pageIndex is invalid, don't call functions that depend on it
        if (pageIndex < 0 || pageIndex >= photoModels.Count)
        {
            return null;
        }

        // Find and download the file via the unified file download action if we have one
        var digest = photoModels[pageIndex].Digest;
        // Digests are byte arrays, so they are matched by content with SequenceEqual rather than
        // by reference.
        var downloadAction = downloadActions.FirstOrDefault(it => it.Digest.SequenceEqual(digest));
        if (downloadAction != null)
        {
            try
            {
                // The progress view's own cancellation token is passed to the download as an
                // external cancellation source, so closing the progress view stops the download as
                // well as ct.
                await using var pc = await navigator.DisplayProgressAsync(options, ct);
                pc.Report(AppResources.DownloadingImage);

                using var fileDownloadManager = new FileDownloadManager(navigator, networkActionExecutor, networkActionMonitor, eventBus);
                if (!await fileDownloadManager.DownloadFile(downloadAction, ct: ct, attemptCt: pc.ViewModel.GetCancellationToken()))
                {
                    // A cancelled download returns quietly; only a failed one is checked for a
                    // missing file, and any other failure also returns null without a message.
                    if (!fileDownloadManager.FileDownloadCancelled)
                    {
                        // Check if this is a 404 error for device file actions (file was deleted)
                        if (IsDeviceFileNotFound(downloadAction, fileDownloadManager.LastException))
                        {
                            // This message is shown only for device custom field files that
                            // answered 404; other download failures end here without a message.
                            await navigator.NavigateMessage(AppResources.FileNotFoundRefreshEntity, options: options);
                        }
                    }
                    return null;
                }

                // Remove downloaded attachment from downloadActions so it's not re-downloaded below
                downloadActions = downloadActions
                    .Where(it => !it.Digest.SequenceEqual(digest))
                    .ToHashSet();
            }
            catch (OperationCanceledException)
            {
                // Cancellation, whether from ct or from the progress view, returns null without
                // showing an error.
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure is logged as ignored and reported to the user as a failed
                // image download, and the slideshow is not opened.
                ExceptionHandler.OnIgnoredException(ex);
                await ShowErrorAsync();
                return null;
            }
        }

        // When no download action matches the selected digest, the photo is shown straight away
        // without a progress view.
        return await DoDisplayPhotosAsync(photoModels, downloadActions, isEditable, isTaskForm, pageIndex, onPageIndexChanged, ct);
    }

    /// <summary>
    /// Shows the slideshow, then opens the editor for the photo the slideshow returned. Returns the
    /// edit result only when the editor produced a digest that differs from the one it was given.
    /// </summary>
    private async Task<PhotoEditResult?> DoDisplayPhotosAsync(ICollection<PhotoModel> photoModels, ICollection<DownloadFileNetworkAction> downloadActions, bool isEditable, bool isTaskForm, int pageIndex, Action<int>? onPageIndexChanged = null, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // pageIndex has already been checked by the caller; this check also covers an empty list,
        // where the slideshow is never opened.
        if (!photoModels.Any() || pageIndex >= photoModels.Count)
        {
            return null;
        }

        var options = ViewPresenterOptionsProvider.GetOptions(isTaskForm ? "TaskFormViewModel" : "UpdateFormViewModel");

        try
        {
            // Navigate to PhotoViewModel with the photos
            var photoViewModel = await navigator.Navigate<PhotoViewModel, PhotoViewModel.Parameter>(
                new PhotoViewModel.Parameter
                {
                    AttachmentModels = photoModels,
                    DownloadActions = downloadActions,
                    PageIndex = pageIndex,
                    OnPageIndexChanged = onPageIndexChanged,
                    IsEditable = isEditable,
                    BackStack = navigator.GetBackStack()
                },
                options: options,
                ct: ct);

            if (photoViewModel == null)
                return null;

            var resultPhotoModel = await photoViewModel.Result;

            // Close PhotoViewModel after task completes
            await navigator.Close(photoViewModel, ct: ct);
            if (resultPhotoModel == null)
            {
                return null;
            }

            // Navigate to PhotoEditViewModel to edit the selected photo
            var editViewModel = await navigator.Navigate<PhotoEditViewModel, PhotoEditViewModel.Parameter>(
                new PhotoEditViewModel.Parameter
                {
                    Digest = resultPhotoModel.Digest,
                    Name = resultPhotoModel.Name,
                    ContentType = resultPhotoModel.ContentType,
                    BackStack = navigator.GetBackStack()
                },
                options: options,
                ct: ct);

            if (editViewModel == null)
                return null;

            var editResult = await editViewModel.EditResult;
            // An edit that saves the same bytes gives the same digest and counts as unchanged, so
            // it returns null.
            return editResult?.Digest != null && !editResult.Digest.SequenceEqual(resultPhotoModel.Digest)
                ? editResult
                : null;
        }
        catch (System.NullReferenceException ex)
        {
            CrashHelper.TrackError(ex, null, null, true);
            return null;
        }
    }

    private Task ShowErrorAsync(CancellationToken ct = default)
    {
        return navigator.NavigateMessage(AppResources.FailedToDownloadImage, ct: ct);
    }

    /// <summary>
    /// Checks if the exception is a 404 HTTP error for a device file download action.
    /// </summary>
    private static bool IsDeviceFileNotFound(DownloadFileNetworkAction action, Exception? exception)
    {
        if (action is not (DownloadDeviceCustomFieldFile or DownloadDeviceTypeAttributeCustomFieldFile))
        {
            return false;
        }

        if (exception is HttpStatusCodeException httpException)
        {
            return httpException.StatusCode == HttpStatusCode.NotFound;
        }

        return false;
    }
}
