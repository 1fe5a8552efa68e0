/*
 * Exposes the view model's immutable stack of back-stack entries.
 */
using System.Collections.Immutable;

namespace LordaLin.Imms.ViewModels;

public interface IHasViewModelBackStack
{
    IImmutableStack<ViewModelBackStackEntry> BackStack { get; }
}
