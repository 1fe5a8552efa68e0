/*
 * Models a location as a node in a tree of locations. It holds the location's address,
 * geolocation, type, audit stamps and the typed custom-field values attached to it. Every property
 * writes through the base SetProperty. Configure applies the inherited hierarchical mapping first,
 * then adds the delete rules and indexes that are specific to locations. GetCustomFieldValues
 * merges the six typed value collections, each paired with a Location navigation on one value
 * class, into one list. GetContracts and GetActiveContractIds read the contract links and keep
 * only those whose contract is active.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// The class is the entity and, through IEntityTypeConfiguration, also supplies its own mapping
    /// in Configure.
    /// </summary>
    public class Location
        : HierarchicalObject<Location>
        , IEntityTypeConfiguration<Location>
        , ICustomFieldValues
    {
        private Address? address;
        private ICollection<Asset>? assets;
        private LocationCategory? category;
        private ICollection<Location>? children;
        private ICollection<LocationAttributeChoice>? choiceFields;
        private ICollection<ContractLocation>? contracts;
        private DateTime? created;
        private User? createdBy;
        private ICollection<Device>? devices;
        private ICollection<LocationAttributeDouble>? doubleFields;
        private ICollection<LocationAttributeFile>? fileFields;
        private Geolocation? geolocation;
        private ICollection<ServiceBudgetLocation>? locations;
        private ICollection<LocationAttributeLong>? longFields;
        private bool markedForPurge;
        private Location? parent;
        private ICollection<PMPlanLocation>? pmPlanLocations;
        private ICollection<LocationAttributeString>? stringFields;
        private ICollection<LocationAttributeDatetime>? timeFields;
        private LocationType? type;
        private DateTime? updated;
        private User? updatedBy;
        private string? notPermittedAttributesWithValues;

        public Address? Address
        {
            get => address;
            set => SetProperty(ref address, value);
        }

        /// <summary>
        /// InverseProperty ties this collection to Asset.Location, so EF treats the two as ends of
        /// one relationship instead of two.
        /// </summary>
        [InverseProperty(nameof(Asset.Location))]
        public ICollection<Asset>? Assets
        {
            get => assets;
            set => SetProperty(ref assets, value);
        }

        public LocationCategory? Category
        {
            get => category;
            set => SetProperty(ref category, value);
        }

        /// <summary>
        /// Pairs with Parent; Configure declares the same pairing again and adds ParentId as its
        /// key.
        /// </summary>
        [InverseProperty(nameof(Entities.Location.Parent))]
        public override ICollection<Location>? Children
        {
            get => children;
            set => SetProperty(ref children, value);
        }

        [InverseProperty(nameof(LocationAttributeChoice.Location))]
        public ICollection<LocationAttributeChoice>? ChoiceFields
        {
            get => choiceFields;
            set => SetProperty(ref choiceFields, value);
        }

        [InverseProperty(nameof(ContractLocation.Location))]
        public ICollection<ContractLocation>? Contracts
        {
            get => contracts;
            set => SetProperty(ref contracts, value);
        }

        public DateTime? Created
        {
            get => created;
            set => SetProperty(ref created, value);
        }
        /// <summary>
        /// Foreign key for CreatedBy; Configure sets it to null when that user is deleted, and
        /// UpdatedById follows the same rule.
        /// </summary>
        public long? CreatedById { get; set; }
        public User? CreatedBy
        {
            get => createdBy;
            set => SetProperty(ref createdBy, value);
        }

        [InverseProperty(nameof(Device.Location))]
        public ICollection<Device>? Devices
        {
            get => devices;
            set => SetProperty(ref devices, value);
        }

        [InverseProperty(nameof(LocationAttributeDouble.Location))]
        public ICollection<LocationAttributeDouble>? DoubleFields
        {
            get => doubleFields;
            set => SetProperty(ref doubleFields, value);
        }

        [InverseProperty(nameof(LocationAttributeFile.Location))]
        public ICollection<LocationAttributeFile>? FileFields
        {
            get => fileFields;
            set => SetProperty(ref fileFields, value);
        }

        public Geolocation? Geolocation
        {
            get => geolocation;
            set => SetProperty(ref geolocation, value);
        }

        [InverseProperty(nameof(ServiceBudgetLocation.Location))]
        public ICollection<ServiceBudgetLocation>? Locations
        {
            get => locations;
            set => SetProperty(ref locations, value);
        }

        [InverseProperty(nameof(LocationAttributeLong.Location))]
        public ICollection<LocationAttributeLong>? LongFields
        {
            get => longFields;
            set => SetProperty(ref longFields, value);
        }

        public bool MarkedForPurge
        {
            get => markedForPurge;
            set => SetProperty(ref markedForPurge, value);
        }
        /// <summary>
        /// Foreign key to the parent location; null marks a root, and deleting the parent nulls it,
        /// so children become roots instead of being deleted.
        /// </summary>
        public long? ParentId { get; set; }

        public override Location? Parent
        {
            get => parent;
            set => SetProperty(ref parent, value);
        }

        [InverseProperty(nameof(PMPlanLocation.Location))]
        public ICollection<PMPlanLocation>? PmPlanLocations
        {
            get => pmPlanLocations;
            set => SetProperty(ref pmPlanLocations, value);
        }

        [InverseProperty(nameof(LocationAttributeString.Location))]
        public ICollection<LocationAttributeString>? StringFields
        {
            get => stringFields;
            set => SetProperty(ref stringFields, value);
        }

        [InverseProperty(nameof(LocationAttributeDatetime.Location))]
        public ICollection<LocationAttributeDatetime>? TimeFields
        {
            get => timeFields;
            set => SetProperty(ref timeFields, value);
        }
        /// <summary>
        /// Foreign key for Type; unlike the user and parent keys, deleting the LocationType
        /// cascades and deletes the locations that use it.
        /// </summary>
        public long? TypeId { get; set; }
        public LocationType? Type
        {
            get => type;
            set => SetProperty(ref type, value);
        }

        public DateTime? Updated
        {
            get => updated;
            set => SetProperty(ref updated, value);
        }
        public long? UpdatedById { get; set; }
        public User? UpdatedBy
        {
            get => updatedBy;
            set => SetProperty(ref updatedBy, value);
        }

        public string? NotPermittedAttributesWithValues
        {
            get => notPermittedAttributesWithValues;
            set => SetProperty(ref notPermittedAttributesWithValues, value);
        }

        public void Configure(EntityTypeBuilder<Location> entity)
        {
            // Applies the base-class mapping before the location-specific rules below.
            Configure<Location>(entity);

            entity.Property(p => p.Category).HasConversion<string>();
            // The address is owned, so its columns belong to the location row, and its mapping
            // comes from Address.Configure.
            Address.Configure(entity.OwnsOne(p => p.Address));
            entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);
            // A deleted parent leaves its subtree in place, with each direct child's ParentId set
            // to null.
            entity.HasMany(p => p.Children).WithOne(p => p.Parent).HasForeignKey(p => p.ParentId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.Type).WithMany().HasForeignKey(p => p.TypeId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(DeleteBehavior.SetNull);
            // Path inside the owned MaterializedPath must be unique, so no two locations share a
            // path.
            entity.OwnsOne(p => p.MaterializedPath).HasIndex(p => p.Path).IsUnique(true);
            entity.HasIndex(p => p.Uuid).IsUnique(true);
            // Names must be unique per ParentId, so siblings cannot share a name, but the same
            // name may appear under different parents.
            entity.HasIndex(p => new { p.Name, p.ParentId }).IsUnique(true);
            // This index and the two below are non-unique and support queries that sort or filter
            // on these columns.
            entity.HasIndex(p => p.SortName);
            entity.HasIndex(p => p.SortFullPathName);
            entity.HasIndex(p => new { p.Name, p.Description });
        }

        /// <summary>
        /// Keeps a link only when its Contract is present and IsActive is true, so links without a
        /// loaded Contract are skipped. Two links to the same contract object give one entry. The
        /// result is an ImmutableHashSet, so the ISet mutators on it throw NotSupportedException.
        /// </summary>
        public ISet<Contract> GetContracts()
        {
            return contracts
                .Where(it => it.Contract?.IsActive == true)
                .Select(it => it.Contract)
                .ToImmutableHashSet();
        }

        /// <summary>
        /// Uses the same filter as GetContracts but collects ContractId, so ids repeated across
        /// links collapse into one.
        /// </summary>
        public ISet<long> GetActiveContractIds()
        {
            return contracts
                .Where(it => it.Contract?.IsActive == true)
                .Select(it => it.ContractId)
                .ToImmutableHashSet();
        }

        #region ICustomFieldValues Interface

        /// <summary>
        /// Builds a new list in a fixed order: choice, double, file, long, string, then datetime
        /// values. A null collection adds nothing, so with all six null the result is empty.
        /// Changing the returned list leaves the entity's collections untouched.
        /// </summary>
        public ICollection<IEavValue> GetCustomFieldValues()
        {
            var allValues = new List<IEavValue>();

            allValues.AddRange(ChoiceFields ?? ArraySegment<LocationAttributeChoice>.Empty);
            allValues.AddRange(DoubleFields ?? ArraySegment<LocationAttributeDouble>.Empty);
            allValues.AddRange(FileFields ?? ArraySegment<LocationAttributeFile>.Empty);
            allValues.AddRange(LongFields ?? ArraySegment<LocationAttributeLong>.Empty);
            allValues.AddRange(StringFields ?? ArraySegment<LocationAttributeString>.Empty);
            allValues.AddRange(TimeFields ?? ArraySegment<LocationAttributeDatetime>.Empty);

            return allValues;
        }

        #endregion ICustomFieldValues Interface
    }
}
