using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities {

    /// <summary>
    /// Represents a Bill of Materials (BOM) entity.
    /// </summary>
    /// <remarks>
    /// This entity stores details about a bill of material, including its creation, updates, and status. It also supports navigation
    /// properties for associated items, users, addresses and service requests.
    /// </remarks>
    public class BillOfMaterial : EntityWithId, IEntityTypeConfiguration<BillOfMaterial> {
        private System.DateTime? created;
        private User createdBy;
        private System.Collections.Generic.ICollection<BillOfMaterialItem> items;
        private Address mailingAddress;
        private SR sr;
        private BillOfMaterialStatus? status;
        private System.DateTime? updated;
        private User updatedBy;

        public System.DateTime? Created
        {
            get => created;
            set => SetProperty(ref created, value, "Created");
        }

        /// <summary>
        /// Gets/sets created-by user's ID.
        /// </summary>
        public long? CreatedById { get; set; }

        /// <summary>
        /// Gets/sets created-by user.
        /// </summary>
        public User CreatedBy
        {
            get => createdBy;
            set => SetProperty(ref createdBy, value, "CreatedBy");
        }

        /// <summary>
        /// Gets/sets items in BOM.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.InverseProperty(nameof(BillOfMaterialItem.BillOfMaterial))]
        public System.Collections.Generic.ICollection<BillOfMaterialItem> Items
        {
            get => items;
            set => SetProperty(ref items, value, "Items");
        }

        public Address MailingAddress
        {
            get => mailingAddress;
            set => SetProperty(ref mailingAddress, value, "MailingAddress");
        }

        /// <summary>
        /// Gets/sets ID of SR if tied.
        /// </summary>
        public long? SrId { get; set; }

        /// <summary>
        /// Gets/sets SR if tied.
        /// </summary>
        public SR Sr
        {
            get => sr;
            set => SetProperty(ref sr, value, "Sr");
        }

        public BillOfMaterialStatus? Status
        {
            get => status;
            set => SetProperty(ref status, value, "Status");
        }

        public System.DateTime? Updated
        {
            get => updated;
            set => SetProperty(ref updated, value, "Updated");
        }

        /// <summary>
        /// Gets/sets updated-by user's ID.
        /// </summary>
        public long? UpdatedById { get; set; }

        /// <summary>
        /// Gets/sets updated-by user.
        /// </summary>
        public User UpdatedBy
        {
            get => updatedBy;
            set => SetProperty(ref updatedBy, value, "UpdatedBy");
        }

        /// <summary>
        /// Configures the <see cref="BillOfMaterial"/> entity in the database schema.
        /// </summary>
        /// <param name="entity">The entity type builder used to define the <see cref="BillOfMaterial"/> entity configuration.</param>
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<BillOfMaterial> entity) {
            this.Configure<BillOfMaterial>(entity);
            // The mailing address is an owned value kept in the bill's own table;
            // Address.Configure defines its columns.
            Address.Configure(entity: entity.OwnsOne(x => x.MailingAddress));
            entity.Property(x => x.Status).HasConversion<string>();
            // This is one-to-one, so Entity Framework makes SrId a unique key and a service
            // request can be tied to at most one bill. Deleting the service request keeps the bill
            // and clears SrId.
            entity.HasOne(x => x.Sr).WithOne(x => x.BillOfMaterial).HasForeignKey<BillOfMaterial>(x => x.SrId).OnDelete(DeleteBehavior.SetNull);
            // NoAction means the database will not cascade or null this key, so a user referenced
            // as creator or updater cannot be deleted while bills still point at them. Two
            // cascading paths to the user table could also be rejected by some databases.
            entity.HasOne(x => x.CreatedBy).WithMany().HasForeignKey(x => x.CreatedById).OnDelete(DeleteBehavior.NoAction);
            entity.HasOne(x => x.UpdatedBy).WithMany().HasForeignKey(x => x.UpdatedById).OnDelete(DeleteBehavior.NoAction);
        }
    }
}
