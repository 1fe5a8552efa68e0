/*
 * Deletes local data for contracts whose sync ids are no longer in the list the server gives for
 * the user. Initialize must run exactly once before use. It records the sync ids of every contract
 * passed through NonRefOnly that has a sync id. ProcessContractIdsAsync compares the recorded ids
 * with the newly received ones, maps the missing ones to local contract ids, and runs
 * DeleteLocalContractDataAction for them in a single data action.
 */
#nullable enable
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed class ContractEntityRemover(
    IDataActionExecutor dataActionExecutor,
    IFileManager fileManager,
    IDrawingManager drawingManager,
    IHasUserSession hasUserSession,
    IEventBus eventBus,
    IServerUpdateQueueService serverUpdateQueueService
)
{
    private readonly Microsoft.Extensions.Logging.ILogger logger = Diagnostics.Logging.GetLogger<ContractEntityRemover>();
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    private readonly IFileManager fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    private readonly IDrawingManager drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
    private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    private readonly IEventBus eventBus = eventBus;
    private readonly IServerUpdateQueueService serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
    /// <summary>
    /// Filled only by Initialize. ProcessContractIdsAsync reads this set but does not change it.
    /// </summary>
    private readonly ISet<long> availableContracts = new HashSet<long>();

    /// <summary>
    /// Holds 0 before Initialize and 1 after. It is an int so that Interlocked and Volatile can
    /// operate on it.
    /// </summary>
    private int isInitialized;

    public async Task Initialize(CancellationToken ct = default)
    {
        // The flag is switched from 0 to 1 atomically before loading, so a second call, even a
        // concurrent one, throws. If the load below fails, the flag stays at 1.
        if (Interlocked.CompareExchange(ref isInitialized, 1, 0) != 0)
        {
            throw new InvalidOperationException($"{GetType().Name}: previously initialized");
        }

        // A null query result throws instead of leaving the set empty.
        var contractSyncIds = await dataActionExecutor.Run(
            static async (dc, ct) =>
            {
                return await dc.Set<Data.Entities.Contract>()
                    .NonRefOnly()
                    .Where(it => it.SyncId != null)
                    .Select(it => it.SyncId!.Value)
                    .ToListAsync(ct);
            },
            ct
        ) ?? throw new InvalidOperationException("contractSyncIds");

        logger.LogInformation("{TypeName} loaded {Count} available contracts", GetType().Name, contractSyncIds.Count);

        availableContracts.UnionWith(contractSyncIds);
    }

    public async Task ProcessContractIdsAsync(IEnumerable<long> contractIds, IProgress<ProgressUpdate>? progress, CancellationToken ct = default)
    {
        // The branch flag is checked before the initialization check, so with removal disabled,
        // calling this without Initialize is not an error.
        if (!BranchBehaviors.IsLocalDataRemoverEnabled)
        {
            return;
        }

        if (Volatile.Read(in isInitialized) == 0)
        {
            throw new InvalidOperationException($"{GetType().Name}: not initialized before usage");
        }

        // The incoming ids are compared as sync ids. For example, recorded {10, 11, 12} and
        // incoming [11, 12, 13] gives {10}. Id 13 is ignored because only recorded ids can be
        // removed.
        var removedContractIds = availableContracts.Except(contractIds).ToHashSet();

        if (removedContractIds.Count == 0)
        {
            logger.LogInformation("{TypeName} no contracts removed from the user server side", GetType().Name);
            return;
        }

        logger.LogInformation("{TypeName}: {Count} contract(s) to be removed based on the users permissions", GetType().Name, removedContractIds.Count);

        await dataActionExecutor.Run(
            async (dc, ct) =>
            {
                // Translates the removed sync ids into local contract ids with the same context
                // that the delete action then receives.
                var contractIdsBeingDeleted = await dc.GetContractIdsForSyncIdsAsync(removedContractIds, ct);

                await new DeleteLocalContractDataAction(
                    new DeleteLocalContractDataActionConfiguration
                    {
                        ContractIds = contractIdsBeingDeleted,
                        ContractIdsBeingLoaded = null,
                        FileManager = fileManager,
                        DrawingManager = drawingManager,
                        ServerUpdateQueueService = serverUpdateQueueService,
                        HasUserSession = hasUserSession,
                        EventBus = eventBus,
                        KeepContract = false,
                        ByPassContractStoreModels = false,
                        Progress = progress
                    }
                ).Execute(dc, ct);
            },
            ct
        );

        // The count is the number of sync ids selected for removal, not the number of local ids
        // that were found.
        logger.LogInformation("{TypeName}: {Count} contract(s) successfully removed", GetType().Name, removedContractIds.Count);
    }
}
