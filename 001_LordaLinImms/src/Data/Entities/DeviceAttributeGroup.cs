/*
 * Device-specific attribute group. Its Configure adds no mapping, leaving the table to the base
 * type and EF Core conventions.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceAttributeGroup : AttributeGroup, IEntityTypeConfiguration<DeviceAttributeGroup>
{
    public void Configure(EntityTypeBuilder<DeviceAttributeGroup> entity)
    {
    }
}
