/*
 * Links a device attribute to a contract, and these rows feed
 * DeviceAttribute.IsVisibleForContracts. Deleting the attribute deletes its links, and the unique
 * index allows each contract only once per attribute.
 */
namespace LordaLin.Imms.Data.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

/// <summary>
/// EAV device attribute contract
/// </summary>
public class DeviceAttributeContract : EavAttributeContract<DeviceAttribute>, IEntityTypeConfiguration<DeviceAttributeContract>
{
	/// <inheritdoc />
	public void Configure(EntityTypeBuilder<DeviceAttributeContract> entity)
	{
		this.Configure<DeviceAttributeContract>(entity);

		entity
			.HasOne(p => p.Attribute)
			.WithMany(p => p.Contracts)
			.HasForeignKey(p => p.AttributeId)
			.OnDelete(DeleteBehavior.Cascade);

		entity
			.HasIndex(p => new { p.AttributeId, p.ContractId })
			.IsUnique();
	}
}
