/*
 * A form view model that lets the user pick device tasks and write a description, then hands the
 * edited model back to whoever opened it through an awaitable Result. The caller supplies the
 * model through SetParameter, which has to run before activation, Dispose or either command,
 * because they all read Model without a null check. A task click either shows the warning stored
 * for that task or toggles its selection. Continue sanitizes the model, adds a non-empty
 * description to the auto-complete history, marks the form as saving and closes the window.
 * Dispose then completes Result with the model if saving was marked, otherwise with null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

#pragma warning disable CS1591

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceTaskPreconditionsViewModel :
    FormViewModel<DeviceTaskPreconditionsViewModel.Parameter>,
    IViewModel<DeviceTaskPreconditionsViewModel.Parameter, DeviceTaskPreconditionsModel>,
    IViewModelWithResult<DeviceTaskPreconditionsModel>
{
    /// <summary>
    /// RunContinuationsAsynchronously makes code awaiting Result resume separately, instead of
    /// running inline inside the SetResult call made from Dispose.
    /// </summary>
    private readonly TaskCompletionSource<DeviceTaskPreconditionsModel?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly IAutoCompleteProvider autoCompleteProvider;
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// Only DoContinueAsync sets this flag. Closing the form any other way leaves it false, so
    /// Dispose completes Result with null.
    /// </summary>
    private bool isSaving;

    [Reactive]
    [field: AllowNull, DisallowNull]
    public partial DeviceTaskPreconditionsModel Model { get; set; }

    public Task<DeviceTaskPreconditionsModel?> Result => result.Task;

    /// <summary>
    /// The history is read under a key taken from the user session. DoContinueAsync saves under the
    /// same key, so suggestions come from earlier saved descriptions.
    /// </summary>
    public IEnumerable<string> PreviousCommentValues =>
        autoCompleteProvider.GetItems(this.hasUserSession.GetOutOfSequenceWorkPreviousCommentsUuid());

    public ReactiveCommand<long, Unit> TaskClickCommand { get; }

    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

    /// <summary>
    /// GetValueOrDefault gives 0 when no maximum length is configured for the description.
    /// </summary>
    public static int DescriptionMaxLength => DataConstraints.GetMaxLength<EntityUpdate>(it => it.Description).GetValueOrDefault();

    public DeviceTaskPreconditionsViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter,
        IAutoCompleteProvider autoCompleteProvider, IHasUserSession hasUserSession) : base(navigator, analyticsManager, messagePresenter)
    {
        this.autoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        TaskClickCommand = ReactiveCommand.Create<long>(DoTaskClick);
        ContinueCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(new Func<CancellationToken, Task>(DoContinueAsync)));
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        Model.Activate();
    }

    /// <summary>
    /// The property pattern is false when Model is null, so a form that never received a parameter
    /// counts as not dirty.
    /// </summary>
    protected override bool IsFormDirty() => Model is { IsModified: true };

    public override void Dispose()
    {
        Model.Dispose();
        // The guard is needed because SetResult throws on a task that has already completed, for
        // example when Dispose is called a second time.
        if (result.Task.IsCompleted is false)
        {
            result.SetResult(isSaving ? Model : null);
        }
        base.Dispose();
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        Model = parameter.Model;
    }

    private void DoTaskClick(long taskId)
    {
        AnalyticsManager.Add(GetType(), "DeviceTaskPreconditionsViewTaskClick").RunAndForget();

        // A task that has a warning cannot be toggled. The warning is shown instead, without a
        // confirm button and without waiting for it.
        if (Model.TaskWarnings.TryGetValue(taskId, out var warning))
        {
            MessagePresenter.Present(warning, hasConfirmButton: false).RunAndForget();
        }
        else
        {
            Model.ToggleTaskSelection(taskId);
        }
    }

    private async Task DoContinueAsync(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "DeviceTaskPreconditionsViewContinue");

        // Sanitize runs first, so both the emptiness check and the saved history see the sanitized
        // description.
        Model.Sanitize();
        if (string.IsNullOrWhiteSpace(Model.Description) is false)
        {
            autoCompleteProvider.AddItemsAndSave(hasUserSession.GetOutOfSequenceWorkPreviousCommentsUuid(), [Model.Description]);
        }
        // This is set before closing, so a Dispose that runs during or after the close resolves
        // Result with the model rather than null.
        isSaving = true;
        await DoCloseWindow(ct);
    }

    public class Parameter : ViewModelBackStackParameter
    {
        public required DeviceTaskPreconditionsModel Model { get; init; }
    }
}
