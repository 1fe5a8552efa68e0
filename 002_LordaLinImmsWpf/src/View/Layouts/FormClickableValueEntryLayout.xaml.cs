/*
 * Extends the clickable form row with an optional delete action and a Click event. Name, value,
 * click command, delete command and delete-button visibility are dependency properties, and Click
 * forwards handler subscriptions to the inner EntryValueButton. A caller can therefore react to a
 * click either through ClickCommand or through ordinary event handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// <summary>
/// Interaction logic for FormClickableValueEntryLayout.xaml
/// </summary>
public partial class FormClickableValueEntryLayout : UserControl
{
    /// <summary>
    /// Handlers are attached to EntryValueButton itself, so the sender they receive is that button,
    /// not this control. The button exists only after InitializeComponent, which the constructor
    /// runs first.
    /// </summary>
    public event RoutedEventHandler Click
    {
        add { EntryValueButton.Click += value; }
        remove { EntryValueButton.Click -= value; }
    }

    public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register(nameof(EntryName), typeof(string), typeof(FormClickableValueEntryLayout), new PropertyMetadata(string.Empty));
    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }


    public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register(nameof(EntryValue), typeof(string), typeof(FormClickableValueEntryLayout), new PropertyMetadata(string.Empty));
    public string EntryValue
    {
        get => (string)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }


    public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register(nameof(ClickCommand), typeof(ICommand), typeof(FormClickableValueEntryLayout));
    public ICommand ClickCommand
    {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }


    /// <summary>
    /// Collapsed by default, so an element bound to it is hidden and takes no layout space until a
    /// caller sets Visible.
    /// </summary>
    public static readonly DependencyProperty DeleteButtonVisibilityProperty = DependencyProperty.Register(nameof(DeleteButtonVisibility), typeof(Visibility), typeof(FormClickableValueEntryLayout), new PropertyMetadata(Visibility.Collapsed));
    public Visibility DeleteButtonVisibility
    {
        get => (Visibility)GetValue(DeleteButtonVisibilityProperty);
        set => SetValue(DeleteButtonVisibilityProperty, value);
    }


    public static readonly DependencyProperty DeleteCommandProperty = DependencyProperty.Register(nameof(DeleteCommand), typeof(ICommand), typeof(FormClickableValueEntryLayout));
    public ICommand DeleteCommand
    {
        get => (ICommand)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }

    public FormClickableValueEntryLayout()
    {
        InitializeComponent();
    }
}
