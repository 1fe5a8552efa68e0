/*
 * Runs the feedback form and keeps a draft of it. Initialize builds a FeedbackModel, restores any
 * auto-saved draft into it, records whether a draft exists, and then stores the draft again on
 * every model change and every later edit of Comments. SaveAsync sanitizes and validates the
 * model. Invalid input is stored as a draft. Valid input is stored, then processed under a
 * progress display, and the view closes. CloseAsync stores the draft and hands ClearDraft to the
 * close step when the form is dirty. The hasSavedDraft field makes the form count as dirty even
 * when the model itself is unmodified.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static LordaLin.Imms.Utilities.FuncDecorator;

namespace LordaLin.Imms.ViewModels;

public sealed partial class FeedbackViewModel : FormViewModelWithLockableSaveButton<ViewModelBackStackParameter> {
	private readonly AppModel appModel;
	private readonly IFeedbackModelProcessor feedbackModelProcessor;
	private readonly IFormAutoSaveManager formAutoSaveManager;

	public IFormFileManager FormFileManager { get; }

	[Reactive]
	private FeedbackModel model;

	public ReactiveCommand<Unit, Unit> SaveCommand { get; }

	public ReactiveCommand<Unit, Unit> CloseCommand { get; }

	private readonly CompositeDisposable draftSubscriptions = new();

	public FeedbackViewModel(IViewModelNavigator navigator, IFormFileManager formFileManager, AppModel appModel, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter, IEventBus eventBus, IFeedbackModelProcessor feedbackModelProcessor, IFormAutoSaveManager formAutoSaveManager) : base(navigator, analyticsManager, messagePresenter, eventBus) {
		FormFileManager = formFileManager ?? throw new ArgumentNullException(nameof(formFileManager));
		this.appModel = appModel ?? throw new ArgumentNullException(nameof(appModel));
		this.feedbackModelProcessor = feedbackModelProcessor ?? throw new ArgumentNullException(nameof(feedbackModelProcessor));
		this.formAutoSaveManager = formAutoSaveManager ?? throw new ArgumentNullException(nameof(formAutoSaveManager));
		// Each command wraps its method with FuncDecorator.SynchronizedTaskNoWait before
		// ReactiveCommand sees it.
		SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(SaveAsync));
		CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(CloseAsync));
	}

	protected override void OnActivated(CompositeDisposable disposables) {
		base.OnActivated(disposables);
		// Model is only assigned in Initialize, so activation depends on Initialize having already
		// run.
		Model.Activate();
	}

	public override async Task Initialize(CancellationToken ct = default) {
		Uri serverUri = appModel.UserSession.Uri;
		// ShowFiles is false only when the server host matches a GoogleDomains pattern and the
		// device is Android. For example, a matching host on Android hides files, while the same
		// host on iOS shows them.
		Model = new FeedbackModel {
			FileManager = FormFileManager.FileManager,
			ShowFiles = !AppConstants.GoogleDomains.Any(it => it.IsMatch(serverUri.Host)) || App.Essentials.Get<IDeviceInfo>().Platform != DevicePlatform.Android
		};
		// The draft is restored before any handler is attached, so restoring values cannot trigger
		// a new store.
		await formAutoSaveManager.Restore(Model, ct);
		// If a draft already existed, the form counts as dirty from the start.
		hasSavedDraft = await formAutoSaveManager.HasAutoSaveAsync(Model, ct);
		Model.ChangeMonitor.OnChange += StoreDraft;
		// WhenAnyValue emits the current Comments value on subscription, and Skip(1) drops it, so
		// only real edits store a draft.
		Model.WhenAnyValue(it => it.Comments)
			.Skip(1)
			.Subscribe(delegate { StoreDraft(); })
			.DisposeWith(draftSubscriptions);
	}

	/// <summary>
	/// The null check covers disposal before Initialize has created a model.
	/// </summary>
	public override void Dispose() {
		draftSubscriptions.Dispose();
		if (model is not null) {
			model.ChangeMonitor.OnChange -= StoreDraft;
			model.Dispose();
		}
		base.Dispose();
	}

	protected override bool IsFormDirty() => Model.IsModified || hasSavedDraft;

	/// <summary>
	/// Android phones step back through the back stack, while other devices close the view.
	/// </summary>
	protected override async Task DoCloseWindow(CancellationToken ct = default) {
		if (AppDeviceIdiom.IsAndroidPhone) {
			GoBackCommand.InvokeCommand();
		} else {
			await Navigator.Close(this, ct: ct);
		}
	}

	private async Task SaveAsync(CancellationToken ct = default) {
		await AnalyticsManager.Add(GetType(), "FeedbackViewSave");
		Model.Sanitize();
		// Even with validation errors the input is stored as a draft, and the model is flagged for
		// a UI refresh before returning.
		if (Model.ValidateModel().Any()) {
			await StoreDraftAsync(ct);
			Model.SetNeedsUiRefresh();
			return;
		}
		try {
			// The draft is stored before processing, so the input remains stored if processing
			// throws.
			await StoreDraftAsync(ct);
			await using (ProgressContext pc = await Navigator.DisplayProgressAsync(null, ct)) {
				// If the progress context is not valid, the method returns without processing and
				// without closing.
				if (await pc.IsProgressContextValidAsync(Navigator, ct)) {
					pc.Report(AppResources.CreatingFeedback + "...");
					Model.UserInitiatedFeedback = true;
					// Processing uses the progress view model's cancellation token rather than ct.
					await feedbackModelProcessor.Process(Model, pc, pc.ViewModel.GetCancellationToken());
				} else {
					return;
				}
			}
			// StoreDraftAsync has set hasSavedDraft, so IsFormDirty reports dirty here, and
			// overrideCheck is passed for this close.
			await CloseIfNotDirty(overrideCheck: true, ct: ct);
		} catch (OperationCanceledException) {
		} catch (Exception ex) {
			Logger.LogError(ex, "Failed to save feedback");
			CrashHelper.TrackError(ex);
			await Navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingCreateApplicationFeedback, ct: ct);
		}
	}

	private async Task CloseAsync(CancellationToken ct = default) {
		await AnalyticsManager.Add(GetType(), "FeedbackViewClose");
		// This is the same condition as IsFormDirty.
		if (Model.IsModified || hasSavedDraft) {
			await StoreDraftAsync(ct);
			await CloseIfNotDirty(ClearDraft, false, ct);
		} else {
			await CloseIfNotDirty(null, false, ct);
		}
	}

	private bool hasSavedDraft;

	public async Task StoreDraftAsync(CancellationToken ct = default) {
		await formAutoSaveManager.Store(Model, ct);
		hasSavedDraft = true;
	}

	/// <summary>
	/// Event handlers cannot await, so this starts StoreDraftAsync and does not wait for it.
	/// </summary>
	private void StoreDraft() => StoreDraftAsync().RunAndForget();

	private void ClearDraft() {
		formAutoSaveManager.Clear(Model);
		hasSavedDraft = false;
	}

	/// <summary>
	/// Model may still be null if the event arrives before Initialize.
	/// </summary>
	[Subscribe]
	private void OnThumbnailCreatedComplete(ThumbnailsCreatedEvent @event) => Model?.SetNeedsUiRefresh();
}
