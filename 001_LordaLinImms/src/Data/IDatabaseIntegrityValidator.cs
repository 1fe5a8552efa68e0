using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data
{
    public interface IDatabaseIntegrityValidator
    {
        Task<DatabaseIntegrityResult> ValidateDatabaseAsync(CancellationToken ct = default);
        /// <summary>
        /// Attempt to recover a database that has failed integrity/consistency checks
        /// Tries progressively more aggressive recovery strategies
        /// </summary>
        Task<DatabaseRecoveryResult> RecoverDatabaseAsync(CancellationToken ct = default);
    } // IDatabaseIntegrityValidator

    /// <summary>
    /// Listed in order from the least to the most drastic step; DeleteAndResync drops local data
    /// and relies on the server.
    /// </summary>
    public enum RecoveryStrategy
    {
        None,
        IntegrityCheck,
        QuickCheck,
        Vacuum,
        Export,
        DeleteAndResync,
    } // RecoveryStrategy
} // LordaLin.Imms.Data
