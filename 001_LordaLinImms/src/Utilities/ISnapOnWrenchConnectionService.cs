/*
 * Declares the wrench connection service. It scans for devices, connects and disconnects,
 * reconciles after a disconnect, and reads or refreshes a device profile for an expected
 * connection snapshot. Current, IsAvailable, AreSdkCommandsSuspended and ConnectionStateChanged
 * have the same signatures as ISnapOnWrenchConnectionStateProvider. The profile and cache members
 * match ISnapOnWrenchDeviceProfileService, though neither interface is inherited.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public interface ISnapOnWrenchConnectionService
{
    SnapOnWrenchTaskConnectionSnapshot Current { get; }
    bool IsAvailable { get; }
    bool AreSdkCommandsSuspended { get; }

    event EventHandler<SnapOnWrenchConnectionChangedEventArgs>? ConnectionChanged;
    event EventHandler<SnapOnWrenchTaskConnectionChangedEventArgs>? ConnectionStateChanged;

    /// <summary>
    /// StartScan returns immediately and reports results only through the two callbacks; stopping
    /// goes through the separate async StopScanAsync.
    /// </summary>
    void StartScan(Action<SnapOnWrenchDevice> deviceDiscovered, Action<SnapOnWrenchError> errorReceived);
    Task StopScanAsync(CancellationToken ct = default);

    Task ConnectAsync(SnapOnWrenchDevice device, CancellationToken ct = default);
    Task DisconnectAsync(CancellationToken ct = default);

    Task<SnapOnWrenchReconciliationResult> ReconcileDisconnectedAsync(CancellationToken ct = default);

    Task<SnapOnWrenchConnectionProfileReadResult> GetProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        CancellationToken ct = default);

    Task<SnapOnWrenchConnectionProfileReadResult> RefreshProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        CancellationToken ct = default);

    BteCachedDeviceInformation? GetCachedDeviceInformation(string address);
    SnapOnWrenchUnitPrecision? GetCachedUnitPrecision(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        string? expectedSerialNumber);
}
