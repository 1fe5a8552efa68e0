/*
 * Records one update entry for a DeviceLink on top of the shared EntityUpdate fields; the link's
 * Updates collection is the inverse side, and deleting a link deletes its updates.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceLinkUpdate : EntityUpdate, IEntityTypeConfiguration<DeviceLinkUpdate>
{
    private DeviceLink? _deviceLink;

    public long? DeviceLinkId { get; set; }
    public DeviceLink? DeviceLink { get => _deviceLink; set { this.SetProperty(ref _deviceLink, value, nameof(DeviceLink)); } }

    public void Configure(EntityTypeBuilder<DeviceLinkUpdate> entity)
    {
        Configure<DeviceLinkUpdate>(entity);

        // DeviceLinkId is nullable, so an update row can exist without a link.
        entity
            .HasOne(e => e.DeviceLink)
            .WithMany(e => e.Updates)
            .HasForeignKey(e => e.DeviceLinkId).OnDelete(DeleteBehavior.Cascade);
    }
}
