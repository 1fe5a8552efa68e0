/*
 * Holds one long integer answer inside a work form snapshot, linked to a WorkFormValueLong row
 * that cascades its deletion here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WorkFormDataLong: WorkFormDataValue, IEntityTypeConfiguration<WorkFormDataLong> {

    public long? ValueId { get; set; }
    WorkFormValueLong? value;
    public WorkFormValueLong? Value { get => value; set => SetProperty(ref this.value, value); }

    public void Configure(EntityTypeBuilder<WorkFormDataLong> entity) {
        Configure<WorkFormDataLong>(entity);
        entity.HasOne(p => p.Value).WithMany().HasForeignKey(p => p.ValueId).OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => p.Uuid).IsUnique();
        // Each long value row can be referenced at most once per snapshot.
        entity.HasIndex(p => new { p.SnapshotId, p.ValueId }).IsUnique();
    }
}
