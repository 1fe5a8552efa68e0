using LordaLin.Imms.Views;
using ReactiveUI;
using System.Windows;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interface for a WPF window view that is activatable in ReactiveUI and handles its own lifetime.
/// </summary>
public interface IWindowView : IView, IViewFor, IActivatableView, IViewHandle {
    /// <inheritdoc/>
    string Id { get; set; }
    /// <inheritdoc cref="Window.Owner">
    /// <summary>Gets or sets the owner window for this view.</summary>
    /// </inheritdoc>
    Window? Owner { get; set; }
    /// <inheritdoc cref="Window.Show"/>
    void Show();
    /// <inheritdoc cref="Window.ShowDialog"/>
    bool? ShowDialog();
    /// <inheritdoc cref="Window.Close"/>
    void Close();

}
