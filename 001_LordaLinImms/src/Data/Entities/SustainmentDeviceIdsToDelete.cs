using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A record of a deleted device for syncing purposes. SyncId will be getting reused, so there is a risk that a client won't
/// know that something was deleted. This table is to solve that problem.
/// </summary>
public class SustainmentDeviceIdsToDelete : DataEntity, IEntityTypeConfiguration<SustainmentDeviceIdsToDelete>
{
    /// <summary>
    /// A sync ID is stored here because sync IDs get reused; without this row a client could take a
    /// new device for the deleted one.
    /// </summary>
    private long deviceToDeleteSyncId;

    /// <summary>
    /// Gets and/or sets a sync ID of a delete device.
    /// </summary>
    public long DeviceToDeleteSyncId
    {
        get => deviceToDeleteSyncId;
        set => SetProperty(ref deviceToDeleteSyncId, value);
    }

    public void Configure(EntityTypeBuilder<SustainmentDeviceIdsToDelete> entity)
    {
        Configure<SustainmentDeviceIdsToDelete>(entity);
        // Each deleted sync ID may be listed only once; recording the same deletion twice fails on
        // save, so callers must check for an existing row first.
        _ = entity.HasIndex(p => p.DeviceToDeleteSyncId).IsUnique();
    }
}
