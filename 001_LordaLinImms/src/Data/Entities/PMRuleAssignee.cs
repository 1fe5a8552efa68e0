/*
 * Assignment row linking a PMRule to a user through the Assignee base. Deleting the rule deletes
 * its assignment rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMRuleAssignee : Assignee, IEntityTypeConfiguration<PMRuleAssignee>
{
    private PMRule? _rule;

    public long? RuleId { get; set; }
    public PMRule? Rule { get => _rule; set => SetProperty(ref _rule, value); }

    public new void Configure(EntityTypeBuilder<PMRuleAssignee> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Rule).WithMany(p => p.Assigned).HasForeignKey(p => p.RuleId).OnDelete(DeleteBehavior.Cascade);
        // A user can be assigned to a given rule only once, so a repeated RuleId and UserId pair
        // fails on save.
        entity.HasIndex(p => new { p.RuleId, p.UserId }).IsUnique();
    }
}
