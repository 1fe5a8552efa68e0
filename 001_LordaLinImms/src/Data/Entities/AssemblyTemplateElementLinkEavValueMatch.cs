using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
///     Defines an exact match between an attribute value of asset and the value of a (self-same) template element.
/// </summary>
public class AssemblyTemplateElementLinkEavValueMatch : EntityWithId,
    IEntityTypeConfiguration<AssemblyTemplateElementLinkEavValueMatch> {
    /// <summary>
    /// All three links are optional; deleting the referenced row nulls the column instead of
    /// deleting this rule.
    /// </summary>
    private EavAttribute? _attribute;
    private AssemblyTemplateElement? _templateElement;
    private DeviceType? _type;

    /// <summary>
    ///     The <see cref="EavAttribute" /> to check for value within <see cref="Asset" />s.
    /// </summary>
    public long? AttributeId { get; set; }

    /// <inheritdoc cref="AttributeId" />
    public EavAttribute? Attribute {
        get => _attribute;
        set => SetProperty(ref _attribute, value);
    }

    /// <summary>
    ///     The <see cref="AssemblyTemplateElement" /> specifying the link.
    /// </summary>
    public long? TemplateElementId { get; set; }

    /// <inheritdoc cref="TemplateElementId" />
    public AssemblyTemplateElement? TemplateElement {
        get => _templateElement;
        set => SetProperty(ref _templateElement, value);
    }

    /// <summary>
    ///     <b>(Optional)</b> To avoid race conditions and ambiguous mapping, use this field to make sure that a model type
    ///     matches, too.
    /// </summary>
    /// <remarks>Not required.</remarks>
    public long? TypeId { get; set; }

    /// <inheritdoc cref="TypeId" />
    public DeviceType? Type {
        get => _type;
        set => SetProperty(ref _type, value);
    }

    /// <inheritdoc />
    public void Configure(
        EntityTypeBuilder<AssemblyTemplateElementLinkEavValueMatch> entity) {
        this.Configure<AssemblyTemplateElementLinkEavValueMatch>(entity);

        // SetNull keeps the match rule when the attribute is deleted; such a rule then has
        // AttributeId null.
        entity.HasOne(p => p.Attribute)
            .WithMany()
            .HasForeignKey(p => p.AttributeId)
            .OnDelete(DeleteBehavior.SetNull);

        // After the template element is deleted, the rule stays with TemplateElementId null.
        entity.HasOne(p => p.TemplateElement)
            .WithMany(p => p.LinkAttributeMatch)
            .HasForeignKey(p => p.TemplateElementId)
            .OnDelete(DeleteBehavior.SetNull);

        // Deleting the device type only clears the optional type filter, which widens the rule
        // rather than removing it.
        entity.HasOne(p => p.Type)
            .WithMany(p => p.LinkTypeMatch)
            .HasForeignKey(p => p.TypeId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
