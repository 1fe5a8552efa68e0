/*
 * Hosts the shared picker and sub-form logic for update forms built on a BaseUpdateModel, and
 * reports the form's outcome to whoever opened it. SetParameter copies the navigation Parameter
 * into protected properties that derived classes read, so it has to run before they are used. Most
 * Show methods share one pattern: build picker parameters from the model's current values,
 * navigate with GetViewPresenterOptions, and await the picker's Result. A null view model, a
 * cancelled picker or a null result leaves the model unchanged; otherwise the chosen ids are
 * turned back into entities and written into the model. The form's own outcome flows through a
 * single TaskCompletionSource, completed with an id by SetResult or with null by Dispose.
 */
#nullable enable
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseUpdateViewModel : FormViewModelWithLockableSaveButton<BaseUpdateViewModel.Parameter>
{
    /// <summary>
    /// Session passed to device metadata queries, activity validation and the user lookup in
    /// GetDeviceTransitionsAsync.
    /// </summary>
    protected readonly IHasUserSession HasUserSession;
    /// <summary>
    /// Runs a delegate with its own DbContext; used where no context is passed in, as in symptom
    /// loading and activity validation.
    /// </summary>
    protected readonly IDataActionExecutor DataActionExecutor;
    protected readonly IActivityActionDataProvider ActivityActionDataProvider;
    protected readonly ITimeZoneOffsetProvider TimeZoneOffsetProvider;
    protected readonly IUserLocationService UserLocationService;

    /// <summary>
    /// Set by SetParameter and read only by GetRootViewPresenterOptions; null, empty or whitespace
    /// makes that method request options with a null tag.
    /// </summary>
    private string? viewPresenterTag;

    /// <summary>
    /// Backs Result. Only the first completion counts, because both SetResult and Dispose use
    /// TrySetResult: an id from SetResult survives a later Dispose, and Dispose after an early null
    /// blocks any later SetResult.
    /// </summary>
    private readonly TaskCompletionSource<long?> result = new();

    /// <summary>
    /// ReactiveUI source generator turns this field into a change-notifying Title property; null!
    /// suppresses the nullable warning until a derived class assigns it.
    /// </summary>
    [Reactive] private string title = null!;

    /// <summary>
    /// Four services go to the base class; the five stored here are each checked and a null one
    /// throws ArgumentNullException.
    /// </summary>
    protected BaseUpdateViewModel(IHasUserSession hasUserSession, IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IActivityActionDataProvider activityActionDataProvider, ITimeZoneOffsetProvider timeZoneOffsetProvider, IUserLocationService userLocationService, IMessagePresenter messagePresenter, IEventBus eventBus)
        : base(navigator, analyticsManager, messagePresenter, eventBus)
    {
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        ActivityActionDataProvider = activityActionDataProvider ?? throw new ArgumentNullException(nameof(activityActionDataProvider));
        TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
        UserLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));
    }

    /// <summary>
    /// Navigation input for the form. Defaults: both device id collections are empty arrays,
    /// ShouldNavigateToObject is true, and ContractIds is null! so the caller is expected to supply
    /// it.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long? EntityId { get; init; }
        public ICollection<long> ContractIds { get; init; } = null!;
        public bool OnlyFilterSelectedContractsIfAllExist { get; init; }
        public long? CategoryId { get; init; }
        public ICollection<long>? AllowedManualCaseCategoryIds { get; init; }
        public ICollection<long>? ExcludedManualCaseCategoryIds { get; init; }
        public CaseCategoryScope CaseCategoryScope { get; init; }
        public bool ForceShowCategoriesIfPreselected { get; init; }
        public ICollection<long> CaseDeviceIds { get; init; } = Array.Empty<long>();
        public ICollection<long> UpstreamDeviceIds { get; init; } = Array.Empty<long>();
        public long? TransitionId { get; init; }
        public long? WorkTicketCaseId { get; init; }
        public long? FollowUpTaskId { get; init; }
        public long? RelatedTaskId { get; init; }
        public long? RelatedFormFieldId { get; init; }
        public string? Name { get; init; }
        public bool IsEdit { get; init; }
        /// <summary>
        /// Defaults to true, so callers must set false explicitly to skip navigating to the saved
        /// object.
        /// </summary>
        public bool ShouldNavigateToObject { get; init; } = true;
        public DrawingPinModel? DrawingPinModel { get; init; }
        public long? TemplateId { get; init; }
        public string? ViewPresenterTag { get; init; }
    }

    /// <summary>
    /// Awaited by the opener; yields the id passed to SetResult, or null when the view model is
    /// disposed before a result was set.
    /// </summary>
    public Task<long?> Result => result.Task;

    /// <summary>
    /// These properties are populated only by SetParameter; before that call the nullable ones are
    /// null and the rest hold type defaults.
    /// </summary>
    protected ICollection<long>? ContractIds { get; private set; }

    protected bool OnlyFilterSelectedContractsIfAllExist { get; private set; }

    protected long? CategoryId { get; private set; }

    protected ICollection<long>? AllowedManualCaseCategoryIds { get; private set; }

    protected ICollection<long>? ExcludedManualCaseCategoryIds { get; private set; }

    protected CaseCategoryScope CaseCategoryScope { get; private set; }

    protected bool ForceShowCategoriesIfPreselected { get; private set; }

    protected ICollection<long>? CaseDeviceIds { get; private set; }

    protected ICollection<long>? UpstreamDeviceIds { get; private set; }

    protected long? WorkTicketCaseId { get; private set; }

    protected long? FollowUpTaskId { get; private set; }

    protected long? RelatedTaskId { get; private set; }

    protected long? RelatedFormFieldId { get; private set; }

    protected long? EntityId { get; private set; }

    protected long? TransitionId { get; private set; }

    protected string? Name { get; private set; }

    protected bool IsEdit { get; private set; }

    protected bool ShouldNavigateToObject { get; private set; }

    protected DrawingPinModel? DrawingPinModel { get; private set; }

    protected long? TemplateId { get; private set; }

    /// <summary>
    /// Runs the base implementation first, then copies every parameter value. Collections are
    /// assigned by reference, not copied.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        ContractIds = parameter.ContractIds;
        OnlyFilterSelectedContractsIfAllExist = parameter.OnlyFilterSelectedContractsIfAllExist;
        CategoryId = parameter.CategoryId;
        AllowedManualCaseCategoryIds = parameter.AllowedManualCaseCategoryIds;
        ExcludedManualCaseCategoryIds = parameter.ExcludedManualCaseCategoryIds;
        CaseCategoryScope = parameter.CaseCategoryScope;
        ForceShowCategoriesIfPreselected = parameter.ForceShowCategoriesIfPreselected;
        CaseDeviceIds = parameter.CaseDeviceIds;
        UpstreamDeviceIds = parameter.UpstreamDeviceIds;
        WorkTicketCaseId = parameter.WorkTicketCaseId;
        FollowUpTaskId = parameter.FollowUpTaskId;
        RelatedTaskId = parameter.RelatedTaskId;
        RelatedFormFieldId = parameter.RelatedFormFieldId;
        EntityId = parameter.EntityId;
        TransitionId = parameter.TransitionId;
        Name = parameter.Name;
        IsEdit = parameter.IsEdit;
        ShouldNavigateToObject = parameter.ShouldNavigateToObject;
        DrawingPinModel = parameter.DrawingPinModel;
        TemplateId = parameter.TemplateId;
        // Kept private because only the root presenter options depend on it.
        viewPresenterTag = parameter.ViewPresenterTag;
    }

    /// <summary>
    /// Completes a still-pending Result with null so anything awaiting it finishes instead of
    /// waiting forever once the form is gone.
    /// </summary>
    public override void Dispose()
    {
        if (!result.Task.IsCompleted)
        {
            result.TrySetResult(null);
        }

        base.Dispose();
    }

    /// <summary>
    /// Single-value priority picker. model.Contract must be set, because its Id is read directly to
    /// load the contract's priorities.
    /// </summary>
    public async Task ShowPrioritySelectionAsync(DbContext dc, BaseUpdateModel model, Point buttonLocation = default, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();

        var priorities = await CaseCreateQueries.GetContractPrioritiesAsync(dc, model.Contract.Id, ct);

        // With no priorities configured a message is shown and no picker opens, so the current
        // priority stays.
        if (priorities.Count == 0)
        {
            await ShowNoPrioritiesMessageAsync(ct);
            return;
        }

        // Ordered ascending by PriorityNum: priorities numbered 3, 1, 2 are listed as 1, 2, 3.
        var items = priorities
            .OrderBy(it => it.PriorityNum)
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name, it.Description))
            .ToList();

        // Preselects the current priority, or nothing when none is set.
        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.Priorities,
            SelectedIds = model.Priority != null ? [model.Priority.Id] : new(),
            Items = items,
            IsSingleValue = true,
            PickerButtonLocation = buttonLocation
        };

        // A null view model means the picker was not presented; the model is left as it is.
        var vm = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        // Cancelling the picker is handled like closing it without a choice.
        try
        {
            selectedIds = await vm.Result;
        }
        catch (OperationCanceledException) { }

        // An empty selection keeps the current priority rather than clearing it, unlike the
        // state-reason picker, which clears on empty.
        if (selectedIds == null || selectedIds.Count == 0)
        {
            return;
        }

        // The picker is single-value, so only the first id of the set is used.
        var priority = priorities.First(it => it.Id == selectedIds.First());
        if (priority == null)
        {
            throw new InvalidOperationException("priority");
        }

        model.Priority = priority;
    }

    /// <summary>
    /// Multi-select picker over the model's available users; it throws when no contract is set,
    /// even though the contract is not otherwise read here.
    /// </summary>
    public async Task ShowAssignedSelectionAsync(BaseUpdateModel model, Point buttonLocation = default, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);

        if (model.Contract == null)
        {
            throw new InvalidOperationException(nameof(model.Contract));
        }

        ct.ThrowIfCancellationRequested();

        // A snapshot of the available users serves both as the picker items and as the lookup for
        // selected ids.
        var users = model.AvailableUsers.Items.ToList();
        var assignedIds = model.AssignedUsers.Items.GetIds().ToHashSet();

        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.Users,
            SelectedIds = assignedIds,
            Items = users.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.FullName)).ToList(),
            PickerButtonLocation = buttonLocation
        };

        var vm = await Navigator.Navigate<RecentUserPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        try
        {
            selectedIds = await vm.Result;
        }
        catch (OperationCanceledException) { }

        // Only null aborts; an empty set clears every assignment except the users kept below.
        if (selectedIds == null)
        {
            return;
        }

        // Assigned users who are no longer available could not appear in the picker, so they are
        // kept. Example: assigned {1, 2, 5}, available {1, 2, 3}, picked {2, 3}; the ids not
        // available are {5}, and the result is users 2, 3 and 5 ordered by FullName.
        var invalidUserIds = assignedIds.Except(model.AvailableUsers.Items.GetIds());
        var invalidUsers = model.AssignedUsers.Items.Where(it => invalidUserIds.Contains(it.Id));

        model.UpdateAssignedUsers(
            users.Where(it => selectedIds.Contains(it.Id)).Union(invalidUsers)
                .OrderBy(it => it.FullName));
    }

    /// <summary>
    /// Single-value picker over the model's state reasons, listed by name; unlike priority
    /// selection, an empty result clears the reason.
    /// </summary>
    public async Task ShowStateReasonSelectionAsync(BaseUpdateModel model, Point buttonLocation = default, CancellationToken ct = default)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        ct.ThrowIfCancellationRequested();

        // Materialised once so the picker items and the lookup of the chosen id use the same list.
        var items = model.StateReasons.ToList();
        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.Reasons,
            SelectedIds = model.StateReason != null ? [model.StateReason.Id] : new(),
            Items = items
                .OrderBy(it => it.Name)
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
                .ToList(),
            IsSingleValue = true,
            PickerButtonLocation = buttonLocation
        };

        var vm = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        try
        {
            selectedIds = await vm.Result;
        }
        catch (OperationCanceledException) { }

        if (selectedIds == null)
        {
            return;
        }

        // The user deselected the reason, so it is cleared.
        if (!selectedIds.Any())
        {
            model.StateReason = null;
            return;
        }

        // Single-value picker, so only the first selected id matters.
        var stateReason = items.First(it => it.Id == selectedIds.First());
        if (stateReason == null)
        {
            throw new InvalidOperationException(nameof(stateReason));
        }

        model.StateReason = stateReason;
    }

    /// <summary>
    /// Multi-select device picker that both enables or disables devices already on the model and
    /// adds newly picked ones. canDisableDevice can veto deselecting an enabled device that has a
    /// device issue.
    /// </summary>
    public async Task ShowDeviceSelectionAsync(DbContext dc, BaseUpdateModel model, Func<BaseUpdateModel.DeviceModel, CancellationToken, Task<bool>>? canDisableDevice, Point buttonLocation = default, CancellationToken ct = default)
    {
        if (dc == null)
        {
            throw new ArgumentNullException(nameof(dc));
        }

        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        ct.ThrowIfCancellationRequested();

        // Visible devices start selected in the picker.
        var devices = new HashSet<long>(model.VisibleDevices.Select(it => it.Id));

        // Selection is required, only top-level items count (children can't be selected),
        // selection is committed on close on Windows, and the model's contract, when set, goes to
        // the picker as context.
        var parameter = new ItemHierarchicalPickerListViewModel.Parameter
        {
            Title = AppResources.SystemString,
            SelectedIds = devices,
            ForceSelection = true,
            IsSingleValue = false,
            PickerButtonLocation = new((int)buttonLocation.X, (int)buttonLocation.Y),
            SelectOnClose = AppDeviceIdiom.IsWindows,
            CanSelectChildren = false,
            Context = model.Contract == null ? null : new HashSet<Contract> { model.Contract }
        };

        var vm = await Navigator.Navigate<DevicePickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        try
        {
            selectedIds = await vm.Result;
        }
        catch (OperationCanceledException) { }

        if (selectedIds == null)
        {
            return;
        }

        // Picked ids with no DeviceModel on the model are new devices; they are removed from
        // selectedIds so the loop below only toggles existing models. Example: models {10, 11},
        // picked {11, 12} gives new ids {12} and leaves selectedIds {11}.
        var invalidDeviceIds = selectedIds.Where(id => model.DeviceModels.Items.All(it => it.Id != id)).ToList();
        selectedIds.ExceptWith(invalidDeviceIds);

        // Every existing model is disabled when unselected and enabled when selected, apart from
        // the veto below.
        foreach (var it in model.DeviceModels.Items)
        {
            var disabled = !selectedIds.Contains(it.Id);
            // A deselected device stays enabled when it is currently enabled, has a DeviceIssueId,
            // and the callback returns false; the callback is awaited only when the earlier checks
            // pass. With no callback, deselection always disables. Example: device 10, enabled
            // with an issue, deselected, callback false: it is re-added and stays enabled.
            var keepSelected = disabled && it is { Disabled: false, DeviceIssueId: not null }
                               && canDisableDevice != null && !await canDisableDevice(it, ct);

            if (keepSelected)
            {
                selectedIds.Add(it.Id);
                disabled = false;
            }

            it.Disabled = disabled;
        }

        // Collects new device models and then the existing ones before replacing the model's set.
        var items = new HashSet<BaseUpdateModel.DeviceModel>();

        // Only newly picked devices need database loading; existing models are reused with their
        // updated Disabled flags.
        if (invalidDeviceIds.Count > 0)
        {
            // The issue time is the reported date for Problem categories and null for all others.
            var issueOccurred = model.Category?.Type == MaintenanceCategoryType.Problem
                ? (DateTime?)model.ReportedDate
                : null;

            var devicesList = await DeviceQueries.GetDevicesForUpdateAsync(dc, invalidDeviceIds, ct);
            // Metadata is loaded once for all new devices; resolve-before states are included only
            // for Problem categories, and transitions are not loaded.
            var metadata = await CaseUpdateDeviceMetadataQueries.GetCaseUpdateDeviceMetadataAsync(
                dc,
                devicesList,
                model.State as SRState,
                HasUserSession,
                includeResolveBeforeStates: model.Category?.Type == MaintenanceCategoryType.Problem,
                includeTransitions: false,
                ct);

            foreach (var it in devicesList)
            {
                // Missing type or location shows NotSet, a missing state gives color 0, and
                // devices without metadata get empty resolve-before states and an empty open-cases
                // text. Each new device starts with a copy of the model-level symptoms.
                items.Add(new BaseUpdateModel.DeviceModel
                {
                    Id = it.Id,
                    Name = it.ResolveName,
                    Type = it.Type?.Name ?? AppResources.NotSet,
                    Location = it.Location?.Name ?? AppResources.NotSet,
                    Status = it.State?.Name,
                    StatusColor = it.State?.Color ?? 0,
                    IssueOccurred = issueOccurred,
                    ResolveBeforeStates = [.. metadata.ResolveBeforeStatesByDeviceId.GetValueOrDefault(it.Id, Array.Empty<DeviceState>())],
                    OpenCasesAndTasks = metadata.OpenCasesAndTasksByDeviceId.GetValueOrDefault(it.Id, string.Empty),
                    Symptoms = [.. model.Symptoms.Items]
                });
            }
        }

        // Existing models are merged after the new ones, so the update covers both.
        items.UnionWith(model.DeviceModels.Items);

        // Location is set from the devices only after the device list is updated, because
        // SetLocationIfNeededAsync reads model.DeviceModels.
        model.UpdateDeviceModels(items);
        await SetLocationIfNeededAsync(dc, model, ct);
    }

    /// <summary>
    /// Single-value location picker that commits on close and passes the model's contract id, when
    /// set, as the picker context.
    /// </summary>
    public async Task ShowLocationSelectionAsync(DbContext dc, BaseUpdateModel model, Point buttonLocation = default, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();

        var parameter = new ItemHierarchicalPickerListViewModel.Parameter
        {
            Title = AppResources.Locations,
            SelectedIds = model.Location != null ? [model.Location.Id] : new(),
            IsSingleValue = true,
            PickerButtonLocation = new((int)buttonLocation.X, (int)buttonLocation.Y),
            SelectOnClose = true,
            Context = model.Contract == null
                ? null
                : new LocationPickerContext
                {
                    ContractIds = [model.Contract.Id]
                }
        };

        var vm = await Navigator.Navigate<LocationPickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        try
        {
            selectedIds = await vm.Result;
        }
        catch (OperationCanceledException) { }

        if (selectedIds == null)
        {
            return;
        }

        // Loads the picked locations with their parents. An empty selection yields no rows, so
        // FirstOrDefault sets Location to null and clears it.
        var locations = await GetLocationsAsync(dc, selectedIds, ct);
        model.Location = locations.FirstOrDefault();
    }

    /// <summary>
    /// Edits the symptoms of one visible device when deviceModelId matches one, otherwise the
    /// model-level symptoms.
    /// </summary>
    public async Task ShowSymptomSelectionAsync(BaseUpdateModel model, long? deviceModelId, Point buttonLocation = default, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();

        // A null id or an id with no visible device falls back to model-level symptoms.
        var deviceModel = deviceModelId != null ? model.VisibleDevices.FirstOrDefault(it => it.Id == deviceModelId) : null;

        // Preselects the device's symptoms when a device was found and its list is not null,
        // otherwise the model-level set.
        var symptoms = deviceModel?.Symptoms ?? model.Symptoms.Items.ToImmutableHashSet();

        // Selection is forced only while the symptom field is required for validation, only leaf
        // symptoms can be chosen, and the category id is 0 unless the category is of type Problem.
        var parameter = new SymptomPickerListViewModel.Parameter
        {
            Title = AppResources.Issues,
            SelectedIds = symptoms.GetIds().ToHashSet(),
            ForceSelection = model.FieldBehaviorModel.IsCurrentlyRequiredForFormValidation(SRField.Symptom, true),
            PickerButtonLocation = new((int)buttonLocation.X, (int)buttonLocation.Y),
            SelectOnClose = AppDeviceIdiom.IsWindows,
            IsOnlyLeafItemSelectable = true,
            CategoryId = model.Category is { Type: MaintenanceCategoryType.Problem } ? model.Category.Id : 0L
        };

        var vm = await Navigator.Navigate<SymptomPickerViewModel, SymptomPickerListViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        try
        {
            selectedIds = await vm.Result;
        }
        catch (OperationCanceledException) { }

        if (selectedIds == null)
        {
            return;
        }

        // Symptoms are loaded through DataActionExecutor, since this method takes no DbContext;
        // ids with no matching row are dropped.
        var symptomList = await DataActionExecutor.Run(
            async (dc, ct) => await GetSymptomsAsync(dc, selectedIds, ct), ct);

        // Re-submitting the device models after changing one of them lets the model refresh its
        // device state.
        if (deviceModel != null)
        {
            deviceModel.Symptoms = symptomList;
            model.UpdateDeviceModels(model.DeviceModels.Items);
        }

        // Model-level symptoms are replaced with the picked list in both cases, including when a
        // single device was edited.
        model.UpdateSymptoms(symptomList);
    }

    /// <summary>
    /// Clears one visible device's symptoms; a null id or an unknown device does nothing, and the
    /// model-level symptoms are untouched.
    /// </summary>
    public void DeleteDeviceSymptoms(BaseUpdateModel model, long? deviceModelId)
    {
        ArgumentNullException.ThrowIfNull(model);

        var deviceModel = deviceModelId != null ? model.VisibleDevices.FirstOrDefault(it => it.Id == deviceModelId) : null;

        if (deviceModel == null)
        {
            return;
        }

        deviceModel.Symptoms = new List<Symptom>();
        model.UpdateDeviceModels(model.DeviceModels.Items);
    }

    /// <summary>
    /// A null model is ignored; only the model-level symptoms are cleared.
    /// </summary>
    public void DeleteSymptoms(BaseUpdateModel? model)
    {
        model?.UpdateSymptoms(Array.Empty<Symptom>());
    }

    /// <summary>
    /// Single-value resolve-before picker for one visible device or, when none matches, for the
    /// whole model.
    /// </summary>
    public async Task ShowResolveBeforeSelectionAsync(BaseUpdateModel model, long? deviceModelId, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();

        var deviceModel = deviceModelId != null ? model.VisibleDevices.FirstOrDefault(it => it.Id == deviceModelId!.Value) : null;
        var selectedIds = new HashSet<long>();

        // The device's own value takes precedence for preselection; the model's value is used only
        // when the device has none.
        if (deviceModel?.ResolveBefore != null)
        {
            selectedIds = [deviceModel.ResolveBefore.Id];
        }
        else if (model.ResolveBefore != null)
        {
            selectedIds = [model.ResolveBefore.Id];
        }

        // Items come from the device's states when a device was found, otherwise from the model's;
        // the value can be cleared, and the choice commits on close.
        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.ResolveBeforeStates,
            SelectedIds = selectedIds,
            Items = (deviceModel?.ResolveBeforeStates ?? model.ResolveBeforeStates)
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
                .ToList(),
            IsSingleValue = true,
            SelectOnClose = true,
            CanClearValue = true
        };

        var vm = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return;
        }

        ISet<long>? divSelectedIds = null;

        try
        {
            divSelectedIds = await vm.Result;
        }
        catch (OperationCanceledException) { }

        if (divSelectedIds == null)
        {
            return;
        }

        DeviceState? deviceState = null;

        // An empty selection leaves deviceState null; an id not found among the states also yields
        // null, and either case clears the value below.
        if (divSelectedIds.Any())
        {
            deviceState = (deviceModel?.ResolveBeforeStates ?? model.ResolveBeforeStates).FirstOrDefault(it => it.Id == divSelectedIds.First());
        }

        // Device-level choice changes only that device.
        if (deviceModel != null)
        {
            deviceModel.ResolveBefore = deviceState;
            model.UpdateDeviceModels(model.DeviceModels.Items);
        }
        else
        {
            // A model-level choice is pushed to every visible device that offers the chosen state;
            // all others are reset to null. Example: state A chosen, device 1 offers A and device
            // 2 does not, so device 1 gets A and device 2 gets null.
            model.ResolveBefore = deviceState;

            foreach (var it in model.VisibleDevices)
            {
                if (deviceState != null && it.ResolveBeforeStates.Contains(deviceState))
                {
                    it.ResolveBefore = deviceState;
                    continue;
                }

                it.ResolveBefore = null;
            }
        }
    }

    /// <summary>
    /// Base hooks that return a completed task without touching the model; derived classes override
    /// them to provide these pickers.
    /// </summary>
    public virtual Task ShowProblemCauseSelectionAsync(DbContext dc, BaseUpdateModel model, long? deviceModelId, Point buttonLocation = default, CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    public virtual Task ShowResolutionSelectionAsync(DbContext dc, BaseUpdateModel model, long? deviceModelId, Point buttonLocation = default, CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    public virtual Task ShowJobNumberSelectionAsync(DbContext dc, BaseUpdateModel model, Point buttonLocation = default, CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    public virtual Task ShowServiceBudgetSelectionAsync(DbContext dc, BaseUpdateModel model, Point buttonLocation = default, CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Opens the device asset transition form without creating data and returns its result, or null
    /// when navigation produced no view model. Cancellation is not caught here, so an
    /// OperationCanceledException reaches the caller.
    /// </summary>
    public async Task<DeviceAssetTransitionModel?> ShowDeviceAssetTransitionAsync(ShowDeviceTransitionModel model, CancellationToken ct = default)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        var parameter = new DeviceAssetTransitionViewModel.Parameter
        {
            DeviceId = model.DeviceId,
            TransitionId = model.TransitionId,
            SkipDataCreation = true,
        };

        var vm = await Navigator.Navigate<DeviceAssetTransitionViewModel, DeviceAssetTransitionViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return null;
        }

        return await vm.Result;
    }

    /// <summary>
    /// On Android phones the custom-fields form receives this view model's back stack; elsewhere it
    /// gets an empty one. Returns the form result or null when nothing was shown.
    /// </summary>
    public async Task<DeviceUpdateModel?> ShowDeviceCustomFieldsAsync(ShowDeviceTransitionModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);

        var parameter = new DeviceCustomFieldsViewModel.Parameter
        {
            DeviceId = model.DeviceId,
            TransitionId = model.TransitionId,
            BackStack = AppDeviceIdiom.IsAndroidPhone
                ? ToBackStack()
                : ImmutableStack<ViewModelBackStackEntry>.Empty
        };

        var vm = await Navigator.Navigate<DeviceCustomFieldsViewModel, DeviceCustomFieldsViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return null;
        }

        return await vm.Result;
    }

    /// <summary>
    /// The new activity is linked to relatedObjectModel and sees the model's existing activities;
    /// the result is validated before it is added.
    /// </summary>
    public async Task ShowActivityAddFormAsync(BaseUpdateModel model, ActivityRelatedObjectModel relatedObjectModel, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(relatedObjectModel);

        var parameter = new ActivityUpdateViewModel.Parameter
        {
            ContractId = model.Contract?.Id,
            EntityUpdateDescription = model.Description,
            CanCreateBillableLabor = model.CanCreateBillableLabor,
            SkipDataCreation = true,
            RelatedObjectModel = relatedObjectModel,
            OtherActivities = model.ActivityUpdateModels?.ToList()
        };

        await DoActivityEditWithResultAsync(model, parameter, ct);
    }

    /// <summary>
    /// An unknown uuid does nothing. The edited activity is left out of OtherActivities, so the
    /// form sees only its siblings.
    /// </summary>
    public async Task ShowActivityEditFormAsync(BaseUpdateModel model, string uuid, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(uuid);

        var activityModel = model.ActivityUpdateModels?.FirstOrDefault(it => it.Uuid == uuid);
        if (activityModel == null)
        {
            return;
        }

        var parameter = new ActivityUpdateViewModel.Parameter
        {
            Model = activityModel,
            EntityUpdateDescription = model.Description,
            SkipDataCreation = true,
            OtherActivities = model.ActivityUpdateModels!.Where(it => it.Uuid != uuid).ToList(),
        };

        await DoActivityEditWithResultAsync(model, parameter, ct);
    }

    /// <summary>
    /// Opens a blank usage form typed as material or miscellaneous usage, and adds the result only
    /// when the form returns one.
    /// </summary>
    public async Task ShowResourceUsageAddFormAsync(BaseUpdateModel model, bool isMaterialUsage, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(model);

        var parameter = new ResourceUsageUpdateViewModel.Parameter
        {
            Model = new ResourceUsageUpdateModel
            {
                Type = isMaterialUsage
                    ? ResourceUsageModelType.MaterialUsage
                    : ResourceUsageModelType.MiscellaneousUsage
            },
            SkipDataCreation = true
        };

        var vm = await Navigator.Navigate<ResourceUsageUpdateViewModel, ResourceUsageUpdateViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return;
        }

        var usageModel = await vm.Result;
        if (usageModel == null)
        {
            return;
        }

        model.UpdateResourceUsage(usageModel);
    }

    /// <summary>
    /// The form receives the FirstOrDefault lookup for the uuid, so an unknown uuid gives it a null
    /// Model.
    /// </summary>
    public async Task ShowResourceUsageEditFormAsync(BaseUpdateModel model, string uuid, CancellationToken ct)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        var parameter = new ResourceUsageUpdateViewModel.Parameter
        {
            Model = model.ResourceUsageUpdateModels.FirstOrDefault(it => it.Uuid == uuid),
            SkipDataCreation = true
        };

        var vm = await Navigator.Navigate<ResourceUsageUpdateViewModel, ResourceUsageUpdateViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return;
        }

        var usageModel = await vm.Result;
        if (usageModel == null)
        {
            return;
        }

        model.UpdateResourceUsage(usageModel);
    }

    /// <summary>
    /// Only the first completion of Result counts, so calls after a Dispose or an earlier SetResult
    /// have no effect.
    /// </summary>
    public void SetResult(long id)
    {
        result.TrySetResult(id);
    }

    /// <summary>
    /// Every child form and picker opened here uses these options: the "CenterFrame" tag on Android
    /// phones and "NavigationProxy" elsewhere.
    /// </summary>
    protected static IViewPresenterOptions GetViewPresenterOptions()
    {
        return ViewPresenterOptionsProvider.GetOptions(AppDeviceIdiom.IsAndroidPhone ? "CenterFrame" : "NavigationProxy");
    }

    /// <summary>
    /// Uses the tag from the navigation parameter; a missing or blank tag is passed as null.
    /// </summary>
    public IViewPresenterOptions GetRootViewPresenterOptions()
    {
        return ViewPresenterOptionsProvider.GetOptions(!string.IsNullOrWhiteSpace(viewPresenterTag) ? viewPresenterTag : null);
    }

    private Task ShowNoPrioritiesMessageAsync(CancellationToken ct)
    {
        return Navigator.NavigateMessage(AppResources.NoAvailableCasePrioritiesFound, ct: ct);
    }

    /// <summary>
    /// Fills Location from the devices only when none is set and at least one device model exists;
    /// the query takes the contract and the ids of every device model, disabled ones included.
    /// </summary>
    private static async Task SetLocationIfNeededAsync(DbContext dc, BaseUpdateModel model, CancellationToken ct = default)
    {
        if (model.Location != null || model.DeviceModels.Count == 0)
        {
            return;
        }

        model.Location = await DeviceQueries.GetFirstSelectedDeviceLocationAsync(dc, [..model.DeviceModels.Items.Select(it => it.Id)], model.Contract, ct);
    }

    /// <summary>
    /// Navigates to the activity form, awaits its result, and validates it in a fresh context. Any
    /// validation error shows a message and leaves the model unchanged; otherwise the activity is
    /// added or replaced through UpdateActivity.
    /// </summary>
    private async Task DoActivityEditWithResultAsync(BaseUpdateModel model, ActivityUpdateViewModel.Parameter parameter, CancellationToken ct)
    {
        var vm = await Navigator.Navigate<ActivityUpdateViewModel, ActivityUpdateViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
        if (vm == null)
        {
            return;
        }

        var resultModel = await vm.Result;
        if (resultModel == null)
        {
            return;
        }

        // A non-zero count of validation errors rejects the activity.
        if ((await DataActionExecutor.Run((dc, ct2) => resultModel.ValidateModelAsync(dc, HasUserSession, ct2), ct)).Count > 0)
        {
            await Navigator.NavigateMessage(AppResources.ActivityValidationError, null, GetViewPresenterOptions(), ct);
            return;
        }

        model.UpdateActivity(resultModel);
    }

    /// <summary>
    /// Loads symptoms whose ids are in symptomIds without change tracking; EF Core translates
    /// Contains over the local collection into an IN filter.
    /// </summary>
    protected static Task<List<Symptom>> GetSymptomsAsync(DbContext dc, IEnumerable<long> symptomIds, CancellationToken ct)
    {
        return dc.Set<Symptom>().Where(it => symptomIds.Contains(it.Id)).AsNoTracking().ToListAsync(ct);
    }

    /// <summary>
    /// Returns the device issues whose SrId equals id; identity resolution makes shared related
    /// entities resolve to one instance each.
    /// </summary>
    protected static Task<List<DeviceIssue>> GetDeviceIssuesAsync(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<DeviceIssue>().GetDeviceIssues().Where(it => it.SrId == id).AsNoTrackingWithIdentityResolution().ToListAsync(ct);
    }

    /// <summary>
    /// Returns an empty set when the state is null or disallows device actions. Otherwise it throws
    /// when the user or device can't be found, and keeps only the transitions the user may perform
    /// for the device's active contracts.
    /// </summary>
    protected static async Task<ISet<DeviceMachineTransition>> GetDeviceTransitionsAsync(DbContext dc, long id, SRState state, IHasUserSession hasUserSession, CancellationToken ct)
    {
        if (state == null || state.AllowsDeviceActions == false)
        {
            return new HashSet<DeviceMachineTransition>();
        }

        var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct) ?? throw new InvalidOperationException("user");
        var device = await DeviceQueries.GetDeviceAsync(dc, id, ct) ?? throw new InvalidOperationException("device");

        var transitions = await DeviceAction.GetTransitionsAsync(dc, device, ct: ct);
        var activeContractIds = device.GetActiveContractIds();

        return transitions.Where(dmt => user.CanTransitDevice(dmt, activeContractIds)).ToHashSet();
    }

    /// <summary>
    /// Includes Parent so callers can read the parent location without another query; untracked,
    /// with identity resolution.
    /// </summary>
    private static Task<List<Location>> GetLocationsAsync(DbContext dc, IEnumerable<long> locationIds, CancellationToken ct)
    {
        return dc.Set<Location>().Include(it => it.Parent).Where(it => locationIds.Contains(it.Id)).AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);
    }
}
