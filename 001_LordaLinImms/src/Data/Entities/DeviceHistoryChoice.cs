/*
 * Stores one choice-type attribute value that belongs to a device history row. It is deleted along
 * with its history row.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    public class DeviceHistoryChoice : EavChoiceValue, IEntityTypeConfiguration<DeviceHistoryChoice>
    {
        private DeviceHistory? history;
        public long? HistoryId { get; set; }
        public DeviceHistory? History
        {
            get => history;
            set => _ = SetProperty(ref history, value, nameof(History));
        }

        public void Configure(EntityTypeBuilder<DeviceHistoryChoice> entity)
        {
            Configure<DeviceHistoryChoice>(entity);
            // Pairs with the ChoiceFields collection on DeviceHistory; removing the history row
            // cascades to these values.
            entity.HasOne(p => p.History).WithMany(p => p.ChoiceFields).HasForeignKey(p => p.HistoryId).OnDelete(DeleteBehavior.Cascade);
            // Each value row must carry a distinct Uuid.
            entity.HasIndex(p => p.Uuid).IsUnique();
            // Indexes attribute and selected choice together, for lookups by which value was
            // chosen.
            entity.HasIndex(p => new { p.AttributeId, p.ValueId });
        }
    }
}
