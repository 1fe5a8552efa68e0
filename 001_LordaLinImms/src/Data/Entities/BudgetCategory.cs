/*
 * Stores a budget category as an EF Core entity that maps itself, using the same
 * private-field-plus-SetProperty pattern for each property. Nullable Id properties hold the
 * creator and updater keys. Configure keeps the base mapping, ties both user references with
 * Restrict deletes, and makes both Uuid and Name unique.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    public class BudgetCategory : EntityWithId, IHasUUID, INamed, IDescribed, ICanBeDisabled, IHasLastModified, IEntityTypeConfiguration<BudgetCategory>
    {
        private ICollection<AssetType>? _assetTypes;
        private DateTime? _created;
        private User? _createdBy;
        private string? _description;
        /// <summary>
        /// Plain bool, so the column is required and a new category starts enabled (false).
        /// </summary>
        private bool _disabled;
        private DateTime? _lastModified;
        private string _name;
        private string? _updateNotes;
        private DateTime? _updated;
        private User? _updatedBy;
        private string? _uuid;

        /// <summary>
        /// Pairs with AssetType.BudgetCategory to form one relationship with the asset types. This
        /// class sets no delete rule for that relationship.
        /// </summary>
        [InverseProperty(nameof(AssetType.BudgetCategory))]
        public ICollection<AssetType>? AssetTypes
        {
            get { return _assetTypes; }
            set { SetProperty(ref _assetTypes, value); }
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
        public bool Disabled
        {
            get { return _disabled; }
            set { SetProperty(ref _disabled, value); }
        }
        public DateTime? LastModified
        {
            get { return _lastModified; }
            set { SetProperty(ref _lastModified, value); }
        }
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        public string? UpdateNotes
        {
            get { return _updateNotes; }
            set { SetProperty(ref _updateNotes, value); }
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

        public void Configure(EntityTypeBuilder<BudgetCategory> entity)
        {
            base.Configure(entity);

            // Relationships

            entity.HasOne(p => p.CreatedBy)
                .WithMany()
                .HasForeignKey(p => p.CreatedById)
                .OnDelete(DeleteBehavior.Restrict);
            entity.HasOne(p => p.UpdatedBy)
                .WithMany()
                .HasForeignKey(p => p.UpdatedById)
                .OnDelete(DeleteBehavior.Restrict);

            // Indexes

            entity.HasIndex(p => p.Uuid).IsUnique();
            // Names must be unique across all categories, so inserting a category with an existing
            // name, or renaming one to it, fails at the database. Whether names differing only in
            // case clash depends on the column's collation.
            entity.HasIndex(p => p.Name).IsUnique();
        }
    }
}
