/*
 * Task set template for devices that lists the device types it applies to and can point to another
 * template as its source.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceTaskSetTemplate : ImmsTaskSetTemplate, IEntityTypeConfiguration<DeviceTaskSetTemplate>
{
    private ICollection<DeviceTaskSetTemplateDeviceType> deviceTypes = null!;
    [InverseProperty(nameof(DeviceTaskSetTemplateDeviceType.DeviceTaskSetTemplate))]
    public ICollection<DeviceTaskSetTemplateDeviceType> DeviceTypes { get => deviceTypes; set => SetProperty(ref deviceTypes, value); }
    public long? SourceId { get; set; }
    private DeviceTaskSetTemplate? source = null;
    public DeviceTaskSetTemplate? Source { get => source; set => SetProperty(ref source, value); }

    public void Configure(EntityTypeBuilder<DeviceTaskSetTemplate> entity)
    {
        this.Configure<DeviceTaskSetTemplate>(entity);
        // With SetNull, a template whose source is deleted is kept, and only its SourceId is
        // cleared.
        entity.HasOne(p => p.Source)
            .WithMany()
            .HasForeignKey(p => p.SourceId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
