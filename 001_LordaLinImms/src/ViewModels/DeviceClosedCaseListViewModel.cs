/*
 * Lists one device's closed cases of the chosen ClosedCasesType and builds a header that shows
 * their count. The owner sets DeviceId, ClosedCasesType and BackStack before Initialize or
 * RefreshAsync run the same query. Each run builds a fresh model, fills it and then replaces Model
 * and SectionHeader. Tapping a case opens its details and passes the stored back stack along.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceClosedCaseListViewModel(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IViewModelNavigator navigator) : ViewModel, IRefreshableViewModel
{
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    private readonly IViewModelNavigator navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));

    [Reactive] private DeviceClosedCaseListModel model;
    [Reactive] private string sectionHeader;

    public long DeviceId { get; set; }
    public ClosedCasesType ClosedCasesType { get; set; }
    public System.Collections.Immutable.IImmutableStack<ViewModelBackStackEntry>? BackStack { get; set; }

    private static string GetSectionHeader(ClosedCasesType closedCasesType, int count)
    {
        // LotoCases takes the loto-permit text, and every other type uses the general closed-cases
        // text. Example: LotoCases with 3 cases gives the permit text followed by " (3)".
        var baseHeader = closedCasesType == ClosedCasesType.LotoCases
            ? AppResources.ClosedLotoPermits
            : AppResources.ClosedCases;
        return $"{baseHeader} ({count})";
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        // The executor supplies the data context here, while RefreshAsync reuses the context its
        // caller passes in.
        return dataActionExecutor.Run(GetDeviceClosedCasesAsync, ct);
    }

    public Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        return GetDeviceClosedCasesAsync(dc, ct);
    }

    private async Task GetDeviceClosedCasesAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // A new model is built on every load instead of editing the current one, so assigning
        // Model raises a change even when the list looks the same.
        var caseList = new DeviceClosedCaseListModel();
        var casesSource = caseList.CasesSource;

        var cases = await new GetDeviceClosedCasesByTypeAction { HasUserSession = hasUserSession,DeviceId = DeviceId, ClosedCasesType = ClosedCasesType}.Execute(dc, ct);
        casesSource.Set(cases);

        // The count is read from the model's Cases after the source is filled, and the header is
        // set before Model.
        SectionHeader = GetSectionHeader(ClosedCasesType, caseList.Cases.Count);
        Model = caseList;
    }

    public void HandleCaseClicked(DeviceCaseListModel model)
    {
        // If the owner never set BackStack, null is passed to the details screen.
        navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(
                new CaseDetailsTabContainerViewModel.Parameter
                {
                    EntityId = model.Id,
                    BackStack = BackStack
                },
                ViewPresenterOptionsProvider.GetOptions())
            .RunAndForget();
    }
}
