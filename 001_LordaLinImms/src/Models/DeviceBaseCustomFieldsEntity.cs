/*
 * Supplies custom-field data for one device, identified by id, and loads that device only when a
 * method first needs it, keeping it in a field. GetTypeAttributesAsync loads the device type's
 * attribute definitions and attaches their condition choices. It keeps global attributes, plus
 * those linked to an active contract when the user may read type custom fields for those
 * contracts. GetTypeStateBehaviorsAsync builds on that filtered list. Field values come from six
 * per-type value tables and are cached per device id in a session memory cache. Derived classes
 * supply entity details and may change how active contract ids are found.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public abstract partial class DeviceBaseCustomFieldsEntity : ICustomFieldsEntity
{
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// Filled by GetTypeAttributesAsync and then reused for the rest of this instance's life, so
    /// later calls run no queries and apply no new permission checks.
    /// </summary>
    protected ICollection<EavAssociation>? TypeAttributes;
    /// <summary>
    /// Stays null when no device has DeviceId. Every `??=` load therefore queries again on the next
    /// call instead of remembering the miss.
    /// </summary>
    protected Device? Device;
    protected readonly long DeviceId;

    protected DeviceBaseCustomFieldsEntity(
        IHasUserSession hasUserSession,
        long deviceId)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.DeviceId = deviceId;
    }

    public virtual async Task<EntityState?> GetCurrentStateAsync(DataContext dc, CancellationToken ct = default)
    {
        // Yields null when the device does not exist.
        Device ??= await GetDeviceAsync(dc, ct);

        return Device?.State;
    }

    public virtual async Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        if (TypeAttributes != null)
            return TypeAttributes;

        if (Device == null)
            Device = await GetDeviceAsync(dc, ct);

        // A missing device gives an empty list that is not stored in TypeAttributes, so the next
        // call queries again.
        if (Device == null)
            return new List<EavAssociation>();

        var deviceTypeAttributes = await dc.Set<DeviceTypeAttribute>()
            .AsNoTrackingWithIdentityResolution()
            .Include(it => it.Attribute.Group)
            .Include(it => it.Attribute.ChoiceValues)
                .ThenInclude(it => it.FilterBy)
                .ThenInclude(it => it.FilterBy)
            .Include(it => it.ChoiceDefaultValue)
            .Include(it => it.DefaultFile)
            .Include(it => it.Attribute.BoundTo)
            .Where(it => it.Attribute != null &&
                         it.DeviceTypeId == Device.TypeId)
            .ToListAsync(ct);
        // This is a deferred sequence, so EF turns each Contains over it into a SQL IN list of
        // these attribute ids.
        var deviceAttributeIds = deviceTypeAttributes.Select(it => it.Attribute.Id);

        // Groups the condition choices by attribute id, so each attribute's group can be looked up
        // in one step.
        var conditionChoices = await dc.Set<DeviceAttributeConditionChoice>()
            .Include(it => it.Choice)
            .AsNoTrackingWithIdentityResolution()
            .Where(it => deviceAttributeIds.Contains(it.Attribute.Id))
            .GroupBy(it => it.Attribute.Id)
            .ToDictionaryAsync(it => it.Key, it => it, ct);

        foreach (var each in deviceTypeAttributes)
        {
            // Only attributes that have condition choices get their ConditionChoices replaced.
            if (conditionChoices.TryGetValue(each.Attribute.Id, out var eachConditionChoices))
                each.Attribute.ConditionChoices = eachConditionChoices.ToObservableHashSet();
        }

        // By default this comes from the device loaded above, so it must run after Device is set.
        var contractIds = await GetActiveContractIds(dc, ct);
        var attributeContracts = await dc.Set<DeviceAttributeContract>()
            .Include(it => it.Contract)
            .AsNoTrackingWithIdentityResolution()
            .Where(it => deviceAttributeIds.Contains(it.Attribute.Id) &&
                         contractIds.Contains(it.Contract.Id))
            .ToListAsync(ct);

        var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
        // Because && binds tighter than ||, a global attribute always passes, while a non-global
        // one needs both a contract link and the permission. For example, with active contracts
        // {5}, a non-global attribute linked to contract 5 passes only if the user can read for
        // {5}; with no active contracts it never passes.
        TypeAttributes = deviceTypeAttributes.Where(it => it.Attribute.Global ||
                                                          IsAttributeVisibleForContracts(it.Attribute.Id, attributeContracts, contractIds) &&
                                                          user.HasPermission(PermissionTypes.SeTypeCustomField, PermissionMode.Read, contractIds))
            .OfType<EavAssociation>()
            .ToList();

        return TypeAttributes;
    }

    /// <summary>
    /// A non-global attribute is visible when it is linked to one of the active contracts.
    /// </summary>
    private static bool IsAttributeVisibleForContracts(long attributeId, IEnumerable<DeviceAttributeContract> attributeContracts, ICollection<long> contractIds) =>
        attributeContracts.Any(it => it.AttributeId == attributeId && contractIds.Contains(it.Contract.Id));

    /// <summary>
    /// Returns an empty set if Device has not been loaded yet. The filter above then keeps only
    /// global attributes.
    /// </summary>
    protected virtual Task<ISet<long>> GetActiveContractIds(DataContext dc, CancellationToken ct) =>
        Task.FromResult<ISet<long>>(Device?.GetActiveContractIds() ?? new HashSet<long>());

    public abstract Task<EntityDetailsModel> GetEntityDetailsAsync(DataContext dc,
                                                                   CancellationToken ct = default);

    public virtual async Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // An empty attribute list gives an empty id set, so the query matches no behaviors.
        var typeAttributes = TypeAttributes ?? await GetTypeAttributesAsync(dc, ct);

        var typeAttributeIds = typeAttributes.GetIdsSet();
        // Loads the behaviors linked to the kept attributes, then casts them to the base type for
        // the interface result.
        return (await dc.Set<DeviceTypeAttributeStateBehavior>()
                .Include(it => it.Association)
                .Include(it => it.State)
                .AsNoTrackingWithIdentityResolution()
                .Where(it => typeAttributeIds.Contains(it.Association.Id))
                .ToListAsync(ct))
            .OfType<EavStateBehavior>()
            .ToList();
    }

    public virtual async Task<ICollection<IEavValue>> GetCustomFieldValuesAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        return await GetDeviceCustomFieldValuesAsync(dc, ct);
    }

    public virtual async Task<ICollection<long>> GetNotPermittedAttributesWithValuesAsync(DataContext dc,
                                                                                          CancellationToken ct = default)
    {
        Device ??= await GetDeviceAsync(dc, ct);

        // The field holds comma-separated attribute ids: "3,7,7" becomes {3, 7}. An entry that is
        // not a number, such as the empty piece after a trailing comma, makes long.Parse throw
        // FormatException.
        return string.IsNullOrEmpty(Device?.NotPermittedAttributesWithValues)
            ? new HashSet<long>()
            : Device.NotPermittedAttributesWithValues.Split(',').Select(long.Parse).ToHashSet();
    }

    /// <summary>
    /// Loads the type, state and contract links with each contract, which later code reads for
    /// state and active contract ids.
    /// </summary>
    protected Task<Device?> GetDeviceAsync(DbContext dc, CancellationToken ct) =>
        dc.Set<Device>()
            .AsNoTrackingWithIdentityResolution()
            .Include(it => it.Type)
            .Include(it => it.State)
            .Include(it => it.Contracts)
                .ThenInclude(it => it.Contract)
            .FirstOrDefaultAsync(it => it.Id == DeviceId, ct);

    /// <summary>
    /// The cache key combines this type, the method name and DeviceId. Every instance for the same
    /// device therefore shares one cached set, and dc is only queried when the entry is missing.
    /// </summary>
    private Task<HashSet<IEavValue>> GetDeviceCustomFieldValuesAsync(DbContext dc, CancellationToken ct) =>
        SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceBaseCustomFieldsEntity>(nameof(GetDeviceCustomFieldValuesAsync), DeviceId),
            async entry =>
            {
                entry.WithProlongedExpiration();
                var attributeValues = new List<IEavValue>();

                // The join supplies each choice's value, because these no-tracking rows carry no
                // Include. The value is attached in memory before the row is added.
                attributeValues.AddRange((await dc.Set<DeviceAttributeChoice>()
                        .Join(dc.Set<AttributeChoice>(),
                              attributeChoice => attributeChoice.ValueId,
                              value => value.Id,
                              (attributeChoice, value) => new { attributeChoice, value })
                        .Where(it => it.attributeChoice.DeviceId == DeviceId)
                        .AsNoTracking()
                        .ToListAsync(ct))
                    .Select(it =>
                    {
                        it.attributeChoice.Value = it.value;
                        return it.attributeChoice;
                    }));
                attributeValues.AddRange(await dc.Set<DeviceAttributeDouble>()
                    .Where(it => it.DeviceId == DeviceId)
                    .AsNoTracking()
                    .ToListAsync(ct));
                // File rows get their metadata the same way, through a join and an in-memory
                // assignment.
                attributeValues.AddRange((await dc.Set<DeviceAttributeFile>()
                        .Join(dc.Set<FileMetaData>(),
                              attributeFile => attributeFile.ValueId,
                              value => value.Id,
                              (attributeFile, value) => new { attributeFile, value })
                        .Where(it => it.attributeFile.DeviceId == DeviceId)
                        .AsNoTracking()
                        .ToListAsync(ct))
                    .Select(it =>
                    {
                        it.attributeFile.Value = it.value;
                        return it.attributeFile;
                    }));
                // Number, text and date values need no join and are added as loaded, all filtered
                // to this device.
                attributeValues.AddRange(
                    await dc.Set<DeviceAttributeLong>()
                        .Where(it => it.DeviceId == DeviceId)
                        .AsNoTracking()
                        .ToListAsync(ct));
                attributeValues.AddRange(
                    await dc.Set<DeviceAttributeString>()
                        .Where(it => it.DeviceId == DeviceId)
                        .AsNoTracking()
                        .ToListAsync(ct));
                attributeValues.AddRange(
                    await dc.Set<DeviceAttributeDatetime>()
                        .Where(it => it.DeviceId == DeviceId)
                        .AsNoTracking()
                        .ToListAsync(ct));

                // Duplicates are removed using the value types' own equality.
                return attributeValues.ToHashSet();
            });
}
