/*
 * Maps a named drawing set that groups Drawing rows and links to contracts through
 * DrawingSetContract join rows. A set can also point to a location, a root device, a design
 * connector profile, and the users who created and last updated it. Every setter passes its
 * property name to SetProperty, while the foreign key id properties are plain auto-properties.
 * Configure applies the EntityWithId base setup, then decides how each reference reacts when its
 * target is deleted, and enforces unique names per root device and location.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Defines a collection of drawings that belong to a consistent model
    /// This can be built up from individual Contracts, or it can be applied to a
    /// device and all of its children.
    /// </summary>
    public class DrawingSet : EntityWithId, INamed, IDescribed, ICanBeDisabled, 
        IHasLastModified, IEntityTypeConfiguration<DrawingSet>
    {
        private ICollection<DrawingSetContract>? contracts;
        private DateTime? created;
        private User? createdBy;
        private string? description;
        private DesignConnectorProfile? designConnector;
        private bool disabled;
        private ICollection<Drawing>? drawings;
        private DateTime? lastModified;
        private Location? location;
        private bool markedForPurge;
        private string? name;
        private Device? rootDevice;
        private DateTime? updated;
        private User? updatedBy;

        /// <summary>
        /// InverseProperty pairs this collection with DrawingSetContract.DrawingSet, which matches
        /// the WithMany(p =&gt; p.Contracts) in that class's configuration.
        /// </summary>
        [InverseProperty(nameof(DrawingSetContract.DrawingSet))]
        public ICollection<DrawingSetContract>? Contracts
        {
            get => contracts;
            set => SetProperty(ref contracts, value, nameof(Contracts));
        }
        /// <summary>
        /// This class never sets Created, Updated or LastModified itself.
        /// </summary>
        public DateTime? Created
        {
            get => created;
            set => SetProperty(ref created, value, nameof(Created));
        }
        public long? CreatedById { get; set; }
        public User? CreatedBy
        {
            get => createdBy;
            set => SetProperty(ref createdBy, value, nameof(CreatedBy));
        }
        [MaxLength(8000)]
        public string? Description
        {
            get => description;
            set => SetProperty(ref description, value, nameof(Description));
        }        
        public long? DesignConnectorId { get; set; }
        public DesignConnectorProfile? DesignConnector
        {
            get => designConnector;
            set => SetProperty(ref designConnector, value, nameof(DesignConnector));
        }
        public bool Disabled
        {
            get => disabled;
            set => SetProperty(ref disabled, value, nameof(Disabled));
        }
        /// <summary>
        /// Pairs with Drawing.DrawingSet, so EF Core maps the two navigations as one relationship
        /// rather than two unrelated foreign keys.
        /// </summary>
        [InverseProperty(nameof(Drawing.DrawingSet))]
        public ICollection<Drawing>? Drawings
        {
            get => drawings;
            set => SetProperty(ref drawings, value, nameof(Drawings));
        }
        public DateTime? LastModified
        {
            get => lastModified;
            set => SetProperty(ref lastModified, value, nameof(LastModified));
        }
        public long? LocationId { get; set; }
        public Location? Location
        {
            get => location;
            set => SetProperty(ref location, value, nameof(Location));
        }
        /// <summary>
        /// Like Disabled, this is a plain flag, and nothing in this class reads it or removes rows.
        /// </summary>
        public bool MarkedForPurge
        {
            get => markedForPurge;
            set => SetProperty(ref markedForPurge, value, nameof(MarkedForPurge));
        }
        public string? Name
        {
            get => name;
            set => SetProperty(ref name, value, nameof(Name));
        }
        public long? RootDeviceId { get; set; }
        public Device? RootDevice
        {
            get => rootDevice;
            set => SetProperty(ref rootDevice, value, nameof(RootDevice));
        }
        public DateTime? Updated
        {
            get => updated;
            set => SetProperty(ref updated, value, nameof(Updated));
        }
        public long? UpdatedById { get; set; }
        public User? UpdatedBy
        {
            get => updatedBy;
            set => SetProperty(ref updatedBy, value, nameof(UpdatedBy));
        }

        public void Configure(EntityTypeBuilder<DrawingSet> entity)
        {
            base.Configure(entity);
            // Deleting a user clears CreatedById instead of removing the drawing set, and
            // UpdatedBy below follows the same rule.
            entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);
            // Deleting a design connector profile detaches the drawing sets it lists in
            // DrawingSets by nulling their id.
            entity.HasOne(p => p.DesignConnector).WithMany(p => p.DrawingSets).HasForeignKey(p => p.DesignConnectorId).OnDelete(DeleteBehavior.SetNull);
            // Unlike the other references, deleting a Location deletes its drawing sets.
            // DrawingSetContract's own cascade then removes their contract links.
            entity.HasOne(p => p.Location).WithMany().HasForeignKey(p => p.LocationId).OnDelete(DeleteBehavior.Cascade);
            // Deleting the root device only clears RootDeviceId, and the set itself stays.
            entity.HasOne(p => p.RootDevice).WithMany().HasForeignKey(p => p.RootDeviceId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(DeleteBehavior.SetNull);

            // A name must be unique within each pair of root device and location. For example, two
            // sets with the same name under root device 5 and location 2 conflict, while the same
            // name under location 3 is allowed.
            entity.HasIndex(p => new { p.RootDeviceId, p.LocationId, p.Name }).IsUnique();
        }
    }
}
