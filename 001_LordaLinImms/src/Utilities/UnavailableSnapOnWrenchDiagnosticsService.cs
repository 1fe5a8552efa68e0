using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public sealed class UnavailableSnapOnWrenchDiagnosticsService : ISnapOnWrenchDiagnosticsService
{
    /// <summary>
    /// This single message is used both for every thrown exception and for each alert setting
    /// result.
    /// </summary>
    private const string UnsupportedMessage = "SnapOn wrench diagnostics is unavailable on this platform.";

#pragma warning disable CS0067
    /// <summary>
    /// Neither event is ever raised here, so subscribers never receive connection or torque
    /// notifications.
    /// </summary>
    public event EventHandler<SnapOnWrenchConnectionChangedEventArgs>? ConnectionChanged;
#pragma warning restore CS0067

#pragma warning disable CS0067
    public event EventHandler<SnapOnTorqueRecordEventArgs>? LiveTorqueRecordReceived;
#pragma warning restore CS0067

    /// <summary>
    /// Returns a fixed text rather than throwing, so version display keeps working.
    /// </summary>
    public string GetApiVersion() => "Unavailable";

    public void StartScan(
        Action<SnapOnWrenchDevice> deviceDiscovered,
        Action<SnapOnWrenchError> errorReceived)
    {
        // The throw happens synchronously, before any callback can run.
        throw new NotSupportedException(UnsupportedMessage);
    }

    /// <summary>
    /// Stopping and disconnecting succeed as no-ops, so shutdown paths can call them without
    /// guarding.
    /// </summary>
    public Task StopScanAsync(CancellationToken ct = default) => Task.CompletedTask;

    public Task ConnectAsync(SnapOnWrenchDevice device, CancellationToken ct = default)
    {
        throw new NotSupportedException(UnsupportedMessage);
    }

    public Task DisconnectAsync(CancellationToken ct = default) => Task.CompletedTask;

    public Task<SnapOnWrenchReconciliationResult> ReconcileDisconnectedAsync(
        CancellationToken ct = default)
    {
        // Reports success with an empty address list, since no wrench can be connected here.
        return Task.FromResult(SnapOnWrenchReconciliationResult.Success());
    }

    public void FetchOfflineTorqueRecords(
        Action<SnapOnTorqueRecord> recordReceived,
        Action<SnapOnWrenchError> errorReceived)
    {
        // Thrown directly rather than reported through errorReceived.
        throw new NotSupportedException(UnsupportedMessage);
    }

    public Task<SnapOnWrenchOperationResult> WritePresetAsync(
        SnapOnWrenchPresetWriteRequest request,
        CancellationToken ct = default)
    {
        throw new NotSupportedException(UnsupportedMessage);
    }

    public Task<(SnapOnWrenchPresetWriteRequest Request, SnapOnWrenchOperationResult Result)> ReadPresetAsync(
        int presetId,
        CancellationToken ct = default)
    {
        throw new NotSupportedException(UnsupportedMessage);
    }

    public Task<(SnapOnWrenchSnapshot Snapshot, SnapOnWrenchOperationResult Result)> ReadWrenchSnapshotAsync(
        CancellationToken ct = default)
    {
        throw new NotSupportedException(UnsupportedMessage);
    }

    public Task<SnapOnWrenchConnectionProfileReadResult> ReadWrenchConnectionProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        CancellationToken ct = default)
    {
        throw new NotSupportedException(UnsupportedMessage);
    }

    public Task<(SnapOnWrenchSnapshot Snapshot, SnapOnWrenchOperationResult Result)> ReadWrenchProgrammingSnapshotAsync(
        CancellationToken ct = default)
    {
        throw new NotSupportedException(UnsupportedMessage);
    }

    public Task<SnapOnWrenchOperationResult> DeletePresetAsync(
        int presetId,
        CancellationToken ct = default)
    {
        throw new NotSupportedException(UnsupportedMessage);
    }

    public Task<(IReadOnlyList<SnapOnWrenchPresetSlot> Slots, SnapOnWrenchOperationResult Result)> ReadAllPresetSlotsAsync(
        CancellationToken ct = default)
    {
        throw new NotSupportedException(UnsupportedMessage);
    }

    public Task<SnapOnWrenchOperationResult> SetActivePresetAsync(
        int presetId,
        CancellationToken ct = default)
    {
        // Because this method throws instead of returning a faulted task, the interface's guarded
        // overload also throws synchronously once its check passes. When the check fails, that
        // overload returns its failure result without reaching this method.
        throw new NotSupportedException(UnsupportedMessage);
    }

    public Task<SnapOnTorqueAlertConfigurationResult> ConfigureTorqueAlertsAsync(
        CancellationToken ct = default)
    {
        // Answers with a result instead of throwing, listing GreenLed, TargetBeep and Vibration
        // each as Unsupported with the shared message, so callers can show the status of every
        // setting.
        return Task.FromResult(SnapOnTorqueAlertConfigurationResult.PartialUnsupported(
            [
                new SnapOnTorqueAlertSettingResult(
                    SnapOnTorqueAlertSetting.GreenLed,
                    SnapOnTorqueAlertSettingStatus.Unsupported,
                    UnsupportedMessage),
                new SnapOnTorqueAlertSettingResult(
                    SnapOnTorqueAlertSetting.TargetBeep,
                    SnapOnTorqueAlertSettingStatus.Unsupported,
                    UnsupportedMessage),
                new SnapOnTorqueAlertSettingResult(
                    SnapOnTorqueAlertSetting.Vibration,
                    SnapOnTorqueAlertSettingStatus.Unsupported,
                    UnsupportedMessage)
            ],
            UnsupportedMessage));
    }
}
