/*
 * Joins an EavAttribute to a task-set template and appears in that template's NoValueAttributes
 * collection. Both foreign keys are nullable.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class TaskSetTemplateNoValueAttribute : EntityWithId, IEntityTypeConfiguration<TaskSetTemplateNoValueAttribute>
{
    private EavAttribute? attribute;
    private TaskSetTemplate? taskSetTemplate;

    public long? AttributeId { get; set; }
    public EavAttribute? Attribute
    {
        get => attribute;
        set => SetProperty(ref attribute, value);
    }

    public long? TaskSetTemplateId { get; set; }
    public TaskSetTemplate? TaskSetTemplate
    {
        get => taskSetTemplate;
        set => SetProperty(ref taskSetTemplate, value);
    }

    public void Configure(EntityTypeBuilder<TaskSetTemplateNoValueAttribute> entity)
    {
        // Both references cascade, so removing either the attribute or the template removes this
        // row.
        entity.HasOne(p => p.Attribute)
            .WithMany()
            .HasForeignKey(p => p.AttributeId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.TaskSetTemplate)
            .WithMany(p => p.NoValueAttributes)
            .HasForeignKey(p => p.TaskSetTemplateId)
            .OnDelete(DeleteBehavior.Cascade);
        // These are two separate non-unique indexes, one per foreign key. Lookups from either side
        // are indexed, but nothing here stops the same attribute being linked to one template more
        // than once.
        entity.HasIndex(p => p.AttributeId);
        entity.HasIndex(p => p.TaskSetTemplateId);
    }
}
