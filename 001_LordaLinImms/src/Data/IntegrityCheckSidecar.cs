using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace LordaLin.Imms.Data;

/// <summary>
/// Manages the sidecar file that records integrity check results.
/// </summary>
internal static class IntegrityCheckSidecar
{
  /// <summary>
  /// Determines whether an integrity check is due based on the sidecar file.
  /// </summary>
  /// <param name="sidecarPath">Path to the sidecar file.</param>
  /// <param name="databasePath">Path to the database file (for validation only).</param>
  /// <param name="cooldown">Minimum time that must pass between checks.</param>
  /// <param name="logger">Optional logger for diagnostics.</param>
  internal static (bool isDue, TimeSpan elapsed) IsCheckDue(
      string sidecarPath,
      string databasePath,
      TimeSpan cooldown,
      TimeProvider? timeProvider = null,
      ILogger? logger = null)
  {
    if (!File.Exists(sidecarPath))
      return (isDue: true, TimeSpan.Zero);

    try
    {
      string content = File.ReadAllText(sidecarPath);
      // The expected content is "completedAt|dbCreatedAt", as written by MarkPassed. Any other
      // shape falls through to "due".
      var parts = content.Split('|');
      if (parts.Length == 2
          && DateTimeOffset.TryParse(parts[0], out var completedAt)
          && DateTimeOffset.TryParse(parts[1], out var dbCreatedAt))
      {
        // Invalidate if the DB was replaced after the last check (e.g. restored from backup).
        if ((DateTimeOffset)File.GetCreationTimeUtc(databasePath) != dbCreatedAt)
        {
          logger?.LogInformation("Integrity check sidecar invalidated — database file was replaced");
          return (isDue: true, TimeSpan.Zero);
        }

        // Example: with a cooldown of 24 h and a check completed 10 h ago, the result is (false,
        // 10 h). At 25 h it is (true, 25 h).
        var elapsed = (timeProvider ?? TimeProvider.System).GetUtcNow() - completedAt;
        if (elapsed < TimeSpan.Zero)
          elapsed = TimeSpan.Zero; // Guard against negative (system clock changed backward)
        return (isDue: elapsed >= cooldown, elapsed);
      }
    }
    catch (Exception ex)
    {
      // Any read or parse error is treated as a missing sidecar, so the check runs again instead
      // of being skipped.
      logger?.LogWarning(ex, "Failed to read integrity check sidecar — will re-run check");
    }

    // If the sidecar is missing or corrupt, run the check.
    return (isDue: true, TimeSpan.Zero);
  }

  /// <summary>
  /// Writes the sidecar file to indicate the integrity check passed.
  /// </summary>
  /// <param name="sidecarPath">Path to the sidecar file.</param>
  /// <param name="databasePath">Path to the database file (for validation).</param>
  /// <param name="logger">Optional logger for diagnostics.</param>
    internal static void MarkPassed(string sidecarPath, string databasePath, TimeProvider? timeProvider = null, ILogger? logger = null)
  {
    try
    {
      var now = (timeProvider ?? TimeProvider.System).GetUtcNow();
      DateTimeOffset dbCreatedAt = File.GetCreationTimeUtc(databasePath);
      // The round-trip "O" format keeps the offset and full precision, so the creation-time
      // comparison in IsCheckDue can match exactly.
      File.WriteAllText(sidecarPath, $"{now:O}|{dbCreatedAt:O}");
    }
    catch (Exception ex)
    {
      logger?.LogWarning(ex, "Failed to write integrity check sidecar — check will re-run next startup");
    }
  }

  /// <summary>
  /// Deletes the sidecar file to force the next startup to run the check.
  /// Used when corruption is detected and recovery is cancelled by the user.
  /// </summary>
  /// <param name="sidecarPath">Path to the sidecar file.</param>
  /// <param name="logger">Optional logger for diagnostics.</param>
  internal static void Invalidate(string sidecarPath, ILogger? logger = null)
  {
    try
    {
      // A missing file is not an error; either way the next IsCheckDue reports due.
      if (File.Exists(sidecarPath)) File.Delete(sidecarPath);
    }
    catch (Exception ex)
    {
      logger?.LogWarning(ex, "Failed to delete integrity check sidecar");
    }
  }

  /// <summary>
  /// Gets the sidecar file path from a database path.
  /// </summary>
  /// <param name="databasePath">Path to the database file.</param>
  internal static string GetSidecarPath(string databasePath) => $"{databasePath}.integrity_check";
}
