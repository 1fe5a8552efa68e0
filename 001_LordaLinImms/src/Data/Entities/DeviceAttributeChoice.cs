/*
 * Stores one device's chosen value for a choice attribute. Deleting the device cascades to its
 * choice rows, Uuid is unique, and (AttributeId, ValueId) gets a non-unique index.
 * DeviceAttributeChoiceSet adds no mapping of its own.
 */
namespace LordaLin.Imms.Data.Entities;

using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class DeviceAttributeChoice : EavChoiceValue, IEntityTypeConfiguration<DeviceAttributeChoice>, IDeviceAttribute
{
	public long? DeviceId { get; set; }

	private Device? device;

	public Device? Device
	{
		get => this.device;
		set => this.SetProperty(ref this.device, value);
	}

	/// <inheritdoc />
	public void Configure(EntityTypeBuilder<DeviceAttributeChoice> entity)
	{
		this.Configure<DeviceAttributeChoice>(entity);

		// This pairs with Device.ChoiceFields.
		entity
			.HasOne(p => p.Device)
			.WithMany(p => p.ChoiceFields)
			.HasForeignKey(p => p.DeviceId)
			.OnDelete(DeleteBehavior.Cascade);

		entity
			.HasIndex(p => p.Uuid)
			.IsUnique();

		entity
			.HasIndex(p => new { p.AttributeId, p.ValueId});
	}
}

public class DeviceAttributeChoiceSet : ChoiceSet, IEntityTypeConfiguration<DeviceAttributeChoiceSet>
{
	public void Configure(EntityTypeBuilder<DeviceAttributeChoiceSet> entity)
	{
	}
}
