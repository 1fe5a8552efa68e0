/*
 * Defines device link types and a join entity that binds a DeviceType, and optionally a point
 * type, to one link type under a unique name. DeviceLinkType.Templates and
 * DeviceLinkTypeDeviceType.LinkType are the two sides of one relationship. Removing either a link
 * type or a device type removes the join rows that use it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class DeviceLinkType : EntityLinkType, IEntityTypeConfiguration<DeviceLinkType>
{
    private bool _linkByDevice;
    private ICollection<DeviceLinkTypeDeviceType>? _templates;

    public bool LinkByDevice { get => _linkByDevice; set { this.SetProperty(ref _linkByDevice, value, nameof(LinkByDevice)); } }

    [InverseProperty(nameof(DeviceLinkTypeDeviceType.LinkType))]
    public ICollection<DeviceLinkTypeDeviceType>? Templates { get => _templates; set { this.SetProperty(ref _templates, value, nameof(Templates)); } }

    public void Configure(EntityTypeBuilder<DeviceLinkType> entity)
    {
        Configure<DeviceLinkType>(entity);
    }
}

public class DeviceLinkTypeDeviceType : EntityWithId, INamed, IEntityTypeConfiguration<DeviceLinkTypeDeviceType>
{
    private DeviceType? _deviceType;
    private DeviceLinkType? _linkType;
    private string? _name;
    private DeviceType? _pointType;

    public long? DeviceTypeId { get; set; }
    public DeviceType? DeviceType { get => _deviceType; set { this.SetProperty(ref _deviceType, value, nameof(DeviceType)); } }

    public long? LinkTypeId { get; set; }
    public DeviceLinkType? LinkType { get => _linkType; set { this.SetProperty(ref _linkType, value, nameof(LinkType)); } }
    public string? Name { get => _name; set { this.SetProperty(ref _name, value, nameof(Name)); } }
    public long? PointTypeId { get; set; }
    public DeviceType? PointType { get => _pointType; set { this.SetProperty(ref _pointType, value, nameof(PointType)); } }

    public void Configure(EntityTypeBuilder<DeviceLinkTypeDeviceType> entity)
    {
        Configure<DeviceLinkTypeDeviceType>(entity);

        // DeviceType.LinkType is the inverse collection on the device type side.
        entity
            .HasOne(e => e.DeviceType)
            .WithMany(e => e.LinkType)
            .HasForeignKey(e => e.DeviceTypeId).OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(e => e.LinkType)
            .WithMany(e => e.Templates)
            .HasForeignKey(e => e.LinkTypeId).OnDelete(DeleteBehavior.Cascade);

        // PointType has no inverse collection; deleting that device type also deletes the row.
        entity
            .HasOne(e => e.PointType)
            .WithMany()
            .HasForeignKey(e => e.PointTypeId).OnDelete(DeleteBehavior.Cascade);

        // A unique DeviceTypeId means each device type belongs to at most one link type, and the
        // unique Name keeps template names distinct across all link types.
        entity.HasIndex(e => e.DeviceTypeId).IsUnique();
        entity.HasIndex(e => e.Name).IsUnique();
    }
}
