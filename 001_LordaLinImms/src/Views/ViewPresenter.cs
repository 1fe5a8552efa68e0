/*
 * Platform-neutral core of view navigation. Execute turns a request into a typed handler and lets
 * the subclass post it to the main thread. A view-model request applies the duplicate policy,
 * builds the view-model through the factory, stores it with a reclaimer, then asks the subclass to
 * show its resolved view type, releasing the view-model if that fails. A close request flags a
 * stored view-model for release before the subclass closes its view.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Views;

public abstract class ViewPresenter : IViewPresenter, IViewModelNavigator
{

	protected ViewPresenter(
		IViewModelFactory viewModelFactory,
		IViewModelStore viewModelStore,
		IViewTypeResolver viewTypeResolver
	) {
		Logger = LordaLin.Imms.Diagnostics.Logging.GetLogger(GetType());
		ViewModelFactory = viewModelFactory ?? throw new ArgumentNullException(nameof(viewModelFactory));
		ViewModelStore = viewModelStore ?? throw new ArgumentNullException(nameof(viewModelStore));
		ViewTypeResolver = viewTypeResolver ?? throw new ArgumentNullException(nameof(viewTypeResolver));
	}

	#region Navigation support

	protected ILogger Logger { get; }
	public IViewModelStore ViewModelStore { get; }

	[RequiresUnreferencedCode("Uses reflection to discover view types at runtime")]
	public Task<IViewModel> Navigate(ViewModelRequest request, CancellationToken ct = default)
		=> this.Execute<IViewModel>(request, ct);

	public IViewTypeResolver ViewTypeResolver { get; }
	IViewPresenter IViewModelNavigator.ViewPresenter => this;

	/// <summary>
	/// Maps each view-model type to the token source of its construction in flight; only the latest
	/// request per type is kept.
	/// </summary>
	readonly ConcurrentDictionary<Type, CancellationTokenSource> ctsByVmType = new();

	#endregion

	#region IViewModelNavigator implementation

	protected IViewModelFactory ViewModelFactory { get; }

	public virtual async Task<IViewModel> NewViewModel(ViewModelRequest request, CancellationToken ct = default)
	{
		if (request == null)
			throw new ArgumentNullException(nameof(request));

		// Construction only boundary operations (view-model and ctor deps)
		using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);

		// Registering replaces and cancels any earlier construction of the same type still in
		// progress, so the earlier call returns null if its factory honours the token.
		// ObjectDisposedException is ignored because the earlier source may already have been
		// disposed.
		_ = ctsByVmType.AddOrUpdate(
			request.ViewModelType,
			_ => cts,
			(_, prev) => { try { prev.Cancel(); } catch (ObjectDisposedException) { /* race close */ } return cts; }
		);

		IViewModel viewModel;
		// A cancellation becomes a null result only when this linked source was cancelled, either
		// by the caller or by a newer request; any other OperationCanceledException propagates.
		// The finally removes the entry by key and value, so an entry already replaced by a newer
		// source is left in place.
		try { viewModel = await ViewModelFactory.NewViewModel(request, cts.Token); }
		catch (OperationCanceledException) when (cts.IsCancellationRequested) { return null; }
		finally { _ = ((ICollection<KeyValuePair<Type, CancellationTokenSource>>)ctsByVmType).Remove(new(request.ViewModelType, cts)); }
		// End construction boundary...

		// Track the view-model in the store
		var key = $"{request.GetType().Name}:{request.ViewModelType.FullName}:{request.Id}";
		// The key joins the request type name, the view-model's full name and the request's
		// sequential Id, so each request gets its own store entry.
		ViewModelStore.Add(key, viewModel);

		// Support releasing the resources held by the view-model (and removing it from the store)
		viewModel.Metadata.Reclaimer = dispose =>
		{
			// The reclaimer clears itself first, then the view handle and state, before removing
			// the view-model from the store; it disposes the view-model only when asked to.
			viewModel.Metadata.Reclaimer = null;
			viewModel.Metadata.ViewHandle = null;
			viewModel.Metadata.ViewState = ViewState.Undefined;
			_ = ViewModelStore.Remove(viewModel);
			if (dispose)
				viewModel.Dispose();
		};

		return viewModel;
	}

	[RequiresUnreferencedCode("Uses reflection to discover view types at runtime")]
	private async Task<IViewModel> OnViewModelRequest(ViewModelRequest request, CancellationToken ct)
	{
		// enforce the duplicate-view-model-policy...
		var dup = ViewModelStore.FirstOrDefault(it => request.ViewModelType == it.GetType());
		if (dup != null)
			switch (request.Options?.DuplicateViewModelPolicy ?? DuplicateViewModelPolicy.Allow)
			{
				case DuplicateViewModelPolicy.Allow: break;
				case DuplicateViewModelPolicy.ReturnExisting: return dup;
				case DuplicateViewModelPolicy.ReturnNull: return null;
				case DuplicateViewModelPolicy.Throw: throw new InvalidOperationException($"Duplicate {request} not allowed");
				default: throw new ArgumentOutOfRangeException(nameof(IViewPresenterOptions.DuplicateViewModelPolicy), request.Options.DuplicateViewModelPolicy, "Unsupported DuplicateViewModelPolicy");
			}

		// create the view-model...
		var vm = await NewViewModel(request, ct);
		if (vm == null)
			return null;

		// resolve a ViewType corresponding to the ViewModelType...
		var view = ResolveViewType(request.ViewModelType);
		if (view == null)
			return vm;

		// attempt to navigate to the view...
		var viewRequest = new ViewRequest(vm, request.Options);
		// Only a true result from the platform handler keeps the view-model; any other result
		// releases it and the caller receives null.
		if (await OnViewRequest(viewRequest, view, ct) == true)
			return vm;

		// otherwise remove and discard the view-model...
		vm.Release();

		return null;
	}

	[RequiresUnreferencedCode("Uses reflection to discover view types at runtime")]
	Task<bool> OnViewRequest(ViewRequest request, CancellationToken ct) => OnViewRequest(request, ResolveViewType(request.ViewModel.Metadata.ViewModelType), ct);

	[RequiresUnreferencedCode("Uses reflection to discover view types at runtime")]
	Task<bool> OnCloseViewRequest(CloseViewRequest request, CancellationToken ct)
	{
		// Membership is checked by reference. Only a stored view-model is flagged for release
		// before the platform closes its view; otherwise a warning is logged and false is
		// returned.
		if (ViewModelStore.Any(it => it == request.ViewModel))
		{
			request.ViewModel.Metadata.MarkedForRelease = true;

			return OnCloseViewRequest(request.ViewModel, ResolveViewType(request.ViewModel.Metadata.ViewModelType), ct);
		}

		Logger.LogWarning("Unable to close {TypeName} -- view model not found", request.ViewModel.GetType().FullName);

		return Task.FromResult<bool>(false);
	}
	#endregion

	#region IViewPresenter implementation

	/// <summary>
	/// The handler is built before posting, so a null or unsupported request throws on the calling
	/// thread, not inside the main-thread dispatch.
	/// </summary>
	[RequiresUnreferencedCode("Uses reflection to discover view types at runtime")]
	public Task<TResult> Execute<TResult>(IViewPresenterRequest<TResult> request, CancellationToken ct = default)
	{
		// resolve the handler to enforce static type information through the late binding...
		var handler = GetRequestHandler(request, ct);

		// and dispatch the handler to the main thread...
		return PostOnMainThread(() => handler());
	}

	/// <summary>
	/// The cast through object holds because each request's TResult matches its handler's task
	/// type: ViewModelRequest yields IViewModel (see Navigate), and the view and close requests
	/// yield bool.
	/// </summary>
	[RequiresUnreferencedCode("Uses reflection to discover view types at runtime")]
	/// <summary>
	/// Enforce static typing through the later bind of ViewModelRequest / ViewRequest / CloseViewRequest generic method calls.
	/// </summary>
	protected virtual Func<Task<TResult>> GetRequestHandler<TResult>(IViewPresenterRequest<TResult> request, CancellationToken ct = default)
		=> request switch
		{ null => throw new ArgumentNullException(nameof(request))
		, ViewModelRequest x => () => (Task<TResult>)(object)OnViewModelRequest(x, ct)
		, ViewRequest x => () => (Task<TResult>)(object)OnViewRequest(x, ct)
		, CloseViewRequest x => () => (Task<TResult>)(object)OnCloseViewRequest(x, ct)
		, _ => throw new NotSupportedException(request.GetType().FullName)
		}
	;

	#endregion

	#region IViewResolver implementation

	[RequiresUnreferencedCode("Uses reflection to discover view types at runtime")]
	[return: DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
	protected virtual Type ResolveViewType([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]Type viewModelType) => ViewTypeResolver.ResolveViewType(viewModelType, null) ?? throw new Exception($"Unable to resolve view type for: {viewModelType}");

	/// <summary>
	/// Tags filter only when both the attribute and the options carry one. Exact tag matches sort
	/// first, which for an untagged request means untagged attributes, then higher Priority. With
	/// options Tag "a" and attributes (a,1), (b,5) and (none,9), the result is (a,1) then (none,9),
	/// and (b,5) is dropped.
	/// </summary>
	[RequiresUnreferencedCode("Uses reflection to access view type attributes")]
	protected virtual IEnumerable<IViewPresentation> GetViewPresentations([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]Type viewType, IViewPresenterOptions options)
		=> viewType
			.GetCustomAttributes(true).OfType<IViewPresentation>()
			.Where(it => string.IsNullOrEmpty(it.Tag) is false && string.IsNullOrEmpty(options?.Tag) is false ? it.Tag == options.Tag : true)
			.OrderByDescending(it => it.Tag == options?.Tag)
			.ThenByDescending(it => it.Priority)
			;

	#endregion

	#region Platform-specific implementation

	protected abstract Task<TResult> PostOnMainThread<TResult>(Func<Task<TResult>> action);

	/// <summary>
	/// The result says whether the view was shown; false makes OnViewModelRequest release the new
	/// view-model.
	/// </summary>
	protected abstract Task<bool> OnViewRequest(ViewRequest request, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]Type viewType, CancellationToken ct);

	protected abstract Task<bool> OnCloseViewRequest(IViewModel viewModel, Type viewType, CancellationToken ct);

	#endregion
}
