/*
 * Holds one date-time answer inside a work form snapshot, pointing at a WorkFormValueDatetime row;
 * deleting that value row cascades to this answer.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WorkFormDataDatetime: WorkFormDataValue, IEntityTypeConfiguration<WorkFormDataDatetime> {

    public long? ValueId { get; set; }
    WorkFormValueDatetime? value;
    public WorkFormValueDatetime? Value { get => value; set => SetProperty(ref this.value, value); }

    public void Configure(EntityTypeBuilder<WorkFormDataDatetime> entity) {
        Configure<WorkFormDataDatetime>(entity);
        entity.HasOne(p => p.Value).WithMany().HasForeignKey(p => p.ValueId).OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => p.Uuid).IsUnique();
        // The unique pair means one snapshot cannot reference the same date-time value row twice.
        entity.HasIndex(p => new { p.SnapshotId, p.ValueId }).IsUnique();
    }
}
