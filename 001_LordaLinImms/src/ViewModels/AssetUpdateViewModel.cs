/*
 * Hosts the asset update flow. It takes an asset id and an optional transition id, loads an
 * AssetUpdateModel through GetAssetUpdateModelAction the first time its view is created, and then
 * navigates to AssetUpdateFormViewModel, passing it that model and itself. If loading yields null,
 * it shows a not-available message and closes. It also provides the warehouse picker that writes
 * the chosen location back into the model, reports dirtiness from that model, and disposes the
 * model with itself.
 */
namespace LordaLin.Imms.ViewModels;

public sealed partial class AssetUpdateViewModel
    : BaseAssetViewModel<AssetUpdateViewModel.Parameter>
{
    private readonly IFileManager fileManager;
    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// Stops the load from repeating when OnViewCreated runs again.
    /// </summary>
    private bool initialized;
    private long assetId;
    private long? transitionId;
    /// <summary>
    /// Null until loading finishes, and still null if the asset is not available.
    /// </summary>
    private AssetUpdateModel? assetUpdateModel;

    [Reactive]
    private string title = null!;

    public AssetUpdateFormViewModel AssetUpdateFormViewModel { get; set; } = null!; // Set when subordinate view is created to update title.

    public AssetUpdateViewModel(IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IFileManager fileManager,
        IHasUserSession hasUserSession,
        IAnalyticsManager analyticsManager,
        IMessagePresenter messagePresenter,
        IEventBus eventBus)
        : base(dataActionExecutor, navigator, analyticsManager, messagePresenter)
    {
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        eventBus.Post(new LogMemoryEvent()).RunAndForget();
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        if (initialized)
        {
            return;
        }

        // The load is fire-and-forget on DisposeToken, so disposing this view model cancels a load
        // still in progress. The flag is set once the load starts, not when it finishes.
        DataActionExecutor.Run(async (dc, ct) => await UpdateAssetAsync(dc, ct), DisposeToken).RunAndForget();

        initialized = true;
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        // The load reads these ids, so SetParameter has to run before the view is created.
        assetId = parameter.AssetId;
        transitionId = parameter.TransitionId;
    }

    public override void Dispose()
    {
        assetUpdateModel?.Dispose();
        base.Dispose();
    }

    public async Task ShowLocationsListAsync(DataContext dc, AssetUpdateModel model, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();

        List<WarehouseLocation> warehouses = await LocationQueries.GetWarehousesAsync(dc, ct);

        // With no warehouses, only a message is shown and the model is left unchanged.
        if (!warehouses.Any())
        {
            await this.ShowMessageAsync(AppResources.NoWarehousesFound, ct);
            return;
        }

        // Backslashes in the full path become forward slashes, e.g. "Main\Shelf A" is shown as
        // "Main/Shelf A".
        List<ItemPickerListViewModel.PickerItem> warehouseItems = warehouses
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name, it.FullPathName.Replace(@"\", "/")))
            .ToList();

        ItemPickerListViewModel.Parameter navigation = new()
        {
            Title = AppResources.Warehouses,
            SelectedIds = model.Location == null ? [] : [model.Location.Id],
            NoItemsText = AppResources.NoWarehousesFound,
            Items = warehouseItems,
            IsSingleValue = true,
            SelectOnClose = true,
        };

        var selection = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
            navigation,
            ViewPresenterOptionsProvider.GetOptions("NavigationProxy", null, DuplicateViewModelPolicy.Allow),
            ct);

        // A null selection means the navigation returned nothing to wait on, so the model is left
        // unchanged.
        if (selection == null)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        // Cancelling the picker result is swallowed, which leaves selectedIds null and is treated
        // as no change.
        try
        {
            selectedIds = await selection.Result;
        }

        catch (OperationCanceledException)
        {
            // No-op
        }

        if (selectedIds == null)
        {
            return;
        }

        // An empty set clears the location. This is different from a null result, which leaves it
        // as it was.
        if (!selectedIds.Any())
        {
            model.SetLocation(null);
        }

        else
        {
            var locationId = model.Location?.Id;
            // Only the first id is used, since the picker is single-value. An id with no matching
            // Location leaves the model unchanged.
            var location = await dc.Set<Location>().FirstOrDefaultAsync(location => location.Id == selectedIds.First(), ct);

            if (location != null)
            {
                // SetLocation runs only when the id differs, e.g. current 7 and picked 7 makes no
                // call.
                var updateRequired = location.Id != locationId;

                if (updateRequired)
                {
                    model.SetLocation(location);
                }
            }
        }
    }

    protected override Task DoCloseWindow(CancellationToken ct = default)
    {
        // Send system back to form view if in back stack.

        if (CanGoBack)
        {
            GoBackCommand.InvokeCommand();
            return Task.CompletedTask;
        }

        // Otherwise, close window.

        return base.DoCloseWindow(ct);
    }

    /// <summary>
    /// Before UpdateAssetAsync has set the model the form is treated as unmodified.
    /// </summary>
    protected override bool IsFormDirty() => assetUpdateModel?.IsModified ?? false;

    private async Task UpdateAssetAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // The model stays owned here even after it is handed to the form, and Dispose releases it.
        assetUpdateModel = await new GetAssetUpdateModelAction(assetId, transitionId, hasUserSession, fileManager).Execute(dc, ct);

        if (assetUpdateModel == null)
        {
            await Navigator.NavigateMessage(AppResources.AssetNotAvailable, options: ViewPresenterOptionsProvider.GetOptions(), ct: ct);
            await Close(ct);
            return;
        }

        Title = assetUpdateModel.GetFormTitle;

        AssetUpdateFormViewModel.Parameter navigation = new()
        {
            Model = assetUpdateModel,
            AssetUpdateViewModel = this,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty,
        };

        await Navigator.Navigate<AssetUpdateFormViewModel, AssetUpdateFormViewModel.Parameter>(
            navigation, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long AssetId { get; init; }

        public long? TransitionId { get; init; }
    }
}
