using LordaLin.Imms.Views;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interface for a WPF user-control view that is activatable in ReactiveUI; the presenter puts it into a content host.
/// </summary>
public interface IUserControlView : IView, IViewFor, IActivatableView, IViewHandle {
}
