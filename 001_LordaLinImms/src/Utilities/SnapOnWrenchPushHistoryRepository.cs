namespace LordaLin.Imms.Utilities;

/// <summary>
/// Carries just enough of a push record to choose and report the slot to free.
/// </summary>
public sealed record SnapOnWrenchEvictionCandidate(
    int SlotId,
    string? PresetName,
    DateTimeOffset PushedAtUtc);

public interface ISnapOnWrenchPushHistoryRepository
{
    /// <summary>
    /// Async gate serializing every push-history write transaction across
    /// SnapOnWrenchPresetActivationService, SnapOnWrenchStalePresetCleanupService,
    /// and SnapOnWrenchPresetTaskReconciliationService's post-response stale
    /// cleanup. Each of those three callers follows a read-decide-modify-flush
    /// sequence; without a shared gate the last flush silently overwrites the
    /// earlier writers' mutations on the same serial. Callers MUST hold the
    /// gate for the full transaction (read + modify + Save) because the
    /// repository's own methods take and release the underlying SemaphoreSlim
    /// per call and therefore cannot serialize a multi-call transaction.
    /// </summary>
    SemaphoreSlim TransactionGate { get; }

    /// <summary>
    /// Heal the per-serial push-history so every slot the SDK currently
    /// reports as occupied is tracked as IMMS-owned: a slot occupied BEFORE
    /// the SDK can report its preset name (it came from a prior session) is
    /// stamped with a placeholder identifying the scan that found it, so the
    /// history does not treat it as absent. Confirmed presets are left
    /// untouched; empty slots are forgotten.
    /// </summary>
    void HealFromScan(string serialNumber, IReadOnlyList<SnapOnWrenchPresetSlot>? slots);

    /// <summary>
    /// Recording a write is what makes the slot IMMS-owned for later conflict, replace and cleanup
    /// decisions; a slot written without this call is treated as the user's and left alone.
    /// </summary>
    void RecordSuccessfulWrite(
        string serialNumber,
        int slotId,
        string presetName,
        long? taskSyncId,
        DateTimeOffset pushedAtUtc);

    /// <summary>
    /// Feeds GetLastActivatedSlot(string); call only after the SDK reports the activation
    /// succeeded.
    /// </summary>
    void RecordSuccessfulActivation(string serialNumber, int slotId);

    /// <summary>
    /// Connection-keyed overload. By default this ignores the connection and
    /// records the activation like <see cref="RecordSuccessfulActivation(string, int)"/>.
    /// </summary>
    void RecordSuccessfulActivation(
        string serialNumber,
        int slotId,
        SnapOnWrenchTaskConnectionSnapshot? connectionSnapshot)
        => RecordSuccessfulActivation(serialNumber, slotId);

    /// <summary>
    /// Drops the entry for the slot from the per-serial history. Called by the
    /// cleanup service when the wrench reports a previously-recorded slot is no
    /// longer occupied (e.g. the user deleted the preset via the HandTalk DAPP).
    /// No-op when the slot was not recorded.
    /// </summary>
    void RemoveSlot(string serialNumber, int slotId);

    /// <summary>
    /// Clears the per-serial last-activation record (the slot the wrench's
    /// handheld most recently made active). Called after an activation turns
    /// out to be stale so a revived remembrance cannot answer
    /// <see cref="GetLastActivatedSlot(string)"/> with an activation the
    /// control had already swept away.
    /// </summary>
    void ClearLastActivatedSlot(string serialNumber);

    /// <summary>
    /// The slot id from the most recent successful <see cref="RecordSuccessfulActivation(string, int)"/>
    /// for the given serial, or null when no activation has been recorded yet.
    /// </summary>
    int? GetLastActivatedSlot(string serialNumber);

    /// <summary>
    /// Connection-keyed overload: "my" last activation is the one recorded
    /// on my own connection. By default no activation is reported.
    /// </summary>
    int? GetLastActivatedSlot(
        string serialNumber,
        SnapOnWrenchTaskConnectionSnapshot? connectionSnapshot)
        => default;

    /// <summary>
    /// True when the history records that IMMS itself wrote the given preset name
    /// at the given slot index — i.e. the wrench's preset at that slot is one we
    /// own and may safely close, replace, or clean up. Slots not recorded here
    /// must never be touched: the user's manually-loaded presets carry the wrench
    /// SDK's same <c>"NN - NN - Go"</c> naming scheme and would otherwise look
    /// indistinguishable from IMMS's own presets if we compared by name alone.
    /// </summary>
    bool IsRecordedOwnPreset(string serialNumber, int slotId, string presetName);

    /// <summary>
    /// Returns null when nothing qualifies. It is meant to pick only slots this history records as
    /// IMMS-owned, so user presets are never overwritten; the caller should hold TransactionGate
    /// between picking and rewriting the slot.
    /// </summary>
    SnapOnWrenchEvictionCandidate? TryPickEvictionCandidate(
        string serialNumber,
        IReadOnlyList<SnapOnWrenchPresetSlot>? slots);

    /// <summary>
    /// Passing null is allowed by the signature, so callers can record that no expected torque
    /// applies.
    /// </summary>
    void RecordLastPushedExpectedTorque(
        string serialNumber,
        SnapOnWrenchPushedExpectedTorqueRecord? expectedTorque);

    /// <summary>
    /// Null when no torque has been recorded for this serial.
    /// </summary>
    SnapOnWrenchPushedExpectedTorqueRecord? GetLastPushedExpectedTorque(string serialNumber);
}
