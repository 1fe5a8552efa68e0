/*
 * Loads a device's workflow and turns the user's clicks on it into navigation.
 * InitializeModelsAsync loads the workflow model for EntityId and the current user. It records
 * whether the device may be updated and fills the workflow list. The click handlers open the task,
 * optional task and state update screens, and CreateTransition starts a device update for the
 * chosen transition.
 */
using System.Collections.Immutable;
using System.Drawing;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class DeviceWorkflowViewModel(
    IDataActionExecutor dataActionExecutor,
    IViewModelNavigator navigator,
    IHasUserSession hasUserSession,
    IDeviceActionManager deviceActionManager,
    IDeviceTaskActionManager deviceTaskActionManager,
    IAnalyticsManager analyticsManager)
    : BaseWorkflowViewModel(dataActionExecutor, navigator, hasUserSession, analyticsManager)
{

    /// <summary>
    /// Missing managers fail when the view model is built, not later on a click.
    /// </summary>
    private readonly IDeviceActionManager deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
    private readonly IDeviceTaskActionManager deviceTaskActionManager = deviceTaskActionManager ?? throw new ArgumentNullException(nameof(deviceTaskActionManager));
    
    public bool CanUpdateDevice { get; private set; }

    protected override async Task InitializeModelsAsync(DataContext dc, CancellationToken ct)
    {
        // EntityId must already be set through the base parameter, or the action queries with its
        // default value.
        var getDeviceWorkflowModelAction = new GetDeviceWorkflowModelAction
        {
            HasUserSession = hasUserSession,
            DeviceId     = EntityId, 
            UserId       = HasUserSession.UserSession.UserId,
            IncludeCompletedMilestones = IsShowingCompletedMilestones
        };
        var deviceWorkflowModel =
            await getDeviceWorkflowModelAction.Execute(dc, ct);

        CanUpdateDevice = deviceWorkflowModel.CanUpdateWorkflowObject;

        workflowModels.Set(deviceWorkflowModel.WorkflowListModels);
        // This is computed after the list is replaced, so it matches the models just loaded.
        HasNoWorkflows = workflowModels.Count == 0;
    }

    /// <summary>
    /// Only the clicked task's id, the back stack and the click location are handed to the task
    /// action manager.
    /// </summary>
    protected override Task TaskClicked((TaskModel element, Point location) @params, CancellationToken ct) =>
        deviceTaskActionManager.ShowTask(@params.element.Id, BackStack, @params.location, ct);

    protected override Task OptionalTaskClicked((WorkflowListModel.OptionalTaskTemplateModel element, Point location) @params, CancellationToken ct)
    {
        // The optional tasks screen receives only the clicked template, in a one-element list.
        var parameter = new BaseOptionalTasksViewModel.Parameter
        {
            EntityId = EntityId,
            OptionalTasks = [@params.element],
            FormButtonLocation = @params.location,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
        };
        return Navigator.Navigate<DeviceOptionalTasksViewModel, BaseOptionalTasksViewModel.Parameter>(parameter,
            ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
            ct);
    }

    protected override Task StateUpdateClicked((WorkflowListModel.StateUpdateModel element, Point location) @params, CancellationToken ct)
    {
        var parameter = new BaseStateUpdateDetailsViewModel.Parameter
        {
            EntityUpdateId = @params.element.Id,
            FormButtonLocation = @params.location,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
        };
        // The state update's id supplies the accessibility identifier for the presented view.
        var options = ViewPresenterOptionsProvider.GetOptions(null,
            @params.element.Id.GetStateUpdateAccessibilityIdentifier(), DuplicateViewModelPolicy.Allow);
        return Navigator.Navigate<DeviceStateUpdateDetailsViewModel, BaseStateUpdateDetailsViewModel.Parameter>(
            parameter, options, ct);
    }

    protected override Task CreateTransition(WorkflowListModel.TransitionModel model, CancellationToken ct)
    {
        // The new update begins from the user's session, taking the backdating setting and the
        // last effective time used.
        var createUpdateModel = new DeviceUpdateModel
        {
            DeviceId = EntityId,
            TransitionId = model.Id,
            IsBackdatingEnabled = HasUserSession.IsBackdatingEnabled(),
            EffectiveTime = HasUserSession.GetLastUsedEffectiveTime()
        };

        return deviceActionManager.CreateDeviceUpdate(createUpdateModel, null,
            ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
            ct);
    }
}
