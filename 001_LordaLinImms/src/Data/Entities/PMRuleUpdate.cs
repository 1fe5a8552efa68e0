/*
 * An update record tied to a PM rule through a nullable key. Removing the rule cascades to delete
 * its update records.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMRuleUpdate : EntityUpdate, IEntityTypeConfiguration<PMRuleUpdate>
{
	public long? RuleId { get; set; }

	private PMRule rule;
	public PMRule Rule { get { return rule; } set { SetProperty(ref rule, value); } }

	public void Configure(EntityTypeBuilder<PMRuleUpdate> entity)
	{
		Configure<PMRuleUpdate>(entity);
		entity.HasOne(p => p.Rule).WithMany().HasForeignKey(p => p.RuleId).OnDelete(DeleteBehavior.Cascade);
	}
}
