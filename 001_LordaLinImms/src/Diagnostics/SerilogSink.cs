/*
 * Wraps a sink built from a factory so that it can be stopped and restarted. The constructor
 * starts it, and Emit forwards only while a sink exists, dropping events otherwise. Stop disposes
 * the current sink, and a later Start builds a fresh one from the factory.
 */
using Serilog.Core;
using Serilog.Events;

namespace LordaLin.Imms.Diagnostics;

internal sealed class SerilogSink : ISerilogSink
{
    private readonly Func<ILogEventSink> sinkFactory;
    private ILogEventSink? sink;

    public SerilogSink(Func<ILogEventSink> sinkFactory)
    {
        this.sinkFactory = sinkFactory ?? throw new ArgumentNullException(nameof(sinkFactory));
        this.Start();
    }

    public void Dispose() => this.Stop();

    public void Emit(LogEvent logEvent)
    {
        this.sink?.Emit(logEvent);
    }

    public void Start()
    {
        if (this.sink is not null)
        {
            return;
        }

        this.sink = this.sinkFactory();
    }

    public void Stop()
    {
        if (this.sink is null)
        {
            return;
        }

        // The field is cleared before Dispose runs, so any Emit from this point on finds no sink.
        var disposable = this.sink as IDisposable;
        this.sink = null;

        disposable?.Dispose();
    }
}
