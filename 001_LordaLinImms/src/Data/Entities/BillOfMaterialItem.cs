using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities {

    /// <summary>
    /// Provides an entity representing an item within a bill of materials, including its manufacturer, model, order and purchasing details.
    /// </summary>
    public class BillOfMaterialItem : ResourceBase, IEntityTypeConfiguration<BillOfMaterialItem> {
        private BillOfMaterial billOfMaterial;
        private string customCategory;
        private string customManufacturer;
        private Organization manufacturer;
        private AssetModel model;
        private int? order;
        private PurchasingInfo purchasingInfo;

        /// <summary>
        /// Required marks the column as not nullable even though the property type is nullable.
        /// </summary>
        [Required]
        public long? BillOfMaterialId { get; set; }

        public BillOfMaterial BillOfMaterial
        {
            get => billOfMaterial;
            set => SetProperty(ref billOfMaterial, value, "BillOfMaterial");
        }

        public string CustomCategory
        {
            get => customCategory;
            set => SetProperty(ref customCategory, value, "CustomCategory");
        }

        public string CustomManufacturer
        {
            get => customManufacturer;
            set => SetProperty(ref customManufacturer, value, "CustomManufacturer");
        }

        public long? ManufacturerId { get; set; }

        public Organization Manufacturer
        {
            get => manufacturer;
            set => SetProperty(ref manufacturer, value, "Manufacturer");
        }

        public long? ModelId { get; set; }

        public AssetModel Model
        {
            get => model;
            set => SetProperty(ref model, value, "Model");
        }

        /// <summary>
        /// Order is nullable and has no uniqueness rule, so items can share a position or have
        /// none; callers that sort by it must handle ties and nulls.
        /// </summary>
        public int? Order
        {
            get => order;
            set => SetProperty(ref order, value, "Order");
        }

        public PurchasingInfo PurchasingInfo
        {
            get => purchasingInfo;
            set => SetProperty(ref purchasingInfo, value, "PurchasingInfo");
        }

        /// <summary>
        /// Configures the <see cref="BillOfMaterialItem"/> entity type and its properties, relationships, and ownership configurations.
        /// </summary>
        /// <param name="entity">The entity type builder used to configure the <see cref="BillOfMaterialItem"/> entity.</param>
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<BillOfMaterialItem> entity) {
            this.Configure<BillOfMaterialItem>(entity);
            // Purchasing details are owned and stored in the item's row.
            PurchasingInfo.Configure(entity: entity.OwnsOne(x => x.PurchasingInfo));
            // The foreign key to the bill of materials is required, so it cannot be nulled.
            // Deleting the bill deletes its items with it.
            entity.HasOne(x => x.BillOfMaterial).WithMany(x => x.Items).HasForeignKey(x => x.BillOfMaterialId).OnDelete(DeleteBehavior.Cascade);
            // Deleting a manufacturer or model keeps the item but clears the link.
            // CustomManufacturer and CustomCategory are free-text fields that stand apart from
            // these links.
            entity.HasOne(x => x.Manufacturer).WithMany().HasForeignKey(x => x.ManufacturerId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(x => x.Model).WithMany().HasForeignKey(x => x.ModelId).OnDelete(DeleteBehavior.SetNull);
        }
    }
}
