/*
 * Base for entities tied to an optional user, mapping that user link for any derived type.
 */
namespace LordaLin.Imms.Data.Entities
{
    public abstract class Assignee : EntityWithId
    {
        private User user;

        public long? UserId { get; set; }
        
        public User User { get => user; set => SetProperty(ref user, value); }

        protected void Configure<T>(EntityTypeBuilder<T> entity) where T : Assignee
        {
            base.Configure(entity);

            // ClientSetNull nulls UserId only on entities tracked by the context, not in the
            // database.
            entity.HasOne(p => p.User)
                .WithMany()
                .HasForeignKey(p => p.UserId)
                .OnDelete(DeleteBehavior.ClientSetNull);
        }
    }
}
