/*
 * Prepares a device-details refresh bundle for import. NormalizeReferencedObjects treats the
 * bundle's top-level lists as roots. It then walks their object graphs by reflection and marks
 * each IModelId that is reached but is not a root as ReferenceOnly, without descending into it.
 * MergeLocalSnapshot fills gaps in the bundle's full copy of a local device from that device's
 * entity, using reference-only DTOs for related entities. Two predicates report whether full
 * devices carry custom field values or whether contract data is present.
 */
using System.Collections;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using Entities = LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Network;

public static class DeviceDetailsRefreshBundleSanitizer
{
    public static void NormalizeReferencedObjects(DeviceGetBundle_MDTO? bundle)
    {
        if (bundle is null)
        {
            return;
        }

        // Identity-based set, so distinct DTO instances stay separate even if their types override
        // Equals or GetHashCode.
        var rootObjects = new HashSet<object>(ReferenceEqualityComparer.Instance);
        AddRootObjects(rootObjects, bundle.Devices);
        AddRootObjects(rootObjects, bundle.DeviceContracts);
        AddRootObjects(rootObjects, bundle.DeviceUpdates);
        // Values nested inside other roots are registered too, so any model among them stays full
        // when the walk reaches it through its parent.
        AddRootObjects(rootObjects, bundle.DeviceUpdates?.Select(it => it?.StateUpdate));
        AddRootObjects(rootObjects, bundle.DeviceTasks);
        AddRootObjects(rootObjects, bundle.PmTasks);
        AddRootObjects(rootObjects, bundle.Srs);
        AddRootObjects(rootObjects, bundle.SrUpdates);
        AddRootObjects(rootObjects, bundle.SrFormTasks);
        AddRootObjects(rootObjects, bundle.Devices?.Select(it => it?.Provides));

        // One visited set is shared by all roots, so an object reachable from several roots is
        // processed only once.
        var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
        foreach (var rootObject in rootObjects)
        {
            NormalizeObjectGraph(rootObject, rootObjects, visited);
        }
    }

    public static void MergeLocalSnapshot(DeviceGetBundle_MDTO? bundle, Entities.Device localDevice)
    {
        // Nothing is merged without a device list or without a SyncId on the local device.
        if (bundle?.Devices is null || localDevice?.SyncId is null)
        {
            return;
        }

        // Only full devices (ReferenceOnly false) qualify; the first whose Id equals the local
        // SyncId is used.
        var localBundleDevice = bundle.Devices.FirstOrDefault(it => !it.ReferenceOnly && it.Id == localDevice.SyncId.Value);
        if (localBundleDevice is null)
        {
            return;
        }

        var mapper = new DataMapper();

        // The null-coalescing assignments keep every value the server sent and fill only nulls
        // from the local entity.
        localBundleDevice.Name ??= localDevice.Name;
        localBundleDevice.DisplayName ??= localDevice.DisplayName;
        localBundleDevice.FullPathName ??= localDevice.FullPathName;
        localBundleDevice.SortFullPathName ??= localDevice.SortFullPathName;
        localBundleDevice.SortName ??= localDevice.SortName;
        // A null, empty or whitespace local path leaves the field null rather than creating an
        // empty path DTO.
        localBundleDevice.MaterializedPath ??= string.IsNullOrWhiteSpace(localDevice.MaterializedPath?.Path)
            ? null
            : new MaterializedPath_DTO { Path = localDevice.MaterializedPath.Path };
        localBundleDevice.Asset ??= ToRefOnly<Entities.Asset, Asset_DTO>(localDevice.Asset, mapper);
        localBundleDevice.Type ??= ToRefOnly<Entities.DeviceType, DeviceType_DTO>(localDevice.Type, mapper);
        localBundleDevice.State ??= ToRefOnly<Entities.DeviceState, DeviceState_DTO>(localDevice.State, mapper);
        localBundleDevice.Location ??= ToRefOnly<Entities.Location, Location_DTO>(localDevice.Location, mapper);
        localBundleDevice.Parent ??= ToRefOnly<Entities.Device, Device_DTO>(localDevice.Parent, mapper);
    }

    public static bool ShouldResetDeviceRelations(DeviceGetBundle_MDTO? bundle)
    {
        if (bundle is null)
        {
            return false;
        }

        // Comparing to true turns a null device list into false.
        return bundle.Devices?.Any(it => !it.ReferenceOnly && it.CustomFieldValues is not null) == true;
    }

    public static bool HasExplicitContractSnapshot(DeviceGetBundle_MDTO? bundle)
    {
        // A contract list counts even when empty.
        if (bundle?.DeviceContracts is not null)
        {
            return true;
        }

        return bundle?.Devices?.Any(it => !it.ReferenceOnly && it.Contracts is not null) == true;
    }

    [UnconditionalSuppressMessage("Trimming", "IL2072", Justification = "Device refresh normalization traverses known DTO graphs from the mobile client models; their public properties are required at runtime.")]
    private static void NormalizeObjectGraph(object? value, ISet<object> rootObjects, ISet<object> visited)
    {
        // Add returns false for an object already seen, which stops cycles and repeated work on
        // shared nodes.
        if (value is null || !visited.Add(value))
        {
            return;
        }

        // A non-root model is only flagged, so its own children are left as they are.
        if (value is IModelId modelId && !rootObjects.Contains(value))
        {
            modelId.ReferenceOnly = true;
            return;
        }

        foreach (var prop in GetTraversableProperties(value.GetType()))
        {
            var propValue = prop.GetValue(value);
            // Strings are enumerable as chars, so a string held in an object-typed property is
            // skipped here.
            if (propValue is null || propValue is string)
            {
                continue;
            }

            // Items of a collection are walked one by one; the collection object's own properties
            // are not visited.
            if (propValue is System.Collections.IEnumerable enumerable)
            {
                foreach (var item in enumerable)
                {
                    NormalizeObjectGraph(item, rootObjects, visited);
                }

                continue;
            }

            NormalizeObjectGraph(propValue, rootObjects, visited);
        }
    }

    /// <summary>
    /// Only readable, non-indexed public instance properties of reference type other than string
    /// are visited.
    /// </summary>
    private static IEnumerable<PropertyInfo> GetTraversableProperties(
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)] Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(it => it.CanRead
                && it.GetIndexParameters().Length == 0
                && it.PropertyType != typeof(string)
                && !it.PropertyType.IsValueType);

    /// <summary>
    /// A null sequence and any null elements are ignored.
    /// </summary>
    private static void AddRootObjects<T>(ISet<object> rootObjects, IEnumerable<T>? values) where T : class
    {
        if (values is null)
        {
            return;
        }

        foreach (var value in values)
        {
            if (value is not null)
            {
                rootObjects.Add(value);
            }
        }
    }

    private static TDto? ToRefOnly<TEntity, TDto>(TEntity? entity, DataMapper mapper)
        where TEntity : DataEntity
        where TDto : class, IModelId, new()
    {
        ArgumentNullException.ThrowIfNull(mapper);

        // The pattern is true for a null entity, a null SyncId, or a SyncId of zero or less; for
        // example, SyncId 0 returns null.
        if (entity?.SyncId is not > 0)
        {
            return null;
        }

        var dto = mapper.Map<TDto>(entity);
        // The full mapped DTO is converted with ToRefOnly(true) before it is returned.
        return dto.ToRefOnly(true);
    }

    /// <summary>
    /// RuntimeHelpers.GetHashCode ignores overridden GetHashCode, matching the ReferenceEquals
    /// test.
    /// </summary>
    private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        internal static ReferenceEqualityComparer Instance { get; } = new();

        bool IEqualityComparer<object>.Equals(object? x, object? y) => ReferenceEquals(x, y);

        int IEqualityComparer<object>.GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
