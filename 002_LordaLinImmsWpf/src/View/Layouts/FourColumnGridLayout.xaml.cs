/*
 * Code-behind for a four-column row control. Each column holds a text value, a value brush, and a
 * click command with its parameter; columns two to four also hold a tile brush, and column one has
 * none. Row-wide properties add header and expansion flags and a background brush. The constructor
 * loads the markup, then points all four value brushes at the "LabelPrimary" resource, so rows
 * follow that resource until a caller sets a brush. No property has a change callback, so a set
 * only stores the value and notifies bindings as usual.
 */
using System.Windows;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class FourColumnGridLayout
{
    public FourColumnGridLayout()
    {
        InitializeComponent();
        // These calls set dynamic resource references, not copies: if the "LabelPrimary" resource
        // is replaced in the dictionaries, each brush picks up the new one. The reference acts as
        // a local value, so a style setter for these brushes does not override it. A later direct
        // set or binding on a column's brush removes the reference for that column only. The
        // static DependencyProperty fields used here are initialized before any instance
        // constructor runs, so the order is sound.
        SetResourceReference(FirstColumnValueColorProperty, "LabelPrimary");
        SetResourceReference(SecondColumnValueColorProperty, "LabelPrimary");
        SetResourceReference(ThirdColumnValueColorProperty, "LabelPrimary");
        SetResourceReference(FourthColumnValueColorProperty, "LabelPrimary");
    }
    
    /// <summary>
    /// IsHeader, IsExpandable and IsExpanded all default to false, so a row that sets none of them
    /// is neither a header nor expandable. This class does not tie the three together. For example,
    /// IsExpanded can be true while IsExpandable is false, and nothing here objects.
    /// </summary>
    public static readonly DependencyProperty IsHeaderProperty = DependencyProperty.Register(nameof(IsHeader), 
        typeof(bool), typeof(FourColumnGridLayout), new PropertyMetadata(false));

    public bool IsHeader
    {
        get => (bool)GetValue(IsHeaderProperty);
        set => SetValue(IsHeaderProperty, value);
    }
    
    public static readonly DependencyProperty IsExpandableProperty = DependencyProperty.Register(nameof(IsExpandable), 
        typeof(bool), typeof(FourColumnGridLayout), new PropertyMetadata(false));

    public bool IsExpandable
    {
        get => (bool)GetValue(IsExpandableProperty);
        set => SetValue(IsExpandableProperty, value);
    }
    
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(nameof(IsExpanded), 
        typeof(bool), typeof(FourColumnGridLayout), new PropertyMetadata(false));

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }
    
    /// <summary>
    /// Text values default to an empty string rather than null. The same holds for the second,
    /// third and fourth columns.
    /// </summary>
    public static readonly DependencyProperty FirstColumnValueProperty = DependencyProperty.Register(nameof(FirstColumnValue), 
        typeof(string), typeof(FourColumnGridLayout), new PropertyMetadata(string.Empty));

    public string FirstColumnValue
    {
        get => (string)GetValue(FirstColumnValueProperty);
        set => SetValue(FirstColumnValueProperty, value);
    }

    /// <summary>
    /// Commands and their parameters have no metadata, so each is null until set. This class never
    /// invokes a command, so a null command here is only an unset property.
    /// </summary>
    public static readonly DependencyProperty FirstColumnClickCommandProperty = DependencyProperty.Register(nameof(FirstColumnClickCommand), 
        typeof(System.Windows.Input.ICommand), typeof(FourColumnGridLayout));

    public System.Windows.Input.ICommand FirstColumnClickCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(FirstColumnClickCommandProperty);
        set => SetValue(FirstColumnClickCommandProperty, value);
    }
    
    public static readonly DependencyProperty FirstColumnClickCommandParameterProperty = DependencyProperty.Register(nameof(FirstColumnClickCommandParameter), 
        typeof(object), typeof(FourColumnGridLayout));

    public object FirstColumnClickCommandParameter
    {
        get => GetValue(FirstColumnClickCommandParameterProperty);
        set => SetValue(FirstColumnClickCommandParameterProperty, value);
    }

    /// <summary>
    /// This property has no metadata. In a constructed control the null default is replaced by the
    /// "LabelPrimary" reference that the constructor installs. The second, third and fourth value
    /// brushes work the same way.
    /// </summary>
    public static readonly DependencyProperty FirstColumnValueColorProperty = 
        DependencyProperty.Register(nameof(FirstColumnValueColor), 
            typeof(SolidColorBrush), typeof(FourColumnGridLayout));

    public SolidColorBrush FirstColumnValueColor
    {
        get => (SolidColorBrush)GetValue(FirstColumnValueColorProperty);
        set => SetValue(FirstColumnValueColorProperty, value);
    }

    public static readonly DependencyProperty SecondColumnValueProperty = DependencyProperty.Register(nameof(SecondColumnValue), 
        typeof(string), typeof(FourColumnGridLayout), new PropertyMetadata(string.Empty));

    public string SecondColumnValue
    {
        get => (string)GetValue(SecondColumnValueProperty);
        set => SetValue(SecondColumnValueProperty, value);
    }

    public static readonly DependencyProperty SecondColumnValueColorProperty =
        DependencyProperty.Register(nameof(SecondColumnValueColor),
            typeof(SolidColorBrush), typeof(FourColumnGridLayout));

    public SolidColorBrush SecondColumnValueColor
    {
        get => (SolidColorBrush)GetValue(SecondColumnValueColorProperty);
        set => SetValue(SecondColumnValueColorProperty, value);
    }
    
    /// <summary>
    /// The gray default is one brush instance, created when this static field initializes. It is
    /// shared by every row that does not set its own tile brush. The third and fourth tile
    /// properties each create their own separate gray instance.
    /// </summary>
    public static readonly DependencyProperty SecondColumnTileColorProperty = 
        DependencyProperty.Register(nameof(SecondColumnTileColor), typeof(SolidColorBrush), 
            typeof(FourColumnGridLayout), new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

    public SolidColorBrush SecondColumnTileColor
    {
        get => (SolidColorBrush)GetValue(SecondColumnTileColorProperty);
        set => SetValue(SecondColumnTileColorProperty, value);
    }
    
    public static readonly DependencyProperty SecondColumnClickCommandProperty = DependencyProperty.Register(nameof(SecondColumnClickCommand), 
        typeof(System.Windows.Input.ICommand), typeof(FourColumnGridLayout));

    public System.Windows.Input.ICommand SecondColumnClickCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(SecondColumnClickCommandProperty);
        set => SetValue(SecondColumnClickCommandProperty, value);
    }
    
    public static readonly DependencyProperty SecondColumnClickCommandParameterProperty = DependencyProperty.Register(nameof(SecondColumnClickCommandParameter), 
        typeof(object), typeof(FourColumnGridLayout));

    public object SecondColumnClickCommandParameter
    {
        get => GetValue(SecondColumnClickCommandParameterProperty);
        set => SetValue(SecondColumnClickCommandParameterProperty, value);
    }
    
    /// <summary>
    /// Like the other columns, the third defaults to empty text, a null command and parameter, and
    /// the shared resource brush for its value.
    /// </summary>
    public static readonly DependencyProperty ThirdColumnValueProperty = 
        DependencyProperty.Register(nameof(ThirdColumnValue), 
            typeof(string), typeof(FourColumnGridLayout), new PropertyMetadata(string.Empty));

    public string ThirdColumnValue
    {
        get => (string)GetValue(ThirdColumnValueProperty);
        set => SetValue(ThirdColumnValueProperty, value);
    }

    public static readonly DependencyProperty ThirdColumnValueColorProperty = DependencyProperty.Register(
        nameof(ThirdColumnValueColor),
        typeof(SolidColorBrush), typeof(FourColumnGridLayout));

    public SolidColorBrush ThirdColumnValueColor
    {
        get => (SolidColorBrush)GetValue(ThirdColumnValueColorProperty);
        set => SetValue(ThirdColumnValueColorProperty, value);
    }
    
    public static readonly DependencyProperty ThirdColumnTileColorProperty = 
        DependencyProperty.Register(nameof(ThirdColumnTileColor), typeof(SolidColorBrush), 
            typeof(FourColumnGridLayout), new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

    public SolidColorBrush ThirdColumnTileColor
    {
        get => (SolidColorBrush)GetValue(ThirdColumnTileColorProperty);
        set => SetValue(ThirdColumnTileColorProperty, value);
    }
    
    public static readonly DependencyProperty ThirdColumnClickCommandProperty = DependencyProperty.Register(nameof(ThirdColumnClickCommand), 
        typeof(System.Windows.Input.ICommand), typeof(FourColumnGridLayout));

    public System.Windows.Input.ICommand ThirdColumnClickCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(ThirdColumnClickCommandProperty);
        set => SetValue(ThirdColumnClickCommandProperty, value);
    }
    
    public static readonly DependencyProperty ThirdColumnClickCommandParameterProperty = DependencyProperty.Register(nameof(ThirdColumnClickCommandParameter), 
        typeof(object), typeof(FourColumnGridLayout));

    public object ThirdColumnClickCommandParameter
    {
        get => GetValue(ThirdColumnClickCommandParameterProperty);
        set => SetValue(ThirdColumnClickCommandParameterProperty, value);
    }
    
    public static readonly DependencyProperty FourthColumnValueProperty = 
        DependencyProperty.Register(nameof(FourthColumnValue), 
            typeof(string), typeof(FourColumnGridLayout), new PropertyMetadata(string.Empty));

    public string FourthColumnValue
    {
        get => (string)GetValue(FourthColumnValueProperty);
        set => SetValue(FourthColumnValueProperty, value);
    }

    /// <summary>
    /// This brush gets its starting value only from the constructor's resource reference, not from
    /// metadata.
    /// </summary>
    public static readonly DependencyProperty FourthColumnValueColorProperty = DependencyProperty.Register(
        nameof(FourthColumnValueColor),
        typeof(SolidColorBrush), typeof(FourColumnGridLayout));

    public SolidColorBrush FourthColumnValueColor
    {
        get => (SolidColorBrush)GetValue(FourthColumnValueColorProperty);
        set => SetValue(FourthColumnValueColorProperty, value);
    }
    
    public static readonly DependencyProperty FourthColumnTileColorProperty = 
        DependencyProperty.Register(nameof(FourthColumnTileColor), typeof(SolidColorBrush), 
            typeof(FourColumnGridLayout), new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

    public SolidColorBrush FourthColumnTileColor
    {
        get => (SolidColorBrush)GetValue(FourthColumnTileColorProperty);
        set => SetValue(FourthColumnTileColorProperty, value);
    }
    
    /// <summary>
    /// The fourth column's command and parameter follow the same rule as the others: both stay null
    /// until bound or set.
    /// </summary>
    public static readonly DependencyProperty FourthColumnClickCommandProperty = DependencyProperty.Register(nameof(FourthColumnClickCommand), 
        typeof(System.Windows.Input.ICommand), typeof(FourColumnGridLayout));

    public System.Windows.Input.ICommand FourthColumnClickCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(FourthColumnClickCommandProperty);
        set => SetValue(FourthColumnClickCommandProperty, value);
    }
    
    public static readonly DependencyProperty FourthColumnClickCommandParameterProperty = DependencyProperty.Register(nameof(FourthColumnClickCommandParameter), 
        typeof(object), typeof(FourColumnGridLayout));

    public object FourthColumnClickCommandParameter
    {
        get => GetValue(FourthColumnClickCommandParameterProperty);
        set => SetValue(FourthColumnClickCommandParameterProperty, value);
    }
    
    /// <summary>
    /// This property has no default and, unlike the value brushes, no resource reference from the
    /// constructor. BackgroundColor therefore stays null until a caller sets it.
    /// </summary>
    public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(nameof(BackgroundColor), 
        typeof(SolidColorBrush), typeof(FourColumnGridLayout));

    public SolidColorBrush BackgroundColor
    {
        get => (SolidColorBrush)GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }
}
