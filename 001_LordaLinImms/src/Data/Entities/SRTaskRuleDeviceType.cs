/*
 * Holds one device type entry of an SR task rule, built the same way as SRTaskRuleDevice but
 * pointing at a DeviceType. Each row ties a parent SRTaskRule to a DeviceType and owns its own
 * list of task set template links. Configure pairs the parent link with SRTaskRule.DeviceTypes and
 * cascades deletes from both the rule and the device type. It also makes the (SrTaskRuleId,
 * DeviceTypeId) pair unique, so a device type appears once per rule.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRTaskRuleDeviceType : EntityWithId, IEntityTypeConfiguration<SRTaskRuleDeviceType>
{
    private ICollection<SRTaskRuleDeviceTypeTaskSetTemplate> _deviceTaskSetTemplates;
    private DeviceType _deviceType;
    private SRTaskRule _srTaskRule;

    /// <summary>
    /// Pairs with the SrTaskRuleDeviceType navigation on SRTaskRuleDeviceTypeTaskSetTemplate, which
    /// is a separate entity type from the one SRTaskRuleDevice uses, even though the two
    /// collections share a name.
    /// </summary>
    [InverseProperty("SrTaskRuleDeviceType")]
    public ICollection<SRTaskRuleDeviceTypeTaskSetTemplate> DeviceTaskSetTemplates
    {
        get => _deviceTaskSetTemplates;
        set => SetProperty(ref _deviceTaskSetTemplates, value);
    }

    public long? DeviceTypeId { get; set; }

    public DeviceType DeviceType
    {
        get => _deviceType;
        set => SetProperty(ref _deviceType, value);
    }

    // Foreign key to SRTaskRule (the parent)
    public long? SrTaskRuleId { get; set; }

    public SRTaskRule SrTaskRule
    {
        get => _srTaskRule;
        set => SetProperty(ref _srTaskRule, value);
    }

    public void Configure(EntityTypeBuilder<SRTaskRuleDeviceType> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.DeviceType) // DeviceType
            .WithMany()
            .HasForeignKey(p => p.DeviceTypeId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.SrTaskRule) // Parent SRTaskRule
            .WithMany(p => p.DeviceTypes)
            .HasForeignKey(p => p.SrTaskRuleId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => new { p.SrTaskRuleId, p.DeviceTypeId }).IsUnique();
    }
}
