/*
 * Persists one recorded update to an entity: the change text, description, effective, created,
 * updated and last-modified times, the users who created, updated or highlighted it, an optional
 * group, attached files and a link to the update before it. Configure maps it into EF Core. It
 * applies the inherited generic configuration first, then sets a string discriminator so
 * subclasses such as EntityUpdateWithState share this table, and wires each optional reference so
 * that deleting the target sets the reference to null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class EntityUpdate : EntityWithId, IHasUUID, IDescribed, IHasLastModified, IEntityTypeConfiguration<EntityUpdate>
    {

        [MaxLength(100000)]
        public string? Changes
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public DateTime? Created
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Plain auto-property foreign key, set directly rather than through SetProperty like the
        /// CreatedBy navigation it backs; the same holds for GroupId, HighlightedById,
        /// PreviousUpdateId and UpdatedById.
        /// </summary>
        public long? CreatedById { get; set; }

        public User? CreatedBy
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public bool Deleted
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        [MaxLength(8000)]
        public string? Description
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public DateTime? EffectiveTime
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// InverseProperty pairs this collection with UpdateFile.Update, so EF treats both as one
        /// relationship instead of creating a second foreign key.
        /// </summary>
        [InverseProperty(nameof(UpdateFile.Update))]
        public ICollection<UpdateFile>? Files
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public long? GroupId { get; set; }

        public EntityUpdateGroup? Group
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public long? HighlightedById { get; set; }

        public User? HighlightedBy
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public DateTime? LastModified
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public long? PreviousUpdateId { get; set; }

        /// <summary>
        /// Self-reference that links updates into a backward chain; each update points to at most
        /// one predecessor, and the WithMany in Configure gives the predecessor no collection of
        /// successors.
        /// </summary>
        public EntityUpdate? PreviousUpdate
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public bool Rejected
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        [MaxLength(10485760)]
        public string? RejectionReason
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public EntityUpdateRelationship? Relationship
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public DateTime? Updated
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public long? UpdatedById { get; set; }

        public User? UpdatedBy
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        [MaxLength(36)]
        public string? Uuid
        {
            get => field;
            set => SetProperty(ref field, value);
        }


        public void Configure(EntityTypeBuilder<EntityUpdate> entity)
        {
            Configure<EntityUpdate>(entity);

            #region Discriminator
            // The string discriminator records each row's concrete class, which lets subclasses
            // share this table; the next line also indexes that column.
            entity.HasDiscriminator<string>(DiscriminatorColumn);
            entity.HasIndex(DiscriminatorColumn);
            #endregion Discriminator

            #region Relationship
            // SetNull on every relationship here means deleting a group, a user or an earlier
            // update clears the matching id on this row and keeps the update itself.
            entity.HasOne(p => p.Group)
                .WithMany()
                .HasForeignKey(p => p.GroupId)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.HighlightedBy)
                .WithMany()
                .HasForeignKey(p => p.HighlightedById)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.PreviousUpdate)
                .WithMany()
                .HasForeignKey(p => p.PreviousUpdateId)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.CreatedBy)
                .WithMany()
                .HasForeignKey(p => p.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.UpdatedBy)
                .WithMany()
                .HasForeignKey(p => p.UpdatedById)
                .OnDelete(DeleteBehavior.SetNull);
            #endregion Relationship

            // A unique index on Uuid rejects a second row with the same Uuid value when changes
            // are saved.
            entity.HasIndex(p => p.Uuid).IsUnique();
        }
    }
}
