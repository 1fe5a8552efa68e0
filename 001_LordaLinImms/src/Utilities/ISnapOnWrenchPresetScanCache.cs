/*
 * Declares a preset slot cache. It is seeded per connection identity, invalidated or marked
 * mutated, and read back together with an operation result, optionally forcing a refresh.
 */
namespace LordaLin.Imms.Utilities;

public interface ISnapOnWrenchPresetScanCache
{
    void NotifyConnectionChanged(SnapOnWrenchTaskConnectionSnapshot snapshot);
    void Invalidate();
    void NotifyMutated();
    void Seed(IReadOnlyList<SnapOnWrenchPresetSlot> slots, string connectionIdentity);

    Task<(IReadOnlyList<SnapOnWrenchPresetSlot> Slots, SnapOnWrenchOperationResult Result)> GetSlotsAsync(
        bool forceRefresh = false,
        CancellationToken ct = default);
}
