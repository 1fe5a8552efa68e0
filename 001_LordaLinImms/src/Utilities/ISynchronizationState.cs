/*
 * Holds the nullable data loader type of the active synchronization and its setter, plus a flag
 * for whether production-cell synchronization is active.
 */
namespace LordaLin.Imms.Utilities;

using DataLoader;

public interface ISynchronizationState
{ 
    DataLoaderType? ActiveSynchronizationDataLoaderType { get; }
    bool IsProductionCellSynchronizationActive { get; }

    void SetActiveSynchronizationDataLoaderType(DataLoaderType? dataLoaderType);
}
