namespace LordaLin.Imms.Diagnostics;

/// <summary>
/// A source of trace events: it subscribes to what it traces when it is created and writes to its
/// <see cref="ITraceEventSink"/>. <see cref="TracingInitializer"/> resolves every source.
/// </summary>
public interface ITraceEventSource
{
}
