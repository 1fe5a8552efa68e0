/*
 * Classifies a FileMetaData by its content type and original name, flags whether a thumbnail can
 * be made, picks an extension for image resizing, and builds string dictionaries of its fields for
 * tracking. SetThumbnailSupported changes and returns the same instance.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Extensions;

public static class FileMetaDataExtensions
{
    public static FileType FileType(this FileMetaData fileMetaData)
    {
        // Null is handled first because Contains on it would throw.
        if (fileMetaData.ContentType == null)
        {
            return Extensions.FileType.Other;
        }

        // Checks are ordinal, case-sensitive and ordered: "image/video" gives Image, and
        // "application/pdf" reaches the last test and gives Pdf.
        if (fileMetaData.ContentType.Contains("image"))
        {
            return Extensions.FileType.Image;
        }

        if (fileMetaData.ContentType.Contains("video"))
        {
            return Extensions.FileType.Video;
        }

        return fileMetaData.ContentType.Contains("pdf")
            ? Extensions.FileType.Pdf
            : Extensions.FileType.Other;
    }

    public static FileMetaData SetThumbnailSupported(this FileMetaData fileMetaData)
    {
        ArgumentNullException.ThrowIfNull(fileMetaData);

        // This is an exact match on the lowercased type; a null type matches nothing and falls
        // through to the extension check.
        if ("model/vnd.dwfx+xps,application/splnx,image/png,image/jpeg,image/bmp,image/gif,image/jpg"
            .Split(",").Contains(fileMetaData.ContentType?.ToLower()))
        {
            fileMetaData.ThumbnailSupported = true;

            return fileMetaData;
        }

        // For "Scan.JPG" this gives "jpg"; no extension gives an empty string and a null name
        // gives null, neither of which is listed.
        var fileExtension = Path.GetExtension(fileMetaData.OriginalName)?.Replace(".", string.Empty).ToLower();

        // The flag is only ever set to true here, never cleared.
        if ("gif,bmp,splnx,dwfx,jpg,jpeg,png".Split(",").Contains(fileExtension))
        {
            fileMetaData.ThumbnailSupported = true;
        }

        return fileMetaData;
    }

    public static string? GetFileExtensionForImageResize(this FileMetaData fileMetaData)
    {
        // Anything else, null included, gives null; "image/jpeg" keeps ".jpeg".
        return fileMetaData.ContentType?.ToLower() switch
        {
            "image/png" => ".png",
            "image/jpg" => ".jpg",
            "image/jpeg" => ".jpeg",
            "image/gif" => ".gif",
            "image/bmp" => ".bmp",
            _ => null
        };
    }

    public static Dictionary<string, string>? GetMinimalTrackingProperties(this FileMetaData? fileMetaData) =>
        fileMetaData == null
            ? null
            : new Dictionary<string, string>
            {
                { AppResources.FileNameInternal, fileMetaData.OriginalName ?? string.Empty },
                { AppResources.SizeInternal, ConversionUtils.BytesToString(fileMetaData.Size) }
            };

    public static Dictionary<string, string> GetErrorTrackingProperties(this FileMetaData fileMetaData)
    {
        // Digest bytes become lowercase hex, or empty when absent.
        var properties = new Dictionary<string, string>
        {
            { AppResources.FileNameInternal, fileMetaData.OriginalName ?? string.Empty },
            { AppResources.ContentTypeInternal, fileMetaData.ContentType },
            { AppResources.LastModifiedInternal, fileMetaData.LastModified.ToString() },
            { AppResources.SizeInternal, fileMetaData.Size.ToString() },
            { AppResources.DigestInternal, fileMetaData.Digest == null
                ? string.Empty
                : Convert.ToHexStringLower(fileMetaData.Digest) }
        };

        properties.Add(key: AppResources.UserInternal, value: fileMetaData.UserId.ToString());

        return properties;
    }
}
