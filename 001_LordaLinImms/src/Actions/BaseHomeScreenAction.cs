/*
 * Static lookup helpers for home-screen actions. They build maps between visible contracts' names
 * and ids, and between category sync ids and names. They also find the sync ids of the categories
 * configured as LOTO categories.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public class BaseHomeScreenAction : BaseAction
{
    /// <summary>
    /// Keys are contract names and values are the local Id, not SyncId. ToDictionaryAsync throws if
    /// two visible contracts share a name.
    /// </summary>
    protected static Task<Dictionary<string, long>> GetContractNameToIdDictionaryAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<Contract>().GetVisibleContracts()
            .Select(it => new { it.Name, it.Id })
            .ToDictionaryAsync(it => it.Name, it => it.Id, ct);
    }

    /// <summary>
    /// Only contracts that have a sync id are included, so unsynced contracts are absent from this
    /// map.
    /// </summary>
    protected static Task<Dictionary<long, string>> GetContractIdToNameDictionaryAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<Contract>().GetVisibleContracts()
            .Where(it => it.SyncId.HasValue)
            .Select(it => new { SyncId = it.SyncId!.Value, it.Name })
            .ToDictionaryAsync(it => it.SyncId, it => it.Name, ct);
    }

    protected static Task<Dictionary<long, string>> GetSrCategoryIdToNameDictionaryAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<SRCategory>()
            .Where(it => it.SyncId.HasValue)
            .Select(it => new { SyncId = it.SyncId!.Value, it.Name })
            .ToDictionaryAsync(it => it.SyncId, it => it.Name, ct);
    }

    /// <summary>
    /// Sync ids of the categories whose name is one of the instance's LOTO category names; the
    /// names are matched in memory, ignoring case, as LotoCategoryResolver does.
    /// </summary>
    protected static async Task<HashSet<long>> GetLotoCategorySyncIdsAsync(DataContext dc, CancellationToken ct)
    {
        var lotoCategoryNames = LotoCategoryResolver.GetLotoCategoryNames(await dc.GetInstanceSettingAsync(ct))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // All synced categories are loaded and filtered in memory, so the comparison can use the
        // case-insensitive name set built above.
        var categories = await dc.Set<SRCategory>()
            .Where(it => it.SyncId.HasValue)
            .Select(it => new { SyncId = it.SyncId!.Value, it.Name })
            .ToListAsync(ct);

        // Blank names are skipped and the rest are trimmed first, so spaces around a stored name
        // do not prevent a match.
        return categories
            .Where(it => !string.IsNullOrWhiteSpace(it.Name) && lotoCategoryNames.Contains(it.Name.Trim()))
            .Select(it => it.SyncId)
            .ToHashSet();
    }
}
