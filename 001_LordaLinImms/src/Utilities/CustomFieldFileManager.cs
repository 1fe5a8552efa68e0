/*
 * Handles the files attached to custom field values: it shows them, downloads them, builds
 * thumbnails, renames, deletes and replaces them after an edit. The public DisplayFile first
 * checks the size policy. It then sends an image to a photo viewer that covers every current
 * supported image of the field, and sends any other file through DoDisplayFile. DoDisplayFile
 * downloads the file if it is missing, then shows a PDF in the in-app viewer and other types
 * through the file presenter. When a viewer returns an edit result, ReplaceFile flags the old
 * value deleted and inserts a new value at the same position. Files are keyed by digest in the
 * file manager, so existence checks and downloads both use DisplayFileData.Digest.
 */
using System.Buffers;
using System.Collections.Immutable;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Graphics;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Utilities;

public sealed class CustomFieldFileManager : ICustomFieldFileManager
{
    /// <summary>
    /// Size in bytes above which a file not yet stored locally needs the user's confirmation before
    /// download (a strict greater-than). DisplayPdfAsync also uses it with a strict less-than, so a
    /// PDF exactly this size goes to the open/save prompt even though it would not need download
    /// confirmation.
    /// </summary>
    private const long DownloadConfirmationThreshold = 26214400L;

    private readonly ILogger logger = Logging.GetLogger<CustomFieldFileManager>();

    private readonly INetworkActionExecutor networkActionExecutor;

    private readonly INetworkActionMonitor networkActionMonitor;

    private readonly IFilePresenter filePresenter;

    private readonly IThumbnailManager thumbnailManager;
    /// <summary>
    /// Used to mark replaced or removed file digests for deletion, and to read and store the
    /// preference for hiding the large-PDF prompt.
    /// </summary>
    private readonly IHasUserSession hasUserSession;
    public IFileManager FileManager { get; }

    public IViewModelNavigator Navigator { get; }

    public IMessagePresenter MessagePresenter { get; }

    public IEventBus EventBus { get; }
    public IMimeTypeProvider MimeTypeProvider { get; }

    /// <summary>
    /// Any null dependency throws ArgumentNullException here, so the other members use them without
    /// further checks.
    /// </summary>
    public CustomFieldFileManager(
        INetworkActionExecutor networkActionExecutor,
        INetworkActionMonitor networkActionMonitor,
        IFilePresenter filePresenter,
        IFileManager fileManager,
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        IMessagePresenter messagePresenter,
        IThumbnailManager thumbnailManager,
        IMimeTypeProvider mimeTypeProvider
    )
    {
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
        this.filePresenter = filePresenter ?? throw new ArgumentNullException(nameof(filePresenter));
        this.FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.MessagePresenter = messagePresenter ??
                                throw new ArgumentNullException(nameof(messagePresenter));
        this.thumbnailManager = thumbnailManager ?? throw new ArgumentNullException(nameof(thumbnailManager));
        this.EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.MimeTypeProvider = mimeTypeProvider ?? throw new ArgumentNullException(nameof(mimeTypeProvider));
    }

    /// <summary>
    /// For an image, opens a viewer that can page through all current, supported images of the
    /// field, starting at the tapped one. If the user saved an edit, it replaces the file of the
    /// page showing when the viewer closed and then invokes saveAction. Every early exit returns
    /// without an error.
    /// </summary>
    public async Task DisplayFile(CustomField customField, CustomFieldValue customFieldValue, EntityDetailsModel entityDetails, bool isReadOnly = true, Action? saveAction = null, Rect sourceBounds = default, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(customField);
        ArgumentNullException.ThrowIfNull(customFieldValue);

        var fileData = customFieldValue.DisplayFileData;
        if (fileData == null)
        {
            // A missing DisplayFileData is logged and reported to crash tracking rather than
            // thrown, so the caller simply sees nothing open.
            logger.LogInformation("CustomFieldValue does not have FileData.");
            CrashHelper.TrackError(new CustomFieldValueFileDataNullException($"FileData is null for {customField.AttributeName}, File Name: {customFieldValue.FileName}"));
            return;
        }

        // Form fields get the TaskFormViewModel tag so that messages show in the task form's
        // presentation context; other fields use default options.
        var options = ViewPresenterOptionsProvider.GetOptions(
            customField.Type == CustomFieldType.Form ? nameof(TaskFormViewModel) : null);
        if (await FileSizePolicy.ShowUnsupportedFileSizeMessageIfNeeded(Navigator, fileData, options, ct))
        {
            return;
        }

        if (!fileData.IsImage)
        {
            // The literal arguments make non-image files read-only on this path and pass no save
            // callback, whatever isReadOnly and saveAction were.
            await DoDisplayFile(
                customField,
                customFieldValue,
                entityDetails,
                true,
                null,
                sourceBounds,
                ct);
            return;
        }

        // The gallery keeps the order of customField.Values and holds only values with a current
        // value, image data and a supported size, so page numbers are positions in this array.
        var allFiles = customField.Values
            .Where(cfv => cfv.HasCurrentValue() && cfv.DisplayFileData is { IsImage: true } fileMetaData && FileSizePolicy.IsSupportedFile(fileMetaData))
            .ToArray();

        if (allFiles.Length == 0)
        {
            return;
        }

        // If the tapped value was filtered out, for example because it has no current value, the
        // index is negative and the method returns without showing anything.
        var currentFileIndex = allFiles.IndexOf(customFieldValue);

        if (currentFileIndex is < 0 || currentFileIndex >= allFiles.Length)
        {
            logger.LogInformation("Current file index is out of bounds");
            return;
        }

        // The callback overwrites currentFileIndex on every page change, so the edit result is
        // applied to the image being viewed, not the one first tapped. Example: tapped at 0,
        // swiped to 2, edited, so allFiles[2] is replaced. Because allFiles is already filtered by
        // IsSupportedFile, the second filter in DisplayImagesAsync keeps every element, and the
        // reported page numbers match allFiles.
        var editResult = await DisplayImagesAsync(
            allFiles,
            entityDetails,
            isReadOnly || customField.IsReadOnly,
            customField.Type == CustomFieldType.Form,
            currentFileIndex,
            index => currentFileIndex = index,
            ct);

        if (editResult == null)
        {
            return;
        }

        // Checked again because the index now comes from the viewer's callback and not from
        // IndexOf.
        if (currentFileIndex is < 0 || currentFileIndex >= allFiles.Length)
        {
            logger.LogInformation("Current file index is out of bounds");
            return;
        }

        var updateField = allFiles[currentFileIndex];

        // ReplaceFile needs the display data of the value being replaced; returning here leaves
        // the field unchanged.
        if (updateField.DisplayFileData == null)
        {
            return;
        }

        if (!await ReplaceFile(
                customField,
                updateField,
                editResult,
                customField.Type == CustomFieldType.Form,
                ct))
        {
            return;
        }

        // The save callback runs only after the replacement passed the size check and was
        // inserted.
        saveAction?.Invoke();
    }


    /// <summary>
    /// Downloads the value's file into the file manager under its digest. It returns true only when
    /// the download reported success and the file now exists. For FileManagerType.File it shows a
    /// cancellable progress view and error messages. For other types it downloads without progress,
    /// and the only message it shows is the device not-found one.
    /// </summary>
    public async Task<bool> DownloadFile(
        CustomFieldValue customFieldValue,
        EntityDetailsModel entityDetails,
        FileManagerType fileType = FileManagerType.File,
        bool isTaskForm = false,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(customFieldValue);
        // A null entityDetails returns false instead of throwing, unlike the null check on
        // customFieldValue above.
        if (entityDetails == null)
        {
            // This should never happen.
            return false;
        }

        ct.ThrowIfCancellationRequested();

        var fileMetaData = customFieldValue.DisplayFileData;

        if (fileMetaData == null)
        {
            return false;
        }

        if (await FileSizePolicy.ShowUnsupportedFileSizeMessageIfNeeded(
                Navigator,
                fileMetaData,
                ViewPresenterOptionsProvider.GetOptions(isTaskForm ? nameof(TaskFormViewModel) : null),
                ct))
        {
            return false;
        }

        // Null when the value has no digest or fits neither download route in GetDownloadAction;
        // nothing is fetched then.
        DownloadFileNetworkAction? downloadAction = GetDownloadAction(customFieldValue, entityDetails, fileType);

        if (downloadAction == null)
        {
            return false;
        }

        if (fileType == FileManagerType.File)
        {
            var options = isTaskForm ? new ViewPresenterOptions { Tag = nameof(TaskFormViewModel) } : null;
            // The await using scope is this if-block, so the progress view stays up until any
            // error message below has been awaited.
            await using var pc = await Navigator.DisplayProgressAsync(options, ct);

            pc.Report(AppResources.DownloadingFile);

            bool isDownloaded;
            bool isCancelled;
            Exception? downloadException;
            using (var fileDownloadManager = new FileDownloadManager(Navigator, networkActionExecutor,
                       networkActionMonitor, EventBus))
            {
                // The caller's token and the progress view's token are both passed, so either the
                // caller or the user's cancel in the progress view stops the download.
                isDownloaded = await fileDownloadManager.DownloadFile(
                    downloadAction,
                    downloadMessage: null,
                    ct,
                    pc.ViewModel.GetCancellationToken());
                // Read before the using block disposes the download manager.
                isCancelled = fileDownloadManager.FileDownloadCancelled;
                downloadException = fileDownloadManager.LastException;
            }

            // A download that reported success but left no file under the digest counts as a
            // failure.
            if (isDownloaded && FileManager.Exists(fileType, downloadAction.Digest))
            {
                return true;
            }

            // A cancel by the user shows no message. A 404 for a device entity asks the user to
            // refresh the entity; any other failure shows the generic download error.
            if (!isCancelled)
            {
                if (IsNotFound(downloadException) &&
                    entityDetails.CustomFieldEntityType == CustomFieldEntityType.Device)
                {

                    await Navigator.NavigateMessage(AppResources.FileNotFoundRefreshEntity, options: options,
                        ct: ct);
                    return false;
                }

                await ShowFileDownloadErrorAsync(options, ct);
            }

            return false;
        }

        // Non-File types skip the progress view and the generic error message.
        bool isDownloadedResult;
        using (var fileDownloadManager = new FileDownloadManager(Navigator, networkActionExecutor,
                   networkActionMonitor, EventBus))
        {
            isDownloadedResult = await fileDownloadManager.DownloadFile(downloadAction, ct: ct);
            if (!isDownloadedResult &&
                IsNotFound(fileDownloadManager.LastException) &&
                entityDetails.CustomFieldEntityType == CustomFieldEntityType.Device)
            {
                await Navigator.NavigateMessage(AppResources.FileNotFoundRefreshEntity,
                    options: isTaskForm ? new ViewPresenterOptions { Tag = nameof(TaskFormViewModel) } : null,
                    ct: ct);
                return false;
            }
        }

        return isDownloadedResult && FileManager.Exists(fileType, downloadAction.Digest);
    }

    /// <summary>
    /// Wraps a single item in a one-element collection; the null check throws synchronously rather
    /// than through the returned task.
    /// </summary>
    public Task CreateThumbnail(FileMetaData fileMetaData, CancellationToken ct = default)
    {
        if (fileMetaData == null)
        {
            throw new ArgumentNullException(nameof(fileMetaData));
        }

        return thumbnailManager.CreateThumbnailsAsync([fileMetaData], ct);
    }

    public Task CreateThumbnails(ICollection<FileMetaData> fileMetadata, CancellationToken ct = default)
    {
        if (fileMetadata == null)
        {
            throw new ArgumentNullException(nameof(fileMetadata));
        }

        return thumbnailManager.CreateThumbnailsAsync(fileMetadata, ct);
    }

    /// <summary>
    /// A value that is not new is kept in the list but flagged deleted, and its file moves to
    /// OldFileData. A new value is removed outright, and its digest is marked for deletion in the
    /// user session.
    /// </summary>
    public void DeleteFile(CustomField customField, CustomFieldValue customFieldValue)
    {
        if (!customFieldValue.IsNew)
        {
            customFieldValue.IsDeleted = true;
            customFieldValue.OldFileData = customFieldValue.FileData;
            customFieldValue.FileData = null;
        }
        else
        {
            customField.Values.Remove(customFieldValue);
            hasUserSession.MarkFileDigestForDeletion(customFieldValue.FileData?.Digest);

            // If removing the new value leaves no non-deleted value with data, the field's
            // DefaultValue, when set, is added back so the field still shows something.
            if (!customField.Values.Any(it => !it.IsDeleted && it.HasValue()) && customField.DefaultValue != null)
            {
                customField.Values.Add(customField.DefaultValue);
            }
        }
    }

    /// <summary>
    /// Opens the rename dialog preset with the current name. A null view model or a null or
    /// whitespace result leaves the name unchanged. Outside task forms the options use the
    /// "UpdateFormViewModel" tag instead of the default options used elsewhere.
    /// </summary>
    public async Task RenameFile(CustomFieldValue customFieldValue, bool isTaskForm = false, CancellationToken ct = default)
    {
        var parameter = new FileRenameViewModel.Parameter
        {
            FileName = customFieldValue.FileName,
            BackStack = Navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
        };

        var options = ViewPresenterOptionsProvider.GetOptions(isTaskForm ? nameof(TaskFormViewModel) : "UpdateFormViewModel");

        var renameFileVm = await Navigator.Navigate<FileRenameViewModel, FileRenameViewModel.Parameter>(
            parameter,
            options,
            ct);

        if (renameFileVm == null)
        {
            return;
        }

        var fileName = await renameFileVm.Result;

        if (string.IsNullOrWhiteSpace(fileName))
        {
            return;
        }

        // Both FileName and the underlying FileData.OriginalName are updated so the new name is
        // kept by the file data too.
        customFieldValue.FileName = fileName;
        if (customFieldValue.FileData != null)
        {
            customFieldValue.FileData.OriginalName = fileName;
        }
    }

    /// <summary>
    /// Editing is allowed only when neither the caller nor the field is read-only. An edit result
    /// replaces the value's file, and saveAction runs only after a successful replacement.
    /// </summary>
    private async Task DoDisplayFile(
        CustomField customField,
        CustomFieldValue customFieldValue,
        EntityDetailsModel entityDetails,
        bool isReadOnly = true,
        Action? saveAction = null,
        Rect sourceBounds = default,
        CancellationToken ct = default)
    {
        var editResult = await DisplayFile(
            customFieldValue,
            entityDetails,
            !isReadOnly && !customField.IsReadOnly,
            customField.Type == CustomFieldType.Form,
            sourceBounds,
            ct);


        // ReplaceFile needs DisplayFileData; without it, or without an edit, the field stays
        // unchanged.
        if (editResult == null || customFieldValue.DisplayFileData == null)
        {
            return;
        }

        if (!await ReplaceFile(
                customField,
                customFieldValue,
                editResult,
                customField.Type == CustomFieldType.Form,
                ct))
        {
            return;
        }

        saveAction?.Invoke();
    }


    /// <summary>
    /// Images open in a one-page photo viewer. A PDF is downloaded if needed and shown in the PDF
    /// viewer, whose new digest is wrapped as an edit result. Any other file is downloaded if
    /// needed and handed to the file presenter, and null is returned because such files cannot be
    /// edited here.
    /// </summary>
    private async Task<PhotoEditResult?> DisplayFile(
        CustomFieldValue customFieldValue,
        EntityDetailsModel entityDetails,
        bool isEditable = false,
        bool isTaskForm = false,
        Rect sourceBounds = default,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(customFieldValue);

        ct.ThrowIfCancellationRequested();

        var fileMetaData = customFieldValue.DisplayFileData;

        if (fileMetaData == null)
        {
            return null;
        }

        if (fileMetaData.IsImage)
        {
            return await DisplayImagesAsync(
                [customFieldValue],
                entityDetails,
                isEditable,
                isTaskForm,
                ct: ct);
        }

        if (fileMetaData.IsPdf)
        {
            var result = await DownloadFileIfNotAvailableAsync(customFieldValue, entityDetails, isTaskForm, fileMetaData, ct)
                ? await DisplayPdfAsync(fileMetaData, isEditable, isTaskForm, sourceBounds, ct)
                : null;

            // The PDF result is marked ExistedBeforeSave, and ReplaceFile passes that flag to
            // DeleteRejectedFileIfCreated if the new file turns out too large.
            return result is null
                ? null
                : new PhotoEditResult(result, ExistedBeforeSave: true);
        }

        if (await DownloadFileIfNotAvailableAsync(customFieldValue, entityDetails, isTaskForm, fileMetaData, ct))
        {
            await filePresenter.DisplayFile(fileMetaData, customFieldValue.FileName, ct);
        }

        return null;
    }

    /// <summary>
    /// Returns null without showing anything when the list is empty, pageIndex is out of range, the
    /// page has no data or its size is unsupported. The viewer receives only supported values, and
    /// pageIndex is remapped into that filtered list. Without entity details no download actions
    /// are built, so only images already stored locally can load.
    /// </summary>
    private async Task<PhotoEditResult?> DisplayImagesAsync(
        IList<CustomFieldValue> fileFieldValues,
        EntityDetailsModel? entityDetailsModel,
        bool isReadOnly,
        bool isTaskForm = false,
        int pageIndex = 0,
        Action<int>? onPageIndexChanged = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(fileFieldValues);

        if (fileFieldValues.Count == 0)
        {
            return null;
        }

        if (pageIndex < 0 || pageIndex >= fileFieldValues.Count)
        {
            return null;
        }

        var value = fileFieldValues[pageIndex];
        var valueFileData = value.DisplayFileData;
        if (valueFileData == null)
        {
            return null;
        }

        if (await FileSizePolicy.ShowUnsupportedFileSizeMessageIfNeeded(
                Navigator,
                valueFileData,
                ViewPresenterOptionsProvider.GetOptions(isTaskForm ? nameof(TaskFormViewModel) : null),
                ct))
        {
            return null;
        }

        var supportedFileFieldValues = fileFieldValues
            .Where(it => it.DisplayFileData != null && FileSizePolicy.IsSupportedFile(it.DisplayFileData))
            .ToArray();
        // Example: values [A unsupported, B, C] with pageIndex 2 gives value C,
        // supportedFileFieldValues [B, C] and supportedPageIndex 1.
        var supportedPageIndex = supportedFileFieldValues.IndexOf(value);
        if (supportedPageIndex < 0)
        {
            return null;
        }

        // Only the starting image is checked for the large-download confirmation; pages the user
        // swipes to later are not confirmed here.
        if (!FileManager.Exists(FileManagerType.File, valueFileData.Digest) &&
            valueFileData.Size > DownloadConfirmationThreshold)
        {
            var options = isTaskForm ? new ViewPresenterOptions { Tag = nameof(TaskFormViewModel) } : null;
            if (!await FileDownloadManager.ConfirmDownload(
                    Navigator,
                    valueFileData.Size,
                    options,
                    ct))
            {
                return null;
            }
        }

        // Actions are built only for supported values not yet stored locally; values with no
        // download route yield null, and OfType drops them.
        ArraySegment<DownloadFileNetworkAction> downloadActions = entityDetailsModel == null
            ? ArraySegment<DownloadFileNetworkAction>.Empty
            : supportedFileFieldValues
                .Where(it => !FileManager.Exists(FileManagerType.File, it.DisplayFileData!.Digest))
                .Select(it => GetDownloadAction(
                    it,
                    entityDetailsModel,
                    FileManagerType.File))
                .OfType<DownloadFileNetworkAction>()
                .ToArray();

        var photoDisplayManager = new PhotoDisplayManager(
            networkActionExecutor,
            Navigator,
            networkActionMonitor,
            EventBus);

        // Each page is named by the value's FileName, or the file's OriginalName when that is
        // null, and is marked as a signature when the attribute's datatype is Signature. The page
        // index and callback refer to positions in supportedFileFieldValues.
        return await photoDisplayManager.DisplayPhotosForEditAsync(
            [.. supportedFileFieldValues.Select(it =>
            {
                var file = it.DisplayFileData!;
                return new PhotoModel
                {
                    Name = it.FileName ?? file.OriginalName,
                    Digest = file.Digest,
                    ContentType = file.ContentType,
                    IsSignature = it.Attribute?.Datatype == EavDatatype.Signature
                    
                };
            })],
            downloadActions,
            !isReadOnly,
            isTaskForm,
            supportedPageIndex,
            onPageIndexChanged,
            ct);
    }
    
    /// <summary>
    /// Returns true at once when the digest is already stored. Otherwise it applies the size
    /// policy, asks for confirmation above the threshold and then downloads through DownloadFile,
    /// returning whether the file is now present.
    /// </summary>
    private async Task<bool> DownloadFileIfNotAvailableAsync(CustomFieldValue customFieldValue, EntityDetailsModel entityDetails, bool isTaskForm, FileMetaData fileMetaData, CancellationToken ct)
    {
        if (FileManager.Exists(FileManagerType.File, fileMetaData.Digest))
        {
            return true;
        }

        if (await FileSizePolicy.ShowUnsupportedFileSizeMessageIfNeeded(
                Navigator,
                fileMetaData,
                ViewPresenterOptionsProvider.GetOptions(isTaskForm ? nameof(TaskFormViewModel) : null),
                ct))
        {
            return false;
        }

        if (fileMetaData.Size > DownloadConfirmationThreshold)
        {
            var options = isTaskForm ? new ViewPresenterOptions { Tag = nameof(TaskFormViewModel) } : null;
            if (!await FileDownloadManager.ConfirmDownload(
                    Navigator,
                    fileMetaData.Size,
                    options,
                    ct))
            {
                return false;
            }
        }

        return await DownloadFile(customFieldValue, entityDetails, FileManagerType.File, isTaskForm, ct);
    }

    /// <summary>
    /// Below the threshold a PDF opens directly, unless the scanner finds complexity markers, in
    /// which case a warning prompt comes first. From the threshold up, an open/save prompt is
    /// shown, with its message hidden if the user chose not to see it again. The result is a new
    /// digest from the viewer, or null.
    /// </summary>
    private async Task<byte[]?> DisplayPdfAsync(FileMetaData file, bool isEditable, bool isTaskForm, Rect sourceBounds, CancellationToken ct)
    {
        if (file.Size < DownloadConfirmationThreshold)
        {
            if (PdfFileComplexityScanner.HasComplexityMarkers(FileManager, file))
            {
                return await DisplayComplexPdfWarningAsync(file, isEditable, isTaskForm, sourceBounds, ct);
            }

            return await DoDisplayPdfAsync(file, isEditable, isTaskForm, ct);
        }

        var messageViewModel = await Navigator.Navigate<OpenPdfFileMessageViewModel, OpenPdfFileMessageViewModel.
            Parameter>(new OpenPdfFileMessageViewModel.Parameter
        {
            ShowMessage = !hasUserSession.ShouldHideOpenPdfFileConfirmation(),
            FileMetaData = file,
            AllowOpenInZenviVan = FileSizePolicy.IsSupportedSize(file.Size)
        }, ViewPresenterOptionsProvider.GetOptions(), ct);

        if (messageViewModel == null)
        {
            return null;
        }

        var result = await messageViewModel.Result;

        if (result == null)
        {
            return null;
        }

        // Save shares the file through the system share sheet. SaveDoNotShow also stores the
        // preference, so later prompts get ShowMessage false. Any other option throws.
        switch (result.Value)
        {
            case OpenPdfFileOptions.Open:
                // Even when the user chooses Open, a file over the supported size is not opened
                // and nothing is returned. The prompt already hides that option through
                // AllowOpenInZenviVan.
                return FileSizePolicy.IsSupportedSize(file.Size)
                    ? await DoDisplayPdfAsync(file, isEditable, isTaskForm, ct, closeOnAppBackground: true)
                    : null;
            case OpenPdfFileOptions.Save:
                await SharePdfAsync(file, sourceBounds);
                break;
            case OpenPdfFileOptions.SaveDoNotShow:
                hasUserSession.SetHideOpenPdfFileConfirmation(true);
                await SharePdfAsync(file, sourceBounds);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(result), result, null);
        }

        return null;
    }

    /// <summary>
    /// Always shows the complexity message, with no do-not-show-again choice. A dismissed prompt or
    /// SaveDoNotShow returns null without sharing; Open opens the viewer set to close when the app
    /// goes to the background.
    /// </summary>
    private async Task<byte[]?> DisplayComplexPdfWarningAsync(FileMetaData file, bool isEditable, bool isTaskForm, Rect sourceBounds, CancellationToken ct)
    {
        var messageViewModel = await Navigator.Navigate<OpenPdfFileMessageViewModel, OpenPdfFileMessageViewModel.
            Parameter>(new OpenPdfFileMessageViewModel.Parameter
        {
            ShowMessage = true,
            FileMetaData = file,
            MessageText = AppResources.ViewingComplexPdfFiles,
            AllowDoNotShowAgain = false
        }, ViewPresenterOptionsProvider.GetOptions(), ct);

        if (messageViewModel == null)
        {
            return null;
        }

        var result = await messageViewModel.Result;

        switch (result)
        {
            case null:
            case OpenPdfFileOptions.SaveDoNotShow:
                return null;
            case OpenPdfFileOptions.Open:
                return await DoDisplayPdfAsync(file, isEditable, isTaskForm, ct, true);
            case OpenPdfFileOptions.Save:
                await SharePdfAsync(file, sourceBounds);
                return null;
            default:
                throw new ArgumentOutOfRangeException(nameof(result), result, null);
        }
    }

    /// <summary>
    /// Local save in the viewer is allowed only when editable. A returned digest counts as an edit
    /// only if it is non-null and differs from the original. Example: a viewer that returns the
    /// same digest bytes yields null, so nothing is replaced.
    /// </summary>
    private async Task<byte[]?> DoDisplayPdfAsync(FileMetaData file, bool isEditable, bool isTaskForm, CancellationToken ct, bool closeOnAppBackground = false)
    {
        var result = await Navigator.Navigate<PdfDisplayViewModel, PdfDisplayViewModel.Parameter>(
            new PdfDisplayViewModel.Parameter
            {
                Name = file.OriginalName,
                Digest = file.Digest,
                ShouldAllowLocalSave = isEditable,
                CloseOnAppBackground = closeOnAppBackground,
                BackStack = Navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
            }, ViewPresenterOptionsProvider.GetOptions(isTaskForm ? nameof(TaskFormViewModel) : null),
            ct);

        if (result == null)
        {
            return null;
        }

        var enriched = await result.Result;
        return enriched != null && !enriched.SequenceEqual(file.Digest) ? enriched : null;
    }

    private async Task SharePdfAsync(FileMetaData file, Rect sourceBounds)
    {
        // Shares a copy under the original name rather than the stored file itself; if no copy
        // path comes back, nothing is shared.
        var filePath = filePresenter.GetFileCopy(file.Digest, file.OriginalName);
        if (filePath == null)
        {
            return;
        }

        var share = App.Essentials.Get<IShare>();
        await share.RequestAsync(new ShareFileRequest
        {
            Title = AppResources.SharePdf,
            File = new ShareFile(filePath),
            PresentationSourceBounds = sourceBounds
        });

        // On android, the file will be removed by the share request. For other platforms we don't know, so we 
        // need to remove the file ourselves.
        if (!AppDeviceIdiom.IsAndroid)
        {
            File.Delete(filePath);
        }
    }

    /// <summary>
    /// There are two routes. A value with its own SyncId, on an entity with a sync id, downloads
    /// through the entity's custom field endpoint. A default file with an association sync id
    /// downloads through the type or category attribute endpoint. Anything else, such as a new
    /// value without SyncId that is not a default file, returns null and cannot be downloaded.
    /// </summary>
    private DownloadFileNetworkAction? GetDownloadAction(CustomFieldValue customFieldValue, EntityDetailsModel entityDetails, FileManagerType fileType)
    {
        if (customFieldValue.DisplayFileData?.Digest is not
            { } digest)
        {
            return null;
        }

        if (customFieldValue.SyncId != null && entityDetails.CustomFieldEntitySyncId != null)
        {
            return GetEntityCustomFieldFileDownloadAction(customFieldValue, entityDetails, fileType, digest);
        }

        if (customFieldValue.IsDefaultFile)
        {
            if (customFieldValue.EavAssociationSyncId != null)
            {
                return GetEntityAssociationCustomFieldFileDownloadAction(customFieldValue,
                    entityDetails,
                    fileType,
                    digest);
            }
        }

        return null;
    }

    private DownloadFileNetworkAction? GetEntityCustomFieldFileDownloadAction(
        CustomFieldValue customFieldValue,
        EntityDetailsModel entityDetails,
        FileManagerType fileType,
        byte[] digest)
    {
        // Checked again because both sync ids are read through .Value below.
        if (customFieldValue.SyncId == null || entityDetails.CustomFieldEntitySyncId == null)
        {
            return null;
        }

        // Each entity type maps to its own download action. NoCustomFields throws
        // InvalidOperationException and unknown values throw ArgumentOutOfRangeException, so those
        // reach the callers as exceptions rather than null.
        return entityDetails.CustomFieldEntityType switch
        {
            CustomFieldEntityType.Asset =>
                new DownloadAssetCustomFieldFile(
                    FileManager,
                    entityDetails.CustomFieldEntitySyncId.Value,
                    customFieldValue.SyncId.Value,
                    digest,
                    fileType),
            CustomFieldEntityType.Device =>
                new DownloadDeviceCustomFieldFile(
                    FileManager,
                    entityDetails.CustomFieldEntitySyncId.Value,
                    customFieldValue.SyncId.Value,
                    digest,
                    fileType),
            CustomFieldEntityType.Sr =>
                new DownloadSrCustomFieldFile(
                    FileManager,
                    entityDetails.CustomFieldEntitySyncId.Value,
                    customFieldValue.SyncId.Value,
                    digest,
                    fileType),
            CustomFieldEntityType.Location =>
                new DownloadLocationCustomFieldFile(
                    FileManager,
                    entityDetails.CustomFieldEntitySyncId.Value,
                    customFieldValue.SyncId.Value,
                    digest,
                    fileType),
            CustomFieldEntityType.WorkFormData =>
                new DownloadWorkFormDataCustomFieldFile(
                    FileManager,
                    entityDetails.CustomFieldEntitySyncId.Value,
                    customFieldValue.SyncId.Value,
                    digest,
                    fileType),
            CustomFieldEntityType.NoCustomFields => throw new InvalidOperationException("NoCustomFields"),
            _ => throw new ArgumentOutOfRangeException(nameof(CustomFieldEntityType))
        };
    }

    private DownloadFileNetworkAction? GetEntityAssociationCustomFieldFileDownloadAction(
        CustomFieldValue customFieldValue,
        EntityDetailsModel entityDetails,
        FileManagerType fileType,
        byte[] digest)
    {
        if (customFieldValue.EavAssociationSyncId == null)
        {
            return null;
        }

        // Same mapping as the entity route, but keyed only by the association sync id; the
        // entity's sync id is not used.
        DownloadFileNetworkAction? action = entityDetails.CustomFieldEntityType switch
        {
            CustomFieldEntityType.Asset =>
                new DownloadAssetTypeAttributeCustomFieldFile(
                    FileManager,
                    customFieldValue.EavAssociationSyncId.Value,
                    digest,
                    fileType),
            CustomFieldEntityType.Device =>
                new DownloadDeviceTypeAttributeCustomFieldFile(
                    FileManager,
                    customFieldValue.EavAssociationSyncId.Value,
                    digest,
                    fileType),
            CustomFieldEntityType.Sr =>
                new DownloadSrCategoryAttributeCustomFieldFile(
                    FileManager,
                    customFieldValue.EavAssociationSyncId.Value,
                    digest,
                    fileType),
            CustomFieldEntityType.Location =>
                new DownloadLocationTypeAttributeCustomFieldFile(
                    FileManager,
                    customFieldValue.EavAssociationSyncId.Value,
                    digest,
                    fileType),
            CustomFieldEntityType.WorkFormData =>
                new DownloadWorkFormAttributeCustomFieldFile(
                    FileManager,
                    customFieldValue.EavAssociationSyncId.Value,
                    digest,
                    fileType),
            CustomFieldEntityType.NoCustomFields => throw new InvalidOperationException("NoCustomFields"),
            _ => throw new ArgumentOutOfRangeException(nameof(CustomFieldEntityType))
        };

        return action;
    }

    private Task ShowFileDownloadErrorAsync(IViewPresenterOptions? options, CancellationToken ct = default)
    {
        return Navigator.NavigateMessage(AppResources.FailedToDownloadFile, options: options, ct: ct);
    }

    /// <summary>
    /// True only for an HttpStatusCodeException whose StatusCode is set and equals 404; null and
    /// any other exception give false.
    /// </summary>
    private static bool IsNotFound(Exception? exception)
    {
        return exception is HttpStatusCodeException { StatusCode: { } statusCode } &&
               statusCode == System.Net.HttpStatusCode.NotFound;
    }


    /// <summary>
    /// Reads the edited file's size from the file manager by its new digest. If the size is
    /// unsupported, it deletes the rejected file when the flag allows, shows a message and returns
    /// false with the field unchanged. Otherwise it flags the old value deleted and marks its
    /// digest for deletion, then inserts a new value that keeps the old name and content type.
    /// </summary>
    private async Task<bool> ReplaceFile(CustomField customField, CustomFieldValue customFieldValue,
        PhotoEditResult editResult,
        bool isTaskForm, CancellationToken ct)
    {
        // Remove the current image and add the edited image.
        var index = customField.Values.IndexOf(customFieldValue);

        var updateFile = customFieldValue.DisplayFileData;

        if (updateFile == null)
        {
            return false;
        }

        var fileName = updateFile.OriginalName;
        var contentType = updateFile.ContentType;
        var bytes = editResult.Digest;

        // The size is taken from the stored bytes of the new digest, not from the old metadata,
        // because the edit may have changed it.
        var size = FileManager.GetFileSize(FileManagerType.File, bytes);
        if (!FileSizePolicy.IsSupportedSize(size))
        {
            FileSizePolicy.DeleteRejectedFileIfCreated(
                FileManager,
                FileManagerType.File,
                bytes,
                editResult.ExistedBeforeSave);
            await Navigator.NavigateMessage(
                FileSizePolicy.GetUnsupportedFileSizeMessage(fileName, size),
                options: ViewPresenterOptionsProvider.GetOptions(isTaskForm ? nameof(TaskFormViewModel) : null),
                ct: ct);
            return false;
        }

        // The old value is flagged rather than removed, so it stays in the list and IsDeleted with
        // OldFileData records what is replaced.
        customFieldValue.IsDeleted = true;
        customFieldValue.OldFileData = updateFile;
        customFieldValue.FileData = null;
        hasUserSession.MarkFileDigestForDeletion(customFieldValue.OldFileData?.Digest);

        var fileMetaData = new FileMetaData
        {
            Digest = bytes,
            LastModified = DateTime.Now,
            OriginalName = fileName,
            Size = size,
            ContentType = contentType
        }.SetThumbnailSupported();

        // The index was read before any change, so the new value takes the old value's slot, and
        // the flagged old value moves one place right. Example: [X, Y, Z] with Y replaced becomes
        // [X, Y', Y(deleted), Z].
        customField.Values.Insert(index, fileMetaData.ToCustomFieldValue(customField));

        // Thumbnail creation is not awaited, so the method returns true before the thumbnail
        // exists.
        CreateThumbnail(fileMetaData).RunAndForget(false);
        return true;
    }
}
