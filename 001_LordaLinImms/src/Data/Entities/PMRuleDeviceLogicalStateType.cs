/*
 * Records which DeviceLogicalStateType values a PMRule is tied to, one row per value. Configure
 * stores the enum as text, links the row to PMRule.DeviceLogicalStateTypes and cascades deletion
 * of the rule to these rows.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMRuleDeviceLogicalStateType : EntityWithId, IEntityTypeConfiguration<PMRuleDeviceLogicalStateType>
{
    private DeviceLogicalStateType? _logicalStateType;
    private PMRule? _rule;

    public DeviceLogicalStateType? LogicalStateType { get => _logicalStateType; set => SetProperty(ref _logicalStateType, value); }
    public long? RuleId { get; set; }
    public PMRule? Rule { get => _rule; set => SetProperty(ref _rule, value); }


    public new void Configure(EntityTypeBuilder<PMRuleDeviceLogicalStateType> entity)
    {
        base.Configure(entity);
        // Stored by name, so renaming an enum member breaks matching of existing rows, while
        // reordering members does not.
        entity.Property(p => p.LogicalStateType).HasConversion<string>();
        entity.HasOne(p => p.Rule).WithMany(p => p.DeviceLogicalStateTypes).HasForeignKey(p => p.RuleId).OnDelete(DeleteBehavior.Cascade);
        // Each state type may appear only once per rule, so adding the same value to one rule
        // twice fails on save.
        entity.HasIndex(p => new { p.RuleId, p.LogicalStateType }).IsUnique();
    }
}
