/*
 * Decides how each service-request field behaves (optional, required, read-only or hidden) and
 * answers per-field queries. The constructor sets only Enabled. It does so when a category with
 * default behaviors and a current-state map are given, and the category is Problem or the override
 * flag is passed. MergedBehaviors starts empty and derived classes fill it through its protected
 * setter, with GetMergedBehavior combining the category, current-state and target-state behaviors.
 * IsRequired, IsReadOnly and IsHidden read MergedBehaviors and treat a missing field as Optional.
 */
using JetBrains.Annotations;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public abstract class SRFieldBehaviorModel
{
    /// <summary>
    /// Starts empty, so every field reads as Optional until a derived class assigns a map.
    /// </summary>
    public IDictionary<SRField, FieldBehavior> MergedBehaviors { get; protected set; } = new Dictionary<SRField, FieldBehavior>();

    public bool Enabled { get; }

    protected SRFieldBehaviorModel()
    {
        // Required for testing and for when the fields are always optional.
    }

    /// <summary>
    /// Each early return leaves Enabled false. The constructor checks currentStateBehaviors for
    /// null but does not otherwise read it.
    /// </summary>
    protected SRFieldBehaviorModel(
        SRCategory category,
        IDictionary<SRField, FieldBehavior> currentStateBehaviors,
        bool enableCategoryStateBehaviorsForNonProblemCategories = false)
    {
        if (category == null || currentStateBehaviors == null)
        {
            return;
        }

        // We only allow SR and other categories´ defined behaviors for the Problem category by default (unless override flag was passed on).
        if (category.Type != MaintenanceCategoryType.Problem && !enableCategoryStateBehaviorsForNonProblemCategories)
        {
            return;
        }

        if (category.DefaultBehaviors == null)
        {
            // No category behaviors exist.
            return;
        }

        Enabled = true;
    }

    /// <summary>
    /// Instance form of <see cref="SRFieldBehaviorUtils.IsVisibleBehavior"/>: visible unless the merged behavior hides the field.
    /// </summary>
    public bool IsVisibleBehavior(SRField field) => SRFieldBehaviorUtils.IsVisibleBehavior(this, field);

    public bool IsRequired(SRField field)
        => MergedBehaviors.GetOrDefault(field, FieldBehavior.Optional) == FieldBehavior.Required;

    public bool IsReadOnly(SRField field)
        => MergedBehaviors.GetOrDefault(field, FieldBehavior.Optional) == FieldBehavior.ReadOnly;

    public bool IsHidden(SRField field)
        => MergedBehaviors.GetOrDefault(field, FieldBehavior.Optional) == FieldBehavior.Hidden;

    /// <summary>
    /// A non-Optional category behavior always wins. Otherwise a current behavior with no target is
    /// used as is, and a missing target with no current behavior throws. When the target is Hidden
    /// or ReadOnly, the result depends on the current behavior and valueExists. Example: category
    /// Optional, current Required, target Hidden and no value gives Required, so an unfilled
    /// required field stays visible; with a value it gives Hidden.
    /// </summary>
    protected static FieldBehavior GetMergedBehavior(
        FieldBehavior categoryBehavior,
        FieldBehavior? currentStateBehavior,
        FieldBehavior? targetStateBehavior = null,
        bool valueExists = false)
    {
        if (categoryBehavior != FieldBehavior.Optional)
        {
            return categoryBehavior;
        }

        if (currentStateBehavior != null && targetStateBehavior == null)
        {
            return currentStateBehavior.Value;
        }

        return (targetStateBehavior ?? throw new InvalidOperationException("currentStateBehavior and targetStateBehavior cannot both be null."))
            switch
            {
                FieldBehavior.Optional or FieldBehavior.Required => targetStateBehavior.Value,
                FieldBehavior.Hidden => (currentStateBehavior ?? FieldBehavior.Hidden) switch
                {
                    FieldBehavior.Optional => currentStateBehavior.Value,
                    FieldBehavior.Required => valueExists ? FieldBehavior.Hidden : FieldBehavior.Required,
                    FieldBehavior.ReadOnly or FieldBehavior.Hidden => targetStateBehavior.Value,
                    _ => throw new ArgumentOutOfRangeException(nameof(currentStateBehavior))
                },
                FieldBehavior.ReadOnly => currentStateBehavior switch
                {
                    null => valueExists ? FieldBehavior.ReadOnly : FieldBehavior.Hidden,
                    FieldBehavior.Optional or FieldBehavior.Required or FieldBehavior.Hidden => currentStateBehavior.Value,
                    FieldBehavior.ReadOnly => valueExists ? FieldBehavior.ReadOnly : FieldBehavior.Hidden,
                    _ => throw new ArgumentOutOfRangeException(nameof(currentStateBehavior))
                },
                _ => throw new ArgumentOutOfRangeException(nameof(targetStateBehavior)),
            };
    }
}
