/*
 * Lets the user choose which entities a bulk action applies to. SetParameter starts with every
 * entity selected. The toggle methods change the id set and recompute whether all are selected.
 * Continue completes Result with the set, and Close or Dispose completes it with null. On Windows,
 * Continue and Close also close the window through the navigator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class BulkActionFormSelectionViewModel : ViewModelWithBackStack<BulkActionFormSelectionViewModel.Parameter>
{
    private readonly IAnalyticsManager analyticsManager;

    /// <summary>
    /// Replaced with a new set of all model ids each time SetParameter runs.
    /// </summary>
    private ISet<long> selectedIds = new HashSet<long>();

    private readonly TaskCompletionSource<ISet<long>> result =
        new (TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<ISet<long>> Result { get => result.Task; }

    [Reactive]
    private string title;

    [Reactive]
    private string infoText;

    /// <summary>
    /// Starts as true to match the full preselection that SetParameter makes.
    /// </summary>
    [Reactive]
    private bool areAllSelected = true;

    [Reactive]
    private bool viewReloadToggle;

    private readonly SourceList<BaseBulkActionModel.EntityModel> models = new ();

    public IObservableList<BaseBulkActionModel.EntityModel> Models { get => models; }

    public ReactiveCommand<Unit, Unit> ToggleSelectAllCommand { get; }

    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public BulkActionFormSelectionViewModel(
        IAnalyticsManager analyticsManager,
        IViewModelNavigator navigator) : base(navigator)
    {
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        ToggleSelectAllCommand = ReactiveCommand.Create(DoToggleSelectAll);
        ContinueCommand = ReactiveCommand.Create(DoContinue);
        CloseCommand = ReactiveCommand.Create(DoClose);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        Title = parameter.Title;
        InfoText = parameter.InfoText;

        models.Set(parameter.EntityModels);

        // Every entity starts selected, so the default is to apply the action to all of them.
        selectedIds = Models.Items.Select(static it => it.Id).ToHashSet();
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

    public bool IsSelected(long id) => selectedIds.Contains(id);

    public void ToggleSelection(long id)
    {
        // Add returns false for an id that is already selected, and that id is then removed, so
        // each call flips one id.
        if (!selectedIds.Add(id))
        {
            selectedIds.Remove(id);
        }

        UpdateAllSelected();

        ViewReloadToggle = !ViewReloadToggle;
    }

    private void DoToggleSelectAll()
    {
        var modelIds = Models.Items
            .Select(static it => it.Id).ToHashSet();

        // If any id is unselected, the press selects all of them; otherwise it clears the set. For
        // example, ids {5,6} with {5} selected become {5,6}, and the next press makes it empty.
        if (modelIds.Except(selectedIds).Any())
        {
            selectedIds.UnionWith(modelIds);
        }
        else
        {
            selectedIds.Clear();
        }

        UpdateAllSelected();

        ViewReloadToggle = !ViewReloadToggle;
    }

    private void UpdateAllSelected()
    {
        // True when every model id is in the selection; an empty model list also gives true.
        AreAllSelected = !Models.Items.Select(static it => it.Id).Except(selectedIds).Any();
    }

    private void DoContinue()
    {
        analyticsManager.Add(GetType(), "BulkActionFormSelectionViewContinue").RunAndForget(false);

        // TrySetResult makes later completions from Close or Dispose do nothing once Continue has
        // set the ids.
        result.TrySetResult(selectedIds);

        CloseWindowIfNeeded();
    }

    private void DoClose()
    {
        // Null tells the awaiting caller the selection was dismissed rather than confirmed.
        result.TrySetResult(null);

        CloseWindowIfNeeded();
    }

    private void CloseWindowIfNeeded()
    {
        // On other platforms the window is left open here.
        if (!AppDeviceIdiom.IsWindows)
        {
            return;
        }

        Navigator.Close(this).RunAndForget(false);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public string Title { get; set; }

        public string InfoText { get; set; }

        public IList<BaseBulkActionModel.EntityModel> EntityModels { get; set; }
    }
}
