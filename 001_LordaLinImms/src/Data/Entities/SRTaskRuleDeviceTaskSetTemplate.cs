/*
 * Links a device entry of an SR task rule to one DeviceTaskSetTemplate, the last step of the chain
 * from rule to device to template. The SrTaskRuleDevice link fills
 * SRTaskRuleDevice.DeviceTaskSetTemplates. Deleting either the device entry or the template
 * cascades to this row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRTaskRuleDeviceTaskSetTemplate : EntityWithId,
    IEntityTypeConfiguration<SRTaskRuleDeviceTaskSetTemplate>
{
    private SRTaskRuleDevice _srTaskRuleDevice;
    private DeviceTaskSetTemplate _taskSetTemplate;

    // Foreign key to SRTaskRuleDevice
    public long? SrTaskRuleDeviceId { get; set; }

    public SRTaskRuleDevice SrTaskRuleDevice
    {
        get => _srTaskRuleDevice;
        set => SetProperty(ref _srTaskRuleDevice, value);
    }

    public long? TaskSetTemplateId { get; set; }

    public DeviceTaskSetTemplate TaskSetTemplate
    {
        get => _taskSetTemplate;
        set => SetProperty(ref _taskSetTemplate, value);
    }

    public void Configure(EntityTypeBuilder<SRTaskRuleDeviceTaskSetTemplate> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.SrTaskRuleDevice) // SRTaskRuleDevice
            .WithMany(p => p.DeviceTaskSetTemplates)
            .HasForeignKey(p => p.SrTaskRuleDeviceId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.TaskSetTemplate) // TaskSetTemplate
            .WithMany()
            .HasForeignKey(p => p.TaskSetTemplateId)
            .OnDelete(DeleteBehavior.Cascade);
        // A template can be listed only once per device entry; saving the same
        // (SrTaskRuleDeviceId, TaskSetTemplateId) pair twice breaks this unique index.
        entity.HasIndex(p => new { p.SrTaskRuleDeviceId, p.TaskSetTemplateId }).IsUnique();
    }
}
