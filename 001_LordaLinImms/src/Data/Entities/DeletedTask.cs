/*
 * Maps the deleted-task base type with optional WorkForm and TaskTemplate links, both cascading on
 * delete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeletedTask : DeletedEntity, IEntityTypeConfiguration<DeletedTask>
{
	private WorkForm form;
	private TaskTemplate taskTemplate;

	public long? FormId { get; set; }

	public WorkForm Form
	{
		get => form;
		set => SetProperty(ref form, value);
	}

	public long? TaskTemplateId { get; set; }

	public TaskTemplate TaskTemplate
	{
		get => taskTemplate;
		set => SetProperty(ref taskTemplate, value);
	}

	public void Configure(EntityTypeBuilder<DeletedTask> entity)
	{
		Configure<DeletedTask>(entity);

		// Declares a string discriminator in the column named by DataEntity.DiscriminatorColumn.
		// It tells this type and its derived deleted-task types apart when they share one table.
		entity.HasDiscriminator<string>(DataEntity.DiscriminatorColumn);

		entity.HasOne(p => p.Form)
			.WithMany()
			.HasForeignKey(p => p.FormId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasOne(p => p.TaskTemplate)
			.WithMany()
			.HasForeignKey(p => p.TaskTemplateId)
			.OnDelete(DeleteBehavior.Cascade);
	}
}
