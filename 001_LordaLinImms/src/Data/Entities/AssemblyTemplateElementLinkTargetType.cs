using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
///     Defines what types of models are allowed in a particular target slot.
/// </summary>
/// <example>
///     I only want to mate motherboards to chassis, so for the motherboard mating rule, I'll start by defining that it
///     applies to the chassis type.
/// </example>
public class AssemblyTemplateElementLinkTargetType : EntityWithId,
    IEntityTypeConfiguration<AssemblyTemplateElementLinkTargetType> {
    /// <summary>
    /// Both keys are required, so this row exists only while both its type and its element exist.
    /// </summary>
    private DeviceType? _targetType;
    private AssemblyTemplateElement? _templateElement;

    [Required]
    public long TargetTypeId { get; set; }
    public DeviceType? TargetType {
        get => _targetType;
        set => SetProperty(ref _targetType, value);
    }

    [Required]
    public long TemplateElementId { get; set; }
    public AssemblyTemplateElement? TemplateElement {
        get => _templateElement;
        set => SetProperty(ref _templateElement, value);
    }

    /// <inheritdoc />
    public void Configure(
        EntityTypeBuilder<AssemblyTemplateElementLinkTargetType> entity) {
        this.Configure<AssemblyTemplateElementLinkTargetType>(entity);

        // Deleting a device type removes every slot rule that allowed it.
        entity.HasOne(p => p.TargetType)
            .WithMany()
            .HasForeignKey(p => p.TargetTypeId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting the template element removes its allowed target types.
        entity.HasOne(p => p.TemplateElement)
            .WithMany(p => p.LinkTargetTypes)
            .HasForeignKey(p => p.TemplateElementId)
            .OnDelete(DeleteBehavior.Cascade);

        // A type can be allowed at most once per template element; adding the same pair twice
        // fails on save.
        entity.HasIndex(p => new
            {
                p.TargetTypeId,
                p.TemplateElementId
            })
            .IsUnique();
    }
}
