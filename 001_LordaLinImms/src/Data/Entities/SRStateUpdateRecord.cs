/*
 * Records one SR state update and adds a link to its SR on top of the generic update record.
 * Configure runs the shared setup and maps that link, so deleting an SR removes its records, which
 * the SR reaches through StateUpdateRecords.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace LordaLin.Imms.Data.Entities;

public class SRStateUpdateRecord : StateUpdateRecord<SRStateUpdateRecord, SRUpdate, SRState, SRStateReason, SRMachineTransition>
    , IEntityTypeConfiguration<SRStateUpdateRecord>
{
    #region property: SrId

    #region property definition: SrId

    /// <summary>
    /// Nullable, so a record can exist without an SR; it is the foreign key behind the Sr
    /// navigation.
    /// </summary>
    public Int64? SrId { get; set; }

    #endregion

    #endregion
    #region property: Sr

    #region member data: Sr

    private SR sr;

    #endregion

    #region property definition: Sr

    public SR Sr
    {
        get => this.sr;
        set => this.SetProperty(ref this.sr, value);
    }

    #endregion

    #endregion
    #region method: Configure

    #region method definition: Configure

    public new void Configure(EntityTypeBuilder<SRStateUpdateRecord> entity)
    {
        this.Configure<SRStateUpdateRecord>(entity);
        entity.HasOne(p => p.Sr).WithMany(p => p.StateUpdateRecords).HasForeignKey(p => p.SrId).OnDelete(DeleteBehavior.Cascade);
    }

    #endregion

    #endregion
}
