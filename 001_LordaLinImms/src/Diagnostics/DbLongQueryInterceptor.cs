/*
 * Watches EF Core reader commands for slow queries. A query longer than 5 s is logged as a warning
 * with its SQL. One of 10 s or more is also reported through CrashHelper as a LongQueryException,
 * with the SQL attached as a text file. Queries are skipped while the app is in the background, or
 * when they ran longer than the app has been in the foreground, so suspended time does not count.
 */
using System.Data.Common;
using System.Data;
using System.Diagnostics;
using System.Text;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sentry;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Diagnostics;

public class DbLongQueryInterceptor : DbCommandInterceptor {
    private readonly ILogger logger = Logging.GetLogger<DbLongQueryInterceptor>();
    
    /// <summary>
    /// At or above this many milliseconds, a long query is also sent as an error report.
    /// </summary>
    private const double LongQueryAppCenterReportThresholdMs = 10000;
    /// <summary>
    /// A query must exceed this many milliseconds to be logged at all, so exactly 5000 is not.
    /// </summary>
    private const double LongQueryThresholdMs = 5000;

    public override ValueTask<DbDataReader> ReaderExecutedAsync(DbCommand command, CommandExecutedEventData eventData,
        DbDataReader result, CancellationToken cancellationToken = new()) {
        // The check runs when the reader is returned, so the duration covers execution but not
        // reading rows; the sync path below does the same.
        LogQueryIfNeeded(command, eventData);
        return base.ReaderExecutedAsync(command, eventData, result, cancellationToken);
    }

    public override DbDataReader ReaderExecuted(DbCommand command, CommandExecutedEventData eventData,
        DbDataReader result) {
        LogQueryIfNeeded(command, eventData);
        return base.ReaderExecuted(command, eventData, result);
    }

    private void LogQueryIfNeeded(IDbCommand command, CommandEndEventData eventData) {
        if (eventData.Duration.TotalMilliseconds <= LongQueryThresholdMs) {
            return;
        }
        var backgroundMonitor = App.Services.GetRequiredService<IBackgroundMonitor>();
        // An 8 s query that finished 6 s after the app came to the foreground is skipped, because
        // part of it ran while the app was suspended.
        if (backgroundMonitor.IsInBackground() || eventData.Duration > backgroundMonitor.TimeInForeground()) {
            return;
        }
        LogLongQuery(command, eventData);
    }

    private void LogLongQuery(IDbCommand command, CommandEndEventData eventData) {
        var sb = new StringBuilder(command.CommandText);
        logger.LogWarning("Long query: Command {CommandId} - {CommandText}. TotalMilliseconds: {TotalTime}",
            eventData.CommandId, sb.ToString(), eventData.Duration.TotalMilliseconds);
        // Between the two thresholds, for example at 7000 ms, only the warning is written.
        if (eventData.Duration.TotalMilliseconds < LongQueryAppCenterReportThresholdMs) {
            return;
        }
        // The attachment is named after the command id. Its MIME type is left null when the
        // extension is not recognized.
        var fileName = $"{eventData.CommandId}.txt";
        var attachments = new[] { 
            new SentryAttachment(
                AttachmentType.Default, 
                new ByteAttachmentContent(Encoding.UTF8.GetBytes(sb.ToString())), 
                fileName, 
                MimeTypes.TryGetMimeType(fileName, out var mimeType) ? mimeType : null) 
        };
        // Goes through the delayed Error path and leaves out device log files.
        CrashHelper.TrackError(new LongQueryException($"Command {eventData.CommandId} took {eventData.Duration.TotalMilliseconds} milliseconds to complete."),
            attachments: attachments, includeDeviceLog: false);
    }

    #pragma warning disable CA1416 // This call site is reachable on all platforms
    private static string GetFullQualifiedMethodNameWithLineNumber() {
        var sf = new StackTrace(true).GetFrames().Skip(2).ToArray();
        var sb = new StringBuilder();
        foreach (var frame in sf.Where(stackFrame => stackFrame.GetMethod() != null)) {
            var fileName = frame.GetFileName() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(fileName)) {
                continue;
            }
            var methodName = frame.GetMethod()?.Name ?? string.Empty;
            var lineNumber = frame.GetFileLineNumber();

            sb.Append(fileName).Append(':')
                .Append(lineNumber).Append(':')
                .Append(methodName).Append(Environment.NewLine);
        }
        return sb.ToString();
    }
}

[Serializable]
public class LongQueryException : Exception {
    public LongQueryException() { }
    public LongQueryException(string message) : base(message) { }
    public LongQueryException(string message, Exception inner) : base(message, inner) { }
}
