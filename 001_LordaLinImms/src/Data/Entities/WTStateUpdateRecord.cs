/*
 * Records a WT state update through the generic StateUpdateRecord and adds an optional WT owner.
 * The record is listed in WT.StateUpdateRecords, and deleting that WT cascades to its records.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WTStateUpdateRecord : StateUpdateRecord<WTStateUpdateRecord, WTUpdate, WTState, WTStateReason, WTMachineTransition>,
    IEntityTypeConfiguration<WTStateUpdateRecord>
{
    private WT? wt;

    public long? WtId { get; set; }
    public WT? Wt
    {
        get => wt;
        set => SetProperty(ref wt, value);
    }

    public void Configure(EntityTypeBuilder<WTStateUpdateRecord> entity)
    {
        // The base mapping is applied before the WT relation is added on top.
        base.Configure(entity);
        entity.HasOne(p => p.Wt)
                        .WithMany(p => p.StateUpdateRecords)
                        .HasForeignKey(p => p.WtId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
