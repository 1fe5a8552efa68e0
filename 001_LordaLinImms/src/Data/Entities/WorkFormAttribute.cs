using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Defines an association between an attribute and an equipment work form, including an optional order.
/// </summary>
public class WorkFormAttribute : EavAssociation<WorkFormAttributeDefinition>, IHasOrder, IEntityTypeConfiguration<WorkFormAttribute>
{
  private string bindingKey;
  /// <summary>
  /// Choices is not mapped, so it is never loaded or saved by the context and stays null unless it
  /// is filled in by hand.
  /// </summary>
  private ICollection<AttributeChoice> ch;
  /// <summary>
  /// A null order is allowed; the shown code sets no rule for where unordered attributes sort.
  /// </summary>
  private int? order;
  private ValueRange pass;
  private WorkFormSection sec;
  
  
  /// <summary>
  /// Gets or sets the binding path into the DTO json. This is used in two different parts of the code stacks:
  /// 1) On the server. Currently, this is a json path used when processing (evaluating) the results of PM work orders. The
  /// property can be optional and set to null.
  /// 2) On the client. The Maui application (mostly) uses a runtime compilation system to create forms and bind the inputs
  /// to and from the form fields. The Blazor application will eventually undergo a similar change so that it can reuse the form
  /// view.
  /// </summary>
  public string BindingKey
  {
    get => bindingKey;
    set => SetProperty(ref bindingKey, value);
  }


  /// <summary>
  /// Gets the list of choices used to fill the value of a DropDown attribute, or null if the DropDown is not used.
  /// </summary>
  [NotMapped]
  [BackingField(nameof(ch))]
  public ICollection<AttributeChoice> Choices
  {
    get => ch;
    set => SetProperty(ref ch, value);
  }
  
  
  /// <summary>
  /// Gets or sets the order by which to sort the display of a given attribute on the work form (smallest to largest).
  /// </summary>
  public int? Order
  {
    get => order;
    set => SetProperty(ref order, value);
  }


  /// <summary>
  /// Gets or sets the ID of the value range that defines whether the current attribute value passed or failed.
  /// </summary>
  public long? PassConditionId { get; set; }
  
  
  /// <summary>
  /// Gets or sets a value range that defines whether the current attribute value passed or failed.
  /// </summary>
  [BackingField(nameof(pass))]
  public ValueRange PassCondition
  {
    get => pass;
    set => SetProperty(ref pass, value);
  }
  
  
  /// <summary>
  /// Gets or sets the ID of the section into which the attribute is inserted when rendering the form. IF null
  /// the attribute would be inserted at the bottom of the page.
  /// </summary>
  public long? SectionId { get; set; }
  
  
  /// <summary>
  /// Gets or sets an section into which the attribute is inserted when rendering the form. IF null
  /// the attribute would be inserted at the bottom of the page.
  /// </summary>
  [BackingField(nameof(sec))]
  public WorkFormSection Section
  {
    get => sec;
    set => SetProperty(ref sec, value);
  }


  /// <summary>
  /// Configures a model entity of the given type.
  /// </summary>
  public void Configure(EntityTypeBuilder<WorkFormAttribute> entity)
  {
    Configure<WorkFormAttribute>(entity);
    
    // Attribute and AttributeId come from the EAV base type. Deleting a definition removes every
    // form association that uses it.
    entity.HasOne(p => p.Attribute)
      .WithMany(p => p.Associations)
      .HasForeignKey(p => p.AttributeId)
      .OnDelete(DeleteBehavior.Cascade);

    // The pass condition has no inverse collection. Deleting the value range deletes this
    // attribute association with it, instead of just clearing the condition.
    entity.HasOne(p => p.PassCondition)
      .WithMany()
      .HasForeignKey(p => p.PassConditionId)
      .OnDelete(DeleteBehavior.Cascade);
    
    // Deleting a section deletes the attributes inside it rather than moving them to the bottom of
    // the page, even though a null SectionId means the attribute is placed at the bottom.
    entity.HasOne(p => p.Section)
      .WithMany(p => p.Attributes)
      .HasForeignKey(p => p.SectionId)
      .OnDelete(DeleteBehavior.Cascade);
  }
}
