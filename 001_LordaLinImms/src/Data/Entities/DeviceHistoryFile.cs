/*
 * Stores one file attribute value for a device history row. Two things differ from the sibling
 * value types: the column name and a typed link to DeviceAttribute.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    public class DeviceHistoryFile : EavFile, IEntityTypeConfiguration<DeviceHistoryFile>
    {
        private DeviceHistory? history;
        /// <summary>
        /// The database column is DeviceHistoryId even though the property is HistoryId; queries in
        /// raw SQL must use the column name.
        /// </summary>
        [Column("DeviceHistoryId")]
        public long? HistoryId { get; set; }
        public DeviceHistory? History
        {
            get => history;
            set => _ = SetProperty(ref history, value, nameof(History));
        }

        public void Configure(EntityTypeBuilder<DeviceHistoryFile> entity)
        {
            Configure<DeviceHistoryFile>(entity);
            // Casts Attribute to DeviceAttribute so the relationship can use
            // DeviceAttribute.HistoryFiles. Deleting the attribute deletes these file rows.
            entity.HasOne(p => (DeviceAttribute)p.Attribute).WithMany(p => p.HistoryFiles).HasForeignKey(p => p.AttributeId).OnDelete(DeleteBehavior.Cascade);
            // Unlike the other history value types, no unique Uuid index is declared here.
            entity.HasOne(p => p.History).WithMany(p => p.FileFields).HasForeignKey(p => p.HistoryId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
