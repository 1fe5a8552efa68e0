/*
 * Defines the asset-specific state, state machine, state reason and state-update record types on
 * top of generic bases. Only the update record adds mapping of its own, a link to Asset and an
 * index. AssetState adds a test for the default installation state.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetState : EntityState<AssetStateReason, InventoryLogicalState>, IEntityTypeConfiguration<AssetState>
    {
        /// <summary>
        /// Adds no mapping beyond what the generic base supplies.
        /// </summary>
        public void Configure(EntityTypeBuilder<AssetState> entity)
        {

        }
        /// <summary>
        /// Gets the string from GetEnumMemberAttributeValue for DefaultInstallationState and
        /// returns true only if a logical state has that Kind. A blank string returns false without
        /// scanning.
        /// </summary>
        public bool IsDefaultInstallationState()
        {
            var kind = InventoryLogicalStateType.DefaultInstallationState.GetEnumMemberAttributeValue();
            return !String.IsNullOrWhiteSpace(kind) && Logicals.Any(logical => logical.Kind == kind);
        }
    }
    public class AssetStateMachine : EntityStateMachine<AssetState, AssetMachineTransition>, IEntityTypeConfiguration<AssetStateMachine>
    {
        public void Configure(EntityTypeBuilder<AssetStateMachine> entity)
        {

        }
    }
    public class AssetStateReason : StateReason<AssetState>, IEntityTypeConfiguration<AssetStateReason>
    {
        public void Configure(EntityTypeBuilder<AssetStateReason> entity)
        {

        }
    }
    public class AssetStateUpdateRecord : StateUpdateRecord<AssetStateUpdateRecord, AssetUpdate, AssetState, AssetStateReason, AssetMachineTransition>, IEntityTypeConfiguration<AssetStateUpdateRecord>
    {
        public long? AssetId { get; set; }
        public Asset? Asset { get; set => this.SetProperty(ref field, value, nameof(Asset)); }
        public void Configure(EntityTypeBuilder<AssetStateUpdateRecord> entity)
        {
            // Deleting an asset sets AssetId to null, so its update records remain.
            entity.HasOne(p => p.Asset)
                .WithMany()
                .HasForeignKey(p => p.AssetId)
                .OnDelete(DeleteBehavior.SetNull);
            // Non-unique index for finding one asset's records that are in a given state.
            entity.HasIndex(p => new { p.AssetId, p.StateId });
        }
    }
}
