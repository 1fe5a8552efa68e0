/*
 * Links one device to one contract as a join row, so a device can have many contracts and a
 * contract many devices. The entity configures its own Entity Framework Core mapping. Both foreign
 * keys cascade on delete, and a unique index keeps each device and contract pair to one row.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities
{
    public class DeviceContract : DataEntity, IHasCompositeKey, IHasContract, IEntityTypeConfiguration<DeviceContract>
    {
        private Contract? contract;
        private Device? device;
        [Required]
        public long ContractId { get; set; }
        public Contract? Contract
        {
            get => contract;
            set => _ = SetProperty(ref contract, value, nameof(Contract));
        }
        [Required]
        public long DeviceId { get; set; }
        public Device? Device
        {
            get => device;
            set => _ = SetProperty(ref device, value, nameof(Device));
        }
        [NotMapped]
        public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(device), UniqueKey.Of(contract));
        /// <summary>
        /// Loads both navigations that CompositeKey reads.
        /// </summary>
        public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) => q.Cast<DeviceContract>().Include(it => it.Device).Include(it => it.Contract);
        public void Configure(EntityTypeBuilder<DeviceContract> entity)
        {
            Configure<DeviceContract>(entity);
            entity.HasOne(p => p.Contract).WithMany(p => p.Devices).HasForeignKey(p => p.ContractId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.Device).WithMany(p => p.Contracts).HasForeignKey(p => p.DeviceId).OnDelete(DeleteBehavior.Cascade);
            // A second insert of the same DeviceId and ContractId pair fails at the database.
            entity.HasIndex(p => new { p.DeviceId, p.ContractId }).IsUnique();
        }
    }
}
