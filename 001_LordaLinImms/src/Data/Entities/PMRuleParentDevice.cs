/*
 * Associates a PM rule with an optional parent device. The base PMRuleAssociation mapping runs
 * first, and then deleting that device cascades to this association.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMRuleParentDevice : PMRuleAssociation, IEntityTypeConfiguration<PMRuleParentDevice>
{
	public long? ParentId { get; set; }

	private Device parent;
	public Device Parent { get { return parent; } set { SetProperty(ref parent, value); } }

	public void Configure(EntityTypeBuilder<PMRuleParentDevice> entity)
	{
		Configure<PMRuleParentDevice>(entity);
		entity.HasOne<Device>(p => p.Parent).WithMany().HasForeignKey(p => p.ParentId).OnDelete(DeleteBehavior.Cascade);
	}
}
