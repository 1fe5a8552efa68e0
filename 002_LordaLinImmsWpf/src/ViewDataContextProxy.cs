using System.Windows;

namespace LordaLin.Imms.Wpf;

/// <summary>
/// Resource that carries a view's DataContext (and the view) to places outside the element tree,
/// such as drop-down content, which bind to it through <c>Source={StaticResource …}</c>. As a
/// Freezable in a resource dictionary it takes the inheritance context of the element owning the
/// dictionary, so <c>{Binding}</c> on it sees that element's DataContext.
/// </summary>
public sealed class ViewDataContextProxy : Freezable
{
    public static readonly DependencyProperty DataContextProperty =
        DependencyProperty.Register(nameof(DataContext), typeof(object), typeof(ViewDataContextProxy));

    public static readonly DependencyProperty ViewProperty =
        DependencyProperty.Register(nameof(View), typeof(object), typeof(ViewDataContextProxy));

    public object? DataContext
    {
        get => GetValue(DataContextProperty);
        set => SetValue(DataContextProperty, value);
    }

    public object? View
    {
        get => GetValue(ViewProperty);
        set => SetValue(ViewProperty, value);
    }

    protected override Freezable CreateInstanceCore() => new ViewDataContextProxy();
}
