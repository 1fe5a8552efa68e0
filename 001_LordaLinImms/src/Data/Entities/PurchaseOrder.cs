/*
 * Represents a purchase order with an external identifier, created and updated timestamps, its
 * lines, and an optional link to a bill of material.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PurchaseOrder : EntityWithId, IEntityTypeConfiguration<PurchaseOrder>
{
  public long? BomId { get; set; }
  private BillOfMaterial _bom;
  public BillOfMaterial Bom { get => _bom; set => SetProperty(ref _bom, value); }
  private DateTime? _created;
  public DateTime? Created { get => _created; set => SetProperty(ref _created, value); }
  private string _externalId;
  public string ExternalId { get => _externalId; set => SetProperty(ref _externalId, value); }
  private ICollection<PurchaseOrderLine> _lines;
  /// <summary>
  /// InverseProperty ties this collection to PurchaseOrderLine.PurchaseOrder, matching the
  /// WithMany(p =&gt; p.Lines) in PurchaseOrderLine.Configure, so both sides describe one
  /// relationship.
  /// </summary>
  [InverseProperty(nameof(PurchaseOrderLine.PurchaseOrder))]
  public ICollection<PurchaseOrderLine> Lines { get => _lines; set => SetProperty(ref _lines, value); }
  private DateTime? _updated;
  public DateTime? Updated { get => _updated; set => SetProperty(ref _updated, value); }
  public void Configure(EntityTypeBuilder<PurchaseOrder> entity)
  {
    base.Configure(entity);
    // Deleting the bill of material cascades to its purchase orders, and through
    // PurchaseOrderLine's own cascade to their lines as well.
    entity.HasOne(p => p.Bom).WithMany().HasForeignKey(p => p.BomId).OnDelete(DeleteBehavior.Cascade);
  }
}
