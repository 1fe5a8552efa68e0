/*
 * Default interface methods that let a view capture or pick images, videos and other files and
 * turn each one into FileMetaData stored through the implementer's FileManager. Camera capture
 * opens a modal WebCameraWindow and reports its result through a callback that fires as the window
 * closes; the public Task-returning overloads bridge that callback with a TaskCompletionSource.
 * File picking shows a RadOpenFileDialog, rejects executable extensions and passes each chosen
 * path to GenerateFileMetaDataAsync, which checks size, saves, and can delete a saved file that
 * fails the size check. The capture and attach-photo/video entry points post
 * FileProcessStartedEvent before their work and FileProcessCompletedEvent after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.FileDialogs;

namespace LordaLin.Imms.Wpf.View.Layouts;
public interface IFilesLayout
{
    /// <summary>
    /// Storage target handed to FileUtils.SaveAsync and to
    /// FileSizePolicy.DeleteRejectedFileIfCreated when a saved file is rejected.
    /// </summary>
    IFileManager FileManager { get; }

    /// <summary>
    /// Receives the started/completed events; every post here is fire-and-forget, so nothing waits
    /// for handlers.
    /// </summary>
    IEventBus EventBus { get; }
		
    /// <summary>
    /// Starting folders for the dialogs and capture output; each access re-reads the user's special
    /// folder.
    /// </summary>
    private static string PicturesFolderPath => Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
    private static string VideosFolderPath => Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
    private static string FilesFolderPath => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

    public Task<FileMetaData?> DoTakePhoto(
                                            Window ownerWindow,
                                            int? maxNumberOfFiles,
                                            CancellationToken ct = default
                                        )
    {
        // The private overload runs a modal window, so the callback normally fires before that
        // overload returns. The callback can fire twice, once from the camera-access handler and
        // again when the window closes, and TrySetResult ignores the second call.
        var tcs = new TaskCompletionSource<FileMetaData?>();

        try
        {
            EventBus.Post(new FileProcessStartedEvent()).RunAndForget();
            DoTakePhoto(
                            ownerWindow,
                            maxNumberOfFiles,
                            stream =>
                            {
                                tcs.TrySetResult(stream);
                            }
                        );
        }
        catch (Exception ex)
        {
            tcs.SetException(ex);
        }
        finally
        {
            EventBus.Post(new FileProcessCompletedEvent()).RunAndForget();
        }

        // If the camera window closes without a capture, the task completes with null because
        // CameraData.FileMetadata was never set.
        return tcs.Task;
    }

    public async Task<List<FileMetaData>> DoMultiPhoto(
                                                        Window ownerWindow,
                                                        int? maxNumberOfFiles,
                                                        CancellationToken ct = default
                                                    )
    {
        // A null limit means no cap: the loop keeps opening the camera until the user closes it
        // without a snapshot.
        maxNumberOfFiles ??= int.MaxValue;

        var files = new List<FileMetaData>();

        // Each pass opens a single-photo camera window. A limit of 3 allows at most three windows;
        // a limit of 0 or less skips the loop and returns an empty list without a message.
        while (maxNumberOfFiles > 0)
        {
            var result = await DoTakePhoto(ownerWindow, 1, ct);

            // A null result means the window closed without a snapshot, which ends the session and
            // keeps the photos taken so far.
            if (result is null)
                return files;

            files.Add(result);

            maxNumberOfFiles -= 1;
        }

        return files;
    }

    public async Task<ICollection<FileMetaData>?> DoAttachPhoto(
                                                                ContentControl owner,
                                                                int? maxNumberOfFiles,
                                                                CancellationToken ct = default
                                                            )
    {
        ArgumentNullException.ThrowIfNull(owner, nameof(owner));

        // A null limit compares false here, so null is not treated as exhausted.
        if (maxNumberOfFiles <= 0)
        {
            await ShowAttachmentLimitMessageAsync(ct);
            return null;
        }

        EventBus.Post(new FileProcessStartedEvent()).RunAndForget();

        // Any value other than 1, including null, takes the multi-select path. With null,
        // DoAttachFiles caps the count at 1 even though several files can be selected.
        if (maxNumberOfFiles != 1)
        {
            try
            {
                // If the multi-select dialog is cancelled, DoAttachFiles yields null, so the
                // caller gets null here, not an empty list.
                return await DoAttachFiles(owner, maxNumberOfFiles, "Image Files|*.jpg;*.png", PicturesFolderPath, ct);
            }
            finally
            {
                EventBus.Post(new FileProcessCompletedEvent()).RunAndForget();
            }
        }

        try
        {
            var file = await DoAttachFile(owner, maxNumberOfFiles, "Image Files|*.jpg;*.png", PicturesFolderPath, ct);
            // The single-file path wraps its result, so a cancelled or rejected pick gives an
            // empty list.
            return file is null ? new List<FileMetaData>() : [file];
        }
        finally
        {
            EventBus.Post(new FileProcessCompletedEvent()).RunAndForget();
        }
    }

    public async Task<ICollection<FileMetaData>?> DoAttachVideo(
                                                                ContentControl owner,
                                                                int? maxNumberOfFiles,
                                                                CancellationToken ct = default
                                                            )
    {
        // Same flow as DoAttachPhoto; only the filter and starting folder differ.
        ArgumentNullException.ThrowIfNull(owner, nameof(owner));

        if (maxNumberOfFiles <= 0)
        {
            await ShowAttachmentLimitMessageAsync(ct);
            return null;
        }

        EventBus.Post(new FileProcessStartedEvent()).RunAndForget();

        if (maxNumberOfFiles != 1)
        {
            try
            {
                return await DoAttachFiles(owner, maxNumberOfFiles, "Video Files|*.mp4;*.mov", VideosFolderPath, ct);
            }
            finally
            {
                EventBus.Post(new FileProcessCompletedEvent()).RunAndForget();
            }
        }

        try
        {
            var file = await DoAttachFile(owner, maxNumberOfFiles, "Video Files|*.mp4;*.mov", VideosFolderPath, ct);
            return file is null ? new List<FileMetaData>() : [file];
        }
        finally
        {
            EventBus.Post(new FileProcessCompletedEvent()).RunAndForget();
        }
    }

    public async Task<FileMetaData?> DoAttachFile(
                                                    ContentControl owner,
                                                    int? maxNumberOfFiles,
                                                    string filter = "All Files|*.*",
                                                    string? directory = null,
                                                    CancellationToken ct = default
                                                )
    {
        ArgumentNullException.ThrowIfNull(owner, nameof(owner));

        // Callers that give no directory start in the Documents folder.
        if (directory is null)
            directory = FilesFolderPath;

        if (maxNumberOfFiles <= 0)
        {
            await ViewModelNavigatorExtensions.NavigateMessage(Imms.App.Services.GetRequiredService<IViewModelNavigator>(), AppResources.AttachmentLimit, ct: ct);
            return null;
        }

        var fileDialog = new RadOpenFileDialog
        {
            Owner = owner,
            Filter = filter,
            InitialDirectory = directory,
            Multiselect = false,
            InitialSelectedLayout = LayoutType.Details
        };

        fileDialog.ShowDialog();

        // DialogResult is a nullable bool; false and null both count as cancel.
        if (fileDialog.DialogResult != true || string.IsNullOrEmpty(fileDialog.FileName))
            return null;

        // Checked on the full path here with an alert. GenerateFileMetaDataAsync repeats the check
        // on the bare name and shows a navigator message instead.
        if (FileAttachmentPolicy.IsUnsupportedExecutableExtension(fileDialog.FileName))
        {
            RadWindow.Alert(AppResources.ExecutableFileTypesNotPermitted);
            return null;
        }

        return await GenerateFileMetaDataAsync(fileDialog.FileName, ct);
    }

    public Task<FileMetaData?> DoTakeVideo(
        Window ownerWindow,
        int? maxNumberOfFiles,
        CancellationToken ct = default
    )
    {
        // Same callback-to-Task bridge as the photo overload, with the same tolerance for a second
        // callback.
        var tcs = new TaskCompletionSource<FileMetaData?>();

        try
        {
            EventBus.Post(new FileProcessStartedEvent()).RunAndForget();
            DoTakeVideo(
                ownerWindow,
                maxNumberOfFiles,
                data =>
                {
                    tcs.TrySetResult(data);
                }
            );
        }
        catch (Exception ex)
        {
            tcs.SetException(ex);
        }
        finally
        {
            EventBus.Post(new FileProcessCompletedEvent()).RunAndForget();
        }

        return tcs.Task;
    }

    private static Task ShowAttachmentLimitMessageAsync(CancellationToken ct = default)
    {
        // Shared by all capture and attach paths whose remaining limit is zero or negative.
        return ViewModelNavigatorExtensions.NavigateMessage(Imms.App.Services.GetRequiredService<IViewModelNavigator>(), AppResources.AttachmentLimit, ct: ct);
    }

    /// <summary>
    /// Carries the capture result from the capture handler to the Closing handler through the
    /// window's Tag. FileMetadata stays null unless a snapshot or recording completed.
    /// </summary>
    private sealed class CameraData
    {
        public FileMetaData? FileMetadata { get; set; }

        public required Action<FileMetaData?> OnPhotoTaken { get; init; }
    }

    private void DoTakePhoto(
                            Window ownerWindow,
                            int? maxNumberOfFiles,
                            Action<FileMetaData?> onPhotoTaken
                        )
    {
        // Calling the callback synchronously here lets the public Task complete at once with null.
        if (maxNumberOfFiles <= 0)
        {
            ShowAttachmentLimitMessageAsync().RunAndForget();
            onPhotoTaken(null);
            return;
        }

        var cameraData = new CameraData { OnPhotoTaken = onPhotoTaken };

        var cameraWindow = new WebCameraWindow { Owner = ownerWindow };
        cameraWindow.WebCam
            .SnapshotTaken += async (_, args) =>
            {
                // The name uses the local time on a 12-hour clock with an AM/PM marker, so the
                // time reads like "03.05.09 PM".
                var filePath = Path.Combine(PicturesFolderPath, $"Image {DateTime.Now:yyyy-MM-dd hh.mm.ss tt}.png");

                // The stream is disposed before GenerateFileMetaDataAsync reopens the same file
                // for reading.
                await using (var outStream = File.Create(filePath))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(args.Snapshot));
                    encoder.Save(outStream);
                }

                var fileMetadata = await GenerateFileMetaDataAsync(filePath);
                    
                // Set before Close, because Close raises Closing, which reads this value and
                // passes it to the callback.
                cameraData.FileMetadata = fileMetadata;

                cameraWindow.Close();
            };
        // Reports null right away while the window may still be open; closing the window later
        // calls the callback a second time.
        cameraWindow.UnauthorizedAccessExceptionThrown = () =>
                                                        {
                                                            ViewModelNavigatorExtensions.NavigateSettingsMessage(Imms.App.Services.GetRequiredService<IViewModelNavigator>(), AppResources.AccessToTheDeviceCameraIsForbidden).RunAndForget();
                                                            onPhotoTaken(null);
                                                        };

        // The Closing handler is static and finds the window's state only through Tag.
        cameraWindow.Tag = cameraData;
        cameraWindow.Closing += CameraWindowOnPhotoClosing;
        // Blocks in a nested message loop until the window closes, which happens after a snapshot
        // is saved or when the user closes it.
        cameraWindow.ShowDialog();
    }

    private static void CameraWindowOnPhotoClosing(
                                                    object? sender,
                                                    CancelEventArgs e
                                                )
    {
        if (sender is not WebCameraWindow window)
            return;

        // Unsubscribing makes the handler run once per window, even if Closing is raised again.
        window.Closing -= CameraWindowOnPhotoClosing;

        if (window.Tag is not CameraData cameraData)
            return;

        // Runs however the window closes, so the caller always gets either the captured metadata
        // or null.
        cameraData.OnPhotoTaken?.Invoke(cameraData.FileMetadata);
    }

    private async Task<ICollection<FileMetaData>> DoAttachFiles(
                                                                ContentControl owner,
                                                                int? maxNumberOfFiles,
                                                                string filter,
                                                                string directory,
                                                                CancellationToken ct = default
                                                            )
    {
        // A null limit becomes 1, so the multi-select dialog still keeps only one file.
        int maximumImagesCount = maxNumberOfFiles ?? 1;

        var fileDialog = new RadOpenFileDialog
        {
            Owner = owner,
            Filter = filter,
            InitialDirectory = directory,
            Multiselect = true,
            InitialSelectedLayout = LayoutType.Details
        };

        fileDialog.ShowDialog();

        // A cancelled dialog or an empty selection returns null, not an empty collection.
        if (fileDialog.DialogResult != true || !fileDialog.FileNames.Any())
            return null;

        var selectedFileNames = fileDialog.FileNames;

        // Too many selected files only produces a message; the loop below still keeps the first
        // files up to the limit. With a limit of 3 and five files selected, the user is told the
        // maximum, then the first three eligible files are processed.
        if (fileDialog.FileNames.Count() > maximumImagesCount)
        {
            await ViewModelNavigatorExtensions.NavigateMessage(Imms.App.Services.GetRequiredService<IViewModelNavigator>(), string.Format(AppResources.MaximumPhotosAllowed, maximumImagesCount), ct: ct);
        }

        var files = new List<FileMetaData>();

        foreach (var fileName in selectedFileNames)
        {
            // Only files that were saved count toward the limit, so rejected ones don't use a
            // slot. With a limit of 2 and picks [a.exe, b.png, c.png], the alert fires for a.exe
            // and both images are kept.
            if (files.Count >= maximumImagesCount)
                break;

            if (FileAttachmentPolicy.IsUnsupportedExecutableExtension(fileName))
            {
                RadWindow.Alert(AppResources.ExecutableFileTypesNotPermitted);
                continue;
            }

            var fileMetaData = await GenerateFileMetaDataAsync(fileName, ct);
            // Null means the file was rejected for size, failed to save, or threw; the matching
            // message was already shown, so it is skipped.
            if (fileMetaData is not null)
                files.Add(fileMetaData);
        }

        return files;
    }

    private void DoTakeVideo(Window ownerWindow, int? maxNumberOfFiles, Action<FileMetaData?> onPhotoTaken)
    {
        if (maxNumberOfFiles <= 0)
        {
            ShowAttachmentLimitMessageAsync().RunAndForget();
            onPhotoTaken(null);
            return;
        }

        // The path is fixed before the window opens because the webcam writes the recording
        // straight to it.
        var filePath = Path.Combine(VideosFolderPath, $"Video {DateTime.Now:yyyy-MM-dd hh.mm.ss tt}.mp4");
        var cameraData = new CameraData { OnPhotoTaken = onPhotoTaken };

        // The snapshot button is hidden and the record button shown, so a recording is the only
        // capture this window can make.
        var cameraWindow = new WebCameraWindow
        {
            Owner = ownerWindow,
            WebCam =
            {
                SnapshotButtonVisibility = Visibility.Collapsed,
                RecordingButtonVisibility = Visibility.Visible,
                RecordingFilePath = filePath
            }
        };

        // Once recording ends, the file is saved and its metadata stored before Close, so the
        // Closing handler delivers it.
        cameraWindow.WebCam.RecordingEnded += async (_, _) =>
        {
            var metadata = await GenerateFileMetaDataAsync(filePath);
            cameraData.FileMetadata = metadata;
            cameraWindow.Close();
        };

        cameraWindow.UnauthorizedAccessExceptionThrown = () =>
                                                        {
                                                            ViewModelNavigatorExtensions.NavigateSettingsMessage(Imms.App.Services.GetRequiredService<IViewModelNavigator>(), AppResources.AccessToTheDeviceCameraIsForbidden).RunAndForget();
                                                            onPhotoTaken(null);
                                                        };

        cameraWindow.Tag = cameraData;
        cameraWindow.Closing += CameraWindowOnVideoClosing;
        cameraWindow.ShowDialog();
    }

    private static void CameraWindowOnVideoClosing(
                                                    object? sender,
                                                    CancelEventArgs e
                                                )
    {
        // Mirrors the photo Closing handler: it detaches itself and passes the stored metadata, or
        // null, to the callback.
        if (sender is not WebCameraWindow window)
            return;

        window.Closing -= CameraWindowOnVideoClosing;

        if (window.Tag is not CameraData cameraData)
            return;

        cameraData.OnPhotoTaken?.Invoke(cameraData.FileMetadata);
    }

    /// <summary>
    /// Runs on the thread pool; if ct is already cancelled the task is cancelled rather than
    /// returning null.
    /// </summary>
    private Task<FileMetaData?> GenerateFileMetaDataAsync(string filePath, CancellationToken ct = default) =>
        Task.Run(
                    async () =>
                    {
                        try
                        {
                            // Only backslashes are treated as separators; the last segment is the
                            // name used for the executable check, the MIME lookup and storage.
                            var fileName = filePath.Split('\\').Last();

                            if (FileAttachmentPolicy.IsUnsupportedExecutableExtension(fileName))
                            {
                                await ViewModelNavigatorExtensions.NavigateMessage(Imms.App.Services.GetRequiredService<IViewModelNavigator>(), AppResources.ExecutableFileTypesNotPermitted, ct: ct);

                                return null;
                            }

                            // Extensions with no known MIME type fall back to the generic binary
                            // type.
                            var contentType = MimeTypes.TryGetMimeType(fileName, out var mimeType) ? mimeType : "application/octet-stream";
                            // Reading the size of a missing file throws, which lands in the catch
                            // below and returns null.
                            var fileSize = new FileInfo(filePath).Length;

                            // First size check, run before anything is saved, using only the name,
                            // type and on-disk size.
                            if (await ShowUnsupportedPickedFileSizeMessageIfNeeded(fileName, contentType, fileSize, ct))
                                return null;

                            // Starts true so that, if SaveAsync never reports, the file is treated
                            // as pre-existing and the later size check won't delete it.
                            var existedBeforeSave = true;
                            // The stream factory opens the file read-only with FileShare.Read, so
                            // other readers can still open it during the save.
                            var result = await FileUtils.SaveAsync(
                                        FileManager,
                                        () => Task.FromResult<Stream>(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)),
                                        filePath,
                                        fileName,
                                        contentType,
                                        ct,
                                        (_, existed) => existedBeforeSave = existed
                                    );

                            // A null result means the save failed; the user gets the combined
                            // hash/save failure message.
                            if (result is null)
                            {
                                await NotifyHashFailureAsync(ct);
                                return null;
                            }

                            // Second size check, this time on the metadata returned by the save,
                            // which can delete the stored file if it fails.
                            return await ValidateSupportedFileSizeAsync(result, existedBeforeSave, ct);
                        }
                        catch (Exception ex)
                        {
                            // Every failure is logged as ignored, shown to the user without
                            // waiting, and turned into null so callers just skip the file.
                            ex.OnIgnoredException();
                            ViewModelNavigatorExtensions.NavigateMessage(Imms.App.Services.GetRequiredService<IViewModelNavigator>(), $"{AppResources.UnableToAttachAFileColon} {ex.Message}", ct: ct).RunAndForget();
                            return null;
                        }
                    },
                    ct
                );

    /// <summary>
    /// Builds temporary metadata holding only name, type and size. A true result means a size
    /// message was shown and the file must be rejected.
    /// </summary>
    private static Task<bool> ShowUnsupportedPickedFileSizeMessageIfNeeded(
                                                                            string fileName,
                                                                            string contentType,
                                                                            long fileSize,
                                                                            CancellationToken ct)
    {
        return FileSizePolicy.ShowUnsupportedFileSizeMessageIfNeeded(
            Imms.App.Services.GetRequiredService<IViewModelNavigator>(),
            new FileMetaData
            {
                OriginalName = fileName,
                ContentType = contentType,
                Size = fileSize
            },
            ct: ct);
    }

    private async Task<FileMetaData?> ValidateSupportedFileSizeAsync(
                                                                        FileMetaData fileMetaData,
                                                                        bool existedBeforeSave,
                                                                        CancellationToken ct)
    {
        // A false result means the size is acceptable, so the saved metadata is returned
        // unchanged.
        if (!await FileSizePolicy.ShowUnsupportedFileSizeMessageIfNeeded(
                Imms.App.Services.GetRequiredService<IViewModelNavigator>(),
                fileMetaData,
                ct: ct))
        {
            return fileMetaData;
        }

        // Only a file this save created should be removed; existedBeforeSave tells the policy
        // whether the stored content was already there before the save.
        FileSizePolicy.DeleteRejectedFileIfCreated(
            FileManager,
            FileManagerType.File,
            fileMetaData?.Digest,
            existedBeforeSave);

        return null;
    }

    private static Task NotifyHashFailureAsync(CancellationToken ct)
    {
        // Joins the attach-failure prefix and the save-failure text with a space into one message.
        return ViewModelNavigatorExtensions.NavigateMessage(Imms.App.Services.GetRequiredService<IViewModelNavigator>(), AppResources.UnableToAttachAFileColon + " " + AppResources.FailedToSave, ct: ct);
    }
}
