/*
 * Wraps file and directory deletes and a file move so that failures are passed to
 * ExceptionHandler.OnIgnoredException and reported as false instead of thrown. Missing inputs also
 * return false.
 */
using LordaLin.Imms.Diagnostics;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
namespace LordaLin.Imms.Utilities;

public static class FileExtensions
{
    public static bool SafeDelete(this string? filePath) {
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) {
            return false;
        }

        try {
            File.Delete(filePath);
        }
        catch (Exception ex) {
            ExceptionHandler.OnIgnoredException(ex);
            return false;
        }

        return true;
    }

    public static bool SafeDeleteDirectory(this string? path) {
        // Directory.Exists is false for a null or empty path, so those inputs return false here.
        if (!Directory.Exists(path)) {
            return false;
        }

        try {
            Directory.Delete(path, recursive: true);
        }
        catch (Exception ex) {
            ExceptionHandler.OnIgnoredException(ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Overwrites the destination, then moves the source. With the defaults of 5 retries and 1000
    /// ms, up to six attempts are made and the total wait can reach 5 seconds.
    /// </summary>
    public static async Task<bool> SafeMoveWithRetryAsync(
        this string sourceFile,
        string destinationFile,
        int retryCount = 5,
        int retryDelayMs = 1000,
        CancellationToken ct = default) {
        if (string.IsNullOrWhiteSpace(sourceFile) || !File.Exists(sourceFile)) {
            return false;
        }

        if (string.IsNullOrWhiteSpace(destinationFile)) {
            return false;
        }

        for (var attempt = 0; attempt <= retryCount; attempt++) {
            try {
                if (File.Exists(destinationFile)) {
                    File.Delete(destinationFile);
                }

                File.Move(sourceFile, destinationFile);
                return true;
            }
            catch (IOException) when (attempt < retryCount) {
                if (ct.IsCancellationRequested) {
                    return false;
                }

                await Task.Delay(retryDelayMs, ct);
            }
            catch (Exception ex) {
                ExceptionHandler.OnIgnoredException(ex);
                return false;
            }
        }

        return false;
    }
}
