/*
 * Helpers that go with the mapper. Any sequence can be mapped lazily, element by element, through
 * IMapper. A sequence becomes an ObservableHashSet, and an existing set is handed back when it
 * already fits. Append and Unwind manage the chain of MappingContext frames: Append pushes a frame
 * whose parent is the current one, and Unwind walks from the innermost frame out to the root.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data;

public static class MapperExtensions
{

    /// <summary>
    /// Both Map overloads are iterators, so the mapper null check throws only when enumeration
    /// starts, not at the call. A null input yields an empty sequence. Each element here is mapped
    /// by its runtime type.
    /// </summary>
    public static IEnumerable<TOutput> Map<TOutput>(this System.Collections.IEnumerable input, IMapper mapper)
    {
        if (mapper == null)
            throw new ArgumentNullException("mapper");
        if (input == null)
            yield break;
        foreach (var it in input)
            yield return mapper.Map<TOutput>(it);
    }

    /// <summary>
    /// Each element is mapped with the static TInput as its input type, not its runtime type.
    /// </summary>
    public static IEnumerable<TOutput> Map<TInput, TOutput>(this IEnumerable<TInput> input, IMapper mapper)
    {
        if (mapper == null)
            throw new ArgumentNullException("mapper");
        if (input == null)
            yield break;
        foreach (var it in input)
            yield return mapper.Map<TInput, TOutput>(it);
    }

    public static ObservableHashSet<T> ToObservableHashSet<T>(this IEnumerable<T> source)
    {
        return source switch
        {
            null => throw new ArgumentNullException(nameof(source)),
            ObservableHashSet<T> observableHashSet => observableHashSet,
            _ => new ObservableHashSet<T>(source)
        };
    }

    public static ObservableHashSet<T> ToObservableHashSet<T>(
        this IEnumerable<T> source,
        IEqualityComparer<T> equalityComparer)
    {
        // The existing set is reused only when its comparer is the same instance. An equal but
        // distinct comparer still produces a copy.
        return source switch
        {
            null => throw new ArgumentNullException(nameof(source)),
            ObservableHashSet<T> observableHashSet when ReferenceEquals(observableHashSet.Comparer, equalityComparer) =>
                observableHashSet,
            _ => new ObservableHashSet<T>(source, equalityComparer)
        };
    }

    /// <summary>
    /// The given frame is not changed, so popping is just going back to Parent.
    /// </summary>
    public static MappingContext Append(this MappingContext context, TypePair types, TypePair resolvedTypes,
        object input, object output)
    {
        return new MappingContext(types, resolvedTypes, input, output, context);
    }

    /// <summary>
    /// Yields the given frame first, then each parent up to the root. A null context yields
    /// nothing.
    /// </summary>
    public static IEnumerable<MappingContext> Unwind(this MappingContext context)
    {
        var it = context;
        while (it != null)
        {
            yield return it;
            it = it.Parent;
        }
    }
}
