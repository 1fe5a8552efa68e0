/*
 * Wraps an auto-suggest input as a reusable form row whose code-behind only registers dependency
 * properties for callers to set or bind. String properties default to an empty string, the
 * watermark and both commands default to null, and the clear button defaults to OnHover. None of
 * the registrations carry two-way metadata, so a binding that targets one of them is one-way
 * unless the caller asks for TwoWay.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.AutoSuggestBox;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// <summary>
/// Interaction logic for FormAutoCompleteBoxLayout.xaml
/// </summary>
public partial class FormAutoCompleteBoxLayout : UserControl
{
    /// <summary>
    /// Registered with plain PropertyMetadata, and WPF reads and writes the value through
    /// GetValue/SetValue directly, so the CLR wrapper below must stay a bare pass-through because
    /// bindings bypass it.
    /// </summary>
    public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register(nameof(EntryName), typeof(string), typeof(FormAutoCompleteBoxLayout), new PropertyMetadata(string.Empty));
    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }

    /// <summary>
    /// The default binding mode is OneWay here, so a caller that wants typed text pushed back to
    /// its view model has to bind with Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(FormAutoCompleteBoxLayout), new PropertyMetadata(string.Empty));
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register(nameof(DisplayMemberPath), typeof(string), typeof(FormAutoCompleteBoxLayout), new PropertyMetadata(string.Empty));
    public string DisplayMemberPath
    {
        get => (string)GetValue(DisplayMemberPathProperty);
        set => SetValue(DisplayMemberPathProperty, value);
    }

    public static readonly DependencyProperty TextMemberPathProperty = DependencyProperty.Register(nameof(TextMemberPath), typeof(string), typeof(FormAutoCompleteBoxLayout), new PropertyMetadata(string.Empty));
    public string TextMemberPath
    {
        get => (string)GetValue(TextMemberPathProperty);
        set => SetValue(TextMemberPathProperty, value);
    }

    /// <summary>
    /// No metadata is given, so the default is null, and any object, not only a string, can be
    /// supplied as the watermark.
    /// </summary>
    public static readonly DependencyProperty WatermarkContentProperty = DependencyProperty.Register(nameof(WatermarkContent), typeof(object), typeof(FormAutoCompleteBoxLayout));
    public object WatermarkContent
    {
        get => GetValue(WatermarkContentProperty);
        set => SetValue(WatermarkContentProperty, value);
    }


    /// <summary>
    /// A value-type property whose metadata default, OnHover, applies to every instance until a
    /// caller sets another member.
    /// </summary>
    public static readonly DependencyProperty ClearButtonVisibilityProperty = DependencyProperty.Register(nameof(ClearButtonVisibility), typeof(ClearButtonVisibility), typeof(FormAutoCompleteBoxLayout), new PropertyMetadata(ClearButtonVisibility.OnHover));
    public ClearButtonVisibility ClearButtonVisibility
    {
        get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty);
        set => SetValue(ClearButtonVisibilityProperty, value);
    }

    /// <summary>
    /// Both commands are registered without metadata, so each one is null until it is set or bound.
    /// </summary>
    public static readonly DependencyProperty ClearCommandProperty = DependencyProperty.Register(nameof(ClearCommand), typeof(ICommand), typeof(FormAutoCompleteBoxLayout));
    public ICommand ClearCommand
    {
        get => (ICommand)GetValue(ClearCommandProperty);
        set => SetValue(ClearCommandProperty, value);
    }
    
    public static readonly DependencyProperty QueryCommandProperty = DependencyProperty.Register(nameof(QueryCommand), typeof(ICommand), typeof(FormAutoCompleteBoxLayout));
    public ICommand QueryCommand
    {
        get => (ICommand)GetValue(QueryCommandProperty);
        set => SetValue(QueryCommandProperty, value);
    }


    /// <summary>
    /// Loading the markup partial is the only setup, so all behaviour comes from the properties
    /// above.
    /// </summary>
    public FormAutoCompleteBoxLayout()
    {
        InitializeComponent();
    }
}
