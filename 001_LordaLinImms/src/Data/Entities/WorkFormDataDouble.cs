/*
 * Holds one double answer inside a work form snapshot, linked to a WorkFormValueDouble row whose
 * deletion cascades to this answer.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WorkFormDataDouble: WorkFormDataValue, IEntityTypeConfiguration<WorkFormDataDouble> {

    public long? ValueId { get; set; }
    WorkFormValueDouble? value;
    public WorkFormValueDouble? Value { get => value; set => SetProperty(ref this.value, value); }

    public void Configure(EntityTypeBuilder<WorkFormDataDouble> entity) {
        Configure<WorkFormDataDouble>(entity);
        entity.HasOne(p => p.Value).WithMany().HasForeignKey(p => p.ValueId).OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => p.Uuid).IsUnique();
        // Within one snapshot each double value row may be referenced only once; a duplicate fails
        // on save.
        entity.HasIndex(p => new { p.SnapshotId, p.ValueId }).IsUnique();
    }
}
