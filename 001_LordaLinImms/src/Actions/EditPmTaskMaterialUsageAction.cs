/*
 * Records a local edit to a material usage under a PM task and wraps it for a later sync. The
 * usage is loaded and tracked as an Update, and then changed from the model. Its mapped DTO is
 * placed in a new edit action with a fresh ActionId. The update records are saved, and the
 * snapshot carries them together with the action and the PM task's local id.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class EditPmTaskMaterialUsageSnapshot : MaterialUsageUpdateSnapshot<PMTaskMaterialUsageEdit>
{
    public override string Description => $"Edit Pm Task Material Usage: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}

public sealed class EditPmTaskMaterialUsageLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : MaterialUsageUpdateLocalAction<PMTaskMaterialUsageEdit, EditPmTaskMaterialUsageSnapshot>(hasUserSession, fileManager)
{
    public ResourceUsageUpdateModel Model { get; set; } = null!;

    public override async Task<EditPmTaskMaterialUsageSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // Model has a public setter, so it must be assigned before Execute; if it is left null,
        // this throws.
        if (Model is null) throw new InvalidOperationException(nameof(Model));

        var materialUsage = await LoadMaterialUsageAsync(dc, ct) ?? throw new InvalidOperationException("materialUsage");
        var mapper = new DataMapper();

        // Tracking precedes the model update, so the changes it makes belong to this Update
        // record.
        TrackChanges(Queue.EntityUpdateType.Update, materialUsage);

        await UpdateMaterialUsageFromModel(dc, materialUsage, Model, ct);

        var editAction = new PMTaskMaterialUsageEdit()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = mapper.Map<MaterialUsage_DTO>(materialUsage)
        };

        await SaveUpdateRecordsAsync(dc, ct);

        // EntityId stays the local PM task id; the server action resolves the task's SyncId from
        // it.
        return new EditPmTaskMaterialUsageSnapshot
        {
            EntityId = Model.RelatedObjectId,
            Action = editAction,
            Updates = UpdateRecords.Values.ToHashSet()
        };
    }
}
