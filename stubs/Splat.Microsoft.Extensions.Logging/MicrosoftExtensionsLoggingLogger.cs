// A stand-in for Splat's MicrosoftExtensionsLoggingLogger: writes Splat log lines to a Microsoft.Extensions.Logging logger.
using MsLogger = global::Microsoft.Extensions.Logging.ILogger;
using MsLogLevel = global::Microsoft.Extensions.Logging.LogLevel;
using global::Microsoft.Extensions.Logging;

namespace Splat.Microsoft.Extensions.Logging;

public sealed class MicrosoftExtensionsLoggingLogger(MsLogger inner) : Splat.ILogger
{
    public Splat.LogLevel Level =>
        inner.IsEnabled(MsLogLevel.Debug) ? Splat.LogLevel.Debug
        : inner.IsEnabled(MsLogLevel.Information) ? Splat.LogLevel.Info
        : inner.IsEnabled(MsLogLevel.Warning) ? Splat.LogLevel.Warn
        : inner.IsEnabled(MsLogLevel.Error) ? Splat.LogLevel.Error
        : Splat.LogLevel.Fatal;

    public void Write(string message, Splat.LogLevel logLevel) => inner.Log(Map(logLevel), "{Message}", message);

    public void Write(Exception exception, string message, Splat.LogLevel logLevel) =>
        inner.Log(Map(logLevel), exception, "{Message}", message);

    public void Write(string message, Type type, Splat.LogLevel logLevel) =>
        inner.Log(Map(logLevel), "{Type}: {Message}", type.Name, message);

    public void Write(Exception exception, string message, Type type, Splat.LogLevel logLevel) =>
        inner.Log(Map(logLevel), exception, "{Type}: {Message}", type.Name, message);

    private static MsLogLevel Map(Splat.LogLevel level) => level switch
    {
        Splat.LogLevel.Debug => MsLogLevel.Debug,
        Splat.LogLevel.Info => MsLogLevel.Information,
        Splat.LogLevel.Warn => MsLogLevel.Warning,
        Splat.LogLevel.Error => MsLogLevel.Error,
        _ => MsLogLevel.Critical
    };
}
