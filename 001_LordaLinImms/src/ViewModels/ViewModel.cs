/*
 * Base for view models that drives their lifecycle. OnViewState records each view-state change in
 * the metadata, raises ViewStateChanged and calls the matching virtual hook. ReactiveUI activation
 * is routed to OnActivated and OnDeactivated. Dispose cancels DisposeToken, disposes or flags
 * attached view models, moves the view to Destroyed if needed, calls the reclaimer and finally
 * sets Disposed, after which Dispose, Release and OnViewState do nothing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Views;
using Microsoft.Extensions.Logging;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public abstract class ViewModel : ReactiveObject, IViewModel
{
	private ILogger? logger;
	private CancellationTokenSource? disposeCts = new();

	public event EventHandler<ViewStateChangedEventArgs>? ViewStateChanged;

	/// <summary>
	/// After Dispose the source is null, so this returns an already-cancelled token and work
	/// started later stops at once.
	/// </summary>
	protected CancellationToken DisposeToken => disposeCts?.Token ?? new CancellationToken(true);

	/// <summary>
	/// The logger is created on first use under the runtime type, so derived classes log under
	/// their own category.
	/// </summary>
	protected ILogger Logger => LazyInitializer.EnsureInitialized(ref logger, () => Logging.GetLogger(GetType()));

	ViewModelMetadata IViewModel.Metadata { get; } = new();

	ViewModelActivator IActivatableViewModel.Activator => field ??= new();

	protected ViewModel() => ViewForMixins.WhenActivated(this, WhenActivated);

	protected virtual void OnActivated(CompositeDisposable disposables)
	{ }

	protected virtual void OnDeactivated()
	{ }

	[SuppressMessage("Roslynator", "RCS1163:Unused parameter.", Justification = "False positive")]
	private void WhenActivated(CompositeDisposable disposables)
	{
		var metadata = ((IViewModel)this).Metadata;

		OnActivated(disposables);

		metadata.Activated = true;

		// When activation ends, its disposables run OnDeactivated and then clear the Activated
		// flag.
		Disposable.Create(
			() =>
			{
				OnDeactivated();
				metadata.Activated = false;
			}
		).DisposeWith(disposables);
	}

	internal ViewModelActivator GetActivator() => ((IActivatableViewModel)this).Activator;

	public virtual void Dispose()
	{
		var @this = (IViewModel)this;

		if (@this.Metadata.Disposed)
			return;

		// Cancelling before disposing lets pending operations observe the cancellation.
		disposeCts?.Cancel();
		disposeCts?.Dispose();
		disposeCts = null;

		var attachedViewModels = @this.Metadata.AttachedViewModels;

		if (attachedViewModels is not null)
		{
			@this.Metadata.AttachedViewModels = null;

			foreach (var attachedViewModel in attachedViewModels)
			{
				var currentState = attachedViewModel.Metadata.ViewState;

				// Attached view models that are only Created or already Disappeared are disposed
				// now. Any other state just marks them for later release.
				if (currentState is ViewState.Created or ViewState.Disappeared)
				{
					attachedViewModel.Dispose();
				}
				else
				{
					attachedViewModel.Metadata.MarkedForRelease = true;
				}
			}
		}

		// This must run before Disposed is set, because OnViewState returns early on a disposed
		// view model.
		if (!@this.Metadata.ViewDestroyed)
			OnViewState(ViewState.Destroyed);

		// The reclaimer gets false here and true from Release.
		@this.Metadata.Reclaimer?.Invoke(false);

		@this.Activator.Dispose();

		@this.Metadata.Disposed = true;
	}

	void IViewModel.Release()
	{
		var metadata = ((IViewModel)this).Metadata;

		if (metadata.Disposed)
			return;

		// With a reclaimer, Release leaves the decision to it; without one, the view model is
		// disposed directly.
		if (metadata.Reclaimer is { } reclaimer)
		{
			reclaimer(true);
		}
		else
		{
			Dispose();
		}
	}

	public virtual Task Initialize(CancellationToken ct = default) => Task.CompletedTask;

	public void OnViewState(ViewState state, ViewStateFlags flags = ViewStateFlags.None)
	{
		var metadata = ((IViewModel)this).Metadata;

		if (metadata.Disposed)
		{
			Logger.LogWarning("[#{Id}] Invalid state change for disposed view model: {NewState}", metadata.Id, state);
			return;
		}

		// Repeating the current state raises no event and calls no hook.
		if (metadata.ViewState == state)
			return;

		metadata.ViewState = state;
		// ViewDestroyed becomes false again if any state follows Destroyed.
		metadata.ViewDestroyed = state == ViewState.Destroyed;

		ViewStateChanged?.Invoke(this, new(state));

		switch (state)
		{
			case ViewState.Created:
				OnViewCreated(flags);
				break;

			case ViewState.Appearing:
				OnViewAppearing(flags);
				break;

			case ViewState.Appeared:
				OnViewAppeared(flags);
				break;

			case ViewState.Disappearing:
				OnViewDisappearing(flags);
				break;

			case ViewState.Disappeared:
				OnViewDisappeared(flags);
				break;

			case ViewState.Destroyed:
				// Deactivating runs the disposable registered in WhenActivated, so OnDeactivated
				// comes before OnViewDestroyed.
				if (metadata.Activated)
					((IActivatableViewModel)this).Activator.Deactivate();

				OnViewDestroyed(flags);
				break;

			default:
				throw new ArgumentOutOfRangeException(nameof(state), state, null);
		}
	}

	protected virtual void OnViewCreated(ViewStateFlags flags)
	{ }

	protected virtual void OnViewAppearing(ViewStateFlags flags)
	{ }

	protected virtual void OnViewAppeared(ViewStateFlags flags)
	{ }

	protected virtual void OnViewDisappearing(ViewStateFlags flags)
	{ }

	protected virtual void OnViewDisappeared(ViewStateFlags flags)
	{ }

	protected virtual void OnViewDestroyed(ViewStateFlags flags)
	{ }
}
