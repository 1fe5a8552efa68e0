/*
 * Assigns an SR attribute to a category, and optionally to a contract, as an EAV association. It
 * carries choice conditions, per-state behaviors and an optional symptom condition. Configure maps
 * these relations, all cascading except the symptom link, which is cleared on delete.
 * ToCustomFieldTypeAttributeModel extends the base model with the conditions and the symptom
 * condition id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRCategoryAttribute : EavAssociation<SRAttribute>, IHasContract, IEntityTypeConfiguration<SRCategoryAttribute>
{
    SRCategory? categoryValue;
    ICollection<SRCategoryAttributeCondition>? choiceConditionsValue;
    Contract? contractValue;
    ICollection<SRCategoryAttributeStateBehavior>? stateBehaviorsValue;
    SRCategoryAttributeSymptomCondition? symptomConditionValue;

    public long? CategoryId { get; set; }

    [BackingField(nameof(categoryValue))]
    public SRCategory? Category { get => categoryValue;
        set => SetProperty(ref categoryValue, value); }

    [InverseProperty("Association")]
    [BackingField(nameof(choiceConditionsValue))]
    public ICollection<SRCategoryAttributeCondition>? ChoiceConditions { get => choiceConditionsValue;
        set => SetProperty(ref choiceConditionsValue, value); }

    public long? ContractId { get; set; }

    [BackingField(nameof(contractValue))]
    public Contract? Contract { get => contractValue;
        set => SetProperty(ref contractValue, value); }

    [InverseProperty("Association")]
    [BackingField(nameof(stateBehaviorsValue))]
    public ICollection<SRCategoryAttributeStateBehavior>? StateBehaviors { get => stateBehaviorsValue;
        set => SetProperty(ref stateBehaviorsValue, value); }

    public long? SymptomConditionId { get; set; }

    [BackingField(nameof(symptomConditionValue))]
    public SRCategoryAttributeSymptomCondition? SymptomCondition { get => symptomConditionValue;
        set => SetProperty(ref symptomConditionValue, value); }

    public void Configure(EntityTypeBuilder<SRCategoryAttribute> entity)
    {
        Configure<SRCategoryAttribute>(entity);

        // Attribute comes from the EAV base and is mapped with no inverse collection, so deleting
        // an attribute removes its category links.
        entity.HasOne(p => p.Attribute)
            .WithMany()
            .HasForeignKey(p => p.AttributeId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.Category)
            .WithMany()
            .HasForeignKey(p => p.CategoryId)
            .OnDelete(DeleteBehavior.Cascade);

        // The cast lets the base Association navigation act as the inverse.
        // SRCategoryAttributeCondition maps the same relationship from its side, so both mappings
        // must name the same key and delete behavior.
        entity.HasMany(p => p.ChoiceConditions)
            .WithOne(p => (SRCategoryAttribute)p.Association)
            .HasForeignKey(p => p.AssociationId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.Contract)
            .WithMany()
            .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);

        // SetNull means deleting a symptom condition clears SymptomConditionId and keeps this link
        // row.
        entity.HasOne(p => p.SymptomCondition)
            .WithMany()
            .HasForeignKey(p => p.SymptomConditionId)
            .OnDelete(DeleteBehavior.SetNull);

        // At most one row per category, contract and attribute combination.
        entity.HasIndex(p => new
            {
                p.CategoryId,
                p.ContractId,
                p.AttributeId,
            })
            .IsUnique();
    }

    /// <summary>
    /// Builds on the base model and adds data only this association holds.
    /// </summary>
    public override CustomFieldTypeAttributeModel ToCustomFieldTypeAttributeModel(WorkFormSection? section = null,
        bool isEditable = true)
    {
        var model = base.ToCustomFieldTypeAttributeModel(section, isEditable);

        // Count > 0 is false when the collection is null or empty, so unloaded conditions leave
        // the base model's ChoiceConditions unchanged.
        if (ChoiceConditions?.Count > 0)
            model.ChoiceConditions = ChoiceConditions
            .Select(it => it.ToCustomFieldChoiceConditionModel())
            .ToArray();

        // Always copied, so the model carries null when no symptom condition is linked.
        model.IssueTypeConditionId = SymptomConditionId;

        return model;
    }
}
