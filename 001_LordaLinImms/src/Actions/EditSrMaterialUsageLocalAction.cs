/*
 * Records a local edit to a material usage on an SR and prepares it for sync. Loading, tracking,
 * applying the model, mapping and saving follow the same order as the task-based edits. Unlike
 * those, the snapshot's EntityId is the SR's server SyncId, which is looked up from the model's
 * related object id while the edit runs.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class EditSrMaterialUsageLocalAction : MaterialUsageUpdateLocalAction<SRMaterialUsageEdit, EditSrMaterialUsageSnapshot>
{
    public EditSrMaterialUsageLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : base(hasUserSession, fileManager) { }

    /// <summary>
    /// Init-only, so it can be set only in the object initializer that creates the action.
    /// </summary>
    public ResourceUsageUpdateModel Model { get; init; } = null!;

    public override async Task<EditSrMaterialUsageSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        if (Model is null) throw new InvalidOperationException(nameof(Model));

        var materialUsage = await LoadMaterialUsageAsync(dc, ct) ?? throw new InvalidOperationException("materialUsage");
        var mapper = new DataMapper();

        // Must stay ahead of UpdateMaterialUsageFromModel so that the edit is captured in
        // UpdateRecords.
        TrackChanges(Queue.EntityUpdateType.Update, materialUsage);

        await UpdateMaterialUsageFromModel(dc, materialUsage, Model, ct);

        var editAction = new SRMaterialUsageEdit()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = mapper.Map<MaterialUsage_DTO>(materialUsage)
        };

        await SaveUpdateRecordsAsync(dc, ct);

        // EntityId is resolved after the save. If the SR has no SyncId yet, or no SR matches,
        // FirstOrDefaultAsync yields 0.
        return new EditSrMaterialUsageSnapshot
        {
            EntityId = await dc.Set<Data.Entities.SR>()
              .Where(it => it.SyncId.HasValue && it.Id == Model.RelatedObjectId)
              .Select(it => it.SyncId!.Value)
              .FirstOrDefaultAsync(ct),
            Action = editAction,
            Updates = UpdateRecords.Values.ToHashSet()
        };
    }
}
