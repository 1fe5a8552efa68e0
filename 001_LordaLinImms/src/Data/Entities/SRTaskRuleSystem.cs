/*
 * Ties an SR task rule to one Device as a system entry, configured like SRTaskRuleDevice but with
 * required keys and no list of templates.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRTaskRuleSystem : EntityWithId, IEntityTypeConfiguration<SRTaskRuleSystem>
{
    private Device _device;
    private SRTaskRule _srTaskRule;

    /// <summary>
    /// Unlike the other rule entries, both foreign keys here are non-nullable long values, so each
    /// row must point at a device and at a parent rule.
    /// </summary>
    [Required]
    // Foreign key to Device
    public long DeviceId { get; set; }

    public Device Device
    {
        get => _device;
        set => SetProperty(ref _device, value);
    }

    [Required]
    public long SrTaskRuleId { get; set; }

    public SRTaskRule SrTaskRule
    {
        get => _srTaskRule;
        set => SetProperty(ref _srTaskRule, value);
    }

    public void Configure(EntityTypeBuilder<SRTaskRuleSystem> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Device) // Device
            .WithMany()
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.SrTaskRule) // Parent SRTaskRule
            .WithMany(p => p.Systems)
            .HasForeignKey(p => p.SrTaskRuleId)
            .OnDelete(DeleteBehavior.Cascade);
        // This index is separate from the one on SRTaskRuleDevice, so nothing here stops one
        // device from being both a device entry and a system entry of the same rule.
        entity.HasIndex(p => new { p.SrTaskRuleId, p.DeviceId }).IsUnique();
    }
}
