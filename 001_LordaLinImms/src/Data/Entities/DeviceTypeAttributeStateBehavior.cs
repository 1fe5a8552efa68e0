/*
 * Holds one behaviour per device state for a device type attribute. The behaviour is stored by
 * name, deleting the association deletes these rows, and the unique index allows one row per
 * association and state.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Data.Entities;

public class DeviceTypeAttributeStateBehavior : EavStateBehavior<DeviceTypeAttribute, DeviceState>, IEntityTypeConfiguration<DeviceTypeAttributeStateBehavior>
{
	#region Interface IEntityTypeConfiguration

	public void Configure(EntityTypeBuilder<DeviceTypeAttributeStateBehavior> entity)
	{
		Configure<DeviceTypeAttributeStateBehavior>(entity);

		entity
			.Property(p => p.Behavior)
			.HasConversion<string>()
			;
		entity
			.HasOne(p => p.Association)
			.WithMany()
			.HasForeignKey(p => p.AssociationId)
			.OnDelete(DeleteBehavior.Cascade)
			;
		// A second behaviour for the same attribute association and state fails at save.
		entity.HasIndex(p => new { p.AssociationId, p.StateId }).IsUnique();
	}

	#endregion
}
