/*
 * Stores one string attribute value that belongs to a device history row. It is deleted with that
 * row.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class DeviceHistoryString : EavString, IEntityTypeConfiguration<DeviceHistoryString>
    {
        private DeviceHistory? history;
        public long? HistoryId { get; set; }
        public DeviceHistory? History
        {
            get => history;
            set => _ = SetProperty(ref history, value, nameof(History));
        }

        public void Configure(EntityTypeBuilder<DeviceHistoryString> entity)
        {
            Configure<DeviceHistoryString>(entity);
            // Pairs with DeviceHistory.StringFields and cascades on delete of the history row.
            entity.HasOne(p => p.History).WithMany(p => p.StringFields).HasForeignKey(p => p.HistoryId).OnDelete(DeleteBehavior.Cascade);
            // Only Uuid is indexed; unlike the long, double and datetime values, there is no
            // attribute and value index.
            entity.HasIndex(p => p.Uuid).IsUnique();
        }
    }
}
