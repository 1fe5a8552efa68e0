/*
 * Routes App Center crash-report upload outcomes to an ILogger. The constructor stores two
 * subscribe delegates, which by default attach handlers to the static Crashes events. Subscribe
 * runs them once, under a lock. After that, each sent or failed event reaches a private handler
 * that unwraps the event args and calls a public logging method. The failure path also copies the
 * report and the failure object into init-only log classes. These are passed as structured
 * template arguments, so the logger never holds the SDK objects themselves.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Diagnostics;

internal sealed class AppCenterCrashReportingHooks
{
    /// <summary>
    /// The subscribe delegates can be injected, for example to capture handlers without touching
    /// the static SDK events. When they are null, the defaults subscribe to Crashes directly. A
    /// null logger throws at construction.
    /// </summary>
    public AppCenterCrashReportingHooks(
        Microsoft.Extensions.Logging.ILogger logger,
        Action<SentErrorReportEventHandler> subscribeSentErrorReport = null,
        Action<FailedToSendErrorReportEventHandler> subscribeFailedToSendErrorReport = null)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.subscribeSentErrorReport = subscribeSentErrorReport
            ?? (handler => Crashes.SentErrorReport += handler);
        this.subscribeFailedToSendErrorReport = subscribeFailedToSendErrorReport
            ?? (handler => Crashes.FailedToSendErrorReport += handler);
        subscriptionLock = new System.Threading.Lock();
    }

    /// <summary>
    /// The lock and the hasSubscribed flag make repeated or concurrent calls attach handlers only
    /// once. Without this guard, each extra call would add another handler and every report would
    /// be logged again per call. The flag is set only after both delegates return.
    /// </summary>
    internal void Subscribe()
    {
        using System.Threading.Lock.Scope scope = subscriptionLock.EnterScope();
        if (hasSubscribed)
        {
            return;
        }

        subscribeSentErrorReport(OnSentErrorReport);
        subscribeFailedToSendErrorReport(OnFailedToSendErrorReport);
        hasSubscribed = true;
    }

    internal void LogSentErrorReport(ErrorReport report)
    {
        // A null report logs a null ReportId instead of throwing.
        logger.LogInformation("App Center crash report {ReportId} sent successfully", report?.Id);
    }

    internal void LogFailedToSendErrorReport(ErrorReport report, object failure)
    {
        // Both log records are built before logging. The exception argument is the failure only
        // when it is an Exception; any other failure type is logged with a null exception and
        // appears only through Reason and SendFailure.
        AppCenterCrashReportLog crashReport = CreateCrashReportLog(report);
        AppCenterSendFailureLog sendFailure = CreateSendFailureLog(failure);
        logger.LogWarning(
            failure as Exception,
            "App Center crash report {ReportId} failed to send. Reason: {Reason}. Report: {@CrashReport}. SendFailure: {@SendFailure}",
            report?.Id,
            GetSendFailureReason(failure),
            crashReport,
            sendFailure);
    }

    /// <summary>
    /// A null report yields a record with every field null. Each platform details object is copied
    /// only when present, so a report carrying only AndroidDetails produces AppleDetails = null.
    /// The null checks also guard the report.AndroidDetails and report.AppleDetails dereferences in
    /// the non-null branches.
    /// </summary>
    internal AppCenterCrashReportLog CreateCrashReportLog(ErrorReport report)
    {
        return new AppCenterCrashReportLog
        {
            Id = report?.Id,
            AppStartTime = report?.AppStartTime,
            AppErrorTime = report?.AppErrorTime,
            StackTrace = report?.StackTrace,
            Device = report?.Device,
            AndroidDetails = report?.AndroidDetails == null
                ? null
                : new AppCenterAndroidErrorDetailsLog
                {
                    ThreadName = report.AndroidDetails.ThreadName,
                    StackTrace = report.AndroidDetails.StackTrace
                },
            AppleDetails = report?.AppleDetails == null
                ? null
                : new AppCenterAppleErrorDetailsLog
                {
                    ReporterKey = report.AppleDetails.ReporterKey,
                    Signal = report.AppleDetails.Signal,
                    ExceptionName = report.AppleDetails.ExceptionName,
                    ExceptionReason = report.AppleDetails.ExceptionReason,
                    AppProcessIdentifier = report.AppleDetails.AppProcessIdentifier
                }
        };
    }

    /// <summary>
    /// The arms are tested in order: an Exception gives its Message, null gives "Unknown error",
    /// and anything else gives ToString(). For example, a failure of the string "timeout" returns
    /// "timeout".
    /// </summary>
    internal string GetSendFailureReason(object failure)
    {
        return failure switch
        {
            Exception exception => exception.Message,
            null => "Unknown error",
            _ => failure.ToString()
        };
    }

    /// <summary>
    /// Exceptions fill Message, StackTrace and one level of inner-exception fields, leaving Value
    /// null. Null and non-exception failures fill only FailureType and Value. A nested inner
    /// exception below the first is not recorded.
    /// </summary>
    internal AppCenterSendFailureLog CreateSendFailureLog(object failure)
    {
        return failure switch
        {
            Exception exception => new AppCenterSendFailureLog
            {
                FailureType = exception.GetType().FullName,
                Message = exception.Message,
                StackTrace = exception.StackTrace,
                InnerExceptionType = exception.InnerException?.GetType().FullName,
                InnerExceptionMessage = exception.InnerException?.Message,
                InnerExceptionStackTrace = exception.InnerException?.StackTrace
            },
            null => new AppCenterSendFailureLog
            {
                FailureType = "null",
                Value = "Unknown error"
            },
            _ => new AppCenterSendFailureLog
            {
                FailureType = failure.GetType().FullName,
                Value = failure.ToString()
            }
        };
    }

    private void OnSentErrorReport(object sender, SentErrorReportEventArgs args)
    {
        LogSentErrorReport(args?.Report);
    }

    /// <summary>
    /// The null-conditional access lets a null args object log null for both the report and the
    /// failure.
    /// </summary>
    private void OnFailedToSendErrorReport(object sender, FailedToSendErrorReportEventArgs args)
    {
        LogFailedToSendErrorReport(args?.Report, args?.Exception);
    }

    private readonly Microsoft.Extensions.Logging.ILogger logger;
    private readonly Action<SentErrorReportEventHandler> subscribeSentErrorReport;
    private readonly Action<FailedToSendErrorReportEventHandler> subscribeFailedToSendErrorReport;
    private readonly System.Threading.Lock subscriptionLock;
    /// <summary>
    /// Read and written only while subscriptionLock is held.
    /// </summary>
    private bool hasSubscribed;
}

/// <summary>
/// An immutable snapshot of the ErrorReport fields handed to the logger as one structured argument.
/// </summary>
internal sealed class AppCenterCrashReportLog
{
    public string Id { get; init; }
    public DateTimeOffset? AppStartTime { get; init; }
    public DateTimeOffset? AppErrorTime { get; init; }
    public string StackTrace { get; init; }
    public object Device { get; init; }
    public AppCenterAndroidErrorDetailsLog AndroidDetails { get; init; }
    public AppCenterAppleErrorDetailsLog AppleDetails { get; init; }
}

internal sealed class AppCenterAndroidErrorDetailsLog
{
    public string ThreadName { get; init; }
    public string StackTrace { get; init; }
}

internal sealed class AppCenterAppleErrorDetailsLog
{
    public string ReporterKey { get; init; }
    public string Signal { get; init; }
    public string ExceptionName { get; init; }
    public string ExceptionReason { get; init; }
    /// <summary>
    /// This is a non-nullable uint, so it reads 0 whenever it is not set.
    /// </summary>
    public uint AppProcessIdentifier { get; init; }
}

internal sealed class AppCenterSendFailureLog
{
    public string FailureType { get; init; }
    public string Message { get; init; }
    public string StackTrace { get; init; }
    public string InnerExceptionType { get; init; }
    public string InnerExceptionMessage { get; init; }
    public string InnerExceptionStackTrace { get; init; }
    public string Value { get; init; }
}
