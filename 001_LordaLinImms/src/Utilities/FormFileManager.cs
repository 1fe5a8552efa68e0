/*
 * Opens a form's attached files for viewing and swaps an edited version back into the caller's
 * list at the same position. DisplayFile sends images to a photo viewer that pages across all
 * supported images in the list, sends PDFs to a PDF view and sends other files to a file
 * presenter. Every replacement goes through ReplaceFile. ReplaceFile checks the new content's
 * size, removes the old entry and marks its digest for deletion in the user session. It then
 * inserts fresh metadata and starts thumbnail creation without awaiting it.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Utilities;

public sealed class FormFileManager : IFormFileManager
{
    #region Constructors

    /// <summary>
    /// Every dependency is required; a null argument throws ArgumentNullException naming that
    /// parameter.
    /// </summary>
    public FormFileManager(
        IFilePresenter filePresenter,
        INetworkActionExecutor networkActionExecutor,
        IFileManager fileManager,
        IViewModelNavigator navigator,
        INetworkActionMonitor networkActionMonitor,
        IEventBus eventBus,
        IThumbnailManager thumbnailManager,
        IMimeTypeProvider mimeTypeProvider,
        IHasUserSession hasUserSession)
    {
        this.filePresenter = filePresenter ?? throw new ArgumentNullException(nameof(filePresenter));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.thumbnailManager = thumbnailManager ?? throw new ArgumentNullException(nameof(thumbnailManager));
        MimeTypeProvider = mimeTypeProvider ?? throw new ArgumentNullException(nameof(mimeTypeProvider));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    }

    #endregion

    #region Implementation of IFormFileManager

    /// <inheritdoc />
    public IEventBus EventBus { get; }

    /// <inheritdoc />
    public IFileManager FileManager { get; }

    /// <inheritdoc />
    public IMimeTypeProvider MimeTypeProvider { get; }

    /// <inheritdoc />
    public async Task DisplayFile(
        FileMetaData file,
        IList<FileMetaData> files,
        CancellationToken ct = default)
    {
        // A null file or list is treated as nothing to show rather than an error, unlike
        // CreateThumbnails, which throws.
        if (file is null || files is null)
            return;

        // When this size check returns true, display stops here and nothing is opened.
        if (await FileSizePolicy.ShowUnsupportedFileSizeMessageIfNeeded(navigator, file, ct: ct))
            return;

        // Non-image files are opened on their own, with no paging across the list.
        if (file.IsImage is false)
        {
            await DoDisplayFile(file, files, ct);
            return;
        }

        if (files.Any() is false)
            return;

        // The viewer pages only over images that also pass the size policy. For example, with
        // [pdf, image A, image B] and B tapped, allImages is [A, B] and the index is 1. A tapped
        // image that was filtered out gets index -1 and nothing opens.
        var allImages = files
            .Where(f => f.IsImage && FileSizePolicy.IsSupportedFile(f))
            .ToArray();
        var currentFileIndex = Array.IndexOf(allImages, file);
        if (currentFileIndex < 0)
            return;

        // The callback overwrites currentFileIndex as the user pages, so after the viewer closes
        // it points at the last image shown. That image, not necessarily the tapped one, is the
        // one replaced. A null result means nothing was edited.
        var editResult = await DisplayImagesAsync(allImages, currentFileIndex, index => currentFileIndex = index, ct);
        if (editResult is null || currentFileIndex < 0 || currentFileIndex >= allImages.Length)
            return;

        var selectedFile = allImages.ElementAt(currentFileIndex);
        if (selectedFile is null)
            return;

        // The size is checked again because the selected image can differ from the file first
        // passed in.
        if (await FileSizePolicy.ShowUnsupportedFileSizeMessageIfNeeded(navigator, selectedFile, ct: ct))
            return;

        await ReplaceFile(selectedFile, files, editResult, ct);
    }

    private async Task DoDisplayFile(
        FileMetaData file,
        IList<FileMetaData> files,
        CancellationToken ct = default)
    {
        // Only a non-null digest leads to a replacement, and it is wrapped with true as the second
        // result argument.
        var digest = await DisplayFile(file, ct);
        if (digest is null)
            return;

        await ReplaceFile(file, files, new PhotoEditResult(digest, true), ct);
    }

    /// <inheritdoc />
    public void DeleteFile(FileMetaData file, IList<FileMetaData> files)
    {
        if (file is null || files is null)
            return;
        // Only the list entry is removed here; the digest is handed to the session for later
        // deletion.
        files.Remove(file);
        hasUserSession.MarkFileDigestForDeletion(file.Digest);
    }

    /// <inheritdoc />
    public async Task RenameFile(FileMetaData file, CancellationToken ct = default)
    {
        if (file is null)
            return;

        // The rename view starts from the current name, with a back stack that defaults to empty.
        var parameter = new FileRenameViewModel.Parameter
        {
            FileName = file.OriginalName,
            BackStack = navigator.GetBackStack(centerFrame: false, factory: () => [])
        };

        var viewModel = await navigator.Navigate<FileRenameViewModel, FileRenameViewModel.Parameter>(
            parameter: parameter,
            options: ViewPresenterOptionsProvider.GetOptions(
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
            ct: ct);

        if (viewModel is null)
            return;

        var name = await viewModel.Result;
        // A blank or whitespace result, like a missing view model, leaves the name unchanged.
        if (string.IsNullOrWhiteSpace(name))
            return;

        file.OriginalName = name;
    }

    /// <inheritdoc />
    public Task CreateThumbnails(ICollection<FileMetaData> fileMetaData, CancellationToken ct = default) =>
        fileMetaData is null
            ? throw new ArgumentNullException(nameof(fileMetaData))
            : thumbnailManager.CreateThumbnailsAsync(fileMetaData, ct);

    private async Task<byte[]?> DisplayFile(
        FileMetaData file,
        CancellationToken ct = default)
    {
        if (file is null)
            throw new ArgumentNullException(nameof(file));

        // Cancellation is checked before any view is opened.
        ct.ThrowIfCancellationRequested();

        if (file.IsImage)
        {
            var editResult = await DisplayImagesAsync(files: [file], currentPageIndex: 0, ct: ct);
            return editResult?.Digest;
        }

        if (file.IsPdf)
            return await DisplayPdfAsync(file, ct);

        // A generic file is presented only if its content exists locally under its digest;
        // otherwise the method returns without showing anything.
        if (FileManager.Exists(FileManagerType.File, file.Digest) is false)
            return null;

        await filePresenter.DisplayFile(file, file.OriginalName, ct);
        return null;
    }

    private async Task<byte[]?> DisplayPdfAsync(FileMetaData file, CancellationToken ct)
    {
        var parameter = new PdfDisplayViewModel.Parameter
        {
            Name = file.OriginalName,
            Digest = file.Digest,
            BackStack = navigator.GetBackStack(centerFrame: false, factory: () => [])
        };

        // The PDF view is awaited, and the method returns null, so a PDF never produces a
        // replacement digest.
        await navigator.Navigate<PdfDisplayViewModel, PdfDisplayViewModel.Parameter>(
            parameter: parameter,
            options: ViewPresenterOptionsProvider.GetOptions(
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
            ct: ct);

        return null;
    }

    private Task<PhotoEditResult?> DisplayImagesAsync(
        IEnumerable<FileMetaData> files,
        int currentPageIndex,
        Action<int>? onCurrentPageIndexChanged = null,
        CancellationToken ct = default)
    {
        // The order of the models is kept, so the page index lines up with the position in the
        // input array.
        var photos = files
            .Select(f => new PhotoModel
            {
                Name = f.OriginalName,
                Digest = f.Digest,
                ContentType = f.ContentType
            })
            .ToArray();

        // A new display manager is built per call; editing is enabled and no download actions are
        // supplied.
        var manager = new PhotoDisplayManager(
            networkActionExecutor: networkActionExecutor,
            navigator: navigator,
            networkActionMonitor: networkActionMonitor,
            eventBus: EventBus);
        return manager.DisplayPhotosForEditAsync(
            photoModels: photos,
            downloadActions: [],
            isEditable: true,
            pageIndex: currentPageIndex,
            onPageIndexChanged: onCurrentPageIndexChanged,
            ct: ct);
    }

    private async Task ReplaceFile(
        FileMetaData file,
        IList<FileMetaData> files,
        PhotoEditResult editResult,
        CancellationToken ct)
    {
        // The old entry's position is found first. If the entry is no longer in the list, the edit
        // result is dropped.
        var index = files.IndexOf(file);
        if (index < 0)
            return;

        var digest = editResult.Digest;
        var size = FileManager.GetFileSize(FileManagerType.File, digest);
        // If the edited content's size is unsupported, the policy deletes the rejected content
        // depending on ExistedBeforeSave and a message is shown. The list is left unchanged.
        if (FileSizePolicy.IsSupportedSize(size) is false)
        {
            FileSizePolicy.DeleteRejectedFileIfCreated(
                FileManager,
                FileManagerType.File,
                digest,
                editResult.ExistedBeforeSave);
            await navigator.NavigateMessage(
                message: FileSizePolicy.GetUnsupportedFileSizeMessage(file.OriginalName, size),
                ct: ct);
            return;
        }

        // The old entry is removed and its digest marked for deletion. New metadata keeps the name
        // and content type, takes the measured size and the current local time, and is inserted at
        // the same index so list order holds.
        files.RemoveAt(index);
        hasUserSession.MarkFileDigestForDeletion(file.Digest);
        var newFile = new FileMetaData()
        {
            Digest = digest,
            LastModified = DateTime.Now,
            OriginalName = file.OriginalName,
            Size = size,
            ContentType = file.ContentType
        }.SetThumbnailSupported();

        files.Insert(index, newFile);

        // Thumbnail creation is not awaited, so this method can return before the thumbnail
        // exists.
        CreateThumbnails([newFile]).RunAndForget();
    }

    #endregion

    #region Fields

    private readonly IFilePresenter filePresenter;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IViewModelNavigator navigator;
    private readonly INetworkActionMonitor networkActionMonitor;
    private readonly IThumbnailManager thumbnailManager;
    private readonly IHasUserSession hasUserSession;

    #endregion
}
