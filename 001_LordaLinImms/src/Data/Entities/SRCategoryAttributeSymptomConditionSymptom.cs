/*
 * Links a symptom condition to one Symptom, one row per pair, so a condition can list many
 * symptoms. Both foreign keys are required. After the inherited generic setup, Configure wires
 * Condition to the condition's Symptoms collection and maps Symptom as a one-way relation. Each
 * relation deletes the link row in cascade when its parent is deleted. A unique index on the id
 * pair keeps a symptom from being attached twice to the same condition.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRCategoryAttributeSymptomConditionSymptom : EntityWithId, IEntityTypeConfiguration<SRCategoryAttributeSymptomConditionSymptom>
{
    private SRCategoryAttributeSymptomCondition? _condition;
    private Symptom? _symptom;

    /// <summary>
    /// IMMS_SR_category_attribute_symptom_condition
    /// </summary>
    [Required]
    public long ConditionId { get; set; }
    /// <summary>
    /// IMMS_SR_category_attribute_symptom_condition
    /// </summary>
    public SRCategoryAttributeSymptomCondition? Condition
    {
        get { return _condition; }
        set { SetProperty(ref _condition, value); }
    }
    /// <summary>
    /// IMMS_symptom
    /// </summary>
    [Required]
    public long SymptomId { get; set; }
    /// <summary>
    /// IMMS_symptom
    /// </summary>
    public Symptom? Symptom
    {
        get { return _symptom; }
        set { SetProperty(ref _symptom, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRCategoryAttributeSymptomConditionSymptom"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRCategoryAttributeSymptomConditionSymptom> entity)
    {
        Configure<SRCategoryAttributeSymptomConditionSymptom>(entity);

        // Base:
        /* Relations */
        entity.HasOne(p => p.Condition)
            .WithMany(p => p!.Symptoms)
            .HasForeignKey(p => p.ConditionId)
            .OnDelete(DeleteBehavior.Cascade);
        // WithMany takes no argument here, so this mapping gives Symptom no inverse collection of
        // these link rows; from the symptom side they are found by querying this set by SymptomId.
        entity.HasOne(p => p.Symptom)
            .WithMany()
            .HasForeignKey(p => p.SymptomId)
            .OnDelete(DeleteBehavior.Cascade); 
        /* Indices */
        entity.HasIndex(p => new { p.ConditionId, p.SymptomId })
            .IsUnique();   
    }
}
