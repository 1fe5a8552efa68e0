// Stand-in for Telerik's RadDropDownButton: a button that opens DropDownContent in a popup below it.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls;

public class RadDropDownButton : RadButton
{
    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(RadDropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadDropDownButton)d).popup.IsOpen = (bool)e.NewValue));

    public static readonly DependencyProperty DropDownContentProperty =
        DependencyProperty.Register(nameof(DropDownContent), typeof(object), typeof(RadDropDownButton),
            new PropertyMetadata(null, (d, e) => ((RadDropDownButton)d).popup.Child = new System.Windows.Controls.ContentPresenter { Content = e.NewValue }));

    private readonly Popup popup;

    public RadDropDownButton()
    {
        popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
        popup.Closed += (_, _) => IsOpen = false;
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public object? DropDownContent
    {
        get => GetValue(DropDownContentProperty);
        set => SetValue(DropDownContentProperty, value);
    }

    protected override void OnClick()
    {
        base.OnClick();
        IsOpen = !IsOpen;
    }
}
