/*
 * Task update for devices that can point to a device history entry and records the referenced
 * model version.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceTaskUpdate : TaskUpdate, IEntityTypeConfiguration<DeviceTaskUpdate>
{
    /// <summary>
    /// Names the column DeviceTaskUpdate_HistoryId instead of the default HistoryId.
    /// </summary>
    [Column(nameof(DeviceTaskUpdate) + "_" + nameof(HistoryId))]
    public long? HistoryId { get; set; }
    private DeviceHistory? history = null;
    public DeviceHistory? History { get => history; set => SetProperty(ref history, value); }
    private int? referencedModelVersion = null;
    public int? ReferencedModelVersion { get => referencedModelVersion; set => SetProperty(ref referencedModelVersion, value); }

    public void Configure(EntityTypeBuilder<DeviceTaskUpdate> entity)
    {
        this.Configure<DeviceTaskUpdate>(entity);
        // With SetNull, the update is kept when its history entry is deleted, and only HistoryId
        // is cleared.
        entity.HasOne(p => p.History)
            .WithMany()
            .HasForeignKey(p => p.HistoryId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
