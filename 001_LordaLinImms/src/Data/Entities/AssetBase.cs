/*
 * Holds the columns and navigations shared by asset entities, and the relationship mapping that
 * derived entity types reuse. Each navigation is backed by a private field written through
 * SetProperty, while its foreign key id is a plain auto-property beside it. A derived class's
 * Configure calls Configure<T> with its own builder, which first applies the HierarchicalObject
 * mapping and then the user and last-update relationships. IsTrackable and IsConsumable read the
 * category through Model and its Type.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Closed over Asset, so Parent and Children are typed to the concrete asset entity.
    /// </summary>
    public abstract class AssetBase : HierarchicalObject<Asset>, IHasLastModified
    {
        private User? assignedTo;
        private ICollection<Asset>? children;
        private AssetConditionCode? conditionCode;
        private User? confirmBy;
        private DateTime? confirmed;
        private string? costCode;
        private DateTime? created;
        private User? createdBy;
        private ICollection<Device>? devices;
        private DateTime? expires;
        private string? job;
        private DateTime? lastModified;
        private AssetStateUpdateRecord? lastStateUpdate;
        private AssetUpdate? lastUpdate;
        private Lease? lease;
        private bool leased;
        private Location? location;
        private DateTime? manufactured;
        private AssetModel? model;
        private Organization? owner;
        private Asset? parent;
        private float? perSKURemain;
        private Purchase? purchase;
        private bool purchased;
        private string? serialNum;
        private int? serviceHours;
        private int? skuCount;
        private float? skuFraction;
        private AssetState? state;
        private string? tag;
        private bool underWarranty;
        private string? updateNotes;
        private DateTime? updated;
        private User? updatedBy;
        private int? usefulHours;
        private Warranty? warranty;
        /// <summary>
        /// Id properties bypass SetProperty, and setting an id such as AssignedToId leaves the
        /// matching navigation field unchanged; nothing in this class keeps the two in step.
        /// </summary>
        public long? AssignedToId { get; set; }
        public User? AssignedTo { get => assignedTo; set => SetProperty(ref assignedTo, value); }
        /// <summary>
        /// Overrides the hierarchy's collection so the children are kept in this class's field.
        /// </summary>
        public override ICollection<Asset>? Children { get => children; set => SetProperty(ref children, value); }
        public long? ConditionCodeId { get; set; }
        public AssetConditionCode? ConditionCode { get => conditionCode; set => SetProperty(ref conditionCode, value); }
        public long? ConfirmById { get; set; }
        public User? ConfirmBy { get => confirmBy; set => SetProperty(ref confirmBy, value); }
        public DateTime? Confirmed { get => confirmed; set => SetProperty(ref confirmed, value); }
        public string? CostCode { get => costCode; set => SetProperty(ref costCode, value); }
        public DateTime? Created { get => created; set => SetProperty(ref created, value); }
        public long? CreatedById { get; set; }
        public User? CreatedBy { get => createdBy; set => SetProperty(ref createdBy, value); }
        public ICollection<Device>? Devices { get => devices; set => SetProperty(ref devices, value); }
        public DateTime? Expires { get => expires; set => SetProperty(ref expires, value); }
        public string? Job { get => job; set => SetProperty(ref job, value); }
        public DateTime? LastModified { get => lastModified; set => SetProperty(ref lastModified, value); }
        public long? LastStateUpdateId { get; set; }
        public AssetStateUpdateRecord? LastStateUpdate { get => lastStateUpdate; set => SetProperty(ref lastStateUpdate, value); }
        public long? LastUpdateId { get; set; }
        public AssetUpdate? LastUpdate { get => lastUpdate; set => SetProperty(ref lastUpdate, value); }
        public Lease? Lease { get => lease; set => SetProperty(ref lease, value); }
        /// <summary>
        /// Leased is stored separately from Lease, and nothing in this class sets one from the
        /// other; Purchased and UnderWarranty stand the same way beside Purchase and Warranty.
        /// </summary>
        public bool Leased { get => leased; set => SetProperty(ref leased, value); }
        public long? LocationId { get; set; }
        public Location? Location { get => location; set => SetProperty(ref location, value); }
        public DateTime? Manufactured { get => manufactured; set => SetProperty(ref manufactured, value); }
        public long? ModelId { get; set; }
        public AssetModel? Model { get => model; set => SetProperty(ref model, value); }
        public long? OwnerId { get; set; }
        public Organization? Owner { get => owner; set => SetProperty(ref owner, value); }
        public long? ParentId { get; set; }
        public override Asset? Parent { get => parent; set => SetProperty(ref parent, value); }
        /// <summary>
        /// PerSKURemain, SkuCount and SkuFraction are stored as given; no code here derives one
        /// from another.
        /// </summary>
        public float? PerSKURemain { get => perSKURemain; set => SetProperty(ref perSKURemain, value); }
        public Purchase? Purchase { get => purchase; set => SetProperty(ref purchase, value); }
        public bool Purchased { get => purchased; set => SetProperty(ref purchased, value); }
        public string? SerialNum { get => serialNum; set => SetProperty(ref serialNum, value); }
        public int? ServiceHours { get => serviceHours; set => SetProperty(ref serviceHours, value); }
        public int? SkuCount { get => skuCount; set => SetProperty(ref skuCount, value); }
        public float? SkuFraction { get => skuFraction; set => SetProperty(ref skuFraction, value); }
        public long? StateId { get; set; }
        public AssetState? State { get => state; set => SetProperty(ref state, value); }
        public string? Tag { get => tag; set => SetProperty(ref tag, value); }
        public bool UnderWarranty { get => underWarranty; set => SetProperty(ref underWarranty, value); }
        /// <summary>
        /// MaxLength caps both the column size and the validated length at 8000 characters.
        /// </summary>
        [MaxLength(8000)]
        public string? UpdateNotes { get => updateNotes; set => SetProperty(ref updateNotes, value); }
        public DateTime? Updated { get => updated; set => SetProperty(ref updated, value); }
        public long? UpdatedById { get; set; }
        public User? UpdatedBy { get => updatedBy; set => SetProperty(ref updatedBy, value); }
        public int? UsefulHours { get => usefulHours; set => SetProperty(ref usefulHours, value); }
        public Warranty? Warranty { get => warranty; set => SetProperty(ref warranty, value); }

        /// <summary>
        /// Generic so each derived entity type can apply the same relationships to its own builder;
        /// being protected, it is reached through a subclass's Configure rather than directly by
        /// EF.
        /// </summary>
        protected void Configure<T>(EntityTypeBuilder<T> entity) where T : AssetBase
        {
            // The inherited hierarchy mapping is applied first, so the relationships below are
            // added on top of it.
            base.Configure<T>(entity);
            // The user links (assigned to, confirmed by, created by, updated by) have no
            // collection on User, hence WithMany() with no argument; deleting a user sets these
            // ids to null and keeps the asset.
            entity
                .HasOne(p => p.AssignedTo)
                .WithMany()
                .HasForeignKey(p => p.AssignedToId)
                .OnDelete(DeleteBehavior.SetNull);
            entity
                .HasOne(p => p.ConfirmBy)
                .WithMany()
                .HasForeignKey(p => p.ConfirmById)
                .OnDelete(DeleteBehavior.SetNull);
            entity
                .HasOne(p => p.CreatedBy)
                .WithMany()
                .HasForeignKey(p => p.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);
            // A one-to-one link needs HasForeignKey<T> to put the key on the asset side;
            // IsRequired(false) allows an asset with no last state update, and deleting that
            // record clears LastStateUpdateId.
            entity
                .HasOne(p => p.LastStateUpdate)
                .WithOne()
                .HasForeignKey<T>(p => p.LastStateUpdateId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.SetNull);
            // Same shape for LastUpdate: optional, key held by the asset, cleared when the update
            // row is deleted.
            entity
                .HasOne(p => p.LastUpdate)
                .WithOne()
                .HasForeignKey<T>(p => p.LastUpdateId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.SetNull);
            // Like the other user links, deleting the updating user nulls UpdatedById instead of
            // removing the asset.
            entity
                .HasOne(p => p.UpdatedBy)
                .WithMany()
                .HasForeignKey(p => p.UpdatedById)
                .OnDelete(DeleteBehavior.SetNull);

        }

        /// <summary>
        /// Any null along Model, Type and Category yields false; for example, an asset whose Model
        /// has no Type is neither trackable nor consumable.
        /// </summary>
        public bool IsTrackable => Model?.Type?.Category?.IsTrackable ?? false;
        public bool IsConsumable => Model?.Type?.Category?.IsConsumable ?? false;
    }
}
