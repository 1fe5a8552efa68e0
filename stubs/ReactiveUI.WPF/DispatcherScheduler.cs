// Stand-in for ReactiveUI.WPF's main-thread scheduler: runs work on a WPF Dispatcher (System.Reactive's own DispatcherScheduler needs a Windows 10 TFM).
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Windows.Threading;

namespace ReactiveUI.Wpf;

public sealed class DispatcherScheduler : LocalScheduler
{
    private readonly Func<Dispatcher> dispatcher;

    public DispatcherScheduler(Func<Dispatcher> dispatcher)
    {
        this.dispatcher = dispatcher;
    }

    public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
    {
        var target = dispatcher();
        var result = new SingleAssignmentDisposable();
        var due = Scheduler.Normalize(dueTime);
        if (due == TimeSpan.Zero)
        {
            target.BeginInvoke(() =>
            {
                if (!result.IsDisposed)
                    result.Disposable = action(this, state);
            });
            return result;
        }

        var timer = new DispatcherTimer(DispatcherPriority.Normal, target) { Interval = due };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            if (!result.IsDisposed)
                result.Disposable = action(this, state);
        };
        timer.Start();
        return new CompositeDisposable(result, Disposable.Create(timer.Stop));
    }
}
