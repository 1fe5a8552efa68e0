/*
 * Base for screens that list workflows for one entity, identified by the EntityId taken from the
 * navigation parameter. Subclasses fill workflowModels in InitializeModelsAsync and handle task,
 * optional task, state update and transition clicks, which the constructor wraps in commands.
 * Initialize and RefreshAsync both rebuild the models and then store Title in TitleCache under the
 * view model type and EntityId. SetParameter reads that cache under the same key, so a title
 * stored by an earlier load is applied when the parameter is set. The completed milestones switch
 * changes a flag and then refreshes the models.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseWorkflowViewModel : DeferredInitializationViewModelWithBackStack<BaseWorkflowViewModel.Parameter>
{
	public sealed class Parameter : ViewModelBackStackParameter
	{
		public long EntityId { get; init; }
	}

	protected readonly SourceList<WorkflowListModel> workflowModels = new();
	protected readonly IDataActionExecutor DataActionExecutor;
	protected readonly IHasUserSession HasUserSession;
	private readonly IAnalyticsManager analyticsManager;

	protected BaseWorkflowViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator, IHasUserSession hasUserSession, IAnalyticsManager analyticsManager)
		: base(navigator)
	{
		DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

		// The switch command is a plain reactive command, while the click and transition commands
		// are built with LockableReactiveCommand.
		CompletedMilestonesSwitchChangedCommand = ReactiveCommand.CreateFromTask<bool>(HandleCompletedMilestonesSwitchChanged);
		TaskClickedCommand = LockableReactiveCommand.CreateFromTask<(TaskModel element, Point location)>(TaskClicked);
		OptionalTaskClickedCommand = LockableReactiveCommand.CreateFromTask<(WorkflowListModel.OptionalTaskTemplateModel element, Point location)>(OptionalTaskClicked);
		StateUpdateClickedCommand = LockableReactiveCommand.CreateFromTask<(WorkflowListModel.StateUpdateModel element, Point location)>(StateUpdateClicked);
		CreateTransitionCommand = LockableReactiveCommand.CreateFromTask<WorkflowListModel.TransitionModel>(CreateTransition);
	}

	public IObservableList<WorkflowListModel> WorkflowModels => workflowModels;

	protected long EntityId { get; private set; }

	public bool IsShowingCompletedMilestones { get; private set; } = true;

	public static string LoadingText => AppResources.LoadingColonWorkflow;

	public ReactiveCommand<bool, Unit> CompletedMilestonesSwitchChangedCommand { get; }

	public ReactiveCommand<(TaskModel element, Point location), Unit> TaskClickedCommand { get; }

	public ReactiveCommand<(WorkflowListModel.OptionalTaskTemplateModel element, Point location), Unit> OptionalTaskClickedCommand { get; }

	public ReactiveCommand<(WorkflowListModel.StateUpdateModel element, Point location), Unit> StateUpdateClickedCommand { get; }

	public ReactiveCommand<WorkflowListModel.TransitionModel, Unit> CreateTransitionCommand { get; }


	public override Task Initialize(CancellationToken ct = default)
	{
		// Initialize gets its DataContext from DataActionExecutor, whereas RefreshAsync uses the
		// one its caller passes in.
		return DataActionExecutor.Run(async (dc, ct) =>
		{
			await InitializeModelsAsync(dc, ct);

			// Title is stored only after the models load, so it holds whatever
			// InitializeModelsAsync set, including null.
			TitleCache.Store(GetType(), EntityId, Title);
		}, ct);
	}

	public override async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
	{
		await InitializeModelsAsync(dc, ct);

		TitleCache.Store(GetType(), EntityId, Title);
	}

	public static string CompletedMilestonesText => AppResources.CompletedMilestones;

	[Reactive]
	private string? title;

	[Reactive]
	private bool hasNoWorkflows;

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		// EntityId must be set before the cache lookup below, because the cache key uses it.
		EntityId = parameter.EntityId;

		TitleCache.Apply(GetType(), EntityId, cachedTitle => Title = cachedTitle);
	}

	async Task HandleCompletedMilestonesSwitchChanged(bool isOn)
	{
		await analyticsManager.Add(GetType(), "BaseWorkflowViewCompletedMilestonesSwitchChanged");

		// The flag is set before the refresh so that InitializeModelsAsync sees the new switch
		// state when it rebuilds the list.
		IsShowingCompletedMilestones = isOn;

		// RefreshAsync is passed as a method group, and DataActionExecutor supplies its context;
		// no cancellation token is passed here.
		await DataActionExecutor.Run(RefreshAsync);
	}

	/// <summary>
	/// Implementations load the workflows for EntityId, respecting IsShowingCompletedMilestones,
	/// and may set Title and HasNoWorkflows.
	/// </summary>
	protected abstract Task InitializeModelsAsync(DataContext dc, CancellationToken ct);

	protected abstract Task TaskClicked((TaskModel element, Point location) @params, CancellationToken ct);

	protected abstract Task OptionalTaskClicked((WorkflowListModel.OptionalTaskTemplateModel element, Point location) @params, CancellationToken ct);

	protected abstract Task StateUpdateClicked((WorkflowListModel.StateUpdateModel element, Point location) @params, CancellationToken ct);

	protected abstract Task CreateTransition(WorkflowListModel.TransitionModel model, CancellationToken ct);
}
