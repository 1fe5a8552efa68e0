using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Turns touch on RadButtons into synthetic left mouse down and up events raised on the button
/// itself.
/// </summary>
internal static class RadButtonTouchHelper
{
    /// <summary>
    /// Registers touch events to RadButton controls within a given UserControl.
    /// RadButtons consume touch events before they can bubble to parent UserControls,
    /// so we need to manually translate their touch events into logical Mouse events.
    /// </summary>
    public static void RegisterButtonTouchEvents(this UserControl userControl)
    {
        ArgumentNullException.ThrowIfNull(userControl);

        // Only logical children are visited, so buttons created from templates are not wired.
        foreach (var radButton in userControl.LogicalChildrenOfType<Telerik.Windows.Controls.RadButton>())
            radButton.RegisterTouchEvents();
    }
    
    /// <summary>
    /// Unregisters touch events from RadButton controls within a given UserControl.
    /// </summary>
    public static void UnregisterButtonTouchEvents(this UserControl userControl)
    {
        ArgumentNullException.ThrowIfNull(userControl);

        foreach (var radButton in userControl.LogicalChildrenOfType<Telerik.Windows.Controls.RadButton>())
            radButton.UnregisterTouchEvents();
    }
    
    /// <summary>
    /// Registers touch events for a single RadButton.
    /// </summary>
    static void RegisterTouchEvents(this Telerik.Windows.Controls.RadButton button)
    {
        ArgumentNullException.ThrowIfNull(button);
        
        // The preview events are used so the translation runs before the button consumes the
        // touch.
        button.PreviewTouchDown += OnTouchDown;
        button.PreviewTouchUp += OnTouchUp;
    }

    /// <summary>
    /// Unregisters touch events for a single RadButton.
    /// </summary>
    static void UnregisterTouchEvents(this Telerik.Windows.Controls.RadButton button)
    {
        ArgumentNullException.ThrowIfNull(button);
        
        button.PreviewTouchDown -= OnTouchDown;
        button.PreviewTouchUp -= OnTouchUp;
    }
    
    static void OnTouchDown(object? sender, TouchEventArgs e)
    {
        if (sender is not Telerik.Windows.Controls.RadButton radButton)
            return;

        // The touch timestamp is reused so the synthetic mouse event keeps the real timing.
        MouseButtonEventArgs args = new(Mouse.PrimaryDevice, e.Timestamp, MouseButton.Left)
        {
            RoutedEvent = Mouse.MouseDownEvent,
        };
        
        radButton.RaiseEvent(args);
        // Marked handled so touch does not also reach the button as its own input.
        e.Handled = true;
    }

    static void OnTouchUp(object? sender, TouchEventArgs e)
    {
        if (sender is not Telerik.Windows.Controls.RadButton radButton)
            return;

        MouseButtonEventArgs args = new(Mouse.PrimaryDevice, e.Timestamp, MouseButton.Left)
        {
            RoutedEvent = Mouse.MouseUpEvent,
        };
        
        radButton.RaiseEvent(args);
        e.Handled = true;
    }
}
