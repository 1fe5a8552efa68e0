/*
 * Maps an asset category, which carries an asset class and an optional state machine; the two
 * flags compare the stored class against AssetClass members.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetCategory : EntityCategory, IEntityTypeConfiguration<AssetCategory>
    {
        private AssetStateMachine? machine;
        private AssetClass? type;
        public long? MachineId { get; set; }
        public AssetStateMachine? Machine { get => machine; set => SetProperty(ref machine, value); }
        public AssetClass? Type { get => type; set => SetProperty(ref type, value); }

        public void Configure(EntityTypeBuilder<AssetCategory> entity)
        {
            Configure<AssetCategory>(entity);
            // The class is stored as its enum member name in text, so renaming an AssetClass
            // member leaves existing rows holding names that no longer convert.
            entity.Property(p => p.Type).HasConversion<string>();
            // Deleting a state machine also deletes every category that points at it; a category
            // with a null MachineId is unaffected.
            entity
                .HasOne(p => p.Machine)
                .WithMany()
                .HasForeignKey(p => p.MachineId)
                .OnDelete(DeleteBehavior.Cascade);
        }

        /// <summary>
        /// A null Type makes both flags false.
        /// </summary>
        public bool IsTrackable => Type == AssetClass.Trackable;
        public bool IsConsumable => Type == AssetClass.Consumable;
    }
}
