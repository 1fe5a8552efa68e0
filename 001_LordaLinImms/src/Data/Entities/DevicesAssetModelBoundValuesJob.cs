/*
 * Stores a JobState subclass tied to one AssetModel, holding a list of EAV attribute values for it
 * as one large text field.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class DevicesAssetModelBoundValuesJob : JobState, IEntityTypeConfiguration<DevicesAssetModelBoundValuesJob>
{
    private AssetModel? _assetModel;
    private string? _eavAttributes;

    public long? AssetModelId { get; set; }
    public AssetModel? AssetModel { get => _assetModel; set { this.SetProperty(ref _assetModel, value, nameof(AssetModel)); } }

    /// <summary>
    /// A JSON array of EAV names and values
    /// </summary>
    [MaxLength(10 * 1024 * 1024)]
    public string? EavAttributes { get => _eavAttributes; set { this.SetProperty(ref _eavAttributes, value, nameof(EavAttributes)); } }

    public void Configure(EntityTypeBuilder<DevicesAssetModelBoundValuesJob> entity)
    {
        Configure<DevicesAssetModelBoundValuesJob>(entity);

        // Deleting the asset model deletes its job rows too; WithMany() maps no inverse navigation
        // on the model.
        entity
            .HasOne(e => e.AssetModel)
            .WithMany()
            .HasForeignKey(e => e.AssetModelId).OnDelete(DeleteBehavior.Cascade);
    }
}
