using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Represents a form that can be used to collection information about a piece of equipment. Every PM work order will have a list of equipment.
/// Each piece of equipment in the list will have a "form" associated with it that details a list of tasks and corresponding attributes to
/// be recorded during the work order. The model also contains a list of equipment device types that are associated with this form. These are
/// used when selecting equipment models to include in a PM plan.
/// </summary>
public class WorkForm : EntityWithId, INamed, IDescribed, ICanBeDisabled, IHasLastModified, IEntityTypeConfiguration<WorkForm>
{
  /// <summary>
  /// Categories, contracts, device types, plan links and revisions are all reached from the other
  /// side through InverseProperty, so only the user links and Current are configured here.
  /// </summary>
  private ICollection<WorkFormCategoryLink> categories;
  private ICollection<ContractWorkForm> con;
  private DateTime? cre;
  private User crb;
  private WorkFormRevision rev;
  private string desc;
  private ICollection<WorkFormDeviceType> dev;
  private bool dis;
  private DateTime? mod;
  private string nm;
  private ICollection<PMPlanWorkForm> pln;
  private ICollection<WorkFormRevision> revs;
  private DateTime? upd;
  private User upb;
  
  
  /// <summary>
  /// Gets a list of categories for the form.
  /// </summary>
  [InverseProperty("Form")]
  public ICollection<WorkFormCategoryLink> Categories
  {
    get => categories;
    set => SetProperty(ref categories, value);
  }
  
  
  /// <summary>
  /// Gets a list of contracts that are currently using this form. Which are in need of recalculation when the form is modified or deleted.
  /// </summary>
  [InverseProperty("WorkForm")]
  [BackingField(nameof(con))]
  public ICollection<ContractWorkForm> Contracts
  {
    get => con;
    set => SetProperty(ref con, value);
  }
  
  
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
  /// Gets or sets the ID of the current (live) revision of the form.
  /// </summary>
  public long? CurrentId { get; set; }
  
  
  /// <summary>
  /// Gets or sets the current (live) revision of the form.
  /// </summary>
  [BackingField(nameof(rev))]
  public WorkFormRevision Current
  {
    get => rev;
    set => SetProperty(ref rev, value);
  }


  /// <summary>
  /// Gets or sets a longer description of the entity.
  /// </summary>
  [MaxLength(16384)]
  [BackingField(nameof(desc))]
  public string Description
  {
    get => desc;
    set => SetProperty(ref desc, value);
  }
  
  
  /// <summary>
  /// Gets a list of equipment types eligable for using this form.
  /// </summary>
  [InverseProperty("WorkForm")]
  [BackingField(nameof(dev))]
  public ICollection<WorkFormDeviceType> DeviceTypes
  {
    get => dev;
    set => SetProperty(ref dev, value);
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
  /// Gets a list of associations between this form, plan, and equipment the plan.
  /// </summary>
  [InverseProperty("Form")]
  [BackingField(nameof(pln))]
  public ICollection<PMPlanWorkForm> PmPlanWorkForms
  {
    get => pln;
    set => SetProperty(ref pln, value);
  }


  /// <summary>
  /// Gets a list of all revisisons of the form, including the original.
  /// </summary>
  [InverseProperty("Form")]
  [BackingField(nameof(revs))]
  public ICollection<WorkFormRevision> Revisions
  {
    get => revs;
    set => SetProperty(ref revs, value);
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
  public void Configure(EntityTypeBuilder<WorkForm> entity)
  {
    // Only the shared base mapping is applied; Contracts and Holidays are wired through their
    // InverseProperty attributes.
    Configure<WorkForm>(entity);
    
    // Deleting a user keeps the forms they created or updated and clears only the audit reference.
    entity.HasOne(p => p.CreatedBy)
      .WithMany()
      .HasForeignKey(p => p.CreatedById)
      .OnDelete(DeleteBehavior.SetNull);
    
    // A one-to-one pointer from the form to its live revision. It is optional, so a form can exist
    // before any revision does, and deleting that revision sets CurrentId to null instead of
    // deleting the form.
    entity.HasOne(p => p.Current)
      .WithOne()
      .HasForeignKey<WorkForm>(p => p.CurrentId)
      .IsRequired(false)
      .OnDelete(DeleteBehavior.SetNull);
    
    entity.HasOne(p => p.UpdatedBy)
      .WithMany()
      .HasForeignKey(p => p.UpdatedById)
      .OnDelete(DeleteBehavior.SetNull);
    
    // Unlike the category name, this index is not unique, so the database does not enforce one
    // name per form even though the summary calls the name unique.
    entity.HasIndex(p => p.Name);
  }
}
