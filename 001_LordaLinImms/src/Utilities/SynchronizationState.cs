/*
 * Persists which data-loader type is currently synchronizing in the user session's store and reads
 * it back, accepting both integer and string encodings. The getter tries an integer read first and
 * then a string read. It yields null when there is no session or store, or when the stored value
 * names no defined member. The setter writes -1 for null, and
 * IsProductionCellSynchronizationActive is recomputed from the getter on every access.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader;

namespace LordaLin.Imms.Utilities;

public sealed class SynchronizationState : ISynchronizationState
{
    private readonly IHasUserSession hasUserSession;

    public SynchronizationState(IHasUserSession hasUserSession) =>
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

    public DataLoaderType? ActiveSynchronizationDataLoaderType
    {
        get
        {
            var store = hasUserSession.UserSession?.Store;
            if (store is null)
            {
                return null;
            }

            try
            {
                // A missing value reads as -1, the value written for "none", since 0 is a defined
                // DataLoaderType member. -1 is rejected by IsDefined and falls through to the
                // string path.
                var rawEnumValue = store.Get(nameof(ActiveSynchronizationDataLoaderType), -1);
                if (Enum.IsDefined(typeof(DataLoaderType), rawEnumValue))
                {
                    return (DataLoaderType)rawEnumValue;
                }
            }
            catch
            {
                // Some stores may persist enum values as strings.
            }

            // Numeric strings are refused here because Enum.TryParse accepts them and would turn
            // "7" or "-1" into undefined values; only member names such as "ProductionCell" get
            // through.
            var rawValue = store.Get<string>(nameof(ActiveSynchronizationDataLoaderType), null);
            if (!string.IsNullOrWhiteSpace(rawValue) &&
                !int.TryParse(rawValue, out _) &&
                Enum.TryParse<DataLoaderType>(rawValue, out var dataLoaderType) &&
                Enum.IsDefined(dataLoaderType))
            {
                return dataLoaderType;
            }

            return null;
        }
    }

    public bool IsProductionCellSynchronizationActive =>
        ActiveSynchronizationDataLoaderType == DataLoaderType.ProductionCell;

    /// <summary>
    /// Passing null clears the value by writing -1; with no session or no store the call does
    /// nothing.
    /// </summary>
    public void SetActiveSynchronizationDataLoaderType(DataLoaderType? dataLoaderType) =>
        hasUserSession.UserSession?.Store?.Set(
            nameof(ActiveSynchronizationDataLoaderType),
            dataLoaderType.HasValue ? (int)dataLoaderType.Value : -1);
}
