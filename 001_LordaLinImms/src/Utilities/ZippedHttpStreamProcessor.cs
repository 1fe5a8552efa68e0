using System.Diagnostics;
using System.IO.Compression;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Provides methods for processing and saving files from ZIP archives downloaded via HTTP streams.
/// </summary>
/// <remarks>This class is intended for scenarios where large ZIP files need to be extracted and written to
///     storage efficiently, using temporary files to minimize memory usage. All methods are thread-safe and can be used
///     in asynchronous workflows. This class is not intended to be instantiated.</remarks>
public static class ZippedHttpStreamProcessor
{
    static readonly ILogger Logger = Logging.GetLogger(typeof(ZippedHttpStreamProcessor));

    /// <summary>
    ///     Processes a ZIP file downloaded via {result} and saves its contents to the specified {fileManager}.
    ///     Files within the ZIP archive that match digests in {job.ZipIdDigests} are saved.
    /// </summary>
    /// <remarks>This method writes the HTTP response stream to a temporary file to minimize memory usage, then
    ///     processes the ZIP archive and saves matching entries using the provided file manager. If the operation is
    ///     cancelled via {ct}, processing stops and resources are released. Use this method to efficiently extract and
    ///     save large ZIP files without loading the entire archive into memory.</remarks>
    /// <param name="job">
    ///     The job containing the location to save downloaded files and the mapping of ZIP entry IDs to their
    ///     expected digests.
    /// </param>
    /// <param name="result">
    ///     The HTTP result containing the stream of the ZIP file to process. The stream must be readable and positioned at
    ///     the beginning of the ZIP data.
    /// </param>
    /// <param name="fileManager">
    ///     The file manager used to save extracted files and associate them with their corresponding digests.
    /// </param>
    /// <param name="ct">A cancellation token that can be used to cancel the processing operation before completion.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    /// <exception cref="ArgumentNullException">
    ///     Thrown if {job}, {result}, or {fileManager} is <see langword="null" />.
    /// </exception>
    /// <exception cref="OperationCanceledException">Thrown if the operation is cancelled using {ct}.</exception>
    public static async Task ProcessZipFileAsync(DownloadJob job, HttpResult<Stream> result,
                                                 IFileManager fileManager, CancellationToken ct)
    {
        // All three are checked before the temp file exists, so a null argument never leaves a
        // file behind.
        ArgumentNullException.ThrowIfNull(job);
        ArgumentNullException.ThrowIfNull(result);
        ArgumentNullException.ThrowIfNull(fileManager);

        // Elapsed covers both the download to disk and the extraction, not only the saving loop.
        var totalWatch = Stopwatch.StartNew();
        // Stays null until a temp path is created, so the finally block deletes only a path this
        // call assigned.
        string? zipFile = null;
        try
        {
            // The response is spooled to disk because ZipArchive needs a seekable stream to read
            // the central directory, and HTTP response streams usually cannot seek.
            zipFile = CreateTempFile();
            // The whole archive is written and flushed before it is reopened for reading.
            await WriteToFileAsync(result.Content, zipFile, ct);

            // These using declarations are disposed when the try block exits, before finally runs,
            // so the file is closed by the time it is deleted.
            await using var stream = File.OpenRead(zipFile);
            using var archive = new ZipArchive(stream);

            Logger.LogInformation("Job[#{Id}]: {Type}: saving {Count} files", job.Id, job.Type, archive.Entries.Count);

            foreach (var entry in archive.Entries)
            {
                // Entry names must be decimal ids, for example "1234". Entries whose name does not
                // parse, or whose id has no digest in the job, are skipped without logging.
                if (!long.TryParse(entry.Name, out var zipId) ||
                    !job.ZipIdDigests.TryGetValue(zipId, out var digest)) continue;

                // Each entry stream is disposed before the next entry is opened, so only one is
                // open at a time.
                await using var entryStream = entry.Open();
                // The file is stored under the digest the job maps to this id, not under the entry
                // name.
                await fileManager.Save(FileManagerType.File, entryStream, digest, ct);

                Logger.LogTrace("Job[#{Id}]: {Type}[#{EntityId}] --> Saved Zipped [{ZipId}]",
                    job.Id, job.Type, job.EntityId, zipId);
            }

            Logger.LogInformation("Job[#{Id}]: {Type}: saving completed. Elapsed: {Elapsed}",
                job.Id, job.Type, totalWatch.Elapsed);
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the spooled archive never
            // outlives the call.
            if (!string.IsNullOrWhiteSpace(zipFile))
                DeleteTempFile(zipFile);
        }
    }

    /// <summary>
    ///     Processes a ZIP archive downloaded via {result} and saves its contents as drawings.
    ///     Files within the ZIP archive that match digests in {job.ZipIdDigests} are saved.
    /// </summary>
    /// <param name="job">
    ///     The job containing the location to save downloaded files and the mapping of ZIP entry IDs to their
    ///     expected digests.
    /// </param>
    /// <param name="result">
    ///     The HTTP result containing the stream of the ZIP file to process. The stream must be readable and positioned at
    ///     the beginning of the ZIP data.
    /// </param>
    /// <param name="drawingManager">The drawing manager responsible for managing and persisting the extracted drawings.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the processing operation before completion.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    /// <exception cref="ArgumentNullException">
    ///     Thrown if {job}, {result}, or {drawingManager} is <see langword="null" />.
    /// </exception>
    /// <exception cref="OperationCanceledException">Thrown if the operation is cancelled using {ct}.</exception>
    public static async Task ProcessZipDrawingAsync(DownloadJob job, HttpResult<Stream> result,
                                                    IDrawingManager drawingManager, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(job);
        ArgumentNullException.ThrowIfNull(result);
        ArgumentNullException.ThrowIfNull(drawingManager);

        var totalWatch = Stopwatch.StartNew();
        string? zipFile = null;
        try
        {
            // Same spool-to-disk approach as ProcessZipFileAsync, because ZipArchive needs a
            // seekable stream.
            zipFile = CreateTempFile();
            await WriteToFileAsync(result.Content, zipFile, ct);

            await using var stream = File.OpenRead(zipFile);
            using var archive = new ZipArchive(stream);

            Logger.LogInformation("Job[#{Id}]: {Type}: saving {Count} files", job.Id, job.Type, archive.Entries.Count);

            foreach (var entry in archive.Entries)
            {
                // Only entries named by an id that the job maps to a digest are saved as drawings.
                if (!long.TryParse(entry.Name, out var zipId) ||
                    !job.ZipIdDigests.TryGetValue(zipId, out var digest)) continue;

                await using var entryStream = entry.Open();
                // The drawing is keyed by its zip id, with the digest passed alongside.
                await drawingManager.Save(zipId, entryStream, digest, ct);

                Logger.LogTrace("Job[#{Id}]: {Type}[#{EntityId}] --> Saved Zipped [{ZipId}]",
                    job.Id, job.Type, zipId, zipId);
            }

            Logger.LogInformation("Job[#{Id}]: {Type}: saving completed. Elapsed: {Elapsed}",
                job.Id, job.Type, totalWatch.Elapsed);
        }
        finally
        {
            if (!string.IsNullOrWhiteSpace(zipFile))
                DeleteTempFile(zipFile);
        }
    }

    /// <summary>
    /// A new GUID name per call keeps concurrent jobs from sharing a file. CreateDirectory does
    /// nothing if the directory already exists.
    /// </summary>
    static string CreateTempFile()
    {
        var directory = Path.GetTempPath();
        Directory.CreateDirectory(directory);
        return Path.Combine(directory, Guid.NewGuid().ToString());
    }

    static async Task WriteToFileAsync(Stream source, string destination, CancellationToken ct)
    {
        // File.Create truncates any existing file at this path.
        await using var zipStream = File.Create(destination);

        await source.SafeCopyToAsync(zipStream, ct);
        await zipStream.FlushAsync(ct);
    }

    static void DeleteTempFile(string filePath)
    {
        // A missing file is not an error, so deleting twice is harmless.
        if (File.Exists(filePath))
            File.Delete(filePath);
    }
}
