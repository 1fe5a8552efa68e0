/*
 * Holds one string answer inside a work form snapshot, linked to a WorkFormValueString row;
 * deleting that row deletes this answer as well.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WorkFormDataString: WorkFormDataValue, IEntityTypeConfiguration<WorkFormDataString> {

    public long? ValueId { get; set; }
    WorkFormValueString? value;
    public WorkFormValueString? Value { get => value; set => SetProperty(ref this.value, value); }

    public void Configure(EntityTypeBuilder<WorkFormDataString> entity) {
        Configure<WorkFormDataString>(entity);
        entity.HasOne(p => p.Value).WithMany().HasForeignKey(p => p.ValueId).OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => p.Uuid).IsUnique();
        // The unique index on the pair allows a string value row only once per snapshot.
        entity.HasIndex(p => new { p.SnapshotId, p.ValueId }).IsUnique();
    }
}
