/*
 * Hosts a device's updates list and workflow as tabs under one container. SetParameter hands the
 * device id and a back stack built from this container to both child view models.
 * RefreshModelAsync counts the device's updates to decide whether the updates tab is shown and
 * what its title reads, then tells the refresh helper which children to initialize later.
 * RefreshViewModelAsync closes the container when the device is missing or disabled, and otherwise
 * starts the helper's child refresh without awaiting it. Local update events for the device, or
 * for tasks or cases, trigger refreshes, and the refresh command posts an analytics event before
 * reloading the device.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.ViewModels;

public partial class DeviceWorkflowTabContainerViewModel
    : DeviceContainerViewModel<DeviceWorkflowTabContainerViewModel.Parameter>,
        ITabContainerWithTitleViewModel
{
    public DeviceWorkflowTabContainerViewModel(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        IServerUpdateQueueService serverUpdateQueueService,
        IViewModelNavigator navigator,
        INetworkActionMonitor networkActionMonitor,
        IEventBus eventBus)
        : base(dataActionExecutor, networkActionExecutor, serverUpdateQueueService, navigator, networkActionMonitor, eventBus)
    {
        DeviceUpdateListViewModel = this.NewAttached<DeviceUpdateListViewModel>();
        DeviceWorkflowViewModel = this.NewAttached<DeviceWorkflowViewModel>();
        RefreshHelper = new ContainerViewModelRefreshHelper(dataActionExecutor);
        // The explicit Func<CancellationToken, Task> picks the overload that takes only a token,
        // so the command's cancellation token reaches the data action.
        RefreshCommand = ReactiveCommand.CreateFromTask(new Func<CancellationToken, Task>(RefreshDeviceAsync));
    }

    public DeviceUpdateListViewModel DeviceUpdateListViewModel { get; }

    public DeviceWorkflowViewModel DeviceWorkflowViewModel { get; }

    [Reactive] private string? updatesTabTitle;

    [Reactive] private bool shouldShowUpdates;
    
    [Reactive] private bool hasTabs;

    public int CurrentTabPosition { get; set; }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; set; }
        
        /// <summary>
        /// Used when the caller sets no tab position.
        /// </summary>
        public int TabPosition { get; set; } = 1;
    }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        SetDeviceId(parameter.DeviceId);
        CurrentTabPosition = parameter.TabPosition;

        // Both children get this same back stack, so they navigate back relative to this
        // container.
        var deviceBackStack = ToBackStack();
        DeviceUpdateListViewModel.EntityId = parameter.DeviceId;
        DeviceUpdateListViewModel.BackStack = deviceBackStack;
        DeviceWorkflowViewModel.SetParameter(new BaseWorkflowViewModel.Parameter
        {
            EntityId = parameter.DeviceId,
            BackStack = deviceBackStack
        });
    }

    public void UpdateCurrentTabPosition(int position)
    {
        // The position is also written into the request's parameter, so the request carries the
        // tab now shown and not only the tab it was opened with. The cast assumes the request was
        // made with this class's Parameter.
        CurrentTabPosition = position;
        ((Parameter)ViewModelRequest.Parameter).TabPosition = position;
    }

    protected override async Task RefreshModelAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        await base.RefreshModelAsync(dc, ct);

        // For example, 3 updates sets ShouldShowUpdates and HasTabs to true and the title to the
        // localized "Updates" text followed by "(3)". 0 updates gives an empty title and hides the
        // tabs.
        var deviceUpdateCount = await dc.Set<DeviceUpdate>().GetUpdatesWhere(DeviceId).CountAsync(ct);
        ShouldShowUpdates = deviceUpdateCount > 0;
        UpdatesTabTitle = ShouldShowUpdates ? $"{AppResources.Updates} ({deviceUpdateCount})" : string.Empty;
        HasTabs = ShouldShowUpdates;
        
        // This must run after ShouldShowUpdates is set, because the deferred list depends on it.
        SetDeferredViewModels();
    }

    protected override async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        await RefreshModelAsync(dc, ct);

        // Device is loaded by the base refresh above. A missing or disabled device closes the
        // container, and the children are not refreshed.
        if (Device == null || Device.Disabled)
        {
            await Navigator.Close(this, ct: ct);
            return;
        }

        RefreshHelper.RefreshViewModels(ct).RunAndForget();
    }
    
    private void SetDeferredViewModels()
    {
        // The updates list is included only when there are updates and comes before the workflow,
        // which is always included.
        List<IDeferredInitializationViewModel> deferredViewModels = [];
        if (ShouldShowUpdates)
            deferredViewModels.Add(DeviceUpdateListViewModel);
        deferredViewModels.Add(DeviceWorkflowViewModel);
        RefreshHelper.DeferredInitializationViewModels = deferredViewModels;
    }

    private async Task RefreshDeviceAsync(CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "RefreshDevice", nameof(RefreshDeviceAsync),
            AnalyticsEventProperties.WithId(Device?.SyncId, nameof(Device.SyncId)));

        await DataActionExecutor.Run(
            async (dc, ct) => await RefreshDeviceAsync(dc, DeviceId, ct),
            ct);
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // The branches are exclusive. If an event carries data for this device, only the device
        // refresh runs, even when the event also holds task or case data.
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Device, DeviceId,
                actionKind: UpdateActionKind.Local))
        {
            // DisposeToken is used because the event gives no token, so the refresh is cancelled
            // when this view model is disposed.
            DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.DeviceTask,
                     actionKind: UpdateActionKind.Local))
        {
            // Task ids are not filtered by DeviceId here. They are handed to
            // RefreshIfDeviceHasTasks.
            RefreshIfDeviceHasTasks(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.DeviceTask),
                DisposeToken).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Case,
                     actionKind: UpdateActionKind.Local))
        {
            RefreshIfDeviceHasCases(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.Case),
                DisposeToken).RunAndForget();
        }
    }
}
