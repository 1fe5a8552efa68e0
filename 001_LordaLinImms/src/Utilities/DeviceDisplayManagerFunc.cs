using System;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// A <see cref="IDeviceDisplayManager"/> that delegates to a supplied action.
/// </summary>
public sealed class DeviceDisplayManagerFunc : IDeviceDisplayManager
{
    private readonly Action<bool> action;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDisplayManagerFunc"/> class.
    /// </summary>
    /// <param name="action">The action that controls screen-lock behavior.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown when <paramref name="action"/> is null.
    /// </exception>
    public DeviceDisplayManagerFunc(Action<bool> action)
    {
        // Rejecting null here keeps SetScreenLockDisabled free of a null check on every call.
        this.action = action ?? throw new ArgumentNullException(nameof(action));
    }

    /// <inheritdoc />
    public void SetScreenLockDisabled(bool disabled)
    {
        // The action receives every call unchanged, with no reference counting, so repeated or
        // unbalanced calls reach it as is.
        this.action(disabled);
    }
}
