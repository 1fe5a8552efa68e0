/*
 * Binds the generic state reason to device states; its empty Configure adds no mappings beyond
 * convention.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceStateReason : StateReason<DeviceState>, IEntityTypeConfiguration<DeviceStateReason>
{
    public void Configure(EntityTypeBuilder<DeviceStateReason> entity)
    {
    }
}
