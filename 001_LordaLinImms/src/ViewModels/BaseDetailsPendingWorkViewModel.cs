/*
 * Base for a pending-work detail view of one entity. Subclasses load the model and implement the
 * four actions, and this class builds the commands that run them. All four commands share one
 * can-execute stream, the canExecuteCommands subject. It starts true, so the commands stay enabled
 * until a caller hands in another subject through SetCanExecuteCommands. RefreshAsync reloads
 * through the subclass's InitializeModelAsync with the caller's DataContext, and ShowPmTaskAsync
 * gives subclasses one shared way to open a task's details with the current back stack.
 */
using System.Collections.Immutable;
using System.Drawing;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseDetailsPendingWorkViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
{
	protected readonly IViewModelNavigator Navigator;
	protected readonly IHasUserSession HasUserSession;
	protected readonly IAnalyticsManager AnalyticsManager;

	public long EntityId { get; set; }
	/// <summary>
	/// Passed unchanged as the back stack of the task details opened by ShowPmTaskAsync; a null
	/// value is passed as is.
	/// </summary>
	public IImmutableStack<ViewModelBackStackEntry>? BackStack { get; set; }

	public static string LoadingText => AppResources.LoadingColonPendingWork;

	[Reactive]
	private bool dataLoadTimedOut;

	[Reactive]
	private EntityPendingWorkModel model;

	public ReactiveCommand<Unit, Unit> ShowWorkflowCommand { get; }
	public ReactiveCommand<Point, Unit> ShowOptionalTasksCommand { get; }
	public ReactiveCommand<long?, Unit> ShowCreateUpdateFormCommand { get; }
	public ReactiveCommand<(long EntityId, Point ButtonLocation), Unit> ShowTaskCommand { get; }

	/// <summary>
	/// Commands take this subject when they are built in the constructor; SetCanExecuteCommands
	/// forwards the values of a later subject into it.
	/// </summary>
	private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
	/// <summary>
	/// Holds the current forwarding subscription. Assigning a new one disposes the previous one, so
	/// only the subject from the latest SetCanExecuteCommands call drives the commands.
	/// </summary>
	private readonly SerialDisposable canExecuteForwarding = new();

	protected BaseDetailsPendingWorkViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession, IAnalyticsManager analyticsManager)
	{
		Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		AnalyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

		ShowWorkflowCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowWorkflowAsync, canExecuteCommands);
		ShowOptionalTasksCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(DoShowOptionalTasksAsync, canExecuteCommands);
		ShowCreateUpdateFormCommand = LockableReactiveCommand.CreateFromLockableTask<long?>(HandleCreateUpdateClickedAsync, canExecuteCommands);
		ShowTaskCommand = LockableReactiveCommand.CreateFromLockableTask<(long EntityId, Point ButtonLocation)>(DoShowTaskClickedAsync, canExecuteCommands);
	}

	public Task RefreshAsync(DataContext dc, CancellationToken ct = default)
	{
		return InitializeModelAsync(dc, ct);
	}

	/// <summary>
	/// Forwards the given subject's values to the commands built in the constructor.
	/// </summary>
	public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
	{
		// The commands keep observing canExecuteCommands, not the given subject, so its values
		// must be relayed. A BehaviorSubject replays its current value on subscribe, so the
		// commands take that value at once.
		canExecuteForwarding.Disposable = canExecute.Subscribe(canExecuteCommands.OnNext);
	}

	protected abstract Task InitializeModelAsync(DataContext dc, CancellationToken ct);

	protected abstract Task DoShowWorkflowAsync(CancellationToken ct);
	protected abstract Task DoShowOptionalTasksAsync(Point buttonLocation, CancellationToken ct);
	protected abstract Task HandleCreateUpdateClickedAsync(long? transitionId = null, CancellationToken ct = default);
	protected abstract Task DoShowTaskClickedAsync((long EntityId, Point ButtonLocation) @params, CancellationToken ct);

	protected async Task ShowPmTaskAsync(long taskId, CancellationToken ct)
	{
		// The task id becomes the EntityId of the task details parameter, and the view is opened
		// with the ReturnNull duplicate policy.
		await Navigator.Navigate<PmTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
			new BaseTaskDetailsListViewModel.Parameter { EntityId = taskId, BackStack = BackStack },
			ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.ReturnNull),
			ct);
	}
}
