/*
 * Converts Entity Framework Core diagnostic events into begin/end trace events for database
 * commands. The constructor subscribes to every DiagnosticListener; when the EF Core listener
 * appears, this instance also subscribes to its key/value events. Executing a command begins an
 * activity with the SQL text and a call site. Disposing the reader or a command error ends it,
 * matched by the command id.
 */
using System.Data;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace LordaLin.Imms.Diagnostics;

#pragma warning disable EF1001 // X is an internal API that supports the Entity Framework Core infrastructure and not subject to the same compatibility standards as public APIs. It may be changed or removed without notice in any release, including patch releases. If you believe you need to use this API, please comment on https://github.com/dotnet/efcore/issues/37237.

internal sealed class DbCommandTraceEventSource : ITraceEventSource, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>> {
    private readonly ITraceEventSink sink;
    
    public DbCommandTraceEventSource(ITraceEventSink sink) {
        this.sink = sink ?? throw new ArgumentNullException(nameof(sink));
        DiagnosticListener.AllListeners.Subscribe(this);
    }

    public void OnCompleted() {
    }

    public void OnError(Exception error) {
    }

    public void OnNext(DiagnosticListener value) {
        // Other listeners are ignored, so only EF Core events reach the key/value handler.
        if (value.Name == DbLoggerCategory.Name) {
            value.Subscribe(this);
        }
    }

    public void OnNext(KeyValuePair<string, object?> pair) {
        var (key, value) = pair;
        // Keys are compared with EF Core event names; any other event is dropped.
        if (key == RelationalEventId.CommandExecuting.Name) {
            OnCommandExecuting((CommandEventData)value!);
        }
        else if (key == RelationalEventId.DataReaderDisposing.Name) {
            OnDataReaderDisposing((DataReaderDisposingEventData)value!);
        }
        else if (key == RelationalEventId.CommandError.Name) {
            OnCommandError((CommandErrorEventData)value!);
        }
    }

    private void OnCommandExecuting(CommandEventData data) {
        TraceEventSink.Emit<IDbCommand>(sink, TraceEventType.ActivityBegin, data.CommandId.ToString(), data.Command.CommandText, GetCallSite(data.Command));
    }

    private void OnDataReaderDisposing(DataReaderDisposingEventData data) {
        // The end is tied to reader disposal, so time spent reading rows counts toward the
        // activity.
        TraceEventSink.Emit<IDbCommand>(sink, TraceEventType.ActivityEnd, data.CommandId.ToString(), null, null);
    }

    private void OnCommandError(CommandErrorEventData data) {
        // The exception message becomes the detail of the end event.
        TraceEventSink.Emit<IDbCommand>(sink, TraceEventType.ActivityEnd, data.CommandId.ToString(), data.Exception.Message, null);
    }

    /// <summary>
    /// Returns the text after "-- File: " on the first line that starts with it, with lines split
    /// on Environment.NewLine. For example, "-- File: Repo.cs:42" gives "Repo.cs:42". Returns null
    /// when the text has no marker.
    /// </summary>
    private static string? GetCallSite(IDbCommand command) => 
        command.CommandText.Contains("-- File: ")
            ? command.CommandText.Split(Environment.NewLine, StringSplitOptions.None)
                .Where(it => it.StartsWith("-- File: "))
                .Select(it => it.Substring("-- File: ".Length))
                .First()
            : null;
}
