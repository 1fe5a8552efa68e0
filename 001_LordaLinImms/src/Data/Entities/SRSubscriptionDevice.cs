/*
 * Links one subscription to one Device as an entry in its Devices collection. Deleting either side
 * removes the link, and each subscription–device pair may appear only once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class SRSubscriptionDevice : SRSubscriptionOption, 
        IEntityTypeConfiguration<SRSubscriptionDevice>
    {
        private Device _device;

        public long? DeviceId { get; set; }

        public Device Device
        {
            get => _device;
            set => SetProperty(ref _device, value);
        }

        public void Configure(EntityTypeBuilder<SRSubscriptionDevice> entity)
        {
            Configure<SRSubscriptionDevice>(entity);

          entity
            .HasOne(p => p.Subscription)
            .WithMany(p => p.Devices)
            .HasForeignKey(p => p.SubscriptionId)
            .OnDelete(DeleteBehavior.Cascade);

          // Device has no inverse collection; deleting a device deletes every link row that points
          // at it.
          entity
              .HasOne(p => p.Device)
              .WithMany()
              .HasForeignKey(p => p.DeviceId)
              .OnDelete(DeleteBehavior.Cascade);

          // Adding the same device twice to one subscription fails when saved.
          entity
            .HasIndex(p => new { p.SubscriptionId, p.DeviceId })
            .IsUnique();
        }
    }
}
