/*
 * Links one production cell to one device type as a row of its own, so a cell can list many device
 * types and a device type can appear in many cells.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class ProductionCellDeviceType : EntityWithId, IEntityTypeConfiguration<ProductionCellDeviceType>
{
  public long? DeviceTypeId { get; set; }
  private DeviceType _deviceType;
  public DeviceType DeviceType { get => _deviceType; set => SetProperty(ref _deviceType, value); }
  public long? ProductionCellId { get; set; }
  private ProductionCell _productionCell;
  public ProductionCell ProductionCell { get => _productionCell; set => SetProperty(ref _productionCell, value); }
  public void Configure(EntityTypeBuilder<ProductionCellDeviceType> entity)
  {
    base.Configure(entity);
    // Both links cascade, so deleting either the cell or the device type removes this row;
    // WithMany() stays empty because neither side keeps a collection of these rows.
    entity.HasOne(p => p.ProductionCell).WithMany().HasForeignKey(p => p.ProductionCellId).OnDelete(DeleteBehavior.Cascade);
    entity.HasOne(p => p.DeviceType).WithMany().HasForeignKey(p => p.DeviceTypeId).OnDelete(DeleteBehavior.Cascade);
  }
}
