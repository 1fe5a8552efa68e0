/*
 * Supplies the custom-field data for a single asset, identified by the id passed to the
 * constructor. Most public methods fetch the asset through AssetQueries on first use and keep it
 * in a field, so later calls on the same instance reuse it. Type attributes and state behaviors
 * come from the asset's model type and are passed on to base-class overloads that take the type
 * id. Custom field values are read from six per-kind attribute tables and cached in
 * SessionMemoryCache under a key built from the asset id.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Models;

public sealed class AssetCustomFieldsEntity : AssetBaseCustomFieldsEntity
{
    private readonly long assetId;
    /// <summary>
    /// Stays null until a lookup succeeds; because of ??=, a lookup that finds nothing is tried
    /// again on the next call.
    /// </summary>
    private Asset? asset = null;

    public AssetCustomFieldsEntity(long assetId)
    {
        this.assetId = assetId;
    }

    public override async Task<EntityDetailsModel> GetEntityDetailsAsync(DataContext dc, CancellationToken ct = default)
    {
        asset ??= await AssetQueries.GetAssetAsync(dc, assetId, ct);
        // A missing asset is logged and reported but not thrown; the method still returns a model
        // with a null id, an empty name and a null sync id.
        if (asset == null)
        {
            Logging.GetLogger(GetType()).LogInformation("Asset == null");
            CrashHelper.TrackError(
                new InvalidOperationException("Asset == null"),
                new Dictionary<string, string> { ["AssetId"] = assetId.ToString() });
        }
        return new EntityDetailsModel(asset?.Id, asset?.Name ?? string.Empty, CustomFieldEntityType.Asset, asset?.SyncId, null);
    }

    public override async Task<EntityState?> GetCurrentStateAsync(DataContext dc, CancellationToken ct = default)
    {
        asset ??= await AssetQueries.GetAssetAsync(dc, assetId, ct);
        // Null when the asset cannot be found.
        return asset?.State;
    }

    public override async Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // A non-null TypeAttributes is returned as is, without loading the asset.
        if (TypeAttributes != null)
        {
            return TypeAttributes;
        }
        asset ??= await AssetQueries.GetAssetAsync(dc, assetId, ct);
        // A missing asset, model or type gives an empty immutable array instead of a call to the
        // base lookup.
        if (asset?.Model?.Type == null)
        {
            return ImmutableArray<EavAssociation>.Empty;
        }
        return await GetTypeAttributesAsync(dc, asset.Model.Type.Id, ct);
    }

    public override async Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        asset ??= await AssetQueries.GetAssetAsync(dc, assetId, ct);
        if (asset?.Model?.Type == null)
        {
            return ImmutableArray<EavStateBehavior>.Empty;
        }
        return await GetTypeStateBehaviorsAsync(dc, asset.Model.Type.Id, ct);
    }

    /// <summary>
    /// Does not use the asset field; values come straight from the attribute tables, through the
    /// cache.
    /// </summary>
    public override async Task<ICollection<IEavValue>> GetCustomFieldValuesAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        return await GetAssetCustomFieldValuesAsync(dc, ct);
    }

    public override async Task<ICollection<long>> GetNotPermittedAttributesWithValuesAsync(DataContext dc, CancellationToken ct = default)
    {
        asset ??= await AssetQueries.GetAssetAsync(dc, assetId, ct);
        // The column holds comma-separated ids, so "12,40,12" becomes the set {12, 40}. A null or
        // empty value gives an empty set, and a part that is not a number makes long.Parse throw.
        return !string.IsNullOrEmpty(asset?.NotPermittedAttributesWithValues)
            ? asset.NotPermittedAttributesWithValues.Split(',').Select(long.Parse).ToHashSet()
            : new HashSet<long>();
    }

    private async Task<HashSet<IEavValue>> GetAssetCustomFieldValuesAsync(DbContext dc, CancellationToken ct)
    {
        // The key includes the asset id, so each asset gets its own cache entry, shared by every
        // instance for that asset while the entry lasts.
        string key = CacheKey.For<AssetCustomFieldsEntity>(nameof(GetAssetCustomFieldValuesAsync), assetId);
        return (await SessionMemoryCache.Default.GetOrCreateAsync(
            key,
            async entry =>
            {
                entry.WithProlongedExpiration();
                var eavValues = new List<IEavValue>();
                // The inner join drops choice rows with no matching AttributeChoice. The in-memory
                // Select after ToListAsync copies the joined choice into each row's Value, and it
                // runs only when AddRange enumerates it.
                var list = (await dc.Set<AssetAttributeChoice>()
                    .Join(
                        dc.Set<AttributeChoice>(),
                        attributeChoice => attributeChoice.ValueId,
                        value => value.Id,
                        (attributeChoice, value) => new { attributeChoice, value })
                    .Where(it => it.attributeChoice.AssetId == assetId)
                    .AsNoTrackingWithIdentityResolution()
                    .Select(it => it)
                    .ToListAsync(ct))
                    .Select(it => { it.attributeChoice.Value = it.value; return it.attributeChoice; });
                eavValues.AddRange(list);
                eavValues.AddRange(await dc.Set<AssetAttributeDouble>()
                    .Where(it => it.AssetId == assetId)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct));
                // Same pattern as the choices: each file attribute gets its FileMetaData row as
                // its Value, and rows without metadata are dropped.
                var query = (await dc.Set<AssetAttributeFile>()
                    .Join(dc.Set<FileMetaData>(),
                    attributeFile => attributeFile.ValueId,
                    value => value.Id,
                    (attributeFile, value) => new { attributeFile, value })
                    .Where(it => it.attributeFile.AssetId == assetId)
                    .AsNoTrackingWithIdentityResolution()
                    .Select(it => it)
                    .ToListAsync(ct))
                    .Select(it => {it.attributeFile.Value = it.value; return it.attributeFile; });
                eavValues.AddRange(query);
                eavValues.AddRange(await dc.Set<AssetAttributeLong>()
                    .Where(it => it.AssetId == assetId)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct));
                eavValues.AddRange(await dc.Set<AssetAttributeString>()
                    .Where(it => it.AssetId == assetId)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct));
                eavValues.AddRange(await dc.Set<AssetAttributeDatetime>()
                    .Where(it => it.AssetId == assetId)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct));
                // Values from all six tables are merged into one set, which the cache entry keeps.
                return eavValues.ToHashSet();
            }))!;
    }
}
