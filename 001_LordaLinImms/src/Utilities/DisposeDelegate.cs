using System;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Represents a type which will execute an <see cref="Action" /> when disposed.
/// </summary>
/// <param name="action">The <see cref="Action" /> to perform on dispose.</param>
public sealed class DisposeDelegate(Action action) : IDisposable
{
    private readonly Action action = action ?? throw new ArgumentNullException(nameof(action));

    /// <summary>
    /// A "dummy" <see cref="IDisposable" />.
    /// </summary>
    public static readonly IDisposable None = new DisposeDelegate(() => { });

    /// <inheritdoc />
    public void Dispose()
    {
        // Each call runs the action again, so repeated disposal repeats its effects.
        action.Invoke();
    }
}
