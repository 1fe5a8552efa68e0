/*
 * Holds one file answer inside a work form snapshot, linked to a WorkFormValueFile row; removing
 * that row removes this answer too.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WorkFormDataFile: WorkFormDataValue, IEntityTypeConfiguration<WorkFormDataFile> {

    public long? ValueId { get; set; }
    WorkFormValueFile? value;
    public WorkFormValueFile? Value { get => value; set => SetProperty(ref this.value, value); }

    public void Configure(EntityTypeBuilder<WorkFormDataFile> entity) {
        Configure<WorkFormDataFile>(entity);
        entity.HasOne(p => p.Value).WithMany().HasForeignKey(p => p.ValueId).OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => p.Uuid).IsUnique();
        // The unique index stops one snapshot from referencing the same file value row twice.
        entity.HasIndex(p => new { p.SnapshotId, p.ValueId }).IsUnique();
    }
}
