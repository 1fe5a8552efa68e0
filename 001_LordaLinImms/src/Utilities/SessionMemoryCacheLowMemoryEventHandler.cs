using System;

using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Subscribes to <see cref="IMemoryMonitor.LowMemory"/>.
/// </summary>
public sealed class SessionMemoryCacheLowMemoryEventHandler : IDisposable {
    private readonly IMemoryMonitor memoryMonitor;

    /// <param name="memoryMonitor">
    ///     The memory monitor.
    /// </param>
    /// <exception cref="ArgumentNullException">
    ///     One or more arguments is <see langword="null"/>.
    /// </exception>
    public SessionMemoryCacheLowMemoryEventHandler(IMemoryMonitor memoryMonitor)
    {
        this.memoryMonitor = memoryMonitor ?? throw new ArgumentNullException(nameof(memoryMonitor));
        // The handler holds the subscription until it is disposed; without Dispose it stays
        // attached to the monitor.
        memoryMonitor.LowMemory += OnLowMemory;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        memoryMonitor.LowMemory -= OnLowMemory;
    }

    /// <summary>
    /// Low memory clears both the default and user caches, ignoring any save deferral.
    /// </summary>
    private static void OnLowMemory(object? sender, LowMemoryEvent e)
        => SessionMemoryCache.InvalidateCaches();
}
