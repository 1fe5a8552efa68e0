/*
 * Holds purchase details (date, order reference, notes, price and vendor) as an owned value stored
 * with whichever entity embeds it, not as an entity of its own. Owners call the static Configure
 * from their own configuration, passing their OwnedNavigationBuilder, which nests the owned Price
 * and wires the vendor foreign key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class Purchase : DataComponent
{
  /// <summary>
  /// Every new instance starts with Defined true; [Required] makes this the one non-nullable column
  /// among the purchase fields.
  /// </summary>
  private bool _defined = true;
  [DataComponentDefined]
  [Required]
  public bool Defined { get => _defined; set => SetProperty(ref _defined, value); }
  private DateTime? _purchaseDate;
  public DateTime? PurchaseDate { get => _purchaseDate; set => SetProperty(ref _purchaseDate, value); }
  private string _purchaseNotes;
  public string PurchaseNotes { get => _purchaseNotes; set => SetProperty(ref _purchaseNotes, value); }
  private string _purchaseOrder;
  public string PurchaseOrder { get => _purchaseOrder; set => SetProperty(ref _purchaseOrder, value); }
  private Price _purchasePrice;
  public Price PurchasePrice { get => _purchasePrice; set => SetProperty(ref _purchasePrice, value); }
  public long? PurchaseVendorId { get; set; }
  private Organization _purchaseVendor;
  public Organization PurchaseVendor { get => _purchaseVendor; set => SetProperty(ref _purchaseVendor, value); }
  /// <summary>
  /// Generic over the owner so any entity can embed a Purchase; the default SetNull clears
  /// PurchaseVendorId when the vendor organization is deleted, but a caller may pass a different
  /// delete behavior.
  /// </summary>
  public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, Purchase> entity, DeleteBehavior deleteBehavior = DeleteBehavior.SetNull) where TEntity : class
  {
    // Price is itself owned, so it is configured through a nested OwnsOne on this owned builder.
    Price.Configure(entity.OwnsOne(p => p.PurchasePrice));
    entity.HasOne(p => p.PurchaseVendor).WithMany().HasForeignKey(p => p.PurchaseVendorId).OnDelete(deleteBehavior);
  }
}
