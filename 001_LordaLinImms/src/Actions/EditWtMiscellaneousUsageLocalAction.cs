/*
 * Records an offline edit of a miscellaneous usage on a work ticket update and packages it for
 * later sync, logging how long the local work took. Execute loads the usage, registers it as an
 * update, applies the model, maps the edited entity into a WTMiscellaneousUsageEdit with a new
 * GUID action id, saves the update records and returns a snapshot holding the action, those
 * records and the work ticket's server id.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Action to edit an existing miscellaneous usage on a work ticket update.
/// </summary>
public sealed class EditWtMiscellaneousUsageLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager
)
    : MiscellaneousUsageUpdateLocalAction<WTMiscellaneousUsageEdit, EditWtMiscellaneousUsageSnapshot>(
        hasUserSession,
        fileManager
    )
{
    private const string TypeName = nameof(EditWtMiscellaneousUsageLocalAction);
    private readonly ILogger logger = Logging.GetLogger<EditWtMiscellaneousUsageLocalAction>();
    /// <summary>
    /// RelatedObjectId is the local work ticket id used to find the snapshot's EntityId.
    /// </summary>
    public required ResourceUsageUpdateModel Model { get; init; }

    public override async Task<EditWtMiscellaneousUsageSnapshot> Execute(
        DataContext dc,
        CancellationToken ct = default
    )
    {
        ArgumentNullException.ThrowIfNull(dc);

        if (Model == null)
        {
            throw new InvalidOperationException(nameof(Model));
        }

        // This is a raw timestamp, and the elapsed time is logged after SaveUpdateRecordsAsync, so
        // it excludes building the snapshot and the EntityId query.
        var sw = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // A missing usage throws InvalidOperationException before anything is tracked or changed.
        var miscellaneousUsage =
            await LoadMiscellaneousUsageAsync(dc, ct)
            ?? throw new InvalidOperationException("miscellaneousUsage");

        var mapper = new DataMapper();
        TrackChanges(EntityUpdateType.Update, miscellaneousUsage);

        UpdateMiscellaneousUsageFromModel(miscellaneousUsage, Model);

        var action = new WTMiscellaneousUsageEdit
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = mapper.Map<MiscellaneousUsage_DTO>(miscellaneousUsage)
        };
        await SaveUpdateRecordsAsync(dc, ct);
        logger.LogInformation(
            "{TypeName} completed. Elapsed: {Elapsed}",
            TypeName,
            StopwatchUtils.GetElapsedTime(sw)
        );
        var snapshot = new EditWtMiscellaneousUsageSnapshot { Action = action, Updates = UpdateRecords.Values.ToHashSet() };

        // This yields 0 when no work ticket with that local id has a SyncId.
        snapshot.EntityId =
            await dc.Set<WT>()
                .Where(it => it.SyncId.HasValue && it.Id == Model.RelatedObjectId)
                .Select(it => it.SyncId!.Value)
                .FirstOrDefaultAsync(ct);
        return snapshot;
    }
}
