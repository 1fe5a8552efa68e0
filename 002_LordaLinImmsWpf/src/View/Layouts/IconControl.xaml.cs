/*
 * Code-behind for an icon control that holds a geometry and a brush. The constructor loads the
 * markup and points IconBrush at the "LabelSecondary" resource. That reference stays in effect
 * until a caller sets the brush directly.
 */
using System.Windows;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class IconControl
{
    public IconControl()
    {
        InitializeComponent();
        SetResourceReference(IconBrushProperty, "LabelSecondary");
    }
    
    /// <summary>
    /// There is no metadata, so IconGeometry stays null until it is set.
    /// </summary>
    public static readonly DependencyProperty IconGeometryProperty = 
        DependencyProperty.Register(nameof(IconGeometry), 
            typeof(Geometry), typeof(IconControl));

    public Geometry IconGeometry
    {
        get => (Geometry)GetValue(IconGeometryProperty);
        set => SetValue(IconGeometryProperty, value);
    }

    public static readonly DependencyProperty IconBrushProperty = 
        DependencyProperty.Register(nameof(IconBrush), typeof(SolidColorBrush), 
            typeof(IconControl));

    public SolidColorBrush IconBrush
    {
        get => (SolidColorBrush)GetValue(IconBrushProperty);
        set => SetValue(IconBrushProperty, value);
    }
}
