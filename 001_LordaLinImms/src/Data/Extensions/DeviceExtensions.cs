/*
 * Extension methods for Device entities in a hierarchy, used both on EF Core queries and on
 * devices already loaded. The query helpers either add eager-loading Includes or filter by
 * materialized path, so a device belongs to a subtree when its stored path starts with the subtree
 * root's path. They return IQueryable so callers can chain them and run a single database query.
 * The entity helpers follow navigation properties (Parent, Children, Type, State), so those must
 * already be loaded, for example with GetDetails. The termination helpers classify child devices
 * by a type flag and a name suffix.
 */
using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Extensions;

public static class DeviceExtensions {

    /// <summary>
    /// Loads the graph needed for a device detail view. For children only their Type is loaded, not
    /// their own children.
    /// </summary>
    public static IQueryable<Device> GetDetails(this IQueryable<Device> query) {

        return query
            .Include(it => it.MaterializedPath)
            .Include(it => it.Type)
                .ThenInclude(it => it.Machine)
                .ThenInclude(it => it.DefaultInitialState)
            .Include(it => it.State)
            .Include(it => it.Contracts)
                .ThenInclude(it => it.Contract)
            .Include(it => it.Parent)
            .Include(it => it.Children)
                .ThenInclude(it => it.Type)
            .Include(it => it.Location);

    }

    /// <summary>
    /// A lighter include for callers that need only the contract links and their contracts.
    /// </summary>
    public static IQueryable<Device> GetContracts(this IQueryable<Device> query) {
        return query
            .Include(it => it.Contracts)
                .ThenInclude(it => it.Contract);
    }

    /// <summary>
    /// Loads ancestors and descendants two levels deep. It keeps only named, enabled System-class
    /// devices that have a SyncId. Ordering by path places each parent before its descendants,
    /// because a parent's path is a prefix of theirs.
    /// </summary>
    public static IQueryable<Device> GetAllSystems(this IQueryable<Device> query) {

        return query
            .Include(it => it.MaterializedPath)
            .Include(it => it.Parent)
                .ThenInclude(it => it.Parent)
            .Include(it => it.Children)
                .ThenInclude(it => it.Children)
            .Include(it => it.Type)
            .Include(it => it.MaterializedPath)
            .Include(it => it.Children)
            .Include(it => it.Type)
            .Where(it => it.Type.DeviceClass == DeviceClass.System &&
                !string.IsNullOrEmpty(it.Name) &&
                !it.Disabled &&
                it.SyncId.HasValue
            )
            .OrderBy(it => it.MaterializedPath.Path);

    }

    /// <summary>
    /// The prefix match on the device's own path also matches the device itself, which is why
    /// excludeDevice defaults to true and removes it by Id.
    /// </summary>
    public static IQueryable<Device> GetChildSystems(this IQueryable<Device> query, Device device, bool excludeDevice = true) {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(device);
        // The path filter below needs this path, so a device without one fails here before any
        // query is built.
        if(device.MaterializedPath == null) throw new InvalidOperationException(nameof(device.MaterializedPath));

        query = query
            .Include(it => it.Parent)
            .Include(it => it.Children)
            .Include(it => it.MaterializedPath)
            .Where(it =>
                it.MaterializedPath != null &&
                it.MaterializedPath.Path.StartsWith(device.MaterializedPath.Path) &&
                it.Type.DeviceClass == DeviceClass.System &&
                !it.Disabled &&
                !string.IsNullOrEmpty(it.Name)
            );

        if(excludeDevice) query = query.Where(it => it.Id != device.Id);

        return query;
    }

    /// <summary>
    /// Returns every enabled, named descendant of any device class, not only direct children, and
    /// adds no Includes. The parent itself is excluded by Id.
    /// </summary>
    public static IQueryable<Device> GetChildren(this IQueryable<Device> query, Device parent) {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(parent);
        if(parent.MaterializedPath == null) throw new InvalidOperationException(nameof(parent.MaterializedPath));

        return query
            .Where(it =>
                it.Id != parent.Id &&
                !it.Disabled &&
                it.MaterializedPath != null &&
                it.MaterializedPath.Path.StartsWith(parent.MaterializedPath.Path) &&
                !string.IsNullOrEmpty(it.Name)
            );

    }

    /// <summary>
    /// Eager-loads the asset linked to the device and its related lookups. Contracts are loaded
    /// from both the asset and the device.
    /// </summary>
    public static IQueryable<Device> GetAssetDetails(this IQueryable<Device> query) {

        return query
            .Include(it => it.Asset.Model.Type.Category)
            .Include(it => it.Asset.Model.Type)
            .Include(it => it.Asset.Model.Manufacturer)
            .Include(it => it.Asset.ConditionCode)
            .Include(it => it.Asset.Location)
            .Include(it => it.Asset.ConfirmBy)
            .Include(it => it.Asset.AssignedTo)
            .Include(it => it.Asset.Owner)
            .Include(it => it.Asset.State)
            .Include(it => it.Asset.Contracts)
                .ThenInclude(it => it.Contract)
            .Include(it => it.Contracts)
                .ThenInclude(it => it.Contract);

    }

    /// <summary>
    /// Loads each typed custom-field collection with its attribute definition. Choice and file
    /// fields also load their Value entities.
    /// </summary>
    public static IQueryable<Device> GetCustomFieldValues(this IQueryable<Device> query) {

        return query
            .Include(it => it.ChoiceFields)
                .ThenInclude(it => it.Value)
            .Include(it => it.ChoiceFields)
                .ThenInclude(it => it.Attribute)
            .Include(it => it.DoubleFields)
                .ThenInclude(it => it.Attribute)
            .Include(it => it.FileFields)
                .ThenInclude(it => it.Value)
            .Include(it => it.FileFields)
                .ThenInclude(it => it.Attribute)
            .Include(it => it.LongFields)
                .ThenInclude(it => it.Attribute)
            .Include(it => it.StringFields)
                .ThenInclude(it => it.Attribute)
            .Include(it => it.TimeFields)
                .ThenInclude(it => it.Attribute);

    }

    /// <summary>
    /// With includeChildren false, only an exact LocationId match counts. Otherwise a device
    /// matches when its location's path starts with the given location's path, and devices without
    /// a location are dropped.
    /// </summary>
    public static IQueryable<Device> FilterByLocation(this IQueryable<Device> query, Location location, bool includeChildren = true) {
        ArgumentNullException.ThrowIfNull(location);

        if(!includeChildren) return query.Where(it => it.LocationId == location.Id);

        query = query
            .Where(it =>
                it.Location != null &&
                it.Location.MaterializedPath != null &&
                it.Location.MaterializedPath.Path.StartsWith(location.MaterializedPath.Path)
            );

        return query;

    }

    /// <summary>
    /// Builds the name chain from root to device by inserting each ancestor at the front. It stops
    /// at the first null Parent, so ancestors that were not loaded are left out. For root A, parent
    /// B and device C with separator "/", it returns "A/B/C". The default separator joins the names
    /// with nothing between them.
    /// </summary>
    public static string GetParentString(this Device device, string separator = "") {
        ArgumentNullException.ThrowIfNull(device);

        List<string> tokens = new List<string> { device.ResolveName };
        Device? parent = device.Parent;
        while(parent != null) {
            tokens.Insert(0, parent.ResolveName);
            parent = parent.Parent;
        }

        return string.Join(separator, tokens);

    }

    /// <summary>
    /// Filters an in-memory list rather than a query. It returns nothing when the parent has no
    /// path or ChildrenCount is 0. Otherwise it matches on path prefix, so the parent's own entry
    /// is kept if it appears in the list.
    /// </summary>
    public static IEnumerable<DeviceSearchListModel> SelectDescendants(this Device parent, IEnumerable<DeviceSearchListModel> allDevices) {
        if(parent.MaterializedPath == null || parent.ChildrenCount == 0)
            return Array.Empty<DeviceSearchListModel>();

        return allDevices.Where(it =>
            it.Device?.MaterializedPath != null &&
            it.Device.MaterializedPath.StartsWith(parent.MaterializedPath.Path)
        );
    }

    /// <summary>
    /// False when State is null. If Type or Machine is missing, the right side is null and a
    /// non-null State cannot equal it.
    /// </summary>
    public static bool IsInInitialState(this Device device) {
        return device.State is not null &&
            device.State == device.Type?.Machine?.DefaultInitialState;
    }

    /// <summary>
    /// Non-termination devices are never terminated. When no available transition carries the
    /// terminated or installation-complete internal name, the result comes from whether a completed
    /// task has the termination-complete or terminated name. Otherwise the result is true.
    /// </summary>
    public static bool IsTerminated(this Device device, IEnumerable<DeviceMachineTransition> availableTransitions) {
        if(!device.IsTermination()) return false;
        if(availableTransitions.All(it => it.Name != AppResources.TerminatedInternal && it.Name != AppResources.InstallationCompleteInternal))
            return device.DeviceTasks.Any(it =>
                (it.Name == AppResources.TerminationCompleteInternal || it.Name == AppResources.TerminatedInternal) &&
                it.IsCompleted
            );
        return true;
    }

    public static bool IsTermination(this Device device) {
        return device.Type.IsTerminationType;
    }

    public static bool HasTerminations(this Device device) {
        return device.Children.Any(it => it.IsTermination());
    }

    /// <summary>
    /// The "from" end of a termination is recognised only by the DashA name suffix.
    /// </summary>
    public static bool IsFromTermination(this Device device) {
        return device.Name.EndsWith(AppResources.DashA);
    }

    /// <summary>
    /// Returns the first loaded child that is both a termination and a "from" end, or null when
    /// there is none.
    /// </summary>
    public static Device? FromTermination(this Device device) {
        return device.Children.FirstOrDefault(it =>
            it.IsTermination() &&
            it.IsFromTermination()
        );
    }

    /// <summary>
    /// The "to" end is recognised by the DashZ suffix, in the same way as IsFromTermination.
    /// </summary>
    public static bool IsToTermination(this Device device) {
        return device.Name.EndsWith(AppResources.DashZ);
    }

    public static Device? ToTermination(this Device device) {
        return device.Children.FirstOrDefault(it =>
            it.IsTermination() &&
            it.IsToTermination()
        );
    }

    /// <summary>
    /// Requires Type to be loaded on the device and on each child. Children carry only Id and
    /// DeviceClass, with no names or nested children.
    /// </summary>
    public static SystemPickerDeviceRecord ToDeviceRecord(this Device device) {

        return new SystemPickerDeviceRecord {
            Id = device.Id,
            Disabled = device.Disabled,
            Name = device.Name,
            DisplayName = device.DisplayName,
            DeviceClass = device.Type.DeviceClass,
            MaterializedPath = device.MaterializedPath,
            Children = device.Children.Select(c => new SystemPickerDeviceRecord {
                Id = c.Id,
                DeviceClass = c.Type.DeviceClass
            }).ToList()
        };

    }

}
