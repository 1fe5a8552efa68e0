/*
 * Turns full-text attribute matches into device search list models. Matches are narrowed by
 * TakeTopDistinctBy (rank, device id, limit 100), then the matched devices and attribute names are
 * loaded, and createModel builds one model per match whose device and attribute both resolve.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingDevicesAction
    : SearchAction, IDataAction<ICollection<DeviceSearchListModel>>
{
    private async Task<ISet<DeviceSearchListModel>> MapAttributeMatchesAsync(
        DbContext dc,
        IReadOnlyCollection<AttributeDeviceMatch> ftsMatches,
        string searchQuery,
        Func<DeviceSearchListModel.DeviceRecord, string, AttributeDeviceMatch, string, DeviceSearchListModel> createModel,
        CancellationToken ct)
    {
        if (ftsMatches.Count == 0)
            return new HashSet<DeviceSearchListModel>();

        var topMatches = TakeTopDistinctBy(ftsMatches, it => it.Rank, it => it.DeviceId, 100);
        var deviceIds = topMatches.Select(it => it.DeviceId).Distinct().ToList();
        // Several kept matches can point at the same attribute, so ids are deduplicated before the
        // query.
        var attributeIds = topMatches.Select(it => it.AttributeId).Distinct().ToList();

        var deviceRecords = await ResolveDeviceRecordsAsync(dc, deviceIds, ct);
        // With no resolved devices no model can be built, so the attribute query is skipped.
        if (deviceRecords.Count == 0)
            return new HashSet<DeviceSearchListModel>();

        var attributes = await dc.Set<EavAttribute>()
            .Where(attribute => attributeIds.Contains(attribute.Id))
            .Select(attribute => new { attribute.Id, attribute.Name })
            .AsNoTracking()
            .ToDictionaryAsync(attribute => attribute.Id, attribute => attribute.Name, ct);

        // A match whose attribute or device id was not found yields null, which OfType drops;
        // ToHashSet then collapses models that compare equal.
        return topMatches
            .Select(it => attributes.TryGetValue(it.AttributeId, out var attributeName) &&
                          deviceRecords.TryGetValue(it.DeviceId, out var device)
                ? createModel(device, attributeName, it, searchQuery)
                : null)
            .OfType<DeviceSearchListModel>()
            .ToHashSet();
    }
}
