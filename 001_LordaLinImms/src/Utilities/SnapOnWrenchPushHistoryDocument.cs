namespace LordaLin.Imms.Utilities;

/// <summary>
/// Versioned, serial-keyed shape for the in-app "IMMS pushed this preset"
/// memory. Stored as one document per wrench serial number — every push-side
/// helper (preset activation, stale-preset cleanup, task push) must consult the
/// same file, otherwise the wrench empties a slot another module just wrote.
///
/// The wrench's own preset list (the SDK's <c>ReadPreset(index)</c> surface) is
/// the sole truth availability signal; this file is a <i>memory</i> signal that
/// tells us "this specific preset name at this specific slot was put there by
/// IMMS" during conflict, replace, and stale-cleanup decisions. Slots not in the
/// history must be left alone untouched.
/// </summary>
public sealed class SnapOnWrenchPushHistoryDocument
{
    /// <summary>
    /// Bump this when the stored shape changes so older documents can be told apart on load.
    /// </summary>
    public const int CurrentSchemaVersion = 1;

    /// <summary>
    /// Defaults to the current version, so a newly built document always carries it.
    /// </summary>
    public int SchemaVersion { get; set; } = CurrentSchemaVersion;

    /// <summary>
    /// One entry per serial number the user has interacted with. The
    /// per-serial dictionary is keyed by the wrench serial number using
    /// ordinal, case-insensitive comparison.
    /// </summary>
    public Dictionary<string, SnapOnWrenchSerialPushHistory> Serials { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// One wrench serial's history. <see cref="Slots"/> is keyed by slot index
/// (string form, ordinal-comparison so the SDK's slot id maps round-trip
/// cleanly).
/// </summary>
public sealed class SnapOnWrenchSerialPushHistory
{
    /// <summary>
    /// Set by the repository implementation; nothing in this file updates it.
    /// </summary>
    public DateTimeOffset LastSeenUtc { get; set; }

    /// <summary>
    /// The slot id from the most recent successful <c>SetPresetActive</c> call
    /// for this serial. Null when no activation has been recorded yet.
    /// </summary>
    public int? LastActivatedSlot { get; set; }

    /// <summary>
    /// The expected torque most recently pushed to this wrench.
    /// </summary>
    public SnapOnWrenchPushedExpectedTorqueRecord? LastPushedExpectedTorque { get; set; }

    /// <summary>
    /// Per-slot memory of "what we last pushed". Keyed by the slot index
    /// (string-form so a single slot read on the wrench can be looked up
    /// directly without ambiguity between short/int widths). Empty slots are
    /// simply absent from the dictionary — there is no need to record an
    /// explicit "empty" record because the push-history concept only names
    /// slots that IMMS itself filled.
    /// </summary>
    /// <remarks>
    /// Per-slot Ordinal comparison (case-sensitive).
    /// </remarks>
    public Dictionary<string, SnapOnWrenchPushedPresetRecord> Slots { get; set; } =
        new(StringComparer.Ordinal);
}

/// <summary>
/// One record of "IMMS pushed preset <see cref="PresetName"/> at slot
/// <see cref="SlotId"/>". The push-history file stores the <i>literal</i> name
/// IMMS pushed. This record captures just the handful of fields the push-side
/// helpers need to make conflict / replace / cleanup decisions without
/// re-reading the wrench.
/// </summary>
public sealed class SnapOnWrenchPushedPresetRecord
{
    public int SlotId { get; set; }

    /// <summary>
    /// Nullable, so ownership checks by name cannot assume a value is present.
    /// </summary>
    public string? PresetName { get; set; }

    /// <summary>
    /// IMMS task id that this preset name was pushed for. Null for presets
    /// not associated with any local IMMS task.
    /// </summary>
    public long? TaskSyncId { get; set; }

    public DateTimeOffset PushedAtUtc { get; set; }
}

public sealed class SnapOnWrenchPushedExpectedTorqueRecord
{
    /// <summary>
    /// Meaningful only together with Unit; the same number in another unit is a different torque.
    /// </summary>
    public decimal Value { get; set; }

    public SnapOnTorqueUnit Unit { get; set; }
}
