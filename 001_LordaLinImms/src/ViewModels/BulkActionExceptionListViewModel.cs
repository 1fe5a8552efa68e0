/*
 * Shows the bulk-action exceptions and lets the user pick which overridable entities to include.
 * SetParameter loads the exception models and counts. On activation, every overridable entity is
 * preselected. Each selection change recomputes the "all selected" flag and the title with its
 * count, then flips a toggle so the view redraws. Continue completes Result with the selected ids,
 * and Dispose completes it with null if nothing else has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class BulkActionExceptionListViewModel : ViewModelWithBackStack<BulkActionExceptionListViewModel.Parameter>
{
    private readonly IAnalyticsManager analyticsManager;

    private int entityCount;
    private string actionTitle;

    /// <summary>
    /// Holds the entity ids of the chosen exceptions, shared by the toggle methods, the count in
    /// UpdateEntities and the result passed on by DoContinue.
    /// </summary>
    private readonly HashSet<long> selectedIds = [];

    /// <summary>
    /// Continuations run asynchronously, so code awaiting Result does not run inside TrySetResult
    /// or SetResult on this view model's call stack.
    /// </summary>
    private readonly TaskCompletionSource<ISet<long>> result =
        new (TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Awaited by the caller: it receives the selected id set on Continue, or null when the view
    /// model is disposed first.
    /// </summary>
    public Task<ISet<long>> Result { get => result.Task; }

    [Reactive]
    private string title;

    [Reactive]
    private bool isContinueVisible;

    [Reactive]
    private bool isSelectAllVisible;

    [Reactive]
    private bool areAllSelected;

    [Reactive]
    private string selectAllTitle;

    /// <summary>
    /// Only the change in value matters: each flip raises a property change that tells the view to
    /// re-query IsSelected.
    /// </summary>
    [Reactive]
    private bool viewReloadToggle;

    /// <summary>
    /// Starts as true, so ContinueCommand can run from the start.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new (true);

    public ReactiveCommand<Unit, Unit> ToggleSelectAllCommand { get; }

    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

    private readonly SourceList<BaseBulkActionModel.ExceptionModel> models = new ();

    public IObservableList<BaseBulkActionModel.ExceptionModel> Models { get => models; }

    public BulkActionExceptionListViewModel(
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager) : base(navigator)
    {
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        // The command's can-execute state comes from canExecuteCommands.
        ContinueCommand = LockableReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoContinue), canExecuteCommands);
        ToggleSelectAllCommand = ReactiveCommand.Create(DoToggleSelectAll);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        entityCount = parameter.EntityCount;
        actionTitle = parameter.ActionTitle;

        SelectAllTitle = parameter.SelectAllTitle;

        // Replaces any earlier list contents with the parameter's models.
        models.Set(parameter.ExceptionModels);
    }

    public override void Dispose()
    {
        if (!result.Task.IsCompleted)
        {
            // Set the result to null if the window was closed by a system action.
            result.SetResult(null);
        }

        base.Dispose();
    }

    protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // When models change, ensure the if any are valid then show "Select all"
        Models.Connect()
            .Subscribe(_ =>
            {
                // Select all is offered only if at least one model can be overridden.
                IsSelectAllVisible = models.Items.Any(static it => it.IsOverridable);
            })
            .DisposeWith(disposables);

        // Preselect
        selectedIds.UnionWith(Models.Items.Where(static it => it.IsOverridable).Select(static it => it.EntityId));

        // Refreshes the derived state after preselection, so the title and Continue visibility
        // match the preselected set.
        UpdateAllSelected();
        UpdateEntities();
    }

    public bool IsSelected(long id) => selectedIds.Contains(id);

    public void ToggleSelection(long id)
    {
        // HashSet.Add returns false when the id is already present, so this toggles: ids that are
        // absent are added and ids that are present are removed.
        if (!selectedIds.Add(id))
        {
            selectedIds.Remove(id);
        }

        UpdateAllSelected();
        UpdateEntities();

        ViewReloadToggle = !ViewReloadToggle;
    }

    private void DoToggleSelectAll()
    {
        var overridableIds = Models.Items
            .Where(static it => it.IsOverridable)
            .Select(static it => it.EntityId)
            .ToHashSet();

        // If any overridable id is still unselected, all of them are selected; only when all are
        // selected does a press clear everything. For example, with ids {1,2,3} and {1} selected,
        // the set becomes {1,2,3}, and the next press empties it.
        if (overridableIds.Except(selectedIds).Any())
        {
            selectedIds.UnionWith(overridableIds);
        }
        else
        {
            selectedIds.Clear();
        }

        UpdateAllSelected();
        UpdateEntities();

        ViewReloadToggle = !ViewReloadToggle;
    }

    private void UpdateAllSelected()
    {
        // True when no overridable id is missing from the selection, which includes the case of no
        // overridable models at all.
        AreAllSelected = !Models.Items
            .Where(static it => it.IsOverridable)
            .Select(static it => it.EntityId)
            .Except(selectedIds)
            .Any();
    }

    private void UpdateEntities()
    {
        // Counts the entities that will proceed: all of them, minus the overridable exceptions,
        // plus the ones picked back in. For example, 10 entities with 4 overridable exceptions and
        // 3 selected gives 10 - 4 + 3 = 9.
        var overrideCount = entityCount
            - Models.Items.Where(static it => it.IsOverridable).Count()
            + selectedIds.Count;

        IsContinueVisible = overrideCount > 0;

        // The formatted count is followed by a space and the action title.
        Title = string.Format(AppResources.ProceedWithXAvailable, overrideCount) + " " + actionTitle;
    }

    private Task DoContinue(CancellationToken ct = default)
    {
        analyticsManager.Add(GetType(), "BulkActionExceptionListViewContinue").RunAndForget(false);

        // Passes on the live selectedIds instance. TrySetResult does nothing if Result has already
        // completed.
        result.TrySetResult(selectedIds);

        return Task.CompletedTask;
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public required int EntityCount { get; init; }

        public required string ActionTitle { get; init; }

        public required string SelectAllTitle { get; init; }

        public required IList<BaseBulkActionModel.ExceptionModel> ExceptionModels { get; init; }
    }
}
