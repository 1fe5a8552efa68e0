using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Base class for importing user profile data from secure archives.
/// Handles the core logic for validating and importing profile data, directories, and session information.
/// </summary>
/// <remarks>
/// This class provides the foundational importer service that coordinates:
/// - User profile restoration from archived data
/// - Directory structure validation and restoration
/// - Session-specific cookies and OAuth data recovery
/// - Multi-platform compatibility validation
/// 
/// Derived classes must implement the HandlePreferencesDirectory method which is
/// where the implementation of the derived class resides.
/// 
/// The import process includes proper cleanup and temp directory management.
/// </remarks>
public abstract class UserProfileImporter : IUserProfileImporter
{
    private readonly IUserProfileManager profileManager;
    private readonly IOAuthSecureStorage oAuthSecureStorage;
    protected readonly Microsoft.Maui.Storage.IFileSystem FileSystem;
    private readonly Microsoft.Maui.Devices.IDeviceInfo deviceInfo;
    private readonly IUserProfileArchiveValidator archiveValidator;
    private readonly IDeviceDisplayManager deviceDisplayManager;
    private readonly ILogger logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserProfileImporter" /> class with the specified device info.
    /// </summary>
    /// <param name="profileManager">The user profile manager for user operations.</param>
    /// <param name="oAuthSecureStorage">The secure storage for OAuth credentials.</param>
    /// <param name="fileSystem">The file system interface for file operations.</param>
    /// <param name="deviceInfo">The device information provider for platform validation.</param>
    /// <param name="archiveValidator">The archive validator for data security checks.</param>
    /// <param name="deviceDisplayManager">The device display manager for screen lock control.</param>
    protected UserProfileImporter(
        IUserProfileManager profileManager,
        IOAuthSecureStorage oAuthSecureStorage,
        Microsoft.Maui.Storage.IFileSystem fileSystem,
        Microsoft.Maui.Devices.IDeviceInfo deviceInfo,
        IUserProfileArchiveValidator archiveValidator,
        IDeviceDisplayManager deviceDisplayManager
    )
    {
        this.profileManager = profileManager ?? throw new ArgumentNullException(nameof(profileManager));
        this.oAuthSecureStorage = oAuthSecureStorage ?? throw new ArgumentNullException(nameof(oAuthSecureStorage));
        FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        this.deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
        this.archiveValidator = archiveValidator ?? throw new ArgumentNullException(nameof(archiveValidator));
        this.deviceDisplayManager = deviceDisplayManager ?? throw new ArgumentNullException(nameof(deviceDisplayManager));
        logger = Logging.GetLogger<UserProfileImporter>();
    }

    /// <summary>
    /// Imports user profile data from the specified secure archive stream.
    /// </summary>
    /// <param name="container">The stream containing the user profile archive data.</param>
    /// <param name="ct">Cancellation token to observe cancellation requests during import.</param>
    /// <returns>A task that returns true if the import succeeds; otherwise, false.</returns>
    /// <remarks>Archive validation is automatically performed before import.</remarks>
    public async Task<bool> Import(Stream container, CancellationToken ct)
    {
        // Keeps the screen from locking while the import runs, so a long restore is not
        // interrupted; the finally block always turns it back on, on success, failure or
        // cancellation.
        deviceDisplayManager.SetScreenLockDisabled(true);

        try
        {
            // The import runs on the thread pool so file extraction and JSON work stay off the
            // caller's thread. Any exception, including cancellation, is logged and reported as
            // false rather than thrown.
            return await Task.Run(() => DoImportAsync(container, ct), ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to import profile");
            return false;
        }
        finally
        {
            // The importer owns the stream and disposes it here whatever the outcome, so callers
            // must not reuse it. A failure while disposing is recorded but never replaces the
            // result.
            try
            {
                if (container != null)
                {
                    await container.DisposeAsync();
                }
            }
            catch (Exception ex)
            {
                ex.OnIgnoredException();
            }

            deviceDisplayManager.SetScreenLockDisabled(false);
        }
    }

    private async Task<bool> DoImportAsync(Stream container, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(container);

        // Validation reads the stream first. The archive is therefore read a second time below,
        // which only works from the start when the stream can seek.
        if (!await archiveValidator.Validate(container, ct))
        {
            logger.LogWarning("Archive validation failed during import");
            return false;
        }
        
        if (container.CanSeek)
        {
            container.Seek(0, SeekOrigin.Begin);
        }

        using var archiveContainer = new ZipArchive(container, ZipArchiveMode.Read);

        var profileId = Guid.Empty;
        // The outer archive must hold an entry whose name parses as a non-empty Guid. That entry
        // is itself a zip holding the profile. The first matching entry wins and any other such
        // entries are ignored.
        if (archiveContainer.Entries.FirstOrDefault(it => Guid.TryParse(it.Name, out profileId)) == null
            || profileId == Guid.Empty)
        {
            logger.LogWarning("Invalid profile - no valid profile entry found in archive");
            return false;
        }

        // The working folder is named after the profile id under the temp path. A leftover folder
        // from an earlier run is removed first so extraction does not collide with stale files.
        var tempPath = Path.Combine(Path.GetTempPath(), profileId.ToString());
        var archivePath = Path.Combine(tempPath, "Archive");

        try
        {
            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }

            Directory.CreateDirectory(tempPath);
            archiveContainer.ExtractToDirectory(tempPath);
            // This is a second extraction: the inner zip named by the profile id is unpacked into
            // "Archive", and only that folder is processed.
            ZipFile.ExtractToDirectory(Path.Combine(tempPath, profileId.ToString()), archivePath);

            return await ProcessArchiveContentsAsync(archivePath, profileId, ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to extract profile at path: {Path}", tempPath);
            throw;
        }
        finally
        {
            // Cleanup runs even after a failure or a rethrow. A cleanup error is only logged, so
            // it cannot hide the import result.
            try
            {
                if (Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Failed to clean up temporary import directory: {TempPath}", tempPath);
            }
        }
    }

    private async Task<bool> ProcessArchiveContentsAsync(string archivePath, Guid profileId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The entries are sorted so the platform check in .metadata runs before anything is
        // written, and profiles are copied before preferences, cookies and OAuth data that need
        // them. Entries with the same rank keep their listed order.
        var entries = Directory.GetFileSystemEntries(archivePath)
            .OrderBy(GetArchiveImportOrder)
            .ToArray();

        logger.LogDebug("Processing {EntryCount} archive entries for profile {ProfileId}", entries.Length, profileId);

        foreach (var entry in entries)
        {
            ct.ThrowIfCancellationRequested();

            var fileName = Path.GetFileName(entry);
            // Any unrecognised entry aborts the whole import, and so does any handler that returns
            // false. At that point the earlier entries, such as profiles already copied, stay in
            // place.
            var handled = fileName switch
            {
                ".cookies" => await HandleCookiesFileAsync(entry, profileId, ct),
                ".metadata" => HandleMetadataFile(entry),
                ".oauth" => await HandleOAuthFileAsync(entry, profileId, ct),
                "Preferences" => HandlePreferencesDirectory(entry),
                "Profiles" => HandleProfilesDirectory(entry),
                _ => throw new InvalidOperationException("Unknown archive file: " + fileName),
            };

            if (!handled)
            {
                logger.LogError("Failed to handle archive file: {FileName}", fileName);
                throw new Exception("Exception occurred while handling file: " + fileName);
            }
        }

        logger.LogInformation("Successfully imported profile: {ProfileId}", profileId);
        return true;
    }

    private async Task<bool> HandleCookiesFileAsync(string path, Guid profileId, CancellationToken ct)
    {
        return await DeserializeFileAsync(
            path,
            async (Dictionary<string, string> cookiesBySession) =>
            {
                // Profiles are reloaded on each call so the sessions copied from the Profiles
                // directory are visible. If the profile is not found, the whole import fails.
                var sessions = GetUserSessionsForProfile(profileId);
                if (sessions == null)
                {
                    return false;
                }

                foreach (var session in sessions)
                {
                    ct.ThrowIfCancellationRequested();

                    // Cookies are keyed by the session id as a string. A session with no entry
                    // keeps its current cookies, and a failure for one session is logged and does
                    // not stop the others.
                    if (cookiesBySession.TryGetValue(session.Id.ToString(), out var cookies))
                    {
                        try
                        {
                            session.RemoveCookies();
                            await session.SetCookiesAsync(cookies);
                        }
                        catch (Exception ex)
                        {
                            logger.LogWarning(ex, "Failed to restore cookies for session: {SessionId}", session.Id);
                        }
                    }
                }

                return true;
            },
            ct
        );
    }

    private bool HandleMetadataFile(string path)
    {
        return DeserializeFile(path, (Dictionary<string, string> metadata) =>
        {
            // A metadata file without a Platform key is treated as a platform mismatch. The value
            // must equal the device platform's string form exactly, including case.
            if (!metadata.TryGetValue("Platform", out var platform))
            {
                logger.LogWarning("Metadata file missing platform information");
                return false;
            }

            var isCompatible = platform == this.deviceInfo.Platform.ToString();
            if (!isCompatible)
            {
                logger.LogWarning("Platform mismatch - archive: {ArchivePlatform}, current: {CurrentPlatform}", 
                    platform, this.deviceInfo.Platform.ToString());
            }

            return isCompatible;
        });
    }

    private async Task<bool> HandleOAuthFileAsync(string path, Guid profileId, CancellationToken ct)
    {
        return await DeserializeFileAsync(
            path,
            async (Dictionary<string, IDictionary<string, string>> oauthDataBySessionId) =>
            {
                var sessions = GetUserSessionsForProfile(profileId);
                if (sessions == null)
                {
                    return false;
                }

                foreach (var session in sessions)
                {
                    ct.ThrowIfCancellationRequested();

                    // OAuth data is stored per domain, taken from the session Uri authority, such
                    // as a host plus a non-default port. Sessions with no Uri are skipped. Data
                    // for two sessions on the same domain overwrites each other, and the last
                    // session processed wins.
                    var sessionDomain = session.Uri?.Authority;
                    if (!string.IsNullOrWhiteSpace(sessionDomain))
                    {
                        var sessionId = session.Id.ToString();
                        if (oauthDataBySessionId.TryGetValue(sessionId, out var oauthData))
                        {
                            try
                            {
                                // The stored data for the domain is cleared first, so the
                                // archive's set replaces it rather than merging with it.
                                oAuthSecureStorage.RemoveAllData(sessionDomain);
                                await oAuthSecureStorage.SetAllDataAsync(sessionDomain, oauthData);
                            }
                            catch (Exception ex)
                            {
                                logger.LogWarning(ex, "Failed to restore OAuth data for session: {SessionId}", session.Id);
                            }
                        }
                    }
                }

                return true;
            },
            ct
        );
    }

    /// <summary>
    /// A lower number is imported first, and unknown names sort last. They are still rejected when
    /// processed.
    /// </summary>
    private static int GetArchiveImportOrder(string path)
    {
        var fileName = Path.GetFileName(path);
        return fileName switch
        {
            ".metadata" => 0,
            "Profiles" => 1,
            "Preferences" => 2,
            ".cookies" => 3,
            ".oauth" => 4,
            _ => 5
        };
    }

    /// <summary>
    /// Handles the preferences directory import process. This method must be overridden by
    /// the specific device service to handle the preferences directory import process.
    /// </summary>
    /// <param name="path">The path to the preferences directory to import.</param>
    /// <returns>True if the preferences directory is successfully imported, otherwise false.</returns>
    protected abstract bool HandlePreferencesDirectory(string path);

    /// <summary>
    /// Deserializes a file synchronously.
    /// </summary>
    /// <typeparam name="T">The type of object to deserialize.</typeparam>
    /// <param name="path">The path to the file.</param>
    /// <param name="handler">The function to handle the deserialized object.</param>
    /// <returns>True if the file was deserialized and handled successfully; otherwise false.</returns>
    private static bool DeserializeFile<T>(string path, Func<T, bool> handler)
    {
        // Any read or parse error, a missing file, or a whitespace-only file becomes false, and
        // the importer treats that as a failed entry.
        try
        {
            if (!File.Exists(path))
            {
                return false;
            }

            string json = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            var data = SimpleCoreJsonSerializer.Deserialize<T>(json);
            return handler(data);
        }
        catch (Exception ex)
        {
            ex.OnIgnoredException();
            return false;
        }
    }

    /// <summary>
    /// Deserializes a file asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of object to deserialize.</typeparam>
    /// <param name="path">The path to the file.</param>
    /// <param name="handler">The async function to handle the deserialized object.</param>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result is true if the file was deserialized and handled successfully; otherwise false.</returns>
    private static async Task<bool> DeserializeFileAsync<T>(
        string path,
        Func<T, Task<bool>> handler,
        CancellationToken ct
    )
    {
        // Same rules as the synchronous version. A cancellation during the read is also turned
        // into false rather than propagated.
        try
        {
            if (!File.Exists(path))
            {
                return false;
            }

            string json = await File.ReadAllTextAsync(path, ct);
            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            var data = SimpleCoreJsonSerializer.Deserialize<T>(json);
            return await handler(data);
        }
        catch (Exception ex)
        {
            ex.OnIgnoredException();
            return false;
        }
    }

    /// <summary>
    /// Processes and imports profiles directory to the profile manager directory.
    /// </summary>
    /// <param name="path">The path to the profiles directory to import.</param>
    /// <returns>True if the profiles directory is validated and imported successfully, otherwise false.</returns>
    private bool HandleProfilesDirectory(string path)
    {
        if (!Directory.Exists(path))
        {
            logger.LogWarning("Profiles directory not found in archive: {Path}", path);
            return false;
        }

        // The destination directory must already exist; this method does not create it.
        if (!Directory.Exists(this.profileManager.Path))
        {
            logger.LogWarning("Profile manager path does not exist: {Path}", this.profileManager.Path);
            return false;
        }

        try
        {
            // Every existing profile with a non-empty id is deleted only once the archive has been
            // extracted and its platform checked. A single failed delete is logged and skipped.
            profileManager.ReloadProfiles();

            if (profileManager.Profiles != null)
            {
                foreach (var id in profileManager.Profiles.Select(it => it.Id).Where(it => it != Guid.Empty).ToList())
                {
                    try
                    {
                        profileManager.DeleteProfile(id);
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "Failed to delete existing profile: {ProfileId}", id);
                    }
                }
            }

            // Copy (non-destructively) the entire profiles directory back to the target
            // directory. This automatically overwrites and updates any existing files.
            DirectoryUtils.CopyDirectory(path, this.profileManager.Path, true);

            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to copy profiles directory from {Source} to {Destination}",
                path, this.profileManager.Path);
            return false;
        }
    }

    /// <summary>
    /// Gets the user sessions associated with the specified profile by reloading
    /// the profiles and the profile's session list.
    /// </summary>
    /// <param name="id">The unique identifier of the profile whose sessions to retrieve.</param>
    /// <returns>The collection of user sessions if the profile is found; otherwise null.</returns>
    private IEnumerable<UserSession>? GetUserSessionsForProfile(Guid id)
    {
        try
        {
            profileManager.ReloadProfiles();
            var profile = profileManager.Profiles?.FirstOrDefault(it => it.Id == id);
            if (profile == null)
            {
                logger.LogWarning("Profile not found after reload: {ProfileId}", id);
                return null;
            }

            profile.ReloadSessions();
            return profile.Sessions;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to get user sessions for profile: {ProfileId}", id);
            return null;
        }
    }
}
