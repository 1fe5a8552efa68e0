/*
 * Declares a decimal form row as dependency properties: a label, a nullable decimal value, a
 * display format string and a click command, with no logic beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// <summary>
/// Interaction logic for FormDecimalEntryLayout.xaml
/// </summary>
public partial class FormDecimalEntryLayout : UserControl
{
    public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register(nameof(EntryName), typeof(string), typeof(FormDecimalEntryLayout), new PropertyMetadata(string.Empty));
    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }


    /// <summary>
    /// Null is the explicit default, so the row starts with no number.
    /// </summary>
    public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register(nameof(EntryValue), typeof(decimal?), typeof(FormDecimalEntryLayout), new PropertyMetadata(null));
    public decimal? EntryValue
    {
        get => (decimal?)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }


    /// <summary>
    /// The default "n2" is the .NET standard numeric format with two decimal places and group
    /// separators. For example, 1234.5 formats as 1,234.50 under en-US.
    /// </summary>
    public static readonly DependencyProperty EntryFormatProperty = DependencyProperty.Register(nameof(EntryFormat), typeof(string), typeof(FormDecimalEntryLayout), new PropertyMetadata("n2"));
    public string EntryFormat
    {
        get => (string)GetValue(EntryFormatProperty);
        set => SetValue(EntryFormatProperty, value);
    }


    /// <summary>
    /// No default is registered, so this is null until a caller sets or binds a command.
    /// </summary>
    public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register(nameof(ClickCommand), typeof(ICommand), typeof(FormDecimalEntryLayout));
    public ICommand ClickCommand
    {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }

    public FormDecimalEntryLayout()
    {
        InitializeComponent();
    }
}
