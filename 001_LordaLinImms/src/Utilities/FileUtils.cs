/*
 * Saves a file through an IFileManager that keys stored content by its hash, and for images it
 * first applies the EXIF orientation so the stored pixels are upright. Non-image content and
 * images that need no transform go straight to DoSave. Other images are loaded from the local
 * path, rotated and flipped, and tagged with orientation 1. They are then re-encoded in the format
 * detected from the getStream content into a temp file, and a read stream over that file is handed
 * to DoSave. DoSave hashes the stream, rewinds or reopens it, reports the hash, saves the content
 * and builds the metadata.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.Processing;
using Image = SixLabors.ImageSharp.Image;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

public static class FileUtils
{
    private static readonly ILogger logger = Logging.GetLogger(typeof(FileUtils));

    /// <summary>
    /// The path is only read for images, to identify and load them, while getStream supplies format
    /// detection and the saved bytes. Both should therefore hold the same content. The method
    /// returns null when hashing fails or the stream cannot be rewound.
    /// </summary>
    public static async Task<FileMetaData?> SaveAsync(IFileManager fileManager, Func<Task<Stream>> getStream, string path, string fileName, string contentType, CancellationToken ct, Action<byte[], bool>? onFileHashComputed = null)
    {
        ArgumentNullException.ThrowIfNull(fileManager, nameof(fileManager));
        ArgumentNullException.ThrowIfNull(getStream, nameof(getStream));
        ArgumentException.ThrowIfNullOrWhiteSpace(path, nameof(path));

        // The match is case-sensitive, so "image/jpeg" takes the image path while "Image/JPEG" or
        // an empty type is saved as is.
        if (string.IsNullOrEmpty(contentType) || !contentType.StartsWith("image/"))
        {
            return await DoSave(fileManager, getStream, fileName, contentType, ct, onFileHashComputed);
        }

        Stopwatch? timer = Stopwatch.StartNew();
        logger.LogInformation(
            "FileUtils.SaveAsync image save started. FileName: {FileName}, Path: {Path}, ContentType: {ContentType}, Bytes: {Bytes}",
            fileName,
            path,
            contentType,
            GetFileLength(path));

        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(SaveAsync), "before Image.IdentifyAsync");
        // Identify reads only header and metadata, so the full pixel decode is paid only when a
        // transform is actually needed.
        IImageInfo imageInfo = await Image.IdentifyAsync(path, ct);
        logger.LogInformation(
            "FileUtils.SaveAsync Image.IdentifyAsync completed. FileName: {FileName}, Width: {Width}, Height: {Height}, ElapsedMs: {ElapsedMs}",
            fileName,
            imageInfo?.Width ?? 0,
            imageInfo?.Height ?? 0,
            timer.ElapsedMilliseconds);
        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(SaveAsync), "after Image.IdentifyAsync");
        // A missing EXIF profile or tag leaves the orientation null, which maps to "1" and so to
        // no transform.
        var orientation = imageInfo?.Metadata?.ExifProfile?.Values.FirstOrDefault(it => it.Tag == ExifTag.Orientation)?.GetValue()?.ToString();
        RotateMode rotateMode = GetRotateMode(orientation ?? "1");
        FlipMode flipMode = GetFlipMode(orientation ?? "1");

        // This covers orientation 1 and any value outside 2–8, so the original bytes are stored
        // unchanged.
        if (rotateMode == RotateMode.None && flipMode == FlipMode.None)
        {
            logger.LogInformation(
                "FileUtils.SaveAsync no orientation transform needed. FileName: {FileName}, ElapsedMs: {ElapsedMs}",
                fileName,
                timer.ElapsedMilliseconds);

            return await DoSave(fileManager, getStream, fileName, contentType, ct, onFileHashComputed);
        }

        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(SaveAsync), "before Image.LoadAsync");
        using Image image = await Image.LoadAsync(path, ct);
        logger.LogInformation(
            "FileUtils.SaveAsync Image.LoadAsync completed. FileName: {FileName}, Width: {Width}, Height: {Height}, ElapsedMs: {ElapsedMs}",
            fileName,
            image.Width,
            image.Height,
            timer.ElapsedMilliseconds);
        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(SaveAsync), "after Image.LoadAsync");

        image.Mutate(context =>
        {
            context.RotateFlip(rotateMode, flipMode);
        });
        logger.LogInformation(
            "FileUtils.SaveAsync orientation transform completed. FileName: {FileName}, Orientation: {Orientation}, RotateMode: {RotateMode}, FlipMode: {FlipMode}, ElapsedMs: {ElapsedMs}",
            fileName,
            orientation,
            rotateMode,
            flipMode,
            timer.ElapsedMilliseconds);
        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(SaveAsync), "after image mutate");
        // The tag is reset because the pixels are now upright. Keeping the old value would make
        // viewers rotate the image a second time.
        image.Metadata.ExifProfile?.SetValue(ExifTag.Orientation, (ushort)1);

        Stream fileStream = await getStream.Invoke();
        try
        {
            if (fileStream.CanSeek)
            {
                fileStream.Seek(0, SeekOrigin.Begin);
            }
            // The output format comes from the original content rather than the content type or
            // file name, so a JPEG stays a JPEG after rotation.
            IImageFormat? format = await Image.DetectFormatAsync(fileStream, ct);
            DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(SaveAsync), "before temp file image save");
            // A random name in the temp directory keeps concurrent saves apart. The encoded image
            // is buffered on disk instead of in memory.
            var tmpFile = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.img");
            try
            {
                await using (FileStream written = new(tmpFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await image.SaveAsync(written, format!, ct);
                }
                long bufferedLength = new FileInfo(tmpFile).Length;
                logger.LogInformation(
                    "FileUtils.SaveAsync temp file image save completed. FileName: {FileName}, BufferedBytes: {BufferedBytes}, ElapsedMs: {ElapsedMs}",
                    fileName,
                    bufferedLength,
                    timer.ElapsedMilliseconds);
                DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(SaveAsync), "after temp file image save");
                // The using declaration is scoped to this try block, so the stream is closed
                // before the finally block deletes the file. DoSave disposes it as well.
                await using FileStream readStream = new(tmpFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                // The lambda returns the same seekable stream on every call, so DoSave rewinds it
                // rather than reopening it.
                return await DoSave(fileManager, () => Task.FromResult<Stream>(readStream), fileName, contentType, ct, onFileHashComputed);
            }
            finally
            {
                try
                {
                    if (File.Exists(tmpFile))
                    {
                        File.Delete(tmpFile);
                    }
                }
                catch
                {
                    // best-effort
                }
            }
        }
        finally
        {
            // This stream was only used for format detection. The bytes that are saved come from
            // the temp file.
            await fileStream.DisposeAsync();
        }
    }

    /// <summary>
    /// The key must be Base64, and an invalid string throws FormatException. The result is 128
    /// lowercase hex characters (64 bytes).
    /// </summary>
    public static string CalculateHmac(string filePath, string key)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath, nameof(filePath));
        ArgumentException.ThrowIfNullOrWhiteSpace(key, nameof(key));
        using var hmac = new HMACSHA512(Convert.FromBase64String(key));
        using FileStream fileStream = File.OpenRead(filePath);
        var hash = hmac.ComputeHash(fileStream);
        return Convert.ToHexStringLower(hash);
    }

    /// <summary>
    /// The hash covers the stream from its current position to the end. The stream is neither
    /// rewound nor disposed here.
    /// </summary>
    public static string CalculateHmac(Stream fileStream, string key)
    {
        ArgumentNullException.ThrowIfNull(fileStream, nameof(fileStream));
        ArgumentException.ThrowIfNullOrWhiteSpace(key, nameof(key));
        using var hmac = new HMACSHA512(Convert.FromBase64String(key));
        var hash = hmac.ComputeHash(fileStream);
        return Convert.ToHexStringLower(hash);
    }

    /// <summary>
    /// The rotation is paired with GetFlipMode for the same value. For example, orientation 6 gives
    /// Rotate90 with no flip, and 5 gives Rotate90 with a horizontal flip.
    /// </summary>
    private static RotateMode GetRotateMode(string orientation)
    {
        return orientation switch
        {
            "2" => RotateMode.None,        // Flip Horizontal
            "3" => RotateMode.Rotate180,
            "4" => RotateMode.Rotate180,   // flip vertical is flip + 180
            "5" => RotateMode.Rotate90,
            "6" => RotateMode.Rotate90,
            "7" => RotateMode.Rotate90,
            "8" => RotateMode.Rotate270,
            _ => RotateMode.None
        };
    }

    /// <summary>
    /// Values 1 and anything outside 2–8 yield no flip, just as GetRotateMode yields no rotation
    /// for them.
    /// </summary>
    private static FlipMode GetFlipMode(string orientation)
    {
        return orientation switch
        {
            "2" => FlipMode.Horizontal,
            "3" => FlipMode.None,
            "4" => FlipMode.Horizontal,
            "5" => FlipMode.Horizontal,
            "6" => FlipMode.None,
            "7" => FlipMode.Vertical,
            "8" => FlipMode.None,
            _ => FlipMode.None
        };
    }

    /// <summary>
    /// The length is used only for logging, so a missing file or any I/O error reports 0 instead of
    /// failing the save.
    /// </summary>
    private static long GetFileLength(string path)
    {
        try
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }
        catch
        {
            return 0;
        }
    }

    private static async Task<FileMetaData?> DoSave(IFileManager fileManager, Func<Task<Stream>> getStream, string fileName, string contentType, CancellationToken ct, Action<byte[], bool>? onFileHashComputed)
    {
        // The first stream feeds the hash. It is kept for saving when seekable and otherwise
        // replaced by a second getStream call.
        Stream stream = await getStream.Invoke();
        try
        {
            // stream may be ownered by the caller and seeked to the end by the file manager
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }
            // A null hash ends the save with null before anything is stored.
            byte[]? fileHash = fileManager.GetFileHash(stream);
            if (fileHash == null)
            {
                logger.LogWarning("Failed to compute file hash while saving {FileName}", fileName);
                return null;
            }

            // Likely unnecessary since fileManager.GetFileHash eventually calls CalculateHash
            // but this ensures that we won't lose the stream when we reset its position
            // while other implementations may not, such as NonDisposingStream
            if (stream.CanSeek)
            {
                try
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }
                catch (IOException)
                {
                    logger.LogWarning("Stream unavailable when saving {FileName}", fileName);
                    return null;
                }
                catch (ObjectDisposedException)
                {
                    logger.LogWarning("Stream disposed when saving {FileName}", fileName);
                    return null;
                }
            }
            else
            {
                // A non-seekable stream cannot be rewound after hashing, so getStream must return
                // a fresh stream holding the same bytes on this second call.
                await stream.DisposeAsync();
                stream = await getStream.Invoke();
            }

            // Existence is checked before Save so the callback can tell new content from content
            // already stored under the same hash.
            bool fileAlreadyExisted = fileManager.Exists(FileManagerType.File, fileHash);
            onFileHashComputed?.Invoke(fileHash, fileAlreadyExisted);

            await fileManager.Save(FileManagerType.File, stream, fileHash, ct);

            return new FileMetaData
            {
                ContentType = contentType,
                Digest = fileHash,
                LastModified = DateTime.Now,
                OriginalName = fileName,
                Size = fileManager.GetFileSize(FileManagerType.File, fileHash),
            }.SetThumbnailSupported();
        }
        finally
        {
            // Whichever stream is current is disposed, including a reopened one and any stream the
            // caller handed in.
            await stream.DisposeAsync();
        }
    }
}
