/*
 * Links a device type entry of an SR task rule to one DeviceTaskSetTemplate, in the same way that
 * SRTaskRuleDeviceTaskSetTemplate serves device entries. Both link types point at
 * DeviceTaskSetTemplate, so one template can be attached both by device and by device type.
 * Deleting the parent entry or the template cascades to this row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRTaskRuleDeviceTypeTaskSetTemplate : EntityWithId,
    IEntityTypeConfiguration<SRTaskRuleDeviceTypeTaskSetTemplate>
{
    private SRTaskRuleDeviceType _srTaskRuleDeviceType;
    private DeviceTaskSetTemplate _taskSetTemplate;

    // Foreign key to SRTaskRuleDeviceType
    public long? SrTaskRuleDeviceTypeId { get; set; }

    public SRTaskRuleDeviceType SrTaskRuleDeviceType
    {
        get => _srTaskRuleDeviceType;
        set => SetProperty(ref _srTaskRuleDeviceType, value);
    }

    public long? TaskSetTemplateId { get; set; }

    public DeviceTaskSetTemplate TaskSetTemplate
    {
        get => _taskSetTemplate;
        set => SetProperty(ref _taskSetTemplate, value);
    }

    public void Configure(EntityTypeBuilder<SRTaskRuleDeviceTypeTaskSetTemplate> entity)
    {
        base.Configure(entity);
        // This WithMany fills SRTaskRuleDeviceType.DeviceTaskSetTemplates, matching that
        // collection's InverseProperty.
        entity.HasOne(p => p.SrTaskRuleDeviceType) // SRTaskRuleDeviceType
            .WithMany(p => p.DeviceTaskSetTemplates)
            .HasForeignKey(p => p.SrTaskRuleDeviceTypeId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.TaskSetTemplate) // TaskSetTemplate
            .WithMany()
            .HasForeignKey(p => p.TaskSetTemplateId)
            .OnDelete(DeleteBehavior.Cascade);
        // Keeps each template to at most one row per device type entry.
        entity.HasIndex(p => new { p.SrTaskRuleDeviceTypeId, p.TaskSetTemplateId }).IsUnique();
    }
}
