using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace LordaLin.Imms.Diagnostics {
    public static class Logging {
        /// <summary>
        /// Until a factory is assigned, every logger discards its output.
        /// </summary>
        public static Func<ILoggerFactory> FactoryProvider { get; set; } = () => NullLoggerFactory.Instance;
        /// <summary>
        /// The provider is read on each call, so loggers created before setup stay null loggers.
        /// </summary>
        public static ILoggerFactory Factory => FactoryProvider();

        public static ILogger GetLogger(string name) => Factory.CreateLogger(name);
        
        public static ILogger GetLogger(Type type) => Factory.CreateLogger(type.FullName!);
        
        public static ILogger<T> GetLogger<T>() => Factory.CreateLogger<T>();

        /// <summary>
        /// A logger named after the runtime type of the caller (used as this.GetLogger()).
        /// </summary>
        public static ILogger GetLogger(this object source) => GetLogger(source.GetType());

        /// <summary>
        /// A log scope named after the calling method, ended when the returned handle is disposed.
        /// </summary>
        public static IDisposable? BeginMethodScope(this ILogger logger, [System.Runtime.CompilerServices.CallerMemberName] string method = "") =>
            logger.BeginScope("{Method}", method);
    }
}
