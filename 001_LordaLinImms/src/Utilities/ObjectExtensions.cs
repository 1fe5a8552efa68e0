namespace LordaLin.Imms.Utilities;

/// <summary>
///     Extensions usable on any value.
/// </summary>
public static class ObjectExtensions
{
    /// <summary>Runs the action on the value and returns the same value, so the call can sit in an expression.</summary>
    public static T Do<T>(this T value, Action<T> action)
    {
        action(value);
        return value;
    }

    /// <summary>The single value wrapped in a one-element collection.</summary>
    public static IReadOnlyCollection<T> AsCollection<T>(this T value) => [value];
}
