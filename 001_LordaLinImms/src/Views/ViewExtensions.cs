/*
 * Reflection helpers find a view's view-model type from its IView<> interface, and other helpers
 * bring a view-model's recorded lifecycle state in line with its view or flag a detached
 * view-model for release.
 */
using System.Diagnostics.CodeAnalysis;

using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.ViewModels;

using Splat;

namespace LordaLin.Imms.Views;

public static class ViewExtensions
{
	public static Type GetViewModelType([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.Interfaces)] this Type viewType)
	{
		if (viewType == null)
			throw new ArgumentNullException(nameof(viewType));

		// Takes the type argument of the first IView<> the type implements, and returns null when
		// it implements none.
		return viewType.GetInterfaces()
			.Where(it => it.IsGenericType && it.GetGenericTypeDefinition() == typeof(IView<>))
			.Select(it => it.GenericTypeArguments[0])
			.FirstOrDefault();
	}

	[RequiresUnreferencedCode("Uses reflection to access view interface metadata")]
	public static Type GetViewModelType(this IView view)
	{
		if (view == null)
			throw new ArgumentNullException(nameof(view));

		return view.GetType().GetViewModelType();
	}

	#region State synchronization

	public static void SyncViewState(this IView view, IViewModel viewModel)
	{
		if (view == null) throw new ArgumentNullException(nameof(view));
		if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));

		var viewState = view.ViewState;
		var viewModelState = viewModel.Metadata.ViewState;
		if (viewState == viewModelState)
			return;

		// Enum.GetValues returns the members sorted by their underlying value, so the comparisons
		// below walk the states in numeric order.
		var states = ((ViewState[])Enum.GetValues(typeof(ViewState))).ToArray();

		// When the view is behind, the view-model first steps through every state after its own up
		// to the last one, then the walk restarts after Undefined and stops at the view's state.
		// Otherwise only the states after the view-model's, up to the view's, are replayed, each
		// tagged ViewStateSync.
		if (viewState < viewModelState)
		{
			foreach (var state in states.SkipWhile(it => it <= viewModelState))
				viewModel.OnViewState(state, ViewStateFlags.ViewStateSync);
			viewModelState = ViewState.Undefined;
		}

		foreach (var state in states.SkipWhile(it => it <= viewModelState).TakeWhile(it => it <= viewState))
			viewModel.OnViewState(state, ViewStateFlags.ViewStateSync);
	}

	#endregion

	#region Release management

	public static void MarkViewModelForRelease(this IView view)
	{
		// mark the view-model for release...
		if (view?.ViewModel?.Metadata is { Attached: false } vm)
			vm.MarkedForRelease = true;
	}

	#endregion
}
