using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A relationship between a work form and its category.
/// </summary>
public class WorkFormCategoryLink : DataEntity, IHasCompositeKey, IEntityTypeConfiguration<WorkFormCategoryLink>
{
  /// <summary>
  /// Links a form to a category, at most once per pair, as enforced by the unique index below.
  /// </summary>
  private WorkForm form;
  private WorkFormCategory category;


  /// <summary>
  /// Gets or sets the ID for the form being referenced.
  /// </summary>
  [Required]
  public long FormId { get; set; }
  
  
  /// <summary>
  /// Gets or sets the form in the relationship.
  /// </summary>
  public WorkForm Form
  {
    get => form;
    set => SetProperty(ref form, value);
  }
  
  
  /// <summary>
  /// Gets or sets the ID for the category being referenced.
  /// </summary>
  [Required]
  public long CategoryId { get; set; }
  
  
  /// <summary>
  /// Gets or sets the category in the relationship.
  /// </summary>
  public WorkFormCategory Category
  {
    get => category;
    set => SetProperty(ref category, value);
  }
  
  
  /// <summary>
  /// Like the other link types, this key is built from the loaded Form and Category, not from the
  /// ID columns.
  /// </summary>
  [System.ComponentModel.DataAnnotations.Schema.NotMapped]
  public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(form), UniqueKey.Of(category));


  /// <summary>
  /// Includes both ends so that CompositeKey has what it needs when the query is read.
  /// </summary>
  public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q)
    => q.Cast<WorkFormCategoryLink>().Include(it => it.Form).Include(it => it.Category);
  
  
  /// <summary>
  /// Configures a model entity of the given type.
  /// </summary>
  public void Configure(EntityTypeBuilder<WorkFormCategoryLink> entity)
  {
    Configure<WorkFormCategoryLink>(entity);
    
    // Deleting a form removes its category links, and the form lists them under Categories.
    entity.HasOne(p => p.Form)
      .WithMany(p => p.Categories)
      .HasForeignKey(p => p.FormId)
      .OnDelete(DeleteBehavior.Cascade);

    // Deleting a category removes its links to every form, but the forms themselves remain.
    entity.HasOne(p => p.Category)
      .WithMany()
      .HasForeignKey(p => p.CategoryId)
      .OnDelete(DeleteBehavior.Cascade);
    
    entity.HasIndex(p => new { p.FormId, p.CategoryId }).IsUnique();
  }
}
