/*
 * Maps a named, ordered group of attributes, stored with a string discriminator so that derived
 * kinds share its table.
 */
namespace LordaLin.Imms.Data.Entities
{
    public class AttributeGroup : EntityWithId, IHasUUID, INamed, IEntityTypeConfiguration<AttributeGroup>
    {
        private DateTime? lastModified;
        private string name;
        private int orderNum;
        private string uuid;

        public DateTime? LastModified { get => lastModified; set => SetProperty(ref lastModified, value); }
        
        public string Name { get => name; set => SetProperty(ref name, value); }
        
        public int OrderNum { get => orderNum; set => SetProperty(ref orderNum, value); }
        
        /// <summary>
        /// Thirty-six characters holds a UUID in its hyphenated text form.
        /// </summary>
        [MaxLength(36)]
        public string Uuid { get => uuid; set => SetProperty(ref uuid, value); }

        public void Configure(EntityTypeBuilder<AttributeGroup> entity)
        {
            base.Configure(entity);

            // The discriminator column is indexed below, so queries that filter by group kind can
            // use the index.
            entity.HasDiscriminator<string>(DiscriminatorColumn);

            entity.HasIndex(DiscriminatorColumn);
            
            entity.HasIndex(p => p.Uuid)
              .IsUnique();
        }
    }
}
