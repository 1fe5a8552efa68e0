/*
 * Base view model for one entity's custom fields: subclasses load the model through
 * InitializeModelAsync, which RefreshAsync also calls, and supply the entity sync id, the
 * thumbnail download actions and SaveAsync. SaveCommand runs SaveAsync through the data action
 * executor. While activated, the model listens on the event bus and reloads itself when a
 * thumbnails-created event names a file one of its values displays.
 * DownloadCustomFieldFileThumbnails starts a background run that collects inline-image values
 * whose thumbnail is missing from the thumbnail store, downloads them and flags each value as its
 * action completes. A lock-guarded cancellation source marks a run in progress so overlapping
 * calls return early, and deactivation cancels it.
 */
#nullable  enable
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseDetailsCustomFieldsViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
{
    private readonly IDataActionExecutor      dataActionExecutor;
    private readonly INetworkActionExecutor   networkActionExecutor;
    private readonly INetworkStatusMonitor    networkStatusMonitor;
    protected readonly IEventBus              EventBus;
    protected readonly IHasUserSession        HasUserSession;
    /// <summary>
    /// Cached after the first lookup that returns a value, so later runs skip GetEntitySyncIdAsync;
    /// a null result leaves it null, so the lookup is tried again on the next run.
    /// </summary>
    private           long?                   entitySyncId;
    /// <summary>
    /// Non-null while a download run is in progress; it is read and written only under
    /// downloadLocker.
    /// </summary>
    private           CancellationTokenSource? downloadCancellationTokenSource;
    private readonly  Lock                    downloadLocker = new ();

    public static string LoadingText => AppResources.LoadingColonCustomFields;

    #region Properties

    [Reactive]
    public partial bool DataLoadTimedOut { get; set; }

    public long EntityId { get; set; }

    public bool CanUpdate { get; set; }

    [Reactive]
    public partial EntityCustomFieldsModel? Model { get; set; }

    public ReactiveCommand<EntityCustomFieldsModel, Unit> SaveCommand { get; }

    protected IFileManager                FileManager             { get; }
    public    ICustomFieldFileManager     CustomFieldFileManager  { get; }
    public    ITimeZoneOffsetProvider     TimeZoneOffsetProvider { get; }
    /// <summary>
    /// Starts true, so SaveCommand is enabled until SetCanExecuteCommands forwards another source.
    /// </summary>
    private   BehaviorSubject<bool>       canExecuteCommands = new ( true );
    /// <summary>
    /// Assigning a new subscription disposes the previous one, so only the latest subject passed to
    /// SetCanExecuteCommands feeds canExecuteCommands.
    /// </summary>
    private readonly SerialDisposable     canExecuteForwarding = new ();

    #endregion

    protected BaseDetailsCustomFieldsViewModel(
            IDataActionExecutor    dataActionExecutor   ,
            INetworkActionExecutor networkActionExecutor,
            ICustomFieldFileManager customFieldFileManager,
            INetworkStatusMonitor  networkStatusMonitor ,
            IFileManager           fileManager          ,
            IEventBus              eventBus             ,
            ITimeZoneOffsetProvider timeZoneOffsetProvider,
            IHasUserSession       hasUserSession
    )
    {
        this.dataActionExecutor    = dataActionExecutor ?? throw new ArgumentNullException ( nameof ( dataActionExecutor ) );
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException ( nameof ( networkActionExecutor ) );
        CustomFieldFileManager     = customFieldFileManager ?? throw new ArgumentNullException ( nameof ( customFieldFileManager ) );
        this.networkStatusMonitor  = networkStatusMonitor ?? throw new ArgumentNullException ( nameof ( networkStatusMonitor ) );
        FileManager                = fileManager ?? throw new ArgumentNullException ( nameof ( fileManager ) );
        EventBus                   = eventBus ?? throw new ArgumentNullException ( nameof ( eventBus ) );
        TimeZoneOffsetProvider     = timeZoneOffsetProvider ?? throw new ArgumentNullException ( nameof ( timeZoneOffsetProvider ) );
        HasUserSession             = hasUserSession ?? throw new ArgumentNullException ( nameof ( hasUserSession ) );

        SaveCommand = LockableReactiveCommand.CreateFromLockableTask<EntityCustomFieldsModel> (
                DoSaveAsync,
                canExecute: canExecuteCommands
        );
    }


    #region Data Init

    /// <summary>
    /// A refresh reloads the whole model through the subclass; the thumbnails-created handler uses
    /// it as its callback.
    /// </summary>
    public Task RefreshAsync ( DataContext dc, CancellationToken ct = default ) { return InitializeModelAsync ( dc, ct ); }

    /// <summary>
    /// Forwards the given subject's values into the subject SaveCommand was built with.
    /// </summary>
    public void SetCanExecuteCommands ( BehaviorSubject<bool> canExecute ) { canExecuteForwarding.Disposable = canExecute.Subscribe ( canExecuteCommands.OnNext ); }

    protected abstract Task InitializeModelAsync ( DataContext dc, CancellationToken ct = default );

    #endregion

    #region Subscribers

    protected override void OnActivated ( System.Reactive.Disposables.CompositeDisposable disposables )
    {
        base.OnActivated ( disposables );
        // The subscription lasts only while activated and is disposed with the activation's
        // disposables.
        EventBus.Subscribe ( this ).DisposeWith ( disposables );
    }

    protected override void OnDeactivated()
    {
        // Stops any thumbnail download still running once the view model is no longer active.
        CancelAndDisposeDownloadToken();
        base.OnDeactivated();
    }

    [Subscribe ( EventHandlerType.Default )]
    protected void OnThumbnailCreatedComplete ( ThumbnailsCreatedEvent @event )
    {
        // Events that arrive after disposal or before a model has loaded are ignored.
        if ( DisposeToken.IsCancellationRequested ||
             Model                                is null )
            return;

        var  ids               = @event.FileMetaDataIds;
        // Only file-type attributes are checked, e.g. event ids {5, 9} with one value displaying
        // file 9 gives true and a reload, while ids {5} with no such value gives false and nothing
        // happens.
        bool anyUpdatedThumbnails = Model
                                    .GroupTypeMap
                                    .SelectMany ( it => it.Value )
                                    .Where ( it => it.TypeAttributeModel.Attribute.IsFile )
                                    .SelectMany ( it => it.Values )
                                    .Any ( it => it.DisplayFileData?.Id is { } id && ids.Contains ( id ) );

        if ( !anyUpdatedThumbnails )
            return;

        dataActionExecutor.Run ( RefreshAsync, DisposeToken );
    }

    #endregion

    #region Thumbnail processing

    protected void DownloadCustomFieldFileThumbnails()
    {
        // The caller does not wait; the run happens in the background under DisposeToken.
        dataActionExecutor.Run ( DownloadCustomFieldFileThumbnailsAsync, DisposeToken )
                          .RunAndForget ();
    }

    private async Task DownloadCustomFieldFileThumbnailsAsync ( DataContext dc, CancellationToken ct = default )
    {
        // Stops before taking the lock if the token is already cancelled.
        ct.ThrowIfCancellationRequested ();

        CancellationTokenSource source, cts;
        using ( downloadLocker.EnterScope () )
        {
            // if not downloading, download files
            if ( !networkStatusMonitor.IsServerConnectionReady () ||
                 downloadCancellationTokenSource is not null )
                return;

            // The field is set under the lock, so a second call arriving during the run sees it
            // and returns.
            source = downloadCancellationTokenSource = new ();
            // The linked token cancels the run when either the caller's token or the in-progress
            // source is cancelled, the latter happening on deactivation.
            cts = CancellationTokenSource.CreateLinkedTokenSource ( ct, source.Token );
        }

        try
        {
            // Without a model there is nothing to fetch; the finally clears the in-progress marker
            // so a later call can start once the model has loaded.
            if ( Model is null )
                return;

            // Values in inline-image file attributes qualify only when their display file has a
            // thumbnail whose digest is not yet in the thumbnail store, so files already on disk
            // are not requested again.
            var entityCustomFieldFileIds = Model.GroupTypeMap
                                                .SelectMany ( it => it.Value )
                                                .Where ( it => it.TypeAttributeModel.Attribute.IsFile && it.TypeAttributeModel.Attribute.InlineImage )
                                                .SelectMany ( it => it.Values )
                                                .Where ( it => it.DisplayFileData is { HasThumbnail: true, Digest: var digest } d &&
                                                               !FileManager.Exists ( FileManagerType.Thumbnail, digest ) )
                                                .Select ( it => it.Id )
                                                .ToList ();

            if ( entityCustomFieldFileIds.Any () )
            {
                entitySyncId ??= await GetEntitySyncIdAsync ( dc, cts.Token );
                if ( entitySyncId is { } id )
                {
                    // The subclass turns the entity sync id and value ids into download actions;
                    // an empty list means no network work.
                    var downloadActions = await GetDownloadEntityCustomFieldThumbnailsAsync ( dc, id, entityCustomFieldFileIds, cts.Token );

                    if ( downloadActions.Any () )
                    {
                        // DownloadActionCompleted is passed as the callback that marks matching
                        // values; cancelling the linked token stops the batch.
                        await networkActionExecutor.Batch ( downloadActions, 3, DownloadActionCompleted, cts.Token );
                    }
                }
            }
        }
        finally
        {
            // The linked source belongs to this run alone and is disposed before the shared marker
            // is released.
            cts.Dispose ();
            // Clears the marker so the next call can start a new run.
            ReleaseDownloadToken ( source );
        }
    }

    protected abstract Task<long?> GetEntitySyncIdAsync ( DataContext dc, CancellationToken ct );

    /// <summary>
    /// Looks up the value whose SyncId equals the action's FileId among inline-image file values
    /// with a thumbnail, and flags it as downloaded.
    /// </summary>
    private void ProcessDownloadAction ( DownloadCustomFieldFileBase downloadAction, CancellationToken ct )
    {
        ct.ThrowIfCancellationRequested ();

        var value = Model!.GroupTypeMap
                          .SelectMany ( it => it.Value )
                          .Where ( it => it.TypeAttributeModel.Attribute.IsFile && it.TypeAttributeModel.Attribute.InlineImage )
                          .SelectMany ( it => it.Values )
                          .FirstOrDefault ( it => it.DisplayFileData is { HasThumbnail: true } file && it.SyncId == downloadAction.FileId );

        // An action with no matching value changes nothing.
        if ( value is null ) return;

        value.IsThumbnailDownloaded = true;
    }

    protected abstract Task<List<DownloadCustomFieldFileBase>> GetDownloadEntityCustomFieldThumbnailsAsync ( DataContext dc, long entitySyncId, IEnumerable<long> entityCustomFieldFileIds, CancellationToken ct );

    private void DownloadActionCompleted ( INetworkAction downloadAction )
    {
        // Actions of any other type are ignored; the lookup runs under DisposeToken rather than
        // the run's token.
        if ( downloadAction is DownloadCustomFieldFileBase a )
            ProcessDownloadAction ( a, DisposeToken );
    }

    private void CancelAndDisposeDownloadToken()
    {
        // Takes the source out under the lock so only one caller cancels and disposes it.
        CancellationTokenSource? source;
        using ( downloadLocker.EnterScope () )
        {
            source = downloadCancellationTokenSource;
            downloadCancellationTokenSource = null;
        }

        // Cancelling and disposing happen outside the lock; because the field is already null, the
        // run's ReleaseDownloadToken finds a different reference and does not dispose the source a
        // second time.
        source?.Cancel ();
        source?.Dispose ();
    }

    private void ReleaseDownloadToken ( CancellationTokenSource source )
    {
        // A run clears only its own source, never the one a newer run has set.
        using ( downloadLocker.EnterScope () )
        {
            // The field may have been cleared by deactivation or replaced by a newer run; either
            // way this run must leave it alone.
            if ( !ReferenceEquals ( downloadCancellationTokenSource, source ) )
                return;

            downloadCancellationTokenSource = null;
        }

        // Disposal happens outside the lock once the field no longer refers to this source.
        source.Dispose ();
    }

    #endregion


    #region Editing

    #region Saving

    /// <summary>
    /// The executor supplies the DataContext and the token that SaveAsync receives.
    /// </summary>
    private Task DoSaveAsync ( EntityCustomFieldsModel model, CancellationToken ct )
    {
        return dataActionExecutor.Run ( async ( dc, ct2 ) => { await SaveAsync ( dc, model, ct2 ); }, ct );
    }

    protected abstract Task SaveAsync ( DataContext dc, EntityCustomFieldsModel model, CancellationToken ct = default );

    #endregion

    #endregion
}
