/*
 * Extends EntityUpdate with an optional link to a StateUpdateRecord, stored in the same
 * discriminated table as its base class.
 */
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class EntityUpdateWithState : EntityUpdate, IEntityTypeConfiguration<EntityUpdateWithState>
    {

        [CircularDependency]
        public long? StateUpdateId { get; set; }

        public StateUpdateRecord? StateUpdate
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public void Configure(EntityTypeBuilder<EntityUpdateWithState> entity)
        {
            // Cascade delete: removing the referenced StateUpdateRecord also deletes every update
            // row that points to it, unlike the base relationships, which only clear their ids.
            entity.HasOne(p => p.StateUpdate)
                .WithMany()
                .HasForeignKey(p => p.StateUpdateId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
