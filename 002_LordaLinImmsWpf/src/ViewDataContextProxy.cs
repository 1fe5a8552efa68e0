using System.Windows;

namespace LordaLin.Imms.Wpf;

/// <summary>
/// Carries a view's data context (and the view) into resources, where bindings have no element
/// to take them from: declare it in the view's resources with DataContext="{Binding}" and bind to
/// it with Source={StaticResource ...}.
/// </summary>
public sealed class ViewDataContextProxy : Freezable
{
    public static readonly DependencyProperty DataContextProperty =
        DependencyProperty.Register(nameof(DataContext), typeof(object), typeof(ViewDataContextProxy));

    public static readonly DependencyProperty ViewProperty =
        DependencyProperty.Register(nameof(View), typeof(object), typeof(ViewDataContextProxy));

    public object DataContext
    {
        get => GetValue(DataContextProperty);
        set => SetValue(DataContextProperty, value);
    }

    public object View
    {
        get => GetValue(ViewProperty);
        set => SetValue(ViewProperty, value);
    }

    protected override Freezable CreateInstanceCore() => new ViewDataContextProxy();
}
