/*
 * Loads a device's comments list on RefreshAsync, records whether any attachments exist, then
 * starts a background download of missing attachment thumbnails. A cancellation source guarded by
 * a lock keeps to one thumbnail batch at a time. Deactivating the view model cancels that batch,
 * and a finishing batch clears the source only if it is still the current one. Each completed
 * download marks its attachment's thumbnail as downloaded, so a later refresh skips it. Three
 * commands, gated by one shared BehaviorSubject, open an attachment, start a new comment or open a
 * comment's details.
 */
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceDetailsCommentsViewModel
	: ViewModel
	, IRefreshableViewModel
	, IDataLoadTimeoutViewModel
{
	private readonly IViewModelNavigator navigator;
	private readonly IHasUserSession hasUserSession;
	public readonly IFileManager FileManager;
	public readonly IEventBus EventBus;
	private readonly INetworkActionExecutor networkActionExecutor;
	private readonly IEntityUpdateFileManager entityUpdateFileManager;
	private readonly IAnalyticsManager analyticsManager;
	private readonly INetworkStatusMonitor networkStatusMonitor;

    [Reactive]
    private bool dataLoadTimedOut;

    [Reactive]
	private DeviceCommentsListModel model;

	[Reactive]
	private bool hasAttachments;

	public long DeviceId { get; set; }
	public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }
	public static string LoadingText => AppResources.LoadingColonComments;

	public ReactiveCommand<BaseUpdateListModel.AttachmentModel, Unit> AttachmentClickedCommand { get; }
	public ReactiveCommand<Unit, Unit> CreateNewCommentCommand { get; }
	public ReactiveCommand<long, Unit> ShowCommentDetailsCommand { get; }

	/// <summary>
	/// Read once in the constructor; SetCanExecuteCommands forwards the given subject's values
	/// into it.
	/// </summary>
	private BehaviorSubject<bool> canExecuteCommands = new(true);
	private readonly SerialDisposable canExecuteForwarding = new();
	/// <summary>
	/// Non-null while a thumbnail batch owns it. It is guarded by locker and serves both to block a
	/// second batch and to let OnDeactivated cancel the running one.
	/// </summary>
	private CancellationTokenSource? downloadCancellationTokenSource;
	private readonly Lock locker = new();

	public DeviceDetailsCommentsViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession, IFileManager fileManager, IEventBus eventBus, INetworkActionExecutor networkActionExecutor, IEntityUpdateFileManager entityUpdateFileManager, IAnalyticsManager analyticsManager, INetworkStatusMonitor networkStatusMonitor)
	{
		this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
		EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
		this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
		this.entityUpdateFileManager = entityUpdateFileManager ?? throw new ArgumentNullException(nameof(entityUpdateFileManager));
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
		this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
		AttachmentClickedCommand = LockableReactiveCommand.CreateFromLockableTask<BaseUpdateListModel.AttachmentModel>(DoDisplayAttachmentAsync, canExecuteCommands);
		CreateNewCommentCommand = LockableReactiveCommand.CreateFromLockableTask(DoCreateNewCommentAsync, canExecuteCommands);
		ShowCommentDetailsCommand = LockableReactiveCommand.CreateFromLockableTask<long>(DoShowCommentDetailsAsync, canExecuteCommands);
	}

	public Task RefreshAsync(DataContext dc, CancellationToken ct = default)
	{
		return InitializeModelAsync(dc, ct);
	}
	
	/// <summary>
	/// Forwards the given subject's values into the subject the commands were built with.
	/// </summary>
	public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
	{
		// Assigning to a SerialDisposable disposes the previous forwarding, so calling this again
		// with another subject stops the old one from driving the commands.
		canExecuteForwarding.Disposable = canExecute.Subscribe(canExecuteCommands.OnNext);
	}

	protected override void OnDeactivated()
	{
		// Cancelling here stops an in-flight thumbnail batch once the view goes away. Because the
		// source is also cleared, a later refresh can start a new batch.
		CancelAndDisposeDownloadToken();
		base.OnDeactivated();
	}

	private async Task InitializeModelAsync(DataContext dc, CancellationToken ct = default)
	{
		if (!hasUserSession.HasActiveUserSession(Logger)) return;
		var modelData = await new GetDeviceCommentsListDataAction
		{
			HasUserSession = hasUserSession,
			DeviceId = DeviceId,
			UserId = hasUserSession.UserSession!.UserId,
			FileManager = FileManager
		}.Execute(dc, ct);
		Model = modelData;
		HasAttachments = Model.Attachments.Count > 0;
		// Not awaited, so the refresh completes as soon as the model is set. The download is
		// stopped only through its own stored source, not through the refresh's ct.
		DownloadUpdateFileThumbnailsAsync(CancellationToken.None).RunAndForget();
	}

	private async Task DownloadUpdateFileThumbnailsAsync(CancellationToken ct = default)
	{
		ct.ThrowIfCancellationRequested();
		CancellationTokenSource cts;
		CancellationTokenSource source;
		using (locker.EnterScope())
		{
			// Returns without downloading when the server connection is not ready or another batch
			// already holds the source, so two overlapping refreshes produce only one batch.
			if (!networkStatusMonitor.IsServerConnectionReady() || downloadCancellationTokenSource is not null) return;
			source = downloadCancellationTokenSource = new CancellationTokenSource();
			// The linked token trips when either the caller's token or the stored source is
			// cancelled, which is how CancelAndDisposeDownloadToken stops a running batch.
			cts = CancellationTokenSource.CreateLinkedTokenSource(ct, source.Token);
		}
		try
		{
			// Only attachments that have a file sync id and no downloaded thumbnail are fetched.
			// An attachment lacking UpdateSyncId throws while ToList runs; that is still inside
			// the try, so the source is released.
			var downloadActions = Model.Attachments
				.Where(it => !it.IsThumbnailDownloaded && it.UpdateFileSyncId != null)
				.Select(attachmentModel => new DownloadDeviceUpdateFile(FileManager, Model.DeviceSyncId, attachmentModel.UpdateSyncId ?? throw new InvalidOperationException("UpdateSyncId == null"), attachmentModel.UpdateFileSyncId!.Value,
					attachmentModel.FileMetaData.Digest, FileManagerType.Thumbnail, NetworkActionType.NonInteractive)).ToList();
			
			if (downloadActions.Count > 0) await networkActionExecutor.Batch(downloadActions, 3, DownloadActionCompleted, cts.Token);
		}
		finally
		{
			cts.Dispose();
			// If OnDeactivated already took and disposed the source, or a newer batch replaced it,
			// ReleaseDownloadToken leaves the field alone.
			ReleaseDownloadToken(source);
		}
	}

	private void DownloadActionCompleted(INetworkAction downloadAction)
	{
		if (downloadAction is not DownloadDeviceUpdateFile action) return;
		// Matches on UpdateFileSyncId. The flag set here is what the filter in
		// DownloadUpdateFileThumbnailsAsync checks on the next refresh.
		var attachmentModel = Model.Attachments.FirstOrDefault(it => it.UpdateFileSyncId?.Equals(action.UpdateFileId) == true);
		if (attachmentModel is null) return;
		attachmentModel.IsThumbnailDownloaded = true;
	}

	private void CancelAndDisposeDownloadToken()
	{
		// Takes the source out under the lock so only one caller cancels and disposes it.
		CancellationTokenSource? source;
		using (locker.EnterScope())
		{
			source = downloadCancellationTokenSource;
			downloadCancellationTokenSource = null;
		}
		if (source is null) return;
		source.Cancel();
		source.Dispose();
	}

	private void ReleaseDownloadToken(CancellationTokenSource source)
	{
		using (locker.EnterScope())
		{
			// A different or null field means CancelAndDisposeDownloadToken already took this
			// source and disposes it itself, or a later refresh stored a new one. Returning here
			// avoids clearing another batch's source.
			if (!ReferenceEquals(downloadCancellationTokenSource, source)) return;
			downloadCancellationTokenSource = null;
		}
		source.Dispose();
	}

	private async Task DoDisplayAttachmentAsync(BaseUpdateListModel.AttachmentModel model, CancellationToken ct)
	{
		await analyticsManager.Add(GetType(), "DeviceDetailsCommentsDisplayAttachment", nameof(DoDisplayAttachmentAsync));
		// Images open in a viewer over the model's ordered image list, starting at this
		// attachment's position in it. Other files open on their own.
		if (model.FileMetaData.IsImage)
		{
			var sourceList = Model.OrderedImageAttachments;
			var currentIndex = sourceList.IndexOf(model);
			await entityUpdateFileManager.DisplayImages(sourceList, currentIndex, ct);
		}
		else await entityUpdateFileManager.DisplayFile(model, ct);
	}

	private async Task DoCreateNewCommentAsync(CancellationToken ct = default)
	{
		await analyticsManager.Add(GetType(), "AddNewDeviceCommentSelected", nameof(DoCreateNewCommentAsync));
		await navigator.Navigate<DeviceCommentCreateViewModel, DeviceCommentCreateViewModel.Parameter>(new DeviceCommentCreateViewModel.Parameter
		{
			DeviceId = DeviceId,
			BackStack = BackStack
		}, ViewPresenterOptionsProvider.GetOptions(), ct);
	}

	private async Task DoShowCommentDetailsAsync(long updateId, CancellationToken ct = default)
	{
		await analyticsManager.Add(GetType(), "ViewDeviceUpdateDetails", nameof(DoShowCommentDetailsAsync));
		await navigator.Navigate<DeviceUpdateDetailsViewModel, DeviceUpdateDetailsViewModel.Parameter>(
			new DeviceUpdateDetailsViewModel.Parameter
			{
				DeviceUpdateId = updateId,
				BackStack = BackStack
			}, ViewPresenterOptionsProvider.GetOptions(), ct);
	}
}
