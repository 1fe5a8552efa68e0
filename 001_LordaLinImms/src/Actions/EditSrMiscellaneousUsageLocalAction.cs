/*
 * Records an offline edit of a miscellaneous usage on a case update and packages it for later
 * sync. Execute loads the usage, registers it as an update, applies the model, maps the edited
 * entity into an SRMiscellaneousUsageEdit, saves the update records and returns a snapshot holding
 * both and the case's server id.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Action to edit an existing miscellaneous usage on a case update.
/// </summary>
public sealed class EditSrMiscellaneousUsageLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager
)
    : MiscellaneousUsageUpdateLocalAction<SRMiscellaneousUsageEdit, EditSrMiscellaneousUsageSnapshot>(
        hasUserSession,
        fileManager
    )
{
    /// <summary>
    /// Supplies the edited values and, through RelatedObjectId, the local case id used to look up
    /// the snapshot's EntityId.
    /// </summary>
    public required ResourceUsageUpdateModel Model { get; init; }

    public override async Task<EditSrMiscellaneousUsageSnapshot> Execute(
        DataContext dc,
        CancellationToken ct = default
    )
    {
        ArgumentNullException.ThrowIfNull(dc);

        if (Model == null)
        {
            throw new InvalidOperationException(nameof(Model));
        }

        var miscellaneousUsage =
            await LoadMiscellaneousUsageAsync(dc, ct)
            ?? throw new InvalidOperationException("miscellaneousUsage");

        var mapper = new DataMapper();
        // Registers the loaded usage as an update before the model's values are written into it.
        TrackChanges(EntityUpdateType.Update, miscellaneousUsage);

        UpdateMiscellaneousUsageFromModel(miscellaneousUsage, Model);

        // Mapped after the model is applied, so the DTO carries the edited values, and each
        // execution gets a new GUID ActionId.
        var action = new SRMiscellaneousUsageEdit()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = mapper.Map<MiscellaneousUsage_DTO>(miscellaneousUsage)
        };
        await SaveUpdateRecordsAsync(dc, ct);
        var snapshot = new EditSrMiscellaneousUsageSnapshot { Action = action, Updates = UpdateRecords.Values.ToHashSet() };

        // FirstOrDefaultAsync yields 0 when no case with this local id has a SyncId, for example
        // one whose SyncId is still null.
        snapshot.EntityId =
            await dc.Set<SR>()
                .Where(it => it.SyncId.HasValue && it.Id == Model.RelatedObjectId)
                .Select(it => it.SyncId!.Value)
                .FirstOrDefaultAsync(ct);
        return snapshot;
    }
}
