/*
 * Supplies custom-field data for one case, identified by the id passed to the constructor. Each
 * async accessor loads the case through CaseQueries on first use and keeps it in a field, so later
 * calls reuse it. A missing case gives empty collections or null values rather than an exception.
 * Attribute and state-behavior lookups go to base-class overloads keyed by the case's contract and
 * category ids. Custom field values are read from six typed attribute tables and held in a session
 * memory cache per case id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Models;

public sealed class CaseCustomFieldsEntity : CaseBaseCustomFieldsEntity
{
    private long _caseId;
    /// <summary>
    /// Set by whichever accessor runs first and not refreshed afterwards; because ??= assigns only
    /// when the field is null, a case that was not found is queried again on the next call.
    /// </summary>
    private SR @case;

    public CaseCustomFieldsEntity(long caseId)
    { _caseId = caseId; }

    public override async Task<EntityDetailsModel> GetEntityDetailsAsync(DataContext dc, CancellationToken ct = default)
    {
        @case ??= await CaseQueries.GetCaseAsync(dc, _caseId, ct: ct);
        // A missing case is logged and reported but not thrown, so the model below then carries a
        // null id, an empty number, and null sync id and time zone.
        if (@case == null)
        {
            Logging.GetLogger(GetType()).LogInformation("Case == null");
            CrashHelper.TrackError(new InvalidOperationException("Case == null"), new Dictionary<string, string>
            {
                ["CaseId"] = _caseId.ToString(),
            });
        }
        return new EntityDetailsModel(@case?.Id, @case?.Number ?? string.Empty, CustomFieldEntityType.Sr, @case?.SyncId, @case?.Contract?.Calendar?.TimeZoneId);
    }

    public override async Task<EntityState> GetCurrentStateAsync(DataContext dc, CancellationToken ct = default)
    {
        @case ??= await CaseQueries.GetCaseAsync(dc, _caseId, ct: ct);
        return @case?.State;
    }

    public override async Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // Already-populated TypeAttributes are returned without loading the case at all.
        if (TypeAttributes != null) return TypeAttributes;
        @case ??= await CaseQueries.GetCaseAsync(dc, _caseId, ct: ct);
        // Without both contract and category there is no key for the base lookup, so an empty
        // immutable array is returned instead.
        if (@case == null || @case.Contract == null || @case.Category == null)
        { return ImmutableArray<EavAssociation>.Empty; }
        return await GetTypeAttributesAsync(dc, @case.Contract.Id, @case.Category.Id, ct);
    }

    public override async Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        @case ??= await CaseQueries.GetCaseAsync(dc, _caseId, ct: ct);
        if (@case == null || @case.Contract == null || @case.Category == null)
        { return ImmutableArray<EavStateBehavior>.Empty; }
        return await GetTypeStateBehaviorsAsync(dc, @case.Contract.Id, @case.Category.Id, ct);
    }

    public override async Task<ICollection<IEavValue>> GetCustomFieldValuesAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        return await GetCaseCustomFieldValuesAsync(dc, ct);
    }

    public override async Task<ICollection<long>> GetNotPermittedAttributesWithValuesAsync(DataContext dc, CancellationToken ct = default)
    {
        @case ??= await CaseQueries.GetCaseAsync(dc, _caseId, ct: ct);
        // The case stores ids as comma-separated text: for example "12,40,12" becomes the set {12,
        // 40}. An entry that is not a valid long makes long.Parse throw a FormatException.
        return string.IsNullOrEmpty(@case?.NotPermittedAttributesWithValues) ? new HashSet<long>() : @case.NotPermittedAttributesWithValues.Split(',').Select(long.Parse).ToHashSet();
    }

    public async Task<ICollection<long>> GetSymptomsAsync(DataContext dc, CancellationToken ct = default)
    {
        @case ??= await CaseQueries.GetCaseAsync(dc, _caseId, ct: ct);
        // A null case falls through to an empty collection.
        return @case?.GetSymptoms().GetIds().ToHashSet() ?? [];
    }

    /// <summary>
    /// The key combines this method's name with the case id, so every instance created for the same
    /// case shares one cached set.
    /// </summary>
    private Task<HashSet<IEavValue>> GetCaseCustomFieldValuesAsync(DbContext dc, CancellationToken ct) => SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<CaseCustomFieldsEntity>(nameof(GetCaseCustomFieldValuesAsync), _caseId), async entry =>
    {
        entry.WithProlongedExpiration();
        var caseCustomFields = new List<IEavValue>();
        // Choice rows are joined to their AttributeChoice so that each returned row carries its
        // Value. No-tracking with identity resolution keeps the rows out of the context's change
        // tracker while still sharing instances for equal keys within the query.
        caseCustomFields.AddRange((await dc.Set<SRAttributeChoice>().Join(dc.Set<AttributeChoice>(), attributeChoice => attributeChoice.ValueId, value => value.Id, (attributeChoice, value) => new
        {
            attributeChoice,
            value,
        }).Where(it=>it.attributeChoice.SrId == _caseId).AsNoTrackingWithIdentityResolution().Select(it => new { it.attributeChoice, it.value }).ToListAsync(ct)).Select(it =>
        {
            // The join yields the row and its value as separate objects, so the value is attached
            // here after loading.
            it.attributeChoice.Value = it.value;
            return it.attributeChoice;
        }));
        // Double, long, string and datetime attributes have no related value table and are loaded
        // directly by SrId.
        caseCustomFields.AddRange(await dc.Set<SRAttributeDouble>().Where(it=>it.SrId == _caseId).AsNoTrackingWithIdentityResolution().ToListAsync(ct));
        caseCustomFields.AddRange((await dc.Set<SRAttributeFile>().Join(dc.Set<FileMetaData>(), attributeFile => attributeFile.ValueId, value => value.Id, (attributeFile, value) => new
        {
            attributeFile,
            value,
        }).Where(it=>it.attributeFile.SrId == _caseId).AsNoTrackingWithIdentityResolution().Select(it => new { it.attributeFile, it.value }).ToListAsync(ct)).Select(it =>
        {
            it.attributeFile.Value = it.value;
            return it.attributeFile;
        }));
        caseCustomFields.AddRange(await dc.Set<SRAttributeLong>().Where(it=>it.SrId == _caseId).AsNoTrackingWithIdentityResolution().ToListAsync(ct));
        caseCustomFields.AddRange(await dc.Set<SRAttributeString>().Where(it=>it.SrId == _caseId).AsNoTrackingWithIdentityResolution().ToListAsync(ct));
        caseCustomFields.AddRange(await dc.Set<SRAttributeDatetime>().Where(it=>it.SrId == _caseId).AsNoTrackingWithIdentityResolution().ToListAsync(ct));
        return caseCustomFields.ToHashSet();
    });
}
