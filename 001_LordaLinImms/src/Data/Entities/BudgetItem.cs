/*
 * Describes one line of a budget as an EF Core entity, linking it to an asset model, asset type,
 * category and device, with counts, a lifetime and a unit cost. Every property writes through the
 * base SetProperty, and each navigation has a nullable long key beside it. Configure adds a unique
 * Uuid index and embeds UnitCost as an owned Price set up by Price.Configure. It also sets the
 * delete rules that decide which parent deletions carry down to items and which are refused.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    public class BudgetItem : EntityWithId, IHasUUID, IDescribed, IEntityTypeConfiguration<BudgetItem>
    {
        private AssetModel? _assetModel;
        private AssetType? _assetType;
        /// <summary>
        /// The count fields below are plain stored values. Nothing in this class derives one from
        /// another or checks them against Quantity.
        /// </summary>
        private long _averageReplacements;
        private Budget? _budget;
        private BudgetCategory? _budgetCategory;
        private DateTime? _created;
        private User? _createdBy;
        private string? _description;
        private Device? _device;
        private long _individualReplacements;
        private long _installed;
        private long _installedTotal;
        private int _lifetime;
        private long _quantity;
        /// <summary>
        /// Non-nullable owned value. By default, OwnsOne in Configure stores its members in the
        /// BudgetItem row rather than in a table of their own.
        /// </summary>
        private Price _unitCost;
        private DateTime? _updated;
        private User? _updatedBy;
        private string? _uuid;

        public long? AssetModelId { get; set; }
        public AssetModel? AssetModel
        {
            get { return _assetModel; }
            set { SetProperty(ref _assetModel, value); }
        }
        public long? AssetTypeId { get; set; }
        public AssetType? AssetType
        {
            get { return _assetType; }
            set { SetProperty(ref _assetType, value); }
        }
        public long AverageReplacements
        {
            get { return _averageReplacements; }
            set { SetProperty(ref _averageReplacements, value); }
        }
        public long? BudgetId { get; set; }
        public Budget? Budget
        {
            get { return _budget; }
            set { SetProperty(ref _budget, value); }
        }
        public long? BudgetCategoryId { get; set; }
        public BudgetCategory? BudgetCategory
        {
            get { return _budgetCategory; }
            set { SetProperty(ref _budgetCategory, value); }
        }
        public DateTime? Created
        {
            get { return _created; }
            set { SetProperty(ref _created, value); }
        }
        public long? CreatedById { get; set; }
        public User? CreatedBy
        {
            get { return _createdBy; }
            set { SetProperty(ref _createdBy, value); }
        }
        [MaxLength(8_000)]
        public string? Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }
        public long? DeviceId { get; set; }
        public Device? Device
        {
            get { return _device; }
            set { SetProperty(ref _device, value); }
        }
        public long IndividualReplacements
        {
            get { return _individualReplacements; }
            set { SetProperty(ref _individualReplacements, value); }
        }
        public long Installed
        {
            get { return _installed; }
            set { SetProperty(ref _installed, value); }
        }
        public long InstalledTotal
        {
            get { return _installedTotal; }
            set { SetProperty(ref _installedTotal, value); }
        }
        public int Lifetime
        {
            get { return _lifetime; }
            set { SetProperty(ref _lifetime, value); }
        }
        public long Quantity
        {
            get { return _quantity; }
            set { SetProperty(ref _quantity, value); }
        }
        public Price UnitCost
        {
            get { return _unitCost; }
            set { SetProperty(ref _unitCost, value); }
        }
        public DateTime? Updated
        {
            get { return _updated; }
            set { SetProperty(ref _updated, value); }
        }
        public long? UpdatedById { get; set; }
        public User? UpdatedBy
        {
            get { return _updatedBy; }
            set { SetProperty(ref _updatedBy, value); }
        }
        [MaxLength(36)]
        public string? Uuid
        {
            get { return _uuid; }
            set { SetProperty(ref _uuid, value); }
        }

        public void Configure(EntityTypeBuilder<BudgetItem> entity)
        {
            base.Configure(entity);

            // Indexes

            entity.HasIndex(p => p.Uuid).IsUnique();

            // Owned Entities

            Price.Configure(entity.OwnsOne(p => p.UnitCost));

            // Relationships

            entity.HasOne(p => p.AssetModel)
                .WithMany(p => p.BudgetItems)
                .HasForeignKey(p => p.AssetModelId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.AssetType)
                .WithMany()
                .HasForeignKey(p => p.AssetTypeId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.Budget)
                .WithMany(p => p.Items)
                .HasForeignKey(p => p.BudgetId)
                .OnDelete(DeleteBehavior.Cascade);
            // Restrict: a category still used by any item cannot be deleted, so its items must be
            // moved to another category or removed first.
            entity.HasOne(p => p.BudgetCategory)
                .WithMany()
                .HasForeignKey(p => p.BudgetCategoryId)
                .OnDelete(DeleteBehavior.Restrict);
            // Budget.Device is Restrict but this is Cascade. A device still referenced by a budget
            // cannot be deleted; once no budget references it, deleting it also deletes its items.
            entity.HasOne(p => p.Device)
                .WithMany()
                .HasForeignKey(p => p.DeviceId)
                .OnDelete(DeleteBehavior.Cascade);
            // Same Restrict rule as the other entities use for creator and updater users.
            entity.HasOne(p => p.CreatedBy)
                .WithMany()
                .HasForeignKey(p => p.CreatedById)
                .OnDelete(DeleteBehavior.Restrict);
            entity.HasOne(p => p.UpdatedBy)
                .WithMany()
                .HasForeignKey(p => p.UpdatedById)
                .OnDelete(DeleteBehavior.Restrict);
        }
    }
}
