/*
 * Checks whether a stored PDF contains the name tokens "/JavaScript" or "/JS" by streaming its
 * bytes in 64 KiB chunks. The public overload opens the file by digest through the file manager,
 * and any exception is logged and reported as false. The private overload reads at most 25 MiB and
 * carries the tail of each chunk into the next, so a marker split across a chunk boundary is still
 * found.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public static class PdfFileComplexityScanner
{
    private const int BufferSize = 65536;
    private static readonly byte[] JavaScriptMarker = "/JavaScript"u8.ToArray();
    private static readonly byte[] JsMarker = "/JS"u8.ToArray();
    private static readonly ILogger Logger = Logging.GetLogger(nameof(PdfFileComplexityScanner));

    public static bool HasComplexityMarkers(IFileManager fileManager, FileMetaData file)
    {
        ArgumentNullException.ThrowIfNull(fileManager);
        ArgumentNullException.ThrowIfNull(file);

        if (!file.IsPdf || file.Digest is null)
        {
            return false;
        }

        try
        {
            using var stream = fileManager.GetFileStream(FileManagerType.File, file.Digest);
            return HasComplexityMarkers(stream, file.Size);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Could not scan PDF complexity markers for {FileName}. Falling back to regular PDF display path.", file.OriginalName);
            return false;
        }
    }

    private static bool HasComplexityMarkers(Stream stream, long declaredSize)
    {
        ArgumentNullException.ThrowIfNull(stream);

        // The overlap is the longest marker length minus one: "/JavaScript" is 11 bytes, so 10
        // bytes are kept, enough for any marker split at a boundary.
        var overlapLength = Math.Max(JavaScriptMarker.Length, JsMarker.Length) - 1;
        var overlap = new byte[overlapLength];
        var overlapUsed = 0;
        var buffer = new byte[BufferSize + overlap.Length];
        // A declared size of zero or less, or one above the cap, scans up to 25 MiB.
        var remaining = declaredSize > 0 ? Math.Min(declaredSize, 25L * 1024 * 1024) : 25L * 1024 * 1024;

        while (remaining > 0)
        {
            if (overlapUsed > 0)
            {
                Array.Copy(overlap, 0, buffer, 0, overlapUsed);
            }

            var readLength = (int)Math.Min(BufferSize, remaining);
            var read = stream.Read(buffer, overlapUsed, readLength);
            // If the stream ends before the byte budget is used up, nothing more can match, so the
            // result is false.
            if (read <= 0)
            {
                return false;
            }

            var scanLength = overlapUsed + read;
            var scanSpan = buffer.AsSpan(0, scanLength);
            if (scanSpan.IndexOf(JavaScriptMarker) >= 0 || scanSpan.IndexOf(JsMarker) >= 0)
            {
                return true;
            }

            // Keeps the last min(10, scanLength) bytes; a final 4-byte read with no carried bytes
            // keeps just those 4.
            overlapUsed = Math.Min(overlapLength, scanLength);
            scanSpan[^overlapUsed..].CopyTo(overlap);
            remaining -= read;
        }

        return false;
    }
}
