/*
 * Gives callers one connection API for the wrench by forwarding each call and event to one of
 * three injected services; it keeps no state of its own. Scanning, connecting, disconnecting,
 * reconciliation and the `ConnectionChanged` event go to the diagnostics service. `Current`,
 * availability, command suspension and `ConnectionStateChanged` come from the state provider.
 * Profile reads and cached device data go to the profile service, which is handed the caller's
 * expected connection snapshot.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Services;

public sealed class SnapOnWrenchConnectionService : ISnapOnWrenchConnectionService
{
    private readonly ISnapOnWrenchDiagnosticsService diagnosticsService;
    private readonly ISnapOnWrenchConnectionStateProvider connectionStateProvider;
    private readonly ISnapOnWrenchDeviceProfileService deviceProfileService;

    public SnapOnWrenchConnectionService(
        ISnapOnWrenchDiagnosticsService diagnosticsService,
        ISnapOnWrenchConnectionStateProvider connectionStateProvider,
        ISnapOnWrenchDeviceProfileService deviceProfileService)
    {
        // The null checks run at construction, so every later forwarding call can use the three
        // services without checking for null.
        this.diagnosticsService = diagnosticsService ?? throw new ArgumentNullException(nameof(diagnosticsService));
        this.connectionStateProvider = connectionStateProvider ?? throw new ArgumentNullException(nameof(connectionStateProvider));
        this.deviceProfileService = deviceProfileService ?? throw new ArgumentNullException(nameof(deviceProfileService));
    }

    /// <summary>
    /// Each read goes to the state provider, so two reads in a row may return different snapshots
    /// if the connection changes between them.
    /// </summary>
    public SnapOnWrenchTaskConnectionSnapshot Current => connectionStateProvider.Current;

    public bool IsAvailable => connectionStateProvider.IsAvailable;

    public bool AreSdkCommandsSuspended => connectionStateProvider.AreSdkCommandsSuspended;

    /// <summary>
    /// Handlers are attached directly to the diagnostics service's event, so removing one here only
    /// works when the same delegate instance is passed to `remove`.
    /// </summary>
    public event EventHandler<SnapOnWrenchConnectionChangedEventArgs>? ConnectionChanged
    {
        add => diagnosticsService.ConnectionChanged += value;
        remove => diagnosticsService.ConnectionChanged -= value;
    }

    /// <summary>
    /// Works like `ConnectionChanged`, but handlers attach to the state provider's event rather
    /// than the diagnostics service's.
    /// </summary>
    public event EventHandler<SnapOnWrenchTaskConnectionChangedEventArgs>? ConnectionStateChanged
    {
        add => connectionStateProvider.ConnectionStateChanged += value;
        remove => connectionStateProvider.ConnectionStateChanged -= value;
    }

    /// <summary>
    /// Discovered devices and errors reach the caller only through these callbacks, as the
    /// diagnostics service raises them; nothing is returned or buffered here.
    /// </summary>
    public void StartScan(Action<SnapOnWrenchDevice> deviceDiscovered, Action<SnapOnWrenchError> errorReceived)
    {
        diagnosticsService.StartScan(deviceDiscovered, errorReceived);
    }

    public Task StopScanAsync(CancellationToken ct = default) => diagnosticsService.StopScanAsync(ct);

    public Task ConnectAsync(SnapOnWrenchDevice device, CancellationToken ct = default)
        => diagnosticsService.ConnectAsync(device, ct);

    public Task DisconnectAsync(CancellationToken ct = default) => diagnosticsService.DisconnectAsync(ct);

    public Task<SnapOnWrenchReconciliationResult> ReconcileDisconnectedAsync(CancellationToken ct = default)
        => diagnosticsService.ReconcileDisconnectedAsync(ct);

    /// <summary>
    /// The caller's expected connection snapshot is passed through unchanged, so the profile
    /// service can compare it with the live connection.
    /// </summary>
    public Task<SnapOnWrenchConnectionProfileReadResult> GetProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        CancellationToken ct = default)
        => deviceProfileService.GetProfileAsync(expectedConnection, ct);

    public Task<SnapOnWrenchConnectionProfileReadResult> RefreshProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        CancellationToken ct = default)
        => deviceProfileService.RefreshProfileAsync(expectedConnection, ct);

    /// <summary>
    /// Cached device information is looked up by device address only, with no connection snapshot
    /// involved.
    /// </summary>
    public BteCachedDeviceInformation? GetCachedDeviceInformation(string address)
        => deviceProfileService.GetCachedDeviceInformation(address);

    public SnapOnWrenchUnitPrecision? GetCachedUnitPrecision(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        string expectedSerialNumber)
        => deviceProfileService.GetCachedUnitPrecision(expectedConnection, expectedSerialNumber);
}
