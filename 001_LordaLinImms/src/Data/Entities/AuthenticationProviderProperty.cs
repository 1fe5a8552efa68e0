/*
 * Maps a named setting of an authentication provider, with each name unique within its provider
 * and a composite key built from the provider and the name.
 */
#pragma warning disable CS1591
namespace LordaLin.Imms.Data.Entities
{
    public class AuthenticationProviderProperty : EntityWithId, IHasCompositeKey, IEntityTypeConfiguration<AuthenticationProviderProperty>
    {
        private AuthenticationProvider provider;
        private string name;
        private string value;

        [Required]
        public long ProviderId { get; set; }
        
        public AuthenticationProvider Provider { get => provider; set => SetProperty(ref provider, value); }

        [Required]
        public string Name { get => name; set => SetProperty(ref name, value); }
        
        /// <summary>
        /// A stored value may be up to 2000 characters long.
        /// </summary>
        [MaxLength(2000)]
        public string Value { get => value; set => SetProperty(ref this.value, value); }

        /// <summary>
        /// This key is not stored; it is built from the provider field, so the provider must be
        /// loaded first, which IncludeCompositeKey does when applied to a query.
        /// </summary>
        [NotMapped]
        public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(provider), name);

        /// <summary>
        /// The query is cast to this type, so every element it yields must be an
        /// AuthenticationProviderProperty.
        /// </summary>
        public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q)
            => q.Cast<AuthenticationProviderProperty>().Include(it => it.Provider);

        public void Configure(EntityTypeBuilder<AuthenticationProviderProperty> entity)
        {
            base.Configure(entity);

            // Deleting a provider deletes all of its properties.
            entity.HasOne(p => p.Provider)
                .WithMany(p => p.Properties)
                .HasForeignKey(p => p.ProviderId)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasIndex(p => new { p.ProviderId, p.Name }).IsUnique();
        }
    }
}
