/*
 * Holds the plain data types shared by the wrench services, together with a connection-state
 * provider that always reports no connection. The device, error and snapshot records are immutable
 * values. The reconciliation result offers factories that replace a null address list with an
 * empty array.
 */
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Pairs a connection state with the device it refers to; Device may be null, as in the
/// Disconnected snapshot below.
/// </summary>
public sealed record SnapOnWrenchTaskConnectionSnapshot(
    SnapOnWrenchTaskConnectionState State,
    SnapOnWrenchDevice? Device);

public sealed class SnapOnWrenchTaskConnectionChangedEventArgs : EventArgs
{
    public SnapOnWrenchTaskConnectionChangedEventArgs(SnapOnWrenchTaskConnectionSnapshot snapshot)
    {
        Snapshot = snapshot;
    }

    public SnapOnWrenchTaskConnectionSnapshot Snapshot { get; }
}

public sealed record SnapOnWrenchDevice(string Name, string Address, ulong AddressLong, bool IsActive);

public sealed record SnapOnWrenchError(string Operation, string Message);

/// <summary>
/// ObservedAddresses is never null when built through Success or Failure.
/// </summary>
public sealed record SnapOnWrenchReconciliationResult(
    bool Succeeded,
    string? Message,
    IReadOnlyList<string> ObservedAddresses)
{
    /// <summary>
    /// A successful result always has a null Message.
    /// </summary>
    public static SnapOnWrenchReconciliationResult Success(
        IReadOnlyList<string>? observedAddresses = null)
    {
        return new SnapOnWrenchReconciliationResult(
            true,
            null,
            observedAddresses ?? Array.Empty<string>());
    }

    /// <summary>
    /// With no addresses given, Failure("x") yields Succeeded false, Message "x" and an empty
    /// address list.
    /// </summary>
    public static SnapOnWrenchReconciliationResult Failure(
        string message,
        IReadOnlyList<string>? observedAddresses = null)
    {
        return new SnapOnWrenchReconciliationResult(
            false,
            message,
            observedAddresses ?? Array.Empty<string>());
    }
}

/// <summary>
/// Reports IsAvailable as false and holds a fixed Disconnected snapshot with no device that never
/// changes.
/// </summary>
public sealed class UnavailableSnapOnWrenchConnectionStateProvider : ISnapOnWrenchConnectionStateProvider
{
    public bool IsAvailable => false;

    public bool AreSdkCommandsSuspended => false;

    public SnapOnWrenchTaskConnectionSnapshot Current { get; } =
        new(SnapOnWrenchTaskConnectionState.Disconnected, null);

#pragma warning disable CS0067
    public event EventHandler<SnapOnWrenchTaskConnectionChangedEventArgs>? ConnectionStateChanged;
#pragma warning restore CS0067
}
