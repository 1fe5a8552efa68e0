using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#nullable enable

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class AddButtonLayout : UserControl
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(AddCommand), typeof(ICommand), typeof(AddButtonLayout));

    public ICommand? AddCommand
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    /// <summary>
    /// The event is forwarded to the inner button, so handlers attach to the RadButton itself
    /// rather than to this control.
    /// </summary>
    public event RoutedEventHandler? Click
    {
        add => Button.Click += value;
        remove => Button.Click -= value;
    }

    public AddButtonLayout()
    {
        InitializeComponent();

        // NOTE: setting this is the only way I was able to get `AddCommand` to work since the `DataContext` for `AddCommand` was on the parent control
        Button.DataContext = this;
    }

    /// <summary>
    /// The label and icon are set from code, not bound, so later calls replace earlier values
    /// directly.
    /// </summary>
    public void SetLabelText(string? label)
    {
        Label.Content = label;
    }

    public void SetIconGeometry(Geometry? geometry)
    {
        Icon.IconGeometry = geometry;
    }
}
