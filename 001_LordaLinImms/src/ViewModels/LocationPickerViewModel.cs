/*
 * Describes the filter for a location picker: a category, a set of contract ids and whether rows
 * must match all of them. It also defines a picker view model whose navigation step opens
 * LocationPickerListViewModel.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.ViewModels;

public sealed class LocationPickerContext
{
    public LocationCategory Category { get; set; }

    public HashSet<long> ContractIds { get; set; }

    /// <summary>When <c>true</c>, list rows must belong to all contracts in <see cref="ContractIds" />.</summary>
    public bool LocationContractMustBeInAllContracts { get; set; }
}

public sealed class LocationPickerViewModel : ItemHierarchicalPickerViewModel
{
    public LocationPickerViewModel(IViewModelNavigator navigator) : base(navigator) { }

    /// <summary>
    /// Each navigation from this hierarchical picker opens the location list view model, passing
    /// the same cancellation token through.
    /// </summary>
    protected override async Task NavigateAsync(CancellationToken ct = default)
    {
        await DoNavigateAsync<LocationPickerListViewModel>(ct);
    }
}
