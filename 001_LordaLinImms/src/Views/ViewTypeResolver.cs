/*
 * Maps a view model type to a concrete view type that implements IView for that view model. The
 * candidate set is fixed at construction, from the given types or by scanning every loaded
 * non-dynamic assembly, and keeps only types assignable to IView.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Views;

public sealed class ViewTypeResolver : IViewTypeResolver
{
    private readonly IImmutableSet<Type> viewTypes;

    public ViewTypeResolver() : this(GetViewTypes())
    {
    }

    public ViewTypeResolver(IEnumerable<Type> viewTypes)
    {
        // A null sequence gives an empty set, so every lookup then returns null; duplicate types
        // collapse.
        this.viewTypes = viewTypes?.Where(it => typeof(IView).IsAssignableFrom(it))
                                  .ToImmutableHashSet() ??
                         ImmutableHashSet<Type>.Empty;
    }

    [RequiresUnreferencedCode("Uses reflection to discover view types at runtime")]
    [return: DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
    public Type? ResolveViewType([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type viewModelType,
        Predicate<Type>? predicate = null)
    {
        if (viewModelType == null)
        {
            throw new ArgumentNullException(nameof(viewModelType));
        }

        if (!typeof(IViewModel).IsAssignableFrom(viewModelType))
        {
            throw new ArgumentException(nameof(viewModelType));
        }

        // Closes IView<> over the view model type, e.g. IView<AccModelViewModel>, which candidate
        // views must implement.
        var interfaceType = typeof(IView<>).MakeGenericType(viewModelType);
        // Hash set order, not input order, decides which view is returned when several match.
        foreach (var viewType in viewTypes)
        {
            if (interfaceType.IsAssignableFrom(viewType))
            {
                // A null predicate accepts the first matching view.
                if (predicate?.Invoke(viewType) ?? true)
                {
                    return viewType;
                }
            }
        }

        return null;
    }

    private static IEnumerable<Type> GetViewTypes()
    {
        return AppDomain.CurrentDomain.GetAssemblies()
                        .Where(it => !it.IsDynamic && !it.ReflectionOnly)
                        .SelectMany(it => it.GetTypes())
                        .Where(it => it.IsClass && !it.IsAbstract)
                        .Where(it => typeof(IView).IsAssignableFrom(it));
    }
}
