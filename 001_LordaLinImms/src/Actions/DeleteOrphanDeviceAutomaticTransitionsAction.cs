using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Deletes <see cref="DeviceUpdate"/> rows that were created by automatic workflow transition
/// logic but no longer have any backing history in <see cref="DeviceStateUpdateRecord"/>.
/// </summary>
/// <remarks>
/// Historically, automatic updates were persisted directly in
/// <c>SetDeviceStateByWorkflowTransition</c> instead of going through the normal
/// <see cref="DeviceStateUpdateHandler"/> pipeline. If a process restarted between the
/// <c>Devices</c> table update and the matching <c>DeviceStateUpdateRecords</c> insert,
/// the app could end up with a <see cref="DeviceUpdate"/> row and no corresponding state
/// history row.
/// </remarks>
public class DeleteOrphanDeviceAutomaticTransitionsAction : IDataAction
{
    private const string TypeName = nameof(DeleteOrphanDeviceAutomaticTransitionsAction);

    private readonly ILogger logger = Logging.GetLogger<DeleteOrphanDeviceAutomaticTransitionsAction>();

    /// <inheritdoc />
    public async Task Execute(DataContext dc, CancellationToken ct = default)
    {
        await ExecuteWithDeletedRowCountAsync(dc, ct);
    }

    /// <summary>
    /// Executes the cleanup and returns the number of deleted rows.
    /// </summary>
    /// <param name="dc">Database context.</param>
    /// <param name="ct">Cancellation token to monitor for cancellation requests.</param>
    /// <returns>The number of deleted orphan rows across <see cref="DeviceUpdate"/> and <see cref="DeviceStateUpdateRecord"/>.</returns>
    public async Task<int> ExecuteWithDeletedRowCountAsync(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        var totalStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Candidates are local-only rows (no SyncId, default sync status) whose description
        // matches the automatic workflow text; the join keeps only those whose state record
        // carries a transition.
        var automaticUpdates = await dc.Set<DeviceUpdate>()
            .Where(it => !it.SyncId.HasValue
                && it.SyncStatus == DataSyncStatus.Default
                && it.DeviceId.HasValue
                && it.StateUpdateId.HasValue
                && it.Description == AppResources.AutomaticWorkflowUpdate)
            .Join(
                dc.Set<DeviceStateUpdateRecord>().Where(it => it.TransitionId.HasValue),
                deviceUpdate => deviceUpdate.StateUpdateId,
                stateUpdate => stateUpdate.Id,
                (deviceUpdate, stateUpdate) => new
                {
                    DeviceUpdateId = deviceUpdate.Id,
                    DeviceId = deviceUpdate.DeviceId!.Value,
                    StateUpdateId = stateUpdate.Id,
                    TransitionId = stateUpdate.TransitionId!.Value
                })
            .ToListAsync(ct);

        // Nothing matched, so the second query and the delete are skipped and zero rows are
        // reported.
        if (automaticUpdates.Count == 0)
        {
            logger.LogInformation(
                "{TypeName} completed. Elapsed: {Elapsed}",
                TypeName,
                StopwatchUtils.GetElapsedTime(totalStartTimestamp));

            return 0;
        }

        // Only inspect the devices referenced by automatic updates to avoid a full table scan.
        var deviceIds = automaticUpdates.Select(it => it.DeviceId).ToHashSet();

        // Maps each candidate device to the (DeviceUpdateId, DeviceId, TransitionId) rows of all
        // its local updates that have a transition, not only the automatic ones.
        var existingTransitionsByDeviceId = await dc.Set<DeviceUpdate>()
            .Where(it => !it.SyncId.HasValue
                && it.SyncStatus == DataSyncStatus.Default
                && it.DeviceId.HasValue
                && it.StateUpdateId.HasValue)
            .Where(it => deviceIds.Contains(it.DeviceId!.Value))
            .Join(
                dc.Set<DeviceStateUpdateRecord>().Where(it => it.TransitionId.HasValue),
                deviceUpdate => deviceUpdate.StateUpdateId,
                stateUpdate => stateUpdate.Id,
                (deviceUpdate, stateUpdate) => new
                {
                    DeviceUpdateId = deviceUpdate.Id,
                    DeviceId = deviceUpdate.DeviceId!.Value,
                    TransitionId = stateUpdate.TransitionId!.Value
                })
            .GroupBy(it => it.DeviceId)
            .ToDictionaryAsync(
                it => it.Key,
                it => it.Select(transitionId => transitionId).ToHashSet(),
                ct);

        // Sets keep each id once even if the same automatic update appears more than once.
        var orphanAutomaticUpdateIds = new HashSet<long>();
        var orphanStateUpdateIds = new HashSet<long>();

        foreach (var automaticUpdate in automaticUpdates)
        {
            // A device with no entry in the map is left alone.
            if (!existingTransitionsByDeviceId.TryGetValue(automaticUpdate.DeviceId, out var existingTransitionIds))
                continue;

            if (existingTransitionIds.All(it => it.TransitionId != automaticUpdate.TransitionId
                || it.DeviceUpdateId == automaticUpdate.DeviceUpdateId))
                continue;

            // The update and its state record are collected together, so each device update id is
            // paired with the state update it joined to.
            orphanAutomaticUpdateIds.Add(automaticUpdate.DeviceUpdateId);
            orphanStateUpdateIds.Add(automaticUpdate.StateUpdateId);
        }

        // A batch delete is issued only when at least one id was collected.
        if (orphanAutomaticUpdateIds.Count > 0 || orphanStateUpdateIds.Count > 0)
        {
            // State records are deleted before their device updates. A cancellation between the
            // two calls leaves the second batch undeleted.
            await dc.BatchDeleteObjectsByIdsAsync<DeviceStateUpdateRecord>(orphanStateUpdateIds.ToArray(), ct: ct);
            await dc.BatchDeleteObjectsByIdsAsync<DeviceUpdate>(orphanAutomaticUpdateIds.ToArray(), ct: ct);
        }

        logger.LogInformation(
            "{TypeName} completed. Elapsed: {Elapsed}",
            TypeName,
            StopwatchUtils.GetElapsedTime(totalStartTimestamp));

        // Counts rows from both tables, so one orphan pair adds 2. For example, three matched
        // pairs return 6.
        return orphanAutomaticUpdateIds.Count + orphanStateUpdateIds.Count;
    }
}
