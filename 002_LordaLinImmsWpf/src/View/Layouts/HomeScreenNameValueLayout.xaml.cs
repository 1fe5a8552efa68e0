/*
 * Code-behind for a control that pairs a name with a value. It exposes the two strings, brushes
 * for the value text, the value tile and the background, and a click command with its parameter
 * for the value. The constructor loads the markup and ties the value brush to the "LabelPrimary"
 * resource. All other properties only store what callers set, since none has a change callback.
 */
using System.Windows;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class HomeScreenNameValueLayout
{
    public HomeScreenNameValueLayout()
    {
        InitializeComponent();
        // This is a dynamic reference, so ValueColor follows any replacement of the "LabelPrimary"
        // resource. Because it acts as a local value, it outranks style setters. Setting or
        // binding ValueColor directly removes the reference.
        SetResourceReference(ValueColorProperty, "LabelPrimary");
    }

    public static readonly DependencyProperty NameValueProperty = DependencyProperty.Register(nameof(NameValue),
        typeof(string), typeof(HomeScreenNameValueLayout), new PropertyMetadata(string.Empty));

    public string NameValue
    {
        get => (string)GetValue(NameValueProperty);
        set => SetValue(NameValueProperty, value);
    }

    /// <summary>
    /// Both strings default to empty rather than null, so an unset name or value reads as "".
    /// </summary>
    public static readonly DependencyProperty ValueProperty = 
        DependencyProperty.Register(nameof(Value),
            typeof(string), typeof(HomeScreenNameValueLayout), new PropertyMetadata(string.Empty));

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }
    
    public static readonly DependencyProperty ValueColorProperty = DependencyProperty.Register(
        nameof(ValueColor),
        typeof(SolidColorBrush), typeof(HomeScreenNameValueLayout));

    public SolidColorBrush ValueColor
    {
        get => (SolidColorBrush)GetValue(ValueColorProperty);
        set => SetValue(ValueColorProperty, value);
    }
    
    /// <summary>
    /// The gray default is one brush instance, shared by every control that does not set
    /// ValueTileColor.
    /// </summary>
    public static readonly DependencyProperty ValueTileColorProperty = 
        DependencyProperty.Register(nameof(ValueTileColor), typeof(SolidColorBrush), 
            typeof(HomeScreenNameValueLayout), new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

    public SolidColorBrush ValueTileColor
    {
        get => (SolidColorBrush)GetValue(ValueTileColorProperty);
        set => SetValue(ValueTileColorProperty, value);
    }
    
    /// <summary>
    /// The command and its parameter below have no metadata, so both are null until a caller
    /// supplies them.
    /// </summary>
    public static readonly DependencyProperty ValueClickCommandProperty = DependencyProperty.Register(nameof(ValueClickCommand), 
        typeof(System.Windows.Input.ICommand), typeof(HomeScreenNameValueLayout));

    public System.Windows.Input.ICommand ValueClickCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(ValueClickCommandProperty);
        set => SetValue(ValueClickCommandProperty, value);
    }
    
    public static readonly DependencyProperty ValueClickCommandParameterProperty = DependencyProperty.Register(nameof(ValueClickCommandParameter), 
        typeof(object), typeof(HomeScreenNameValueLayout));

    public object ValueClickCommandParameter
    {
        get => GetValue(ValueClickCommandParameterProperty);
        set => SetValue(ValueClickCommandParameterProperty, value);
    }
    
    /// <summary>
    /// This property has no default and no resource reference, so BackgroundColor is null until a
    /// caller sets it.
    /// </summary>
    public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(nameof(BackgroundColor), 
        typeof(SolidColorBrush), typeof(HomeScreenNameValueLayout));

    public SolidColorBrush BackgroundColor
    {
        get => (SolidColorBrush)GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }
}
