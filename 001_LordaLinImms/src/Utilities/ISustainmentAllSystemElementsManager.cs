using System.Threading;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Maintains the sustainment all-system-elements data for users who hold the permission.
    /// </summary>
    public interface ISustainmentAllSystemElementsManager
    {
        bool UserHasSustainmentAllSystemElementsPermission { get; }

        /// <summary>
        /// Initialize is expected to run before UpdateAsync.
        /// </summary>
        Task Initialize(CancellationToken ct = default);

        /// <summary>Determines if a denormalized SustainmentAllSystemRowLookup is required for any of the supplied devices, and maintains the denormalized data if so.</summary>
        Task UpdateAsync(ISet<long> allDeviceSyncIds, CancellationToken ct = default);
    }
}
