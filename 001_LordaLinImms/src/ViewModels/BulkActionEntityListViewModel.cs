/*
 * Shows the entity list handed over by BulkActionEntityViewModel in pages of 100, adding each page
 * to an observable list that the view binds to. Activation turns loading on and loads the first
 * page, and each later LoadMoreAsync call adds the next page until a short page shows the list is
 * exhausted. Closing goes back through the owning BulkActionEntityViewModel.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public sealed partial class BulkActionEntityListViewModel : PageableModalListViewModel<BulkActionEntityListViewModel.Parameter>
{
    private readonly SourceList<BaseBulkActionModel.EntityModel> models = new();
    private BulkActionEntityViewModel bulkActionEntityViewModel;
    private System.Collections.Generic.IList<BaseBulkActionModel.EntityModel> entityModels;

    private const int PageSize = 100;
    private int currentPage;

    public IObservableList<BaseBulkActionModel.EntityModel> Models => models;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public BulkActionEntityListViewModel(IViewModelNavigator navigator)
        : base(navigator)
    {
        CloseCommand = ReactiveCommand.CreateFromTask(((Func<CancellationToken, Task>)DoCloseAsync).SynchronizedTaskNoWait());
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        this.bulkActionEntityViewModel = parameter.BulkActionEntityViewModel;
        this.entityModels = parameter.EntityModels;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        CanLoadMore = true;

        LoadMoreAsync().RunAndForget();
    }

    public override Task LoadMoreAsync(CancellationToken ct = default)
    {
        // The guard keeps overlapping calls from adding the same page twice and stops all loading
        // once the last page is in.
        if (CanLoadMore && !IsLoadingMore)
        {
            IsLoadingMore = true;

            // currentPage picks the slice: on page 2 this skips 200 entities and takes up to the
            // next 100.
            var pageModels = entityModels.Skip(currentPage * PageSize).Take(PageSize);

            models.Edit(it => it.AddRange(pageModels));

            currentPage++;

            // With 250 entities the pages hold 100, 100 and 50, and the short third page ends
            // loading; with exactly 200, a third call adds nothing and then ends it.
            CanLoadMore = pageModels.Count() == PageSize;
            IsLoadingMore = false;
        }

        return Task.CompletedTask;
    }

    private async Task DoCloseAsync(CancellationToken ct = default)
    {
        // On an Android phone this view is closed on its own first, and then the owning view is
        // closed as on every other device.
        if (AppDeviceIdiom.IsAndroidPhone)
        {
            // Close if it use the single page navigation presenter on Android
            await Navigator.Close(this, null, ct);
        }

        await bulkActionEntityViewModel.Close(ct);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public BulkActionEntityViewModel BulkActionEntityViewModel { get; init; }
        public System.Collections.Generic.IList<BaseBulkActionModel.EntityModel> EntityModels { get; init; }
    }
}
