/*
 * Lets the user pick a new status for the task behind an EntityBaseFormModel and reports that pick
 * through Result. Each status command logs an analytics event tagged with the model's Id, records
 * its TaskStatus in resultTaskStatus and closes the window. Result is completed only in Dispose,
 * with the last recorded status, or with null when the window was closed without choosing one.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed partial class FormSaveViewModel : ViewModelWithBackStack<FormSaveViewModel.Parameter, TaskStatus?>
{
	private readonly IAnalyticsManager analyticsManager;

	/// <summary>
	/// Completed from Dispose rather than when a command runs, so the caller receives the status
	/// only once this view model is torn down.
	/// </summary>
	private readonly TaskCompletionSource<TaskStatus?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public override Task<TaskStatus?> Result => result.Task;

	/// <summary>
	/// Null until a status command runs; a later command overwrites an earlier one.
	/// </summary>
	private TaskStatus? resultTaskStatus;

    [Reactive]
    public partial EntityBaseFormModel Model { get; set; }

    public ReactiveCommand<Unit, Unit> UnableToPerformCommand { get; }
    public ReactiveCommand<Unit, Unit> PauseCommand { get; }
    public ReactiveCommand<Unit, Unit> ResumeCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CompleteCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

	public FormSaveViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager)
		: base(navigator)
    {
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        UnableToPerformCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(UnableToPerformAsync));
        PauseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(PauseAsync));
        ResumeCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(ResumeAsync));
        ResetCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(ResetAsync));
        SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(SaveAsync));
        CompleteCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(CompleteAsync));
        CloseWindowCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowAsync));
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        // The null-forgiving operator assumes every caller sets Parameter.Model.
        Model = parameter.Model!;
    }

    public override void Dispose()
    {
        // TrySetResult makes a second Dispose harmless, since the task is already completed by the
        // first.
        result.TrySetResult(resultTaskStatus);
        base.Dispose();
    }

    private async Task UnableToPerformAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "FormSaveViewUnableToPerform", "UnableToPerformAsync", AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
        await DoSaveAsync(TaskStatus.UnableToPerform, ct);
    }

    private async Task PauseAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "FormSaveViewPause", "PauseAsync", AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
        await DoSaveAsync(TaskStatus.Paused, ct);
    }

    private async Task ResumeAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "FormSaveViewResume", "ResumeAsync", AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
        // Resume and Save both map to InProgress, so the caller cannot tell them apart from Result
        // alone.
        await DoSaveAsync(TaskStatus.InProgress, ct);
    }

    private async Task ResetAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "FormSaveViewReset", "ResetAsync", AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
        await DoSaveAsync(TaskStatus.Open, ct);
    }

    private async Task SaveAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "FormSaveViewSave", "SaveAsync", AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
        await DoSaveAsync(TaskStatus.InProgress, ct);
    }

    private async Task CompleteAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "FormSaveViewComplete", "CompleteAsync", AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
        await DoSaveAsync(TaskStatus.Completed, ct);
    }

    private async Task DoSaveAsync(TaskStatus taskStatus, CancellationToken ct)
    {
        // Stored before closing, so the chosen status is recorded even if closing throws or is
        // cancelled.
        resultTaskStatus = taskStatus;
		await DoCloseWindowAsync(ct);
	}

    private async Task DoCloseWindowAsync(CancellationToken ct = default)
    {
        // Phones, and any window with nothing to go back to, are closed outright through the
        // navigator; otherwise the view steps back through its back stack with GoBackCommand.
        if (AppDeviceIdiom.IsPhone || AppDeviceIdiom.IsAndroidPhone || !CanGoBack)
        {
            await Navigator.Close(this, ct: ct);
            return;
        }

        GoBackCommand.InvokeCommand();
    }

    /// <summary>
    /// Navigation parameter carrying the form model whose task status the user picks.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
		public EntityBaseFormModel Model { get; init; }
    }
}
