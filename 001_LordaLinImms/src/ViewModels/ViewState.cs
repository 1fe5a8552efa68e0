namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Lifecycle state of a view, reported to its view-model (IViewModel.OnViewState).
/// The values are in lifecycle order: SyncViewState walks them in order and comparisons such as
/// IsActiveState (up to Disappearing) rely on it. The platform lifecycle names (OnCreate ... OnDestroy,
/// Initial, Closed) and the presenter's names (Preparing, Visible, ...) are the same states, since
/// ViewModel.OnViewState handles only Created, Appearing, Appeared, Disappearing, Disappeared and Destroyed.
/// </summary>
public enum ViewState
{
	Undefined = 0,
	Initial = Undefined,

	Created = 1,
	OnCreate = Created,
	Preparing = Created,

	Appearing = 2,
	OnStart = Appearing,
	Prepared = Appearing,

	Appeared = 3,
	OnResume = Appeared,
	Visible = Appeared,
	Resuming = Appeared,

	Disappearing = 4,
	OnPause = Disappearing,

	Disappeared = 5,
	OnStop = Disappeared,
	JustDisappeared = Disappeared,

	Destroyed = 6,
	OnDestroy = Destroyed,
	Closed = Destroyed,
}
