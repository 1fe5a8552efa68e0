/*
 * Maps a typed link between two devices, with optional end points, ports, a provider device, a
 * generating template and an update history. From, To and Type come from the generic EntityLink
 * base, and Configure wires them and the extra references to their tables. Every Device reference
 * and the type cascade on delete, while the latest update and the template are only cleared.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class DeviceLink : EntityLink<Device, Device, DeviceLinkType>,
    IEntityTypeConfiguration<DeviceLink>
{
    private Device? _fromPoint;
    private Device? _fromPort;
    private DeviceLinkUpdate? _lastUpdate;
    private bool _markedForPurge;
    private bool _disabled;
    private Device? _provider;
    private AssemblyTemplateElement? _template;
    private Device? _toPoint;
    private Device? _toPort;
    private ICollection<DeviceLinkUpdate>? _updates;

    public long? FromPointId { get; set; }
    public Device? FromPoint { get => _fromPoint; set { this.SetProperty(ref _fromPoint, value, nameof(FromPoint)); } }
    public long? FromPortId { get; set; }
    public Device? FromPort { get => _fromPort; set { this.SetProperty(ref _fromPort, value, nameof(FromPort)); } }

    public long? LastUpdateId { get; set; }
    /// <summary>
    /// LastUpdate is a second relationship to DeviceLinkUpdate, separate from Updates; it points at
    /// one entry and is mapped with no inverse collection.
    /// </summary>
    public DeviceLinkUpdate? LastUpdate { get => _lastUpdate; set { this.SetProperty(ref _lastUpdate, value, nameof(LastUpdate)); } }

    public bool MarkedForPurge { get => _markedForPurge; set { this.SetProperty(ref _markedForPurge, value, nameof(MarkedForPurge)); } }

    public bool Disabled { get => _disabled; set { this.SetProperty(ref _disabled, value, nameof(Disabled)); } }

    /// <summary>
    /// The device providing connectivity for this link, if any.
    /// </summary>
    public long? ProviderId { get; set; }
    public Device? Provider { get => _provider; set { this.SetProperty(ref _provider, value, nameof(Provider)); } }

    /// <summary>
    /// The assembly template element this link was generated from, if any.
    /// </summary>
    public long? TemplateId { get; set; }
    public AssemblyTemplateElement? Template { get => _template; set { this.SetProperty(ref _template, value, nameof(Template)); } }

    public long? ToPointId { get; set; }
    public Device? ToPoint { get => _toPoint; set { this.SetProperty(ref _toPoint, value, nameof(ToPoint)); } }
    public long? ToPortId { get; set; }
    public Device? ToPort { get => _toPort; set { this.SetProperty(ref _toPort, value, nameof(ToPort)); } }

    [InverseProperty(nameof(DeviceLinkUpdate.DeviceLink))]
    public ICollection<DeviceLinkUpdate>? Updates { get => _updates; set { this.SetProperty(ref _updates, value, nameof(Updates)); } }

    public void Configure(EntityTypeBuilder<DeviceLink> entity)
    {
        // Applies the mapping shared by the generic link base before the device-specific
        // relationships below.
        Configure<DeviceLink>(entity);

        // From, To and Type come from the generic base and get their target tables here; deleting
        // either end device or the link type deletes the link.
        entity
            .HasOne(e => e.From)
            .WithMany().HasForeignKey(e => e.FromId).OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(e => e.To)
            .WithMany().HasForeignKey(e => e.ToId).OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(e => e.Type)
            .WithMany().HasForeignKey(e => e.TypeId).OnDelete(DeleteBehavior.Cascade);

        // Each of these Device references uses WithMany() with no inverse, so Device carries no
        // collection for them, and deleting the referenced device deletes the link.
        entity
            .HasOne(e => e.FromPoint)
            .WithMany().HasForeignKey(e => e.FromPointId).OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(e => e.FromPort)
            .WithMany().HasForeignKey(e => e.FromPortId).OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(e => e.Provider)
            .WithMany().HasForeignKey(e => e.ProviderId).OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(e => e.ToPoint)
            .WithMany().HasForeignKey(e => e.ToPointId).OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(e => e.ToPort)
            .WithMany().HasForeignKey(e => e.ToPortId).OnDelete(DeleteBehavior.Cascade);

        // SetNull keeps the link when its latest update row is deleted; LastUpdateId just becomes
        // null.
        entity
            .HasOne(e => e.LastUpdate)
            .WithMany().HasForeignKey(e => e.LastUpdateId).OnDelete(DeleteBehavior.SetNull);

        entity
            .HasOne(e => e.Template)
            .WithMany().HasForeignKey(e => e.TemplateId).OnDelete(DeleteBehavior.SetNull);

        // Uuid is inherited and must be unique across all device links.
        entity.HasIndex(p => p.Uuid).IsUnique();
    }
}
