/*
 * Base row for a compliance problem found on a device, with a message, a type and an update time.
 * Subtypes share its mapping through a string discriminator column. The device link is optional,
 * and deleting the device keeps the row with a null DeviceId.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using static LordaLin.Imms.Data.DataEntity;

namespace LordaLin.Imms.Data.Entities
{
    public class DeviceIncompliance : EntityWithId, IEntityTypeConfiguration<DeviceIncompliance>
    {
        private Device? device;
        private string? message;
        private DeviceIncomplianceType? type;
        private DateTime? updated;
        /// <summary>
        /// Nullable because the device relationship uses SetNull on delete.
        /// </summary>
        public long? DeviceId { get; set; }
        public Device? Device
        {
            get => device;
            set => _ = SetProperty(ref device, value, nameof(Device));
        }
        [MaxLength(10485760)]
        public string? Message
        {
            get => message;
            set => _ = SetProperty(ref message, value, nameof(Message));
        }
        /// <summary>
        /// Nullable in C# but required in the model, so saving a row with a null Type fails
        /// validation.
        /// </summary>
        [Required]
        public DeviceIncomplianceType? Type
        {
            get => type;
            set => _ = SetProperty(ref type, value, nameof(Type));
        }
        public DateTime? Updated
        {
            get => updated;
            set => _ = SetProperty(ref updated, value, nameof(Updated));
        }

        public void Configure(EntityTypeBuilder<DeviceIncompliance> entity)
        {
            Configure<DeviceIncompliance>(entity);
            // Subtypes such as DeviceFieldFormulaIncompliance are told apart by a string value in
            // the column named by DiscriminatorColumn.
            entity.HasDiscriminator<string>(DiscriminatorColumn);
            // Indexes the discriminator so queries for one subtype avoid scanning all rows.
            entity.HasIndex(DiscriminatorColumn);
            // Deleting a device leaves its incompliance rows in place with DeviceId set to null.
            entity.HasOne(p => p.Device).WithMany(p => p.Incompliances).HasForeignKey(p => p.DeviceId).OnDelete(DeleteBehavior.SetNull);
            // Stores the enum by name, so renaming a DeviceIncomplianceType member leaves existing
            // rows holding a name that no longer matches.
            entity.Property(p => p.Type).HasConversion<string>();
        }
    }
}
