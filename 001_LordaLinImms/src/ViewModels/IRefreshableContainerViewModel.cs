/*
 * Exposes an entity refresh command and whether its menu item is displayed.
 */
using System.Reactive;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public interface IRefreshableContainerViewModel
{
    ReactiveCommand<Unit, Unit> RefreshEntityCommand { get; }
    bool ShouldDisplayRefreshEntityMenuItem { get; }
}
