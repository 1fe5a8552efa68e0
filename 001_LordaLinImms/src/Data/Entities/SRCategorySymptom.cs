/*
 * Links an SRCategory to a Symptom, one row per pair. Configure applies the inherited generic
 * setup and then maps both relations as one-way and cascading, so deleting the category or the
 * symptom deletes its link rows. The unique index on CategoryId and SymptomId rejects a second row
 * for the same pair at save time.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRCategorySymptom : EntityWithId, IEntityTypeConfiguration<SRCategorySymptom>
{
    private SRCategory? _category;
    private Symptom? _symptom;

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
    /// <summary>
    /// IMMS_symptom
    /// </summary>
    [Required]
    public long SymptomId { get; set; }
    /// <summary>
    /// IMMS_symptom
    /// </summary>
    public Symptom Symptom
    {
        get { return _symptom; }
        set { SetProperty(ref _symptom, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRCategorySymptom"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRCategorySymptom> entity)
    {
        Configure<SRCategorySymptom>(entity);

        // Base:
        /* Relations */
        entity.HasOne(p => p.Category)
            .WithMany()
            .HasForeignKey(p => p.CategoryId)
            .OnDelete(DeleteBehavior.Cascade);
        // As with the category relation above, WithMany takes no argument, so this mapping gives
        // the other side no collection of these rows.
        entity.HasOne(p => p.Symptom)
            .WithMany()
            .HasForeignKey(p => p.SymptomId)
            .OnDelete(DeleteBehavior.Cascade); 
        /* Indices */
        entity.HasIndex(p => new { p.CategoryId, p.SymptomId })
            .IsUnique();   
    }
}
