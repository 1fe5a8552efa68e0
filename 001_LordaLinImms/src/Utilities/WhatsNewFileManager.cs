/*
 * Stores what's-new media files under the current user session's directory, at the session path,
 * then WhatsNewFileManager, then the app version, then the media id, and answers whether such a
 * file exists and where it is. Save creates the version directory when needed, copies the given
 * stream into a newly created file at that path and posts a saved event whose task is not awaited.
 * Paths are rebuilt from the session on each call, so they follow whichever session
 * IHasUserSession holds at that moment.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public sealed class WhatsNewFileManager : IWhatsNewFileManager
{
    private const string WhatsNewFileManagerPath = "WhatsNewFileManager";
    private readonly IHasUserSession hasUserSession;
    private readonly IEventBus eventBus;

    public WhatsNewFileManager(IHasUserSession hasUserSession, IEventBus eventBus)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    /// <summary>
    /// Read from the session on every access rather than cached.
    /// </summary>
    private string BaseDirectory => Path.Combine(hasUserSession.UserSession.Path, WhatsNewFileManagerPath);

    public async Task Save(
        string appVersion,
        string mediaId,
        Stream stream,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(appVersion);
        ArgumentNullException.ThrowIfNull(mediaId);
        ArgumentNullException.ThrowIfNull(stream);

        // CreateDirectory is only reached when the directory is missing, so a repeated save reuses
        // the existing version folder.
        string directoryPath = GenerateDirectoryPath(appVersion);
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        string filePath = GenerateFilePath(appVersion, mediaId);
        // File.Create replaces any earlier file for the same version and media id.
        await using FileStream file = File.Create(filePath);
        await stream.SafeCopyToAsync(file, ct);

        // The posted task is passed to RunAndForget instead of being awaited, so Save returns
        // without waiting for event handlers.
        eventBus.Post(new WhatsNewFileSavedEvent(appVersion, mediaId, filePath)).RunAndForget();
    }

    public bool Exists(string appVersion, string mediaId)
    {
        ArgumentNullException.ThrowIfNull(appVersion);
        ArgumentNullException.ThrowIfNull(mediaId);

        var filePath = GenerateFilePath(appVersion, mediaId);
        // Only checks that a file is at the path; it does not look at its content or size.
        return File.Exists(filePath);
    }

    /// <summary>
    /// Returns the path whether or not a file has been saved there.
    /// </summary>
    public string GetFilePath(string appVersion, string mediaId)
    {
        ArgumentNullException.ThrowIfNull(appVersion);
        ArgumentNullException.ThrowIfNull(mediaId);

        return GenerateFilePath(appVersion, mediaId);
    }

    private string GenerateFilePath(string appVersion, string mediaId)
    {
        // The version and media id become path segments as given.
        return Path.Combine(BaseDirectory, appVersion, mediaId);
    }

    private string GenerateDirectoryPath(string appVersion)
    {
        return Path.Combine(BaseDirectory, appVersion);
    }
}
