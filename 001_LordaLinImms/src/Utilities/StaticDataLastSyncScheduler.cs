/*
 * Keeps at most one pending one-shot timer: Schedule disposes any earlier timer under the lock
 * before creating the next, so only the latest callback stays armed, and Stop or Dispose cancel
 * it.
 */
namespace LordaLin.Imms.Utilities;

public sealed class StaticDataLastSyncScheduler : IStaticDataLastSyncScheduler, IDisposable
{
    private readonly Lock gate = new();
    private readonly TimeProvider timeProvider;
    private ITimer reminderTimer;

    public StaticDataLastSyncScheduler(TimeProvider timeProvider = default(TimeProvider))
    {
        this.timeProvider = timeProvider ?? TimeProvider.System;
    }

    public void Schedule(TimeSpan dueTime, Action callback)
    {
        ArgumentNullException.ThrowIfNull(callback, "callback");
        using (gate.EnterScope())
        {
            reminderTimer?.Dispose();
            reminderTimer = timeProvider.CreateTimer(delegate
            {
                callback();
            }, null, dueTime, Timeout.InfiniteTimeSpan);
        }
    }

    public void Stop()
    {
        using (gate.EnterScope())
        {
            reminderTimer?.Dispose();
            reminderTimer = null;
        }
    }

    public void Dispose()
    {
        Stop();
    }
}
