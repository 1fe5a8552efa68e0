// A stand-in for Splat's UseMicrosoftExtensionsLoggingWithWrappingFullLogger: registers a Splat log manager whose loggers write to an ILoggerFactory.
using global::Microsoft.Extensions.Logging;

namespace Splat.Microsoft.Extensions.Logging;

public static class MutableDependencyResolverExtensions
{
    public static void UseMicrosoftExtensionsLoggingWithWrappingFullLogger(this IMutableDependencyResolver instance, ILoggerFactory loggerFactory)
    {
        var logManager = new FuncLogManager(type =>
            new WrappingFullLogger(new MicrosoftExtensionsLoggingLogger(loggerFactory.CreateLogger(type.FullName ?? type.Name))));
        instance.Register(() => logManager, typeof(ILogManager));
    }
}
