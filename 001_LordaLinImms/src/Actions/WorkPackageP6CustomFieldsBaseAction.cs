/*
 * Reads the string values of four named custom fields for work packages. Attribute names are first
 * resolved to attribute ids through a cached lookup. Stored strings are then queried by
 * work-package id and attribute id, with one value kept per work package. The single-package
 * helper wraps the batch query and returns an empty string when nothing matches.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public abstract class WorkPackageP6CustomFieldsBaseAction : BaseAction
{
    protected const string P6PlannedStartAttributeName = "P6 Planned Start";
    protected const string P6PlannedFinishAttributeName = "P6 Planned Finish";
    protected const string P6ActivityIdAttributeName = "P6 Activity ID";
    protected const string P6WbsIdAttributeName = "P6 WBS ID";

    protected static async Task<string> DoGetAttributeStringValueAsync(
        DataContext dc,
        long workPackageId,
        string attributeName,
        CancellationToken ct)
    {
        var attributeIds = await ResolveP6AttributeIdsAsync(dc, ct);
        // An attribute name missing from the resolved map yields id 0, which the batch method
        // rejects, so the result is string.Empty.
        var attributeId = attributeIds.GetValueOrDefault(attributeName);
        var attributeStringValues = await DoGetAttributeStringValuesAsync(dc, [workPackageId], attributeId, ct);
        return attributeStringValues.GetValueOrDefault(workPackageId, string.Empty);
    }

    protected static async Task<Dictionary<long, string>> DoGetAttributeStringValuesAsync(
        DataContext dc,
        ICollection<long> workPackageIds,
        long attributeId,
        CancellationToken ct)
    {
        // A non-positive id, such as the 0 from an unresolved name, or an empty id list returns an
        // empty dictionary without querying the database.
        if (attributeId <= 0 || workPackageIds.Count == 0)
        {
            return [];
        }

        return await dc.Set<SRAttributeString>()
            .AsNoTracking()
            .Where(attributeString => attributeString.SrId.HasValue && workPackageIds.Contains(attributeString.SrId.Value))
            .Where(attributeString => attributeString.AttributeId == attributeId)
            .GroupBy(attributeString => attributeString.SrId!.Value)
            .ToDictionaryAsync(grouping => grouping.Key, grouping => grouping.First().Value, ct);
    }

    protected static Task<Dictionary<string, long>> ResolveP6AttributeIdsAsync(DataContext dc, CancellationToken ct)
    {
        // The name-to-id map is stored under a key derived from this type and method name, so the
        // database query runs only when the cache has no entry.
        return SessionMemoryCache.User.GetOrCreateAsync(
            CacheKey.For<WorkPackageP6CustomFieldsBaseAction>(nameof(ResolveP6AttributeIdsAsync)),
            async entry =>
            {
                entry.WithProlongedExpiration();
                return await dc.Set<SRAttribute>()
                    .AsNoTracking()
                    .Where(
                        attribute => attribute.Name == P6PlannedStartAttributeName ||
                            attribute.Name == P6PlannedFinishAttributeName ||
                            attribute.Name == P6ActivityIdAttributeName ||
                            attribute.Name == P6WbsIdAttributeName)
                    .ToDictionaryAsync(attribute => attribute.Name, attribute => attribute.Id, ct);
            })!;
    }
}
