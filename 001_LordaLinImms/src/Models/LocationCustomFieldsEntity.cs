/*
 * Gathers custom-field data for one location, chosen by the id given at construction. The public
 * methods that need the location load it lazily through GetLocationAsync and keep it in a field,
 * so later calls on the same instance reuse it. Type attributes are queried by the location's type
 * and also kept on the instance. Stored values of each kind (choice, double, file, long, string,
 * datetime) are merged into one set and held in the session memory cache under a key built from
 * the location id.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using System.Collections.Immutable;

namespace LordaLin.Imms.Models;

public class LocationCustomFieldsEntity(long locationId) : ICustomFieldsEntity
{
    /// <summary>
    /// Result of GetTypeAttributesAsync after the first load; it stays null when the location is
    /// not found, because that path returns a new empty list without storing it.
    /// </summary>
    private ICollection<EavAssociation>? typeAttributes;

    private readonly long locationId = locationId;

    /// <summary>
    /// Stays null when no location row matches, so every later ??= queries the database again.
    /// </summary>
    private Location? location;

    public async Task<EntityDetailsModel> GetEntityDetailsAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // When the location is missing, the id and sync id come out null and the name is empty; a
        // whitespace-only name also becomes empty.
        location ??= await GetLocationAsync(dc, ct);

        return new (
            location?.Id,
            !string.IsNullOrWhiteSpace(location?.Name) ? location.Name : string.Empty,
            CustomFieldEntityType.Location,
            location?.SyncId, default);
    }

    public async Task<EntityState?> GetCurrentStateAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        location ??= await GetLocationAsync(dc, ct);

        return default;
    }

    public async Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // The stored array is returned whatever context is passed, so a later call with another
        // DataContext still gets the first result.
        if (typeAttributes is not null)
        {
            return typeAttributes;
        }

        location ??= await GetLocationAsync(dc, ct);

        if (location == null)
        {
            return new List<EavAssociation>();
        }

        // Loads the attribute definitions of the location's type together with their group, choice
        // values and two levels of FilterBy, contracts, default choice and default file, so
        // callers need no further loads. No-tracking with identity resolution still makes rows
        // shared between attributes one instance each.
        var types = await dc.Set<LocationTypeAttribute>()
            .Include(it => it.Attribute.Group)
            .Include(it => it.Attribute.ChoiceValues)
                .ThenInclude(it => it.FilterBy)
                .ThenInclude(it => it.FilterBy)
            .Include(it => it.Attribute.Contracts)
                .ThenInclude(it => it.Contract)
            .Include(it => it.ChoiceDefaultValue)
            .Include(it => it.DefaultFile)
            .Where(it => it.LocationTypeId == location.TypeId)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        // OfType keeps only the rows that are EavAssociation, and ToArray fixes the result before
        // it is stored.
        typeAttributes = types.OfType<EavAssociation>().ToArray();

        return typeAttributes;
    }

    public async Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        location ??= await GetLocationAsync(dc, ct);
        return ImmutableArray<EavStateBehavior>.Empty;
    }

    public async Task<ICollection<IEavValue>> GetCustomFieldValuesAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        return await GetLocationCustomFieldValuesAsync(dc, ct);
    }

    public virtual async Task<ICollection<long>> GetNotPermittedAttributesWithValuesAsync(DataContext dc, CancellationToken ct = default)
    {
        location ??= await GetLocationAsync(dc, ct);
        // The column holds comma-separated attribute ids, so "3,17" gives {3, 17}; a part that is
        // not a number, such as the empty part after a trailing comma, makes long.Parse throw.
        return !string.IsNullOrEmpty(location?.NotPermittedAttributesWithValues)
            ? location.NotPermittedAttributesWithValues.Split(',').Select(long.Parse).ToHashSet()
            : new HashSet<long>();
    }

    /// <summary>
    /// Returns null when no location has the given id.
    /// </summary>
    private Task<Location?> GetLocationAsync(DbContext dc, CancellationToken ct) =>
        dc.Set<Location>()
            .GetLocationDetails()
            .FirstOrDefaultAsync(it => it.Id == locationId, ct);

    /// <summary>
    /// The cache key combines the method name with the location id, so all instances for the same
    /// location share one set; only the context passed on a cache miss is queried.
    /// </summary>
    private Task<HashSet<IEavValue>> GetLocationCustomFieldValuesAsync(DbContext dc, CancellationToken ct)
        => SessionMemoryCache.Default
            .GetOrCreateAsync(CacheKey.For<LocationCustomFieldsEntity>(nameof(GetLocationCustomFieldValuesAsync), locationId),
                async entry =>
                {
                    entry.WithProlongedExpiration();

                    List<IEavValue> values = new List<IEavValue>();

                    values.AddRange(
                        (await dc.Set<LocationAttributeChoice>()
                            .Join(dc.Set<AttributeChoice>(), attributeChoice => attributeChoice.ValueId, value => value.Id,
                                (attributeChoice, value) => new { attributeChoice, value })
                            .Where(attributeChoice => attributeChoice.attributeChoice.LocationId == this.locationId)
                            .AsNoTrackingWithIdentityResolution()
                            .ToListAsync(ct))
                        .Select(it => {
                            // The joined choice row is copied onto the association so callers can
                            // read it without another query.
                            it.attributeChoice.Value = it.value;
                            return it.attributeChoice;
                        })
                    );

                    values.AddRange(
                        (await dc.Set<LocationAttributeDouble>()
                            .Where(attributeDouble => attributeDouble.LocationId == this.locationId)
                            .AsNoTrackingWithIdentityResolution()
                            .ToListAsync(ct))
                    );

                    values.AddRange(
                        (await dc.Set<LocationAttributeFile>()
                            .Join(dc.Set<FileMetaData>(), attributeFile => attributeFile.ValueId, value => value.Id,
                                (attributeFile, value) => new { attributeFile, value })
                            .Where(attributeFile => attributeFile.attributeFile.LocationId == this.locationId)
                            .AsNoTrackingWithIdentityResolution()
                            .ToListAsync(ct))
                        .Select(it => {
                            // As with choices, the joined file metadata is attached to its
                            // association.
                            it.attributeFile.Value = it.value; 
                            return it.attributeFile;
                        })
                    );

                    values.AddRange(
                        await dc.Set<LocationAttributeLong>()
                            .Where(attributeLong => attributeLong.LocationId == this.locationId)
                            .AsNoTrackingWithIdentityResolution()
                            .ToListAsync(ct)
                    );

                    values.AddRange(
                        await dc.Set<LocationAttributeString>()
                            .Where(attributeString => attributeString.LocationId == this.locationId)
                            .AsNoTrackingWithIdentityResolution()
                            .ToListAsync(ct)
                    );

                    values.AddRange(
                        await dc.Set<LocationAttributeDatetime>()
                            .Where(attributeDateTime => attributeDateTime.LocationId == this.locationId)
                            .AsNoTrackingWithIdentityResolution()
                            .ToListAsync(ct)
                    );

                    return values.ToHashSet();
                });
}
