/*
 * Reports exceptions to Sentry after first writing them to the application log, and drops
 * conflicts (HTTP 409) and cancellations. TrackCrash sends at once at Fatal level. The TrackError
 * overloads send at Error level after a short delay on the thread pool, so they return before the
 * report goes out. Session details can be folded into the tag dictionary, which DoTrackError
 * merges over the exception's own diagnostic properties before capturing. Failures inside
 * reporting go to ExceptionHandler.OnIgnoredException and do not reach the caller.
 */
using System.Globalization;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Sentry;

namespace LordaLin.Imms.Diagnostics {
    public static class CrashHelper {
        /// <summary>
        /// Seconds between logging an Error-level report and sending it; TrackCrash does not wait.
        /// </summary>
        private const double SendingDelaySeconds = 1.1d;
        
        /// <summary>
        /// Sends synchronously on the calling thread with only the session details as tags. Nothing
        /// is logged or sent when the exception is filtered out or the session is null.
        /// </summary>
        public static void TrackCrash(Exception exception, UserSession userSession,
            IEnumerable<SentryAttachment>? attachments = null, bool includeDeviceLog = true) {
            if (!IsTrackableError(exception) || userSession is null) {
                return;
            }
            LogExceptionBeforeSentryUpload(exception, SentryLevel.Fatal);
            DoTrackError(exception, SentryLevel.Fatal, AddSessionDetails(null, userSession), attachments, includeDeviceLog);
        }
        
        public static void TrackError(this Exception exception, IDictionary<string,string>? properties = null, IEnumerable<SentryAttachment>? attachments = null, bool includeDeviceLog = true) {
            if (!IsTrackableError(exception)) {
                return;
            }
            // Logging happens right away, so the log shows the error even if the delayed upload
            // never runs.
            LogExceptionBeforeSentryUpload(exception, SentryLevel.Error);
            // Allows time window for user to take screenshot before sending with it
            Task.Delay(TimeSpan.FromSeconds(SendingDelaySeconds)).ContinueWith(_ =>
                DoTrackError(exception, SentryLevel.Error, properties, attachments, includeDeviceLog), TaskScheduler.Default);
        }
        
        /// <summary>
        /// When a session is given, its details are written into the passed dictionary itself, or a
        /// new one if it is null. The overload without a session then does the delayed send.
        /// </summary>
        public static void TrackError(this Exception exception, UserSession userSession, IDictionary<string,string>? properties = null, 
            IEnumerable<SentryAttachment>? attachments = null, bool includeDeviceLog = true) {
            
            if (!IsTrackableError(exception)) {
                return;
            }

            TrackError(exception, userSession != null ? AddSessionDetails(properties, userSession) : properties, attachments, includeDeviceLog);
        }
        
        /// <summary>
        /// Sets four keys and overwrites any existing values under those names. A blank version or
        /// a missing last-update time is stored as AppResources.UnknownInternal. Returns the same
        /// dictionary instance it was given.
        /// </summary>
        public static IDictionary<string, string> AddSessionDetails(IDictionary<string, string>? properties, UserSession userSession) {
            properties ??= new Dictionary<string, string>();

            if (userSession is null) {
                return properties;
            }
            
            properties["ServerUri"] = userSession.Uri.ToString();
            properties["ServerVersion"] = string.IsNullOrWhiteSpace(userSession.ServerVersionData?.Version) ? AppResources.UnknownInternal : userSession.ServerVersionData.Version;
            properties["ServerVersionLastUpdate"] = userSession.ServerVersionData is { LastUpdate: not null} 
                ? userSession.ServerVersionData.LastUpdate.Value.ToString(CultureInfo.InvariantCulture) : AppResources.UnknownInternal;
            properties["UserId"] = userSession.UserId.ToString();
            
            return properties;
        }
        

        private static void DoTrackError(Exception exception, SentryLevel level, IDictionary<string,string>? properties = null, IEnumerable<SentryAttachment>? attachments = null, bool includeDeviceLog = true) {
            try {
                // The exception's diagnostic properties form the base and caller properties win on
                // equal keys; if both have "UserId", the caller's value is kept. A new dictionary
                // is built, so neither input is changed.
                var errorEntitiesProperties = exception.GetCrashDiagnosticProperties();
                if (errorEntitiesProperties != null) {
                    var mergedProperties = new Dictionary<string, string>(errorEntitiesProperties);
                    if (properties != null) {
                        foreach (var (key, value) in properties) {
                            mergedProperties[key] = value;
                        }
                    }
                    properties = mergedProperties;
                }

                // Both the branch switch and the SDK state must be on; otherwise the merged report
                // is dropped without notice.
                if (BranchBehaviors.IsSentryCrashReportingEnabled && SentrySdk.IsEnabled) {
                    SentrySdk.CaptureException(exception, scope => {
                        scope.Level = level;
                        if (properties != null) {
                            foreach (var (key, value) in properties) {
                                scope.SetTag(key, value);
                            }
                        }
                        if (attachments != null) {
                            foreach (var attachment in attachments) {
                                scope.AddAttachment(attachment);
                            }
                        }
                        // Device log files are added after the caller's attachments, and only when
                        // asked for.
                        if (!includeDeviceLog) {
                            return;
                        }
                        foreach (var attachment in GetErrorAttachmentLogsFiles()) {
                            scope.AddAttachment(attachment);
                        }
                    });
                }
            } catch (Exception ex) {
                // Any failure here, including one from the property merge, is reported as ignored,
                // so reporting never throws to the caller.
                ExceptionHandler.OnIgnoredException(ex);
            }
        }
        
        /// <summary>
        /// Logs the full exception but names the type and message of its cause. Fatal is written as
        /// Critical and every other level as Error.
        /// </summary>
        private static void LogExceptionBeforeSentryUpload(Exception exception, SentryLevel level) {
            var logger = Logging.GetLogger(typeof(CrashHelper));
            var cause = exception.GetExceptionCause();
            var exceptionType = cause.GetType().FullName;
            var exceptionMessage = cause.Message;

            if (level == SentryLevel.Fatal) {
                logger.LogCritical(exception,
                    "Reporting exception to Sentry before upload. Level: {Level}. Exception: {ExceptionType}: {ExceptionMessage}",
                    level, exceptionType, exceptionMessage);
            }
            else {
                logger.LogError(exception,
                    "Reporting exception to Sentry before upload. Level: {Level}. Exception: {ExceptionType}: {ExceptionMessage}",
                    level, exceptionType, exceptionMessage);
            }
        }
        
        /// <summary>
        /// Picks the most recently written log files, one by default, and returns their string form
        /// for attaching. An empty sequence comes back when no ILogFileProvider is registered or
        /// the lookup throws.
        /// </summary>
        private static IEnumerable<string> GetErrorAttachmentLogsFiles(int maxAttachments = 1) {
            try {
                return App.Services.GetService<ILogFileProvider>()?.GetLogFiles()
                    .OrderByDescending(it => it.LastWriteTime)
                    .Take(maxAttachments)
                    .Select(it => it.ToString()) ?? [];
            }
            catch (Exception ex) {
                ExceptionHandler.OnIgnoredException(ex);
                return [];
            }
        }

        /// <summary>
        /// Returns false for null, for a cause that translates to an HTTP 409 Conflict, for any
        /// OperationCanceledException including derived types such as TaskCanceledException, and
        /// when translation yields null.
        /// </summary>
        private static bool IsTrackableError(Exception? e) {
            var originalException = e?.GetExceptionCause().TranslateException();
            return originalException is not HttpStatusCodeException { StatusCode: HttpStatusCode.Conflict }
                   and not OperationCanceledException and not null;
        }
    }
}
