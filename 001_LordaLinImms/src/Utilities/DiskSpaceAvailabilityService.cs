/*
 * Reports the free space on the drive that holds a given directory, for database maintenance
 * preflight checks. The result is either a known byte count or an unknown result with a reason. It
 * resolves the full path, picks the drive whose root name is the longest prefix of that path, and
 * reads that drive's available free space. Any exception inside the query is logged as a warning
 * and returned as an unknown result instead of being thrown.
 */
using System;
using System.IO;
using System.Linq;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Resolves available disk space for database maintenance preflight checks.
/// </summary>
public sealed class DiskSpaceAvailabilityService : IDiskSpaceAvailabilityService
{
    private readonly ILogger logger = Logging.GetLogger<DiskSpaceAvailabilityService>();

    /// <summary>
    /// Gets available bytes for the drive that contains the database directory.
    /// </summary>
    /// <param name="directoryPath">Database directory to inspect.</param>
    /// <returns>Known availability when the containing drive can be resolved; otherwise unknown.</returns>
    public DiskSpaceAvailability GetAvailableBytes(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return DiskSpaceAvailability.UnknownBecause("Database directory is empty.");
        }

        try
        {
            var fullPath = Path.GetFullPath(directoryPath);
            // Windows paths compare case-insensitively, so "c:\db" still matches the root "C:\".
            var comparison = OperatingSystem.IsWindows()
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
            // The longest matching root wins, so on Unix /mnt/data/db picks a /mnt/data mount (9
            // characters) over / (1 character).
            var drive = DriveInfo.GetDrives()
                .Where(item => !string.IsNullOrWhiteSpace(item.Name)
                    && fullPath.StartsWith(item.Name, comparison))
                .OrderByDescending(item => item.Name.Length)
                .FirstOrDefault();

            if (drive == null)
            {
                return DiskSpaceAvailability.UnknownBecause(
                    $"No drive root matched database directory '{fullPath}'.");
            }

            return DiskSpaceAvailability.Known(drive.AvailableFreeSpace);
        }
        catch (Exception exception)
        {
            // This logs the path as it was passed in, not the resolved full path.
            logger.LogWarning(
                exception,
                "{Service}: Failed to query disk availability for database directory {Directory}",
                nameof(DiskSpaceAvailabilityService),
                directoryPath);

            return DiskSpaceAvailability.UnknownBecause(
                $"Failed to query disk availability for database directory '{directoryPath}'.");
        }
    }
}
