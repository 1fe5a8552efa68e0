/*
 * Stores one double-type custom-field value that belongs to an asset history snapshot. Configure
 * links it to the snapshot's DoubleFields collection, so deleting the snapshot deletes the value,
 * and indexes it by Uuid and by attribute plus value.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class AssetHistoryDouble : EavDouble, IEntityTypeConfiguration<AssetHistoryDouble>
{
    private AssetHistory history;

    public long? HistoryId { get; set; }


    public AssetHistory History
    {
        get 
        {
            return this.history;
        }
        set
        {
            this.SetProperty(ref this.history, value);
        }
    }

    public void Configure(EntityTypeBuilder<AssetHistoryDouble> entity)
    {
        // The inherited setup runs first.
        base.Configure(entity);
        entity.HasOne(p => p.History)
            .WithMany(p => p.DoubleFields)
            .HasForeignKey(p => p.HistoryId)
            .OnDelete(DeleteBehavior.Cascade);
        // No two value rows may share a Uuid.
        entity.HasIndex(p => p.Uuid)
            .IsUnique();
        // With AttributeId first, this index serves equality or range queries on the numeric Value
        // within one attribute.
        entity.HasIndex(p => new
        {
            p.AttributeId,
            p.Value,
        });
    }
}
