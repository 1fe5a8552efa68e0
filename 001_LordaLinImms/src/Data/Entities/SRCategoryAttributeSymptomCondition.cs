/*
 * Maps a condition row that belongs to a category attribute and gathers the symptoms linked to it,
 * for Entity Framework Core. Each navigation and value property writes through the base
 * SetProperty with its private backing field, while the foreign key id is a plain auto-property.
 * Configure runs the inherited generic Configure first, then stores Criteria in its string form
 * and ties the condition to its attribute with cascading delete. The Symptoms collection is filled
 * from link rows whose Condition navigation points back to this row.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRCategoryAttributeSymptomCondition : EntityWithId, IEntityTypeConfiguration<SRCategoryAttributeSymptomCondition>
{
    private SRCategoryAttribute? _association;
    private EavConditionCriteria? _criteria;
    private bool _includeDescendants;
    private ICollection<SRCategoryAttributeSymptomConditionSymptom>? _symptoms;

    /// <summary>
    /// IMMS_SR_category_attribute
    /// </summary>
    public long? AssociationId { get; set; }
    /// <summary>
    /// IMMS_SR_category_attribute
    /// </summary>
    public SRCategoryAttribute? Association
    {
        get { return _association; }
        set { SetProperty(ref _association, value); }
    }
    /// <summary>
    /// Saved through HasConversion to string, so the column holds the value's string form rather
    /// than a number.
    /// </summary>
    public EavConditionCriteria? Criteria
    {
        get { return _criteria; }
        set { SetProperty(ref _criteria, value); }
    }
    public bool IncludeDescendants
    {
        get { return _includeDescendants; }
        set { SetProperty(ref _includeDescendants, value); }
    }
    [InverseProperty("Condition")]
    public ICollection<SRCategoryAttributeSymptomConditionSymptom>? Symptoms
    {
        get { return _symptoms; }
        set { SetProperty(ref _symptoms, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRCategoryAttributeSymptomCondition"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRCategoryAttributeSymptomCondition> entity)
    {
        Configure<SRCategoryAttributeSymptomCondition>(entity);

        // Base:
        /* Properties */
        entity.Property(p => p.Criteria)
            .HasConversion<string>(); 
        /* Relations */
        entity.HasOne(p => p.Association)
            .WithMany()
            .HasForeignKey(p => p.AssociationId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
