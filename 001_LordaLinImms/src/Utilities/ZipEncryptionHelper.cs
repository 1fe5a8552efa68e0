/*
 * Packs one file into a password-protected zip beside it, and refuses files whose compressed size
 * would pass a fixed cap. CreatePasswordProtectedZipAsync first checks the path. It then asks
 * EstimateCompressedSizeAsync to compress up to the first megabyte in memory and scale that ratio
 * to the whole file; an estimate above 90% of the cap throws ZipEncryptionHelperException.
 * Otherwise it streams the file into the zip while watching the output length, and deletes the zip
 * if the cap is passed or the call is cancelled. Both zips take their password from
 * GenerateLockingMechanismData. A missing file or an unexpected error while writing returns null
 * rather than throwing.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using ICSharpCode.SharpZipLib.Zip;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Provides a helper for creating password protected zip files.
/// </summary>
public static class ZipEncryptionHelper
{
    static ZipEncryptionHelper()
    {
        // Registers the code-page encodings, which .NET Core does not include by default, before
        // any member of this class runs its zip code.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
    }

    // Logger for diagnostic information.
    private static readonly ILogger Logger = Imms.Diagnostics.Logging.GetLogger(typeof(ZipEncryptionHelper));

    /// <summary>
    /// Maximum allowed zip file size in bytes (190MB).
    /// </summary>
    private const long MaxZipSizeBytes = 190 * 1024 * 1024;

    /// <summary>
    /// Size of the sample for compression ratio estimation in bytes (1MB).
    /// </summary>
    private const int SampleSizeBytes = 1024 * 1024;

    /// <summary>
    /// Safety margin multiplier applied to the size limit when checking the estimate (0.9 = 90% of the limit).
    /// </summary>
    private const double CompressionSafetyMargin = 0.9;

    /// <summary>
    /// Creates a password protected zip file from the given file.
    /// </summary>
    /// <param name="filePath">The path to the file to zip.</param>
    /// <param name="ct">Cancellation token to cooperatively cancel the operation.</param>
    /// <returns>Path to the created password protected zip file in the same directory as the source file.</returns>
    /// <exception cref="ArgumentException">Thrown when filePath is null or empty.</exception>
    public static async Task<string?> CreatePasswordProtectedZipAsync(string filePath, CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        if (!File.Exists(filePath))
        {
            Logger.LogError("The specified file does not exist: {FilePath}", filePath);
            return null;
        }

        var directory = Path.GetDirectoryName(filePath);
        if (string.IsNullOrWhiteSpace(directory))
        {
            Logger.LogError("Could not determine the directory for the file: {FilePath}", filePath);
            return null;
        }
        
        // Estimate compression ratio before creating the zip
        try
        {
            var estimatedCompressedSize = await EstimateCompressedSizeAsync(filePath, ct);
            var estimatedSizeMB = estimatedCompressedSize / (1024 * 1024);
            
            // The threshold is 199,229,440 × 0.9 = 179,306,496 bytes (about 171MB). The estimate
            // is checked against this lower figure, so an estimate slightly under the real cap is
            // still refused.
            if (estimatedCompressedSize > MaxZipSizeBytes * CompressionSafetyMargin)
            {
                Logger.LogWarning("Estimated compressed size {EstimatedSize}MB exceeds limit of {Limit}MB for file: {FilePath}", 
                    estimatedSizeMB, MaxZipSizeBytes / (1024 * 1024), filePath);
                throw new ZipEncryptionHelperException($"The estimated compressed file size ({estimatedSizeMB}MB) exceeds the limit of {MaxZipSizeBytes / (1024 * 1024)}MB. Database cannot be sent. Continuing will still send Technical Support without the database.");
            }
            
            Logger.LogInformation("Estimated compressed size {EstimatedSize}MB is within {Limit}MB limit, proceeding with zip creation", 
                estimatedCompressedSize / (1024 * 1024), MaxZipSizeBytes / (1024 * 1024));
        }
        catch (ZipEncryptionHelperException)
        {
            // Re-throw our own exceptions
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to estimate compressed size for {FilePath}, proceeding with creation anyway", filePath);
        }
        

        // For example, /data/app.db becomes /data/app_encrypted.zip. File.Create below overwrites
        // an existing zip of that name.
        var zipFileName = Path.GetFileNameWithoutExtension(filePath) + "_encrypted.zip";
        var zipFilePath = Path.Combine(directory, zipFileName);

        try
        {
            await using var fileOutputStream = File.Create(zipFilePath);
            await using var zipOutputStream = new ZipOutputStream(fileOutputStream);
            
            // The password is set before the entry is added so that the entry is written
            // encrypted. It is built the same way as in the estimate, so both zips carry the same
            // encryption overhead.
            zipOutputStream.Password = GenerateLockingMechanismData();
            zipOutputStream.SetLevel(9); // Maximum compression
            ct.ThrowIfCancellationRequested();
            
            var fileInfo = new FileInfo(filePath);
            var zipEntry = new ZipEntry(Path.GetFileName(filePath))
            {
                DateTime = fileInfo.LastWriteTime,
                Size = fileInfo.Length,
            };

            ct.ThrowIfCancellationRequested();
            
            await zipOutputStream.PutNextEntryAsync(zipEntry, ct);

            // The do-while ends only after a read returns 0, and that last pass writes an empty
            // slice. A 200,000-byte file takes reads of 65,536, 65,536, 65,536, 3,392 and 0 bytes.
            var buffer = new byte[65536];
            await using var fileStream = File.OpenRead(filePath);
            int sourceBytes;
            do
            {
                ct.ThrowIfCancellationRequested();
                sourceBytes = await fileStream.ReadAsync(buffer, ct).ConfigureAwait(false);
                await zipOutputStream.WriteAsync(buffer.AsMemory(0, sourceBytes), ct).ConfigureAwait(false);
                
                // Check size limit during compression
                if (fileOutputStream.Length > MaxZipSizeBytes)
                {
                    Logger.LogWarning("Zip file size {Size} bytes exceeds limit of {Limit} bytes for file: {FilePath} (estimation was incorrect)", 
                        fileOutputStream.Length, MaxZipSizeBytes, filePath);
                    await zipOutputStream.CloseEntryAsync(ct);
                    // Disposing the zip stream closes the file stream it wraps, so the File.Delete
                    // on the next line is not blocked by an open handle.
                    await zipOutputStream.DisposeAsync();
                    File.Delete(zipFilePath); // Clean up the oversized zip
                    throw new ZipEncryptionHelperException($"The zip file size exceeds the limit of {MaxZipSizeBytes / (1024 * 1024)}MB. Database cannot be sent. Continuing will still send Technical Support without the database.");
                }
            } while (sourceBytes > 0);

            await zipOutputStream.CloseEntryAsync(ct);
            await zipOutputStream.FinishAsync(ct);

            Logger.LogInformation("Created zip file {ZipPath} with size {Size} bytes", zipFilePath, fileOutputStream.Length);
            
        }
        catch (ZipEncryptionHelperException)
        {
            // Re-throw our own exceptions
            throw;
        }
        catch (OperationCanceledException)
        {
            // The using declarations in the try block have already been disposed by the time this
            // handler runs, so the partial zip is closed and can be deleted here.
            if (File.Exists(zipFilePath))
            {
                try
                {
                    File.Delete(zipFilePath);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "Failed to clean up cancelled zip file: {FilePath}", zipFilePath);
                }
            }
            throw;
        }
        catch (Exception ex)
        {
            // Unexpected failures return null, as a missing file does, so callers must handle both
            // a null result and ZipEncryptionHelperException.
            Logger.LogError(ex, "Failed to create encrypted zip file from file at: {FilePath}", filePath);
            return null;
        }
       
        return zipFilePath;
    }
    
    /// <summary>
    /// Concatenates four AppConstants character arrays, in a fixed order, into the zip password.
    /// Both the estimate and the real zip call this method, so they use the same password.
    /// </summary>
    private static string GenerateLockingMechanismData()
    {
        var result = new StringBuilder();

        AppendWithTransform(result, AppConstants.ThreadSafe, transformType: 0);
        AppendWithTransform(result, AppConstants.LabProof, transformType: 0);
        AppendWithTransform(result, AppConstants.CrystalBall, transformType: 0);
        AppendWithTransform(result, AppConstants.NorraTix, transformType: 0);

        return result.ToString();
    }

    /// <summary>
    /// Every call in this file passes transformType 0, which takes the default branch and appends
    /// the characters in their original order.
    /// </summary>
    private static void AppendWithTransform(StringBuilder sb, char[] chars, int transformType)
    {
        switch (transformType)
        {
            case 1:
                foreach (var c in chars)
                {
                    var temp = (char)(c + 1);
                    sb.Append((char)(temp - 1));
                }
                break;
            
            case 2:
                for (var i = chars.Length - 1; i >= 0; i--)
                {
                    sb.Append(chars[i]);
                }

                var start = sb.Length - chars.Length;
                var end = sb.Length - 1;
                while (start < end)
                {
                    (sb[start], sb[end]) = (sb[end], sb[start]);
                    start++;
                    end--;
                }
                break;
            
            default:
                foreach (var c in chars)
                {
                    sb.Append(c);
                }
                break;
        }
    }

    /// <summary>
    /// Estimates the compressed size of a file using sampling.
    /// </summary>
    private static async Task<long> EstimateCompressedSizeAsync(string filePath, CancellationToken ct = default)
    {
        // Compresses at most the first SampleSizeBytes of the file into a throwaway in-memory zip,
        // using the same password and level 9. It then scales the resulting ratio to the full file
        // length. The estimate assumes that the rest of the file compresses like its beginning.
        var fileInfo = new FileInfo(filePath);
        var fileSize = fileInfo.Length;
        
        // Sample the beginning of the file
        var sampleSize = Math.Min(SampleSizeBytes, fileSize);
        
        // Create a temporary zip with just the sample
        using var memoryStream = new MemoryStream();
        await using var zipStream = new ZipOutputStream(memoryStream)
        {
            Password = GenerateLockingMechanismData()
        };

        zipStream.SetLevel(9);
        var entry = new ZipEntry("sample")
        {
            DateTime = fileInfo.LastWriteTime,
            Size = sampleSize,
        };

        await zipStream.PutNextEntryAsync(entry, ct);

        var buffer = new byte[8192];
        await using var fileStream = File.OpenRead(filePath);
        var totalRead = 0;

        // The sample is at most 1MB, so the int cast below cannot overflow. The loop stops early
        // if the file turns out shorter than its recorded length.
        while (totalRead < sampleSize)
        {
            ct.ThrowIfCancellationRequested();

            var toRead = Math.Min(buffer.Length, (int)(sampleSize - totalRead));
            var bytesRead = await fileStream.ReadAsync(buffer, 0, toRead, ct);

            if (bytesRead == 0)
                break;

            await zipStream.WriteAsync(buffer, 0, bytesRead, ct);
            totalRead += bytesRead;
        }

        await zipStream.CloseEntryAsync(ct);
        await zipStream.FinishAsync(ct);

        // This length includes the zip headers and the encryption header as well as the compressed
        // data, so small samples make the ratio look worse than the data alone would.
        var sampleCompressedSize = memoryStream.Length;

        // Calculate compression ratio and estimate full file size
        var compressionRatio = (double)sampleCompressedSize / totalRead;
        // For example, with a 524,288,000-byte file whose 1,048,576-byte sample compresses to
        // 307,200 bytes, the ratio is 0.29296875. The estimate is 153,600,000 bytes, which is
        // under the 179,306,496-byte threshold, so zip creation proceeds.
        var estimatedCompressedSize = (long)(fileSize * compressionRatio);

        Logger.LogDebug("Compression estimation: Sample {SampleSize} bytes compressed to {CompressedSize} bytes (ratio: {Ratio:F3}). " +
            "Estimated full size: {EstimatedSize} bytes for {FileSize} byte file",
            totalRead, sampleCompressedSize, compressionRatio, estimatedCompressedSize, fileSize);

        return estimatedCompressedSize;
    }
    
}

/// <summary>
/// Exception thrown when zip encryption operations fail.
/// </summary>
public class ZipEncryptionHelperException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ZipEncryptionHelperException"/> class.
    /// </summary>
    /// <param name="message">The exception message.</param>
    public ZipEncryptionHelperException(string message) : base(message)
    {
    }
}
