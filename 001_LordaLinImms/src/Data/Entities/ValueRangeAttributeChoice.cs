using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Maps a choice value to a value range. This is used, for example, when a value
/// range is based on a list of possible answers.
/// </summary>
public class ValueRangeAttributeChoice : DataEntity, IHasCompositeKey, IEntityTypeConfiguration<ValueRangeAttributeChoice>
{
  /// <summary>
  /// The link is keyed by the pair of IDs, with a unique index over ValueRangeId and ChoiceId, so
  /// one choice appears at most once in a given range.
  /// </summary>
  private ValueRange valueRange;
  private AttributeChoice choice;
  
  
  /// <summary>
  /// Gets or sets the ID for the value range being referenced.
  /// </summary>
  [Required]
  public long ValueRangeId { get; set; }
  
  
  /// <summary>
  /// Gets or sets a reference to the value range involved in this association.
  /// </summary>
  public ValueRange ValueRange
  {
    get => valueRange;
    set => SetProperty(ref valueRange, value);
  }
  
  
  /// <summary>
  /// Gets or sets the ID for the attribute choice value being referenced.
  /// </summary>
  [Required]
  public long ChoiceId { get; set; }

  
  /// <summary>
  /// Gets or sets a reference to the attribute choice value involved in this association.
  /// </summary>
  public AttributeChoice Choice
  {
    get => choice;
    set => SetProperty(ref choice, value);
  }
  
  
  /// <summary>
  /// Not mapped because it is built from the loaded navigations rather than the ID columns; if
  /// ValueRange or Choice is not loaded, the key is built from whatever UniqueKey.Of returns for a
  /// null reference.
  /// </summary>
  [System.ComponentModel.DataAnnotations.Schema.NotMapped]
  public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(valueRange), UniqueKey.Of(choice));
  
  
  /// <summary>
  /// Loads both navigations so that CompositeKey can be computed on the results; a query without
  /// these includes leaves the parts of the key unresolved.
  /// </summary>
  public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q)
    => q.Cast<ValueRangeAttributeChoice>().Include(it => it.ValueRange).Include(it => it.Choice);
  
  
  public void Configure(EntityTypeBuilder<ValueRangeAttributeChoice> entity)
  {
    Configure<ValueRangeAttributeChoice>(entity);
    
    // Deleting a value range deletes its choice links, and the range reaches them through its
    // Choices collection.
    entity.HasOne(p => p.ValueRange)
      .WithMany(p => p.Choices)
      .HasForeignKey(p => p.ValueRangeId)
      .OnDelete(DeleteBehavior.Cascade);
    
    // The choice side has no inverse collection, yet deleting an attribute choice still removes
    // every link that uses it.
    entity.HasOne(p => p.Choice)
      .WithMany()
      .HasForeignKey(p => p.ChoiceId)
      .OnDelete(DeleteBehavior.Cascade);
    
    entity.HasIndex(p => new { p.ValueRangeId, p.ChoiceId }).IsUnique();
  }
}
