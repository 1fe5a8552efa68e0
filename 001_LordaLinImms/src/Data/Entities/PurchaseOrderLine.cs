/*
 * Stores one line of a purchase order with its description, request line number and status text,
 * and belongs to the order through PurchaseOrderId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PurchaseOrderLine : EntityWithId, IEntityTypeConfiguration<PurchaseOrderLine>
{
  private string _description;
  public string Description { get => _description; set => SetProperty(ref _description, value); }
  public long? PurchaseOrderId { get; set; }
  private PurchaseOrder _purchaseOrder;
  public PurchaseOrder PurchaseOrder { get => _purchaseOrder; set => SetProperty(ref _purchaseOrder, value); }
  /// <summary>
  /// A non-nullable int, so a line saved without a number stores 0.
  /// </summary>
  private int _requestLineNumber;
  public int RequestLineNumber { get => _requestLineNumber; set => SetProperty(ref _requestLineNumber, value); }
  private string _requestLineStatus;
  public string RequestLineStatus { get => _requestLineStatus; set => SetProperty(ref _requestLineStatus, value); }
  public void Configure(EntityTypeBuilder<PurchaseOrderLine> entity)
  {
    base.Configure(entity);
    // This relationship names the inverse collection Lines, so loading an order's Lines yields
    // these rows; deleting the order deletes all its lines.
    entity.HasOne(p => p.PurchaseOrder).WithMany(p => p.Lines).HasForeignKey(p => p.PurchaseOrderId).OnDelete(DeleteBehavior.Cascade);
  }
}
