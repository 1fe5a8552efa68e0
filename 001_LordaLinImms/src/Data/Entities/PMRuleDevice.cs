/*
 * Ties a PMRule to a Device, with WorkFormId coming from the PMRuleWorkFormAssociation base.
 * Configure maps the rule and device links with cascading deletes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMRuleDevice : PMRuleWorkFormAssociation, IEntityTypeConfiguration<PMRuleDevice>
{
    private Device? _device;

    public long? DeviceId { get; set; }
    public Device? Device { get => _device; set => SetProperty(ref _device, value); }

    public new void Configure(EntityTypeBuilder<PMRuleDevice> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Rule).WithMany(p => p.Devices).HasForeignKey(p => p.RuleId).OnDelete(DeleteBehavior.Cascade);
        // WithMany() without a navigation means Device has no collection of these rows.
        entity.HasOne(p => p.Device).WithMany().HasForeignKey(p => p.DeviceId).OnDelete(DeleteBehavior.Cascade);
        // The index covers DeviceId and WorkFormId but not RuleId, so a device–form pair can occur
        // in only one row, even across different rules.
        entity.HasIndex(p => new { p.DeviceId, p.WorkFormId }).IsUnique();
    }
}
