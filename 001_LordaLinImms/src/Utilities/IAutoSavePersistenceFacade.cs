using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Facade to move responsibilities out of the AutoSavePersistenceService while
    /// making it easier to unit test those responsibilites.
    /// </summary>
    public interface IAutoSavePersistenceFacade
    {
        /// <summary>
        /// Every member is keyed by restorableId.
        /// </summary>
        Task<string> Load(string restorableId, CancellationToken ct);
        Task Store(string restorableId, string contents, CancellationToken ct);
        bool Exists(string restorableId);
        void Remove(string restorableId);
        /// <summary>
        /// GetSaveDate returns a nullable date.
        /// </summary>
        System.DateTime? GetSaveDate(string restorableId);
        IEnumerable<string> GetAutoSavedIds();
        /// <summary>
        /// Gives the file path where the entry with this id is stored.
        /// </summary>
        string GetAutoSavePath(string restorableId);
    }
}
