/*
 * Gives one FieldBehavior to one SRField within an SRCategory. Behavior and Field are both
 * required and stored as strings. The category relation feeds the category's DefaultBehaviors
 * collection and deletes these rows when the category is deleted. The unique index on CategoryId
 * and Field allows only one row per field per category.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRCategoryFieldBehavior : EntityWithId, IEntityTypeConfiguration<SRCategoryFieldBehavior>
{
    private FieldBehavior? _behavior;
    private SRCategory? _category;
    private SRField? _field;

    [Required]
    public FieldBehavior? Behavior
    {
        get { return _behavior; }
        set { SetProperty(ref _behavior, value); }
    }
    /// <summary>
    /// IMMS_SR_category
    /// </summary>
    [Required]
    public long CategoryId { get; set; }
    /// <summary>
    /// IMMS_SR_category
    /// </summary>
    public SRCategory Category
    {
        get { return _category; }
        set { SetProperty(ref _category, value); }
    }
    [Required]
    public SRField? Field
    {
        get { return _field; }
        set { SetProperty(ref _field, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRCategoryFieldBehavior"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRCategoryFieldBehavior> entity)
    {
        Configure<SRCategoryFieldBehavior>(entity);

        // Base:
        /* Properties */
        entity.Property(p => p.Behavior)
            .HasConversion<string>(); 
        // Field is stored as text and the unique index covers that stored value, so adding a
        // second row for category 7 with the same Field fails on save.
        entity.Property(p => p.Field)
            .HasConversion<string>(); 
        /* Relations */
        entity.HasOne(p => p.Category)
            .WithMany(p => p.DefaultBehaviors)
            .HasForeignKey(p => p.CategoryId)
            .OnDelete(DeleteBehavior.Cascade); 
        /* Indices */
        entity.HasIndex(p => new { p.CategoryId, p.Field })
            .IsUnique();   
    }
}
