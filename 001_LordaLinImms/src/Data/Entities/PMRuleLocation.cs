/*
 * Joins a PM rule to a location, one row per pair, and exposes a composite key built from both
 * related entities. IncludeCompositeKey loads what that key needs.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMRuleLocation : DataEntity, IHasCompositeKey, IEntityTypeConfiguration<PMRuleLocation>
{
	[Required]
	public long RuleId { get; set; }

	private PMRule rule;
	public PMRule Rule { get { return rule; } set { SetProperty(ref rule, value); } }

	[Required]
	public long LocationId { get; set; }

	private Location location;
	public Location Location { get { return location; } set { SetProperty(ref location, value); } }

	[NotMapped]
	public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(rule), UniqueKey.Of(location));

	public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q)
	{
		// Casts the untyped query to this type so Include can reach Rule and Location.
		return q.Cast<PMRuleLocation>().Include(it => it.Rule).Include(it => it.Location);
	}

	public void Configure(EntityTypeBuilder<PMRuleLocation> entity)
	{
		Configure<PMRuleLocation>(entity);
		entity.HasOne(p => p.Rule).WithMany(p => p.Locations).HasForeignKey(p => p.RuleId).OnDelete(DeleteBehavior.Cascade);
		entity.HasOne(p => p.Location).WithMany().HasForeignKey(p => p.LocationId).OnDelete(DeleteBehavior.Cascade);
		entity.HasIndex(p => new { p.RuleId, p.LocationId }).IsUnique();
	}
}
