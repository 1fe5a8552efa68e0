using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.Collections.Immutable;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents an action to edit a Device Task Miscellaneous Usage entity and takes the result of an update from an <see cref="ResourceUsageUpdateModel"/> object.
/// </summary>
public sealed class EditDeviceTaskMiscellaneousUsageLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
    : MiscellaneousUsageUpdateLocalAction<DeviceTaskMiscellaneousUsageEdit, EditDeviceTaskMiscellaneousUsageSnapshot>(hasUserSession, fileManager)
{
    /// <summary>
    /// Gets or sets the model containing the data for editing a Device Task Miscellaneous Usage entity.
    /// </summary>
    public ResourceUsageUpdateModel? Model { get; set; }

    /// <inheritdoc />
    public override async Task<EditDeviceTaskMiscellaneousUsageSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        if (Model is null) throw new InvalidOperationException(nameof(Model));

        var miscellaneousUsage = await LoadMiscellaneousUsageAsync(dc, ct)
            ?? throw new InvalidOperationException("miscellaneousUsage");

        var mapper = new DataMapper();

        // Change tracking starts before the model is applied, so the recorded update can capture
        // the entity's state ahead of the edit.
        TrackChanges(EntityUpdateType.Update, miscellaneousUsage);
        UpdateMiscellaneousUsageFromModel(miscellaneousUsage, Model);

        // The DTO is mapped only after the model is applied, so the queued request carries the
        // edited values.
        var client = new DeviceTaskMiscellaneousUsageEdit
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true, // no need to update dependencies, as they are already updated in the model
            Entity = mapper.Map<MiscellaneousUsage_DTO>(miscellaneousUsage)
        };

        // Update records are saved before the snapshot is built, and the snapshot copies
        // UpdateRecords.Values into its Updates list.
        await SaveUpdateRecordsAsync(dc, ct);

        // EntityId is taken straight from Model.RelatedObjectId with no lookup of a server id
        // here.
        return new EditDeviceTaskMiscellaneousUsageSnapshot
        {
            EntityId = Model.RelatedObjectId,
            Action = client,
            Updates = UpdateRecords.Values.ToHashSet()
        };
    }
}
