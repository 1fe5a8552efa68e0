using LordaLin.Imms.Data.Entities;
using Microsoft.Maui.Storage;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// The app's log files (the rolling files under the cache directory's Logs folder), and their
/// copies in the file store for attaching to feedback.
/// </summary>
public sealed class LogFileProvider : ILogFileProvider
{
    private const string LogsDir = "Logs";
    private const string LogContentType = "text/plain";

    private readonly IFileSystem fileSystem;
    private readonly IFileManager fileManager;

    public LogFileProvider(IFileSystem fileSystem, IFileManager fileManager)
    {
        this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    }

    public IEnumerable<FileInfo> GetLogFiles()
    {
        var logsDirectory = new DirectoryInfo(Path.Combine(fileSystem.CacheDirectory, LogsDir));

        return logsDirectory.Exists
            ? logsDirectory.EnumerateFiles("*.log")
            : [];
    }

    /// <summary>
    /// Copies the log file into the file store, keyed by its hash, and returns its metadata; null
    /// when the file is gone. The logger keeps the file open, so it is read with shared access.
    /// </summary>
    public async Task<FileMetaData> GenerateFileMetaDataAsync(string logfilePath, CancellationToken ct = default)
    {
        if (!File.Exists(logfilePath))
        {
            return null!;
        }

        using var content = new MemoryStream();
        await using (var file = new FileStream(logfilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        {
            await file.CopyToAsync(content, ct);
        }

        content.Position = 0;
        var hash = fileManager.GetFileHash(content);
        content.Position = 0;
        await fileManager.Save(FileManagerType.File, content, hash, ct);

        return new FileMetaData
        {
            ContentType = LogContentType,
            Digest = hash,
            LastModified = File.GetLastWriteTime(logfilePath),
            OriginalName = Path.GetFileName(logfilePath),
            Size = content.Length,
        };
    }
}
