using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Provides a mechanism to capture and log WPF binding errors by intercepting trace output from the WPF binding engine.
/// </summary>
/// <remarks>Use this listener to centralize binding error logging in WPF applications. Once installed, all
/// binding errors reported during runtime will be forwarded to the application's logging framework as error entries.
/// This is useful for diagnosing issues with data binding that might otherwise be lost or difficult to trace in large
/// or complex applications.</remarks>
public sealed class WpfBindingErrorListener : TraceListener
{
    private readonly ILogger logger = Diagnostics.Logging.GetLogger<WpfBindingErrorListener>();
    private readonly StringBuilder buffer = new();

    public override void Write(string? message)
    {
        buffer.Append(message);
    }

    public override void WriteLine(string? message)
    {
        // An empty buffer means the message is a whole line and is logged as is, without copying.
        if (buffer.Length == 0)
        {
            // WPF binding warnings are emitted as one complete trace line.
            logger.LogError(message);
            return;
        }

        // Earlier Write fragments are joined with this line into one log entry.
        Write(message);
        logger.LogError(buffer.ToString());
        buffer.Clear();
    }

    // Sets a listener for logging binding errors at runtime
    public static void Install()
    {
        // Reloads trace settings from configuration before forcing the level, so the Warning level
        // set below is not overwritten.
        PresentationTraceSources.Refresh();
        PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;
        // Guards against adding a second listener when Install is called more than once.
        if (!PresentationTraceSources.DataBindingSource.Listeners
                .OfType<WpfBindingErrorListener>()
                .Any())
        {
            PresentationTraceSources.DataBindingSource.Listeners.Add(new WpfBindingErrorListener());
        }
    }
}
