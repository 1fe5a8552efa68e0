/*
 * Stores one precondition row for a TaskSetEntityStateTaskTemplateLink, naming a preceding task
 * template. Each row belongs to a link through Preconditions, and deleting either the link or the
 * preceding template cascades to it.
 */
namespace LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class TaskToTaskTemplatePrecondition : EntityWithId, IEntityTypeConfiguration<TaskToTaskTemplatePrecondition>
{
    public long? LinkId { get; set; }
    public TaskSetEntityStateTaskTemplateLink? Link { get => this.link; set => this.SetProperty(ref this.link, value); }
    private TaskSetEntityStateTaskTemplateLink? link;
    public long? PrecedingTaskTemplateId { get; set; }
    public TaskTemplate? PrecedingTaskTemplate { get => this.precedingTaskTemplate; set => this.SetProperty(ref this.precedingTaskTemplate, value); }
    private TaskTemplate? precedingTaskTemplate;

    public void Configure(EntityTypeBuilder<TaskToTaskTemplatePrecondition> entity)
    {
        this.Configure<TaskToTaskTemplatePrecondition>(entity);

        entity
            .HasOne(p => p.Link)
            .WithMany(p => p.Preconditions)
            .HasForeignKey(p => p.LinkId)
            .OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(p => p.PrecedingTaskTemplate)
            .WithMany()
            .HasForeignKey(p => p.PrecedingTaskTemplateId)
            .OnDelete(DeleteBehavior.Cascade);

        // A link cannot list the same preceding template twice, because the pair (LinkId,
        // PrecedingTaskTemplateId) is unique and is checked on save.
        entity
            .HasIndex(p => new { p.LinkId, p.PrecedingTaskTemplateId })
            .IsUnique();
    }
}
