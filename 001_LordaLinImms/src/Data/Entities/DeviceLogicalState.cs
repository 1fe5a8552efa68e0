/*
 * Closes the generic LogicalState over DeviceState, giving device states their own logical-state
 * entity type, configured only through the shared base mapping.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceLogicalState : LogicalState<DeviceState>, IEntityTypeConfiguration<DeviceLogicalState>
{
    public void Configure(EntityTypeBuilder<DeviceLogicalState> entity)
    {
        Configure<DeviceLogicalState>(entity);
    }
}
