using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class SRCategoryExtensions
{
    /// <summary>
    /// Returns default field-behaviors map for specified SR category
    /// </summary>
    /// <param name="category">The SR category</param>
    /// <returns>Default field-behavior map</returns>
    public static Dictionary<SRField, FieldBehavior> DefaultFieldBehaviorsMap(this SRCategory category)
    {
        // A null category, or one with no defaults, gives an empty map and does not throw.
        if (category?.DefaultBehaviors == null)
            return new Dictionary<SRField, FieldBehavior>();

        // Entries without a field are skipped, and a missing behaviour becomes the enum default.
        // If two entries name the same field, ToDictionary throws ArgumentException.
        return category.DefaultBehaviors
            .Where(it => it.Field != null)
            .ToDictionary(it => it.Field!.Value, it => it.Behavior ?? default);
    }
}
