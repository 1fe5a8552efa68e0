using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Services
{
    /// <summary>
    /// Service for excluding files/directories from backup.
    /// </summary>
    public interface IBackupExclusionService
    {
        /// <summary>
        /// Marks a file or directory to be excluded from device backups.
        /// </summary>
        /// <param name="path">Full path to the file or directory</param>
        /// <param name="ct">Cancellation token</param>
        Task ExcludeFromBackupAsync(string path, CancellationToken ct = default);
    }
}
