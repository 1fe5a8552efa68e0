/*
 * Join row tying a PMPlan to one Device. The plan link comes from PMPlanScope, and Configure maps
 * both foreign keys and keeps each plan–device pair unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMPlanDevice : PMPlanScope, IEntityTypeConfiguration<PMPlanDevice>
{
    private Device? _device;

    public long? DeviceId { get; set; }
    public Device? Device { get => _device; set => SetProperty(ref _device, value); }

    /// <summary>
    /// Implements IEntityTypeConfiguration&lt;PMPlanDevice&gt;, and new hides the inherited
    /// Configure. Through the cascades, deleting either the plan or the device also deletes this
    /// row.
    /// </summary>
    public new void Configure(EntityTypeBuilder<PMPlanDevice> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Plan).WithMany(p => p.Devices).HasForeignKey(p => p.PlanId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Device).WithMany(p => p.PmPlanDevices).HasForeignKey(p => p.DeviceId).OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => new { p.PlanId, p.DeviceId }).IsUnique();
    }
}
