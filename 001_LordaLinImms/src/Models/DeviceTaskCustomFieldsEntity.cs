/*
 * Supplies the custom-field view of one device task by narrowing the device-level custom fields to
 * the attributes that the task's template includes. The task row, with its device, template
 * includes and their attributes, is loaded lazily into deviceTask and reused by later calls.
 * GetTypeAttributesAsync builds the filtered attribute list and caches it in TypeAttributes, and
 * GetCustomFieldValuesAsync uses that list to filter the base values. The contract lookup reads
 * deviceTask, so it only finds contracts once another method has loaded the task.
 */
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public class DeviceTaskCustomFieldsEntity : DeviceBaseCustomFieldsEntity
{
    private readonly long deviceTaskId;
    /// <summary>
    /// Cached task; stays null until loaded, or after a lookup that found no row.
    /// </summary>
    private DeviceTask? deviceTask;

    public DeviceTaskCustomFieldsEntity(IHasUserSession hasUserSession, long deviceTaskId, long deviceId) : base(hasUserSession, deviceId)
    {
        this.deviceTaskId = deviceTaskId;
    }

    public override async Task<EntityDetailsModel> GetEntityDetailsAsync(DataContext dc, CancellationToken ct = default)
    {
        deviceTask ??= await GetDeviceTaskAsync(dc, ct);

        // A missing task is logged and reported, but execution continues and the model below gets
        // null id, name and sync id.
        if (deviceTask == null)
        {
            Logging.GetLogger(GetType()).LogInformation($"{nameof(DeviceTask)} == null");
            CrashHelper.TrackError(new InvalidOperationException($"{nameof(DeviceTask)} == null"), new Dictionary<string, string>
            {
                { "TaskId", deviceTaskId.ToString() },
                { "DeviceId", DeviceId.ToString() }
            });
        }


        return new EntityDetailsModel(
            id: deviceTask?.Id,
            name: deviceTask?.Name,
            customFieldEntityType: CustomFieldEntityType.Device,
            customFieldEntitySyncId: deviceTask?.Device?.SyncId);
    }

    /// <summary>
    /// Device tasks report no current state.
    /// </summary>
    public override Task<EntityState?> GetCurrentStateAsync(DataContext dc, CancellationToken ct = default) => Task.FromResult<EntityState?>(null);

    public override async Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // Returns the cached list so the filtering and Behavior assignment run at most once per
        // instance.
        if (TypeAttributes != null)
            return TypeAttributes;

        deviceTask ??= await GetDeviceTaskAsync(dc, ct);

        if (deviceTask?.TaskTemplate?.EavIncludes == null)
            return ImmutableArray<EavAssociation>.Empty;

        var deviceTaskEavIncludesByAttributeId = new Dictionary<long, TaskTemplateEavInclude>();

        // TryAdd keeps the first include when a template lists the same attribute twice, so that
        // include's Behavior wins.
        foreach (var attr in deviceTask.TaskTemplate.EavIncludes.Where(attr => attr.Attribute != null))
            deviceTaskEavIncludesByAttributeId.TryAdd(attr.Attribute.Id, attr);

        var result = await base.GetTypeAttributesAsync(dc, ct);

        // Keeps only base associations whose attribute the template includes; with includes for
        // ids 5 and 9, a device attribute with id 7 is dropped.
        TypeAttributes = new List<EavAssociation>(result.Where(it => it.Attribute != null && deviceTaskEavIncludesByAttributeId.ContainsKey(it.Attribute.Id)));

        // Overwrites each kept association's Behavior with the template's setting; the lookup
        // cannot miss because the previous step filtered on the same keys.
        TypeAttributes.ForAll(it => { it.Behavior = deviceTaskEavIncludesByAttributeId[it.Attribute.Id].Behavior; });

        return TypeAttributes;
    }

    protected override async Task<ISet<long>> GetActiveContractIds(DataContext dc, CancellationToken ct)
    {
        // Depends on deviceTask already loaded by another method; before that, or for a task
        // without a template, there are no active contracts.
        if (this.deviceTask == null || !this.deviceTask.TaskTemplateId.HasValue)
            return ImmutableHashSet<long>.Empty;

        var taskTemplateItem = await dc.Set<DeviceTaskTemplate>()
            .Include(it => it.Contract)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == this.deviceTask!.TaskTemplateId!, ct);

        // Yields a single-element set holding the template's contract id only if that contract is
        // active.
        return taskTemplateItem?.Contract is { IsActive: true } contract ? ImmutableHashSet.ToImmutableHashSet(new[] { taskTemplateItem.Contract.Id }) : ImmutableHashSet<long>.Empty;
    }

    /// <summary>
    /// Device tasks contribute no state behaviors.
    /// </summary>
    public override Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, CancellationToken ct = default) => Task.FromResult<ICollection<EavStateBehavior>>(ArraySegment<EavStateBehavior>.Empty);

    public override async Task<ICollection<IEavValue>> GetCustomFieldValuesAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        TypeAttributes ??= await GetTypeAttributesAsync(dc, ct);

        if (TypeAttributes.Count == 0)
            return ArraySegment<IEavValue>.Empty;

        // Drops base values without an attribute id or whose attribute is not among the
        // template-filtered attributes.
        return (await base.GetCustomFieldValuesAsync(dc, ct)).Where(it => it.AttributeId.HasValue && TypeAttributes.Any(attr => attr.AttributeId!.HasValue && attr.AttributeId!.Value == it.AttributeId!.Value)).ToArray();
    }

    private Task<DeviceTask?> GetDeviceTaskAsync(DataContext dc, CancellationToken ct) =>
        dc.Set<DeviceTask>().Include(it => it.Device).Include(it => it.TaskTemplate.EavIncludes).ThenInclude(it => it.Attribute).AsNoTrackingWithIdentityResolution().FirstOrDefaultAsync(it => it.Id == deviceTaskId, ct);
}
