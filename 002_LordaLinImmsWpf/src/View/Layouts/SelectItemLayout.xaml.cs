/*
 * A selectable list entry that exposes a title, a selected flag and a toggle command as bindable
 * properties for its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class SelectItemLayout : UserControl
{
    public SelectItemLayout() => InitializeComponent();

    /// <summary>
    /// The default is null, so no command runs until a host binds one.
    /// </summary>
    public static readonly DependencyProperty ToggleSelectCommandProperty = DependencyProperty.Register(
            nameof(ToggleSelectCommand),
            typeof(ICommand),
            typeof(SelectItemLayout),
            new PropertyMetadata(default));
    
    public ICommand ToggleSelectCommand
    {
        get => (ICommand)GetValue(ToggleSelectCommandProperty);
        set => SetValue(ToggleSelectCommandProperty, value);
    }

    /// <summary>
    /// Entries start unselected: the registered default is false.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected),
            typeof(bool),
            typeof(SelectItemLayout),
            new PropertyMetadata(false));
    
    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    /// <summary>
    /// Title defaults to null, not an empty string.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(SelectItemLayout),
            new PropertyMetadata(default));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }
}
