using System.Windows.Documents;

namespace LordaLin.Imms.Wpf.View.Extensions;

public static class GridExtensions
{
    /// <summary>
    /// Creates an adorner - a decoration that is adorned to a UI element.
    /// </summary>
    public static Adorner AddAdorner(this Grid grid, Adorner adorner, ICommand clickCommand)
    {
        // Adds the adorner to the Layer
        AdornerLayer.GetAdornerLayer(grid)?.Add(adorner);

        // Binds the click command to the adorner
        var eventBinding = new EventBinding
        {
            EventName = "MouseUp",
            Command = clickCommand,
            PassEventArgsToCommand = false,
        };

        // The binding is attached even when the grid has no adorner layer, so the returned adorner
        // may carry a command but never be shown.
        EventToCommandBehavior.GetEventBindings(adorner).Add(eventBinding);

        return adorner;
    }
}
