/*
 * Stores a group that EntityUpdate rows can point to through GroupId; it holds only a Kind string
 * and adds no mapping beyond the inherited generic configuration.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class EntityUpdateGroup : EntityWithId, IEntityTypeConfiguration<EntityUpdateGroup>
    {

        public string? Kind
        {
            get => field;
            set => SetProperty(ref field, value);
        }


        public void Configure(EntityTypeBuilder<EntityUpdateGroup> entity)
        {
            Configure<EntityUpdateGroup>(entity);
        }
    }
}
