/*
 * Chooses the behavior a field takes when moving from a source behavior to a target behavior. An
 * Optional or Required target wins outright. A ReadOnly or Hidden target keeps most source
 * behaviors but turns a ReadOnly source into Hidden. Values outside the four handled cases throw
 * ArgumentOutOfRangeException.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Client.Utilities;

public static class EavStateBasedBehaviorResolver
{
    [SuppressMessage("Style", "IDE0066:Convert switch statement to expression")]
    public static FieldBehavior Resolve(FieldBehavior source, FieldBehavior target, bool customFieldHasValues)
    {
        switch (target)
        {
            case FieldBehavior.Optional:
                return FieldBehavior.Optional;
            case FieldBehavior.Required:
                return FieldBehavior.Required;
            // A Required source with a ReadOnly target stays Required, unlike the Hidden target
            // below.
            case FieldBehavior.ReadOnly:
                switch (source)
                {
                    case FieldBehavior.ReadOnly:
                        return FieldBehavior.Hidden;
                    case FieldBehavior.Optional:
                    case FieldBehavior.Required:
                    case FieldBehavior.Hidden:
                        return source;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(source));
                }
            case FieldBehavior.Hidden:
                switch (source)
                {
                    case FieldBehavior.ReadOnly:
                        return FieldBehavior.Hidden;
                    case FieldBehavior.Required:
                        // customFieldHasValues matters only here: Resolve(Required, Hidden, true)
                        // gives ReadOnly, and Resolve(Required, Hidden, false) gives Optional.
                        return customFieldHasValues ? FieldBehavior.ReadOnly : FieldBehavior.Optional;
                    case FieldBehavior.Optional:
                    case FieldBehavior.Hidden:
                        return source;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(source));
                }
            default:
                throw new ArgumentOutOfRangeException(nameof(target));
        }
    }
}
