using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Prefers the window Win32 reports as active; otherwise falls back to the main window, then to any
/// loaded, visible window.
/// </summary>
public static class ApplicationExtensions {
    /// <summary>
    /// Attempts to identify the window associated with the current Application instance.
    /// </summary>
    /// <param name="app">The WPF Application instance.</param>
    /// <returns>The active Window, or the first Window in the collection.</returns>
    public static Window? GetActiveWindow(this Application app) {
        if (app == null)
            throw new ArgumentNullException(nameof(app));

        // 1. Ask Win32 directly for the active window handle
        nint activeHwnd = Win32NativeMethods.GetActiveWindow();

        // GetActiveWindow returns zero when this thread owns no active window, for example when
        // another application has focus.
        if (activeHwnd != IntPtr.Zero) {
            // Find the WPF Window that owns this HWND
            Window? activeWpfWindow = app.Windows
                .OfType<Window>()
                .FirstOrDefault(it => IsValidWindow(it)
                    && new WindowInteropHelper(it).Handle == activeHwnd);

            if (activeWpfWindow != null)
                return activeWpfWindow;
        }

        // 2. Fallback: visible window for this process
        if (!IsValidWindow(app.MainWindow)) {

            // hidden or the properties don't indicate it's ready for prime time.
            // Just get something - anything.
            return app.Windows.OfType<Window>().FirstOrDefault(IsValidWindow);
        }

        return app.MainWindow;
    }

    internal static bool IsValidWindow(Window? window)
    {
        return window != null
            && window.IsLoaded
            && window.Visibility == Visibility.Visible;
    }
}
