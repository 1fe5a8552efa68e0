/*
 * Wraps a single scan-barcode button and exposes its command, command parameter and click event as
 * the control's own members.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class ScanBarcodeButtonLayout : UserControl
{
    public ScanBarcodeButtonLayout()
    {
        InitializeComponent();
        // Binding the inner button to the control itself, rather than to the inherited data
        // context, makes its bindings resolve against ScanBarcodeCommand and
        // ScanBarcodeCommandParameter.
        ScanBarcodeButton.DataContext = this;
    }

    /// <summary>
    /// The property is registered under the name ScanBarcodeCommandParameter, so markup must use
    /// that name and not the field's name.
    /// </summary>
    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(nameof(ScanBarcodeCommandParameter), typeof(object), typeof(ScanBarcodeButtonLayout));
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(ScanBarcodeCommand), typeof(ICommand), typeof(ScanBarcodeButtonLayout));

    /// <summary>
    /// Handlers attach directly to the inner button, so the sender they receive is that button, not
    /// this control.
    /// </summary>
    public event System.Windows.RoutedEventHandler Click
    {
        add => ScanBarcodeButton.Click += value;
        remove => ScanBarcodeButton.Click -= value;
    }

    public object ScanBarcodeCommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public ICommand ScanBarcodeCommand
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }
}
