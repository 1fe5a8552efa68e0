/*
 * Stores one long attribute value that belongs to a device history row. It is removed when that
 * row is deleted.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class DeviceHistoryLong : EavLong, IEntityTypeConfiguration<DeviceHistoryLong>
    {
        private DeviceHistory? history;
        public long? HistoryId { get; set; }
        public DeviceHistory? History
        {
            get => history;
            set => _ = SetProperty(ref history, value, nameof(History));
        }

        public void Configure(EntityTypeBuilder<DeviceHistoryLong> entity)
        {
            Configure<DeviceHistoryLong>(entity);
            // Pairs with DeviceHistory.LongFields; the cascade deletes these values with their
            // history row.
            entity.HasOne(p => p.History).WithMany(p => p.LongFields).HasForeignKey(p => p.HistoryId).OnDelete(DeleteBehavior.Cascade);
            // Uuid must be unique across these rows.
            entity.HasIndex(p => p.Uuid).IsUnique();
            // Composite index on attribute and value speeds filtering history by numeric value.
            entity.HasIndex(p => new { p.AttributeId, p.Value });
        }
    }
}
