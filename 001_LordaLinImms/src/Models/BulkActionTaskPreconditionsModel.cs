/*
 * Holds the choices for a bulk action: which predecessor task templates must be complete first,
 * plus an optional comment. The constructor loads the templates and preselects the id of each
 * selectable one; ToggleTaskTemplateSelection then adds or removes ids. IsModified combines two
 * checks: a change monitor on Description, which StartChangeMonitoring sets up, and whether any
 * selectable id has been deselected. Sanitize runs SafeHtml processing over the marked properties.
 * Dispose releases the tracking subscription and resets the monitor.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using DynamicData;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class BulkActionTaskPreconditionsModel : ReactiveObject, ISanitizable, IDisposable
{
    /// <summary>
    /// Holds the Description tracking subscription and the monitor-reset action created in
    /// StartChangeMonitoring; Dispose releases both.
    /// </summary>
    private readonly CompositeDisposable disposables = [];
    private readonly ChangeMonitor changeMonitor = new();
    private readonly SourceList<PrecedingTaskTemplateModel> precedingTaskTemplateModels = new();
    private readonly SourceList<long> selectedTaskTemplateIds = new();

    public BulkActionTaskPreconditionsModel(IEnumerable<PrecedingTaskTemplateModel>? precedingTaskTemplateModels)
    {
        this.precedingTaskTemplateModels.AddRange(precedingTaskTemplateModels ?? []);

        // Only templates without a Warning are preselected, so a new model starts with every
        // selectable template chosen.
        selectedTaskTemplateIds.AddRange(this.precedingTaskTemplateModels.Items
            .Where(it => it.IsSelectable)
            .Select(it => it.Id));

        // Set once at construction: the comment field shows only if at least one template is
        // selectable.
        IsDescriptionVisible = this.precedingTaskTemplateModels.Items.Any(it => it.IsSelectable);
    }

    public IObservableList<PrecedingTaskTemplateModel> PrecedingTaskTemplateModels => precedingTaskTemplateModels;

    public IObservableList<long> SelectedTaskTemplateIds => selectedTaskTemplateIds;

    public string ActionName { get; init; }

    [property: SafeHtml]
    [Reactive]
    private string description;

    [Reactive]
    private bool isDescriptionVisible;

    public bool ShowFormMenu { get; set; }

    public static string DescriptionHint => AppResources.OptionalComments;

    /// <summary>
    /// Deselecting counts as a change, but extra ids do not, because only selectable ids missing
    /// from the selection are checked. For example, selectable {1,2} with selected {1} gives true.
    /// </summary>
    public bool IsModified =>
        changeMonitor.HasChanges ||
        precedingTaskTemplateModels.Items
            .Where(it => it.IsSelectable)
            .Select(it => it.Id)
            .Except(SelectedTaskTemplateIds.Items)
            .Any();

    public string Title => $"{AppResources.TheItemsBeingBulkUpdatedFor} \"{ActionName}\" {AppResources.ShouldHaveTheBelowPredecessorWorkComplete}";

    public BulkActionTaskResult TaskResult { get; set; }

    public void Dispose()
    {
        disposables.Dispose();
    }

    public void StartChangeMonitoring()
    {
        changeMonitor.BeginTransaction();

        // Description is compared with the StringNullEqualsEmpty comparer while the monitor's
        // transaction is open.
        changeMonitor.TrackProperty(this, m => m.Description, EqualityComparers.StringNullEqualsEmpty)
            .DisposeWith(disposables);

        changeMonitor.EndTransaction();

        // Registered after the tracking subscription, so disposing the model also resets the
        // change monitor.
        Disposable.Create(() =>
        {
            changeMonitor.Reset();
        }).DisposeWith(disposables);
    }

    public void ToggleTaskTemplateSelection(long taskId)
    {
        // Adds the id if it is absent and removes it if present; the id is not checked against the
        // template list.
        if (selectedTaskTemplateIds.Items.Contains(taskId))
        {
            selectedTaskTemplateIds.Remove(taskId);
        }
        else
        {
            selectedTaskTemplateIds.Add(taskId);
        }
    }

    public void Sanitize()
    {
        SafeHtmlPropertyProcessor.Instance.Process(this);
    }

	public sealed partial class PrecedingTaskTemplateModel : ReactiveObject
	{
		public long Id { get; init; }

		public string Name { get; set; }

		public int ItemCount { get; set; }

		public string? Warning { get; set; }

		public Action? OnSelected { get; set; }

		public ReactiveCommand<Unit, Unit> SelectCommand { get; }

		[Reactive]
		private bool isSelected;

		public PrecedingTaskTemplateModel()
		{
			// The command forwards to OnSelected and does nothing when no callback is set.
			SelectCommand = ReactiveCommand.Create(Selected);
		}

		/// <summary>
		/// Any non-null Warning, even an empty string, makes the template unselectable.
		/// </summary>
		public bool IsSelectable => Warning is null;

		/// <summary>
		/// Templates that cannot be selected report zero items instead of their ItemCount.
		/// </summary>
		private int SelectableItemCount => IsSelectable ? ItemCount : 0;

		/// <summary>
		/// The singular resource is used only for exactly one item. For example, 1 gives "1" plus
		/// Item, while 0 or 3 use Items.
		/// </summary>
		public string ItemsText => $"{SelectableItemCount} {(SelectableItemCount == 1 ? AppResources.Item : AppResources.Items)}";

		private void Selected()
		{
			OnSelected?.Invoke();
		}
	}
}
