/*
 * Exports one user profile as a zip in the Documents folder. Archive keeps the screen awake, runs
 * the work on a thread pool task, and maps the outcome to true, false, or null on cancellation.
 * The work builds an inner zip in a temp folder holding profile files, metadata, preferences and
 * optional cookies and OAuth data. It writes an HMAC of that zip beside it, then zips both into
 * the final file. Subclasses supply only the platform's preference file paths.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.IO.Compression;

namespace LordaLin.Imms.Utilities;



/// <summary>
/// Options are init-only; Default leaves ArchiveSecureStorage false, so cookies and OAuth data are
/// left out unless a caller asks for them.
/// </summary>
public sealed class UserProfileArchiveOptions()
{
    public static UserProfileArchiveOptions Default { get; } = new();

    public bool ArchiveSecureStorage { get; init; }
}

public abstract class UserProfileArchiver : IUserProfileArchiver
{
    #region Construction and Destruction

    protected UserProfileArchiver(
        IUserProfileManager profileManager,
        IOAuthSecureStorage oAuthSecureStorage,
        IFileSystem fileSystem,
        IAppInfo appInfo,
        IDeviceInfo deviceInfo,
        IDeviceDisplayManager deviceDisplayManager)
    {
        this.profileManager = profileManager ?? throw new ArgumentNullException(nameof(profileManager));
        this.oAuthSecureStorage = oAuthSecureStorage ?? throw new ArgumentNullException(nameof(oAuthSecureStorage));
        FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        AppInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
        this.deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
        this.deviceDisplayManager = deviceDisplayManager ?? throw new ArgumentNullException(nameof(deviceDisplayManager));
        DocumentsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns true on success. Returns false when the Documents folder, profile or a session is
    /// missing, or on any non-cancellation exception, which goes to
    /// ExceptionHandler.OnIgnoredException. Returns null when cancelled, including before Task.Run
    /// starts.
    /// </summary>
    public async Task<bool?> Archive(
        Guid id,
        UserProfileArchiveOptions? options = null,
        CancellationToken ct = default)
    {
        // The screen lock is disabled for the whole run and re-enabled in finally whatever the
        // outcome.
        deviceDisplayManager.SetScreenLockDisabled(true);
        try
        {
            return await Task.Run(async () => await DoArchiveProfileAsync(id, options, ct), ct);
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception exception)
        {
            ExceptionHandler.OnIgnoredException(exception);
            return false;
        }
        finally
        {
            deviceDisplayManager.SetScreenLockDisabled(false);
        }
    }

    #endregion

    #region Privates and internals

    private readonly ILogger logger = Diagnostics.Logging.GetLogger<UserProfileArchiver>();

    private readonly IUserProfileManager profileManager;

    private readonly IOAuthSecureStorage oAuthSecureStorage;

    protected readonly IFileSystem FileSystem;

    protected readonly IAppInfo AppInfo;

    private readonly IDeviceInfo deviceInfo;

    private readonly IDeviceDisplayManager deviceDisplayManager;

    protected string DocumentsFolderPath { get; }

    /// <summary>
    /// Produces Documents/&lt;name&gt;-&lt;UTC timestamp&gt;.zenvivanarchive. It holds two
    /// entries: the inner profile zip, named by profile id, and a ".verify" HMAC of that zip.
    /// </summary>
    private async Task<bool> DoArchiveProfileAsync(
        Guid id,
        UserProfileArchiveOptions? options = null,
        CancellationToken ct = default)
    {
        if (!Directory.Exists(DocumentsFolderPath))
        {
            return false;
        }

        ct.ThrowIfCancellationRequested();

        options ??= UserProfileArchiveOptions.Default;

        profileManager.ReloadProfiles();

        var profile = profileManager.Profiles.FirstOrDefault(it => it.Id == id);
        if (profile == null)
        {
            return false;
        }

        profile.ReloadSessions();

        // The name comes from the session with the earliest LastActive. Example: user name "a b",
        // authority "x.y.com" and version 2 give "a b@x-2", then "a_b@x-2" after the space
        // replacement. A session without a Uri uses "unknown". No sessions means no name and a
        // false result.
        var archiveName = profile.Sessions.OrderBy(it => it.LastActive)
            .Select(it => $"{it.UserName}@{(it.Uri?.Authority.Split('.').FirstOrDefault() ?? "unknown")}-{it.Version}")
            .FirstOrDefault();
        if (archiveName == null)
        {
            return false;
        }

        archiveName = FileNameValidator.GetSafeFilename(archiveName.Replace(" ", "_"));

        // The staging folder is emptied first so leftovers from an earlier run cannot end up in
        // the archive.
        var archivePath = Path.Combine(Path.GetTempPath(), archiveName);
        if (Directory.Exists(archivePath))
        {
            Directory.Delete(archivePath, true);
        }
        Directory.CreateDirectory(archivePath);
        try
        {
            // The inner zip is written straight into the staging folder as a file named by profile
            // id, next to ".verify"; these are the only two entries, which the validator requires.
            var profileArchiveFilePath = await WriteProfileAsync(archivePath, profile, options, ct);

            var validationFilePath = Path.Combine(archivePath, ".verify");
            // The HMAC covers the finished inner zip file, so that file must not change
            // afterwards.
            var validationHmac = FileUtils.CalculateHmac(profileArchiveFilePath, "ARCHIVE_HMAC_KEY_PLACEHOLDER");
            await File.WriteAllTextAsync(validationFilePath, validationHmac, System.Text.Encoding.UTF8, ct);

            // The timestamp has second resolution, so two archives of one profile in the same
            // second share a path. The old file is deleted because ZipFile.CreateFromDirectory
            // throws when the destination exists.
            var archiveZipPath = Path.Combine(DocumentsFolderPath,
                $"{archiveName}-{DateTime.UtcNow:yyyyMMddTHHmmss}{".zenvivanarchive"}");
            if (File.Exists(archiveZipPath))
            {
                File.Delete(archiveZipPath);
            }

            // includeBaseDirectory is false, so both entries sit at the zip root without a folder
            // prefix.
            ZipFile.CreateFromDirectory(archivePath, archiveZipPath, CompressionLevel.Optimal, false);

            logger.LogInformation("Archived profile: {ArchiveZipPath}", archiveZipPath);
            return true;
        }
        finally
        {
            // Cleanup failures are only logged so they neither hide the result nor replace an
            // exception already in flight.
            try
            {
                if (Directory.Exists(archivePath))
                {
                    Directory.Delete(archivePath, true);
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Failed to clean up temporary archive directory: {ArchivePath}", archivePath);
            }
        }
    }

    /// <summary>
    /// The inner zip contains ".metadata", "Profiles/&lt;id&gt;/" with a copy of the profile
    /// folder, "Preferences/" and, when requested, ".cookies" and ".oauth". The staging folder is
    /// named by profile id under the temp path and is removed afterwards. The returned path points
    /// at the zip inside archivePath.
    /// </summary>
    private async Task<string> WriteProfileAsync(
        string archivePath,
        UserProfile profile,
        UserProfileArchiveOptions? options,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var profileId = profile.Id.ToString();
        var path = Path.Combine(Path.GetTempPath(), profileId);
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);

            await WriteMetadataFileAsync(path, ct);

            var profilePath = Path.Combine(path, "Profiles", profile.Id.ToString());
            DirectoryUtils.CopyDirectory(profile.Path, profilePath, true, ct);

            WritePreferences(path, profile);

            await WriteSecureStorageIfNeeded(path, profile, options, ct);

            var profileArchiveFilePath = Path.Combine(archivePath, profileId);
            ZipFile.CreateFromDirectory(path, profileArchiveFilePath);

            return profileArchiveFilePath;
        }
        finally
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Failed to clean up temporary profile directory: {Path}", path);
            }
        }
    }

    /// <summary>
    /// Files are copied flat by file name, so two sources sharing a name overwrite each other and
    /// the later one wins. Missing files are skipped, and copy failures are logged without stopping
    /// the archive. The Preferences folder is created even when nothing is copied.
    /// </summary>
    private void WritePreferences(string path, UserProfile profile)
    {
        var preferencesPath = Path.Combine(path, "Preferences");
        Directory.CreateDirectory(preferencesPath);

        var preferenceFilePaths = GetPreferenceFilePaths(profile);
        foreach (var preferenceFilePath in preferenceFilePaths)
        {
            try
            {
                if (File.Exists(preferenceFilePath))
                {
                    File.Copy(preferenceFilePath, Path.Combine(preferencesPath, Path.GetFileName(preferenceFilePath)), true);
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Failed to copy preference file: {PreferenceFile}", preferenceFilePath);
            }
        }
    }

    /// <summary>
    /// Both maps are keyed by session id, and blank cookies are skipped. OAuth data is looked up by
    /// the session URI authority and kept only if at least one value is non-blank, so sessions on
    /// the same host each carry their own copy. A file is written only when its map has entries.
    /// </summary>
    private async Task WriteSecureStorageIfNeeded(
        string path,
        UserProfile profile,
        UserProfileArchiveOptions? options,
        CancellationToken ct)
    {
        if(options is not { ArchiveSecureStorage: true })
        {
            return;
        }

        ct.ThrowIfCancellationRequested();

        Dictionary<string, string> cookiesBySessionId = [];
        Dictionary<string, IDictionary<string, string>> oAuthDataBySessionId = [];

        foreach (var userSession in profile.Sessions)
        {
            var cookies = await userSession.GetCookiesAsync();
            if (!string.IsNullOrWhiteSpace(cookies))
            {
                cookiesBySessionId[userSession.Id.ToString()] = cookies;
            }

            var oauthIdentifier = userSession.Uri?.Authority;
            if (!string.IsNullOrWhiteSpace(oauthIdentifier))
            {
                var oAuthData = await oAuthSecureStorage.GetAllDataAsync(oauthIdentifier);
                if (oAuthData.Values.Any(it => !string.IsNullOrWhiteSpace(it)))
                {
                    oAuthDataBySessionId.TryAdd(userSession.Id.ToString(), oAuthData);
                }
            }
        }

        if (cookiesBySessionId.Count > 0)
        {
            var cookiesFilePath = Path.Combine(path, ".cookies");
            var cookiesJson = SimpleCoreJsonSerializer.Serialize(cookiesBySessionId);
            await File.WriteAllTextAsync(cookiesFilePath, cookiesJson, System.Text.Encoding.UTF8, ct);
        }

        if (oAuthDataBySessionId.Count > 0)
        {
            var oauthFilePath = Path.Combine(path, ".oauth");
            var oAuthJson = SimpleCoreJsonSerializer.Serialize(oAuthDataBySessionId);
            await File.WriteAllTextAsync(oauthFilePath, oAuthJson, System.Text.Encoding.UTF8, ct);
        }
    }

    /// <summary>
    /// The metadata holds just the platform name, serialized as a one-key JSON object.
    /// </summary>
    private async Task WriteMetadataFileAsync(string path, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var metadata = new Dictionary<string, string>
        {
            ["Platform"] = deviceInfo.Platform.ToString()
        };

        var metadataFilePath = Path.Combine(path, ".metadata");
        var metadataJson = SimpleCoreJsonSerializer.Serialize(metadata);
        await File.WriteAllTextAsync(metadataFilePath, metadataJson, System.Text.Encoding.UTF8, ct);
    }

    /// <summary>
    /// Returned paths may name files that do not exist; WritePreferences skips those.
    /// </summary>
    protected abstract IEnumerable<string> GetPreferenceFilePaths(UserProfile profile);

    #endregion
}
