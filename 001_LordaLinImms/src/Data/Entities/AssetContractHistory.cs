/*
 * Records a span during which an asset was under a contract, with start and end times and the
 * asset updates that opened and closed it. All links are nullable ids with navigations, and
 * Configure makes each one cascade, so removing the asset, the contract or either update removes
 * the history row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class AssetContractHistory  : EntityWithId, IHasContract, IEntityTypeConfiguration<AssetContractHistory>
{
    #region properties
    private Asset asset;
    private Contract contract;
    private System.DateTime? end;
    private AssetUpdate endUpdate;
    /// <summary>
    /// Kept separately from End; the class itself does not keep the two in step.
    /// </summary>
    private bool ended;
    private System.DateTime? start;
    private AssetUpdate startUpdate;

    /// <summary>
    /// Nullable, even though the relationship below cascades on delete rather than nulling it.
    /// </summary>
    public long? AssetId { get; set; }


    public Asset Asset
    {
        get 
        {
            return this.asset;
        }
        set
        {
            this.SetProperty(ref this.asset, value);
        }
    }

    public long? ContractId { get; set; }


    public Contract Contract
    {
        get 
        {
            return this.contract;
        }
        set
        {
            this.SetProperty(ref this.contract, value);
        }
    }

    public System.DateTime? End
    {
        get 
        {
            return this.end;
        }
        set
        {
            this.SetProperty(ref this.end, value);
        }
    }

    public long? EndUpdateId { get; set; }


    public AssetUpdate EndUpdate
    {
        get 
        {
            return this.endUpdate;
        }
        set
        {
            this.SetProperty(ref this.endUpdate, value);
        }
    }

    public bool Ended
    {
        get 
        {
            return this.ended;
        }
        set
        {
            this.SetProperty(ref this.ended, value);
        }
    }

    public System.DateTime? Start
    {
        get 
        {
            return this.start;
        }
        set
        {
            this.SetProperty(ref this.start, value);
        }
    }

    public long? StartUpdateId { get; set; }


    public AssetUpdate StartUpdate
    {
        get 
        {
            return this.startUpdate;
        }
        set
        {
            this.SetProperty(ref this.startUpdate, value);
        }
    }
    #endregion properties

    public void Configure(EntityTypeBuilder<AssetContractHistory> entity)
    {
        // The inherited setup runs first.
        base.Configure(entity);
        // Registers this row in the asset's ContractHistories collection, and deleting the asset
        // deletes its history rows.
        entity.HasOne(p => p.Asset)
            .WithMany(p => p.ContractHistories)
            .HasForeignKey(p => p.AssetId)
            .OnDelete(DeleteBehavior.Cascade);
        // WithMany() with no argument leaves Contract without a collection back to these rows.
        entity.HasOne(p => p.Contract)
            .WithMany()
            .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);
        // Both update links cascade, so deleting either the starting or the ending AssetUpdate
        // removes the whole span, not just one end of it.
        entity.HasOne(p => p.EndUpdate)
            .WithMany()
            .HasForeignKey(p => p.EndUpdateId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.StartUpdate)
            .WithMany()
            .HasForeignKey(p => p.StartUpdateId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
