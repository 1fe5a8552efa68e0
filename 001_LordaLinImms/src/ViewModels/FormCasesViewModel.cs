/*
 * Shows the cases linked to a form and lets the user start a new case, mark the form for a field
 * case, open a related case, or close the view. All four commands are built from the same
 * canExecuteCommands subject, so they share one enabling signal. SetParameter must run before any
 * command, because the commands read Model and the presenter tag it stores. While the view is
 * active it is subscribed to the event bus. When a local case update arrives, it reloads the
 * related cases and reassigns Model so bindings refresh.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class FormCasesViewModel : ViewModelWithBackStack<FormCasesViewModel.Parameter, System.Threading.Tasks.TaskStatus?>
{
	private readonly IDataActionExecutor dataActionExecutor;
	private readonly IAnalyticsManager analyticsManager;
	private readonly IEventBus eventBus;
	/// <summary>
	/// Shared enabling signal handed to every command at construction; it starts as true, so the
	/// commands begin enabled.
	/// </summary>
	private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

	/// <summary>
	/// Taken from the parameter. When it is non-null it becomes the presenter options for the case
	/// editor. It is forwarded as the editor's own tag only when it equals the TaskFormViewModel
	/// name; any other value is passed on as null.
	/// </summary>
	private string? viewPresenterTag;

	[Reactive]
	private EntityBaseFormModel? model;

	public FormCasesViewModel(
		IViewModelNavigator navigator,
		IDataActionExecutor dataActionExecutor,
		IAnalyticsManager analyticsManager,
		IEventBus eventBus) : base(navigator)
	{
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
		this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

		this.CreateCaseCommand = LockableReactiveCommand.CreateFromLockableTask(this.CreateCaseAsync, this.canExecuteCommands);
		this.CreateFieldCaseCommand = LockableReactiveCommand.CreateFromLockableTask(this.CreateFieldCaseAsync, this.canExecuteCommands);
		this.ShowRelatedCaseCommand = LockableReactiveCommand.CreateFromLockableTask<TaskCaseListModel>(this.ShowRelatedCaseAsync, this.canExecuteCommands);
		this.CloseWindowCommand = LockableReactiveCommand.CreateFromLockableTask(this.DoCloseWindowAsync, this.canExecuteCommands);
	}

	public ReactiveCommand<Unit, Unit> CreateCaseCommand { get; }
	public ReactiveCommand<Unit, Unit> CreateFieldCaseCommand { get; }
	public ReactiveCommand<TaskCaseListModel, Unit> ShowRelatedCaseCommand { get; }
	public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

	protected override void OnActivated(CompositeDisposable disposables)
	{
		base.OnActivated(disposables);

		// The subscription is disposed with the activation disposables, so [Subscribe] handlers
		// such as OnUpdatesCreatedEvent only receive events while the view is active.
		this.eventBus
			.Subscribe(this)
			.DisposeWith(disposables);
	}

	/// <summary>
	/// Commands dereference Model without a null check, so this must be called before any command
	/// can run.
	/// </summary>
	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);
		this.Model = parameter.Model;
		this.viewPresenterTag = parameter.ViewPresenterTag;
	}

	private async Task CreateCaseAsync(CancellationToken ct = default)
	{
		await this.analyticsManager.Add(this.GetType(), "FormCasesViewCreateCase", nameof(CreateCaseAsync), AnalyticsEventProperties.WithId(this.Model?.Id));

		// This view is closed first, and only then is the case editor opened inside a data action.
		await this.DoCloseWindowAsync(ct);

		await this.dataActionExecutor.Run(async (dc, ct) =>
			{
				var device = await this.Model.BaseEntity.GetDeviceAsync(dc, ct);
				var task = await this.Model.BaseEntity.GetTaskAsync(dc, ct);

				string? name = null;

				// A name is prefilled only for a PM task form whose result is Fail. A passing PM
				// form, or any other entity type, leaves name null.
				if (this.Model.BaseEntity is PmTaskBaseFormEntity pmTask &&
					await pmTask.GetFormResultAsync(dc, ct) == FormResult.Fail)
				{
					name = await this.Model.BaseEntity.GetFormNameAsync(dc, ct);
				}

				// CaseDeviceIds holds the single device id when a device is found and is empty
				// otherwise. The pattern match skips the rest when Navigate returns no window.
				if (await this.Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(
						new()
						{
							CaseDeviceIds = new HashSet<long>(device is not null ? [device.Id] : []),
							RelatedTaskId = task?.Id,
							Name = name,
							ShouldNavigateToObject = false,
							ViewPresenterTag = this.viewPresenterTag switch
							{
								nameof(TaskFormViewModel) => nameof(TaskFormViewModel),
								_ => null
							},
						},
						this.viewPresenterTag is null ? null : new ViewPresenterOptions { Tag = this.viewPresenterTag },
						ct
					) is { } window)
				{
					// A non-null result from the editor means a case was created, so the local
					// open-case count is bumped by one instead of being reloaded.
					var ids = await window.Result;

					if (ids is not null)
						this.Model.RelatedOpenCasesCount++;
				}
			},
			ct);
	}

	private async Task CreateFieldCaseAsync(CancellationToken ct = default)
	{
		await this.analyticsManager.Add(this.GetType(), "FormCasesViewCreateFieldCase", nameof(CreateFieldCaseAsync), AnalyticsEventProperties.WithId(Model.Id));

		// Only the flag on the model is set; nothing is saved here before the view closes.
		Model.IsCreateFieldCaseEnabled = true;

		await this.DoCloseWindowAsync(ct);
	}

	private async Task ShowRelatedCaseAsync(TaskCaseListModel model, CancellationToken ct = default)
	{
		await this.analyticsManager.Add(this.GetType(), "FormCasesViewShowRelatedCase", nameof(ShowRelatedCaseAsync), AnalyticsEventProperties.WithId(Model.Id));

		// On Android phones the current back stack is passed on, so going back returns here; other
		// devices get an empty stack. DuplicateViewModelPolicy.Allow, together with a per-case
		// accessibility identifier, lets several case views open at once.
		await this.Navigator.Navigate<FormCaseActionsViewModel, FormCaseActionsViewModel.Parameter>(
			new()
			{
				CaseId = model.Id,
				BackStack = AppDeviceIdiom.IsAndroidPhone
					? ToBackStack()
					: ImmutableStack<ViewModelBackStackEntry>.Empty
			},
			ViewPresenterOptionsProvider.GetOptions(nameof(TaskFormViewModel), model.Id.GetCaseAccessibilityIdentifier(), DuplicateViewModelPolicy.Allow),
			ct
		);
	}

	private Task DoCloseWindowAsync(CancellationToken ct = default)
	{
		// On phones, or when there is nothing to go back to, the view closes through the navigator
		// with a null result. Otherwise the back command is used.
		if (AppDeviceIdiom.IsPhone || !CanGoBack)
			return Navigator.Close(this, null, ct);

		GoBackCommand.InvokeCommand();

		return Task.CompletedTask;
	}

	[Subscribe]
	private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
	{
		// Only locally made case updates trigger a refresh; other update kinds or objects are
		// ignored.
		if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Case, actionKind: UpdateActionKind.Local))
		{
			// Fire-and-forget, so the event handler returns before the reload finishes.
			this.dataActionExecutor.Run(async (dc, ct) =>
				{
					await Model.UpdateRelatedCasesAsync(dc, ct);

					// Assigning the same reference again would not raise a change. Going through
					// null forces two notifications, so bindings re-read the updated model.
					var model = this.Model;
					this.Model = null;
					this.Model = model;
				})
				.RunAndForget();
		}
	}

	public sealed class Parameter : ViewModelBackStackParameter
	{
		public EntityBaseFormModel Model { get; set; }
		public string? ViewPresenterTag { get; set; }
	}

	public override Task<System.Threading.Tasks.TaskStatus?> Result { get; } = null!;
}
