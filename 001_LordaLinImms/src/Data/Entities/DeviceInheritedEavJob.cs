/*
 * Ties an inherited attribute job to one device. The job row is deleted when its device is
 * deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class DeviceInheritedEavJob : InheritedEavJob, IEntityTypeConfiguration<DeviceInheritedEavJob>
    {
        private Device? device;
        public long? DeviceId { get; set; }
        public Device? Device
        {
            get => device;
            set => _ = SetProperty(ref device, value, nameof(Device));
        }

        public void Configure(EntityTypeBuilder<DeviceInheritedEavJob> entity)
        {
            Configure<DeviceInheritedEavJob>(entity);
            // WithMany() with no argument leaves Device without a collection of these jobs;
            // Cascade removes them with the device.
            entity.HasOne(p => p.Device).WithMany().HasForeignKey(p => p.DeviceId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
