/*
 * Hosts a tabbed sidebar holding a device list and a case list, and passes both the same back
 * stack and selection callback. SetParameter must run before Initialize, because Initialize reads
 * the pin-placement flag that SetParameter takes from the drawing model. Initialize returns at
 * once and loads the two child lists one after the other in the background. After the device list
 * loads, it decides again whether the system elements tab stays enabled.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DrawingItemsTabContainerViewModel :
    ViewModelWithBackStack<DrawingItemsTabContainerViewModel.Parameter>, ITabContainerViewModel
{
    private bool isPinPlacementEnabled;
    private Action<long, DrawingObjectType>? onItemSelected;

    public DrawingItemsTabContainerViewModel(IViewModelNavigator navigator) : base(navigator)
    {
        DrawingDeviceListViewModel = this.NewAttached<DrawingDeviceListViewModel>();
        DrawingCaseListViewModel = this.NewAttached<DrawingCaseListViewModel>();
    }

    public Action? SidebarWidthChanged { get; set; }

    [Reactive]
    public partial bool SystemElementsTabEnabled { get; set; }

    [Reactive]
    public partial bool ShouldShowCases { get; set; }

    [Reactive]
    public partial bool HasTabs { get; set; }

    [Reactive]
    public partial int CurrentTabPosition { get; set; }

    public DrawingDeviceListViewModel DrawingDeviceListViewModel { get; }

    public DrawingCaseListViewModel DrawingCaseListViewModel { get; }

    public override Task Initialize(CancellationToken ct = default)
    {
        DrawingDeviceListViewModel.ShowDisclosureIndicator = true;
        // When pin placement is allowed, the cases tab is shown and the system elements tab starts
        // disabled until the device list has loaded.
        ShouldShowCases = isPinPlacementEnabled;
        HasTabs = ShouldShowCases;
        SystemElementsTabEnabled = !ShouldShowCases;

        // Not awaited, so Initialize completes before the child lists have loaded.
        InitializeAttachedViewModelsAsync(ct).RunAndForget(false);

        return Task.CompletedTask;
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        onItemSelected = parameter.OnItemSelected;
        CurrentTabPosition = parameter.TabPosition;
        isPinPlacementEnabled = parameter.DeviceListParameter.DrawingModel?.AllowPinPlacement ?? false;
        // The same back stack instance is given to both child parameters.
        var backStack = ToBackStack();

        parameter.DeviceListParameter.BackStack = backStack;
        parameter.DeviceListParameter.OnItemSelected = onItemSelected;
        DrawingDeviceListViewModel.SetParameter(parameter.DeviceListParameter);

        parameter.CaseListParameter.BackStack = backStack;
        parameter.CaseListParameter.OnItemSelected = onItemSelected;
        DrawingCaseListViewModel.SetParameter(parameter.CaseListParameter);
    }

    public void UpdateCurrentTabPosition(int position)
    {
        CurrentTabPosition = position;
        ((Parameter)ViewModelRequest.Parameter).TabPosition = position;
    }

    private async Task InitializeAttachedViewModelsAsync(CancellationToken ct)
    {
        await DrawingDeviceListViewModel.Initialize(ct);

        // With cases shown and no devices, both operands are false and the tab stays disabled.
        // With any device, or with cases hidden, it is enabled.
        SystemElementsTabEnabled = !ShouldShowCases || !DrawingDeviceListViewModel.HasNoDevices;

        await DrawingCaseListViewModel.Initialize(ct);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnSidebarWidthUpdatedEvent(SidebarWidthUpdatedEvent _)
    {
        // Nothing happens if the view has not assigned a handler.
        SidebarWidthChanged?.Invoke();
    }

    public new sealed class Parameter : ViewModelBackStackParameter
    {
        public Action<long, DrawingObjectType>? OnItemSelected;

        public int TabPosition { get; set; }

        public required DrawingDeviceListViewModel.Parameter DeviceListParameter { get; init; }

        public required DrawingCaseListViewModel.Parameter CaseListParameter { get; init; }
    }
}
