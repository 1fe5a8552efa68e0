/*
 * Records a local edit to a material usage that belongs to a device task, and packages that edit
 * for a later server sync. Execute first loads the usage and registers it for change tracking. It
 * then applies the model and maps the edited entity into a new edit action. Finally it saves the
 * tracked update records and returns a snapshot with the action, those records and the task's
 * local id.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class EditDeviceTaskMaterialUsageSnapshot : MaterialUsageUpdateSnapshot<DeviceTaskMaterialUsageEdit>
{
    public override string Description => $"Edit Device Task Material Usage: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}

public sealed class EditDeviceTaskMaterialUsageLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : MaterialUsageUpdateLocalAction<DeviceTaskMaterialUsageEdit, EditDeviceTaskMaterialUsageSnapshot>(hasUserSession, fileManager)
{
    public ResourceUsageUpdateModel Model { get; set; } = null!;

    public override async Task<EditDeviceTaskMaterialUsageSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        if (Model is null) throw new InvalidOperationException(nameof(Model));

        var materialUsage = await LoadMaterialUsageAsync(dc, ct) ?? throw new InvalidOperationException("materialUsage");
        var mapper = new DataMapper();

        // This runs before UpdateMaterialUsageFromModel, so the usage is already tracked as an
        // Update when the model's values are written.
        TrackChanges(Queue.EntityUpdateType.Update, materialUsage);

        await UpdateMaterialUsageFromModel(dc, materialUsage, Model, ct);

        // Built after the model is applied, so the mapped DTO holds the edited values; every edit
        // built here sets SkipDependencies.
        var editAction = new DeviceTaskMaterialUsageEdit()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = mapper.Map<MaterialUsage_DTO>(materialUsage)
        };

        // UpdateRecords are read for the snapshot only after this save completes.
        await SaveUpdateRecordsAsync(dc, ct);

        // EntityId is the related object id from the model, the task's local id; the server step
        // sends the task's SyncId.
        return new EditDeviceTaskMaterialUsageSnapshot
        {
            EntityId = Model.RelatedObjectId,
            Action = editAction,
            Updates = UpdateRecords.Values.ToHashSet()
        };
    }
}
