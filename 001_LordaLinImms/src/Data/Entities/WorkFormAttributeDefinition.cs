using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Defines properties for an attribute associated with an equipment work form.
/// </summary>
/// <remarks>
/// Attributes are metadata used to collect information about equipment in the field when a PM plan is executed. The attributes are collected
/// when the PM plan work form for a particular equipment is assigned to a PM work order. Each attribute associated with a work form (and subsequently
/// the assinged PM work order) represents a unit of data the technician in the field must collect.
///
/// Not all attribute types are used to collect user information. Certain attribute types, such as the RenderUI attributes, are used to set
/// Maui view properties at rntime. Other attributes (such as the Label attribute) are used to provide text and headings on the UI form.
/// </remarks>
public class WorkFormAttributeDefinition : EavAttribute, IEntityTypeConfiguration<WorkFormAttributeDefinition>
{
  /// <summary>
  /// Associations is the inverse of WorkFormAttribute.Attribute; that relationship, with its
  /// cascade delete, is configured on the association side.
  /// </summary>
  private ICollection<WorkFormAttribute> assoc;
  /// <summary>
  /// FieldPath is a separate column from WorkFormAttribute.BindingKey, even though the two share
  /// the same summary; nothing in the shown code copies one into the other.
  /// </summary>
  private string path;
  
  
  /// <summary>
  /// Gets a list of associations between the attribute definition and the work form it is assigned to.
  /// </summary>
  [InverseProperty("Attribute")]
  [BackingField(nameof(assoc))]
  public ICollection<WorkFormAttribute> Associations
  {
    get => assoc;
    set => SetProperty(ref assoc, value);
  }
  
  
  /// <summary>
  /// Gets or sets the binding path into the DTO json. This is used in two different parts of the code stacks:
  /// 1) On the server. Currently, this is a json path used when processing (evaluating) the results of PM work orders. The
  /// property can be optional and set to null.
  /// 2) On the client. The Maui application (mostly) uses a runtime compilation system to create forms and bind the inputs
  /// to and from the form fields. The Blazor application will eventually undergo a similar change so that it can reuse the form
  /// view.
  /// </summary>
  [BackingField(nameof(path))]
  public string FieldPath
  {
    get => path;
    set => SetProperty(ref path, value);
  }


  /// <summary>
  /// Configures a model entity of the given type.
  /// </summary>
  public void Configure(EntityTypeBuilder<WorkFormAttributeDefinition> entity)
  {  
  }
}
