/*
 * Maps a join row between a task template and an EAV attribute, reached from the template through
 * NoValueAttributes. Deleting either side cascades to the row.
 */
namespace LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class TaskTemplateNoValueAttribute : EntityWithId, IEntityTypeConfiguration<TaskTemplateNoValueAttribute>
{
    public long? AttributeId { get; set; }
    public EavAttribute? Attribute { get => this.attribute; set => this.SetProperty(ref this.attribute, value); }
    private EavAttribute? attribute;
    public long? TaskTemplateId { get; set; }
    public TaskTemplate? TaskTemplate { get => this.taskTemplate; set => this.SetProperty(ref this.taskTemplate, value); }
    private TaskTemplate? taskTemplate;

    public void Configure(EntityTypeBuilder<TaskTemplateNoValueAttribute> entity)
    {
        entity
            .HasOne(p => p.Attribute)
            .WithMany()
            .HasForeignKey(p => p.AttributeId)
            .OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(p => p.TaskTemplate)
            .WithMany(p => p.NoValueAttributes)
            .HasForeignKey(p => p.TaskTemplateId)
            .OnDelete(DeleteBehavior.Cascade);

        // These are two separate non-unique indexes that speed lookups from either side, so
        // nothing stops the same attribute from being listed twice for one template.
        entity
            .HasIndex(p => p.AttributeId);

        entity
            .HasIndex(p => p.TaskTemplateId);
    }
}
