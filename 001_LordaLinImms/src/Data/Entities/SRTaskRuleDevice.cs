/*
 * Maps one device entry of an SR task rule to its own table through Entity Framework Core. Each
 * row links a parent SRTaskRule to a Device and owns a list of task set template links. Configure
 * gives both foreign keys cascade delete, so removing the rule or the device also removes the row.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRTaskRuleDevice : EntityWithId, IEntityTypeConfiguration<SRTaskRuleDevice>
{
    private Device _device;
    private ICollection<SRTaskRuleDeviceTaskSetTemplate> _deviceTaskSetTemplates;
    private SRTaskRule _srTaskRule;
    public long? DeviceId { get; set; }

    public Device Device
    {
        get => _device;
        set => SetProperty(ref _device, value);
    }

    /// <summary>
    /// InverseProperty names the SrTaskRuleDevice navigation on SRTaskRuleDeviceTaskSetTemplate,
    /// and the WithMany in that class's Configure names the same pair, so both sides describe one
    /// relationship.
    /// </summary>
    [InverseProperty("SrTaskRuleDevice")]
    public ICollection<SRTaskRuleDeviceTaskSetTemplate> DeviceTaskSetTemplates
    {
        get => _deviceTaskSetTemplates;
        set => SetProperty(ref _deviceTaskSetTemplates, value);
    }

    // Foreign key to SRTaskRule (the parent)
    public long? SrTaskRuleId { get; set; }

    public SRTaskRule SrTaskRule
    {
        get => _srTaskRule;
        set => SetProperty(ref _srTaskRule, value);
    }

    public void Configure(EntityTypeBuilder<SRTaskRuleDevice> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Device) // Device
            .WithMany()
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.SrTaskRule) // Parent SRTaskRule
            .WithMany(p => p.Devices)
            .HasForeignKey(p => p.SrTaskRuleId)
            .OnDelete(DeleteBehavior.Cascade);
        // Each device may appear only once per rule; saving a second row with the same
        // (SrTaskRuleId, DeviceId) pair breaks this unique index.
        entity.HasIndex(p => new { p.SrTaskRuleId, p.DeviceId }).IsUnique();
    }
}
