/*
 * Shows the actions available on one case. SetParameter stores the case id. Initialize then uses
 * the data action executor to load that case's pending work for the current user, and sets
 * HasNoActions when neither an update nor any transition is offered. The update and transition
 * commands close this view first and then navigate to CaseUpdateViewModel, passing a transition id
 * only for a transition. All three commands are created with the same canExecuteCommands subject,
 * which starts as true.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class FormCaseActionsViewModel : ViewModelWithBackStack<FormCaseActionsViewModel.Parameter, TaskStatus?> {
	private readonly IDataActionExecutor dataActionExecutor;
	private readonly IAnalyticsManager analyticsManager;
	private readonly IFileManager fileManager;
	private readonly IHasUserSession hasUserSession;

	private long caseId;

	[Reactive]
	private EntityPendingWorkModel model;

	[Reactive]
	private bool hasNoActions;

	public ReactiveCommand<Unit, Unit> UpdateCaseCommand { get; }

	public ReactiveCommand<WorkflowListModel.TransitionModel, Unit> TransitionCaseCommand { get; }

	public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

	public string HasNoActionsText => AppResources.CaseHasNoActions;

	public override Task<TaskStatus?> Result { get; } = null!;

	private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

	public FormCaseActionsViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IAnalyticsManager analyticsManager, IFileManager fileManager, IHasUserSession hasUserSession) : base(navigator) {
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
		this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		UpdateCaseCommand = LockableReactiveCommand.CreateFromLockableTask(UpdateCaseAsync, canExecuteCommands);
		TransitionCaseCommand = LockableReactiveCommand.CreateFromLockableTask<WorkflowListModel.TransitionModel>(TransitionCaseAsync, canExecuteCommands);
		CloseWindowCommand = LockableReactiveCommand.CreateFromLockableTask(DoCloseWindowAsync, canExecuteCommands);
	}

	/// <summary>
	/// The executor supplies the DataContext that InitializeModelAsync uses to run the data action.
	/// </summary>
	public override Task Initialize(CancellationToken ct = default) => dataActionExecutor.Run(InitializeModelAsync, ct);

	public override void SetParameter(Parameter parameter) {
		base.SetParameter(parameter);
		caseId = parameter.CaseId;
	}

	private async Task InitializeModelAsync(DataContext dc, CancellationToken ct) {
		Model = await new GetCasePendingWorkDataAction(fileManager) {
			CaseId = caseId,
			UserId = hasUserSession.UserSession.UserId
		}.Execute(dc, ct);
		// For example, CanCreateUpdate false with no transitions gives true. Either an update or
		// at least one transition gives false.
		HasNoActions = !Model.CanCreateUpdate && !Model.Transitions.Any();
	}

	private async Task UpdateCaseAsync(CancellationToken ct = default) {
		await analyticsManager.Add(GetType(), "FormCaseActionsViewUpdateCase");
		// This view is closed before the update view is opened.
		await DoCloseWindowAsync(ct);
		await DoUpdateOrTransitCaseAsync(null, ct);
	}

	private async Task TransitionCaseAsync(WorkflowListModel.TransitionModel model, CancellationToken ct = default) {
		await analyticsManager.Add(GetType(), "FormCaseActionsViewTransitionCase");
		await DoCloseWindowAsync(ct);
		await DoUpdateOrTransitCaseAsync(model.Id, ct);
	}

	/// <summary>
	/// A null transitionId opens a plain update. The back stack is passed on only for Android
	/// phones and is empty elsewhere. The options key "TaskFormViewModel" uses
	/// DuplicateViewModelPolicy.ReturnNull.
	/// </summary>
	private Task DoUpdateOrTransitCaseAsync(long? transitionId, CancellationToken ct) => Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new BaseUpdateViewModel.Parameter {
		EntityId = caseId,
		TransitionId = transitionId,
		BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
	}, ViewPresenterOptionsProvider.GetOptions("TaskFormViewModel", null, DuplicateViewModelPolicy.ReturnNull), ct);

	/// <summary>
	/// Phones, or a view with nothing to go back to, close outright. Otherwise the view steps back
	/// through the back stack.
	/// </summary>
	private Task DoCloseWindowAsync(CancellationToken ct = default) {
		if (AppDeviceIdiom.IsPhone || !CanGoBack) {
			return Navigator.Close(this, ct: ct);
		} else {
			GoBackCommand.InvokeCommand();
			return Task.CompletedTask;
		}
	}

	public sealed class Parameter : ViewModelBackStackParameter {
		public long CaseId { get; set; }
	}
}
