/*
 * An immutable snapshot of a button's title, visibility and enabled flag, compared by value on all
 * three so that ButtonStateManager can tell a real change from a repeat.
 */
namespace LordaLin.Imms.Utilities;

public readonly struct ButtonState
{
    /// <summary>
    /// Every member is default: no title, hidden and disabled.
    /// </summary>
    public static readonly ButtonState Default = default;

    public ButtonState(bool isVisible)
    {
        Title = null;
        IsVisible = isVisible;
        IsEnabled = isVisible;
    }

    public string? Title { get; init; }

    public bool IsVisible { get; init; }

    public bool IsEnabled { get; init; }

    public override bool Equals(object? obj)
        => obj is ButtonState buttonState
            && buttonState.Title == Title && buttonState.IsEnabled == IsEnabled && buttonState.IsVisible == IsVisible;

    public override int GetHashCode() => HashCode.Combine(Title, IsEnabled, IsVisible);

    public static bool operator ==(ButtonState first, ButtonState second) => first.Equals(second);

    public static bool operator !=(ButtonState first, ButtonState second) => !first.Equals(second);
}
