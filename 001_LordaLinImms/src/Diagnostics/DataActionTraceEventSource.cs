/*
 * Turns data action start and finish events into paired begin/end trace events for the sink, after
 * subscribing to the executor in the constructor. Each start takes a number from a shared counter,
 * and the delegate-to-id map lets the finish event reuse the same source id.
 */
using System.Collections.Concurrent;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Diagnostics;

internal sealed class DataActionTraceEventSource : ITraceEventSource {
    private readonly ITraceEventSink sink;
    private long nextId;
    private readonly ConcurrentDictionary<Delegate, string> idByAction = new();
    
    public DataActionTraceEventSource(ITraceEventSink sink, IDataActionExecutor dataActionExecutor) {
        ArgumentNullException.ThrowIfNull(dataActionExecutor);
        
        this.sink = sink ?? throw new ArgumentNullException(nameof(sink));

        dataActionExecutor.DataActionStarting += OnDataActionStarting;
        dataActionExecutor.DataActionFinished += OnDataActionFinished;
    }

    private void OnDataActionStarting(object? sender, DataActionStartingEventArgs e) {
        var actionId = Interlocked.Increment(ref nextId);
        var sourceId = GetSourceId(e.DataAction, actionId);
        // TryAdd leaves in place an entry already stored for the same delegate instance.
        idByAction.TryAdd(e.DataAction, sourceId);
        TraceEventSink.Emit<IDataAction>(sink, TraceEventType.ActivityBegin, sourceId, null, e.CallSite);
    }

    private void OnDataActionFinished(object? sender, DataActionFinishedEventArgs e) {
        // A finish with no stored id is still emitted, with index 0.
        if (!idByAction.TryRemove(e.DataAction, out var actionId)) {
            actionId = GetSourceId(e.DataAction, 0);
        }
        TraceEventSink.Emit<IDataAction>(sink, TraceEventType.ActivityEnd, actionId, null, e.CallSite);
    }

    /// <summary>
    /// Uses the target's type, or the declaring type for a static delegate. The third action
    /// started on Repo.Load gives "Ns.Repo: Load[3]".
    /// </summary>
    private static string GetSourceId(Delegate action, long actionId) => 
        $"{action.Target?.GetType().FullName ?? action.Method.DeclaringType?.FullName}: {action.Method.Name}[{actionId}]";
}
