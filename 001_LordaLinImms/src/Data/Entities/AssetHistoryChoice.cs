/*
 * Stores one choice-type custom-field value that belongs to an asset history snapshot. Configure
 * links it to the snapshot's ChoiceFields collection, so deleting the snapshot deletes the value,
 * and indexes it by Uuid and by attribute plus chosen value.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class AssetHistoryChoice : EavChoiceValue, IEntityTypeConfiguration<AssetHistoryChoice>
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

    public void Configure(EntityTypeBuilder<AssetHistoryChoice> entity)
    {
        // The inherited setup runs first.
        base.Configure(entity);
        entity.HasOne(p => p.History)
            .WithMany(p => p.ChoiceFields)
            .HasForeignKey(p => p.HistoryId)
            .OnDelete(DeleteBehavior.Cascade);
        // No two value rows may share a Uuid.
        entity.HasIndex(p => p.Uuid)
            .IsUnique();
        // Non-unique index for finding the snapshots that hold a given choice for an attribute.
        entity.HasIndex(p => new
        {
            p.AttributeId,
            p.ValueId,
        });
    }
}
