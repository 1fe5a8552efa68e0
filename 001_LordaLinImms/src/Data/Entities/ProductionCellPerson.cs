/*
 * Assigns one user to one production cell as a separate link row, so a cell can have several
 * assignees and a user can belong to several cells.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class ProductionCellPerson : EntityWithId, IEntityTypeConfiguration<ProductionCellPerson>
{
  public long? AssigneeId { get; set; }
  private User _assignee;
  public User Assignee { get => _assignee; set => SetProperty(ref _assignee, value); }
  public long? ProductionCellId { get; set; }
  private ProductionCell _productionCell;
  public ProductionCell ProductionCell { get => _productionCell; set => SetProperty(ref _productionCell, value); }
  public void Configure(EntityTypeBuilder<ProductionCellPerson> entity)
  {
    base.Configure(entity);
    // Deleting the user or the cell cascades to this row; the bare WithMany() means neither User
    // nor ProductionCell has a collection pointing back here.
    entity.HasOne(p => p.Assignee).WithMany().HasForeignKey(p => p.AssigneeId).OnDelete(DeleteBehavior.Cascade);
    entity.HasOne(p => p.ProductionCell).WithMany().HasForeignKey(p => p.ProductionCellId).OnDelete(DeleteBehavior.Cascade);
  }
}
