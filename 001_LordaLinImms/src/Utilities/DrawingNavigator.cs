/*
 * Opens the drawing viewer and the drawing list screens. Drawings, drawing sets, devices and the
 * current user are loaded through the data action executor with no-tracking queries. A device is
 * mapped to its top-level system by comparing materialized path prefixes, and the result becomes
 * the device container in the navigation parameters. The viewer method runs in a fixed order: load
 * the drawing, resolve the container, check permission, collect sibling drawing sync IDs, post the
 * display event, navigate, then announce the new navigation point. The class holds only injected
 * services and keeps no mutable state between calls.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities;

public sealed class DrawingNavigator(
    IDataActionExecutor dataActionExecutor,
    IViewModelNavigator navigator,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    IMessagePresenter messagePresenter)
    : IDrawingNavigator
{
    /// <summary>
    /// Each dependency is checked once here, so a missing service fails at construction and the
    /// methods below can use the fields without null checks.
    /// </summary>
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    private readonly IViewModelNavigator navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    private readonly IEventBus eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    private readonly IMessagePresenter messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

    /// <summary>
    /// Length of the materialized path of a top-level system device.
    /// </summary>
    private const int TopLevelSystemPathLength = 17;

    /// <summary>
    /// Returns early without navigating when the drawing is missing. A container passed in is used
    /// as-is, and the options object may be swapped for a copy that carries a work package list
    /// parameter. A back stack with a single drawing list entry lets Back land on the list filtered
    /// to this drawing's set and location.
    /// </summary>
    public async Task DisplayDrawingViewerAsync(long drawingId, DeviceContainer? deviceContainer = null, DrawingNavigationOptions? options = null, CancellationToken ct = default)
    {
        // Get the drawing
        Drawing? drawing = await dataActionExecutor.Run(async (dc, ct) => await dc
            .Set<Drawing>()
            .Include(it => it.DrawingSet)
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == drawingId && it.DrawingSet != null, ct), ct);

        // The query already drops drawings without a set, so this one check covers both a missing
        // drawing and a missing set. The message is fired without awaiting, so the method returns
        // at once.
        if (drawing?.DrawingSet == null)
        {
            // Show error message
            messagePresenter.Present(AppResources.DrawingNotFound, false, null, null, null, ct).RunAndForget();
            return;
        }

        // Resolve the device container
        deviceContainer ??= await ResolveDeviceContainerAsync(drawing.DrawingSet.RootDeviceId ?? 0, ct);

        // Check sustainment permission
        bool isSustainmentUser = await IsSustainmentUser(ct);

        // Create drawing list parameter
        DrawingListViewModel.Parameter drawingListParameter = new()
        {
            DeviceContainer = new DeviceContainer(
                deviceContainer.Value.SystemId,
                deviceContainer.Value.SystemSyncId,
                deviceContainer.Value.SystemName,
                true,
                null,
                null,
                null,
                isSustainmentUser),
            SelectedDrawingSet = drawing.DrawingSetId,
            SelectedLocation = drawing.LocationId,
        };

        // Get drawing sync IDs in the same set
        List<long> drawingSyncIdsInDrawingSet = options?.DrawingInSetSyncIds
            ?? await dataActionExecutor.Run(async (dc, ct) => await dc
                .Set<Drawing>()
                .Where(it => it.DrawingSetId == drawing.DrawingSetId && it.SyncId.HasValue)
                .OrderBy(it => it.Name)
                .Select(it => it.SyncId!.Value)
                .ToListAsync(ct), ct);

        // Post device container display event
        await eventBus.Post(new DeviceContainerDisplayEvent(deviceContainer.Value, GetType()));

        // Only when the caller came from work package details and gave no source list parameter is
        // one taken from the first work package list view model still held in the store.
        if (options?.CameFromWorkPackageDetails == true && options.SourceWorkPackageListParameter == null)
        {
            WorkPackageListViewModel.Parameter? wpListParam = navigator.ViewPresenter.ViewModelStore
                .OfType<WorkPackageListViewModel>()
                .FirstOrDefault()?.GetParameter();

            if (wpListParam != null && options != null)
            {
                // A new options object is built from the listed properties plus the found
                // parameter, and the caller's instance is left unchanged. If no list view model
                // exists, the original options pass through.
                options = new DrawingNavigationOptions
                {
                    ZoomToPin = options.ZoomToPin,
                    ShowDeviceDetails = options.ShowDeviceDetails,
                    ObjectType = options.ObjectType,
                    Id = options.Id,
                    WorkPackageId = options.WorkPackageId,
                    WorkPackageName = options.WorkPackageName,
                    IsP6ActivityId = options.IsP6ActivityId,
                    StartSweep = options.StartSweep,
                    CameFromWorkPackageDetails = options.CameFromWorkPackageDetails,
                    SelectedDeviceSyncIds = options.SelectedDeviceSyncIds,
                    DrawingInSetSyncIds = options.DrawingInSetSyncIds,
                    SourceWorkPackageListParameter = wpListParam
                };
            }
        }

        // On phones, case drawings opened from a case list get an empty back stack. Every other
        // call gets the drawing list entry built above.
        IImmutableStack<ViewModelBackStackEntry> backstack = ShouldUseDirectCasePhoneNavigation(options)
            ? ImmutableStack<ViewModelBackStackEntry>.Empty
            : ViewModelBackStackEntry.Create<DrawingListViewModel>(drawingListParameter).ToBackStack();

        // Navigate to drawing with options
        await navigator.Navigate<DrawingViewModel, DrawingViewModel.Parameter>(new DrawingViewModel.Parameter
        {
            DeviceContainer = new DeviceContainer(
                deviceContainer.Value.SystemId ?? 0,
                deviceContainer.Value.SystemSyncId,
                deviceContainer.Value.SystemName,
                true,
                drawingId,
                drawing.SyncId,
                drawing.Name,
                isSustainmentUser),
            BackStack = backstack,
            DrawingNavigationOptions = options,
            DrawingInSetSyncIds = drawingSyncIdsInDrawingSet,
            SelectedDrawingSet = drawing.DrawingSetId,
            SelectedLocation = drawing.LocationId,
            SourceDrawingListParameter = drawingListParameter
        }, ct: ct);

        // Update navigation point
        eventBus.Post(new NavigationPointChangeEvent(NavigationPoint.Drawing)).RunAndForget();
    }

    /// <summary>
    /// Opens the drawing list for the system that owns a drawing set's root device, with the
    /// supplied back stack. Any container passed in is kept unless the set or its root path is
    /// missing.
    /// </summary>
    public async Task DisplayDrawingSelectorAsync(long drawingSetId, IImmutableStack<ViewModelBackStackEntry> backstack, DeviceContainer? deviceContainer = null, CancellationToken ct = default)
    {
        DrawingSet? drawingSet = await dataActionExecutor.Run(async (dc, ct) => await dc
            .Set<DrawingSet>()
            .Include(it => it.RootDevice.MaterializedPath)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == drawingSetId, ct), ct);

        // A missing set, root device or path forces the default container and overrides any
        // container the caller supplied.
        if (drawingSet?.RootDevice?.MaterializedPath == null)
        {
            deviceContainer = DeviceContainer.Default;
        }

        // When the set was missing, deviceContainer was just assigned, so the right-hand side and
        // its null-forgiving dereference are not evaluated. A null root device id becomes 0, which
        // resolves to the default.
        deviceContainer ??= await ResolveDeviceContainerAsync(drawingSet!.RootDeviceId ?? 0, ct);

        await navigator.Navigate<DrawingListViewModel, DrawingListViewModel.Parameter>(new DrawingListViewModel.Parameter
        {
            DeviceContainer = new DeviceContainer(
                deviceContainer.Value.SystemId,
                deviceContainer.Value.SystemSyncId,
                deviceContainer.Value.SystemName,
                false,
                null,
                null,
                null,
                deviceContainer.Value.AllowDefaultSystem),
            BackStack = backstack
        }, ct: ct);
    }

    /// <summary>
    /// Looks only at view models tagged "CenterFrame" and returns null when none of them is a
    /// drawing view model.
    /// </summary>
    public DrawingViewModel? GetCurrentDrawingViewModel() =>
        navigator.ViewPresenter.FindViewModelsByTag("CenterFrame").OfType<DrawingViewModel>().FirstOrDefault();

    public bool IsDisplayingDrawing(long drawingId)
    {
        DrawingViewModel? current = GetCurrentDrawingViewModel();
        // With no current viewer the left side is null, so the comparison yields false.
        return current?.DrawingId == drawingId;
    }

    /// <summary>
    /// Maps any device to the top-level system it belongs to, or to DeviceContainer.Default when
    /// that cannot be worked out.
    /// </summary>
    public async Task<DeviceContainer> ResolveDeviceContainerAsync(long deviceId, CancellationToken ct = default)
    {
        // Zero is treated as "no device", matching callers that turn a null root device id into 0.
        if (deviceId == 0)
            return DeviceContainer.Default;

        return await dataActionExecutor.Run(async (dc, ct2) =>
        {
            // The inner join with the device type supplies DeviceClass. A device whose TypeId
            // matches no type yields null here, and so the default.
            var device = await dc
                .Set<Device>()
                .Include(it => it.MaterializedPath)
                .AsNoTracking()
                .Where(it => it.Id == deviceId)
                .Join(dc.Set<DeviceType>(), device => device.TypeId, type => type.Id, (device, type) => new
                {
                    device.Id,
                    device.SyncId,
                    device.Name,
                    device.DisplayName,
                    type.DeviceClass,
                    device.MaterializedPath
                })
                .FirstOrDefaultAsync(ct2);

            if (device == null || device.MaterializedPath?.Path == null)
                return DeviceContainer.Default;

            // A path exactly TopLevelSystemPathLength long means the device is itself top-level.
            // It is returned only if its class is System. Example: DisplayName "Main" with Name
            // "S1" gives "Main (S1)", and a blank DisplayName gives "S1".
            if (device.MaterializedPath.Path.Length == TopLevelSystemPathLength)
            {
                return device.DeviceClass == DeviceClass.System
                    ? new DeviceContainer(
                        device.Id,
                        device.SyncId,
                        string.IsNullOrWhiteSpace(device.DisplayName) ? device.Name : $"{device.DisplayName} ({device.Name})")
                    : DeviceContainer.Default;
            }
            else
            {
                // For a deeper device, the first TopLevelSystemPathLength characters of its path
                // are taken as the path of its top-level ancestor. The ancestor is looked up by
                // exact path equality.
                string topLevelSystemPath = device.MaterializedPath.Path[..TopLevelSystemPathLength];
                var system = await dc
                    .Set<Device>()
                    .AsNoTracking()
                    .Where(it => it.MaterializedPath != null && it.MaterializedPath.Path == topLevelSystemPath)
                    .Select(it => new { it.Id, it.SyncId, it.Name, it.DisplayName })
                    .FirstOrDefaultAsync(ct2);

                // Unlike the top-level branch, the ancestor's device class is not checked here.
                // Any device with that exact path is returned.
                return system != null
                    ? new DeviceContainer(
                        system.Id,
                        system.SyncId,
                        string.IsNullOrWhiteSpace(system.DisplayName) ? system.Name : $"{system.DisplayName} ({system.Name})")
                    : DeviceContainer.Default;
            }
        }, ct);
    }

    /// <summary>
    /// Loads the current session user inside the executor and throws InvalidOperationException when
    /// no user is found. The flag comes from MobileSustainmentLoadType.
    /// </summary>
    private Task<bool> IsSustainmentUser(CancellationToken ct)
    {
        return dataActionExecutor.Run(async (dc, ct2) =>
        {
            var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct2)
                ?? throw new InvalidOperationException("user");
            return user.MobileSustainmentLoadType();
        }, ct);
    }

    /// <summary>
    /// All conditions must hold: phone idiom, non-null options, Case object type, a source case id
    /// and non-blank case list JSON. Otherwise false.
    /// </summary>
    private static bool ShouldUseDirectCasePhoneNavigation(DrawingNavigationOptions? options)
    {
        if (!AppDeviceIdiom.IsPhone || options is null)
        {
            return false;
        }

        return options.ObjectType is DrawingObjectType.Case
            && options.SourceCaseId.HasValue
            && !string.IsNullOrWhiteSpace(options.SourceCaseListParameterJson);
    }
}
