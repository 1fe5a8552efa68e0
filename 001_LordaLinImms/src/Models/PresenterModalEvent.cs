namespace LordaLin.Imms.Models;

/// <summary>
/// Asks the platform presenter to show a view (such as an <see cref="Views.EmbeddedBrowser"/>)
/// modally over the current screen.
/// </summary>
public sealed class PresenterModalEvent : IAppEvent
{
    public PresenterModalEvent(object view)
    {
        View = view ?? throw new ArgumentNullException(nameof(view));
    }

    public object View { get; }
}
