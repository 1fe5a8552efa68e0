/*
 * Holds one lookup code for a supply item's disposition: a unique name, a display title and
 * description, an ARGB color, an optional compliance value, a precedence and a disabled flag, plus
 * created/updated audit fields that point at users. Every property setter writes through the
 * inherited SetProperty rather than assigning the field directly. Configure maps the class for
 * Entity Framework Core.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A reason why a supply item is in its disposition at release/close.
/// </summary>
public class SupplyConditionCode : EntityWithId, INamed, IDescribed, ITitled, ICanBeDisabled,
    IHasPrecedence, IHasLastModified, IEntityTypeConfiguration<SupplyConditionCode>
{
    private int color;
    private AssetConditionCompliance? compliance;
    private DateTime? created;
    private User? createdBy;
    private string? description;
    private bool disabled;
    private DateTime? lastModified;
    /// <summary>
    /// Name is non-nullable but starts as null through the null-forgiving operator, so callers must
    /// assign it before saving; it also forms half of the unique index below.
    /// </summary>
    private string name = null!;
    private int? precedence;
    private string? title;
    private DateTime? updated;
    private User? updatedBy;

    /// <summary>
    /// Gets and sets the color (ARGB) associated with this code.
    /// </summary>
    public int Color
    {
        get => color;
        set => SetProperty(ref color, value);
    }

    /// <summary>
    /// Indicates whether the devices with this reason are to be considered compliant.
    /// </summary>
    public AssetConditionCompliance? Compliance
    {
        get => compliance;
        set => SetProperty(ref compliance, value);
    }

    public DateTime? Created
    {
        get => created;
        set => SetProperty(ref created, value);
    }

    public long? CreatedById { get; set; }

    public User? CreatedBy
    {
        get => createdBy;
        set => SetProperty(ref createdBy, value);
    }

    [MaxLength(4096)]
    public string? Description
    {
        get => description;
        set => SetProperty(ref this.description, value);
    }

    public bool Disabled
    {
        get => disabled;
        set => SetProperty(ref disabled, value);
    }

    public DateTime? LastModified
    {
        get => lastModified;
        set => SetProperty(ref lastModified, value);
    }

    public string Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }

    public int? Precedence
    {
        get => precedence;
        set => SetProperty(ref precedence, value);
    }

    public string? Title
    {
        get => title;
        set => SetProperty(ref title, value);
    }

    public DateTime? Updated
    {
        get => updated;
        set => SetProperty(ref updated, value);
    }

    public long? UpdatedById { get; set; }

    public User? UpdatedBy
    {
        get => updatedBy;
        set => SetProperty(ref updatedBy, value);
    }

    public void Configure(EntityTypeBuilder<SupplyConditionCode> entity)
    {
        // Applies the inherited base mapping first, then adds the rules specific to this code.
        Configure<SupplyConditionCode>(entity);
        // Stores Compliance as the enum member's name text rather than its number, so renaming a
        // member changes which stored rows match it.
        _ = entity.Property(p => p.Compliance).HasConversion<string>();
        // Deleting a user nulls CreatedById (and UpdatedById below) instead of deleting the code.
        _ = entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);
        _ = entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);
        // Plain, non-unique index, so several codes may share a title.
        _ = entity.HasIndex(p => p.Title);
        // A name may repeat only across different Compliance values: the same name with two
        // distinct compliance values is allowed, but not twice with one value.
        _ = entity.HasIndex(p => new { p.Name, p.Compliance }).IsUnique();
    }
}
