/*
 * Loads and saves a device's custom fields, and turns custom fields tagged for upstream or
 * downstream LOTO into "safety" fields that list other devices. InitializeModelAsync finds the
 * user, sets CanUpdate from the device's active contracts, and loads the fields model.
 * SetSafetyCustomFieldsAsync then resolves the device names in those fields before Model is
 * assigned. When DrawingDevices is non-empty, matched fields get CanLock and HasLock from their
 * overlap with it. Clicking a lock switches off other enabled locks, toggles the clicked one and
 * posts DeviceSafetyLockUpdatedEvent; clicking a device opens its details and passes
 * DrawingDevices and BackStack along.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reactive;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public class DeviceDetailsCustomFieldsViewModel : BaseDetailsCustomFieldsViewModel
{
    private readonly IDeviceActionManager deviceActionManager;
    private readonly IViewModelNavigator navigator;

    /// <summary>
    /// Not read here except to be forwarded unchanged in the navigation parameter when a device is
    /// clicked.
    /// </summary>
    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

    public ReactiveCommand<long, Unit> DeviceClickedCommand { get; set; }

    /// <summary>
    /// Device ids; when non-empty, lock state is computed during initialization, so it has to be
    /// set before InitializeModelAsync runs to take effect.
    /// </summary>
    public HashSet<long> DrawingDevices { get; set; } = [];

    /// <summary>
    /// Maps each safety field to the devices its values name; filled only by
    /// SetSafetyCustomFieldsAsync and read by the lock handlers.
    /// </summary>
    public Dictionary<CustomField, List<DeviceListModel>> SafetyCustomFields { get; private set; } = [];

    public ReactiveCommand<CustomField, Unit> LockClickedCommand { get; set; }

    public DeviceDetailsCustomFieldsViewModel(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        ICustomFieldFileManager customFieldFileManager,
        INetworkStatusMonitor networkStatusMonitor,
        IFileManager fileManager,
        IEventBus eventBus,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IHasUserSession hasUserSession,
        IDeviceActionManager deviceActionManager,
        IViewModelNavigator navigator)
        : base(
            dataActionExecutor,
            networkActionExecutor,
            customFieldFileManager,
            networkStatusMonitor,
            fileManager,
            eventBus,
            timeZoneOffsetProvider,
            hasUserSession)
    {
        ArgumentNullException.ThrowIfNull(deviceActionManager);
        ArgumentNullException.ThrowIfNull(navigator);

        this.deviceActionManager = deviceActionManager;
        this.navigator = navigator;

        // Device clicks run asynchronously through navigation, while lock clicks run
        // synchronously.
        DeviceClickedCommand = ReactiveCommand.CreateFromTask<long>(HandleDeviceClicked);
        LockClickedCommand = ReactiveCommand.Create<CustomField>(HandleLockClicked);
    }

    protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);

        // Without a user, Model and CanUpdate are left as they were.
        if (user is null)
        {
            return;
        }

        // Only contracts that are active and not disabled count toward the update permission.
        var contractIds = await dc
            .Set<DeviceContract>()
            .Where(it => it.DeviceId == EntityId && it.Contract.Status == ContractStatus.Active && !it.Contract.Disabled)
            .Select(it => it.ContractId)
            .ToHashSetAsync(ct);

        CanUpdate = user.CanUpdateDevice(contractIds);

        // The upstream and downstream LOTO tags are passed only on Apple idioms; elsewhere they
        // are empty strings.
        var model = await new GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>
        {
            Entity = new DeviceCustomFieldsEntity(HasUserSession, EntityId),
            UserSyncId = HasUserSession.UserSession.UserId,
            FileManager = FileManager,
            IsDisplayInForm = false,
            DisplayTag = "EntityDisplay=True",
            UpstreamTag = AppDeviceIdiom.IsApple ? "DISPLAY_UPSTREAM_LOTO" : string.Empty,
            DownstreamTag = AppDeviceIdiom.IsApple ? "DISPLAY_DOWNSTREAM_LOTO" : string.Empty
        }.Execute(dc, ct);

        if (model is null)
        {
            Model = null;
            return;
        }

        // SafetyCustomFields is filled before Model is assigned, so it is complete by the time
        // Model changes.
        await SetSafetyCustomFieldsAsync(dc, model, ct);

        Model = model;

        DownloadCustomFieldFileThumbnails();
    }

    private async Task SetSafetyCustomFieldsAsync(DataContext dc, EntityCustomFieldsModel model, CancellationToken ct)
    {
        if (model?.Groups is null || model.GroupTypeMap is null)
        {
            return;
        }

        // 1. Gather devices per CustomField
        var deviceNamesByCustomField = new HashSet<string>();
        // Each field keeps its own name set for mapping later, while deviceNamesByCustomField
        // collects the union of all names so one query fetches every device.
        var customFieldsToProcess = new List<(CustomField customField, HashSet<string> deviceNames)>();

        foreach (var groupItem in model.Groups.Where(g => g.IsVisible))
        {
            var visibleCustomFields = GetVisibleCustomFields(groupItem, model.GroupTypeMap);

            if (visibleCustomFields.Length == 0)
            {
                continue;
            }

            foreach (var customField in visibleCustomFields)
            {
                // Returns an empty set for fields without a LOTO tag and leaves out the current
                // device's own name.
                var deviceNames = ProcessCustomFieldDeviceNames(customField, model.EntityDetails.Name);

                if (deviceNames.Count > 0)
                {
                    customFieldsToProcess.Add((customField, deviceNames));
                    deviceNamesByCustomField.UnionWith(deviceNames);
                }
            }
        }

        // No names means no database query.
        if (deviceNamesByCustomField.Count == 0)
        {
            return;
        }

        // 2. Retrieve all DeviceListModels
        var deviceModels = await new GetDeviceListModelsByNamesAction
        {
            HasUserSession = HasUserSession,
            DeviceId = model.EntityDetails.Id.GetValueOrDefault(),
            DeviceNames = deviceNamesByCustomField
        }.Execute(dc, ct);

        if (deviceModels.Count == 0)
        {
            return;
        }

        // Keys use DisplayName, falling back to Name, compared ignoring case to match the name
        // sets; a name with no device yields an empty sequence rather than an error.
        var deviceModelLookup = deviceModels
            .ToLookup(d => d.DisplayName ?? d.Name, StringComparer.OrdinalIgnoreCase);

        // 3. Map device models to CustomFields
        bool drawingViewIsLinked = DrawingDevices?.Count > 0;
        // Stays null when no drawing is linked and is dereferenced only inside the
        // drawingViewIsLinked branch.
        var relatedDevices = drawingViewIsLinked ? DrawingDevices : null;

        foreach (var (customField, deviceNames) in customFieldsToProcess)
        {
            var deviceModelsForField = deviceNames
                .SelectMany(name => deviceModelLookup[name])
                .ToList();

            // Fields whose names match no device are not added to SafetyCustomFields.
            if (deviceModelsForField.Count == 0)
            {
                continue;
            }

            // Example: DrawingDevices {5, 9}, field devices {9, 12}, current device 3 gives
            // CanLock true, because 9 is shared, and HasLock false; LockEnabled always starts off.
            if (drawingViewIsLinked)
            {
                var deviceIds = deviceModelsForField.Select(d => d.Id).ToHashSet();
                customField.CanLock = relatedDevices!.Overlaps(deviceIds);
                customField.HasLock = relatedDevices!.Contains(model.EntityDetails.Id.GetValueOrDefault());
                customField.LockEnabled = false;
            }

            // TryAdd keeps the first list if the same field is already a key, as on a repeated
            // initialization.
            SafetyCustomFields.TryAdd(customField, deviceModelsForField);
        }
    }

    private static CustomField[] GetVisibleCustomFields(
        CustomFieldGroup group,
        IDictionary<CustomFieldGroup, ICollection<CustomField>> groupTypeMap)
    {
        // A group missing from the map contributes no fields.
        if (!groupTypeMap.TryGetValue(group, out var customFields))
        {
            return [];
        }

        // A field counts only when it is visible, viewing is not forbidden and it has at least one
        // visible value.
        return customFields
            .Where(cf => cf.IsVisible && !cf.IsViewingForbidden && cf.VisibleValues?.Any() == true)
            .ToArray();
    }

    private static HashSet<string> ProcessCustomFieldDeviceNames(CustomField customField, string currentDeviceName)
    {
        // A missing attribute yields an empty description, so the field is treated as non-LOTO.
        var typeDescription = customField.TypeAttributeModel?.Attribute?.Description ?? string.Empty;

        // Case-sensitive substring checks; a description may carry both tags.
        var isUpstreamLoto = typeDescription.Contains("DISPLAY_UPSTREAM_LOTO");
        var isDownstreamLoto = typeDescription.Contains("DISPLAY_DOWNSTREAM_LOTO");

        if (!isUpstreamLoto && !isDownstreamLoto)
        {
            return [];
        }

        var visibleValues = customField.VisibleValues;

        // Example: values "Valve 1", " valve 1 " and "" give {"Valve 1"}, because only string
        // values are kept, trimmed, emptied names are dropped and duplicates collapse ignoring
        // case.
        var deviceNames = visibleValues?
            .Where(cfValue => cfValue.Value is string)
            .Select(cfValue => cfValue.Value.ToString()?.Trim())
            .Where(name => !string.IsNullOrEmpty(name))
            .ToHashSet(StringComparer.OrdinalIgnoreCase) ?? [];

        // Removal uses the set's case-insensitive comparer, so a device never lists itself.
        deviceNames.Remove(currentDeviceName);

        return deviceNames;
    }

    protected override async Task<long?> GetEntitySyncIdAsync(
        DataContext dc,
        CancellationToken ct)
    {
        return await dc.Set<Device>()
            .Where(it => it.Id == EntityId)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected override Task<List<DownloadCustomFieldFileBase>>
        GetDownloadEntityCustomFieldThumbnailsAsync(
            DataContext dc,
            long entitySyncId,
            IEnumerable<long> entityCustomFieldFileIds,
            CancellationToken ct)
    {
        // Only synchronized files that have a value and whose ids were requested become
        // non-interactive thumbnail downloads.
        return dc.Set<DeviceAttributeFile>()
            .AsNoTracking()
            .Where(it =>
                entityCustomFieldFileIds.Contains(it.Id) &&
                it.SyncStatus == DataSyncStatus.Synchronized &&
                it.Value != null)
            .Select(it => new DownloadDeviceCustomFieldFile(
                FileManager,
                entitySyncId,
                it.SyncId.Value,
                it.Value.Digest,
                FileManagerType.Thumbnail,
                NetworkActionType.NonInteractive))
            .Cast<DownloadCustomFieldFileBase>()
            .ToListAsync(ct);
    }

    protected override async Task SaveAsync(DataContext dc, EntityCustomFieldsModel model, CancellationToken ct = default)
    {
        // The analytics event is posted before the update is created.
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceDetailsCustomFieldsViewSave");

        var deviceUpdateModel = new DeviceUpdateModel
        {
            DeviceId = EntityId,
            CustomFieldsModel = model
        };

        await deviceActionManager.CreateDeviceUpdate(deviceUpdateModel, ct: ct);
    }

    private Task HandleDeviceClicked(long deviceId, CancellationToken ct)
    {
        // Passing DrawingDevices and BackStack lets the opened device keep the same drawing
        // context and back navigation.
        var parameter = new DeviceDetailsContainerViewModel.Parameter
        {
            EntityId = deviceId,
            DrawingDevices = DrawingDevices,
            BackStack = BackStack
        };

        return navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    private void HandleLockClicked(CustomField customField)
    {
        // Fields that are not safety fields ignore the click.
        if (!SafetyCustomFields.TryGetValue(customField, out var devices))
        {
            return;
        }

        // The current device id is required for the posted event.
        if (Model?.EntityDetails?.Id is not { } deviceId)
        {
            return;
        }

        // When none of the field's devices is on the drawing, a message is shown instead of
        // toggling.
        if (!customField.CanLock)
        {
            var parameter = new MessageViewModel.Parameter
            {
                MessageTitle = AppResources.DevicesNotOnDrawing,
                MessageText = AppResources.DevicesForSafetyNotOnDrawing,
                DismissButtonText = AppResources.Dismiss
            };

            navigator.NavigateMessage(parameter, ViewPresenterOptionsProvider.GetOptions()).RunAndForget();
            return;
        }

        // Other enabled locks are switched off first, so at most one lock is enabled through this
        // handler; the clicked field is excluded, so its own state is toggled from its previous
        // value.
        SetEnabledLocksOff(customField);
        customField.LockEnabled = !customField.LockEnabled;

        // The event carries every device the field references, not only those on the drawing.
        var deviceIds = devices.Select(it => it.Id).ToHashSet();

        EventBus
            .Post(new DeviceSafetyLockUpdatedEvent
            (
                Model.EntityDetails.Id,
                deviceIds,
                customField.LockEnabled,
                customField.IsDownstream
            ))
            .RunAndForget();
    }

    /// <summary>
    /// Passing null excludes nothing, so every enabled lock is switched off.
    /// </summary>
    private void SetEnabledLocksOff(CustomField excludeCustomField)
    {
        if (SafetyCustomFields.Count == 0)
        {
            return;
        }

        var customFields = SafetyCustomFields.Keys
            .Where(cf => cf != excludeCustomField && cf.LockEnabled)
            .ToList();

        if (customFields.Count == 0)
        {
            return;
        }

        foreach (var customField in customFields)
        {
            customField.LockEnabled = false;
        }
    }

    /// <summary>
    /// Returns true only when at least one lock was on and has now been cleared.
    /// </summary>
    public bool ResetEnabledSafetyLocks()
    {
        var isLockEnabled = SafetyCustomFields.Keys.Any(cf => cf.LockEnabled);
        
        if (!isLockEnabled)
        {
            return false;
        }

        SetEnabledLocksOff(null);

        return true;
    }

    /// <summary>
    /// Runs on the main thread and discards the result of the reset.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnDeviceResetSafetyLock(DeviceResetSafetyLockEvent @event)
    {
        ResetEnabledSafetyLocks();
    }
}
