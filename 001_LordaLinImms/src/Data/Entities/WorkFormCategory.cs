using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Defines a category for a work form. Categoreis are used to a) facilitate searching the collection
/// of forms in the user interface and b) to determine which type of barcode value to apply when taking an image of
/// the asset/application/location.
/// </summary>
public class WorkFormCategory : EntityWithId, INamed, ICanBeDisabled, IHasLastModified, IEntityTypeConfiguration<WorkFormCategory>
{
  /// <summary>
  /// The audit fields follow the same pattern as WorkForm: nullable times and users, with SetNull
  /// applied when a user is deleted.
  /// </summary>
  private DateTime? cre;
  private User crb;
  private bool dis;
  private DateTime? mod;
  private string nm;
  private DateTime? upd;
  private User upb;
  private WorkFormCategoryType? typ;
  
  
  /// <summary>
  /// Gets or sets the create time.
  /// </summary>
  [BackingField(nameof(cre))]
  public DateTime? Created
  {
    get => cre;
    set => SetProperty(ref cre, value);
  }
  
  
  /// <summary>
  /// Gets or sets the id of the user who created the entry.
  /// </summary>
  public long? CreatedById { get; set; }
  
  
  /// <summary>
  /// Gets or sets the user who created the entry.
  /// </summary>
  [BackingField(nameof(crb))]
  public User CreatedBy
  {
    get => crb;
    set => SetProperty(ref crb, value);
  }
  
  
  /// <summary>
  /// Gets or sets a value that provides an indication that the entity is or is-not disabled.
  /// </summary>
  [BackingField(nameof(dis))]
  public bool Disabled
  {
    get => dis;
    set => SetProperty(ref dis, value);
  }
  
  
  /// <summary>
  /// Gets or sets the last modification time of this record.
  /// </summary>
  /// <remarks>
  /// This is *not* the same as the Updated property. Updated indicates the time the association of
  /// the PMPlanWorkForm was last modified and not that Form itself was modified. The LastModified timestamp
  /// represents the last time the actual form was modified.
  /// </remarks>
  [BackingField(nameof(mod))]
  public DateTime? LastModified
  {
    get => mod;
    set => SetProperty(ref mod, value);
  }


  /// <summary>
  /// Gets or sets a short string that is used as a globally unique name for the entry. This can be used
  /// by search algorithms that provide seed data to web pages.
  /// </summary>
  [BackingField(nameof(nm))]
  public string Name
  {
    get => nm;
    set => SetProperty(ref nm, value);
  }


  /// <summary>
  /// Gets or sets the type of the category. This is used to determine (client) behavior when
  /// updating the category, such as whether or not to delete associated serial numbers when choosing
  /// a new type. This can also be used to control sort order and color on the front-end.
  /// </summary>
  [BackingField(nameof(typ))]
  public WorkFormCategoryType? Type
  {
    get => typ;
    set => SetProperty(ref typ, value);
  }
  
  
  /// <summary>
  /// Gets or sets the update time.
  /// </summary>
  [BackingField(nameof(upd))]
  public DateTime? Updated
  {
    get => upd;
    set => SetProperty(ref upd, value);
  }
  
  
  /// <summary>
  /// Gets or sets the id of the user that last updated the entry.
  /// </summary>
  public long? UpdatedById { get; set; }
  
  
  /// <summary>
  /// Gets or sets the user that last updated the entry.
  /// </summary>
  [BackingField(nameof(upb))]
  public User UpdatedBy
  {
    get => upb;
    set => SetProperty(ref upb, value);
  }


  /// <summary>
  /// Configures a model entity of the given type.
  /// </summary>
  public void Configure(EntityTypeBuilder<WorkFormCategory> entity)
  {
    Configure<WorkFormCategory>(entity);
    
    // The type is stored by enum name, so renaming a WorkFormCategoryType member invalidates
    // existing rows, and a null Type stays null.
    entity.Property(p => p.Type).HasConversion<string>();
    
    // The category keeps its audit history when the creating or updating user is removed; only the
    // reference is cleared.
    entity.HasOne(p => p.CreatedBy)
      .WithMany()
      .HasForeignKey(p => p.CreatedById)
      .OnDelete(DeleteBehavior.SetNull);
    
    entity.HasOne(p => p.UpdatedBy)
      .WithMany()
      .HasForeignKey(p => p.UpdatedById)
      .OnDelete(DeleteBehavior.SetNull);
    
    // Category names must be unique, so inserting a duplicate fails at the database and not in
    // this class. Under the usual handling of nulls in unique indexes, several rows with a null
    // name can exist.
    entity.HasIndex(p => p.Name).IsUnique();
  }
}
