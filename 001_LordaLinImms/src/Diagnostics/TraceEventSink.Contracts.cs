/*
 * Defines trace event kinds and a sink that receives TraceEvent values.
 */
namespace LordaLin.Imms.Diagnostics;

public enum TraceEventType
{
    Event,
    ActivityBegin,
    ActivityEnd
}

public interface ITraceEventSink
{
    void Emit(TraceEvent @event);
}
