/*
 * Stores files and thumbnails under the current user session's folder, named by the uppercase hex
 * form of a content hash. GetPath resolves a hash to a file: a two-character subfolder first, then
 * an older flat location, else it creates the subfolder and returns the new path. Save, Delete,
 * Exists, GetFileStream and GetFileSize all go through GetPath, so even a lookup can create
 * directories. GetFileHash computes the SHA-512 key used for these paths.
 */
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
namespace LordaLin.Imms.Utilities;

public sealed class FileManager(IHasUserSession hasUserSession) : IFileManager
{
    private const string FileManagerPath = "FileManager";
    private const string FilesDirectory = "Files";
    private const string ThumbnailsDirectory = "Thumbnails";
    private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    private readonly ILogger logger = Logging.GetLogger<FileManager>();

    private string BaseFilesDirectory => Path.Combine(BaseDirectory, FilesDirectory);

    private string BaseThumbnailsDirectory => Path.Combine(BaseDirectory, ThumbnailsDirectory);

    /// <summary>
    /// Read on each use, so paths follow whatever session is current at the time of the call.
    /// </summary>
    private string BaseDirectory => Path.Combine(hasUserSession.UserSession.Path, FileManagerPath);

    public bool Exists(FileManagerType type, byte[] hash) {
        if (!IsHashValid(hash)) {
            logger.LogWarning("FileManager.Exists called with invalid hash for {Type}. Length: {Length}", type, hash?.Length ?? 0);
            return false;
        }

        return File.Exists(GetPath(type, hash));
    }

    public string GetPath(FileManagerType type, byte[] hash)
    {
        ArgumentNullException.ThrowIfNull(hash);
        if (hash.Length < 2)
        {
            throw new NotSupportedException("hash.Length < 2");
        }
        var convertedHash = ConvertHash(hash);
        // For example, a hash starting with 0xAB, 0xCD becomes "ABCD…", and the file goes in
        // Files/AB/ABCD….
        var hashSubdir = convertedHash.Substring(0, 2);
        var path = (type switch
        {
            FileManagerType.File => Path.Combine(BaseFilesDirectory, hashSubdir, convertedHash),
            FileManagerType.Thumbnail => Path.Combine(BaseThumbnailsDirectory, hashSubdir, convertedHash),
            _ => throw new ArgumentOutOfRangeException(nameof(type))
        });

        if (File.Exists(path))
        {
            return path;
        }

        var alternativePath = type switch
        {
            FileManagerType.File => Path.Combine(BaseFilesDirectory, convertedHash),
            FileManagerType.Thumbnail => Path.Combine(BaseThumbnailsDirectory, convertedHash),
            _ => throw new ArgumentOutOfRangeException(nameof(type))
        };

        // fallback legacy location
        if (File.Exists(alternativePath))
        {
            return alternativePath;
        }

        // last chance will be created if not exists
        var directory = Path.GetDirectoryName(path);
        if (directory is not null)
        {
            Directory.CreateDirectory(directory);
        }

        return path;
    }

    public async Task Save(FileManagerType type, Stream stream, byte[] hash, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(hash);
        if (!IsHashValid(hash))
        {
            logger.LogWarning("FileManager.Save called with invalid hash for {Type}. Length: {Length}", type, hash.Length);
            return;
        }
        var path = GetPath(type, hash);
        // Content is keyed by hash, so an existing file is treated as already saved and the stream
        // is not read.
        if (path is null || File.Exists(path))
        {
            return;
        }

        try
        {
            await using FileStream file = File.Create(path);
            await stream.SafeCopyToAsync(file, ct);
            logger.LogDebug("Saved {Type}: {Hash}", type.ToString(), Convert.ToHexString(hash));
        }
        catch (Exception)
        {
            Delete(type, hash);
            throw;
        }
    }

    /// <summary>
    /// Errors go to ExceptionHandler instead of the caller, including a null hash, for which
    /// Convert.ToHexString throws.
    /// </summary>
    public void Delete(FileManagerType type, byte[] hash)
    {
        try
        {
            File.Delete(GetPath(type, hash));
            logger.LogDebug("Deleted {Type}: {Hash}", type.ToString(), Convert.ToHexString(hash));
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    public Stream GetFileStream(FileManagerType type, byte[] hash) {
        return File.OpenRead(GetPath(type, hash));
    }

    /// <summary>
    /// FileInfo.Length throws FileNotFoundException when nothing exists at the resolved path.
    /// </summary>
    public long GetFileSize(FileManagerType type, byte[] hash)
    {
        var path = GetPath(type, hash);
        FileInfo fileInfo = new(path);
        return fileInfo.Length;
    }

    public byte[]? GetFileHash(Stream? stream)
    {
        if (stream is null)
        {
            logger.LogWarning("FileManager.GetFileHash called with null stream");
            return null;
        }

        try {
            using var sha512 = SHA512.Create();

            // Hashes from the stream's current position to its end.
            var fileHash = sha512.ComputeHash(stream);
            if (!IsHashValid(fileHash))
            {
                logger.LogWarning("Invalid file hash computed. Length: {Length}", fileHash.Length);
                return null;
            }
            
            // Rewinding lets the caller reuse a seekable stream, for example to pass it to Save. A
            // non-seekable stream is left consumed.
            if (stream.CanSeek) {
                stream.Seek(0, SeekOrigin.Begin);
            }

            return fileHash;
        }
        catch (Exception ex) {
            logger.LogWarning(ex, "Failed to compute file hash");
            return null;
        }
    }

    private static string ConvertHash(byte[] hash)
    {
        // BitConverter gives pairs like "AB-CD". Removing the dashes yields "ABCD", used as both
        // the file name and its subfolder prefix.
        return BitConverter.ToString(hash).Replace("-", string.Empty);
    }

    private static bool IsHashValid(byte[]? hash) {
        return hash is not null && hash.Length > 0;
    }
}
