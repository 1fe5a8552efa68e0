/*
 * Builds a private, per-session web folder for an embedded browser PDF viewer and exposes it to
 * the browser through a custom https scheme. A one-slot semaphore lets only one session exist at a
 * time. AcquireSessionAsync takes that slot, sweeps leftover session folders, creates a GUID-named
 * folder, copies the viewer assets and writes a license file into it. It then returns a
 * PdfFileSession, whose Dispose deletes the folder and frees the slot. activePdfFormRoot is shared
 * with the scheme handler factory through Volatile reads and writes. File operations are retried
 * on transient I/O errors with exponential backoff.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;
using CefSharp;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class WinPdfFileHandler : IPdfFileHandler {
    private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<WinPdfFileHandler>();
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// Gate for the single live session. It is released only by ReleaseSession, either in the
    /// acquire failure path or in PdfFileSession.Dispose, so a session that is never disposed
    /// blocks every later AcquireSessionAsync.
    /// </summary>
    private readonly SemaphoreSlim sessionGate = new(1, 1);
    /// <summary>
    /// Each handler instance gets its own fresh GUID path under the temp folder. This class never
    /// creates that path, so requests resolved against it find no files.
    /// </summary>
    private readonly string inactivePdfFormRoot = Path.Combine(
        Path.GetTempPath(),
        "ZenviVan",
        "NoPdfSession",
        Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Root handed to the scheme handler while a session holds the gate, and null otherwise.
    /// Volatile access is used because the browser reads it from outside the acquiring flow.
    /// </summary>
    private string? activePdfFormRoot;

    private const string LicenseFileName = "license";
    private const string PdfFormPath = "PdfForm";
    private const string NutrientDirectory = @"Properties\assets\nutrient-web";
    private const string JavaScriptFileName = "nutrient-viewer.js";
    private const string LibraryDirectoryName = "nutrient-viewer-lib";
    private const string JqueryDirectory = @"Properties\assets\jquery";
    private const string JqueryFileName = "jquery.js";
    private const string PdfFormHostName = "www.pdfforms.example";
    private const string PdfFileName = "default.pdf";
    /// <summary>
    /// PDF copy retry schedule: six attempts with waits of 100, 200, 400, 800 and 1000 ms (the last
    /// capped from 1600), so at most 2500 ms of delay before the sixth failure is rethrown.
    /// </summary>
    private const int PdfCopyMaxAttempts = 6;
    private const int PdfCopyRetryDelayMilliseconds = 100;
    private const int PdfCopyMaximumRetryDelayMilliseconds = 1000;

    public WinPdfFileHandler(IHasUserSession hasUserSession) {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    }

    public async Task<IPdfFileSession> AcquireSessionAsync(string indexFileName, CancellationToken ct) {
        if (string.IsNullOrWhiteSpace(indexFileName)) throw new InvalidOperationException(nameof(indexFileName));

        // The wait sits outside the try block, so a cancelled wait throws without calling
        // ReleaseSession on a slot it never took.
        await sessionGate.WaitAsync(ct);
        string? pdfFormDirectory = null;
        try {
            var pdfFormRoot = GetPdfFormDirectory();
            // Runs on the thread pool. Because the gate is held, folders left by earlier sessions
            // whose deletion failed can be swept here without racing this handler's own live
            // session.
            await Task.Run(() => RemoveRetiredSessionDirectories(pdfFormRoot, ct), ct);
            ct.ThrowIfCancellationRequested();

            var sessionId = Guid.NewGuid().ToString("N");
            pdfFormDirectory = Path.Combine(pdfFormRoot, sessionId);
            // Published before the folder is filled. If any later step fails, the catch block's
            // ReleaseSession resets it to null.
            Volatile.Write(ref activePdfFormRoot, pdfFormRoot);
            ct.ThrowIfCancellationRequested();

            Directory.CreateDirectory(pdfFormDirectory);

            // Order of the copies: index page, viewer script, library files, license, jQuery. Each
            // copy overwrites an existing target and retries transient errors. Any failure falls
            // into the catch block.
            await CopyAssetFileAsync(pdfFormDirectory, indexFileName, ct, NutrientDirectory);
            await CopyAssetFileAsync(pdfFormDirectory, JavaScriptFileName, ct, NutrientDirectory);
            await CopyAssetDirectoryAsync(pdfFormDirectory, LibraryDirectoryName, ct);
            await CreateLicenseFileAsync(pdfFormDirectory, ct);
            await CopyAssetFileAsync(pdfFormDirectory, JqueryFileName, ct, JqueryDirectory);

            ct.ThrowIfCancellationRequested();
            return new PdfFileSession(this, pdfFormDirectory, sessionId, indexFileName);
        }
        catch {
            try {
                RemoveSessionDirectory(pdfFormDirectory);
            }
            catch (Exception cleanupException) {
                logger.LogWarning(cleanupException, "Failed to clean up an incomplete PDF session directory '{PdfFormDirectory}'", pdfFormDirectory);
            }
            finally {
                ReleaseSession();
            }

            throw;
        }
    }

    /// <summary>
    /// Resolved on each call from the current user session, for example a session path C:\s gives
    /// C:\s\PdfForm.
    /// </summary>
    public string GetPdfFormDirectory() => Path.Combine(hasUserSession.UserSession.Path, PdfFormPath);

    public CefCustomScheme GetCustomScheme() {
        return new CefCustomScheme {
            SchemeName = "https",
            SchemeHandlerFactory = new CefSharpSchemeHandlerFactory(PdfFormHostName, GetActivePdfFormRoot)
        };
    }

    private string GetActivePdfFormRoot() =>
        // No session => answer "not found" from a directory that will never match, never from the user's real PDF form directory.
        Volatile.Read(ref activePdfFormRoot) ?? inactivePdfFormRoot;

    private void ReleaseSession() {
        // The root is cleared before the gate is released. Otherwise this null write could land
        // after the next acquirer has published its own root and wipe it.
        Volatile.Write(ref activePdfFormRoot, null);
        sessionGate.Release();
    }

    /// <summary>
    /// Deletes only child folders whose names are exactly 32 characters and parse as a GUID in "N"
    /// format, which is the form session ids take. Folders containing a reparse point anywhere are
    /// kept and logged. I/O or access errors are logged per folder or for the whole enumeration.
    /// OperationCanceledException is not caught and propagates.
    /// </summary>
    private void RemoveRetiredSessionDirectories(string pdfFormRoot, CancellationToken ct) {
        try {
            foreach (var directory in Directory.EnumerateDirectories(pdfFormRoot)) {
                ct.ThrowIfCancellationRequested();
                var name = Path.GetFileName(directory);
                if (name.Length != 32 || !Guid.TryParseExact(name, "N", out _)) continue;

                try {
                    if (ContainsReparsePoint(directory, ct)) {
                        logger.LogWarning("Retained PDF session directory '{PdfFormDirectory}' because it contains a reparse point", directory);
                        continue;
                    }
                    ct.ThrowIfCancellationRequested();
                    RemoveSessionDirectory(directory);
                }
                catch (DirectoryNotFoundException) { }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
                    logger.LogWarning(ex, "Failed to inspect retained PDF session directory '{PdfFormDirectory}'", directory);
                }
            }
        }
        catch (DirectoryNotFoundException) { }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
            logger.LogWarning(ex, "Failed to enumerate retained PDF session directories under '{PdfFormRoot}'", pdfFormRoot);
        }
    }

    /// <summary>
    /// Depth-first walk that returns true at the first reparse point. It checks the folder itself
    /// first, and recurses into a subfolder only after that subfolder's own attributes showed no
    /// reparse flag.
    /// </summary>
    private static bool ContainsReparsePoint(string directory, CancellationToken ct) {
        ct.ThrowIfCancellationRequested();
        if (File.GetAttributes(directory).HasFlag(FileAttributes.ReparsePoint)) return true;

        foreach (var entry in Directory.EnumerateFileSystemEntries(directory)) {
            ct.ThrowIfCancellationRequested();
            var attributes = File.GetAttributes(entry);
            if (attributes.HasFlag(FileAttributes.ReparsePoint)) return true;
            if (attributes.HasFlag(FileAttributes.Directory) && ContainsReparsePoint(entry, ct)) return true;
        }

        return false;
    }

    /// <summary>
    /// Source is BaseDirectory/directory/subDirectory/fileName and target is
    /// pdfFormDirectory/subDirectory/fileName. A null subDirectory becomes empty, which
    /// Path.Combine skips, so a top-level asset lands directly in the session folder.
    /// </summary>
    private async Task CopyAssetFileAsync(string pdfFormDirectory, string fileName, CancellationToken ct, string directory = NutrientDirectory, string? subDirectory = null) {
        subDirectory ??= string.Empty;

        if (!string.IsNullOrEmpty(subDirectory)) {
            var fileTargetDir = Path.Combine(pdfFormDirectory, subDirectory);
            if (!Directory.Exists(fileTargetDir)) {
                Directory.CreateDirectory(fileTargetDir);
            }
        }
        var fileSourcePath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, directory, subDirectory, fileName)) ?? throw new ArgumentNullException("fileSourcePath");
        var fileTargetPath = Path.Combine(pdfFormDirectory, subDirectory, fileName);
        await ExecuteWithRetriesAsync(() => File.Copy(fileSourcePath, fileTargetPath, true), $"copy asset file '{fileTargetPath}'", ct);
    }

    /// <summary>
    /// Copies only the files directly inside the library folder, one at a time. Each file keeps the
    /// same relative subfolder in the session folder.
    /// </summary>
    private async Task CopyAssetDirectoryAsync(string pdfFormDirectory, string directoryName, CancellationToken ct) {
        var directoryPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, NutrientDirectory, directoryName)) ?? throw new ArgumentNullException("directoryPath");
        var fileNames = Directory.GetFiles(directoryPath);
        foreach (var fileName in fileNames) {
            await CopyAssetFileAsync(pdfFormDirectory, Path.GetFileName(fileName), ct, NutrientDirectory, directoryName);
        }
    }

    private async Task CreateLicenseFileAsync(string pdfFormDirectory, CancellationToken ct) {
        var fileTargetPath = Path.Combine(pdfFormDirectory, LicenseFileName);
        var content = "YOUR_NUTRIENT_LICENSE_KEY";
        await WriteTextFileAsync(fileTargetPath, content, ct);
    }

    /// <summary>
    /// Shared by the license file and PdfFileSession.WriteIndexFileAsync, and always writes UTF-8
    /// through the general retry loop.
    /// </summary>
    private async Task WriteTextFileAsync(string fileTargetPath, string content, CancellationToken ct) => await ExecuteWithRetriesAsync(() => File.WriteAllTextAsync(fileTargetPath, content, System.Text.Encoding.UTF8, ct), $"write text file '{fileTargetPath}'", ct);

    private async Task CopyPdfFileAsync(string sourceFullPath, string destinationFullPath, CancellationToken ct) {
        // File.Copy runs on the thread pool and overwrites the destination, which is always the
        // session's default.pdf.
        await ExecutePdfCopyWithRetriesAsync(
            () => Task.Run(() => File.Copy(sourceFullPath, destinationFullPath, true), ct),
            $"copy PDF file from '{sourceFullPath}' to '{destinationFullPath}'",
            ct);
    }

    private async Task ExecutePdfCopyWithRetriesAsync(Func<Task> operation, string description, CancellationToken ct) {
        for (var attempt = 0; attempt < PdfCopyMaxAttempts; attempt++) {
            ct.ThrowIfCancellationRequested();

            try {
                await operation();
                return;
            }
            catch (Exception ex) when (IsTransientPdfCopyException(ex)) {
                if (attempt == PdfCopyMaxAttempts - 1) {
                    logger.LogError(ex, "Failed to {Description}", description);
                    throw;
                }

                if (attempt == 0) {
                    logger.LogWarning(ex, "Retrying {Description} after a file-copy failure", description);
                }

                // Backoff doubles from 100 ms and is capped at 1000 ms, for example attempt 3
                // waits min(8×100, 1000) = 800 ms.
                var delayMilliseconds = Math.Min(
                    (int)Math.Pow(2, attempt) * PdfCopyRetryDelayMilliseconds,
                    PdfCopyMaximumRetryDelayMilliseconds);
                await Task.Delay(delayMilliseconds, ct);
            }
        }
    }

    /// <summary>
    /// Access denied and most IOExceptions count as transient. Missing file, missing folder,
    /// missing drive and path-too-long are rethrown at once, since retrying cannot change them. Any
    /// other exception type is never retried.
    /// </summary>
    private static bool IsTransientPdfCopyException(Exception e) => e switch {
        UnauthorizedAccessException => true,
        IOException io => io is not FileNotFoundException
            and not DirectoryNotFoundException
            and not DriveNotFoundException
            and not PathTooLongException,
        _ => false
    };

    /// <summary>
    /// Adapts a synchronous action to the async retry loop. The action runs on the calling thread.
    /// </summary>
    private async Task ExecuteWithRetriesAsync(Action operation, string description, CancellationToken ct) => await ExecuteWithRetriesAsync(() => {
        operation();
        return Task.CompletedTask;
    }, description, ct);

    /// <summary>
    /// Up to 15 attempts with uncapped waits of 100 × 2^attempt ms, so the 14 waits sum to 100 ×
    /// (2^14 − 1) = 1,638,300 ms, about 27 minutes. Unlike the PDF copy loop, it logs nothing
    /// before the final failure. Cancellation exceptions are not treated as transient and end the
    /// loop.
    /// </summary>
    private async Task ExecuteWithRetriesAsync(Func<Task> operation, string description, CancellationToken ct) {
        int attempt = 0;
        while (attempt < 15) {
            ct.ThrowIfCancellationRequested();
            try {
                await operation();
                break;
            }
            catch (Exception e) when (IsTransientPdfCopyException(e)) {
                if (attempt == 14) {
                    logger.LogError(e, "Failed to {Description}", description);
                    throw;
                }

                await Task.Delay((int)Math.Pow(2, attempt) * PdfCopyRetryDelayMilliseconds, ct);
            }

            attempt++;
        }
    }

    /// <summary>
    /// A null path is a no-op and an already missing folder is ignored. I/O or access failures are
    /// only logged, leaving the folder for the next acquire's sweep.
    /// </summary>
    private void RemoveSessionDirectory(string? pdfFormDirectory) {
        if (pdfFormDirectory is null) return;

        try {
            Directory.Delete(pdfFormDirectory, recursive: true);
        }
        catch (DirectoryNotFoundException) {
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
            logger.LogWarning(e, "PDF session directory '{PdfFormDirectory}' cleanup is incomplete; retained files will not block the next session", pdfFormDirectory);
        }
    }

    /// <summary>
    /// Represents one held gate slot. It owns the session folder and frees both on Dispose.
    /// </summary>
    private sealed class PdfFileSession : IPdfFileSession {
        private readonly WinPdfFileHandler owner;
        private readonly Lock disposeLock = new();
        private bool isDisposed;

        public PdfFileSession(WinPdfFileHandler owner, string pdfFormDirectory, string sessionId, string indexFileName) {
            this.owner = owner;
            PdfFormDirectory = pdfFormDirectory;
            IndexFilePath = Path.Combine(pdfFormDirectory, indexFileName);
            // The URL's path is the session id followed by the index file name, which mirrors the
            // folder layout under the root given to the scheme handler factory.
            IndexFileUrl = $"https://{PdfFormHostName}/{sessionId}/{indexFileName}";
        }

        public string PdfFormDirectory { get; }

        /// <summary>
        /// Fixed PDF location inside the session folder, and the target of CopyPdfFileAsync.
        /// </summary>
        public string PdfFormPath => Path.Combine(PdfFormDirectory, PdfFileName);

        public string IndexFilePath { get; }

        public string IndexFileUrl { get; }

        public async Task CopyPdfFileAsync(string sourceFullPath, CancellationToken ct) => await owner.CopyPdfFileAsync(sourceFullPath, PdfFormPath, ct);

        public async Task WriteIndexFileAsync(string content, CancellationToken ct) => await owner.WriteTextFileAsync(IndexFilePath, content, ct);

        public void Dispose() {
            // The lock makes Dispose idempotent. A second call returns early, so the semaphore is
            // not released twice, which would throw on a SemaphoreSlim with a maximum of 1.
            lock (disposeLock) {
                if (isDisposed) return;
                isDisposed = true;
            }

            try {
                owner.RemoveSessionDirectory(PdfFormDirectory);
            }
            finally {
                owner.ReleaseSession();
            }
        }
    }
}
