using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A reusable "component" entity representing the public weight of equipment. This excludes equipment batteries.
/// </summary>
[Owned]
public class Weight : DataComponent
{
  /// <summary>
  /// Both fields are nullable, yet Value carries Required, so validation rejects a weight that has
  /// units but no amount.
  /// </summary>
  private MeasureUnit? units;
  private float? amount;
  
  
  /// <summary>
  /// Gets or sets the weight units.
  /// </summary>
  public MeasureUnit? Units
  {
    get => units;
    set => SetProperty(ref units, value);
  }
  
  
  /// <summary>
  /// Gets or sets the weight value.
  /// </summary>
  [Required]
  [BackingField(nameof(amount))]
  public float? Value
  {
    get => amount;
    set => SetProperty(ref amount, value);
  }


  /// <summary>
  /// Configures the included entities within the context of the "owning" entity.
  /// </summary>
  public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, Weight> entity) where TEntity : class
  {
    // Units are stored by enum name rather than number, so renaming a MeasureUnit member breaks
    // rows that are already stored, while reordering the members does not.
    entity.Property(p => p.Units).HasConversion<string>();
  }
}
