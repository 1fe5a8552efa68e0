/*
 * Builds the state and type filter options for a device list as distinct Id/Name pairs sorted by
 * name. Both methods cache their results in SessionMemoryCache.Default. The key is made from a
 * fixed owner string, the method name and the selected contract ids. The two methods differ only
 * in which related entity they project. An empty selection applies no contract filter, so every
 * device contributes.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Queries;

public static class DeviceListFilterQueries
{
    /// <summary>
    /// Keys are prefixed with this fixed string, not with this class's type, so the entries are
    /// grouped under that view model name.
    /// </summary>
    private const string DeviceListViewModelCacheKeyOwner =
        "LordaLin.Imms.ViewModels.DeviceListViewModel";

    public static Task<List<FilterIdNameListModel>> GetDeviceStatesAsync(
        DataContext dc,
        ICollection<long> selectedContractIds,
        CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            GetDeviceListViewModelCacheKey(
                nameof(GetDeviceStatesAsync),
                selectedContractIds),
            async entry =>
            {
                IQueryable<Device> query = dc.Devices
                    .Include(it => it.State)
                    .AsNoTracking();

                // Keeps devices linked to any selected contract. For example, selection {3} keeps
                // a device linked to contracts 3 and 9.
                if (selectedContractIds.Count != 0)
                {
                    query = query.Where(it =>
                        it.Contracts.Any(c => selectedContractIds.Contains(c.ContractId)));
                }

                // Distinct runs on the (Id, Name) pair before ordering, so a state shared by many
                // devices appears once.
                return await query
                    .Select(it => new
                    {
                        it.State.Id,
                        it.State.Name
                    })
                    .Distinct()
                    .OrderBy(it => it.Name)
                    .Select(it => new FilterIdNameListModel { Id = it.Id, Name = it.Name })
                    .ToListAsync(ct);
            });
    }

    public static Task<List<FilterIdNameListModel>> GetDeviceTypesAsync(
        DataContext dc,
        ICollection<long> selectedContractIds,
        CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            GetDeviceListViewModelCacheKey(
                nameof(GetDeviceTypesAsync),
                selectedContractIds),
            async entry =>
            {
                IQueryable<Device> query = dc.Devices
                    .Include(it => it.Type)
                    .AsNoTracking();

                if (selectedContractIds.Count != 0)
                {
                    query = query.Where(it =>
                        it.Contracts.Any(c => selectedContractIds.Contains(c.ContractId)));
                }

                return await query
                    .Select(it => new
                    {
                        it.Type.Id,
                        it.Type.Name
                    })
                    .Distinct()
                    .OrderBy(it => it.Name)
                    .Select(it => new FilterIdNameListModel { Id = it.Id, Name = it.Name })
                    .ToListAsync(ct);
            });
    }

    private static string GetDeviceListViewModelCacheKey(
        string action,
        ICollection<long>? selectedContractIds)
    {
        // Ids are sorted, so {5,2} and {2,5} share a key ending in ":2:5". Duplicates are kept,
        // and an empty or null selection leaves the key ending in the action name and a colon.
        return
            $"{DeviceListViewModelCacheKeyOwner}:{action}:" +
            $"{string.Join(':', selectedContractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>())}";
    }
}
