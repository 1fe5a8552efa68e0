/*
 * Device-specific task set; its empty Configure leaves mapping to the inherited and conventional
 * setup.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class DeviceTaskSet : TaskSet, IEntityTypeConfiguration<DeviceTaskSet>
{
    public void Configure(EntityTypeBuilder<DeviceTaskSet> entity)
    {
    }
}
