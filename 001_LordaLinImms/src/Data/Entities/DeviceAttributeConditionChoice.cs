namespace LordaLin.Imms.Data.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

/// <summary>
/// EAV device attribute condition value (when the user sets the condition as choice, that value is restricted to a fixed number of choices).
/// </summary>
public class DeviceAttributeConditionChoice : EavAttributeConditionChoice, IEntityTypeConfiguration<DeviceAttributeConditionChoice>
{
	/// <inheritdoc />
	public void Configure(EntityTypeBuilder<DeviceAttributeConditionChoice> entity)
	{
	}
}
