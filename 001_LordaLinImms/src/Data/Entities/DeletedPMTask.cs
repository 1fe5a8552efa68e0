/*
 * Maps a deleted PM task with an optional PMRule link. Deleting that PMRule cascades to these
 * records, unlike the SetNull DeletedDeviceTask uses for its rule.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeletedPMTask : DeletedImmsTask, IEntityTypeConfiguration<DeletedPMTask>
{
	private PMRule pmRule;

	public long? PmRuleId { get; set; }

	public PMRule PmRule
	{
		get => pmRule;
		set => SetProperty(ref pmRule, value);
	}

	public void Configure(EntityTypeBuilder<DeletedPMTask> entity)
	{
		Configure<DeletedPMTask>(entity);

		entity.HasOne(p => p.PmRule)
			.WithMany()
			.HasForeignKey(p => p.PmRuleId)
			.OnDelete(DeleteBehavior.Cascade);
	}
}
