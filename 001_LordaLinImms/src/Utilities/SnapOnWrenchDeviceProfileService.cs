/*
 * Caches each wrench's BTE device profile in the app settings store, keyed by its normalized
 * address, and guards every read and write with a connection epoch. The constructor subscribes to
 * the connection provider. Each change in connected state or address bumps the epoch under _gate.
 * ReadProfileAsync captures the epoch first. It may return a fresh cache entry; otherwise it
 * queues diagnostics reads through _refreshGate, rechecks the epoch after every await, and writes
 * the cache only while holding _gate with the epoch unchanged. The synchronous getters read only
 * the store. Dispose bumps the epoch so reads still in flight return the retired result.
 */
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public sealed class SnapOnWrenchDeviceProfileService : ISnapOnWrenchDeviceProfileService, IDisposable
{
    /// <summary>
    /// LoadEnvelope rejects any stored envelope whose version differs, so changing this value makes
    /// every existing entry unreadable.
    /// </summary>
    private const int CurrentSchemaVersion = 2;
    /// <summary>
    /// The full store key is this prefix plus the normalized address, e.g. " aa:bb " becomes the
    /// prefix plus "AA:BB".
    /// </summary>
    private const string KeyPrefix = "SnapOnWrenchDeviceProfile:v1:";

    private readonly ILogger _logger;
    private readonly ISnapOnWrenchDiagnosticsService _diagnosticsService;
    private readonly ISnapOnWrenchConnectionStateProvider _connectionStateProvider;
    private readonly AppSettings _appSettings;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Kept in a field so Dispose unsubscribes the same delegate instance that was subscribed.
    /// </summary>
    private readonly EventHandler<SnapOnWrenchTaskConnectionChangedEventArgs> _connectionStateChangedHandler;
    /// <summary>
    /// Incremented on each effective connection change and on Dispose. A read captures it and
    /// compares it later to detect that the connection moved on while it waited. Guarded by _gate,
    /// like the three fields below.
    /// </summary>
    private long _connectionEpoch;
    private bool _connected;
    private string? _connectedAddress;
    private bool _disposed;
    /// <summary>
    /// Set by the first handled provider event so the constructor will not overwrite newer state
    /// with its earlier snapshot.
    /// </summary>
    private bool _observedProviderEvent;
    private readonly Lock _gate = new();
    /// <summary>
    /// Admits one diagnostics read at a time for all addresses, and lets queued GetProfileAsync
    /// callers reuse an entry just written by the holder.
    /// </summary>
    private readonly SemaphoreSlim _refreshGate = new(1, 1);

    public SnapOnWrenchDeviceProfileService(
        ISnapOnWrenchDiagnosticsService diagnosticsService,
        ISnapOnWrenchConnectionStateProvider connectionStateProvider,
        AppSettings appSettings,
        TimeProvider timeProvider,
        ILogger<SnapOnWrenchDeviceProfileService> logger)
    {
        _diagnosticsService = diagnosticsService ?? throw new ArgumentNullException(nameof(diagnosticsService));
        _connectionStateProvider = connectionStateProvider ?? throw new ArgumentNullException(nameof(connectionStateProvider));
        _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _connectionStateChangedHandler = OnConnectionStateChanged;
        // Subscribing before reading Current means no change is missed. If an event lands between
        // these two steps, its snapshot is newer, and the check below skips the initial one.
        _connectionStateProvider.ConnectionStateChanged += _connectionStateChangedHandler;
        var snapshot = _connectionStateProvider.Current;
        lock (_gate)
        {
            if (!_observedProviderEvent)
            {
                ApplyConnectionSnapshotUnlocked(snapshot);
            }
        }
    }

    public Task<SnapOnWrenchConnectionProfileReadResult> GetProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot? expectedConnection,
        CancellationToken ct = default)
    {
        return ReadProfileAsync(expectedConnection, useFreshCache: true, ct);
    }

    public Task<SnapOnWrenchConnectionProfileReadResult> RefreshProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot? expectedConnection,
        CancellationToken ct = default)
    {
        return ReadProfileAsync(expectedConnection, useFreshCache: false, ct);
    }

    private async Task<SnapOnWrenchConnectionProfileReadResult> ReadProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot? expectedConnection,
        bool useFreshCache,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        ObjectDisposedException.ThrowIf(_disposed, this);
        // With no argument the provider's current snapshot is used, which then passes the
        // reference-equality test in MatchesCurrent if it is still current.
        expectedConnection ??= _connectionStateProvider.Current;

        if (!_connectionStateProvider.IsAvailable)
        {
            // Service-unavailable is "skip — no BTE session to read", not a
            // connection change. Delegate untouched.
            return await _diagnosticsService
                .ReadWrenchConnectionProfileAsync(expectedConnection, ct)
                .ConfigureAwait(false);
        }

        var normalizedAddress = NormalizeAddress(expectedConnection?.Device?.Address);
        var cacheKey = normalizedAddress is null ? null : KeyPrefix + normalizedAddress;
        // Fails when the expected connection is not Connected, is not the provider's current
        // object, or has a different address; no device read is attempted.
        if (!TryCaptureEpoch(expectedConnection, normalizedAddress, out var epoch))
        {
            return RetiredResult();
        }

        // Fast path that skips _refreshGate. IsCurrent is checked after the store read because the
        // connection could change during it.
        if (useFreshCache &&
            cacheKey is not null &&
            TryLoadFresh(cacheKey, normalizedAddress!, out var cached) &&
            IsCurrent(expectedConnection, normalizedAddress, epoch))
        {
            ct.ThrowIfCancellationRequested();
            return cached!;
        }

        await _refreshGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            ct.ThrowIfCancellationRequested();
            // The connection may have changed while this call was queued behind another read.
            if (!IsCurrent(expectedConnection, normalizedAddress, epoch))
            {
                return RetiredResult();
            }

            // A read that held the gate just before may have stored a fresh entry, so a queued
            // GetProfileAsync reuses it instead of reading the device again.
            if (useFreshCache &&
                cacheKey is not null &&
                TryLoadFresh(cacheKey, normalizedAddress!, out cached) &&
                IsCurrent(expectedConnection, normalizedAddress, epoch))
            {
                ct.ThrowIfCancellationRequested();
                return cached!;
            }

            var readResult = await _diagnosticsService
                .ReadWrenchConnectionProfileAsync(expectedConnection, ct)
                .ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();
            // A result read for a connection that has since changed is discarded rather than
            // returned or cached.
            if (!IsCurrent(expectedConnection, normalizedAddress, epoch))
            {
                return RetiredResult();
            }
            // Reads that are unfinished, failed, incomplete, or have no address are returned as-is
            // without caching; any earlier cache entry stays in place.
            if (cacheKey is null || !readResult.IsComplete || readResult.Result?.Succeeded != true || !IsComplete(readResult.Snapshot))
            {
                return readResult;
            }

            // One timestamp serves both as the snapshot's read time and as the envelope's refresh
            // time, so cache age in TryLoadFresh counts from this read.
            var value = _timeProvider.GetUtcNow();
            // The returned snapshot keeps only the field set that is persisted, and IsComplete is
            // set to true.
            var profile = ToPersistedProfile(readResult.Snapshot!, value);
            var persistedResult = readResult with { Snapshot = profile, IsComplete = true };
            lock (_gate)
            {
                ct.ThrowIfCancellationRequested();
                // Rechecked while holding _gate so the epoch cannot change between this check and
                // the write. A Dispose or connection change either comes first, and the write is
                // skipped, or comes after it.
                if (_disposed || epoch != _connectionEpoch || !MatchesCurrent(expectedConnection, normalizedAddress))
                {
                    return RetiredResult();
                }

                try
                {
                    // If this write throws, the failure is logged below and the fresh result is
                    // still returned.
                    _appSettings.Store.Set(
                        cacheKey,
                        new SnapOnWrenchDeviceProfileEnvelope(
                            CurrentSchemaVersion,
                            normalizedAddress!,
                            ToEnvelopeProfile(profile),
                            value));
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Cache persistence is best-effort. Manual refresh still succeeds.
                    _logPersistenceFailure(_logger, ex);
                }
            }
            return persistedResult;
        }
        finally
        {
            // Released in finally so a cancellation or exception never leaves later reads blocked.
            _refreshGate.Release();
        }
    }

    /// <summary>
    /// Synchronously reads the persisted BTE identity and torque range for an address
    /// without starting a connection. Returns null when no valid entry is stored.
    /// </summary>
    public BteCachedDeviceInformation? GetCachedDeviceInformation(string? address)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // A null or blank address returns null without touching the store.
        var normalizedAddress = NormalizeAddress(address);
        if (normalizedAddress is null)
        {
            return null;
        }

        try
        {
            // No age check is made here, so an entry of any age is returned as long as
            // LoadEnvelope accepts it.
            var envelope = LoadEnvelope(KeyPrefix + normalizedAddress, normalizedAddress, _timeProvider.GetUtcNow());
            if (envelope is null)
            {
                return null;
            }

            var range = envelope.Profile.Range;
            // Bounds are reported only when the stored native unit parses; otherwise both stay
            // null.
            var rangeIsComputable = range is not null &&
                SnapOnTorqueUnitParser.TryParse(range.NativeUnit, out _);
            // Minimum must be zero or more and maximum strictly positive; any other value becomes
            // null on its own.
            decimal? minTorque = rangeIsComputable && range!.MinTorque is >= 0m
                ? range.MinTorque
                : null;
            decimal? maxTorque = rangeIsComputable && range!.MaxTorque is > 0m
                ? range.MaxTorque
                : null;
            // An inverted pair drops both bounds, e.g. min 5 and max 2 yield null and null.
            if (minTorque is not null && maxTorque is not null && minTorque > maxTorque)
            {
                minTorque = null;
                maxTorque = null;
            }

            // Blank serial or model become null, and the unit is reported only when at least one
            // bound survives.
            return new BteCachedDeviceInformation(
                string.IsNullOrWhiteSpace(envelope.Profile.SerialNumber) ? null : envelope.Profile.SerialNumber,
                string.IsNullOrWhiteSpace(envelope.Profile.ModelNumber) ? null : envelope.Profile.ModelNumber,
                minTorque,
                maxTorque,
                minTorque is not null || maxTorque is not null ? range!.NativeUnit : null,
                envelope.LastSuccessfulRefreshUtc);
        }
        catch (Exception ex)
        {
            _logLoadFailure(_logger, ex);
            return null;
        }
    }

    public SnapOnWrenchUnitPrecision? GetCachedUnitPrecision(SnapOnWrenchTaskConnectionSnapshot? expectedConnection, string? expectedSerialNumber)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // Unlike ReadProfileAsync, which delegates when the provider is unavailable, this returns
        // null.
        if (!_connectionStateProvider.IsAvailable)
        {
            return null;
        }

        var normalizedAddress = NormalizeAddress(expectedConnection?.Device?.Address);
        // Same guards as the fast path: expected connection current, fresh complete entry, and the
        // epoch unchanged across the load.
        if (normalizedAddress is null ||
            !TryCaptureEpoch(expectedConnection, normalizedAddress, out var epoch) ||
            !TryLoadFresh(KeyPrefix + normalizedAddress, normalizedAddress, out var cached) ||
            !IsCurrent(expectedConnection, normalizedAddress, epoch))
        {
            return null;
        }

        // Serials are compared trimmed and case-insensitively, e.g. " ab12 " matches "AB12".
        // Either side blank yields null.
        var currentSerial = cached!.Snapshot?.Identity?.SerialNumber;
        return string.IsNullOrWhiteSpace(expectedSerialNumber) ||
               string.IsNullOrWhiteSpace(currentSerial) ||
               !string.Equals(expectedSerialNumber.Trim(), currentSerial.Trim(), StringComparison.OrdinalIgnoreCase)
            ? null
            : cached.Snapshot?.Range?.UnitPrecision;
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // Bumping the epoch makes IsCurrent fail for every read in flight, so none of them
            // writes to the cache.
            _connectionEpoch++;
        }

        // Unsubscribed outside the lock; a handler already running sees _disposed and returns.
        _connectionStateProvider.ConnectionStateChanged -= _connectionStateChangedHandler;
    }

    private void OnConnectionStateChanged(object? sender, SnapOnWrenchTaskConnectionChangedEventArgs args)
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            _observedProviderEvent = true;
            // Recorded before applying so a constructor still waiting on _gate skips its older
            // snapshot.
            ApplyConnectionSnapshotUnlocked(args.Snapshot);
        }
    }

    /// <summary>
    /// Callers must hold _gate.
    /// </summary>
    private void ApplyConnectionSnapshotUnlocked(SnapOnWrenchTaskConnectionSnapshot? snapshot)
    {
        // Any state other than Connected counts as disconnected with a null address.
        var newConnected = snapshot?.State == SnapOnWrenchTaskConnectionState.Connected;
        var newAddress = newConnected ? NormalizeAddress(snapshot!.Device?.Address) : null;

        // An unchanged pair leaves the epoch alone, so repeated events, or "aa" versus "AA" after
        // normalization, do not retire reads in flight.
        if (_disposed || (_connected == newConnected && string.Equals(_connectedAddress, newAddress, StringComparison.Ordinal)))
        {
            return;
        }

        _connected = newConnected;
        _connectedAddress = newAddress;
        _connectionEpoch++;
    }

    private bool TryCaptureEpoch(SnapOnWrenchTaskConnectionSnapshot? expectedConnection, string? address, out long epoch)
    {
        lock (_gate)
        {
            // Throws once disposed, so new reads fail instead of returning the retired result.
            ObjectDisposedException.ThrowIf(_disposed, this);
            epoch = _connectionEpoch;
            return MatchesCurrent(expectedConnection, address);
        }
    }

    private bool IsCurrent(SnapOnWrenchTaskConnectionSnapshot? expectedConnection, string? address, long epoch)
    {
        lock (_gate)
        {
            return !_disposed && epoch == _connectionEpoch && MatchesCurrent(expectedConnection, address);
        }
    }

    /// <summary>
    /// Called only under _gate. Matching needs the same snapshot object as the provider's Current;
    /// a new snapshot object for the same device fails the match even if its fields are equal.
    /// </summary>
    private bool MatchesCurrent(SnapOnWrenchTaskConnectionSnapshot? expectedConnection, string? address)
    {
        var current = _connectionStateProvider.Current;
        return expectedConnection?.State == SnapOnWrenchTaskConnectionState.Connected &&
               current?.State == SnapOnWrenchTaskConnectionState.Connected &&
               ReferenceEquals(expectedConnection, current) &&
               string.Equals(address, NormalizeAddress(current.Device?.Address), StringComparison.Ordinal);
    }

    private bool TryLoadFresh(string key, string address, out SnapOnWrenchConnectionProfileReadResult? result)
    {
        result = null;
        try
        {
            var now = _timeProvider.GetUtcNow();
            var envelope = LoadEnvelope(key, address, now);
            if (envelope is null ||
                now - envelope.LastSuccessfulRefreshUtc >= AppConstants.SnapOnWrenchDeviceProfileCacheValidity)
            {
                return false;
            }

            var snapshot = ToSnapshot(envelope.Profile, envelope.LastSuccessfulRefreshUtc);
            // Entries missing any required field are ignored rather than served as a partial
            // profile.
            if (!IsComplete(snapshot))
            {
                return false;
            }

            result = new SnapOnWrenchConnectionProfileReadResult(
                snapshot,
                SnapOnWrenchOperationResult.Success("Wrench connection profile read from cache"),
                IsComplete: true);
            return true;
        }
        catch (Exception ex)
        {
            _logLoadFailure(_logger, ex);
            return false;
        }
    }

    private SnapOnWrenchDeviceProfileEnvelope? LoadEnvelope(string key, string address, DateTimeOffset now)
    {
        // Checking the key first avoids deserializing a missing entry.
        if (!_appSettings.Store.ContainsKey(key))
        {
            return null;
        }

        var envelope = _appSettings.Store.Get<SnapOnWrenchDeviceProfileEnvelope>(key, null!);
        // Rejects entries with another schema version, no profile, an address that differs by
        // ordinal comparison, an unset timestamp, or a timestamp later than now, such as after the
        // clock moved back.
        return envelope is null ||
               envelope.SchemaVersion != CurrentSchemaVersion ||
               envelope.Profile is null ||
               !string.Equals(envelope.Address, address, StringComparison.Ordinal) ||
               envelope.LastSuccessfulRefreshUtc == default ||
               envelope.LastSuccessfulRefreshUtc > now
            ? null
            : envelope;
    }

    private static string? NormalizeAddress(string? address)
    {
        var trimmed = address?.Trim();
        // Whitespace-only input becomes null, which callers treat as having no cache key.
        return string.IsNullOrWhiteSpace(trimmed) ? null : trimmed.ToUpperInvariant();
    }

    private static SnapOnWrenchConnectionProfileReadResult RetiredResult()
    {
        // Reported as a failure with IsComplete false, so callers do not treat it as a usable
        // profile.
        return new SnapOnWrenchConnectionProfileReadResult(
            Snapshot: null,
            Result: SnapOnWrenchOperationResult.Failure("BTE connection changed while reading device information."),
            IsComplete: false);
    }

    private static bool IsComplete(SnapOnWrenchSnapshot? snapshot)
    {
        // Identity, calibration and range must all be present. Minimum zero is allowed, but
        // maximum must be positive and not below minimum, and the native unit must parse.
        if (snapshot?.Identity is not { } identity ||
            snapshot.Calibration is not { } calibration ||
            snapshot.Range is not { } range)
        {
            return false;
        }

        return !string.IsNullOrWhiteSpace(identity.SerialNumber) &&
               !string.IsNullOrWhiteSpace(identity.ModelNumber) &&
               !string.IsNullOrWhiteSpace(identity.FirmwareVersion) &&
               !string.IsNullOrWhiteSpace(identity.Category) &&
               calibration.LastCalibrationDate is not null &&
               calibration.CalibrationIntervalMonths is not null &&
               range.MinTorque is >= 0 &&
               range.MaxTorque is > 0 &&
               range.MinTorque <= range.MaxTorque &&
               SnapOnTorqueUnitParser.TryParse(range.NativeUnit, out _);
    }

    /// <summary>
    /// Only called after IsComplete has succeeded, which is what makes the null-forgiving accesses
    /// hold.
    /// </summary>
    private static SnapOnWrenchSnapshot ToPersistedProfile(SnapOnWrenchSnapshot snapshot, DateTimeOffset readAt) =>
        new(
            snapshot.Identity with
            {
                ModelId = null,
                BleProtocolVersion = null,
                AssetId = null
            },
            new SnapOnWrenchCalibrationInfo(
                snapshot.Calibration!.LastCalibrationDate,
                snapshot.Calibration.CalibrationIntervalMonths,
                snapshot.Calibration.CalibrationInterval,
                null,
                null,
                null,
                null),
            new SnapOnWrenchRangeInfo(
                snapshot.Range!.MinTorque,
                snapshot.Range.MaxTorque,
                snapshot.Range.NativeUnit,
                snapshot.Range.UnitPrecision),
            null,
            readAt);

    /// <summary>
    /// Copies the identity, calibration and range subset that is written to the store.
    /// </summary>
    private static SnapOnWrenchDeviceProfile ToEnvelopeProfile(SnapOnWrenchSnapshot snapshot) =>
        new(
            snapshot.Identity!.SerialNumber,
            snapshot.Identity.ModelNumber,
            snapshot.Identity.FirmwareVersion,
            snapshot.Identity.Category,
            snapshot.Calibration!.LastCalibrationDate,
            snapshot.Calibration.CalibrationIntervalMonths,
            snapshot.Calibration.CalibrationInterval,
            snapshot.Range);

    /// <summary>
    /// The stored refresh time becomes the snapshot's read time, so a cache hit reports when the
    /// device was actually read.
    /// </summary>
    private static SnapOnWrenchSnapshot? ToSnapshot(
        SnapOnWrenchDeviceProfile profile,
        DateTimeOffset readAt) =>
        profile is null ? null : new SnapOnWrenchSnapshot(
            new SnapOnWrenchIdentityInfo(
                profile.SerialNumber,
                null,
                profile.ModelNumber,
                profile.FirmwareVersion,
                null,
                profile.Category,
                null),
            new SnapOnWrenchCalibrationInfo(
                profile.LastCalibrationDate,
                profile.CalibrationIntervalMonths,
                profile.CalibrationInterval,
                null,
                null,
                null,
                null),
            profile.Range,
            null,
            readAt);

    /// <summary>
    /// Logged when the store write throws; the refresh still returns its result.
    /// </summary>
    private static readonly Action<ILogger, Exception?> _logPersistenceFailure = LoggerMessage.Define(
        LogLevel.Warning,
        new EventId(0),
        "Unable to persist BTE connection profile for the current device");

    /// <summary>
    /// Shared by both load paths, which then act as if no entry exists.
    /// </summary>
    private static readonly Action<ILogger, Exception?> _logLoadFailure = LoggerMessage.Define(
        LogLevel.Warning,
        new EventId(0),
        "Unable to load BTE connection profile cache entry");

    /// <summary>
    /// The persisted subset of a device snapshot; range info is stored as a whole.
    /// </summary>
    public sealed record SnapOnWrenchDeviceProfile(
        string? SerialNumber,
        string? ModelNumber,
        string? FirmwareVersion,
        string? Category,
        DateTime? LastCalibrationDate,
        int? CalibrationIntervalMonths,
        string? CalibrationInterval,
        SnapOnWrenchRangeInfo? Range);

    /// <summary>
    /// Wrapper kept in the store. Address and timestamp are checked on load against the key's
    /// address and the current time.
    /// </summary>
    public sealed record SnapOnWrenchDeviceProfileEnvelope(
        int SchemaVersion,
        string Address,
        SnapOnWrenchDeviceProfile Profile,
        DateTimeOffset LastSuccessfulRefreshUtc);
}
