/*
 * Checks a file's byte size against a fixed upper limit, builds the localized rejection message,
 * and offers cleanup helpers for a rejected selection. ShowUnsupportedFileSizeMessageIfNeeded
 * combines the check with the message: it navigates to the message only for an oversized file and
 * returns whether it did, so callers can stop there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Utilities;

public static class FileSizePolicy
{
    /// <summary>
    /// Upper limit in bytes, inclusive: a size exactly equal to it passes IsSupportedSize.
    /// </summary>
    private const long MaxFileSize = 209715200L;

    public static bool IsSupportedSize(long size)
    {
        return size <= MaxFileSize;
    }

    public static bool IsSupportedFile(FileMetaData? file)
    {
        // A null file counts as supported, so callers with no metadata are never rejected here.
        return file == null || IsSupportedSize(file.Size);
    }

    public static string GetUnsupportedFileSizeMessage(string fileName, long size)
    {
        return string.Format(
            AppResources.FileExceedsMaximumSupportedSize,
            string.IsNullOrWhiteSpace(fileName) ? AppResources.File : fileName,
            GetUnsupportedActualSizeText(size),
            MaxFileSize.GetFileSize());
    }

    public static string GetUnsupportedFileSizeMessage(FileMetaData file)
    {
        return file != null
            ? GetUnsupportedFileSizeMessage(file.OriginalName, file.Size)
            : GetUnsupportedFileSizeMessage(AppResources.File, MaxFileSize + 1);
    }

    public static void DeleteRejectedFileIfCreated(
        IFileManager fileManager,
        FileManagerType fileType,
        byte[]? digest,
        bool existedBeforeSave)
    {
        ArgumentNullException.ThrowIfNull(fileManager);

        // Deletion happens only when content was stored under a digest and was not already present
        // before the save, so previously stored content is left in place.
        if (digest == null || existedBeforeSave)
        {
            return;
        }

        fileManager.Delete(fileType, digest);
    }

    public static void ClearImagePlaceholdersAfterRejectedSelection(
        Action<ICollection<FileMetaData>>? onImagePlaceholdersCreatedAction)
    {
        onImagePlaceholdersCreatedAction?.Invoke(Array.Empty<FileMetaData>());
    }

    public static async Task<bool> ShowUnsupportedFileSizeMessageIfNeeded(
        IViewModelNavigator navigator,
        FileMetaData? file,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(navigator);

        if (IsSupportedFile(file))
        {
            return false;
        }

        await navigator.NavigateMessage(GetUnsupportedFileSizeMessage(file!), options: options, ct: ct);
        return true;
    }

    private static string GetUnsupportedActualSizeText(long size)
    {
        var formattedSize = size.GetFileSize();
        var formattedMaxSize = MaxFileSize.GetFileSize();

        // When rounding makes an oversized value format the same as the limit, the exact byte
        // count is appended so the message does not show two equal sizes.
        return size > MaxFileSize && formattedSize == formattedMaxSize
            ? $"{formattedSize} ({size.ToString("N0", CultureInfo.InvariantCulture)} bytes)"
            : formattedSize;
    }
}
