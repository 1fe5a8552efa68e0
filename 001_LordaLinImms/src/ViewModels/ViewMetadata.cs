/*
 * Holds per-instance bookkeeping for a view model: a unique id, its type, view and binder handles,
 * the last view state, and lifecycle flags for activation, attachment, release and disposal.
 * ViewStateChangedEventArgs carries the new state to ViewStateChanged listeners.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class ViewStateChangedEventArgs(ViewState viewState) : EventArgs
{
	public ViewState ViewState { get; } = viewState;
}

[SuppressMessage("Performance", "CA1852")]
public sealed class ViewModelMetadata
{
	private static int nextId;

	/// <summary>
	/// Interlocked.Increment gives each instance a distinct id across threads, starting at 1.
	/// </summary>
	public int Id { get; } = Interlocked.Increment(ref nextId);

	[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
	public Type? ViewModelType { get; set; }

	public IViewPresentation? Presentation { get; set; }
	public IViewModelBinder? Binder { get; set; }
	public IViewHandle? ViewHandle { get; set; }
	public ViewState ViewState { get; set; }
	public bool ViewDestroyed { get; set; }
	public Action<bool>? Reclaimer { get; set; }
	public bool MarkedForRelease { get; set; }
	public bool Disposed { get; set; }
	public bool Activated { get; set; }
	public bool Attached { get; set; }
	public ISet<IViewModel>? AttachedViewModels { get; set; }
	/// <summary>
	/// This relies on the enum order: every state up to and including Disappearing counts as
	/// active.
	/// </summary>
	public bool IsActiveState => ViewState <= ViewState.Disappearing;
}
