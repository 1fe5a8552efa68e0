/*
 * Tracks whether the app is in the background from enter-background and enter-foreground events
 * received through the event bus. The interface's default SubscribeToBackgroundState reports the
 * current state once and returns DisposeDelegate.None. BackgroundMonitor overrides it to keep
 * subscribers and call them on each later transition. Its state is the pair of last entry times,
 * guarded by one lock, and the app counts as in the background when the last background entry is
 * later than the last foreground entry.
 */
using LordaLin.Imms.Models;
using System;
using System.Collections.Generic;
using System.Threading;

namespace LordaLin.Imms.Utilities;

public interface IBackgroundMonitor : IDisposable
{
    bool IsInBackground();

    TimeSpan TimeInForeground();

    IDisposable SubscribeToBackgroundState(Action<bool> subscriber)
    {
        ArgumentNullException.ThrowIfNull(subscriber);

        subscriber(IsInBackground());
        return DisposeDelegate.None;
    }
}

public sealed class BackgroundMonitor : IBackgroundMonitor
{
    private IDisposable? eventBusSubscription;
    private readonly Lock stateLock = new();
    private readonly HashSet<Action<bool>> stateSubscribers = [];
    /// <summary>
    /// Background starts at MinValue while foreground starts at construction, so a new monitor
    /// reports foreground.
    /// </summary>
    private DateTime enteredBackground = DateTime.MinValue;
    private DateTime enteredForeground = DateTime.Now;

    public BackgroundMonitor(IEventBus eventBus)
    {
        eventBusSubscription = eventBus.Subscribe(this);
    }

    public bool IsInBackground()
    {
        using (stateLock.EnterScope())
        {
            return IsInBackgroundLocked();
        }
    }

    public TimeSpan TimeInForeground()
    {
        using (stateLock.EnterScope())
        {
            if (IsInBackgroundLocked())
            {
                return TimeSpan.Zero;
            }

            // Foreground time counts from the last foreground event, or from construction if no
            // such event has arrived.
            return DateTime.Now - enteredForeground;
        }
    }

    public IDisposable SubscribeToBackgroundState(Action<bool> subscriber)
    {
        ArgumentNullException.ThrowIfNull(subscriber);

        using (stateLock.EnterScope())
        {
            // The current state is delivered and the subscriber added under one lock, so no
            // transition can fall between the first call and later notifications.
            subscriber(IsInBackgroundLocked());
            stateSubscribers.Add(subscriber);
        }

        // Disposing the returned handle removes the subscriber. Because a set is used, subscribing
        // the same delegate twice registers it once, and one disposal removes it.
        return new DisposeDelegate(() =>
        {
            using (stateLock.EnterScope())
            {
                stateSubscribers.Remove(subscriber);
            }
        });
    }

    public void Dispose()
    {
        // Only the event bus subscription is released; state subscribers stay in the set.
        eventBusSubscription?.Dispose();
        eventBusSubscription = null;
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnEnterBackground(EnterBackgroundEvent? @event)
    {
        using (stateLock.EnterScope())
        {
            // Events are not deduplicated, so a repeated background event moves the time forward
            // and notifies subscribers with true again.
            enteredBackground = DateTime.Now;
            NotifyStateSubscribersLocked(true);
        }
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnEnterForeground(EnterForegroundEvent? @event)
    {
        using (stateLock.EnterScope())
        {
            enteredForeground = DateTime.Now;
            NotifyStateSubscribersLocked(false);
        }
    }

    private bool IsInBackgroundLocked()
    {
        return enteredBackground > enteredForeground;
    }

    private void NotifyStateSubscribersLocked(bool inBackground)
    {
        foreach (var subscriber in new List<Action<bool>>(stateSubscribers))
        {
            // Subscribers run while the lock is held; a copy of the set is enumerated, so a
            // subscriber may subscribe or unsubscribe during the callback.
            subscriber(inBackground);
        }
    }
}
