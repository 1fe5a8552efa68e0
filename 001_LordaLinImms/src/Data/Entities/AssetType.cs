/*
 * Maps the asset type entity with Entity Framework Core, linking each type to an optional budget
 * category and an optional asset category, and requiring both Uuid and Name to be unique across
 * all asset types.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

#pragma warning disable CS1591

namespace LordaLin.Imms.Data.Entities
{
    public class AssetType : EntityType, IEntityTypeConfiguration<AssetType>
    {
        private BudgetCategory budgetCategory;


        private AssetCategory category;

        public long? BudgetCategoryId { get; set; }

        
        public BudgetCategory BudgetCategory { get => budgetCategory; set => SetProperty(ref budgetCategory, value); }

        public long? CategoryId { get; set; }

        
        public AssetCategory Category { get => category; set => SetProperty(ref category, value); }

        public void Configure(EntityTypeBuilder<AssetType> entity)
        {
            base.Configure(entity);

            // Deleting a budget category sets BudgetCategoryId to null on its asset types instead
            // of removing them.
            entity.HasOne(p => p.BudgetCategory)
                .WithMany(p => p.AssetTypes)
                .HasForeignKey(p => p.BudgetCategoryId)
                .OnDelete(DeleteBehavior.SetNull);

            // Deleting an asset category deletes every asset type that points at it.
            entity.HasOne(p => p.Category)
                .WithMany()
                .HasForeignKey(p => p.CategoryId)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasIndex(p => p.Uuid)
              .IsUnique();

            entity.HasIndex(p => p.Name)
              .IsUnique();
        }
    }
}
