/*
 * Join row tying a PMPlan to one DeviceType, with the plan link inherited from PMPlanScope.
 * Configure maps both foreign keys onto the PMPlan.DeviceTypes and DeviceType.PmPlanDeviceTypes
 * collections.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMPlanDeviceType : PMPlanScope, IEntityTypeConfiguration<PMPlanDeviceType>
{
    private DeviceType? _deviceType;

    public long? DeviceTypeId { get; set; }
    public DeviceType? DeviceType { get => _deviceType; set => SetProperty(ref _deviceType, value); }

    public new void Configure(EntityTypeBuilder<PMPlanDeviceType> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Plan).WithMany(p => p.DeviceTypes).HasForeignKey(p => p.PlanId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.DeviceType).WithMany(p => p.PmPlanDeviceTypes).HasForeignKey(p => p.DeviceTypeId).OnDelete(DeleteBehavior.Cascade);
        // The unique index lets a device type appear only once per plan, so a second row with the
        // same PlanId and DeviceTypeId fails on save.
        entity.HasIndex(p => new { p.PlanId, p.DeviceTypeId }).IsUnique();
    }
}
