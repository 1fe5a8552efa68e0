/*
 * Records the use of an asset model against an update: Configure attaches each row to its update's
 * MaterialUsages collection and to an optional AssetModel, and deleting either the update or the
 * model deletes the usage.
 */
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class MaterialUsage: ResourceUsage, IEntityTypeConfiguration<MaterialUsage>
{
    private AssetModel? model;

    public long? ModelId { get; set; }
    public AssetModel? Model { get => model; set => SetProperty(ref this.model, value); }


    public void Configure(EntityTypeBuilder<MaterialUsage> entity)
    {
        base.Configure(entity);

        entity.HasOne(p => p.Update).WithMany(p => p.MaterialUsages).HasForeignKey(p => p.UpdateId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Model).WithMany().HasForeignKey(p => p.ModelId).OnDelete(DeleteBehavior.Cascade);
    }
}
