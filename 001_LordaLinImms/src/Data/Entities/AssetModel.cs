/*
 * Maps asset models and their six typed attribute-value tables to the database with Entity
 * Framework Core. AssetModel holds catalog data such as names, dates, lifetimes, prices, size and
 * weight, plus links to its assets, budget items, creator, updater, manufacturer and type. Its
 * Configure method stores the price, dimension and weight values as owned parts of the model row
 * and sets up foreign keys and indexes. Each AssetModelAttribute class ties one stored value to a
 * single AssetModel through AssetModelId, and its Configure pairs with one of AssetModel's
 * collections. Navigation and data setters go through SetProperty with their own names, while
 * foreign-key ids use plain setters.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Represents an undifferentiated generic type of equipment or object.
    /// </summary>
    public class AssetModel : SKU, IHasUUID, INamed, IDescribed, ICanBeDisabled, IHasLastModified, IEntityTypeConfiguration<AssetModel>
    {
        /// <summary>
        /// Pairs this collection with Asset.Model, so EF maps the two sides as one relationship
        /// rather than two.
        /// </summary>
        [InverseProperty(nameof(Entities.Asset.Model))]
        public ICollection<Entities.Asset>? Assets { get; set => this.SetProperty(ref field, value, nameof(Assets)); }
        /// <summary>
        /// Nullable owned value: Configure maps it with OwnsOne, so it is stored in the asset
        /// model's row instead of its own table.
        /// </summary>
        public Entities.Price? AvgPrice { get; set => this.SetProperty(ref field, value, nameof(AvgPrice)); }
        [InverseProperty(nameof(Entities.BudgetItem.AssetModel))]
        public ICollection<Entities.BudgetItem>? BudgetItems { get; set => this.SetProperty(ref field, value, nameof(BudgetItems)); }
        /// <summary>
        /// Each of the six attribute collections pairs with the AssetModel navigation on its value
        /// class, and that class's Configure declares the foreign key and cascade delete.
        /// </summary>
        [InverseProperty(nameof(AssetModelAttributeChoice.AssetModel))]
        public ICollection<AssetModelAttributeChoice>? ChoiceFields { get; set => this.SetProperty(ref field, value, nameof(ChoiceFields)); }
        public string? ClearName { get; set => this.SetProperty(ref field, value, nameof(ClearName)); }
        public DateTime? Created { get; set => this.SetProperty(ref field, value, nameof(Created)); }
        /// <summary>
        /// Foreign key behind CreatedBy; it has a plain setter, so assigning it skips SetProperty.
        /// </summary>
        public long? CreatedById { get; set; }
        public Entities.User? CreatedBy { get; set => this.SetProperty(ref field, value, nameof(CreatedBy)); }
        /// <summary>
        /// Bounds Description to 8000 characters for both the column and annotation validation.
        /// </summary>
        [MaxLength(8000)]
        public string? Description { get; set => this.SetProperty(ref field, value, nameof(Description)); }
        public bool Disabled { get; set => this.SetProperty(ref field, value, nameof(Disabled)); }
        [InverseProperty(nameof(AssetModelAttributeDouble.AssetModel))]
        public ICollection<AssetModelAttributeDouble>? DoubleFields { get; set => this.SetProperty(ref field, value, nameof(DoubleFields)); }
        public DateTime? EndOfSales { get; set => this.SetProperty(ref field, value, nameof(EndOfSales)); }
        public DateTime? EndOfSupport { get; set => this.SetProperty(ref field, value, nameof(EndOfSupport)); }
        [InverseProperty(nameof(AssetModelAttributeFile.AssetModel))]
        public ICollection<AssetModelAttributeFile>? FileFields { get; set => this.SetProperty(ref field, value, nameof(FileFields)); }
        /// <summary>
        /// Non-nullable owned price, mapped with OwnsOne in Configure like AvgPrice.
        /// </summary>
        public Entities.Price InsCost { get; set => this.SetProperty(ref field, value, nameof(InsCost)); }
        public DateTime? LastModified { get; set => this.SetProperty(ref field, value, nameof(LastModified)); }
        [InverseProperty(nameof(AssetModelAttributeLong.AssetModel))]
        public ICollection<AssetModelAttributeLong>? LongFields { get; set => this.SetProperty(ref field, value, nameof(LongFields)); }
        public long? ManufacturerId { get; set; }
        public Entities.Organization? Manufacturer { get; set => this.SetProperty(ref field, value, nameof(Manufacturer)); }
        public Entities.Dimensions ModelDimensions { get; set => this.SetProperty(ref field, value, nameof(ModelDimensions)); }
        public Entities.Weight ModelWeight { get; set => this.SetProperty(ref field, value, nameof(ModelWeight)); }
        public string? Name { get; set => this.SetProperty(ref field, value, nameof(Name)); }
        public int? ServiceLifetime { get; set => this.SetProperty(ref field, value, nameof(ServiceLifetime)); }
        public DateTime? Since { get; set => this.SetProperty(ref field, value, nameof(Since)); }
        [InverseProperty(nameof(AssetModelAttributeString.AssetModel))]
        public ICollection<AssetModelAttributeString>? StringFields { get; set => this.SetProperty(ref field, value, nameof(StringFields)); }
        [InverseProperty(nameof(AssetModelAttributeDatetime.AssetModel))]
        public ICollection<AssetModelAttributeDatetime>? TimeFields { get; set => this.SetProperty(ref field, value, nameof(TimeFields)); }
        public long? TypeId { get; set; }
        public AssetType? Type { get; set => this.SetProperty(ref field, value, nameof(Type)); }
        public string? UpdateNotes { get; set => this.SetProperty(ref field, value, nameof(UpdateNotes)); }
        public DateTime? Updated { get; set => this.SetProperty(ref field, value, nameof(Updated)); }
        public long? UpdatedById { get; set; }
        public User? UpdatedBy { get; set => this.SetProperty(ref field, value, nameof(UpdatedBy)); }
        public int? UsefulLifetime { get; set => this.SetProperty(ref field, value, nameof(UsefulLifetime)); }
        /// <summary>
        /// 36 characters fits a hyphenated GUID string; Configure also makes this column unique.
        /// </summary>
        [MaxLength(36)]
        public string? Uuid { get; set => this.SetProperty(ref field, value, nameof(Uuid)); }
        public int? Warranty { get; set => this.SetProperty(ref field, value, nameof(Warranty)); }
        /// <summary>
        /// Mapping is applied in a fixed order: the base, then the owned values, then the
        /// relationships, then the indexes.
        /// </summary>
        public void Configure(EntityTypeBuilder<AssetModel> entity)
        {
            // Applies the SKU base mapping before the model-specific parts are added.
            base.Configure(entity);
            // Each owned value's own Configure receives the owned-navigation builder, so that type
            // decides its column layout within this table.
            Price.Configure(entity.OwnsOne(p => p.AvgPrice));
            Price.Configure(entity.OwnsOne(p => p.InsCost));
            Dimensions.Configure(entity.OwnsOne(p => p.ModelDimensions));
            Weight.Configure(entity.OwnsOne(p => p.ModelWeight));
            // Deleting a user sets CreatedById to null instead of deleting the models that user
            // created.
            entity.HasOne(p => p.CreatedBy)
                .WithMany()
                .HasForeignKey(p => p.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);
            // Deleting an organization deletes its asset models, and through the attribute
            // classes' cascades their attribute values too.
            entity.HasOne(p => p.Manufacturer)
                .WithMany(p => p.AssetModels)
                .HasForeignKey(p => p.ManufacturerId)
                .OnDelete(DeleteBehavior.Cascade);
            // Deleting an asset type also deletes every model of that type.
            entity.HasOne(p => p.Type)
                .WithMany()
                .HasForeignKey(p => p.TypeId)
                .OnDelete(DeleteBehavior.Cascade);
            // Deleting a user sets UpdatedById to null, as for CreatedBy.
            entity.HasOne(p => p.UpdatedBy)
                .WithMany()
                .HasForeignKey(p => p.UpdatedById)
                .OnDelete(DeleteBehavior.SetNull);
            entity.HasIndex(p => p.Uuid)
                .IsUnique();
            // SKU numbers are unique per manufacturer. For example, two models of manufacturer 5
            // cannot share SKU "A1", but a model of manufacturer 6 may reuse it.
            entity.HasIndex(p => new { p.ManufacturerId, p.SkuNumber })
                .IsUnique();
            // Upc uniqueness is scoped to the manufacturer in the same way.
            entity.HasIndex(p => new { p.ManufacturerId, p.Upc })
                .IsUnique();
            // Model names are unique within one manufacturer.
            entity.HasIndex(p => new { p.ManufacturerId, p.Name })
                .IsUnique();
            // Plain, non-unique index that speeds lookups by ClearName.
            entity.HasIndex(p => p.ClearName);
        }
    }
    /// <summary>
    /// Choice-typed attribute value belonging to one AssetModel and listed in its ChoiceFields.
    /// </summary>
    public class AssetModelAttributeChoice : EavChoiceValue, IEntityTypeConfiguration<AssetModelAttributeChoice>
    {
        public long? AssetModelId { get; set; }
        public AssetModel? AssetModel { get; set => this.SetProperty(ref field, value, nameof(AssetModel)); }
        /// <summary>
        /// Hides the base Configure with new. It runs the base mapping first, then adds the link to
        /// AssetModel.
        /// </summary>
        public new void Configure(EntityTypeBuilder<AssetModelAttributeChoice> entity)
        {
            base.Configure(entity);
            // Deleting the asset model deletes its choice values.
            entity.HasOne(p => p.AssetModel)
                .WithMany(p => p.ChoiceFields)
                .HasForeignKey(p => p.AssetModelId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasIndex(p => p.Uuid)
                .IsUnique();
            // Non-unique index for finding values by attribute and chosen option, such as all
            // models with one given choice for an attribute.
            entity.HasIndex(p => new { p.AttributeId, p.ValueId });
        }
    }
    /// <summary>
    /// Date-time attribute value belonging to one AssetModel and listed in its TimeFields.
    /// </summary>
    public class AssetModelAttributeDatetime : EavDatetime, IEntityTypeConfiguration<AssetModelAttributeDatetime>
    {
        public long? AssetModelId { get; set; }
        public AssetModel? AssetModel { get; set => this.SetProperty(ref field, value, nameof(AssetModel)); }
        public new void Configure(EntityTypeBuilder<AssetModelAttributeDatetime> entity)
        {
            base.Configure(entity);
            // Deleting the asset model deletes its date-time values.
            entity.HasOne(p => p.AssetModel)
                .WithMany(p => p.TimeFields)
                .HasForeignKey(p => p.AssetModelId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasIndex(p => p.Uuid)
                .IsUnique();
            // Supports lookups and range scans on one attribute's date values.
            entity.HasIndex(p => new { p.AttributeId, p.Value });
        }
    }
    /// <summary>
    /// Double-typed attribute value belonging to one AssetModel and listed in its DoubleFields.
    /// </summary>
    public class AssetModelAttributeDouble : EavDouble, IEntityTypeConfiguration<AssetModelAttributeDouble>
    {
        public long? AssetModelId { get; set; }
        public AssetModel? AssetModel { get; set => this.SetProperty(ref field, value, nameof(AssetModel)); }
        public new void Configure(EntityTypeBuilder<AssetModelAttributeDouble> entity)
        {
            base.Configure(entity);
            entity.HasOne(p => p.AssetModel)
                .WithMany(p => p.DoubleFields)
                .HasForeignKey(p => p.AssetModelId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasIndex(p => p.Uuid)
                .IsUnique();
            // Supports filtering one attribute by numeric value.
            entity.HasIndex(p => new { p.AttributeId, p.Value });
        }
    }
    /// <summary>
    /// File attribute value belonging to one AssetModel and listed in its FileFields.
    /// </summary>
    public class AssetModelAttributeFile : EavFile, IEntityTypeConfiguration<AssetModelAttributeFile>
    {
        public long? AssetModelId { get; set; }
        public AssetModel? AssetModel { get; set => this.SetProperty(ref field, value, nameof(AssetModel)); }
        /// <summary>
        /// Configures only the AssetModel link; it adds no Uuid or value index here, unlike the
        /// sibling classes.
        /// </summary>
        public new void Configure(EntityTypeBuilder<AssetModelAttributeFile> entity)
        {
            base.Configure(entity);
            entity.HasOne(p => p.AssetModel)
                .WithMany(p => p.FileFields)
                .HasForeignKey(p => p.AssetModelId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
    /// <summary>
    /// Long-typed attribute value belonging to one AssetModel and listed in its LongFields.
    /// </summary>
    public class AssetModelAttributeLong : EavLong, IEntityTypeConfiguration<AssetModelAttributeLong>
    {
        public long? AssetModelId { get; set; }
        public AssetModel? AssetModel { get; set => this.SetProperty(ref field, value, nameof(AssetModel)); }
        public new void Configure(EntityTypeBuilder<AssetModelAttributeLong> entity)
        {
            base.Configure(entity);
            entity.HasOne(p => p.AssetModel)
                .WithMany(p => p.LongFields)
                .HasForeignKey(p => p.AssetModelId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasIndex(p => p.Uuid)
                .IsUnique();
            entity.HasIndex(p => new { p.AttributeId, p.Value });
        }
    }
    /// <summary>
    /// String attribute value belonging to one AssetModel and listed in its StringFields. Its
    /// Configure adds the Uuid index but no value index.
    /// </summary>
    public class AssetModelAttributeString : EavString, IEntityTypeConfiguration<AssetModelAttributeString>
    {
        public long? AssetModelId { get; set; }
        public AssetModel? AssetModel { get; set => this.SetProperty(ref field, value, nameof(AssetModel)); }
        public new void Configure(EntityTypeBuilder<AssetModelAttributeString> entity)
        {
            base.Configure(entity);
            entity.HasOne(p => p.AssetModel)
                .WithMany(p => p.StringFields)
                .HasForeignKey(p => p.AssetModelId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasIndex(p => p.Uuid)
                .IsUnique();
        }
    }
}
