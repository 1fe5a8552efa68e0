using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents an action to edit a WT Material Usage entity and takes the result of an update from an <see cref="ResourceUsageUpdateModel"/> object.
/// </summary>
public sealed class EditWtMaterialUsageLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
    : MaterialUsageUpdateLocalAction<WTMaterialUsageEdit, EditWtMaterialUsageSnapshot>(hasUserSession, fileManager)
{
    /// <summary>
    /// Gets or sets the model containing the data for editing a WT Material Usage entity.
    /// </summary>
    public ResourceUsageUpdateModel? Model { get; init; }

    /// <inheritdoc />
    public override async Task<EditWtMaterialUsageSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        if (Model is null) throw new InvalidOperationException(nameof(Model));

        var materialUsage = await LoadMaterialUsageAsync(dc, ct) ?? throw new InvalidOperationException("materialUsage");

        var mapper = new DataMapper();

        // Change tracking starts before the model is applied; the material update is awaited
        // because it reads from the data context.
        TrackChanges(EntityUpdateType.Update, materialUsage);
        await UpdateMaterialUsageFromModel(dc, materialUsage, Model, ct);

        // The DTO is mapped only after the model is applied, so the queued request carries the
        // edited values.
        var client = new WTMaterialUsageEdit()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true, // no need to update dependencies, as they are already updated in the model
            Entity = mapper.Map<MaterialUsage_DTO>(materialUsage),
        };

        // Update records are saved before the snapshot is built, and the snapshot copies
        // UpdateRecords.Values into its Updates list.
        await SaveUpdateRecordsAsync(dc, ct);

        // EntityId is the work ticket's server id found through its local id; it is 0 when the
        // ticket has no SyncId yet or cannot be found.
        return new EditWtMaterialUsageSnapshot
        {
            EntityId = await dc.Set<WT>().Where(it => it.SyncId.HasValue && it.Id == Model.RelatedObjectId).Select(it => it.SyncId!.Value).FirstOrDefaultAsync(ct),
            Action = client,
            Updates = UpdateRecords.Values.ToHashSet()
        };
    }
}
