/*
 * Decides whether a file's extension or content type is permitted, using comma-separated prohibit
 * and allow lists from the instance's file-type settings read through the given DbContext. Both
 * public validators check their arguments and hand off to one shared routine. That routine parses
 * each list into a case-insensitive set, cached in static concurrent dictionaries keyed by the
 * list text, so changed settings produce a new entry instead of altering an old one. Missing
 * settings allow everything, a prohibit match wins over the allow list, and any exception yields
 * false.
 */
using System.Collections.Concurrent;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public static class FileValidator
{
    private static readonly ILogger Logger = Diagnostics.Logging.GetLogger(typeof(FileValidator));

    /// <summary>
    /// Keyed by the raw list string, so each distinct list is split only once; entries are never
    /// removed.
    /// </summary>
    private static readonly ConcurrentDictionary<string, HashSet<string>> ProhibitFileExtensionsCache = [];
    private static readonly ConcurrentDictionary<string, HashSet<string>> AllowFileExtensionsCache = [];
    private static readonly ConcurrentDictionary<string, HashSet<string>> ProhibitContentTypesCache = [];
    private static readonly ConcurrentDictionary<string, HashSet<string>> AllowContentTypesCache = [];

    public static async Task<bool> ValidateContentTypeAsync(DbContext dc, FileMetaData file, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(file);

        return await ValidateAsync(dc, file, isExtension: false, ct);
    }

    public static async Task<bool> ValidateExtensionAsync(DbContext dc, FileMetaData file, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(file);

        return await ValidateAsync(dc, file, isExtension: true, ct);
    }

    public static string GetFileExtension(FileMetaData file)
    {
        ArgumentNullException.ThrowIfNull(file);

        string ext = GetExtension(file);
        // A name without an extension is shown as the resource text instead of an empty string.
        return string.IsNullOrEmpty(ext) ? AppResources.None : ext;
    }

    private static async Task<bool> ValidateAsync(DbContext dc, FileMetaData file, bool isExtension, CancellationToken ct)
    {
        try
        {
            string? stringToTest = isExtension ? GetExtension(file) : file.ContentType;
            // Files with no extension or no content type are rejected before any settings are
            // read.
            if (string.IsNullOrEmpty(stringToTest)) return false;

            InstanceSetting? instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
            if (instanceSetting == null) return true; // Just allow everything in this absurd hypothetical circumstance

            FileTypeSetting? fileTypeSetting = instanceSetting.FileTypes;
            if (fileTypeSetting == null) return true; // Just allow everything in this absurd hypothetical circumstance

            // If no prohibit or allowed list is defined, allow everything
            string? prohibitList = isExtension ? fileTypeSetting.ProhibitFileExtensions : fileTypeSetting.ProhibitContentTypes;
            string? allowedList = isExtension ? fileTypeSetting.AllowFileExtensions : fileTypeSetting.AllowContentTypes;
            if (string.IsNullOrEmpty(prohibitList) && string.IsNullOrEmpty(allowedList)) return true;

            // If in prohibit list, it's not allowed
            if (GetOrCreateHashSet(isExtension, prohibitList, isProhibit: true).Contains(stringToTest)) return false;

            // If a list is defined. Anything not in the list is prohibited, so the file should be allowed only if it is in the list
            if (!string.IsNullOrWhiteSpace(allowedList)) return GetOrCreateHashSet(isExtension, allowedList, isProhibit: false).Contains(stringToTest);

            // Everything else is allowed
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "An error occurred during file validation: {Message}.", ex.Message);
            // Any failure, including a database error or cancellation, rejects the file instead of
            // allowing it.
            return false;
        }
    }

    private static string GetExtension(FileMetaData file)
    {
        string extension = Path.GetExtension(file.OriginalName);
        // For example "Report.PDF" yields "pdf"; a null or dotless name gives an empty string.
        return string.IsNullOrWhiteSpace(extension) ? string.Empty : extension.Replace(".", string.Empty).ToLowerInvariant();
    }

    /// <summary>
    /// The two flags pick one of four caches; "PDF, docx" becomes {"PDF","docx"} matched ignoring
    /// case, so the lowercased "pdf" still matches. A null or empty list yields a set holding only
    /// an empty string, which never matches because empty inputs were already rejected.
    /// </summary>
    private static HashSet<string> GetOrCreateHashSet(bool isExtension, string? inputString, bool isProhibit)
    {
        return (isExtension
            ? isProhibit ? ProhibitFileExtensionsCache : AllowFileExtensionsCache
            : isProhibit ? ProhibitContentTypesCache : AllowContentTypesCache)
        .GetOrAdd(
            inputString ?? string.Empty,
            _ => (inputString ?? string.Empty).Split(',')
                .Select(s => s.Trim())
                .ToHashSet(StringComparer.OrdinalIgnoreCase)
        );
    }
}
