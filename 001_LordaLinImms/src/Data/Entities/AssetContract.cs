/*
 * Links one asset to one contract as a join row whose key is the asset and contract pair. The pair
 * is unique, the row is removed when either side is deleted, and CompositeKey is built from the
 * loaded navigations, which IncludeCompositeKey loads.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class AssetContract : DataEntity, IHasCompositeKey, IHasContract, IEntityTypeConfiguration<AssetContract>
{
    private Asset asset;
    private Contract contract;
    [Required(AllowEmptyStrings = false)]
    public long AssetId { get; set; }
    public Asset Asset
    {
        get => this.asset;
        set => this.SetProperty(ref this.asset, value);
    }
    [Required(AllowEmptyStrings = false)]
    public long ContractId { get; set; }
    public Contract Contract
    {
        get => this.contract;
        set => this.SetProperty(ref this.contract, value);
    }
    /// <summary>
    /// Computed from the navigation objects, not from the id columns, so it needs Asset and
    /// Contract to be loaded; NotMapped keeps it out of the table.
    /// </summary>
    [NotMapped]
    public object CompositeKey => UniqueKey.CompositeOf(
        UniqueKey.Of(this.asset),
        UniqueKey.Of(this.contract) );

    /// <summary>
    /// Casts the query to this type and eager-loads both navigations, so CompositeKey has what it
    /// needs on the results.
    /// </summary>
    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q)
        => q.Cast<AssetContract>()
            .Include(it => it.Asset)
            .Include(it => it.Contract);

    public void Configure(EntityTypeBuilder<AssetContract> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Asset)
            .WithMany(p => p.Contracts)
            .HasForeignKey(p => p.AssetId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Contract)
            .WithMany()
            .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);
        // Prevents the same asset from being linked to the same contract twice.
        entity.HasIndex(p => new
        {
            p.AssetId,
            p.ContractId,
        }).IsUnique();
        // The same columns in reverse order, so lookups that start from ContractId can use an
        // index.
        entity.HasIndex(p => new
        {
            p.ContractId,
            p.AssetId,
        });
    }
}
