/*
 * Records a compliance value and its composition type for a device, reachable through the device's
 * CompositionCompliance collection.
 */
using System;

using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceCompositionCompliance : EntityWithId, IEntityTypeConfiguration<DeviceCompositionCompliance>
{
    public Compliance Compliance
    {
        get => compliance;
        set => SetProperty(ref compliance, value);
    }

    public long? DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }

    public CompositionComplianceType? Type
    {
        get => type;
        set => SetProperty(ref type, value);
    }

    /// <summary>
    /// No base Configure is called. Only the device link and the Type conversion are set here.
    /// </summary>
    public void Configure(EntityTypeBuilder<DeviceCompositionCompliance> entity)
    {
        // Cascade means a device's compliance rows are deleted with the device.
        entity.HasOne(p => p.Device)
            .WithMany(p => p.CompositionCompliance)
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);

        // Type is saved as text rather than a number; a null Type is stored as null.
        entity.Property(p => p.Type).HasConversion<string>();
    }

    private Compliance compliance;
    private Device device;
    private CompositionComplianceType? type;
}
