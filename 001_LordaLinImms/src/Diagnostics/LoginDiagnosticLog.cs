/*
 * Keeps a bounded in-memory record of sign-in diagnostic log lines that can be read back as one
 * text snapshot. LoginDiagnosticLog is registered as a logging provider, and each DiagnosticLogger
 * it creates passes on only DetailEvent entries. Add timestamps each one, flattens and trims it,
 * and queues it under the shared lock. GetSnapshot joins the queue with newlines under that same
 * lock, and Dispose empties it.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Diagnostics;

/// <summary>
/// A fixed-size diagnostic tap over the registered logging pipeline.  Only entries logged
/// with <see cref="DetailEvent"/> are kept.
/// </summary>
public sealed class LoginDiagnosticLog : ILoggerProvider
{
    /// <summary>
    /// Every read and write of entries takes this lock, so loggers on any thread can add lines
    /// while a snapshot is being built.
    /// </summary>
    private readonly Lock gate = new();
    private readonly Queue<string> entries = [];
    private const int EntryLimit = 400;
    private const int EntryLengthLimit = 1024;

    public static readonly EventId DetailEvent = new(4100, "SignInDiagnostic");

    public ILogger CreateLogger(string categoryName) =>
        new DiagnosticLogger(this, categoryName);

    public string GetSnapshot()
    {
        using (gate.EnterScope())
            return string.Join("\n", entries);
    }

    private void Add(string category, string message)
    {
        // Stored as one already formatted line so the UI does not need to understand EventId semantics.
        var line = $"{DateTimeOffset.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture)} " +
                   $"[thread {Environment.CurrentManagedThreadId}] {category}: {message}";
        // Line breaks are flattened to spaces so each entry stays on one line and the
        // newline-joined snapshot splits back into entries cleanly.
        line = line.Replace('\r', ' ').Replace('\n', ' ');
        if (line.Length > EntryLengthLimit)
            line = line[..EntryLengthLimit] + "…";
        using (gate.EnterScope())
        {
            // At the 400-entry cap the oldest line is dropped before the new one is queued, so the
            // queue never grows past EntryLimit.
            if (entries.Count == EntryLimit)
                entries.Dequeue();
            entries.Enqueue(line);
        }
    }

    public void Dispose()
    {
        using (gate.EnterScope())
            entries.Clear();
    }

    private sealed class DiagnosticLogger(LoginDiagnosticLog owner, string category) : ILogger
    {
        /// <summary>
        /// Scopes are not tracked; scope state never reaches the stored lines.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
                                Func<TState, Exception?, string> formatter)
        {
            // EventId equality compares only the numeric Id, so the Name is checked as well; an
            // entry with Id 4100 but a different name is dropped.
            if (eventId != DetailEvent || eventId.Name != DetailEvent.Name || !IsEnabled(logLevel))
                return;

            // The formatter is given null instead of the exception, so exception text never enters
            // the stored line.
            owner.Add(category, formatter(state, null));
        }
    }
}
