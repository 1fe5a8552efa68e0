/*
 * Declares the user32 and kernel32 functions the program calls through P/Invoke, plus the
 * MEMORYSTATUSEX class that GlobalMemoryStatusEx fills with memory figures.
 */
using System.Runtime.InteropServices;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// The Win32 calls the program makes (user32, kernel32).
/// </summary>
internal static class Win32NativeMethods
{
    /// <summary>
    /// Returns false when Windows refuses to bring the window to the front.
    /// </summary>
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// True while the window is minimized.
    /// </summary>
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsIconic(IntPtr hWnd);

    /// <summary>
    /// The result says whether the window was visible before the call; it does not report success.
    /// </summary>
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Gives IntPtr.Zero when the calling thread has no active window.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern IntPtr GetActiveWindow();

    /// <summary>
    /// Gives IntPtr.Zero when the process has no console.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern IntPtr GetConsoleWindow();

    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error tell why a false result failed.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX lpBuffer);

    /// <summary>
    /// Filled by GlobalMemoryStatusEx; a class so that it is passed by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public sealed class MEMORYSTATUSEX
    {
        /// <summary>
        /// The size must be set before the call, or GlobalMemoryStatusEx fails.
        /// </summary>
        public uint dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>();
        /// <summary>
        /// Percentage of physical memory in use, from 0 to 100.
        /// </summary>
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }
}
