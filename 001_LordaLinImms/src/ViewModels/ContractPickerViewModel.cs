/*
 * Lets the user pick contracts from the visible ones and narrows the list with a search string.
 * SetParameter merges preselected ids into SelectedContractIds, and InitializeViewModelAsync
 * loads, sorts and marks the items. After activation, each SearchText change reapplies the filter
 * over AllItems.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class ContractPickerViewModel : BaseContractListViewModel<ContractPickerViewModel.Parameter>
{
    /// <summary>
    /// Backs the generated SearchText property, whose changes drive filtering once the view model
    /// is activated.
    /// </summary>
    [Reactive]
    private string searchText;

    public ContractPickerViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor)
        : base(navigator, dataActionExecutor) { }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // A null or empty set returns right after the base call, so nothing is merged and
        // HasSelectedContract is not set here.
        if (parameter.CurrentlySelectedContractIds == null || !parameter.CurrentlySelectedContractIds.Any())
        {
            return;
        }

        SelectedContractIds.UnionWith(parameter.CurrentlySelectedContractIds);
        HasSelectedContract = true;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // WhereNotNull skips only null, so clearing the text to an empty string still fires and
        // restores the full list.
        this.WhenAnyValue(vm => vm.SearchText)
            .WhereNotNull()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateItemList())
            .DisposeWith(disposables);
    }

    protected override async Task InitializeViewModelAsync(CancellationToken ct)
    {
        var loadedContracts = await DataActionExecutor.Run(
            (dc, ct2) => dc.GetVisibleContractsWithCustomerAsync(ct2),
            ct);

        AllItems = loadedContracts
            .OrderBy(contract => contract.Name, StringComparer.OrdinalIgnoreCase)
            .Select(contract =>
            {
                var model = new ContractPickerModel(contract);
                // Marking from SelectedContractIds means ids merged in SetParameter show as
                // selected only if SetParameter has run before this load.
                model.Selected = SelectedContractIds.Contains(model.SyncId);
                return model;
            })
            .ToList();

        UpdateItemsList(AllItems);
    }

    private void UpdateItemList()
    {
        IEnumerable<ContractPickerModel> items;

        // Whitespace-only text counts as no filter. Otherwise an item matches by case-insensitive
        // substring on Name or OrganizationName, so "acme" matches a name "ACME Ltd".
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            items = AllItems.Where(it =>
                it.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                (it.OrganizationName != null && it.OrganizationName.Contains(SearchText, StringComparison.OrdinalIgnoreCase)));
        }
        else
        {
            items = AllItems;
        }

        UpdateItemsList(items);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public ISet<long> CurrentlySelectedContractIds { get; set; }
    }
}
