using System.Collections.Immutable;
using System.Reactive;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// View model for case or work ticket detail-related updates
/// </summary>
public abstract partial class BaseUpdateListViewModel : BaseAttachmentListViewModel
{
    #region Private Fields
    private readonly INetworkActionExecutor networkActionExecutor;
    /// <summary>
    /// Guards the check-and-set of DownloadCancellationTokenSource so only one thumbnail download
    /// run is active at a time.
    /// </summary>
    private readonly Lock locker = new();

    #endregion

    protected readonly IViewModelNavigator Navigator;
    protected readonly IHasUserSession HasUserSession;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    /// <summary>
    /// Cached after the first non-null lookup. A null result is not cached, so the next download
    /// run asks again.
    /// </summary>
    private long? entitySyncId;
    public UpdateFilterOptions UpdateFilterOptions { get; protected set; }
    
    public string AttachmentsTitle => AppResources.Attachments;
    public string UpdatesTitle => AppResources.Updates;

    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

    public static string LoadingText => AppResources.LoadingColonUpdates;

    public ReactiveCommand<long?, Unit> CreateUpdateCommand { get; }
    public ReactiveCommand<long, Unit> DisplayWorkTicketForUpdateCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowFilterPickerCommand { get; }

    protected BaseUpdateListViewModel(IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        INetworkStatusMonitor networkStatusMonitor,
        IEntityUpdateFileManager entityUpdateFileManager,
        IFileManager fileManager,
        IEventBus eventBus) : base(entityUpdateFileManager, dataActionExecutor, eventBus, fileManager)
    {
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));

        CreateUpdateCommand = LockableReactiveCommand.Create<long?>(HandleCreateUpdateClicked);
        DisplayWorkTicketForUpdateCommand = LockableReactiveCommand.CreateFromTask<long>(DoDisplayWorkTicketAsync);
        ShowFilterPickerCommand = LockableReactiveCommand.CreateFromTask(DoShowFilterPickerAsync);
    }
    /// <summary>
    /// Refreshes the model
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public override Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        return InitializeModelAsync(dc, ct);
    }

    /// <summary>
    /// Gets the default filter options for the view model. Override allows child view models to set their own defaults.
    /// </summary>
    /// <returns></returns>
    protected virtual UpdateFilterOptions GetUpdateFilterOptions()
    {
        // This is the default when a subclass does not override it.
        return UpdateFilterOptions.AllWorkTicketUpdates;
    }
    /// <summary>
    /// Optional override for child classes to set any additional filter target ids.
    /// </summary>
    protected virtual void SetUpdateFilterOptions()
    {
    }

    /// <summary>
    /// Navigates to the selected work ticket.
    /// </summary>
    /// <param name="workTicketId"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    private Task DoDisplayWorkTicketAsync(long workTicketId, CancellationToken ct)
    {
        // The current BackStack is passed on so the ticket details screen can return along the
        // same path.
        var tabContainerParameter = new WorkTicketDetailsTabContainerViewModel.Parameter { EntityId = workTicketId, BackStack = BackStack };
        return Navigator.Navigate<WorkTicketDetailsTabContainerViewModel,
            WorkTicketDetailsTabContainerViewModel.Parameter>(tabContainerParameter,
            ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }

    /// <summary>
    /// Displays the filter picker and applies the selected filter.
    /// </summary>
    /// <param name="ct"></param>
    /// <returns></returns>
    private async Task DoShowFilterPickerAsync(CancellationToken ct)
    {
        // Picker ids 0, 100, 200 and 300 must match the switch below. SelectedIds casts the
        // current filter to long, so the preselected row only matches if those casts equal these
        // ids.
        var items = new List<ItemPickerListViewModel.PickerItem>
        {
                new (0, UpdateFilterOptions.AllUpdates.FilterToReadableString()),
                new (100, UpdateFilterOptions.CaseUpdates.FilterToReadableString()),                   
                new (200, UpdateFilterOptions.AllWorkTicketUpdates.FilterToReadableString()),
                new (300, UpdateFilterOptions.AllWorkTicketComments.FilterToReadableString())
        };

        var options = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.Filter,
            IsSingleValue = true,
            SelectedIds = [(long)UpdateFilterOptions],
            Items = items
        };

        var picker = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(options,
            ViewPresenterOptionsProvider.GetOptions(accessibilityIdentifier: AppConstants.BaseUpdateListFilterButtonIdentifier,
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
        // A null picker means nothing was shown, so the filter stays unchanged.
        if (picker == null)
        {
            return;
        }

        var selectedIds = await picker.Result;
        // If the picker is dismissed or nothing is chosen, the current filter is kept instead of
        // treating it as an error.
        if (selectedIds == null || selectedIds.Count == 0)
        {
            selectedIds = [(long)UpdateFilterOptions];
        }

        // Only the first id is used, because the picker is single-value. Any id other than the
        // four listed throws.
        UpdateFilterOptions = selectedIds.FirstOrDefault() switch
        {
            0 => UpdateFilterOptions.AllUpdates,
            100 => UpdateFilterOptions.CaseUpdates,
            200 => UpdateFilterOptions.AllWorkTicketUpdates,
            300 => UpdateFilterOptions.AllWorkTicketComments,
            _ => throw new ArgumentOutOfRangeException()
        };
        // This runs after the new filter is assigned, so overrides see the updated value.
        SetUpdateFilterOptions();
        // The refresh is fire-and-forget and tied to DisposeToken, not to the command token, so it
        // is not cut short when the picker command finishes.
        DataActionExecutor.Run(RefreshModelAsync, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Handler for when the create update button is clicked. Navigates to the appropriate view for creating a new update.
    /// </summary>
    /// <param name="transitionId">An optional transition ID for the new update.</param>
    public abstract void HandleCreateUpdateClicked(long? transitionId = null);

    /// <summary>
    /// Initializes the view model's data asynchronously.
    /// Must be implemented in subclasses.
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    protected abstract Task InitializeModelAsync(DataContext dc, CancellationToken ct);

    /// <summary>
    /// Refreshes the update details list from the database asynchronously.
    /// Must be implemented in subclasses.
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    protected abstract Task RefreshModelAsync(DataContext dc, CancellationToken ct);

    /// <summary>
    /// Gets the entity sync ID for downloading thumbnails. Must be implemented in subclasses.
    /// </summary>
    /// <param name="ct"></param>
    /// <returns></returns>
    protected abstract Task<long?> GetEntitySyncIdAsync(CancellationToken ct);

    /// <summary>
    /// Gets a list of download actions for thumbnails. Must be implemented in subclasses.
    /// </summary>
    /// <param name="entitySyncId"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    protected abstract Task<List<DownloadUpdateFileBase>> GetDownloadEntityUpdateThumbnailsAsync(long entitySyncId,
        ICollection<long> entityUpdateFileIds, CancellationToken ct);
    protected override IEnumerable<BaseUpdateListModel.AttachmentModel> GetAttachmentModels()
    {
        // Flattens every update's attachments into one snapshot array, so later filtering does not
        // re-enumerate Model.UpdateModels.
        return Model.UpdateModels.SelectMany(it => it.AttachmentModels).ToArray();
    }
    /// <summary>
    /// Downloads the thumbnails for any attachments that have not yet been downloaded.
    /// </summary>
    /// <param name="ct"></param>
    protected async Task DownloadUpdateFileThumbnailsAsync(CancellationToken ct = default)
    {
        // Checking cancellation before taking the lock avoids claiming the download slot for a
        // request that was already cancelled.
        ct.ThrowIfCancellationRequested();
        using (locker.EnterScope())
        {
            // The run is skipped when the server is unreachable or another run already holds the
            // token source. Setting the token source inside the same lock closes the gap between
            // the check and the claim.
            if (!networkStatusMonitor.IsServerConnectionReady() || DownloadCancellationTokenSource != null)
            {
                return;
            }

            DownloadCancellationTokenSource = new CancellationTokenSource();
        }

        try
        {

        // The work stops if either the caller's token or the shared download token is cancelled.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, DownloadCancellationTokenSource.Token);

        // Only attachments that have a thumbnail and have not been downloaded yet are fetched. An
        // empty list skips every server call.
        var entityUpdateFileIds = GetAttachmentModels()
            .Where(it => it.FileMetaData.HasThumbnail && !it.IsThumbnailDownloaded).Select(it => it.Id).ToList();
        if (entityUpdateFileIds.Count != 0)
        {
            // The sync id is fetched lazily and only when there is something to download.
            entitySyncId ??= await GetEntitySyncIdAsync(cts.Token);

            if (entitySyncId.HasValue)
            {
                var downloadEntityUpdateActions =
                    await GetDownloadEntityUpdateThumbnailsAsync(entitySyncId.Value, entityUpdateFileIds, cts.Token);

                if (downloadEntityUpdateActions.Any())
                {
                    // Downloads run in batches of 3 concurrent actions, and
                    // DownloadActionCompleted handles each one as it finishes.
                    await networkActionExecutor.Batch(downloadEntityUpdateActions, 3, DownloadActionCompleted,
                        cts.Token);
                }
            }
        }
        }
        finally
        {
        // Clears the shared token source so a later call can start a new run. This is also reached
        // when there was nothing to download.
        CancelAndDisposeDownloadToken();
        }
    }
    /// <summary>
    /// Process downloaded thumbs. Called when the EntityUpdateFile content of the action response has been
    /// saved.
    /// </summary>
    /// <param name="downloadAction"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    protected override async Task ProcessDownloadActionAsync(DownloadUpdateFileBase downloadAction, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // A file that is no longer found locally is ignored, and the model is left unchanged.
        var updateFile = await GetUpdateFileAsync(downloadAction.UpdateFileId, ct);
        if (updateFile == null)
        {
            return;
        }
        // The update list is replaced rather than edited in place, so assigning the reactive Model
        // property notifies the bound view.
        Model.UpdateModels = GetUpdateModelsWithUpdatedAttachmentThumbnailStatus(Model.UpdateModels, updateFile.Id);
    }


    [Reactive]
    private BaseUpdateListModel model;

}
