/*
 * Exposes a command that hides the sidebar and whether its button is visible.
 */
using System.Reactive;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public interface IFullScreenDetailsViewModel
{
    ReactiveCommand<Unit, Unit> HideSidebarCommand { get; }
    bool IsHideButtonVisible { get; }
}
