/*
 * Device location-choice condition. Its Configure adds nothing, so mapping comes from the base
 * type and EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceAttributeLocationChoice : EavAttributeConditionChoice, IEntityTypeConfiguration<DeviceAttributeLocationChoice>
{
    public void Configure(EntityTypeBuilder<DeviceAttributeLocationChoice> entity)
    {
    }
}
