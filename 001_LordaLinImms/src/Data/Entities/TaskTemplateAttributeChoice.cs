/*
 * Links a task template to one attribute choice as a join row, and tells EF Core how the row
 * relates to both sides. Deleting either the choice or the template cascades to remove the link. A
 * unique composite index stops the same choice from being attached twice to one template.
 */
namespace LordaLin.Imms.Data.Entities;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class TaskTemplateAttributeChoice : EntityWithId, IEntityTypeConfiguration<TaskTemplateAttributeChoice>
{
    [Required]
    public long AttributeChoiceId { get; set; }
    public AttributeChoice? AttributeChoice { get => this.attributeChoice; set => this.SetProperty(ref this.attributeChoice, value); }
    private AttributeChoice? attributeChoice;
    [Required]
    public long TaskTemplateId { get; set; }
    public TaskTemplate? TaskTemplate { get => this.taskTemplate; set => this.SetProperty(ref this.taskTemplate, value); }
    private TaskTemplate? taskTemplate;

    public void Configure(EntityTypeBuilder<TaskTemplateAttributeChoice> entity)
    {
        this.Configure<TaskTemplateAttributeChoice>(entity);

        entity
            .HasOne(p => p.AttributeChoice)
            .WithMany()
            .HasForeignKey(p => p.AttributeChoiceId)
            .OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(p => p.TaskTemplate)
            .WithMany(p => p.AttributeChoices)
            .HasForeignKey(p => p.TaskTemplateId)
            .OnDelete(DeleteBehavior.Cascade);

        // The index is unique on (TaskTemplateId, AttributeChoiceId), so a second row pairing
        // template 5 with choice 9 is rejected by the database on save.
        entity
            .HasIndex(it => new { it.TaskTemplateId, it.AttributeChoiceId })
            .IsUnique();
    }
}
