/*
 * Shows a picker list of contracts identified by sync ids passed in as a parameter. SetParameter
 * must run before InitializeViewModelAsync, because it checks the ids, merges them into a private
 * set and sets the title. Initialization then loads the matching contracts with their customers.
 * It sorts them by name, ignoring case, and wraps each in a picker model that is marked selected
 * if its id is already in SelectedContractIds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Contract list for contracts found from create-quote and reuse-contract links.
/// </summary>
public sealed partial class NewContractListViewModel : BaseContractListViewModel<NewContractListViewModel.Parameter>
{
    /// <summary>
    /// Filled with UnionWith, so repeated SetParameter calls add to the earlier ids instead of
    /// replacing them, and duplicate ids collapse.
    /// </summary>
    private readonly ISet<long> newContractSyncIds = new HashSet<long>();
    
    [Reactive]
    private string title = AppResources.NewContractsToLoad;

    public NewContractListViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor)
        : base(navigator, dataActionExecutor)
    {
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // Both null and empty sets are rejected before any id is stored.
        if (parameter.NewContractSyncIds == null)
        {
            throw new InvalidOperationException(nameof(parameter.NewContractSyncIds));
        }

        if (!parameter.NewContractSyncIds.Any())
        {
            throw new InvalidOperationException($"{nameof(parameter)}.{nameof(parameter.NewContractSyncIds)} cannot be empty");
        }

        this.newContractSyncIds.UnionWith(parameter.NewContractSyncIds);

        Title = parameter.Title;
    }

    protected override async Task InitializeViewModelAsync(CancellationToken ct)
    {
        var contracts = await DataActionExecutor.Run(
            (dc, ct) => dc.GetContractsBySyncIdsWithCustomerAsync(this.newContractSyncIds, ct),
            ct);

        // Ordinal ignore-case ordering makes "alpha" and "Alpha" equal and puts "Beta" after
        // "alpha".
        AllItems = contracts
            .OrderBy(contract => contract.Name, StringComparer.OrdinalIgnoreCase)
            .Select(contract =>
            {
                var model = new ContractPickerModel(contract);
                model.Selected = SelectedContractIds.Contains(model.SyncId);
                return model;
            })
            .ToList();

        UpdateItemsList(AllItems);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        /// <summary>
        /// The null! default means a Parameter built without this property fails the null check in
        /// SetParameter.
        /// </summary>
        public ISet<long> NewContractSyncIds { get; set; } = null!;

        public string Title { get; init; } = AppResources.NewContractsToLoad;
    }
}
