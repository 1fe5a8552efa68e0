/*
 * Declares a source of crash-tracking properties and a Serilog sink contract that adds Start and
 * Stop to event emission and disposal.
 */
using Sentry;
using Sentry.Infrastructure;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace LordaLin.Imms.Diagnostics;

internal interface IHasCrashTrackingProperties
{
    IDictionary<string, string> GetCrashTrackingProperties();
}

internal interface ISerilogSink : ILogEventSink, IDisposable
{
    void Start();
    void Stop();
}
