/*
 * Declares a form row with a name, a value string and a click command as dependency properties,
 * and holds no logic of its own, so any reaction to a click comes from the command a caller binds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// <summary>
/// Interaction logic for FormClickableEntryLayout.xaml
/// </summary>
public partial class FormClickableEntryLayout : UserControl
{
    public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register(nameof(EntryName), typeof(string), typeof(FormClickableEntryLayout), new PropertyMetadata(string.Empty));
    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }


    /// <summary>
    /// Defaults to an empty string rather than null. With no two-way metadata, a binding that
    /// targets it is one-way unless TwoWay is requested.
    /// </summary>
    public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register(nameof(EntryValue), typeof(string), typeof(FormClickableEntryLayout), new PropertyMetadata(string.Empty));
    public string EntryValue
    {
        get => (string)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }


    /// <summary>
    /// No default is registered, so the command is null until it is set.
    /// </summary>
    public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register(nameof(ClickCommand), typeof(ICommand), typeof(FormClickableEntryLayout));
    public ICommand ClickCommand
    {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }


    public FormClickableEntryLayout()
    {
        InitializeComponent();
    }
}
