using System.Reactive.Threading.Tasks;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Represents the pending work view.
/// </summary>
public sealed class DeviceDetailsPendingWorkViewModel : BaseDetailsPendingWorkViewModel
{
    private readonly IDeviceActionManager deviceActionManager;
    private readonly IDeviceTaskActionManager deviceTaskActionManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDetailsPendingWorkViewModel"/> class.
    /// </summary>
    /// <param name="navigator">The view model navigator to use.</param>
    /// <param name="hasUserSession">The user session model to expose.</param>
    /// <param name="deviceActionManager">
    /// The reference to use for managing device actions.
    /// </param>
    /// <param name="deviceTaskActionManager">
    /// The reference to use for managing device task actions.
    /// </param>
    /// <param name="analyticsManager">
    /// The analytics manager to forward analytics events to.
    /// </param>
    public DeviceDetailsPendingWorkViewModel(
        IViewModelNavigator navigator, IHasUserSession hasUserSession,
        IDeviceActionManager deviceActionManager, IDeviceTaskActionManager deviceTaskActionManager,
        IAnalyticsManager analyticsManager) :
        base(navigator, hasUserSession, analyticsManager)
    {
        this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
        this.deviceTaskActionManager = deviceTaskActionManager ?? throw new ArgumentNullException(nameof(deviceTaskActionManager));
    }

    /// <inheritdoc/>
    protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        // With no session there is no user id to query with, so Model keeps its previous value.
        if (HasUserSession?.UserSession is not { } session)
        {
            Logging.GetLogger(GetType()).LogDebug("Skipping refresh - no active session");
            return;
        }

        // The action starts here, and its result is awaited only when it is assigned to Model.
        var model = (new GetDevicePendingWorkDataAction
        {
            HasUserSession = HasUserSession,
            DeviceId = EntityId,
            UserId = session.UserId
        }).Execute(dc, ct);

        Model = await model;
    }

    /// <inheritdoc/>
    protected override Task HandleCreateUpdateClickedAsync(
        long? transitionId = null, CancellationToken ct = default)
    {
        // The analytics call runs without being awaited, so a slow or failing analytics call
        // cannot delay or block opening the update form. This reads Model.EntitySyncId, so Model
        // must already be loaded.
        AnalyticsManager.Add(GetType(),
            "DeviceDetailsPendingWorkViewHandleCreateUpdateClicked", "HandleCreateUpdateClickedAsync",
            AnalyticsEventProperties.WithId(AnalyticsEventProperties.WithId(Model.EntitySyncId, "SyncId"),
                transitionId, "DeviceUpdateTransitionId"))
        .RunAndForget(false);

        // A null transitionId means the update is created without a preselected transition.
        var model = new DeviceUpdateModel
        {
            DeviceId = EntityId,
            TransitionId = transitionId,
            IsBackdatingEnabled = HasUserSession.IsBackdatingEnabled(),
            EffectiveTime = HasUserSession.GetLastUsedEffectiveTime()
        };

        // With the ReturnNull policy, a second click while the update view is already open does
        // not open a duplicate.
        return deviceActionManager.CreateDeviceUpdate(model, null,
            ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnNull), ct);
    }

    /// <inheritdoc/>
    protected override Task DoShowTaskClickedAsync(
        (long EntityId, Point ButtonLocation) @params, CancellationToken ct)
    {
        return deviceTaskActionManager.ShowTask(@params.EntityId, BackStack, @params.ButtonLocation, ct);
    }

    /// <inheritdoc/>
    protected override Task DoShowWorkflowAsync(CancellationToken ct)
    {
        return Navigator.Navigate<DeviceWorkflowTabContainerViewModel, DeviceWorkflowTabContainerViewModel.Parameter>(
            new() { DeviceId = EntityId, BackStack = BackStack },
            ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    /// <inheritdoc/>
    protected override Task DoShowOptionalTasksAsync(Point buttonLocation, CancellationToken ct)
    {
        // Model must already be loaded for OptionalTasks to be read. Only on Android phones is the
        // back stack carried over; everywhere else the optional tasks view starts with an empty
        // one.
        return Navigator.Navigate<DeviceOptionalTasksViewModel, BaseOptionalTasksViewModel.Parameter>(
            new() { EntityId = EntityId, OptionalTasks = Model!.OptionalTasks, FormButtonLocation = buttonLocation,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : [] },
            ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    /// <summary>
    /// Asynchronously show the task with the specified id.
    /// </summary>
    /// <param name="taskId">The unique id corresponding to the task to find.</param>
    /// <param name="ct">The cancellation token to use to terminate the operation.</param>
    /// <returns>A task that represents the operation.</returns>
    public Task ShowTaskAsync(long taskId, CancellationToken ct = default)
    {
        // A default Point is passed because no button location is available when the view is opened
        // from code instead of from a tap.
        return ShowTaskCommand.Execute((taskId, default(Point))).ToTask(ct);
    }
}
