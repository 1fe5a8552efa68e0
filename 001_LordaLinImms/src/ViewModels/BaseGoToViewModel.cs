/*
 * Base for a "go to" list view model. RefreshAsync replaces Model with whatever the subclass
 * builds from the given DataContext. ItemClickedCommand hands each clicked item to the subclass's
 * HandleItemClickedAsync.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseGoToViewModel : ViewModel, IRefreshableViewModel
{
    [Reactive]
    private BaseGoToModel model;

    protected IViewModelNavigator Navigator { get; private set; }

    public long DeviceId { get; set; }

    public DeviceContainer ParentDeviceContainer { get; set; }

    public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        // The whole model is swapped in at once rather than updated in place, so bindings see one
        // change to Model.
        Model = await GetModelAsync(dc, ct);
    }

    public ReactiveCommand<DeviceGoToItemModel, Unit> ItemClickedCommand { get; protected set; }

    protected abstract Task<BaseGoToModel> GetModelAsync(DataContext dc, CancellationToken ct);

    protected abstract Task HandleItemClickedAsync(DeviceGoToItemModel model, CancellationToken ct);

    protected BaseGoToViewModel(IViewModelNavigator navigator)
    {
        Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));

        // Clicks go straight to the subclass handler; no can-execute condition is attached.
        ItemClickedCommand = ReactiveCommand.CreateFromTask<DeviceGoToItemModel>(HandleItemClickedAsync);
    }
}
