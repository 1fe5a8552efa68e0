/*
 * Join row that attaches one attribute choice to one task-set template. Both foreign keys are
 * non-nullable, so each row needs both parents.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class TaskSetTemplateAttributeChoice : EntityWithId, IEntityTypeConfiguration<TaskSetTemplateAttributeChoice>
{
    private AttributeChoice attributeChoice;
    private TaskSetTemplate? taskSetTemplate;

    [Required]
    public long AttributeChoiceId { get; set; }
    public AttributeChoice AttributeChoice
    {
        get => attributeChoice;
        set => SetProperty(ref attributeChoice, value);
    }
    [Required]
    public long TaskSetTemplateId { get; set; }
    public TaskSetTemplate? TaskSetTemplate
    {
        get => taskSetTemplate;
        set => SetProperty(ref taskSetTemplate, value);
    }

    public void Configure(EntityTypeBuilder<TaskSetTemplateAttributeChoice> entity)
    {
        Configure<TaskSetTemplateAttributeChoice>(entity);

        // Deleting either the attribute choice or the template deletes this row through these
        // cascade rules.
        entity.HasOne(p => p.AttributeChoice)
            .WithMany()
            .HasForeignKey(p => p.AttributeChoiceId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.TaskSetTemplate)
            .WithMany(p => p.AttributeChoices)
            .HasForeignKey(p => p.TaskSetTemplateId)
            .OnDelete(DeleteBehavior.Cascade);
        // A template can hold a given attribute choice only once, so adding a duplicate fails on
        // save.
        entity.HasIndex(it => new { it.TaskSetTemplateId, it.AttributeChoiceId }).IsUnique();
    }
}
