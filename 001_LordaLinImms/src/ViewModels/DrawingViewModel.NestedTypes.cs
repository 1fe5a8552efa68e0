#pragma warning disable CA1416

using System.Collections.Frozen;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Renderers.RenderObjects;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using Splat;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Serialization;
using System.Runtime.Versioning;

namespace LordaLin.Imms.ViewModels;

#pragma warning disable CA1416

public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
    /// <summary>
    /// A device with no SyncId is never treated as selected, even if the selection holds ids.
    /// </summary>
    private bool IsSelectedDevice(DrawingDeviceModel it) { return it.SyncId is long x && drawingNavigationOptions.SelectedDeviceSyncIds.Contains(x); }
    private bool IsSelectedEntityDevice(DrawingDeviceModel it) { return it.Id == SelectedEntityId; }
    private bool IsSelectedEntityPin(DrawingPinModel it) { return it.EntityId == SelectedEntityId; }

    private sealed record OffSheetReferenceScopeSelection(
        List<long> SelectedDeviceIds,
        OffSheetReferenceScope ActiveScope)
    {
        /// <summary>
        /// Empty id list with the AllDevices scope, shared as one instance; its list is mutable, so
        /// callers must not add to it.
        /// </summary>
        public static OffSheetReferenceScopeSelection AllDevices { get; } =
            new(new List<long>(), OffSheetReferenceScope.AllDevices);
    }

    public sealed record DrawingWorkPackageData(string WorkPackageName, long WorkPackageId, bool IsP6ActivityId = false);

#if BADGE_UPDATE_COPY // one-of-several copy: DrawingViewModel.DeviceUpdates.cs declares it beside its one caller
    private sealed record DeviceBadgeLockoutUpdate(
        long DeviceId,
        int OpenIssuesCount,
        bool HasLockoutCase,
        bool HasLockedComponentsOffDrawing);
#endif

    public sealed partial class Parameter : BaseScreenParameter
    {
        [DataMember] public List<long?> SelectedAssemblies { get; set; } = null!;
    }

    /// <summary>
    /// Index of one drawing's render objects by entity id, rebuilt whole from the current scene so
    /// lookups need not scan every object.
    /// </summary>
    private sealed class DrawingSceneObjectIndex
    {
        public List<RenderObjectBase> AllObjects { get; } = new();
        public List<AssemblyObject> Assemblies { get; } = new();
        public List<LabelObject> Labels { get; } = new();
        public List<PinObject> Pins { get; } = new();
        public Dictionary<long, AssemblyObject> AssembliesById { get; } = new();
        public Dictionary<long, List<RenderObjectBase>> DeviceObjectsById { get; } = new();
        private readonly Dictionary<long, List<RenderObjectBase>> objectsById = new();

        /// <summary>
        /// All collections are cleared first, so calling this twice with the same objects leaves no
        /// duplicates; an empty sequence leaves an empty index.
        /// </summary>
        public void Rebuild(IEnumerable<RenderObjectBase> renderObjects)
		{
			AllObjects.Clear();
			Assemblies.Clear();
			Labels.Clear();
			Pins.Clear();
			AssembliesById.Clear();
			DeviceObjectsById.Clear();
            objectsById.Clear();

            foreach (var renderObject in renderObjects)
            {
                AllObjects.Add(renderObject);

                // Every object is indexed by entity id whatever its type, so one id can map to
                // assemblies, labels and pins together.
                if (!objectsById.TryGetValue(renderObject.EntityId, out var objectsForEntity))
                {
                    objectsForEntity = new List<RenderObjectBase>();
                    objectsById.Add(renderObject.EntityId, objectsForEntity);
                }

                objectsForEntity.Add(renderObject);

                // Lasso objects carry a device entity type but are left out of the per-device
                // lists, so those lists hold only the shapes drawn for the device itself.
                if (renderObject is not LassoObject && renderObject.EntityType == DrawingObjectType.Device)
                {
                    if (!DeviceObjectsById.TryGetValue(renderObject.EntityId, out var deviceObjects))
                    {
                        deviceObjects = new List<RenderObjectBase>();
                        DeviceObjectsById.Add(renderObject.EntityId, deviceObjects);
                    }

                    deviceObjects.Add(renderObject);
                }

                switch (renderObject)
                {
                    case AssemblyObject assembly:
                        Assemblies.Add(assembly);
                        // TryAdd keeps the first assembly seen for an entity id; a later assembly
                        // with the same id still lands in Assemblies but is not reachable by id.
                        AssembliesById.TryAdd(assembly.EntityId, assembly);
                        break;
                    case LabelObject label:
                        Labels.Add(label);
                        break;
                    case PinObject pin:
                        Pins.Add(pin);
                        break;
                }
            }
		}

		/// <summary>
		/// On a miss the out value is null despite the non-null type, so check the return value
		/// before use.
		/// </summary>
		public bool TryGetAssembly(long deviceId, out AssemblyObject assembly) => AssembliesById.TryGetValue(deviceId, out assembly!);
		public bool TryGetDeviceObjects(long deviceId, out List<RenderObjectBase> renderObjects) => DeviceObjectsById.TryGetValue(deviceId, out renderObjects!);
		public bool TryGetObjects(long entityId, out List<RenderObjectBase> renderObjects) => objectsById.TryGetValue(entityId, out renderObjects!);
	}
}
