using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A reusable "component" entity representing warranty information about an avaiable equipment model.
/// </summary>
[Owned]
public class Warranty : DataComponent
{
  /// <summary>
  /// Starts as true so that a newly built warranty counts as present; the DataComponentDefined flag
  /// tells an all-null owned component apart from a missing one.
  /// </summary>
  private bool defined = true;
  private Price warrantyCost;
  private DateTime? warrantyEnd;
  private string warrantyNotes;
  private string warrantyRma;
  private DateTime? warrantyStart;
  private Organization warrantyVendor;
  
  
  /// <summary>
  /// Gets or sets a flag that indicates whether all elements of the component are null. If this
  /// is true, the default values for all other members should (will) apply when the component in
  /// constructed.
  /// </summary>
  [DataComponentDefined]
  [Required]
  public bool Defined
  {
    get => defined;
    set => SetProperty(ref defined, value);
  }
  
  
  /// <summary>
  /// Gets or sets the cost of the extended warranty.
  /// </summary>
  public Price WarrantyCost
  {
    get => warrantyCost;
    set => SetProperty(ref warrantyCost, value);
  }
  
  
  /// <summary>
  /// Gets or sets the date the equipment's warranty ends. This is an optional value that may not be returned by vendors as 
  /// part of their offering.
  /// </summary>
  public DateTime? WarrantyEnd
  {
    get => warrantyEnd;
    set => SetProperty(ref warrantyEnd, value);
  }
  
  
  /// <summary>
  /// Gets or sets a string containing notes for the warranty.
  /// </summary>
  public string WarrantyNotes
  {
    get => warrantyNotes;
    set => SetProperty(ref warrantyNotes, value);
  }
  
  
  /// <summary>
  /// Gets or sets the warranty RMA number, if applicable, for reporting that a device is defective.
  /// </summary>
  [BackingField(nameof(warrantyRma))]
  public string WarrantyRMA
  {
    get => warrantyRma;
    set => SetProperty(ref warrantyRma, value);
  }

  
  /// <summary>
  /// Gets or sets the date the equipment's warranty was registered.
  /// </summary>
  public DateTime? WarrantyStart 
  {
    get => warrantyStart;
    set => SetProperty(ref warrantyStart, value);
  }
  
  
  /// <summary>
  /// Gets or sets the ID of the organization for the warranty vendor. 
  /// </summary>
  public long? WarrantyVendorId { get; set; }
  
  
  /// <summary>
  /// Gets or sets the organization for the warranty vendor. 
  /// </summary>
  public Organization WarrantyVendor
  {
    get => warrantyVendor;
    set => SetProperty(ref warrantyVendor, value);
  }


  /// <summary>
  /// Configures the included entities within the context of the "owning" entity.
  /// </summary>
  public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, Warranty> entity,
    DeleteBehavior deleteBehavior = DeleteBehavior.SetNull) where TEntity : class
  {
    // The cost is a nested owned Price, so its columns go into the owner's table and Price sets up
    // its own mapping inside this one.
    Price.Configure(entity.OwnsOne(p => p.WarrantyCost));
    
    // The vendor is a real relationship with no inverse collection on Organization. The delete
    // behaviour defaults to SetNull, so removing a vendor clears WarrantyVendorId and keeps the
    // warranty; an owner can pass a different behaviour.
    entity.HasOne(p => p.WarrantyVendor)
      .WithMany()
      .HasForeignKey(p => p.WarrantyVendorId)
      .OnDelete(deleteBehavior);
  }
}
