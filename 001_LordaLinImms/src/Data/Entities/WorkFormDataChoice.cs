/*
 * Holds one choice answer inside a work form snapshot, pointing at a WorkFormValueChoice row;
 * deleting that value row deletes this answer as well.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WorkFormDataChoice: WorkFormDataValue, IEntityTypeConfiguration<WorkFormDataChoice> {

    public long? ValueId { get; set; }
    WorkFormValueChoice? value;
    public WorkFormValueChoice? Value { get => value; set => SetProperty(ref this.value, value); }

    public void Configure(EntityTypeBuilder<WorkFormDataChoice> entity) {
        Configure<WorkFormDataChoice>(entity);
        entity.HasOne(p => p.Value).WithMany().HasForeignKey(p => p.ValueId).OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => p.Uuid).IsUnique();
        // A snapshot can reference a given choice value only once, so adding the same choice twice
        // fails on save.
        entity.HasIndex(p => new { p.SnapshotId, p.ValueId }).IsUnique();
    }
}
