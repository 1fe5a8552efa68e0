namespace LordaLin.Imms.Utilities;

/// <summary>
/// Identifies the autodetected Snap-on wrench associated with one captured torque session.
/// Diagnostic capability flags stay in <see cref="SnapOnWrenchSnapshot"/>.
/// </summary>
public sealed record SnapOnCapturedToolInformation(
    string? ConnectionIdentity,
    string? SerialNumber,
    string Manufacturer,
    string? ModelNumber,
    DateTime? CalibrationDueDate)
{
}

/// <summary>
/// Immutable and caller-owned snapshot of one task's captured torque data: the meter-supplied
/// tool information and serial, the captured records, and any manually entered expected and
/// actual torque.
/// </summary>
public sealed record SnapOnTorqueCompletionSnapshot(
    SnapOnCapturedToolInformation? ToolInformation,
    string? Serial,
    IReadOnlyList<SnapOnTorqueRecord> Records,
    SnapOnManualExpectedTorque? ManualExpectedTorque = null,
    SnapOnManualActualTorque? ManualActualTorque = null);

/// <summary>
/// Event emitted when a task's captured torque data changes.
/// </summary>
public sealed class SnapOnTorqueCaptureChangedEventArgs(
    long taskId,
    SnapOnTorqueRecord? addedRecord = null) : EventArgs
{
    public long TaskId { get; } = taskId;
    public SnapOnTorqueRecord? AddedRecord { get; } = addedRecord;
}

/// <summary>
/// Keeps Snap-on wrench data available for a task until its current torque-check completion is saved.
/// </summary>
public sealed class SnapOnTorqueCaptureSession : ISnapOnTorqueCaptureSession
{
    private readonly ISnapOnWrenchDiagnosticsService diagnosticsService;
    private readonly Lock gate = new();
    private readonly Dictionary<long, SessionState> sessions = [];
    private long? activeTaskId;

    public SnapOnTorqueCaptureSession(ISnapOnWrenchDiagnosticsService diagnosticsService)
    {
        this.diagnosticsService = diagnosticsService ?? throw new ArgumentNullException(nameof(diagnosticsService));
        // The handler is never unsubscribed here. The diagnostics service keeps this instance
        // reachable for as long as the service lives.
        this.diagnosticsService.LiveTorqueRecordReceived += OnLiveTorqueRecordReceived;
    }

    public event EventHandler<SnapOnTorqueCaptureChangedEventArgs>? CaptureChanged;

    public void Open(long taskId)
    {
        lock (gate)
        {
            // Reopening a task keeps the state it already captured. Only one task is active at a
            // time, and opening another task switches where live records go.
            if (!sessions.ContainsKey(taskId))
                sessions[taskId] = new SessionState();

            activeTaskId = taskId;
        }
    }

    public void Close(long taskId)
    {
        lock (gate)
        {
            // Closing stops new live records, but the task's captured state stays until Drain.
            if (activeTaskId == taskId)
                activeTaskId = null;
        }
    }

    public void ReportSerial(long taskId, string? serial)
    {
        lock (gate)
        {
            if (!sessions.TryGetValue(taskId, out var state))
                return;

            // A null or blank serial is still stored below, but it never clears the cached tool
            // identity.
            if (!string.IsNullOrWhiteSpace(serial))
            {
                // A meter reporting a different wrench must not keep inheriting identity from
                // the previous session while that meter has no fresh live snapshot.
                if (!string.IsNullOrWhiteSpace(state.ToolInformation?.SerialNumber)
                    && !string.Equals(
                        serial,
                        state.ToolInformation.SerialNumber,
                        StringComparison.OrdinalIgnoreCase))
                {
                    // Serial comparison ignores case, so a serial that differs only in case keeps
                    // the cached identity.
                    state.ToolInformation = null;
                }
            }

            state.Serial = serial;
        }
    }

    /// <summary>
    /// Caches autodetected Snap-on wrench identity for the currently open task session.
    /// Manufacturer, model, serial, and calibration due date come from the wrench snapshot.
    /// Capability flags remain diagnostic-service runtime state.
    /// </summary>
    public void ReportToolSnapshot(
        long taskId,
        string? connectionIdentity,
        SnapOnWrenchSnapshot snapshot)
    {
        if (snapshot is null)
            return;

        lock (gate)
        {
            // Only the open task takes snapshots. A snapshot that arrives after Close or Drain is
            // ignored.
            if (activeTaskId != taskId || !sessions.TryGetValue(taskId, out var state))
                return;

            var currentIdentity = CreateToolInformation(connectionIdentity, snapshot);
            var cachedIdentity = state.ToolInformation;

            // USB/snapshot metadata can arrive after live torque. Never label an older
            // session/recording with a later snapshot from another meter or another
            // physical wrench: a connection-only match is insufficient when serial and
            // connection identities disagree.
            if (cachedIdentity is not null
                && string.IsNullOrWhiteSpace(currentIdentity.ConnectionIdentity)
                && string.IsNullOrWhiteSpace(currentIdentity.SerialNumber))
            {
                return;
            }

            bool sameConnectionIdentity = IsSameKnownToolIdentity(
                cachedIdentity?.ConnectionIdentity,
                currentIdentity.ConnectionIdentity);
            bool sameSerialIdentity = IsSameKnownToolIdentity(
                cachedIdentity?.SerialNumber,
                currentIdentity.SerialNumber);
            bool hasConflictingConnectionIdentity = HasConflictingKnownToolIdentity(
                cachedIdentity?.ConnectionIdentity,
                currentIdentity.ConnectionIdentity);
            bool hasConflictingSerialIdentity = HasConflictingKnownToolIdentity(
                cachedIdentity?.SerialNumber,
                currentIdentity.SerialNumber);
            // A new snapshot replaces the cached identity when either the connection or the serial
            // conflicts, or when neither one positively matches. For example, a cached serial "A"
            // with a null connection, followed by a snapshot with connection "C" and a null
            // serial, has no match, so it replaces the cached identity instead of merging with it.
            bool candidateReplacesIdentity = cachedIdentity is not null
                && (hasConflictingConnectionIdentity
                    || hasConflictingSerialIdentity
                    || (!sameConnectionIdentity && !sameSerialIdentity));

            // The serial reported for the replaced wrench must not survive into the new identity.
            // It is set again below only if this snapshot carries its own serial.
            if (candidateReplacesIdentity)
                state.Serial = null;

            // Keep the serial linked to the meter currently producing measurements.
            state.ToolInformation = candidateReplacesIdentity || cachedIdentity is null
                ? currentIdentity
                : currentIdentity with
                {
                    ConnectionIdentity = currentIdentity.ConnectionIdentity ?? cachedIdentity.ConnectionIdentity,
                    SerialNumber = currentIdentity.SerialNumber ?? cachedIdentity.SerialNumber,
                    Manufacturer = currentIdentity.Manufacturer ?? cachedIdentity.Manufacturer,
                    ModelNumber = currentIdentity.ModelNumber ?? cachedIdentity.ModelNumber,
                    CalibrationDueDate = currentIdentity.CalibrationDueDate ?? cachedIdentity.CalibrationDueDate
                };

            if (!string.IsNullOrWhiteSpace(currentIdentity.SerialNumber))
                state.Serial = currentIdentity.SerialNumber;
        }
    }

    private void OnLiveTorqueRecordReceived(object? sender, SnapOnTorqueRecordEventArgs e)
    {
        if (e?.Record is null)
            return;

        long? taskId = null;

        // The record is added under the lock, but the event is raised after the lock is released.
        // This lets handlers call back into this session without re-entering the gate while it is
        // held.
        lock (gate)
        {
            // Live records go only to the active task. With no open task, or a task already
            // drained, the record is discarded and no event is raised.
            if (activeTaskId is not long currentTaskId
                || !sessions.TryGetValue(currentTaskId, out var state))
            {
                return;
            }

            state.Records.Add(e.Record);
            taskId = currentTaskId;
        }

        if (taskId is long changedTaskId)
            CaptureChanged?.Invoke(this, new SnapOnTorqueCaptureChangedEventArgs(changedTaskId, e.Record));
    }

    public IReadOnlyList<SnapOnTorqueRecord> GetRecords(long taskId)
    {
        lock (gate)
        {
            // A copy is returned so that callers never enumerate the list while the live handler
            // is adding to it.
            return sessions.TryGetValue(taskId, out var state)
                ? state.Records.ToArray()
                : [];
        }
    }

    public string? GetSerial(long taskId)
    {
        lock (gate)
        {
            return sessions.TryGetValue(taskId, out var state) ? state.Serial : null;
        }
    }

    public SnapOnCapturedToolInformation? GetToolInformation(long taskId)
    {
        lock (gate)
        {
            return sessions.TryGetValue(taskId, out var state) ? state.ToolInformation : null;
        }
    }

    /// <summary>
    /// Builds an immutable completion-time snapshot under one lock so identity/records cannot
    /// be mixed with another connection's update. Returns an empty snapshot when no capture
    /// state exists for the task.
    /// </summary>
    public SnapOnTorqueCompletionSnapshot GetCompletionSnapshot(long taskId)
    {
        lock (gate)
        {
            // The records are copied, and the other members are immutable records or strings. The
            // snapshot therefore does not change after it is returned.
            return sessions.TryGetValue(taskId, out var state)
                ? new SnapOnTorqueCompletionSnapshot(
                    state.ToolInformation,
                    state.Serial,
                    state.Records.ToArray(),
                    state.ManualExpectedTorque,
                    state.ManualActualTorque)
                : new SnapOnTorqueCompletionSnapshot(null, null, [], null, null);
        }
    }

    /// <summary>
    /// Attaches manually-entered expected torque for <paramref name="taskId"/>.
    /// </summary>
    public void SetManualExpectedTorque(long taskId, SnapOnManualExpectedTorque? manualExpectedTorque)
    {
        lock (gate)
        {
            // Expected torque for a task with no session is silently dropped. Passing null clears
            // it.
            if (!sessions.TryGetValue(taskId, out var state))
                return;

            state.ManualExpectedTorque = manualExpectedTorque;
        }
    }

    public SnapOnManualExpectedTorque? GetManualExpectedTorque(long taskId)
    {
        lock (gate)
        {
            return sessions.TryGetValue(taskId, out var state) ? state.ManualExpectedTorque : null;
        }
    }

    /// <summary>
    /// Replaces the manually-entered actual torque for <paramref name="taskId"/>.
    /// Intentionally separate from live meter input: this is the operator's number.
    /// </summary>
    public void SetManualActualTorque(long taskId, SnapOnManualActualTorque manualActualTorque)
    {
        ArgumentNullException.ThrowIfNull(manualActualTorque);

        lock (gate)
        {
            // Unlike the other setters, this one creates state for a task that was never opened.
            // That state is not active, so it receives no live records.
            if (!sessions.TryGetValue(taskId, out var state))
            {
                state = new SessionState();
                sessions[taskId] = state;
            }

            state.ManualActualTorque = manualActualTorque;
        }
    }

    /// <summary>
    /// Clears only the manual ACTUAL entry. Captured records, meter-supplied serial/tool info,
    /// and any manual expected torque remain.
    /// </summary>
    public void ClearManualActualTorque(long taskId)
    {
        lock (gate)
        {
            if (sessions.TryGetValue(taskId, out var state))
                state.ManualActualTorque = null;
        }
    }

    public bool HasCapturedData(long taskId)
    {
        lock (gate)
        {
            // Manual expected and actual entries do not count as captured data.
            return sessions.TryGetValue(taskId, out var state)
                   && (state.ToolInformation is not null
                       || !string.IsNullOrWhiteSpace(state.Serial)
                       || state.Records.Count > 0);
        }
    }

    /// <summary>
    /// Clears captured state without closing the task's session. A meter may continue
    /// streaming after a completion/cancel clear; the still-open task must accept the
    /// next live record without waiting for the connection to cycle.
    /// </summary>
    public void Clear(long taskId)
    {
        bool cleared = false;

        lock (gate)
        {
            if (!sessions.TryGetValue(taskId, out var state))
                return;

            // Manual entries survive Clear and are not part of the cleared flag. The event fires
            // only when meter-supplied data was actually removed.
            cleared = state.Records.Count > 0
                || !string.IsNullOrWhiteSpace(state.Serial)
                || state.ToolInformation is not null;

            state.Records.Clear();
            state.Serial = null;
            state.ToolInformation = null;
        }

        if (cleared)
            CaptureChanged?.Invoke(this, new SnapOnTorqueCaptureChangedEventArgs(taskId));
    }

    /// <summary>
    /// Closes a session only when the persistence workflow is finished with the task row.
    /// </summary>
    public void Drain(long taskId)
    {
        bool closedActiveSession = false;

        lock (gate)
        {
            // Remove returns false for an unknown task, so draining twice raises only one event.
            // Drain also stops live capture even if the task was still open.
            closedActiveSession = sessions.Remove(taskId);
            if (activeTaskId == taskId)
                activeTaskId = null;
        }

        if (closedActiveSession)
            CaptureChanged?.Invoke(this, new SnapOnTorqueCaptureChangedEventArgs(taskId));
    }

    private static SnapOnCapturedToolInformation CreateToolInformation(
        string? connectionIdentity,
        SnapOnWrenchSnapshot snapshot)
    {
        DateTime? calibrationDueDate = null;

        // Only the calibration due date is guarded. Failures that read identity fields still
        // propagate.
        try
        {
            calibrationDueDate = snapshot.Calibration?.CalibrationDueDate;
        }
        catch (ArgumentOutOfRangeException)
        {
            // Firmware can report a due date outside DateTime's representable range.
            // Preserve the rest of the wrench identity.
        }

        return new SnapOnCapturedToolInformation(
            Normalize(connectionIdentity),
            Normalize(snapshot.Identity?.SerialNumber),
            "Snap-on",
            Normalize(snapshot.Identity?.ModelNumber),
            calibrationDueDate);
    }

    private static string? Normalize(string? value)
    {
        // Whitespace-only values become null so that they count as unknown in the identity
        // comparisons. Other values are trimmed, so " A1 " and "a1" compare as the same serial.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    private static bool IsSameKnownToolIdentity(string? previousIdentity, string? currentIdentity)
    {
        return !string.IsNullOrWhiteSpace(previousIdentity)
            && !string.IsNullOrWhiteSpace(currentIdentity)
            && string.Equals(previousIdentity, currentIdentity, StringComparison.OrdinalIgnoreCase);
    }

    private static bool HasConflictingKnownToolIdentity(string? previousIdentity, string? currentIdentity)
    {
        return !string.IsNullOrWhiteSpace(previousIdentity)
            && !string.IsNullOrWhiteSpace(currentIdentity)
            && !string.Equals(previousIdentity, currentIdentity, StringComparison.OrdinalIgnoreCase);
    }

    private sealed class SessionState
    {
        public List<SnapOnTorqueRecord> Records { get; } = [];
        public string? Serial { get; set; }
        public SnapOnCapturedToolInformation? ToolInformation { get; set; }
        public SnapOnManualExpectedTorque? ManualExpectedTorque { get; set; }
        public SnapOnManualActualTorque? ManualActualTorque { get; set; }
    }
}

/// <summary>
/// Converts wrench torque values using the device unit rather than UI-local text.
/// </summary>
public static class SnapOnTorqueUnitConverter
{
    private const decimal FootPoundToNewtonMeter = 1.3558179483314004m;
    private const decimal InchPoundToNewtonMeter = 0.1129848290276167m;
    private const decimal KilogramMeterToNewtonMeter = 9.80665m;
    private const decimal KilogramCentimeterToNewtonMeter = 0.0980665m;
    private const decimal InchOunceToNewtonMeter = 0.00706155181422604375m;
	private const decimal CentiNewtonMeterToNewtonMeter = 0.01m;
	

    /// <summary>
    /// Every conversion passes through newton-meters. For example, 10 ft·lb → 13.558179483314004
    /// N·m → about 120 in·lb. Decimal division can leave a tiny rounding residue in a round trip.
    /// </summary>
    public static decimal Convert(decimal value, SnapOnTorqueUnit fromUnit, SnapOnTorqueUnit toUnit)
    {
        // Same-unit input returns unchanged, even for values outside the enum's defined members.
        if (fromUnit == toUnit)
            return value;

        var newtonMeters = ToNewtonMeters(value, fromUnit);
        return FromNewtonMeters(newtonMeters, toUnit);
    }

    private static decimal ToNewtonMeters(decimal value, SnapOnTorqueUnit unit)
    {
        return unit switch
        {
            SnapOnTorqueUnit.NewtonMeter => value,
            SnapOnTorqueUnit.FootPound => value * FootPoundToNewtonMeter,
            SnapOnTorqueUnit.InchPound => value * InchPoundToNewtonMeter,
            SnapOnTorqueUnit.KilogramMeter => value * KilogramMeterToNewtonMeter,
            SnapOnTorqueUnit.KilogramCentimeter => value * KilogramCentimeterToNewtonMeter,
            SnapOnTorqueUnit.InchOunce => value * InchOunceToNewtonMeter,
			SnapOnTorqueUnit.CentiNewtonMeter => value * CentiNewtonMeterToNewtonMeter,
            _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, "Unsupported torque unit.")
        };
    }

    private static decimal FromNewtonMeters(decimal newtonMeters, SnapOnTorqueUnit unit)
    {
        return unit switch
        {
            SnapOnTorqueUnit.NewtonMeter => newtonMeters,
            SnapOnTorqueUnit.FootPound => newtonMeters / FootPoundToNewtonMeter,
            SnapOnTorqueUnit.InchPound => newtonMeters / InchPoundToNewtonMeter,
            SnapOnTorqueUnit.KilogramMeter => newtonMeters / KilogramMeterToNewtonMeter,
            SnapOnTorqueUnit.KilogramCentimeter => newtonMeters / KilogramCentimeterToNewtonMeter,
            SnapOnTorqueUnit.InchOunce => newtonMeters / InchOunceToNewtonMeter,
			SnapOnTorqueUnit.CentiNewtonMeter => newtonMeters / CentiNewtonMeterToNewtonMeter,
            _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, "Unsupported torque unit.")
        };
    }
}
