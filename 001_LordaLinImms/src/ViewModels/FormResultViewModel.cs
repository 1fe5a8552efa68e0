/*
 * Collects a FormResultModel from the user and hands its Result back through the Result task.
 * Saving validates the model and logs whether it had errors. Only a valid model completes Result
 * with Model.Result and closes the window without the dirty prompt. Closing goes through the base
 * dirty check, and disposal completes Result with FormResult.NotSet if nothing was saved.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Threading;

namespace LordaLin.Imms.ViewModels;

public sealed partial class FormResultViewModel : FormViewModel<ViewModelBackStackParameter>, IViewModelWithResult<FormResult>
{
	/// <summary>
	/// RunContinuationsAsynchronously queues code awaiting Result instead of running it inline
	/// inside SetResult, so the save path goes on to close the window first.
	/// </summary>
	private readonly TaskCompletionSource<FormResult> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public Task<FormResult> Result => result.Task;

    [Reactive]
    public partial FormResultModel Model { get; set; }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public FormResultViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter)
        : base(navigator, analyticsManager, messagePresenter)
    {
		SaveCommand = ReactiveCommand.CreateFromTask(DoSaveAsync);
        CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseAsync));
	}

    public override Task Initialize(CancellationToken ct = default)
    {
        // Model is created here, so Initialize must run before IsFormDirty or either command reads
        // it.
        Model = new FormResultModel();
        return Task.CompletedTask;
    }

    public override void Dispose()
    {
        Model?.Dispose();
        // Closing or disposing without a valid save still completes Result, with NotSet, so
        // anything awaiting it is not left waiting.
        if (!result.Task.IsCompleted)
            result.TrySetResult(FormResult.NotSet);
        base.Dispose();
    }

    protected override bool IsFormDirty() => Model.IsModified;

    private async Task DoSaveAsync(CancellationToken ct = default)
    {
        var modelHasErrors = Model.ValidateModel().Any();
        var eventProperties = new Dictionary<string, string>
        {
            { "FormResultModelHadErrors", modelHasErrors ? AppResources.YesInternal : AppResources.NoInternal }
        };
        await AnalyticsManager.Add(GetType(), "SaveFormResultView", "DoSaveAsync", eventProperties);
		// Invalid input leaves the form open and Result pending; the analytics event above is
		// logged either way.
		if (modelHasErrors)
			return;

        // overrideCheck is true, so a model that passed validation closes without the confirmation
        // prompt even though its edits make it dirty.
        await CloseIfNotDirty(() => result.SetResult(Model.Result), true, ct);
    }

    private async Task DoCloseAsync(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "CloseFormResultView", "DoCloseAsync");
        await CloseIfNotDirty(null, false, ct);
    }
}
