/*
 * Join entity linking one device type to one work form, with both ids required and deletion of
 * either side deleting the link. A unique index on the id pair prevents duplicate links. The
 * composite key is built from the two related entities rather than the ids, so callers use
 * IncludeCompositeKey to load them first.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;
public class WorkFormDeviceType: DataEntity, IHasCompositeKey, IEntityTypeConfiguration<WorkFormDeviceType> {
    [Required]
    public long DeviceTypeId { get; set; }
    DeviceType? deviceType;
    public DeviceType? DeviceType { get => deviceType; set => SetProperty(ref deviceType, value); }
    [Required]
    public long WorkFormId { get; set; }
    WorkForm? workForm;
    public WorkForm? WorkForm { get => workForm; set => SetProperty(ref workForm, value); }

    /// <summary>
    /// Built from the DeviceType and WorkForm navigations, not the id columns, which is why
    /// IncludeCompositeKey eager-loads both.
    /// </summary>
    [NotMapped]
    public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(DeviceType), UniqueKey.Of(WorkForm));
    /// <summary>
    /// Casts the query to this type, so it suits only queries whose elements are WorkFormDeviceType
    /// rows.
    /// </summary>
    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) => q.Cast<WorkFormDeviceType>().Include(it => it.DeviceType).Include(it => it.WorkForm);

    public void Configure(EntityTypeBuilder<WorkFormDeviceType> entity) {
        Configure<WorkFormDeviceType>(entity);
        entity.HasOne(p => p.DeviceType).WithMany(p => p.Forms).HasForeignKey(p => p.DeviceTypeId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.WorkForm).WithMany(p => p.DeviceTypes).HasForeignKey(p => p.WorkFormId).OnDelete(DeleteBehavior.Cascade);
        // One row per device type and work form pair; linking the same pair again fails on save.
        entity.HasIndex(p => new { p.DeviceTypeId, p.WorkFormId }).IsUnique();
    }
}
