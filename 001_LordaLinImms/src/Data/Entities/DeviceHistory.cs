/*
 * Holds a history row for a device. It carries the DeviceBase fields, an owned journal, a link to
 * the live Device and a link to the previous history row, so rows form a backward chain. Typed
 * attribute values sit in six child collections (choice, double, file, long, string and datetime).
 * Each child entity points back through its History property, which the InverseProperty attributes
 * pair with these collections. Configure sets delete rules that split the references in two.
 * Deleting the device, state or type removes its history rows. Deleting an asset, location, parent
 * or earlier row only nulls the link here.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace LordaLin.Imms.Data.Entities
{
    public class DeviceHistory : DeviceBase, IEntityTypeConfiguration<DeviceHistory>
    {
        private ICollection<DeviceHistoryChoice>? choiceFields;
        private Device? device;
        private ICollection<DeviceHistoryDouble>? doubleFields;
        private ICollection<DeviceHistoryFile>? fileFields;
        private Journal? journal;
        private ICollection<DeviceHistoryLong>? longFields;
        private DeviceHistory? previous;
        private ICollection<DeviceHistoryString>? stringFields;
        private ICollection<DeviceHistoryDatetime>? timeFields;

        [InverseProperty(nameof(DeviceHistoryChoice.History))]
        public ICollection<DeviceHistoryChoice>? ChoiceFields
        {
            get => choiceFields;
            set => _ = SetProperty(ref choiceFields, value, nameof(ChoiceFields));
        }
        /// <summary>
        /// Nullable to match the optional relationship set up in Configure.
        /// </summary>
        public long? DeviceId { get; set; }
        public Device? Device
        {
            get => device;
            set => _ = SetProperty(ref device, value, nameof(Device));
        }
        [InverseProperty(nameof(DeviceHistoryDouble.History))]
        public ICollection<DeviceHistoryDouble>? DoubleFields
        {
            get => doubleFields;
            set => _ = SetProperty(ref doubleFields, value, nameof(DoubleFields));
        }
        [InverseProperty(nameof(DeviceHistoryFile.History))]
        public ICollection<DeviceHistoryFile>? FileFields
        {
            get => fileFields;
            set => _ = SetProperty(ref fileFields, value, nameof(FileFields));
        }
        public Journal? Journal
        {
            get => journal;
            set => _ = SetProperty(ref journal, value, nameof(Journal));
        }
        [InverseProperty(nameof(DeviceHistoryLong.History))]
        public ICollection<DeviceHistoryLong>? LongFields
        {
            get => longFields;
            set => _ = SetProperty(ref longFields, value, nameof(LongFields));
        }
        /// <summary>
        /// Self-reference to the row before this one; null for the first row in a chain.
        /// </summary>
        public long? PreviousId { get; set; }
        public DeviceHistory? Previous
        {
            get => previous;
            set => _ = SetProperty(ref previous, value, nameof(Previous));
        }
        [InverseProperty(nameof(DeviceHistoryString.History))]
        public ICollection<DeviceHistoryString>? StringFields
        {
            get => stringFields;
            set => _ = SetProperty(ref stringFields, value, nameof(StringFields));
        }
        [InverseProperty(nameof(DeviceHistoryDatetime.History))]
        public ICollection<DeviceHistoryDatetime>? TimeFields
        {
            get => timeFields;
            set => _ = SetProperty(ref timeFields, value, nameof(TimeFields));
        }

        public void Configure(EntityTypeBuilder<DeviceHistory> entity)
        {
            Configure<DeviceHistory>(entity);
            // Journal columns are owned by this table; the journal's own mapping is applied with
            // SetNull passed as its delete rule.
            Journal.Configure(entity.OwnsOne(p => p.Journal), DeleteBehavior.SetNull);
            // Children from the base type is not mapped, so history rows carry no child collection
            // of their own.
            entity.Ignore(p => p.Children);
            // WithMany() with no argument gives the referenced entity no collection of history
            // rows; the same holds for each relationship below.
            entity.HasOne(p => p.Asset).WithMany().HasForeignKey(p => p.AssetId).OnDelete(DeleteBehavior.SetNull);
            // Cascade: deleting a device deletes every history row that points to it.
            entity.HasOne(p => p.Device).WithMany().HasForeignKey(p => p.DeviceId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.Location).WithMany().HasForeignKey(p => p.LocationId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.Parent).WithMany().HasForeignKey(p => p.ParentId).OnDelete(DeleteBehavior.SetNull);
            // SetNull: deleting one history row unlinks the next row's PreviousId instead of
            // deleting the rest of the chain.
            entity.HasOne(p => p.Previous).WithMany().HasForeignKey(p => p.PreviousId).OnDelete(DeleteBehavior.SetNull);
            // State and Type cascade as well, so deleting either one also removes the history rows
            // that reference it.
            entity.HasOne(p => p.State).WithMany().HasForeignKey(p => p.StateId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.Type).WithMany().HasForeignKey(p => p.TypeId).OnDelete(DeleteBehavior.Cascade);
            // MaterializedPath is stored in this table as owned columns, and Path is indexed.
            entity.OwnsOne(p => p.MaterializedPath).HasIndex(p => p.Path);
        }
    }
}
