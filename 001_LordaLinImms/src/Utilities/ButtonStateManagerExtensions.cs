/*
 * Shorthands that show or hide buttons through IButtonStateManager.SetState, with one call per
 * identifier in the order given.
 */
namespace LordaLin.Imms.Utilities;

public static class ButtonStateManagerExtensions
{
    public static void Show(this IButtonStateManager buttonStateManager, params ButtonIdentifier[] identifiers)
    {
        ArgumentNullException.ThrowIfNull(identifiers);
        // An empty list throws instead of doing nothing; a null array has already thrown
        // ArgumentNullException.
        if (identifiers.Length == 0)
            throw new InvalidOperationException(nameof(identifiers));

        foreach (var identifier in identifiers)
        {
            // A shown button is visible and enabled with no title, and any earlier title is
            // replaced.
            buttonStateManager.SetState(identifier, new ButtonState(true));
        }
    }

    public static void Hide(this IButtonStateManager buttonStateManager, params ButtonIdentifier[] identifiers)
    {
        ArgumentNullException.ThrowIfNull(identifiers);
        if (identifiers.Length == 0)
            throw new InvalidOperationException(nameof(identifiers));

        foreach (var identifier in identifiers)
        {
            buttonStateManager.SetState(identifier, ButtonState.Default);
        }
    }
}
