/*
 * Base for PM rule associations that may also name a work form.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public abstract class PMRuleWorkFormAssociation : PMRuleAssociation
{
	public long? WorkFormId
	{
		get; set;
	}

	private WorkForm workForm;
	public WorkForm WorkForm { get { return workForm; } set { SetProperty(ref workForm, value); } }

	/// <summary>
	/// Hides the base Configure with new, so the cascading work form mapping is applied only when
	/// called through this type or a subclass.
	/// </summary>
	public new void Configure<T>(EntityTypeBuilder<T> entity) where T : PMRuleWorkFormAssociation
	{
		base.Configure(entity);
		entity.HasOne(p => p.WorkForm).WithMany().HasForeignKey(p => p.WorkFormId).OnDelete(DeleteBehavior.Cascade);
	}
}
