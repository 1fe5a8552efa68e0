/*
 * Checks that a profile archive stream has the layout and HMAC the archiver writes. It needs
 * exactly two entries: a ".verify" entry whose first line holds the expected HMAC, and an entry
 * named by a GUID whose HMAC, computed with the same key literal, must match. Validation only runs
 * when the debug archiver branch behavior is on; otherwise the result is false. Any failure,
 * including an exception, yields false.
 */
using System.IO.Compression;

namespace LordaLin.Imms.Utilities;

public sealed class UserProfileArchiveValidator : IUserProfileArchiveValidator
{
    #region Construction and Destruction

    public UserProfileArchiveValidator()
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Exceptions, such as a stream that is not a zip, are logged as warnings and turned into
    /// false, so callers only see a boolean.
    /// </summary>
    public async Task<bool> Validate(Stream container, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(container);

        try
        {
            return await DoValidateArchiveAsync(container, ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to validate archive");
            return false;
        }
    }

    #endregion

    #region Privates and internals

    private const int ExpectedArchiveEntryCount = 2;

    private readonly ILogger logger = Diagnostics.Logging.GetLogger<UserProfileArchiveValidator>();

    private async Task<bool> DoValidateArchiveAsync(Stream container, CancellationToken ct)
    {
        if (!BranchBehaviors.IsDebugUserProfileArchiverEnabled)
        {
            logger.LogInformation("Archive validation skipped - debug archiver not enabled");
            return false;
        }

        // leaveOpen is true, so disposing the archive leaves the caller's stream open; the caller
        // still owns and disposes it.
        using var archiveContainer = new ZipArchive(container, ZipArchiveMode.Read, true);

        var entryCount = archiveContainer.Entries.Count;
        // Example: the two expected entries plus one stray file make three entries, which fails
        // here before any hashing.
        if (entryCount != ExpectedArchiveEntryCount)
        {
            logger.LogWarning("Archive validation failed - expected {ExpectedCount} entries, found {ActualCount}",
                ExpectedArchiveEntryCount, entryCount);
            return false;
        }

        var verifyEntry = archiveContainer.Entries.FirstOrDefault(it => it.Name == ".verify");
        if (verifyEntry == null)
        {
            logger.LogWarning("Archive validation failed - missing verification file '{VerifyFileName}'",
                ".verify");
            return false;
        }

        await using (var verifyFileStream = verifyEntry.Open())
        using (var streamReader = new StreamReader(verifyFileStream, System.Text.Encoding.UTF8))
        {
            // Only the first line is read; the archiver writes the HMAC with no line break.
            var expectedHmac = await streamReader.ReadLineAsync(ct);
            if (string.IsNullOrWhiteSpace(expectedHmac))
            {
                logger.LogWarning("Archive validation failed - empty or missing verification data");
                return false;
            }

            var profileArchiveId = Guid.Empty;
            // FirstOrDefault stops at the first name that parses, so profileArchiveId holds that
            // entry's GUID. If no name parses, the last failed TryParse leaves Guid.Empty. An
            // entry named by the all-zero GUID is rejected as well.
            var profileArchiveFile =
                archiveContainer.Entries.FirstOrDefault(it => Guid.TryParse(it.Name, out profileArchiveId));
            if (profileArchiveFile == null || profileArchiveId == Guid.Empty)
            {
                logger.LogWarning("Archive validation failed - invalid profile archive structure");
                return false;
            }

            await using (var profileArchiveStream = profileArchiveFile.Open())
            {
                var originalPosition = profileArchiveStream.CanSeek ? profileArchiveStream.Position : 0;
                var calculatedHmac = FileUtils.CalculateHmac(profileArchiveStream, "ARCHIVE_HMAC_KEY_PLACEHOLDER");

                if (profileArchiveStream.CanSeek)
                {
                    profileArchiveStream.Position = originalPosition;
                }

                // Ordinal comparison means case and whitespace must match the text CalculateHmac
                // returns exactly.
                var isValid = string.Equals(expectedHmac, calculatedHmac, StringComparison.Ordinal);
                if (isValid)
                {
                    logger.LogDebug("Archive validation completed successfully");
                }
                else
                {
                    logger.LogWarning("Archive validation failed - HMAC mismatch");
                }

                return isValid;
            }
        }
    }

    #endregion
}
