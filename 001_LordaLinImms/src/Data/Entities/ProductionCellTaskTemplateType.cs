/*
 * Attaches one task template type to one production cell as a link row, so a cell can offer
 * several template types and a type can be shared by many cells.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class ProductionCellTaskTemplateType : EntityWithId, IEntityTypeConfiguration<ProductionCellTaskTemplateType>
{
  /// <summary>
  /// Both foreign keys are nullable, so EF Core treats these relationships as optional even though
  /// they cascade.
  /// </summary>
  public long? ProductionCellId { get; set; }
  private ProductionCell _productionCell;
  public ProductionCell ProductionCell { get => _productionCell; set => SetProperty(ref _productionCell, value); }
  public long? TaskTemplateTypeId { get; set; }
  private TaskTemplateType _taskTemplateType;
  public TaskTemplateType TaskTemplateType { get => _taskTemplateType; set => SetProperty(ref _taskTemplateType, value); }
  public void Configure(EntityTypeBuilder<ProductionCellTaskTemplateType> entity)
  {
    base.Configure(entity);
    // Removing the cell or the task template type deletes this link row with it.
    entity.HasOne(p => p.ProductionCell).WithMany().HasForeignKey(p => p.ProductionCellId).OnDelete(DeleteBehavior.Cascade);
    entity.HasOne(p => p.TaskTemplateType).WithMany().HasForeignKey(p => p.TaskTemplateTypeId).OnDelete(DeleteBehavior.Cascade);
  }
}
