/*
 * Loads the devices visible on one case for display, and opens a device's details when one is
 * tapped. RefreshAsync first runs a context action for CaseId. If the case is missing, Model is
 * left as it was. If no device is visible, an empty model is published; otherwise device models
 * are fetched for the visible ids and published under a header that shows their count. BackStack
 * is handed on unchanged to the details screen.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseDeviceListViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
{
    private readonly IViewModelNavigator navigator;
    private readonly IHasUserSession hasUserSession;

    [Reactive] private bool dataLoadTimedOut;
    [Reactive] private CaseDeviceListModel model;

    /// <summary>
    /// Must be set before RefreshAsync, because the context action is built from it.
    /// </summary>
    public long CaseId { get; set; }

    public static string LoadingText => AppResources.LoadingColonCaseSystemElements;

    public ReactiveCommand<long, Unit> DeviceClickedCommand { get; }

    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

    public CaseDeviceListViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        DeviceClickedCommand = LockableReactiveCommand.CreateFromTask<long>(HandleDeviceClicked);
    }

    public Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        return GetCaseDevicesAsync(dc, ct);
    }

    private async Task GetCaseDevicesAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var action = new GetCaseDeviceListContextAction(CaseId);

        var result = await action.Execute(dc, ct);

        // A missing case returns without assigning Model, so any previously shown list stays in
        // place.
        if (result.IsMissing)
        {
            return;
        }

        // No visible ids and a hidden device field both give an empty list with a " (0)" header,
        // and the device action is not run.
        if (result.VisibleDeviceIds.Count == 0 || !result.IsDeviceFieldVisible)
        {
            Model = new CaseDeviceListModel() { SectionHeader = AppResources.SystemElements + " (0)" };

            return;
        }

        var getDevicesAction = new GetDrawingDeviceListModelsAction()
        {
            DeviceIds = result.VisibleDeviceIds,
            ShowCases = false,
            HasUserSession = hasUserSession
        };

        var response = await getDevicesAction.Execute(dc, ct);
        // The count comes from the models returned, not from the ids requested; for example, 5
        // visible ids yielding 4 models gives a header ending in " (4)".
        var modelData = new CaseDeviceListModel() { SectionHeader = $"{AppResources.SystemElements} ({response.Models.Count})" };

        modelData.DevicesSource.Set(response.Models);

        // Model is assigned only after DevicesSource is filled, so observers of Model see the
        // complete list.
        Model = modelData;
    }

    private Task HandleDeviceClicked(long deviceId, CancellationToken ct)
    {
        // The current BackStack goes inside the navigation parameter, so the details screen
        // receives the same history this list was opened with.
        return navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(
            new DeviceDetailsContainerViewModel.Parameter()
            {
                EntityId = deviceId,
                BackStack = BackStack
            },
            ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
            ct);
    }
}
