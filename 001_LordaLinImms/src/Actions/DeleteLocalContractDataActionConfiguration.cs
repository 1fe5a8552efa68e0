/*
 * Holds the init-only settings for deleting local contract data: the target contract ids, those
 * being loaded, the services involved, progress reporting, and flags for keeping the contract or
 * bypassing contract store models.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Actions;

public sealed class DeleteLocalContractDataActionConfiguration
{
    public HashSet<long> ContractIds { get; init; } = [];

    public HashSet<long> ContractIdsBeingLoaded { get; init; } = [];

    public IFileManager? FileManager { get; init; }

    public IDrawingManager? DrawingManager { get; init; }

    public IServerUpdateQueueService? ServerUpdateQueueService { get; init; }

    public IHasUserSession? HasUserSession { get; init; }

    public IEventBus? EventBus { get; init; }

    public bool KeepContract { get; init; }

    public bool ByPassContractStoreModels { get; init; }

    public IProgress<ProgressUpdate>? Progress { get; init; }
}
