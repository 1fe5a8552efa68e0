/*
 * A selectable name and value entry with bindable name, value, selected flag, click command and a
 * copy-allowed flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class SelectItemValueLayout : UserControl
{
    /// <summary>
    /// The name and the value both default to an empty string rather than null, so text bound to
    /// them shows blank until set.
    /// </summary>
    public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register(nameof(EntryName), typeof(string), typeof(SelectItemValueLayout), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register(nameof(EntryValue), typeof(string), typeof(SelectItemValueLayout), new PropertyMetadata(string.Empty));
    /// <summary>
    /// Unlike SelectItemLayout, this entry starts selected: the registered default is true.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(SelectItemValueLayout), new UIPropertyMetadata(true));
    /// <summary>
    /// ClickCommand has no registered default, so it stays null until bound.
    /// </summary>
    public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register(nameof(ClickCommand), typeof(ICommand), typeof(SelectItemValueLayout));
    /// <summary>
    /// Copying is allowed by default. A host must set CanCopyValue to false to turn it off.
    /// </summary>
    public static readonly DependencyProperty CanCopyValueProperty = DependencyProperty.Register(nameof(CanCopyValue), typeof(bool), typeof(SelectItemValueLayout), new UIPropertyMetadata(true));

    public SelectItemValueLayout() => InitializeComponent();

    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }

    public string EntryValue
    {
        get => (string)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public ICommand ClickCommand
    {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }

    public bool CanCopyValue
    {
        get => (bool)GetValue(CanCopyValueProperty);
        set => SetValue(CanCopyValueProperty, value);
    }
}
