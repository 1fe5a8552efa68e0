// Stand-in for Telerik's WindowBase: the window part of RadWindow (position, state) as a headered content control.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public abstract class WindowBase : HeaderedContentControl
{
    public static readonly DependencyProperty LeftProperty =
        DependencyProperty.Register(nameof(Left), typeof(double), typeof(WindowBase), new PropertyMetadata(double.NaN, (d, _) => ((WindowBase)d).OnPlacementChanged()));

    public static readonly DependencyProperty TopProperty =
        DependencyProperty.Register(nameof(Top), typeof(double), typeof(WindowBase), new PropertyMetadata(double.NaN, (d, _) => ((WindowBase)d).OnPlacementChanged()));

    public static readonly DependencyProperty WindowStateProperty =
        DependencyProperty.Register(nameof(WindowState), typeof(WindowState), typeof(WindowBase),
            new PropertyMetadata(WindowState.Normal, (d, _) => ((WindowBase)d).OnWindowStateChanged()));

    public double Left
    {
        get => (double)GetValue(LeftProperty);
        set => SetValue(LeftProperty, value);
    }

    public double Top
    {
        get => (double)GetValue(TopProperty);
        set => SetValue(TopProperty, value);
    }

    public WindowState WindowState
    {
        get => (WindowState)GetValue(WindowStateProperty);
        set => SetValue(WindowStateProperty, value);
    }

    public event EventHandler? WindowStateChanged;

    public bool IsOpen { get; protected set; }

    protected virtual void OnPlacementChanged()
    {
    }

    protected virtual void OnWindowStateChanged() => WindowStateChanged?.Invoke(this, EventArgs.Empty);
}
