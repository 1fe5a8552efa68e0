/*
 * Code-behind for a dotted circular progress indicator. It exposes lead and trailing dot brushes
 * as dependency properties, defaults both to theme resources, and makes itself the data context of
 * DrawingCanvas so the drawing can bind to them.
 */
using System.Windows;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class CircularProgressBar
{
    #region Public Static Fields

    public static readonly DependencyProperty LeadDotFillProperty =
        DependencyProperty.Register(
            nameof(LeadDotFill),
            typeof(SolidColorBrush),
            typeof(CircularProgressBar));

    #endregion

    #region Public Static Fields

    public static readonly DependencyProperty TrailingDotFillProperty =
        DependencyProperty.Register(
            nameof(TrailingDotFill),
            typeof(SolidColorBrush),
            typeof(CircularProgressBar));

    #endregion

    #region Public Dependency Properties

    public SolidColorBrush LeadDotFill
    {
        get => (SolidColorBrush)GetValue(LeadDotFillProperty);

        set => SetValue(
            LeadDotFillProperty,
            value
            );
    }

    #endregion

    #region Public Dependency Properties

    public SolidColorBrush TrailingDotFill
    {
        get => (SolidColorBrush)GetValue(TrailingDotFillProperty);

        set => SetValue(
            TrailingDotFillProperty,
            value
            );
    }

    #endregion

    #region Public Constructor Methods

    public CircularProgressBar()
    {
        // The resource references are set before InitializeComponent, so the brushes already hold
        // theme values when the XAML loads. A value given by the control's user in markup replaces
        // them.
        SetResourceReference(LeadDotFillProperty, "SystemBlueColor");
        SetResourceReference(TrailingDotFillProperty, "BackgroundLight");

        InitializeComponent();

        // Only DrawingCanvas gets this data context, so the control's own DataContext is still
        // inherited from its parent.
        DrawingCanvas.DataContext = this;
    }

    #endregion
}
