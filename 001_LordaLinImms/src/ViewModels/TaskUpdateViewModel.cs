/*
 * Backs a task update dialog: the caller supplies a TaskUpdateModel through SetParameter, and the
 * first time the view is created this view model opens a separate form view model, passing it the
 * model and itself. Sub-dialogs for status reasons, activities and resource usage are opened
 * through the Navigator, and whatever they return is written back into the model. The caller gets
 * the outcome by awaiting Result. It completes with the model after a save that passes validation,
 * or with null if the view model is disposed first. Because the form is handed whatever Model
 * holds when it opens, SetParameter has to run before the view is created.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Task
/// </summary>
public sealed partial class TaskUpdateViewModel(
    IViewModelNavigator navigator,
    IAnalyticsManager analyticsManager,
    IMessagePresenter messagePresenter)
    : FormViewModel<TaskUpdateViewModel.Parameter>(navigator, analyticsManager, messagePresenter),
        IViewModelWithResult<TaskUpdateModel>
{
    /// <summary>
    /// Resolves to the edited model on a valid save, or to null on dispose without one.
    /// </summary>
    public Task<TaskUpdateModel?> Result => result.Task;

    /// <summary>
    /// RunContinuationsAsynchronously stops an awaiting caller's continuation from running inline
    /// inside TrySetResult, which would otherwise happen in DoSaveAsync before the window closes.
    /// </summary>
    private readonly TaskCompletionSource<TaskUpdateModel?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Keeps the form from being opened twice if OnViewCreated fires again on the same instance.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// The ReactiveUI source generator turns this field into a public Model property that raises
    /// change notifications.
    /// </summary>
    [Reactive]
    private TaskUpdateModel? model;

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);
        if (initialized)
            return;

        // This is not awaited, and the flag is set as soon as navigation starts, not when it
        // finishes.
        ShowUpdateFormAsync(DisposeToken).RunAndForget();
        initialized = true;
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // Model is what ShowUpdateFormAsync hands to the form.
        Model = parameter.TaskUpdateModel;
    }

    public void CloseWindow()
    {
        CloseIfNotDirty().RunAndForget();
    }

    protected override bool IsFormDirty()
    {
        // A null Model fails the property pattern, so it counts as not dirty.
        return Model is { IsModified: true };
    }

    public async Task DoSaveAsync(CancellationToken ct = default)
    {
        // Sanitize runs first so that validation judges the sanitized values.
        Model.Sanitize();
        // Any validation error leaves the window open and Result pending, so the user can correct
        // the input and save again.
        if (Model.ValidateModel().Any())
            // Validation failed.
            return;

        // Result is set before closing, so Dispose later finds it completed. TrySetResult also
        // makes a repeated save leave Result unchanged.
        result.TrySetResult(Model);
        await DoCloseWindow(ct);
    }

    public override void Dispose()
    {
        // Completes with null when the view goes away without a valid save, so callers awaiting
        // Result are not left waiting.
        if (!result.Task.IsCompleted)
            result.TrySetResult(null);

        base.Dispose();
    }

    #region Status Reason

    public async Task ShowStatusReasonSelectionAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // The list is materialized once, so the picker items and the lookup of the picked id both
        // use the same snapshot.
        var listOfStatusReasons = Model.StatusReasons.ToList();
        // Show the user a list of status reasons and let them pick one.
        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.StateReasons,
            SelectedIds = Model.StatusReason is not null
                ? [Model.StatusReason.Id]
                : [],
            Items = listOfStatusReasons
                .OrderBy(it => it.Name)
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
                .ToList(),
            IsSingleValue = true
        };

        // A null view model means no picker was shown, so nothing changes.
        var vm = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(parameter,
                ViewPresenterOptionsProvider.GetOptions("NavigationProxy", null, DuplicateViewModelPolicy.Allow),
                ct);
        if (vm is null)
            return;

        HashSet<long>? selectedIds = null;
        // If the picker is cancelled, selectedIds stays null and the call is treated as an empty
        // selection.
        try
        {
            selectedIds = await vm.Result;
        }
        catch (OperationCanceledException)
        {
        }

        // Both null and an empty set end here. For example, a selection of {42} goes on to pick
        // the reason whose Id is 42, and only the first selected id is used.
        if (selectedIds?.Any() is not true)
            // No selection made.
            return;

        // Retrieve the selected status reason entity.
        var selectedStatusReason = listOfStatusReasons.First(it => it.Id == selectedIds.First());
        if (selectedStatusReason is null)
            throw new InvalidOperationException("statusReason");

        // Update the model with the selected status reason.
        Model.StatusReason = selectedStatusReason;
    }

    #endregion

    #region Activity

    public async Task AddActivityAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Show the activity form.
        var options = ViewPresenterOptionsProvider.GetOptions("NavigationProxy", null, DuplicateViewModelPolicy.Allow);
        // The form gets the task's contract, its billable-labor flag, a related object built from
        // the task, and the task's existing activities.
        var vm = await Navigator.Navigate<ActivityUpdateViewModel, ActivityUpdateViewModel.Parameter>(
            new ActivityUpdateViewModel.Parameter
            {
                ContractId = Model?.ContractId,
                CanCreateBillableLabor = Model?.CanCreateBillableLabor ?? false,
                SkipDataCreation = true,
                RelatedObjectModel = GetActivityRelatedObjectModel(),
                OtherActivities = Model?.ActivityUpdateModels?.ToList()
            },
            options,
            ct);
        if (vm is null)
            return;
       
        var activityResult = await vm.Result;
        // A null result means the form closed without producing an activity, so the model is left
        // untouched.
        if (activityResult == null)
            return;

        Model?.UpdateActivity(activityResult);
    }

    public async Task EditActivityAsync(string uuid, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Find the activity model to edit
        var activityModel = Model?.ActivityUpdateModels?
            .FirstOrDefault(it => it.Uuid == uuid);

        // An unknown uuid returns quietly without opening any form.
        if (activityModel is null)
            return;

        // Show the activity form in edit mode
        var options = ViewPresenterOptionsProvider.GetOptions("NavigationProxy", null, DuplicateViewModelPolicy.Allow);
        // OtherActivities leaves out the activity being edited, matched by uuid, so the form
        // receives only its siblings.
        var vm = await Navigator.Navigate<ActivityUpdateViewModel, ActivityUpdateViewModel.Parameter>(
            new ActivityUpdateViewModel.Parameter
            {
                Model = activityModel, SkipDataCreation = true,
                OtherActivities = Model?.ActivityUpdateModels
                .Where(it => it.Uuid != uuid).ToList()
            },
            options,
            ct);
        if (vm is null)
            return;

        var activityResult = await vm.Result;
        if (activityResult == null)
            return;

        Model?.UpdateActivity(activityResult);
    }

    #endregion

    #region Resource Usage 

    /// <summary>
    ///     Adds new material or tool usage.
    /// </summary>
    public async Task ShowResourceUsageAddFormAsync(TaskUpdateModel model, bool isMaterialUsage, CancellationToken ct)
    {
        // This works on the model passed in, not on this view model's Model property.
        ArgumentNullException.ThrowIfNull(model, nameof(model));

        // Show the resource usage form.
        var options = ViewPresenterOptionsProvider
            .GetOptions("NavigationProxy", null, DuplicateViewModelPolicy.Allow);
        // The flag picks the starting type: true gives MaterialUsage and false gives
        // MiscellaneousUsage.
        var vm = await Navigator
            .Navigate<ResourceUsageUpdateViewModel, ResourceUsageUpdateViewModel.Parameter>(
                new ResourceUsageUpdateViewModel.Parameter
                {
                    Model = new ResourceUsageUpdateModel
                    {
                        // Default type
                        Type = isMaterialUsage
                            ? ResourceUsageModelType.MaterialUsage
                            : ResourceUsageModelType.MiscellaneousUsage
                    },
                    SkipDataCreation = true
                },
                options,
                ct);
        if (vm is null)
            return;

        // Wait for a result of the ResourceUsageUpdateViewModel.
        var resourceUsageResult = await vm.Result;
        // A null result leaves the model unchanged.
        if (resourceUsageResult == null)
            return;

        // Update the resource usage.
        model.UpdateResourceUsage(resourceUsageResult);
    }

    public async Task ShowResourceUsageEditFormAsync(TaskUpdateModel model, string uuid, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));

        var options = ViewPresenterOptionsProvider
            .GetOptions("NavigationProxy", null, DuplicateViewModelPolicy.Allow);
        // The entry is looked up by uuid, and the result goes back through the same
        // UpdateResourceUsage call that adding uses.
        var vm = await Navigator
            .Navigate<ResourceUsageUpdateViewModel, ResourceUsageUpdateViewModel.Parameter>(
                new ResourceUsageUpdateViewModel.Parameter
                {
                    Model = model.ResourceUsageUpdateModels.FirstOrDefault(it => it.Uuid == uuid),
                    SkipDataCreation = true
                },
                options,
                ct);
        if (vm is null)
            return;

        // Wait for vm to return result. 
        var resourceUsageResult = await vm.Result;
        if (resourceUsageResult == null)
            return;

        // Update the resource usage.
        model.UpdateResourceUsage(resourceUsageResult);
    }

    #endregion

    #region Private

   
    private async Task ShowUpdateFormAsync(CancellationToken ct)
    {
        // On Android phones the form receives this view model's back stack, and elsewhere an empty
        // one. It also gets this instance so it can reach this view model.
        await Navigator.Navigate<TaskUpdateFormViewModel, TaskUpdateFormViewModel.Parameter>(new TaskUpdateFormViewModel.Parameter
        {
            TaskUpdateModel = Model,
            TaskUpdateViewModel = this,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : []
        }, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    private ActivityRelatedObjectModel? GetActivityRelatedObjectModel()
    {
        // IsPmTask selects PmTask, otherwise DeviceTask. A new object is returned on every call.
        return new ActivityRelatedObjectModel
        {
            RelatedObjectType = Model.TaskModel.IsPmTask
                ? ActivityRelatedObjectType.PmTask
                : ActivityRelatedObjectType.DeviceTask,
            TaskModel = Model.TaskModel
        };
    }

    #endregion

    #region Parameter

    public sealed class Parameter : ViewModelBackStackParameter
    {
        /// <summary>
        /// Required, so the model must be set when the parameter is constructed.
        /// </summary>
        public required TaskUpdateModel TaskUpdateModel { get; init; }
    }

    #endregion
}
