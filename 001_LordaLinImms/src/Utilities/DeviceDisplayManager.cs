using System;
using System.Threading;
using Microsoft.Maui.Devices;

namespace LordaLin.Imms.Utilities;
/// <summary>
/// Manages screen-lock disabling using a concurrency-safe reference counter.
/// </summary>
/// <remarks>
/// Disabling the screen lock increments the counter; re-enabling decrements it and
/// only restores normal screen-lock behavior once the count reaches zero.
/// </remarks>
public sealed class DeviceDisplayManager : IDeviceDisplayManager
{
    /// <summary>
    /// The main-thread abstraction used to apply display changes.
    /// </summary>
    private readonly IMainThread mainThread;

    /// <summary>
    /// The current number of active screen-lock-disabling callers.
    /// </summary>
    private long count;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDisplayManager"/> class.
    /// </summary>
    /// <param name="mainThread">The main-thread abstraction.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown when <paramref name="mainThread"/> is null.
    /// </exception>
    public DeviceDisplayManager(IMainThread mainThread)
    {
        this.mainThread = mainThread ?? throw new ArgumentNullException(nameof(mainThread));
    }

    /// <inheritdoc />
    /// <remarks>
    /// The underlying platform APIs must only be accessed on the main thread
    /// because they interact with the platform abstraction layer.
    /// </remarks>
    public void SetScreenLockDisabled(bool disabled)
    {
        // Windows ignores both directions, so the counter never moves there.
        if (AppDeviceIdiom.IsWindows)
        {
            return;
        }

        if (disabled)
        {
            // Only the 0-to-1 transition schedules work; nested callers just raise the count.
            if (Interlocked.Increment(ref count) == 1)
            {
                this.mainThread.BeginInvokeOnMainThread(() =>
                {
                    // The count is read again when the queued work runs, because a matching
                    // release may have dropped it to zero first; this keeps a late "on" from
                    // overriding it.
                    if (Interlocked.Read(ref count) > 0)
                    {
                        DeviceDisplay.KeepScreenOn = true;
                    }
                });
            }
        }
        else
        {
            // Only the transition to zero schedules the restore; extra releases at zero change
            // nothing and never push the count negative.
            if (TryDecrementToZero(ref count))
            {
                this.mainThread.BeginInvokeOnMainThread(() =>
                {

                    // Double-check: if count is still zero at execution time, restore normal behavior
                    if (Interlocked.Read(ref count) == 0)
                    {
                        DeviceDisplay.KeepScreenOn = false;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Attempts to decrement the counter only when it is greater than zero.
    /// </summary>
    /// <param name="value">The current counter value.</param>
    /// <returns><see langword="true"/> when the decrement resulted in zero.</returns>
    private static bool TryDecrementToZero(ref long value)
    {
        long current, desired;
        do
        {
            // The compare-exchange loop retries when another thread changed the count between this
            // read and the swap.
            current = Interlocked.Read(ref value);
            // Stops at zero, so an unmatched release cannot make later disables start from below
            // zero.
            if (current <= 0)
            {
                return false;
            }

            desired = current - 1;
        }
        while (Interlocked.CompareExchange(ref value, desired, current) != current);

        // True only for the caller whose swap took the count from 1 to 0.
        return desired == 0;
    }

}
