/*
 * Hosts the closed-case list for one device as an attached child and forwards the navigation
 * parameters to it. Its back-stack entry decides on replay whether this screen is still worth
 * showing. It reopens the screen when the back stack is empty or when the device still has closed
 * cases of the chosen type. Otherwise it replays the previous entry and closes this screen if it
 * is still open. Events are handled on the main thread. Local updates to this device refresh the
 * whole view model, and local case updates go through RefreshIfDeviceHasCases.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed class DeviceClosedCasesContainerViewModel
    : DeviceContainerViewModel<DeviceClosedCasesContainerViewModel.Parameter>
{
    public DeviceClosedCaseListViewModel DeviceClosedCaseListViewModel { get; }
    private readonly IHasUserSession hasUserSession;

    public DeviceClosedCasesContainerViewModel(
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        INetworkActionExecutor networkActionExecutor,
        IServerUpdateQueueService serverUpdateQueueService,
        IViewModelNavigator navigator,
        INetworkActionMonitor networkActionMonitor,
        IEventBus eventBus)
        : base(dataActionExecutor, networkActionExecutor, serverUpdateQueueService, navigator, networkActionMonitor, eventBus)
    {
        this.hasUserSession = hasUserSession;
        DeviceClosedCaseListViewModel = this.NewAttached<DeviceClosedCaseListViewModel>();
        // The list is registered as this container's refreshable child.
        RefreshableViewModels = [DeviceClosedCaseListViewModel];
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; init; }
        public ClosedCasesType ClosedCasesType { get; init; }
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        SetDeviceId(parameter.DeviceId);
        DeviceClosedCaseListViewModel.DeviceId = parameter.DeviceId;
        DeviceClosedCaseListViewModel.ClosedCasesType = parameter.ClosedCasesType;

        // The list keeps this back stack so case details opened from it can come back here.
        var backStack = ToBackStack();
        DeviceClosedCaseListViewModel.BackStack = backStack;
    }

    public override ViewModelBackStackEntry ToBackStackEntry()
    {
        // The request, back stack, device id and type are captured now, so a replay uses the
        // values from when the entry was created.
        var requestCopy = ViewModelRequest.Copy();
        var backStack = BackStack;
        var deviceId = DeviceId;
        var closedCasesType = DeviceClosedCaseListViewModel.ClosedCasesType;
        return new ViewModelBackStackEntry(requestCopy, async (navigator, ct) =>
        {
            // Example: LotoCases with zero remaining cases and a non-empty back stack skips this
            // screen and goes to the previous entry. With an empty back stack the screen always
            // reopens, because there is no earlier screen to fall back to.
            if (backStack.IsEmpty || await HasClosedCasesAsync(deviceId, closedCasesType, ct))
            {
                await navigator.Navigate(requestCopy, ct);
            }

            else
            {
                await backStack.Peek().Action(navigator, ct);
                // The Contains check keeps the code from closing a screen that is no longer in the
                // store after the previous entry's navigation.
                if (navigator.ViewPresenter.ViewModelStore.Contains(this))
                    await navigator.Close(this, requestCopy.Options, ct);
            }
        });
    }

    private Task<bool> HasClosedCasesAsync(long deviceId, ClosedCasesType closedCasesType, CancellationToken ct)
    {
        return DataActionExecutor.Run(
            async (dc, ct2) =>
            {
                // This is the same query the list runs, so the decision matches what the list
                // would show.
                var cases = await new GetDeviceClosedCasesByTypeAction { HasUserSession = hasUserSession,DeviceId = deviceId, ClosedCasesType = closedCasesType}.Execute(dc, ct2);
                return cases.Count > 0;
            },
            ct);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        if (@event.UpdateActionData.ContainsActionData(
                UpdateActionObject.Device,
                DeviceId,
                actionKind: UpdateActionKind.Local))
        {
            DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
            // A device update takes precedence, so the same event does not also trigger the case
            // check below.
            return;
        }

        if (@event.UpdateActionData.ContainsActionData(
                UpdateActionObject.Case,
                actionKind: UpdateActionKind.Local))
        {
            RefreshIfDeviceHasCases(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.Case), DisposeToken).RunAndForget();
        }
    }
}
