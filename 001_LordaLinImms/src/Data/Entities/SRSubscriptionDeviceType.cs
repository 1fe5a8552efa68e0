/*
 * Links one subscription to one DeviceType through its DeviceTypes collection. Cascading deletes
 * from both sides remove the link, and a unique index keeps each pair single.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class SRSubscriptionDeviceType : SRSubscriptionOption,
        IEntityTypeConfiguration<SRSubscriptionDeviceType>
    {
        private DeviceType _deviceType;

        public long? DeviceTypeId { get; set; }

        public DeviceType DeviceType
        {
            get => _deviceType;
            set => SetProperty(ref _deviceType, value);
        }

        public void Configure(EntityTypeBuilder<SRSubscriptionDeviceType> entity)
        {
            Configure<SRSubscriptionDeviceType>(entity);

          entity
            .HasOne(p => p.Subscription)
            .WithMany(p => p.DeviceTypes)
            .HasForeignKey(p => p.SubscriptionId)
            .OnDelete(DeleteBehavior.Cascade);

          // DeviceType keeps no collection of these rows; deleting a device type deletes all its
          // link rows.
          entity
              .HasOne(p => p.DeviceType)
              .WithMany()
              .HasForeignKey(p => p.DeviceTypeId)
              .OnDelete(DeleteBehavior.Cascade);

          // A subscription may name a given device type only once.
          entity
            .HasIndex(p => new { p.SubscriptionId, p.DeviceTypeId })
            .IsUnique();
        }
    }
}
