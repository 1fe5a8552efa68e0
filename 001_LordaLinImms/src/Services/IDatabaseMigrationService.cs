using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Services
{
    /// <summary>
    /// Service for migrating databases from plaintext to encrypted format.
    /// </summary>
    public interface IDatabaseMigrationService
    {
        /// <summary>
        /// Checks if a database file needs migration from plaintext to encrypted format.
        /// </summary>
        /// <param name="databasePath">Full path to the database file</param>
        /// <param name="ct">Cancellation token</param>
        Task<bool> NeedsMigrationAsync(string databasePath, CancellationToken ct = default);

        /// <summary>
        /// Migrates a plaintext SQLite database to encrypted format.
        /// </summary>
        /// <param name="databasePath">Full path to the plaintext database file</param>
        /// <param name="encryptionKey">The encryption key to use (passphrase)</param>
        /// <param name="deleteOldOnSuccess">If true, deletes the old copy after successful migration</param>
        /// <param name="ct">Cancellation token</param>
        Task MigratePlaintextToEncryptedAsync(string databasePath, string encryptionKey, bool deleteOldOnSuccess = true, CancellationToken ct = default);
    }
}
