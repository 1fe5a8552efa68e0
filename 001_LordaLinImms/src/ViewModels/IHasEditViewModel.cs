/*
 * Exposes an edit command and whether its menu item is displayed.
 */
using System.Reactive;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public interface IHasEditViewModel
{
    bool ShouldDisplayEditMenuItem { get; }
    ReactiveCommand<Unit, Unit> EditCommand { get; }
}
