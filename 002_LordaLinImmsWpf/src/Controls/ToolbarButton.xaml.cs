/*
 * User control that exposes an Icon geometry and a ClickCommand as dependency properties. The
 * constructor points the inner Button's DataContext at the control itself, so the button's
 * bindings resolve against these properties and not the inherited data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.Controls;

public partial class ToolbarButton : UserControl
{
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(Geometry), typeof(ToolbarButton),
            new PropertyMetadata(null));

    public Geometry Icon
    {
        get => (Geometry)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public static readonly DependencyProperty ClickCommandProperty =
        DependencyProperty.Register(nameof(ClickCommand), typeof(ICommand), typeof(ToolbarButton),
            new PropertyMetadata(null));

    public ICommand ClickCommand
    {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }

    public ToolbarButton()
    {
        InitializeComponent();
        // Runs after InitializeComponent, once the named Button exists. The control's own
        // DataContext stays inherited, so consumers can still bind Icon and ClickCommand.
        Button.DataContext = this;
    }
}
