/*
 * Loads the devices, state updates, state machines, transitions and tasks behind a bulk action on
 * a set of device IDs. It also works out which custom fields and task templates those devices may
 * not use. Each loader queries in chunks of IDs without change tracking and caches the list in the
 * session memory cache. The cache key is the type, the method name and the sorted IDs joined by
 * colons, so the same ID set in any order reuses one entry. The two static helpers write results
 * into caller-owned dictionaries and sets, or return them, and touch no shared state.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HashSet = System.Collections.Generic.HashSet<long>;

namespace LordaLin.Imms.Actions;

public sealed partial class GetDeviceBulkActionModelAction : BaseAction,
    IDataAction<DeviceBulkActionModel>
{
    private static void BuildRestrictedFieldsData(Device device, User user,
        IList<DeviceTypeAttribute> typeAttributes, Dictionary<long, Permission> customFieldPermissions,
        IFileManager fileManager, ICollection<long> restrictedAttributeIds,
        Dictionary<long, ICollection<long>> deviceExistingCustomFieldAttributeIdDictionary,
        IDictionary<long, ICollection<long>> deviceNotPermittedAttributesWithValuesIdDictionary)
    {
        // The device stores attribute sync IDs as a comma-separated string, so "4,9" becomes {4,
        // 9}. A null or empty string gives an empty set, and a non-numeric entry makes long.Parse
        // throw.
        var notPermittedAttributesWithValues = !string.IsNullOrEmpty(device.NotPermittedAttributesWithValues)
            ? device.NotPermittedAttributesWithValues.Split(',').Select(long.Parse).ToHashSet()
            : new HashSet();

        // Turns sync IDs into attribute IDs by keeping only this type's attributes whose SyncId is
        // in the set. It overwrites any earlier entry for the same device.
        deviceNotPermittedAttributesWithValuesIdDictionary[device.Id] = typeAttributes
            .Select(it => it.Attribute)
            .Where(it => it.SyncId.HasValue && notPermittedAttributesWithValues.Contains(it.SyncId.Value))
            .Select(it => it.Id).ToHashSet();

        // Counts a field as existing only if its converted value still holds a non-deleted value.
        // This is stricter than the check in GetTransitionNamesWithMissingRequiredCustomField,
        // which counts every stored field value.
        deviceExistingCustomFieldAttributeIdDictionary[device.Id] = device.GetCustomFieldValues()
            .Where(it => it.ToCustomFieldValue(it.Attribute, fileManager, isCopy: false).HasNotDeletedValue())
            .Select(it => it.Attribute.Id).ToHashSet();

        foreach (var typeAttribute in typeAttributes)
        {
            // Attributes that do not require a permission are never restricted, whatever the
            // user's rights.
            if (typeAttribute.Attribute.RequiresPermission)
            {
                // A null permission ID is looked up as 0. If the lookup yields no permission or
                // one without an Entity, the matching check below counts as denied.
                var readPermission = customFieldPermissions.GetOrDefault(
                    typeAttribute.Attribute.ReadPermissionId.GetValueOrDefault());
                var updatePermission = customFieldPermissions.GetOrDefault(
                    typeAttribute.Attribute.UpdatePermissionId.GetValueOrDefault());

                var hasReadPermission = readPermission?.Entity != null &&
                                        user.HasPermission(readPermission.Entity, PermissionMode.Read);
                var hasUpdatePermission = updatePermission?.Entity != null &&
                                          user.HasPermission(updatePermission.Entity, PermissionMode.Update);

                // A field stays editable only with both rights. Read granted but update denied
                // still adds it. The set is shared across every device in the call, so it ends up
                // holding the union of all restricted attributes.
                if (!(hasReadPermission && hasUpdatePermission))
                {
                    restrictedAttributeIds.Add(typeAttribute.Attribute.Id);
                }
            }
        }
    }

    /// <summary>
    /// Despite its name, this returns the IDs of task templates that at least one device cannot
    /// run. A device blocks a template when a required attribute is neither collected by the
    /// template nor already present on the device.
    /// </summary>
    private static ICollection<long> GetTransitionNamesWithMissingRequiredCustomField(
        IList<Device> devices,
        IEnumerable<DeviceTaskTemplate> availableTaskTemplates,
        IDictionary<long, ICollection<long>> taskTemplateAttributeIdDictionary,
        IDictionary<long, ICollection<DeviceTaskTemplate>> deviceAvailableTaskTemplateDictionary,
        IDictionary<long, Dictionary<long, ICollection<long>>> deviceTaskTemplateRequiredAttributeIdDictionary)
    {
        var unavailableTaskTemplateIds = new HashSet();

        // ToDictionary throws if the same device ID appears twice in the list.
        var deviceExistingCustomFieldAttributesDictionary = devices.ToDictionary(it => it.Id,
            device => device.GetCustomFieldValues().Select(it => it.Attribute.Id).ToHashSet());
        var taskTemplateIdSetDictionary = deviceAvailableTaskTemplateDictionary.ToDictionary(kvp => kvp.Key,
            kvp => kvp.Value.GetIds().ToHashSet());

        foreach (var taskTemplate in availableTaskTemplates)
        {
            // Templates with no entry in the attribute dictionary are never marked unavailable.
            if (taskTemplateAttributeIdDictionary.TryGetValue(taskTemplate.Id, out var taskTemplateAttributes))
            {
                foreach (var device in devices)
                {
                    // Only devices for which this template is available are checked against it.
                    if (taskTemplateIdSetDictionary.TryGetValue(device.Id, out var deviceTaskTemplateIdSet) &&
                        deviceTaskTemplateIdSet.Contains(taskTemplate.Id))
                    {
                        var deviceRequiredAttributeIds = new HashSet<long>();
                        if (deviceTaskTemplateRequiredAttributeIdDictionary.TryGetValue(device.Id,
                                out var taskTemplateRequiredAttributeIdDictionary) &&
                            taskTemplateRequiredAttributeIdDictionary.TryGetValue(taskTemplate.Id,
                                out var requiredAttributeIds))
                        {
                            deviceRequiredAttributeIds.UnionWith(requiredAttributeIds);
                        }

                        var existingCustomFieldAttributeIds = deviceExistingCustomFieldAttributesDictionary
                            .GetOrDefault(device.Id, new HashSet<long>());
                        // Required attributes are removed if the template collects them itself or
                        // the device already has them. For example, required {1,2,3}, template {2}
                        // and existing {3} leave {1}, so the template is marked unavailable.
                        deviceRequiredAttributeIds.RemoveWhere(it =>
                            taskTemplateAttributes.Contains(it) || existingCustomFieldAttributeIds.Contains(it));
                        if (deviceRequiredAttributeIds.Any())
                        {
                            unavailableTaskTemplateIds.Add(taskTemplate.Id);
                            // One blocking device is enough, so the remaining devices are skipped
                            // for this template.
                            break;
                        }
                    }
                }
            }
        }

        return unavailableTaskTemplateIds;
    }

    /// <summary>
    /// Device IDs {7,3} and {3,7} both produce the key part "3:7" and share one cached list.
    /// Callers therefore receive the same list instance and should not modify it.
    /// </summary>
    private Task<List<Device>> GetDevicesAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(GetType(), nameof(GetDevicesAsync),
            string.Join(':', DeviceIds.OrderBy(it => it))), async entry =>
        {
            entry.WithProlongedExpiration();

            var devices = new List<Device>();
            // Chunking keeps each ID list in the SQL filter bounded instead of sending every
            // device ID in one query.
            foreach (var deviceIdChunk in DeviceIds.Chunk())
            {
                // Cancellation is checked between chunks as well as inside each query.
                ct.ThrowIfCancellationRequested();
                devices.AddRange(await dc.Set<Device>()
                    .GetCustomFieldValues()
                    .Include(it => it.Type)
                    .Include(it => it.State)
                    .Include(it => it.Contracts)
                    .ThenInclude(it => it.Contract)
                    .Include(it => it.Type.Machine)
                    .Where(it => deviceIdChunk.Contains(it.Id))
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct));
            }

            // Concatenated chunks follow chunk order, so the combined list is sorted by name here
            // to give a stable order.
            return devices.OrderBy(it => it.Name).ToList();
        });
    }

    private Task<List<DeviceStateUpdateRecord>> GetDeviceStateUpdatesAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(GetType(), nameof(GetDeviceStateUpdatesAsync),
            string.Join(':', DeviceIds.OrderBy(it => it))), async entry =>
        {
            entry.WithProlongedExpiration();

            var deviceStateUpdates = new List<DeviceStateUpdateRecord>();
            foreach (var deviceIdChunk in DeviceIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();
                deviceStateUpdates.AddRange(await dc.Set<DeviceStateUpdateRecord>()
                    .Where(it => deviceIdChunk.Contains(it.DeviceId.Value))
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct));
            }

            return deviceStateUpdates;
        });
    }

    /// <summary>
    /// This loader is static, so the key uses the class type rather than GetType(). Any call with
    /// the same machine IDs shares the entry, whichever devices asked for it.
    /// </summary>
    private static Task<List<DeviceStateMachine>> GetStateMachinesAsync(DbContext dc, ICollection<long> machineIds,
        CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(GetDeviceBulkActionModelAction),
            nameof(GetStateMachinesAsync), string.Join(':', machineIds.OrderBy(it => it))), async entry =>
        {
            entry.WithProlongedExpiration();

            var stateMachines = new List<DeviceStateMachine>();
            foreach (var machineIdChunk in machineIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();
                stateMachines.AddRange(await dc.Set<DeviceStateMachine>()
                    .Include(it => it.DefaultInitialState)
                    .Where(it => machineIdChunk.Contains(it.Id))
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct));
            }

            return stateMachines;
        });
    }

    private static Task<List<DeviceMachineTransition>>
        GetTransitionsAsync(DbContext dc, ICollection<long> machineIds, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(GetDeviceBulkActionModelAction), nameof(GetTransitionsAsync),
                string.Join(':', machineIds.OrderBy(it => it))), async entry =>
            {
                entry.WithProlongedExpiration();

                var transitions = new List<DeviceMachineTransition>();
                foreach (var machineIdChunk in machineIds.Chunk())
                {
                    ct.ThrowIfCancellationRequested();
                    transitions.AddRange(await dc.Set<DeviceMachineTransition>()
                        .Include(it => it.Source)
                        .Include(it => it.Target)
                        .Where(it => machineIdChunk.Contains(it.Machine.Id))
                        .AsNoTrackingWithIdentityResolution()
                        .ToListAsync(ct));
                }

                return transitions;
            });
    }

    /// <summary>
    /// Tasks are keyed on the requesting device IDs. Each task brings its template, task set,
    /// service request, device contracts and current form, so later steps need no further queries.
    /// </summary>
    private Task<List<DeviceTask>> GetTasksAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(GetType(), nameof(GetTasksAsync),
            string.Join(':', DeviceIds.OrderBy(it => it))), async entry =>
        {
            entry.WithProlongedExpiration();

            var tasks = new List<DeviceTask>();
            foreach (var deviceIdChunk in DeviceIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();
                tasks.AddRange(await dc.Set<DeviceTask>()
                    .Include(it => it.TaskTemplate.EavIncludes)
                    .Include(it => it.TaskTemplate.Permission)
                    .Include(it => it.TaskSet.TaskSetTemplate)
                    .Include(it => it.Sr.Contract)
                    .Include(it => it.Sr.Assigned)
                    .Include(it => it.Device.Contracts)
                    .ThenInclude(it => it.Contract)
                    .Include(it => it.Form.Current)
                    .Where(it => it.DeviceId.HasValue && deviceIdChunk.Contains(it.DeviceId.Value))
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct));
            }

            return tasks;
        });
    }
}
