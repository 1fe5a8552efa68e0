using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Services
{
    /// <summary>
    /// Platform-specific service for managing database encryption keys securely.
    /// </summary>
    public interface IDatabaseEncryptionKeyService
    {
        /// <summary>
        /// Gets the existing encryption key for a profile, or creates a new one if it doesn't exist.
        /// </summary>
        /// <param name="profileId">The profile ID (GUID) to get/create the key for</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>The encryption key (passphrase)</returns>
        Task<string> GetOrCreateEncryptionKeyAsync(string profileId, CancellationToken ct = default);

        /// <summary>
        /// Deletes the encryption key for a profile from secure storage.
        /// </summary>
        /// <param name="profileId">The profile ID (GUID) to delete the key for</param>
        void DeleteEncryptionKeyAsync(string profileId);
    }
}
