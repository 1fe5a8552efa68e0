/*
 * Keeps a per-serial history, in the current user session's store, of presets written into wrench
 * slots, the last activated slot and the last pushed expected torque. Each mutating method takes
 * the lock, loads the document fresh from the store, edits the bucket for the normalized serial,
 * prunes expired data and saves it back. Saving removes the store key when nothing is left.
 * Alongside the stored data, an in-memory activation marker ties an activation to one session
 * object and one connection snapshot. Writes, removals, heals and clears that touch the same
 * serial or slot drop that marker.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities
{
    public sealed class SnapOnWrenchPushHistoryRepository : ISnapOnWrenchPushHistoryRepository
    {
        /// <summary>
        /// PruneUnlocked trims a bucket above this count by removing the oldest records by
        /// PushedAtUtc, then by lower SlotId. For example, 53 records lose their 3 oldest.
        /// </summary>
        public const int MaxRecordsPerSerial = 50;

        /// <summary>
        /// Single store key under which the whole document is kept for the session.
        /// </summary>
        private const string DocumentKey = "SnapOnWrenchPushHistory";
        /// <summary>
        /// A loaded document with any other SchemaVersion is discarded and replaced by an empty
        /// one.
        /// </summary>
        private const int SchemaVersion = 1;

        /// <summary>
        /// A slot record is pruned once its PushedAtUtc is more than 30 days before now. A record
        /// exactly 30 days old is kept, because the comparison is strictly greater.
        /// </summary>
        public static readonly TimeSpan RecordRetention = TimeSpan.FromDays(30);
        /// <summary>
        /// A whole serial bucket is pruned once LastSeenUtc is more than 90 days old, even if it
        /// still holds records.
        /// </summary>
        public static readonly TimeSpan SerialBucketRetention = TimeSpan.FromDays(90);

        private readonly IHasUserSession hasUserSession;
        private readonly ILogger logger;
        private readonly TimeProvider timeProvider;
        /// <summary>
        /// Serializes every load-modify-save cycle and every access to currentActivation. Because
        /// each method reloads the document under this lock, callers on this instance do not
        /// overwrite each other's edits.
        /// </summary>
        private readonly Lock gate = new();
        private readonly SemaphoreSlim transactionGate = new(1, 1);
        /// <summary>
        /// Held only in memory and never saved. GetLastActivatedSlot's snapshot overload matches it
        /// by reference.
        /// </summary>
        private SessionActivationMarker? currentActivation;

        /// <summary>
        /// Only hasUserSession is required. The logger falls back to a no-op logger and the clock
        /// to the system clock.
        /// </summary>
        public SnapOnWrenchPushHistoryRepository(
            IHasUserSession hasUserSession,
            ILogger<SnapOnWrenchPushHistoryRepository>? logger = null,
            TimeProvider? timeProvider = null)
        {
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.logger = logger ?? NullLogger<SnapOnWrenchPushHistoryRepository>.Instance;
            this.timeProvider = timeProvider ?? TimeProvider.System;
        }

        public SemaphoreSlim TransactionGate => this.transactionGate;

        /// <summary>
        /// Reconciles the stored bucket with a scan. A record survives only if the scan has its
        /// slot id with a non-blank name equal to the recorded name, ignoring case. Example: record
        /// slot 3 "Bolt A" survives a scan name of "bolt a", but is removed if the scan shows "Bolt
        /// B", a blank name or no slot 3. An unknown serial returns before anything is saved.
        /// </summary>
        public void HealFromScan(string serialNumber, IReadOnlyList<SnapOnWrenchPresetSlot>? slots)
        {
            if (NormalizeSerial(serialNumber) is not { } serial || slots == null)
            {
                return;
            }

            lock (this.gate)
            {
                var now = this.timeProvider.GetUtcNow();
                var document = this.LoadUnlocked();

                if (!document.Serials.TryGetValue(serial, out var bucket))
                {
                    return;
                }

                bucket.LastSeenUtc = now;

                // Null names become empty strings and so count as blank below. Two slots sharing a
                // PresetId make ToDictionary throw inside the lock, before any save.
                var scanBySlotId = slots
                    .Where(it => it is not null)
                    .ToDictionary(it => it.PresetId, it => it.Name?.Trim() ?? string.Empty);

                // Keys are collected first and removed afterwards, because removing from a
                // dictionary while enumerating it throws.
                var removeSlotKeys = new List<string>();
                foreach (var (slotKey, record) in bucket.Slots)
                {
                    if (!scanBySlotId.TryGetValue(record.SlotId, out var scanName)
                        || string.IsNullOrWhiteSpace(scanName)
                        || !string.Equals(scanName, record.PresetName, StringComparison.OrdinalIgnoreCase))
                    {
                        removeSlotKeys.Add(slotKey);
                    }
                }

                foreach (var slotKey in removeSlotKeys)
                {
                    bucket.Slots.Remove(slotKey);
                }

                // The session marker for this serial is dropped if its slot's record was just
                // removed, or if the scan shows that slot missing or blank.
                if (this.currentActivation is { } activation
                    && string.Equals(activation.SerialNumber, serial, StringComparison.OrdinalIgnoreCase))
                {
                    if (removeSlotKeys.Contains(SlotKey(activation.SlotId))
                        || !scanBySlotId.TryGetValue(activation.SlotId, out var scanName)
                        || string.IsNullOrWhiteSpace(scanName))
                    {
                        this.currentActivation = null;
                    }
                }

                // Cleared only when the slot is missing or blank in the scan. A slot whose record
                // was removed for a name mismatch keeps LastActivatedSlot.
                if (bucket.LastActivatedSlot is { } activatedSlotId
                    && (!scanBySlotId.ContainsKey(activatedSlotId)
                        || string.IsNullOrWhiteSpace(scanBySlotId[activatedSlotId])))
                {
                    bucket.LastActivatedSlot = null;
                }

                // SaveUnlocked prunes again. Pruning here keeps the document consistent even when
                // there is no store and the save returns early.
                PruneUnlocked(document, now);
                this.SaveUnlocked(document, now);
            }
        }

        /// <summary>
        /// Ignores blank serials, blank names and negative slots. Replaces any record for the slot
        /// with the trimmed name. PushedAtUtc comes from the caller while LastSeenUtc uses the
        /// clock, so a pushedAtUtc more than 30 days old is pruned in the same call.
        /// </summary>
        public void RecordSuccessfulWrite(string serialNumber, int slotId, string presetName, long? taskSyncId, DateTimeOffset pushedAtUtc)
        {
            if (NormalizeSerial(serialNumber) is not { } serial
                || string.IsNullOrWhiteSpace(presetName)
                || slotId < 0)
            {
                return;
            }

            lock (this.gate)
            {
                var now = this.timeProvider.GetUtcNow();
                var document = this.LoadUnlocked();
                var bucket = GetOrCreateBucketUnlocked(document, serial, now);
                bucket.LastSeenUtc = now;
                bucket.Slots[SlotKey(slotId)] = new SnapOnWrenchPushedPresetRecord
                {
                    SlotId = slotId,
                    PresetName = presetName.Trim(),
                    TaskSyncId = taskSyncId,
                    PushedAtUtc = pushedAtUtc
                };

                // New content in the activated slot makes the session marker stale, so it is
                // dropped.
                if (this.currentActivation is { } activation
                    && string.Equals(activation.SerialNumber, serial, StringComparison.OrdinalIgnoreCase)
                    && activation.SlotId == slotId)
                {
                    this.currentActivation = null;
                }

                PruneUnlocked(document, now);
                this.SaveUnlocked(document, now);
            }
        }

        /// <summary>
        /// Persists LastActivatedSlot with the slot id exactly as given. It does not touch the
        /// in-memory marker.
        /// </summary>
        public void RecordSuccessfulActivation(string serialNumber, int slotId)
        {
            if (NormalizeSerial(serialNumber) is not { } serial)
            {
                return;
            }

            lock (this.gate)
            {
                var now = this.timeProvider.GetUtcNow();
                var document = this.LoadUnlocked();
                var bucket = GetOrCreateBucketUnlocked(document, serial, now);
                bucket.LastSeenUtc = now;
                bucket.LastActivatedSlot = slotId;
                PruneUnlocked(document, now);
                this.SaveUnlocked(document, now);
            }
        }

        /// <summary>
        /// Saves through the first overload, which takes and releases the lock itself, then sets
        /// the marker under a second lock. A null snapshot or blank serial leaves any existing
        /// marker unchanged.
        /// </summary>
        public void RecordSuccessfulActivation(string serialNumber, int slotId, SnapOnWrenchTaskConnectionSnapshot? connectionSnapshot)
        {
            this.RecordSuccessfulActivation(serialNumber, slotId);

            if (NormalizeSerial(serialNumber) is not { } serial
                || connectionSnapshot is null)
            {
                return;
            }

            lock (this.gate)
            {
                // Captures the current session object so that, after a session change, the
                // reference check in GetLastActivatedSlot no longer matches.
                this.currentActivation = new SessionActivationMarker(
                    this.hasUserSession.UserSession,
                    connectionSnapshot,
                    serial,
                    slotId);
            }
        }

        /// <summary>
        /// Does nothing for an unknown serial. Otherwise it removes the slot's record and clears
        /// LastActivatedSlot and the marker when they point at this slot.
        /// </summary>
        public void RemoveSlot(string serialNumber, int slotId)
        {
            if (NormalizeSerial(serialNumber) is not { } serial)
            {
                return;
            }

            lock (this.gate)
            {
                var now = this.timeProvider.GetUtcNow();
                var document = this.LoadUnlocked();
                if (!document.Serials.TryGetValue(serial, out var bucket))
                {
                    return;
                }

                bucket.Slots.Remove(SlotKey(slotId));

                if (this.currentActivation is { } activation
                    && string.Equals(activation.SerialNumber, serial, StringComparison.OrdinalIgnoreCase)
                    && activation.SlotId == slotId)
                {
                    this.currentActivation = null;
                }

                if (bucket.LastActivatedSlot == slotId)
                {
                    bucket.LastActivatedSlot = null;
                }

                bucket.LastSeenUtc = now;
                PruneUnlocked(document, now);
                this.SaveUnlocked(document, now);
            }
        }

        /// <summary>
        /// Clears the stored slot and any marker for this serial, whatever slot the marker names.
        /// LastSeenUtc is left unchanged; SaveUnlocked still prunes before storing.
        /// </summary>
        public void ClearLastActivatedSlot(string serialNumber)
        {
            if (NormalizeSerial(serialNumber) is not { } serial)
            {
                return;
            }

            lock (this.gate)
            {
                var now = this.timeProvider.GetUtcNow();
                var document = this.LoadUnlocked();
                if (!document.Serials.TryGetValue(serial, out var bucket))
                {
                    return;
                }

                bucket.LastActivatedSlot = null;
                if (this.currentActivation is { } activation
                    && string.Equals(activation.SerialNumber, serial, StringComparison.OrdinalIgnoreCase))
                {
                    this.currentActivation = null;
                }
                this.SaveUnlocked(document, now);
            }
        }

        /// <summary>
        /// Reads only the stored value under the lock. It neither prunes nor saves.
        /// </summary>
        public int? GetLastActivatedSlot(string serialNumber)
        {
            if (NormalizeSerial(serialNumber) is not { } serial)
            {
                return null;
            }

            lock (this.gate)
            {
                var document = this.LoadUnlocked();
                return document.Serials.TryGetValue(serial, out var bucket)
                    ? bucket.LastActivatedSlot
                    : null;
            }
        }

        /// <summary>
        /// Answers only from the in-memory marker, never from the store. It needs the same session
        /// object and the same snapshot instance, compared by reference, and a serial equal
        /// ignoring case. Otherwise it returns null, even when the store has a LastActivatedSlot.
        /// </summary>
        public int? GetLastActivatedSlot(string serialNumber, SnapOnWrenchTaskConnectionSnapshot? connectionSnapshot)
        {
            if (NormalizeSerial(serialNumber) is not { } serial || connectionSnapshot is null)
            {
                return null;
            }

            lock (this.gate)
            {
                return this.currentActivation is { } activation
                    && ReferenceEquals(activation.UserSession, this.hasUserSession.UserSession)
                    && ReferenceEquals(activation.ConnectionSnapshot, connectionSnapshot)
                    && string.Equals(activation.SerialNumber, serial, StringComparison.OrdinalIgnoreCase)
                    ? activation.SlotId
                    : null;
            }
        }

        /// <summary>
        /// True only when the stored record for the slot has the trimmed name, ignoring case.
        /// Nothing is pruned here.
        /// </summary>
        public bool IsRecordedOwnPreset(string serialNumber, int slotId, string presetName)
        {
            if (NormalizeSerial(serialNumber) is not { } serial || string.IsNullOrWhiteSpace(presetName) || slotId < 0)
            {
                return false;
            }

            lock (this.gate)
            {
                var document = this.LoadUnlocked();
                if (!document.Serials.TryGetValue(serial, out var bucket))
                {
                    return false;
                }

                return bucket.Slots.TryGetValue(SlotKey(slotId), out var record)
                    && string.Equals(record.PresetName, presetName.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Prunes, then among records whose slot is occupied in the scan under the same name,
        /// returns the oldest by PushedAtUtc, with ties going to the lower SlotId. Example:
        /// matching slots 2, pushed on day 5, and 7, pushed on day 3, give slot 7. It saves on
        /// every path that gets past the lock, so the pruning is kept even when it returns null.
        /// </summary>
        public SnapOnWrenchEvictionCandidate? TryPickEvictionCandidate(string serialNumber, IReadOnlyList<SnapOnWrenchPresetSlot>? slots)
        {
            if (NormalizeSerial(serialNumber) is not { } serial || slots == null)
            {
                return null;
            }

            lock (this.gate)
            {
                var now = this.timeProvider.GetUtcNow();
                var document = this.LoadUnlocked();
                PruneUnlocked(document, now);

                if (!document.Serials.TryGetValue(serial, out var bucket) || bucket.Slots.Count == 0)
                {
                    this.SaveUnlocked(document, now);
                    return null;
                }

                // Only occupied slots count. As in HealFromScan, a duplicate PresetId makes
                // ToDictionary throw.
                var occupied = slots
                    .Where(it => it is not null && it.IsOccupied)
                    .ToDictionary(it => it.PresetId, it => it.Name?.Trim() ?? string.Empty);

                var ordered = bucket.Slots.Values
                    .Where(record =>
                        occupied.TryGetValue(record.SlotId, out var occupiedName)
                        && string.Equals(occupiedName, record.PresetName, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(record => record.PushedAtUtc)
                    .ThenBy(record => record.SlotId)
                    .Select(record => new SnapOnWrenchEvictionCandidate(record.SlotId, record.PresetName, record.PushedAtUtc))
                    .ToList();

                this.SaveUnlocked(document, now);
                return ordered.FirstOrDefault();
            }
        }

        /// <summary>
        /// Null clears the torque on an existing bucket and does nothing for an unknown serial. A
        /// non-null value creates the bucket if needed and stores a new record with the same Value
        /// and Unit, so the caller's object is not referenced by the document.
        /// </summary>
        public void RecordLastPushedExpectedTorque(string serialNumber, SnapOnWrenchPushedExpectedTorqueRecord? expectedTorque)
        {
            if (NormalizeSerial(serialNumber) is not { } serial)
            {
                return;
            }

            lock (this.gate)
            {
                var now = this.timeProvider.GetUtcNow();
                var document = this.LoadUnlocked();
                SnapOnWrenchSerialPushHistory bucket;

                if (expectedTorque is null)
                {
                    if (!document.Serials.TryGetValue(serial, out bucket))
                    {
                        return;
                    }

                    bucket.LastPushedExpectedTorque = null;
                }
                else
                {
                    bucket = GetOrCreateBucketUnlocked(document, serial, now);
                    bucket.LastPushedExpectedTorque = new SnapOnWrenchPushedExpectedTorqueRecord
                    {
                        Value = expectedTorque.Value,
                        Unit = expectedTorque.Unit
                    };
                }

                bucket.LastSeenUtc = now;
                PruneUnlocked(document, now);
                this.SaveUnlocked(document, now);
            }
        }

        /// <summary>
        /// Returns a new record built from the stored Value and Unit rather than the stored
        /// instance.
        /// </summary>
        public SnapOnWrenchPushedExpectedTorqueRecord? GetLastPushedExpectedTorque(string serialNumber)
        {
            if (NormalizeSerial(serialNumber) is not { } serial)
            {
                return null;
            }

            lock (this.gate)
            {
                var document = this.LoadUnlocked();
                return document.Serials.TryGetValue(serial, out var bucket)
                    && bucket.LastPushedExpectedTorque is { } record
                    ? new SnapOnWrenchPushedExpectedTorqueRecord
                    {
                        Value = record.Value,
                        Unit = record.Unit
                    }
                    : null;
            }
        }

        /// <summary>
        /// Record equality is not used for this marker. Lookups compare UserSession and
        /// ConnectionSnapshot by reference.
        /// </summary>
        private sealed record SessionActivationMarker(
            object? UserSession,
            SnapOnWrenchTaskConnectionSnapshot ConnectionSnapshot,
            string SerialNumber,
            int SlotId);

        /// <summary>
        /// Callers hold the gate. It returns an empty document when there is no session or store,
        /// the key is absent, the stored document is null or has another schema, or loading throws.
        /// The last three cases log a warning. Null Serials and Slots collections are replaced with
        /// empty ones so later code can use them.
        /// </summary>
        private SnapOnWrenchPushHistoryDocument LoadUnlocked()
        {
            try
            {
                var store = this.hasUserSession.UserSession?.Store;
                if (store is null || !store.ContainsKey(DocumentKey))
                {
                    return new SnapOnWrenchPushHistoryDocument();
                }

                var document = store.Get<SnapOnWrenchPushHistoryDocument>(DocumentKey, null);
                if (document is null || document.SchemaVersion != SchemaVersion)
                {
                    this.logger.LogWarning("Snap-on wrench push history missing or unsupported schema; resetting");
                    return new SnapOnWrenchPushHistoryDocument();
                }

                document.Serials ??= new Dictionary<string, SnapOnWrenchSerialPushHistory>(StringComparer.OrdinalIgnoreCase);
                foreach (var bucket in document.Serials.Values)
                {
                    bucket.Slots ??= new Dictionary<string, SnapOnWrenchPushedPresetRecord>(StringComparer.Ordinal);
                }

                return document;
            }
            catch (Exception ex)
            {
                this.logger.LogWarning(ex, "Failed to load Snap-on wrench push history; resetting");
                return new SnapOnWrenchPushHistoryDocument();
            }
        }

        /// <summary>
        /// With no session store, changes are dropped. An empty result removes the key instead of
        /// storing an empty document, so the key exists only while at least one bucket remains.
        /// </summary>
        private void SaveUnlocked(SnapOnWrenchPushHistoryDocument document, DateTimeOffset now)
        {
            var store = this.hasUserSession.UserSession?.Store;
            if (store is null)
            {
                return;
            }

            PruneUnlocked(document, now);

            if (document.Serials.Count == 0)
            {
                if (store.ContainsKey(DocumentKey))
                {
                    store.Remove(DocumentKey);
                }

                return;
            }

            store.Set(DocumentKey, document);
        }

        /// <summary>
        /// Runs in this order: bucket age check, then per-record age, then the MaxRecordsPerSerial
        /// cap, then removal of buckets with nothing left. A bucket with no records but a
        /// LastActivatedSlot or torque value survives.
        /// </summary>
        private static void PruneUnlocked(SnapOnWrenchPushHistoryDocument document, DateTimeOffset now)
        {
            document.Serials ??= new Dictionary<string, SnapOnWrenchSerialPushHistory>(StringComparer.OrdinalIgnoreCase);

            var serialsToRemove = new List<string>();

            foreach (var (serialKey, bucket) in document.Serials)
            {
                bucket.Slots ??= new Dictionary<string, SnapOnWrenchPushedPresetRecord>(StringComparer.Ordinal);

                if (now - bucket.LastSeenUtc > SerialBucketRetention)
                {
                    serialsToRemove.Add(serialKey);
                    continue;
                }

                var expiredSlotKeys = bucket.Slots
                    .Where(pair => now - pair.Value.PushedAtUtc > RecordRetention)
                    .Select(pair => pair.Key)
                    .ToList();

                foreach (var slotKey in expiredSlotKeys)
                {
                    bucket.Slots.Remove(slotKey);
                }

                if (bucket.Slots.Count > MaxRecordsPerSerial)
                {
                    // Keys are rebuilt from SlotId through SlotKey, matching how records are keyed
                    // when written.
                    var overflowKeys = bucket.Slots.Values
                        .OrderBy(it => it.PushedAtUtc)
                        .ThenBy(it => it.SlotId)
                        .Take(bucket.Slots.Count - MaxRecordsPerSerial)
                        .Select(it => SlotKey(it.SlotId))
                        .ToList();

                    foreach (var slotKey in overflowKeys)
                    {
                        bucket.Slots.Remove(slotKey);
                    }
                }

                if (bucket.Slots.Count == 0
                    && bucket.LastActivatedSlot == null
                    && bucket.LastPushedExpectedTorque == null)
                {
                    serialsToRemove.Add(serialKey);
                }
            }

            // Buckets are removed after the loop, because changing the dictionary during
            // enumeration throws.
            foreach (var serialKey in serialsToRemove)
            {
                document.Serials.Remove(serialKey);
            }
        }

        /// <summary>
        /// Relies on document.Serials being non-null, which LoadUnlocked provides. A new bucket
        /// starts with LastSeenUtc set to now.
        /// </summary>
        private static SnapOnWrenchSerialPushHistory GetOrCreateBucketUnlocked(
            SnapOnWrenchPushHistoryDocument document,
            string serial,
            DateTimeOffset now)
        {
            if (!document.Serials.TryGetValue(serial, out var bucket))
            {
                bucket = new SnapOnWrenchSerialPushHistory
                {
                    LastSeenUtc = now,
                    Slots = new Dictionary<string, SnapOnWrenchPushedPresetRecord>(StringComparer.Ordinal)
                };
                document.Serials[serial] = bucket;
            }

            bucket.Slots ??= new Dictionary<string, SnapOnWrenchPushedPresetRecord>(StringComparer.Ordinal);

            return bucket;
        }

        /// <summary>
        /// Trims and uppercases invariantly, so " ab12 " becomes "AB12". Null or blank input gives
        /// null, and every public method then returns early.
        /// </summary>
        private static string? NormalizeSerial(string? serialNumber)
        {
            return string.IsNullOrWhiteSpace(serialNumber) ? null : serialNumber.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Formats with the invariant culture so keys do not vary with the current culture. 12
        /// becomes "12".
        /// </summary>
        private static string SlotKey(int slotId)
        {
            return slotId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
