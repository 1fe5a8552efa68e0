/*
 * Records that a task template includes an EAV attribute, with an optional field behavior, and
 * maps the row for EF Core. Both foreign keys are nullable, and deleting either the attribute or
 * the template cascades to this row.
 */
namespace LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class TaskTemplateEavInclude : EntityWithId, IEntityTypeConfiguration<TaskTemplateEavInclude>
{
    public long? AttributeId { get; set; }
    public EavAttribute? Attribute { get => this.attribute; set => this.SetProperty(ref this.attribute, value); }
    private EavAttribute? attribute;
    public FieldBehavior? Behavior { get => this.behavior; set => this.SetProperty(ref this.behavior, value); }
    private FieldBehavior? behavior;
    public long? TaskTemplateId { get; set; }
    public TaskTemplate? TaskTemplate { get => this.taskTemplate; set => this.SetProperty(ref this.taskTemplate, value); }
    private TaskTemplate? taskTemplate;

    public void Configure(EntityTypeBuilder<TaskTemplateEavInclude> entity)
    {
        this.Configure<TaskTemplateEavInclude>(entity);

        // Stores the behavior enum as its member name text rather than as an integer, so
        // reordering members is harmless but renaming one leaves stored values that no longer
        // match.
        entity
            .Property(p => p.Behavior)
            .HasConversion<string>();

        entity
            .HasOne(p => p.Attribute)
            .WithMany()
            .HasForeignKey(p => p.AttributeId)
            .OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(p => p.TaskTemplate)
            .WithMany(p => p.EavIncludes)
            .HasForeignKey(p => p.TaskTemplateId)
            .OnDelete(DeleteBehavior.Cascade);

        // Allows one include per attribute per template.
        entity
            .HasIndex(p => new { p.TaskTemplateId, p.AttributeId })
            .IsUnique();
    }
}
