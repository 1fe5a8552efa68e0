/*
 * Task template for devices that keeps its per-device-type settings in DeviceTypes. Configure is
 * empty because that relationship is mapped from DeviceTaskTemplateDeviceType.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceTaskTemplate : ImmsTaskTemplate, IEntityTypeConfiguration<DeviceTaskTemplate>
{
    private ICollection<DeviceTaskTemplateDeviceType> deviceTypes = null!;
    [InverseProperty(nameof(DeviceTaskTemplateDeviceType.DeviceTaskTemplate))]
    public ICollection<DeviceTaskTemplateDeviceType> DeviceTypes { get => deviceTypes; set => SetProperty(ref deviceTypes, value); }

    public void Configure(EntityTypeBuilder<DeviceTaskTemplate> entity)
    {
    }
}
