/*
 * Acts as a host that, as soon as its view is created, forwards its entity list to
 * BulkActionEntityListViewModel together with a reference to itself and its back stack. The list
 * view uses that reference to close this host.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class BulkActionEntityViewModel : ViewModelWithBackStack<BulkActionEntityViewModel.Parameter>
{
    private IList<BaseBulkActionModel.EntityModel> entityModels;

    [Reactive] private string title;

    public BulkActionEntityViewModel(IViewModelNavigator navigator)
        : base(navigator)
    {
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        // Navigation runs without being awaited, so SetParameter must already have set
        // entityModels by the time the view is created.
        Navigate().RunAndForget();
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        this.entityModels = parameter.EntityModels;
    }

    private async Task Navigate(CancellationToken ct = default)
    {
        await Navigator.Navigate<BulkActionEntityListViewModel, BulkActionEntityListViewModel.Parameter>(
            new BulkActionEntityListViewModel.Parameter
            {
                BulkActionEntityViewModel = this,
                EntityModels = entityModels,
                BackStack = ToBackStack()
            },
            ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
            ct);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public IList<BaseBulkActionModel.EntityModel> EntityModels { get; init; }
    }
}
