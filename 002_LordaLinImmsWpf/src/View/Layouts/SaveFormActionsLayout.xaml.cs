/*
 * A reusable form footer that exposes cancel, save-and-open and save-and-close commands as
 * bindable properties. The save actions are picked from a list box: each item's selected handler
 * runs its command with Unit.Default. Each selection change then clears the selection, so the same
 * item can be picked again.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class SaveFormActionsLayout
{
    public SaveFormActionsLayout() => InitializeComponent();

    public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register(nameof(CancelCommand), typeof(ICommand), typeof(SaveFormActionsLayout));
    public static readonly DependencyProperty SaveOpenFormCommandProperty = DependencyProperty.Register(nameof(SaveOpenFormCommand), typeof(ICommand), typeof(SaveFormActionsLayout));
    /// <summary>
    /// CancelCommand is only stored in this class. None of its code runs it.
    /// </summary>
    public static readonly DependencyProperty SaveCloseCommandProperty = DependencyProperty.Register(nameof(SaveCloseCommand), typeof(ICommand), typeof(SaveFormActionsLayout));

    public ICommand CancelCommand
    {
        get => (ICommand)GetValue(CancelCommandProperty);
        set => SetValue(CancelCommandProperty, value);
    }
    public ICommand SaveOpenFormCommand
    {
        get => (ICommand)GetValue(SaveOpenFormCommandProperty);
        set => SetValue(SaveOpenFormCommandProperty, value);
    }

    public ICommand SaveCloseCommand
    {
        get => (ICommand)GetValue(SaveCloseCommandProperty);
        set => SetValue(SaveCloseCommandProperty, value);
    }

    /// <summary>
    /// A list item's Selected event fires only when that item becomes selected, so clearing the
    /// selection after each change lets the same save action fire on every click instead of only
    /// the first.
    /// </summary>
    private void OnSaveActionsListSelectionChanged(object sender, SelectionChangedEventArgs e) => SaveActionsListBox.UnselectAll();

    /// <summary>
    /// The null-conditional call makes the item do nothing when no command is bound. Unit.Default
    /// is passed because the command needs no real parameter.
    /// </summary>
    private void OnSaveOpenFormSelected(object sender, RoutedEventArgs e) => SaveOpenFormCommand?.InvokeCommand(Unit.Default);

    private void OnSaveCloseSelected(object sender, RoutedEventArgs e) => SaveCloseCommand?.InvokeCommand(Unit.Default);
}
