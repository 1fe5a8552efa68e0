/*
 * Wraps another wrench diagnostics service so that the preset, snapshot, connection-profile and
 * torque-alert calls run one at a time. Each such call takes a single-slot SemaphoreSlim, awaits
 * the inner call and releases the slot in a finally block, even when the inner call throws.
 * Events, scanning, connect, disconnect, reconcile and offline-record fetching pass straight
 * through without the gate, so they can overlap a gated operation. The gate belongs to this
 * wrapper instance, so only calls made through the same wrapper are serialized.
 */
namespace LordaLin.Imms.Utilities;

public sealed class SerializedSnapOnWrenchDiagnosticsService(
   ISnapOnWrenchDiagnosticsService inner) : ISnapOnWrenchDiagnosticsService {
   /// <summary>
   /// A null inner service fails at construction rather than on first use.
   /// </summary>
   private readonly ISnapOnWrenchDiagnosticsService inner = inner ?? throw new ArgumentNullException(nameof(inner));
   /// <summary>
   /// With one slot, a second gated call waits in WaitAsync until the first releases it. Cancelling
   /// ct during that wait throws OperationCanceledException before the inner call is ever entered.
   /// </summary>
   private readonly SemaphoreSlim operationGate = new(1, 1);

   /// <summary>
   /// Handlers are attached to the inner service's event directly, so notifications get no
   /// serialization or filtering here.
   /// </summary>
   public event EventHandler<SnapOnWrenchConnectionChangedEventArgs>? ConnectionChanged {
      add => inner.ConnectionChanged += value;
      remove => inner.ConnectionChanged -= value;
   }

   public event EventHandler<SnapOnTorqueRecordEventArgs>? LiveTorqueRecordReceived {
      add => inner.LiveTorqueRecordReceived += value;
      remove => inner.LiveTorqueRecordReceived -= value;
   }

   public string GetApiVersion() => inner.GetApiVersion();

   public void StartScan(
      Action<SnapOnWrenchDevice> deviceDiscovered,
      Action<SnapOnWrenchError> errorReceived) =>
      inner.StartScan(deviceDiscovered, errorReceived);

   public Task StopScanAsync(CancellationToken ct = default) => inner.StopScanAsync(ct);

   public Task ConnectAsync(SnapOnWrenchDevice device, CancellationToken ct = default) => inner.ConnectAsync(device, ct);

   public Task DisconnectAsync(CancellationToken ct = default) => inner.DisconnectAsync(ct);

   public Task<SnapOnWrenchReconciliationResult>
      ReconcileDisconnectedAsync(CancellationToken ct = default) => inner.ReconcileDisconnectedAsync(ct);

   public void FetchOfflineTorqueRecords(
      Action<SnapOnTorqueRecord> recordReceived,
      Action<SnapOnWrenchError> errorReceived) =>
      inner.FetchOfflineTorqueRecords(recordReceived, errorReceived);

   public async Task<SnapOnWrenchOperationResult> WritePresetAsync(
      SnapOnWrenchPresetWriteRequest request,
      CancellationToken ct = default) {
      // The wait sits before try so that a cancelled wait never reaches Release. Releasing a slot
      // that was never taken would either throw SemaphoreFullException or let two operations run
      // at once.
      await this.operationGate.WaitAsync(ct);
      try {
         return await this.inner.WritePresetAsync(request, ct);
      } finally {
         this.operationGate.Release();
      }
   }

   public async Task<(SnapOnWrenchPresetWriteRequest Request, SnapOnWrenchOperationResult Result)>
      ReadPresetAsync(int presetId, CancellationToken ct = default) {
      await this.operationGate.WaitAsync(ct);
      try {
         return await this.inner.ReadPresetAsync(presetId, ct);
      } finally {
         this.operationGate.Release();
      }
   }

   public async Task<(SnapOnWrenchSnapshot Snapshot, SnapOnWrenchOperationResult Result)>
      ReadWrenchSnapshotAsync(CancellationToken ct = default) {
      await this.operationGate.WaitAsync(ct);
      try {
         return await this.inner.ReadWrenchSnapshotAsync(ct);
      } finally {
         this.operationGate.Release();
      }
   }

   public async Task<SnapOnWrenchConnectionProfileReadResult>
      ReadWrenchConnectionProfileAsync(
         SnapOnWrenchTaskConnectionSnapshot expectedConnection,
         CancellationToken ct = default) {
      await this.operationGate.WaitAsync(ct);
      try {
         return await this.inner.ReadWrenchConnectionProfileAsync(expectedConnection, ct);
      } finally {
         this.operationGate.Release();
      }
   }

   public async Task<(SnapOnWrenchSnapshot Snapshot, SnapOnWrenchOperationResult Result)>
      ReadWrenchProgrammingSnapshotAsync(CancellationToken ct = default) {
      await this.operationGate.WaitAsync(ct);
      try {
         return await this.inner.ReadWrenchProgrammingSnapshotAsync(ct);
      } finally {
         this.operationGate.Release();
      }
   }

   public async Task<SnapOnWrenchOperationResult> DeletePresetAsync(
      int presetId,
      CancellationToken ct = default) {
      await this.operationGate.WaitAsync(ct);
      try {
         return await this.inner.DeletePresetAsync(presetId, ct);
      } finally {
         this.operationGate.Release();
      }
   }

   public async Task<(IReadOnlyList<SnapOnWrenchPresetSlot> Slots, SnapOnWrenchOperationResult Result)>
      ReadAllPresetSlotsAsync(CancellationToken ct = default) {
      await this.operationGate.WaitAsync(ct);
      try {
         return await this.inner.ReadAllPresetSlotsAsync(ct);
      } finally {
         this.operationGate.Release();
      }
   }

   public async Task<SnapOnWrenchOperationResult> SetActivePresetAsync(
      int presetId,
      CancellationToken ct = default) {
      await this.operationGate.WaitAsync(ct);
      try {
         return await this.inner.SetActivePresetAsync(presetId, ct);
      } finally {
         this.operationGate.Release();
      }
   }

   /// <summary>
   /// isCurrent is checked only after the gate is won, so a request that went stale while queued
   /// behind another operation is refused with a Failure result rather than an exception.
   /// </summary>
   public async Task<SnapOnWrenchOperationResult> SetActivePresetAsync(
      int presetId,
      Func<bool> isCurrent,
      CancellationToken ct = default) {
      ArgumentNullException.ThrowIfNull(isCurrent);
      await this.operationGate.WaitAsync(ct);
      try {
         // A cancellation seen here also yields the Failure result instead of an
         // OperationCanceledException.
         if (ct.IsCancellationRequested || !isCurrent()) {
            return SnapOnWrenchOperationResult.Failure(
               "Activation is no longer current.");
         }
         // Once the activation starts it gets CancellationToken.None, so ct can stop it only while
         // it waits for the gate or before the check above.
         return await this.inner.SetActivePresetAsync(presetId, CancellationToken.None);
      } finally {
         this.operationGate.Release();
      }
   }

   public async Task<SnapOnTorqueAlertConfigurationResult>
      ConfigureTorqueAlertsAsync(CancellationToken ct = default) {
      await this.operationGate.WaitAsync(ct);
      try {
         return await this.inner.ConfigureTorqueAlertsAsync(ct);
      } finally {
         this.operationGate.Release();
      }
   }
}
