/*
 * Holds the state of an open drawing, plus callback hooks that a view assigns to respond to zoom,
 * lock and safety-lock requests. The request methods check the device or pin against the model's
 * data, then invoke the matching hook; with no hook assigned, nothing happens. Isolated device ids
 * live in a DynamicData SourceList. Every method here touches that list under a private lock, and
 * the list is exposed read-only through an observable view. The collection properties replace null
 * with a new empty collection on both get and set, so readers never see null. QuickFilterModel
 * derives its icon and value-only flag from markers in an attribute's description text.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using System.Text.RegularExpressions;
using DynamicData;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Models;

public partial class DrawingModel
{
    /// <summary>
    /// These hooks are null until a consumer assigns them; the null-conditional Invoke calls make
    /// an unassigned hook a no-op.
    /// </summary>
    public Action<long>? OnZoomToDevice;
    public Action<DrawingObjectType, long>? OnZoomToPin;
    public Action<DrawingObjectType, ISet<long>?>? FilterDrawingEntities;
    public Action? OnLockDrawing;
    public Action? OnSafetyLockIsOff;
    
    private readonly ILogger logger = Logging.GetLogger<DrawingModel>();
    /// <summary>
    /// Guards the count, snapshot, clear and add operations below; reads through the
    /// IsolatedDeviceIds view do not take this lock.
    /// </summary>
    private readonly Lock isolatedDeviceIdsLock = new Lock();
    private readonly SourceList<long> isolatedDeviceIds = new();
    
    public long Id { get; set; }
    public long? SyncId { get; set; }
    public string? Name { get; set; }
    public bool IsFloorPlan { get; set; }
    public Location? Location { get; set; }
    public List<DrawingPinModel> DrawingPins { get; set; } = new();
    public SplnxDocumentModel? SplnxDocument { get; set; }
    /// <summary>
    /// The getter's ??= and the setter's fallback together mean assigning null leaves an empty list
    /// rather than null.
    /// </summary>
    public ICollection<DrawingDeviceModel> Devices
    {
        get => field ??= new List<DrawingDeviceModel>();
        set => field = value ?? new List<DrawingDeviceModel>();
    } = new List<DrawingDeviceModel>();
    public ICollection<QuickFilterModel> Filters
    {
        get => field ??= new List<QuickFilterModel>();
        set => field = value ?? new List<QuickFilterModel>();
    } = new List<QuickFilterModel>();
    public bool HasWorkPackages { get; set; }
    public ICollection<long> AvailableContractIds
    {
        get => field ??= new List<long>();
        set => field = value ?? new List<long>();
    } = new List<long>();
    public Dictionary<string, TaskDrawingReportModel> TaskColoringReports
    {
        get => field ??= new Dictionary<string, TaskDrawingReportModel>();
        set => field = value ?? new Dictionary<string, TaskDrawingReportModel>();
    } = new();
    public long? RootDeviceId { get; init; }
    public byte[]? Digest { get; set; }
    public long Size { get; set; }
    public bool AllowPinPlacement { get; set; }
    /// <summary>
    /// Floor plans exclude both termination points and components, and both flags follow
    /// IsFloorPlan directly.
    /// </summary>
    public bool ExcludeTerminationPoints => IsFloorPlan;
    public bool ExcludeComponents => IsFloorPlan;
    public bool IsIsolationEnabled { get; set; }
    public IObservableList<long> IsolatedDeviceIds { get; }
    public List<long> SelectedWorkPackageIds
    {
        get => field ??= new List<long>();
        set => field = value ?? new List<long>();
    } = new();

    /// <summary>
    /// The observable view is created once here and keeps reflecting later adds and clears on the
    /// source list.
    /// </summary>
    public DrawingModel()
    {
        IsolatedDeviceIds = isolatedDeviceIds.AsObservableList();
    }


    public void ZoomToDevice(long deviceId)
    {
        // This searches all devices, including those not ShownOnDrawing, unlike IsDeviceInDrawing.
        var device = Devices?.FirstOrDefault(it => it.Id == deviceId);

        if (device is null)
        {
            // An unknown id is logged and the zoom hook is not called.
            logger.LogError("Cannot zoom to device with id: {DeviceId}", deviceId);
            return;
        }

        OnZoomToDevice?.Invoke(deviceId);
    }

    public void LockDrawing()
    {
        OnLockDrawing?.Invoke();
    }

    public void ZoomToPin(DrawingObjectType entityType, long entityId)
    {
        // A pin matches only when both the entity id and the entity type match, since ids of
        // different types can coincide.
        var devicePin = DrawingPins?.FirstOrDefault(it => it.EntityId == entityId && it.EntityType == entityType);

        if (devicePin is null)
        {
            logger.LogError("Cannot zoom to drawing pin with id: {EntityId}", entityId);
            return;
        }

        OnZoomToPin?.Invoke(entityType, entityId);
    }

    public void TurnSafetyLockOff()
    {
        OnSafetyLockIsOff?.Invoke();
    }
    
    public bool IsDeviceInDrawing(long deviceId)
    {
        return Devices.Any(it => it.Id == deviceId && it.ShownOnDrawing);
    }
    
    public bool IsPinInDrawing(DrawingObjectType entityType, long entityId)
    {
        return DrawingPins.Any(it => it.EntityId == entityId && it.EntityType == entityType);
    }

    public int IsolatedDeviceIdsCount
    {
        get
        {
            lock (isolatedDeviceIdsLock)
            {
                return isolatedDeviceIds.Count;
            }
        }
    }

    public List<long> GetIsolatedDeviceIdsSnapshot()
    {
        lock (isolatedDeviceIdsLock)
        {
            // Returns a copy, so callers can iterate it without holding the lock; an empty list
            // gets a new empty List.
            return isolatedDeviceIds.Count == 0 ? new List<long>() : isolatedDeviceIds.Items.ToList();
        }
    }

    public void ClearIsolation()
    {
        lock (isolatedDeviceIdsLock)
        {
            isolatedDeviceIds.Clear();
        }
    }

    public void AddToIsolation(IEnumerable<long>? deviceIds)
    {
        if (deviceIds is null)
        {
            return;
        }

        lock (isolatedDeviceIdsLock)
        {
            // Reusing an existing IList avoids enumerating the input twice. Ids already isolated
            // are appended again, because nothing here removes duplicates.
            var ids = deviceIds as IList<long> ?? deviceIds.ToList();
            if (ids.Count == 0)
            {
                return;
            }

            isolatedDeviceIds.AddRange(ids);
        }
    }

    public sealed partial class QuickFilterModel
    {
        public long AttributeId { get; }
        public string Name { get; }
        public List<long>? DeviceIds { get; init; }
        public ISet<long> SelectedDeviceIds { get; } = new HashSet<long>();
        public string Icon { get; }
        public bool IsValueOnly { get; }
        public bool IsSingleValue { get; }

        /// <summary>
        /// The icon and the value-only flag are both read from the attribute's description text.
        /// IsSingleValue simply mirrors IsValueOnly.
        /// </summary>
        public QuickFilterModel(EavAttribute eavAttribute)
        {
            AttributeId = eavAttribute.Id;
            Name = eavAttribute.Name;
            Icon = GetQuickFilterIconName(eavAttribute.Description);
            IsValueOnly = ResolveIsValueOnly(eavAttribute.Description);
            IsSingleValue = IsValueOnly;
        }

        public void AddToSelection(ICollection<long>? deviceIds)
        {
            // Null or empty input leaves the selection untouched; a set union also ignores ids
            // already selected.
            if (deviceIds is not { Count: > 0 })
            {
                return;
            }

            SelectedDeviceIds.UnionWith(deviceIds);
        }

        public void RemoveFromSelection(ICollection<long>? deviceIds)
        {
            if (deviceIds is not { Count: > 0 })
            {
                return;
            }

            SelectedDeviceIds.ExceptWith(deviceIds);
        }

        public void ClearSelection()
        {
            SelectedDeviceIds?.Clear();
        }
        
        /// <summary>
        /// Captures the run of ASCII letters after "Icon=" in the first match. "Icon=Pump;x" yields
        /// "Pump", and a description without the marker yields an empty icon name.
        /// </summary>
        [GeneratedRegex("Icon=(?<icon>[a-zA-Z]+)")]
        private static partial Regex QuickFilterIconRegex();

        private static string GetQuickFilterIconName(string attributeDescription)
        {
            var iconMatch = QuickFilterIconRegex().Match(attributeDescription);

            return iconMatch.Success ? iconMatch.Groups["icon"].Value : string.Empty;
        }

        private static bool ResolveIsValueOnly(string attributeDescription)
        {
            // The match ignores case, so "valueonly=TRUE" also counts, and the text may appear
            // anywhere in the description.
            return attributeDescription.Contains("ValueOnly=true", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Plain holder for a filter state: its id, task template id, display name and the matching
    /// device ids.
    /// </summary>
    public class QuickFilterStateModel
    {
        public List<long>? DeviceIds { get; init; }
        public long StateId { get; init; }
        public long TaskTemplateId { get; init; }
        public string? Name { get; init; }
    }
}
