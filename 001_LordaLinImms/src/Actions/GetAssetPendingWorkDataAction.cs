using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Retrieves asset's work data for transition eligibility.
/// </summary>
public sealed class GetAssetPendingWorkDataAction : BaseAction, IDataAction<IList<AssetMachineTransition>>
{
    #region Private

    /// <summary>
    /// One logger per action type, shared by every run of this action.
    /// </summary>
    private readonly ILogger logger = Logging.GetLogger<GetAssetPendingWorkDataAction>();
    private const string TypeName = nameof(GetAssetPendingWorkDataAction);

    /// <summary>
    /// Retrieves any contracts associated with the given asset ID.
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="assetId"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    private static async Task<HashSet<long>> GetAssetActiveContractIdsAsync( //
        DataContext dc,
        long assetId,
        CancellationToken ct)
    {
        // Only links whose contract is enabled and Active count; Distinct plus the hash set leave
        // each contract ID once, and an asset with no such contract yields an empty set.
        var contractIds = await dc.Set<AssetContract>()
            .Where(it => it.AssetId == assetId && //
                !it.Contract!.Disabled &&
                it.Contract.Status == ContractStatus.Active)
            .Select(it => it.ContractId)
            .Distinct()
            .ToHashSetAsync(ct);

        // Callers use the set for membership tests only, so its order does not matter.
        return contractIds;
    }

    /// <summary>
    /// Get asset state machine transitions.
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="machineId"></param>
    /// <param name="stateId"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    private static Task<List<AssetMachineTransition>> GetTransitionsAsync( //
        DbContext dc,
        long? machineId,
        long? stateId,
        CancellationToken ct)
    {
        // A transition with no machine has nothing to look up, so an empty list is returned
        // without touching the database.
        if (machineId is null)
        {
            return Task.FromResult(new List<AssetMachineTransition>());
        }

        // A null stateId is passed on unchanged.
        return AssetMachineQueries.GetAssetMachineTransitionsAsync(
            dc,
            machineId.Value,
            stateId,
            ct);
    }

    #endregion Private

    #region IDataAction<TResult>

    /// <summary>
    /// Asset Id.
    /// </summary>
    public long AssetId { get; init; }

    /// <summary>
    /// Executes the operation.
    /// </summary>
    /// <param name="dc">The database context.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation. The task result contains the pending asset work data.</returns>
    public async Task<IList<AssetMachineTransition>> Execute( //
        DataContext dc,
        CancellationToken ct = default)
    {
        // Log start of execution
        this.logger.LogInformation("Executing {TypeName} ...", TypeName);

        // The asset's enabled, Active contracts; the user's transition permissions are judged on
        // these.
        var assetActiveContractIds = await GetAssetActiveContractIdsAsync(
            dc,
            AssetId,
            ct);

#if ASSET_TRANSITION_TYPE_COPY // other version: this data model has no AssetTransitionType, no contract on the asset machine, and none of the transition/asset columns the query reads (CanEdit, TransitionType, SourceState/TargetState, CustomFieldMappings, CheckoutUserSyncId, Retired, States); the #else part takes the asset's machine transitions as DeviceAssetTransitionViewModel does
        // Get asset pending work filtered by transitions
        var transitions =
            from a in dc.Set<Asset>()
            from asmt in dc.Set<AssetMachineTransition>()
            where a.Id == AssetId &&
            (asmt.MachineId == null || assetActiveContractIds.Contains(
                    asmt.Machine!.Contract!.ContractId))

            // outer join
            from s in dc.Set<AssetState>().Where(s => a.States.Select(s => s.StateId).Contains(s.Id)).DefaultIfEmpty()

            let canEdit = (
                asmt.CanEdit && !asmt.TargetState.IsTerminal &&
                a.CheckoutUserSyncId != null &&
                // Active asset
                !a.Retired)

            where ( //
                    ((asmt.SourceState == null || s != null && s.StateId == asmt.SourceState.Id) &&

                    // User-initiated
                    ((canEdit && asmt.TransitionType == (byte)AssetTransitionType.UserInitiated) ||

                    // Auto-complete
                    (canEdit && asmt.TransitionType == (byte)AssetTransitionType.AutoComplete) ||

                    // System-initiated 
                    asmt.TransitionType == (byte)AssetTransitionType.SystemInitiated) &&

                    // Custom field mappings
                    !asmt.CustomFieldMappings.Any(fm => fm.FieldMappings
                        .All(m => asmt.TargetState.DataPropertyDefinitions
                            .Any(it => it.DefinitionId == m.TargetField.DefinitionId)) &&
                        asmt.TargetState.DataPropertyDefinitions
                            .All(it => fm.FieldMappings.Any(m => m.TargetField.DefinitionId == it.DefinitionId)))
                )
            )

            select new { asmt, s };

        // Return the work
        return await transitions.Select(it => it.asmt).ToListAsync();
#else
        var asset = await dc.Set<Asset>()
            .Include(it => it.Model!.Type!.Category)
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == AssetId, ct);
        var user = await UserQueries.GetUserForSyncIdContractsAsync(dc, UserId, assetActiveContractIds, ct);
        if (asset?.StateId is null || user is null)
        {
            return [];
        }

        // Enabled, non-undo transitions out of the asset's current state, kept where the user may
        // make them on the asset's active contracts.
        var transitions = await GetTransitionsAsync(dc, asset.Model?.Type?.Category?.MachineId, asset.StateId, ct);
        return transitions.Where(it => user.CanTransitAsset(it, assetActiveContractIds)).ToList();
#endif
    }

    #endregion IDataAction
}
