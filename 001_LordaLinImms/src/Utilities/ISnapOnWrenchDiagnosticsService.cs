/*
 * Defines the contract for talking to a SnapOn wrench, covering device scanning, connecting and
 * disconnecting, reconciling after a disconnect, pulling offline torque records, reading, writing,
 * deleting and activating presets, reading wrench snapshots and configuring torque alerts.
 * Scanning and offline fetches report through caller-supplied callbacks, while the other
 * operations return tasks whose results carry success or failure. Connection changes and live
 * torque readings arrive through events. The interface also supplies a default guarded activation
 * overload that checks cancellation and a caller predicate before delegating to the plain
 * activation method.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public interface ISnapOnWrenchDiagnosticsService
{
    /// <summary>
    /// Raised when the wrench connection changes; implementations may never raise it.
    /// </summary>
    event EventHandler<SnapOnWrenchConnectionChangedEventArgs> ConnectionChanged;

    event EventHandler<SnapOnTorqueRecordEventArgs> LiveTorqueRecordReceived;

    string GetApiVersion();

    /// <summary>
    /// Returns nothing: each discovered device and each scan error is handed to its callback as it
    /// happens, and StopScanAsync ends the scan.
    /// </summary>
    void StartScan(Action<SnapOnWrenchDevice> deviceDiscovered, Action<SnapOnWrenchError> errorReceived);

    Task StopScanAsync(CancellationToken ct = default);

    Task ConnectAsync(SnapOnWrenchDevice device, CancellationToken ct = default);

    Task DisconnectAsync(CancellationToken ct = default);

    Task<SnapOnWrenchReconciliationResult> ReconcileDisconnectedAsync(CancellationToken ct = default);

    /// <summary>
    /// Records and errors are delivered through the callbacks rather than a returned collection, so
    /// the caller gathers them itself.
    /// </summary>
    void FetchOfflineTorqueRecords(
        Action<SnapOnTorqueRecord> recordReceived,
        Action<SnapOnWrenchError> errorReceived);

    Task<SnapOnWrenchOperationResult> WritePresetAsync(
        SnapOnWrenchPresetWriteRequest request,
        CancellationToken ct = default);

    /// <summary>
    /// The tuple pairs the preset data with an operation result, so callers should check Result
    /// before trusting Request.
    /// </summary>
    Task<(SnapOnWrenchPresetWriteRequest Request, SnapOnWrenchOperationResult Result)> ReadPresetAsync(
        int presetId,
        CancellationToken ct = default);

    Task<(SnapOnWrenchSnapshot Snapshot, SnapOnWrenchOperationResult Result)> ReadWrenchSnapshotAsync(
        CancellationToken ct = default);

    /// <summary>
    /// Takes the connection the caller expects, so the read can be tied to that snapshot.
    /// </summary>
    Task<SnapOnWrenchConnectionProfileReadResult> ReadWrenchConnectionProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        CancellationToken ct = default);

    Task<(SnapOnWrenchSnapshot Snapshot, SnapOnWrenchOperationResult Result)> ReadWrenchProgrammingSnapshotAsync(
        CancellationToken ct = default);

    Task<SnapOnWrenchOperationResult> DeletePresetAsync(
        int presetId,
        CancellationToken ct = default);

    Task<(IReadOnlyList<SnapOnWrenchPresetSlot> Slots, SnapOnWrenchOperationResult Result)> ReadAllPresetSlotsAsync(
        CancellationToken ct = default);

    Task<SnapOnWrenchOperationResult> SetActivePresetAsync(
        int presetId,
        CancellationToken ct = default);

    Task<SnapOnTorqueAlertConfigurationResult> ConfigureTorqueAlertsAsync(
        CancellationToken ct = default);

    /// <summary>
    /// Sends a complete programming command only while the caller is still current.
    /// No activation command is sent when the predicate fails.
    /// </summary>
    Task<SnapOnWrenchOperationResult> SetActivePresetAsync(
        int presetId,
        Func<bool> isCurrent,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(isCurrent);
        // The check runs once, before delegating; if the predicate turns false after this point,
        // the activation command still goes out.
        if (ct.IsCancellationRequested || !isCurrent())
        {
            return Task.FromResult(SnapOnWrenchOperationResult.Failure("Activation is no longer current."));
        }

        // CancellationToken.None is passed on purpose, so a command that has passed the check is
        // sent whole rather than cancelled partway.
        return SetActivePresetAsync(presetId, CancellationToken.None);
    }
}
