/*
 * Maps a ranked processor that can be switched on and off, with audit fields recording who created
 * and last updated it and when, stored with a string discriminator so derived kinds share its
 * table.
 */
namespace LordaLin.Imms.Data.Entities
{
    public class AutoProcessor : EntityWithId, INamed, IDescribed, IEntityTypeConfiguration<AutoProcessor>
    {
        private bool active;

        private DateTime? created;

        private User createdBy;

        private string description;

        private string name;
        private int rank;
        private DateTime? updated;

        private User updatedBy;

        public bool Active { get => active; set => SetProperty(ref active, value); }
        
        public DateTime? Created { get => created; set => SetProperty(ref created, value); }

        public long? CreatedById { get; set; }
        
        public User CreatedBy { get => createdBy; set => SetProperty(ref createdBy, value); }

        /// <summary>
        /// The limit is 10 * 1024 * 1024 = 10,485,760 characters, and the same limit applies to
        /// Name.
        /// </summary>
        [MaxLength(10 * 1024 * 1024)]
        public string Description { get => description; set => SetProperty(ref description, value); }

        [MaxLength(10 * 1024 * 1024)]
        public string Name { get => name; set => SetProperty(ref name, value); }
        
        public int Rank { get => rank; set => SetProperty(ref rank, value); }

        public DateTime? Updated { get => updated; set => SetProperty(ref updated, value); }

        public long? UpdatedById { get; set; }
        
        public User UpdatedBy { get => updatedBy; set => SetProperty(ref updatedBy, value); }

        public void Configure(EntityTypeBuilder<AutoProcessor> entity)
        {
            base.Configure(entity);

            // Each row records its concrete kind in the discriminator column.
            entity.HasDiscriminator<string>(DiscriminatorColumn);

            // Deleting a user sets CreatedById or UpdatedById to null and keeps the processor, so
            // these audit links may be empty.
            entity.HasOne(p => p.CreatedBy)
                .WithMany()
                .HasForeignKey(p => p.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.UpdatedBy)
                .WithMany()
                .HasForeignKey(p => p.UpdatedById)
                .OnDelete(DeleteBehavior.SetNull);
        }
    }
}
