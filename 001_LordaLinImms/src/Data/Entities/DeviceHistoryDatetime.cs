/*
 * Stores one datetime attribute value that belongs to a device history row. It is removed when
 * that row is deleted.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class DeviceHistoryDatetime : EavDatetime, IEntityTypeConfiguration<DeviceHistoryDatetime>
    {
        private DeviceHistory? history;
        public long? HistoryId { get; set; }
        public DeviceHistory? History
        {
            get => history;
            set => _ = SetProperty(ref history, value, nameof(History));
        }

        public void Configure(EntityTypeBuilder<DeviceHistoryDatetime> entity)
        {
            Configure<DeviceHistoryDatetime>(entity);
            // Binds to DeviceHistory.TimeFields, not to a property named after Datetime.
            entity.HasOne(p => p.History).WithMany(p => p.TimeFields).HasForeignKey(p => p.HistoryId).OnDelete(DeleteBehavior.Cascade);
            // Uuid must be unique across these rows.
            entity.HasIndex(p => p.Uuid).IsUnique();
            // Index on attribute plus value supports filtering history values by time.
            entity.HasIndex(p => new { p.AttributeId, p.Value });
        }
    }
}
