/*
 * Device-specific task whose rows are deleted along with the device they belong to.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceTask : ImmsTask, IEntityTypeConfiguration<DeviceTask>
{
    public void Configure(EntityTypeBuilder<DeviceTask> entity)
    {
        this.Configure<DeviceTask>(entity);
        entity.HasOne(p => p.Device)
            .WithMany(p => p.DeviceTasks)
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    /// <summary>
    /// Returns the stored DueDate unchanged, with no calculation.
    /// </summary>
    public override DateTime? CalculateDueDate() => DueDate;
}
