/*
 * Edits the preceding-task preconditions of a bulk action in a form. Selecting a template toggles
 * it, unless it has a warning, in which case the warning is shown instead. Each save variant
 * stamps a TaskResult on the model, then shares DoSaveAsync, which sanitizes the model and
 * completes Result. SetParameter must run before closing, because DoCloseWindow delegates to the
 * BulkActionViewModel it supplies.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class BulkActionTaskPreconditionsViewModel : FormViewModel<BulkActionTaskPreconditionsViewModel.Parameter>,
    ICloseIfDirtyViewModel
{
    /// <summary>
    /// Set in SetParameter; DoCloseWindow uses it to close the window.
    /// </summary>
    private BulkActionViewModel bulkActionViewModel;

    /// <summary>
    /// Completed once, with the sanitized model, by whichever save runs first; later TrySetResult
    /// calls do nothing.
    /// </summary>
    private readonly TaskCompletionSource<BulkActionTaskPreconditionsModel> result =
        new (TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<BulkActionTaskPreconditionsModel> Result { get => result.Task; }

    [Reactive]
    private BulkActionTaskPreconditionsModel model;

    [Reactive]
    private bool viewReloadToggle;

    public ReactiveCommand<long, Unit> TaskTemplateSelectCommand { get; }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    public ReactiveCommand<Unit, Unit> SaveOpenFormCommand { get; }

    public ReactiveCommand<Unit, Unit> SaveCloseCommand { get; }

    public BulkActionTaskPreconditionsViewModel(
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager,
        IMessagePresenter messagePresenter) : base(
            navigator,
            analyticsManager,
            messagePresenter)
    {
        TaskTemplateSelectCommand = ReactiveCommand.Create<long>(DoTaskSelect);
        // Each save command wraps its handler in FuncDecorator.SynchronizedTaskNoWait.
        SaveCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoSaveAsync));
        SaveOpenFormCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoSaveOpenFormAsync));
        SaveCloseCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoSaveCloseAsync));
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        bulkActionViewModel = parameter.BulkActionViewModel;

        Model = parameter.Model;
    }

    /// <summary>
    /// A missing model counts as not dirty.
    /// </summary>
    protected override bool IsFormDirty() => Model?.IsModified == true;

    protected override Task DoCloseWindow(CancellationToken ct = default)
    {
        return bulkActionViewModel.CloseWindow(ct);
    }

    private void DoTaskSelect(long taskTemplateId)
    {
        AnalyticsManager.Add(GetType(), "BulkActionTaskPreconditionsViewTaskTemplateSelect").RunAndForget(false);

        // Finds the template with the tapped id; this gives null if none matches.
        var model = Model.PrecedingTaskTemplateModels.Items.FirstOrDefault(it => it.Id == taskTemplateId);

        // You cannot change warning tasks
        if (model?.Warning is not null)
        {
            MessagePresenter.Present(model.Warning).RunAndForget(false);

            return;
        }

        // Reached both when the template has no warning and when no template matched the id.
        Model.ToggleTaskTemplateSelection(taskTemplateId);

        // Flipping the value raises a property change so the view redraws the selection state.
        ViewReloadToggle = !ViewReloadToggle;
    }

    private async Task DoSaveAsync(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "BulkActionTaskPreconditionsViewSave");

        // Sanitizes the model before it is handed to whoever awaits Result.
        Model.Sanitize();

        result.TrySetResult(Model);
    }

    private async Task DoSaveOpenFormAsync(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "BulkActionTaskPreconditionsViewSaveOpenForm");

        // SaveOpenForm logs two analytics events in order, this one and then the plain Save event
        // inside DoSaveAsync.
        Model.TaskResult = BulkActionTaskResult.SaveOpenForm;

        // DoSaveAsync is called directly, so TaskResult keeps whatever value was already on the
        // model.
        await DoSaveAsync(ct);
    }

    private async Task DoSaveCloseAsync(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "BulkActionTaskPreconditionsViewSaveClose");

        // Marks a plain save before the shared save path completes Result.
        Model.TaskResult = BulkActionTaskResult.Save;

        await DoSaveAsync(ct);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public required BulkActionTaskPreconditionsModel Model { get; init; }

        public required BulkActionViewModel BulkActionViewModel { get; init; }
    }
}
