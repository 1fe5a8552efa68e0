using System.Linq;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Services
{
    /// <summary>
    /// Service for managing database encryption keys using platform secure storage.
    /// </summary>
    public sealed class DatabaseEncryptionKeyService : IDatabaseEncryptionKeyService
    {
        /// <summary>
        /// Each profile gets its own entry, for example "db_encryption_key_42" for profile "42".
        /// </summary>
        private const string KeyPrefix = "db_encryption_key";
        private readonly Microsoft.Maui.Storage.ISecureStorage secureStorage;
        private readonly Microsoft.Extensions.Logging.ILogger<DatabaseEncryptionKeyService> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseEncryptionKeyService"/> class.
        /// </summary>
        /// <param name="secureStorage">The secure storage service for key storage.</param>
        /// <param name="logger">The logger for diagnostic information.</param>
        public DatabaseEncryptionKeyService(
            Microsoft.Maui.Storage.ISecureStorage secureStorage,
            Microsoft.Extensions.Logging.ILogger<DatabaseEncryptionKeyService> logger)
        {
            this.secureStorage = secureStorage ?? throw new System.ArgumentNullException(nameof(secureStorage));
            this.logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc/>
        public async System.Threading.Tasks.Task<string> GetOrCreateEncryptionKeyAsync(string profileId, System.Threading.CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(profileId))
            {
                throw new System.ArgumentException(AppResources.ProfileIdCannotBeNullOrWhitespace, nameof(profileId));
            }

            var keyName = GetKeyName(profileId);

            try
            {
                // Try to retrieve existing key
                var existingKey = await this.secureStorage.GetAsync(keyName);

                // A stored value that is empty or whitespace is treated as missing, so a new key
                // is generated and overwrites it.
                if (!string.IsNullOrWhiteSpace(existingKey))
                {
                    // Validate key format before returning
                    ValidateKeyFormat(existingKey, profileId);

                    this.logger.LogDebug(
                        "Retrieved existing encryption key for profile {ProfileId}",
                        profileId);

                    return existingKey;
                }

                // Log when key is not found - this may indicate first launch or key removal
                this.logger.LogWarning(
                    "Encryption key not found in secure storage for profile {ProfileId}",
                    profileId);

                // Generate new key
                var newKey = GenerateEncryptionKey();

                // Store it securely
                await this.secureStorage.SetAsync(keyName, newKey);

                this.logger.LogInformation(
                    "Generated new encryption key for profile {ProfileId}",
                    profileId);

                return newKey;
            }
            catch (System.Exception ex)
            {
                this.logger.LogError(
                    ex,
                    "Failed to retrieve or create encryption key for profile {ProfileId}",
                    profileId);
                // Errors are logged with the profile and rethrown; no fallback key is ever
                // returned.
                throw;
            }
        }

        /// <inheritdoc/>
        public void DeleteEncryptionKeyAsync(string profileId)
        {
            if (string.IsNullOrWhiteSpace(profileId))
            {
                throw new System.ArgumentException(AppResources.ProfileIdCannotBeNullOrWhitespace, nameof(profileId));
            }

            var keyName = GetKeyName(profileId);

            try
            {
                // Despite its name this method is synchronous. Once the key is removed, any
                // database encrypted with it can no longer be opened.
                this.secureStorage.Remove(keyName);

                this.logger.LogInformation(
                    "Deleted encryption key for profile {ProfileId}",
                    profileId);
            }
            catch (System.Exception ex)
            {
                this.logger.LogError(
                    ex,
                    "Failed to delete encryption key for profile {ProfileId}",
                    profileId);
                throw;
            }
        }

        /// <summary>
        /// Generates a cryptographically secure random encryption key.
        /// </summary>
        /// <returns>A hexadecimal random key string (64 characters, 256 bits of entropy).</returns>
        private static string GenerateEncryptionKey()
        {
            // Generate 32 bytes (256 bits) of cryptographically secure random data
            // This provides 2^256 possible keys, which is computationally infeasible to brute force
            var keyBytes = new byte[32];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(keyBytes);

                // Convert to uppercase hexadecimal string for SQLCipher PRAGMA key syntax.
                return System.Convert.ToHexString(keyBytes);
            }
        }

        /// <summary>
        /// Validates the format of an encryption key retrieved from storage.
        /// </summary>
        /// <param name="key">The key to validate.</param>
        /// <param name="profileId">The profile ID for error messages.</param>
        /// <exception cref="System.ArgumentException">Thrown when the key format is invalid.</exception>
        private void ValidateKeyFormat(string key, string profileId)
        {
            // Check length - should be exactly 64 hexadecimal characters from 32 random bytes.
            if (key.Length != 64)
            {
                var ex = new System.ArgumentException(
                    $"Invalid encryption key format for profile {profileId}. Expected 64 characters, got {key.Length}. " +
                    "The key may have been corrupted in secure storage.",
                    nameof(key));

                this.logger.LogError(
                    ex,
                    "Encryption key format validation failed for profile {ProfileId}",
                    profileId);

                throw ex;
            }

            // Check character set - should be valid hexadecimal characters
            if (!key.All(char.IsAsciiHexDigit))
            {
                var ex = new System.ArgumentException(
                    $"Invalid encryption key format for profile {profileId}. " +
                    "Key contains non-hexadecimal characters. " +
                    "The key may have been corrupted in secure storage.",
                    nameof(key));

                this.logger.LogError(
                    ex,
                    "Encryption key contains invalid characters for profile {ProfileId}",
                    profileId);

                throw ex;
            }

            this.logger.LogDebug(
                "Encryption key format validation succeeded for profile {ProfileId}",
                profileId);
        }

        /// <summary>
        /// Gets the secure storage key name for a profile.
        /// </summary>
        /// <param name="profileId">The profile ID.</param>
        /// <returns>The secure storage key name.</returns>
        private static string GetKeyName(string profileId)
        {
            return $"{KeyPrefix}_{profileId}";
        }
    }
}
