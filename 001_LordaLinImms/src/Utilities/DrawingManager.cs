/*
 * Stores each downloaded drawing on disk under the session path, in DrawingManager/<id>/, which
 * holds FloorPlan.splnx and a text digest of its hash. Save writes both files, then runs device
 * connection processing (skipped for production-cell sessions) and posts a saved event. Parse
 * repeats the processing and posts a parsed event for a file already on disk. DigestMatch compares
 * a new hash with the stored digest, and Remove deletes the digest before the directory. The load
 * methods open the stored file and return null rather than throwing when it is missing or
 * unreadable.
 */
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;

using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Utilities;

public sealed class DrawingManager : IDrawingManager
{
    private const string DrawingManagerPath = "DrawingManager";
    private const string SplnxFileName      = "FloorPlan.splnx";
    private const string DigestFileName     = "DigestWhenDownloaded.txt";

    private readonly IHasUserSession                 hasUserSession;
    private readonly IEventBus                       eventBus;
    private readonly IDeviceConnectionsProcessor     deviceConnectionsProcessor;
    /// <summary>
    /// Recomputed on every access from the current user session, so all paths follow whichever
    /// session is active.
    /// </summary>
    private          string                          BaseDirectory => Path.Combine(hasUserSession.UserSession.Path, DrawingManagerPath);
    private readonly ILogger<DrawingManager>         logger = Logging.GetLogger<DrawingManager>();

    public DrawingManager(IHasUserSession hasUserSession, IEventBus eventBus, IDeviceConnectionsProcessor deviceConnectionsProcessor)
    {
        this.hasUserSession             = hasUserSession             ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.eventBus                   = eventBus                   ?? throw new ArgumentNullException(nameof(eventBus));
        this.deviceConnectionsProcessor = deviceConnectionsProcessor ?? throw new ArgumentNullException(nameof(deviceConnectionsProcessor));
    }

    public async Task Save(long drawingId, Stream stream, byte[] hash, CancellationToken ct = default)
    {
        if (stream is null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        if (hash is null)
        {
            throw new ArgumentNullException(nameof(hash));
        }

        var drawingDirectory = GenerateDirectoryPath(drawingId);

        if (!Directory.Exists(drawingDirectory))
        {
            Directory.CreateDirectory(drawingDirectory);
        }

        var path = GenerateSplnxFilePath(drawingId);

        // File.Create truncates any earlier copy, and the using block closes the file before the
        // digest is written.
        await using (var file = File.Create(path))
        {
            await stream.SafeCopyToAsync(file, ct);
        }

        // The digest is written only after the copy completes; a hash of bytes AB 01 is stored as
        // the text AB01.
        await File.WriteAllTextAsync(GenerateDigestFilePath(drawingId), ConvertHash(hash), Encoding.UTF8, ct);

        if (hasUserSession.UserSession.DataLoaderType != DataLoaderType.ProductionCell)
        {
            await deviceConnectionsProcessor.ProcessDrawingAssemblyConnectionsAsync(drawingId, this, ct);
        }

        // The event is posted without being awaited, so Save can return before its handlers run.
        eventBus.Post(new DrawingSavedEvent(drawingId)).RunAndForget(false);
    }

    public bool Exists(long drawingId)
    {
        var path = GenerateDirectoryPath(drawingId);
        
        // An empty directory counts as absent, matching how GetExistingDrawingIds skips it.
        return Directory.Exists(path) && Directory.EnumerateFileSystemEntries(path).Any();
    }

    public IReadOnlySet<long> GetExistingDrawingIds()
    {
        if (!Directory.Exists(BaseDirectory))
        {
            return new HashSet<long>();
        }

        var ids = new HashSet<long>();

        foreach (var directory in Directory.EnumerateDirectories(BaseDirectory))
        {
            var directoryName = Path.GetFileName(directory);

            // The name must round-trip exactly: 007 or +7 parse to 7 but are skipped, so only
            // canonical names like 7 map back to a drawing id; empty directories are ignored as
            // well.
            if (!long.TryParse(directoryName, out var drawingId) || directoryName != drawingId.ToString() || !Directory.EnumerateFileSystemEntries(directory).Any())
            {
                continue;
            }

            ids.Add(drawingId);
        }

        return ids;
    }

    public void Remove(IEnumerable<long> drawingIds)
    {
        ArgumentNullException.ThrowIfNull(drawingIds);

        foreach (var drawingId in drawingIds)
        {
            var path = GenerateDirectoryPath(drawingId);

            if (!Directory.Exists(path))
            {
                continue;
            }

            var digestPath = GenerateDigestFilePath(drawingId);

            // The digest goes first. If it survives, the directory is left whole and a warning is
            // logged. Once the digest is gone, a directory that then fails to delete can no longer
            // pass DigestMatch.
            digestPath.SafeDelete();

            if (File.Exists(digestPath))
            {
                logger.LogWarning("Skipping drawing directory delete because digest file could not be deleted for drawing {DrawingId}", drawingId);

                continue;
            }

            if (!path.SafeDeleteDirectory())
            {
                logger.LogWarning("Failed to delete drawing directory for drawing {DrawingId}", drawingId);
            }
        }
    }

    public async Task Parse(long drawingId, CancellationToken ct = default)
    {
        if (drawingId is default(long))
        {
            throw new InvalidOperationException($"{nameof(drawingId)} == default");
        }

        var path = GenerateSplnxFilePath(drawingId);
        
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        if (hasUserSession.UserSession.DataLoaderType != DataLoaderType.ProductionCell)
        {
            // Runs the same connection processing that Save does, here for a drawing file already
            // on disk.
            await deviceConnectionsProcessor.ProcessDrawingAssemblyConnectionsAsync(drawingId, this, ct);
        }

        eventBus.Post(new DrawingParsedEvent(drawingId)).RunAndForget(false);
    }

    public bool DigestMatch(long drawingId, byte[] hash)
    {
        if (hash is null)
        {
            throw new ArgumentNullException(nameof(hash));
        }

        // A missing or empty directory, or a missing digest file, means no match, and nothing is
        // read.
        if (!Exists(drawingId) || !DigestFileExists(drawingId))
        {
            return false;
        }

        try
        {
            var f = File.ReadAllText(GenerateDigestFilePath(drawingId));

            // The comparison is ordinal and case-sensitive against the uppercase, dash-free text
            // that ConvertHash produced in Save.
            return f.Equals(ConvertHash(hash));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            ExceptionHandler.OnIgnoredException(e);

            logger.LogWarning(e, "Could not read digest file for drawing {DrawingId}; treating as digest mismatch so it is re-downloaded", drawingId);

            return false;
        }
    }

    public async Task<SplnxDocumentModel?> LoadDocument(long drawingSyncId, bool loadImage = true, bool forceLoadImage = false, CancellationToken ct = default)
    {
        // Cancellation before the file is opened throws. Any exception during loading,
        // cancellation included, is reported as ignored and turned into null.
        ct.ThrowIfCancellationRequested();

        var path = GenerateSplnxFilePath(drawingSyncId);

        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            await using var fileStream = File.OpenRead(path);

            return await SplnxDocumentModel.LoadAsync(fileStream, loadImage, forceLoadImage, ct);
        }
        catch (Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);

            return null;
        }
    }

    public async Task<byte[]?> LoadThumbnail(long drawingSyncId, CancellationToken ct = default)
    {
        var path = GenerateSplnxFilePath(drawingSyncId);

        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            await using var fileStream = File.OpenRead(path);

            return await SplnxDocumentModel.LoadThumbnailAsync(fileStream, ct);
        }
        catch (OperationCanceledException)
        {
            // Cancellation yields null without going through OnIgnoredException.
            return null; 
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);

            return null;
        }
    }

    public int GetSplnxFilesCount()
    {
        if (!Directory.Exists(BaseDirectory))
        {
            return 0;
        }

        // Counts every entry directly under the base directory, meaning the per-drawing
        // directories and anything else there, not the .splnx files themselves.
        return Directory.EnumerateFileSystemEntries(BaseDirectory).Count();
    }

    public bool HasSplnxFiles()
    {
        if (!Directory.Exists(BaseDirectory))
        {
            return false;
        }

        // Stops at the first entry instead of counting them all as the interface default would.
        return Directory.EnumerateFileSystemEntries(BaseDirectory).Any();
    }

    private bool DigestFileExists(long drawingId)
    {
        var path = GenerateDigestFilePath(drawingId);

        return File.Exists(path);
    }

    private string GenerateSplnxFilePath(long drawingId) => Path.Combine(BaseDirectory, drawingId.ToString(), SplnxFileName);
    private string GenerateDigestFilePath(long drawingId) => Path.Combine(BaseDirectory, drawingId.ToString(), DigestFileName);
    private string GenerateDirectoryPath(long drawingId) => Path.Combine(BaseDirectory, drawingId.ToString());

    /// <summary>
    /// BitConverter.ToString gives uppercase pairs separated by dashes, such as AB-01; removing the
    /// dashes yields the stored digest text.
    /// </summary>
    private static string ConvertHash(byte[] hash) => BitConverter.ToString(hash).Replace("-", string.Empty);
}
