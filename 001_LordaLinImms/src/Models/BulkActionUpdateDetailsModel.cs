/*
 * Holds the details a bulk action asks for once, shared by every item it touches. The description,
 * the per-state reasons and the per-state expected release dates are kept here. Reasons and dates
 * live in private source lists that only the two Save methods edit; views see read-only observable
 * lists. The view's per-state helpers look each state up in States by id. StartChangeMonitoring
 * sets up IsModified, and ValidateModelAsync refreshes ErrorMessages.
 */
using System.Reactive.Disposables;
using DynamicData;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

/// <summary>
/// The details a bulk action asks for once for all items: a description and, per target state,
/// the reason and expected release date that the state requires.
/// </summary>
public sealed partial class BulkActionUpdateDetailsModel : UpdateModel
{
    /// <summary>
    /// Pairs a state id with its chosen reason; SaveStateReason removes any earlier entry first, so
    /// each state id appears at most once.
    /// </summary>
    public sealed record StateReasonItem(long StateId, StateReason? StateReason);

    public sealed record ExpectedReleaseDateItem(long StateId, DateTime? Date);

    /// <summary>
    /// Writable backing lists; outside code reaches them only through StateReasons and
    /// ExpectedReleaseDates.
    /// </summary>
    readonly SourceList<StateReasonItem> stateReasons = new();
    readonly SourceList<ExpectedReleaseDateItem> expectedReleaseDates = new();

    public static string DescriptionHint => AppResources.DescriptionRequired;

    public BulkActionEntity Entity { get; init; }
    public BulkActionActivityType ActivityType { get; init; }
    public int ItemCount { get; init; }
    public bool HasTaskPreconditions { get; init; }
    public bool ShowFormMenu { get; init; }
    public IList<EntityState> States { get; init; } = [];
    public BulkActionTaskResult TaskResult { get; set; }

    [Reactive] private string? description;
    [Reactive] private IEnumerable<string> errorMessages = [];
    /// <summary>
    /// Only changes of this value matter, not whether it is true or false.
    /// </summary>
    [Reactive] private bool refreshUiToggle;

    public IObservableList<StateReasonItem> StateReasons { get; }
    public IObservableList<ExpectedReleaseDateItem> ExpectedReleaseDates { get; }

    /// <summary>Validation errors by state id.</summary>
    public IDictionary<long, string> StateReasonErrors { get; } = new Dictionary<long, string>();
    public IDictionary<long, string> ExpectedReleaseDateErrors { get; } = new Dictionary<long, string>();

    /// <summary>False until <see cref="StartChangeMonitoring"/> has run.</summary>
    public bool IsModified => ChangeMonitor.HasChanges;

    public BulkActionUpdateDetailsModel()
    {
        // The read-only views and the source lists are all tied to the model's Disposables, so
        // disposing the model ends them.
        StateReasons = stateReasons.AsObservableList().DisposeWith(Disposables);
        ExpectedReleaseDates = expectedReleaseDates.AsObservableList().DisposeWith(Disposables);
        stateReasons.DisposeWith(Disposables);
        expectedReleaseDates.DisposeWith(Disposables);
    }

    /// <summary>Sets the state's reason; null clears it.</summary>
    public void SaveStateReason(long stateId, StateReason? stateReason) => stateReasons.Edit(list =>
    {
        // ToList collects the matches before removal, so the list is not enumerated while it
        // changes; inside Edit the removal and add reach subscribers as one change set. For
        // example, saving a new reason for state 5 replaces the old one in a single update.
        list.RemoveMany(list.Where(it => it.StateId == stateId).ToList());
        if (stateReason is not null)
            list.Add(new StateReasonItem(stateId, stateReason));
    });

    /// <summary>Sets the state's expected release date; null clears it.</summary>
    public void SaveExpectedReleaseDate(long stateId, DateTime? date) => expectedReleaseDates.Edit(list =>
    {
        list.RemoveMany(list.Where(it => it.StateId == stateId).ToList());
        if (date is not null)
            list.Add(new ExpectedReleaseDateItem(stateId, date));
    });

    /// <summary>
    /// False when the id is not in States, when the state has no reasons, or when every reason is
    /// disabled.
    /// </summary>
    public bool IsStateReasonAvailable(long stateId) => GetState(stateId)?.Reasons?.Any(it => !it.Disabled) ?? false;

    /// <summary>
    /// Builds a label such as "Reason (state name)" and passes RequiresReason to RequiredString; an
    /// unknown id leaves the name empty and passes false.
    /// </summary>
    public string StateReasonName(long stateId) =>
        $"{AppResources.Reason} ({GetState(stateId)?.Name})".RequiredString(GetState(stateId)?.RequiresReason ?? false);

    /// <summary>
    /// Shows the NotSelected text when no reason is saved for the state or the saved reason has no
    /// name.
    /// </summary>
    public string StateReasonValue(long stateId) =>
        StateReasons.Items.FirstOrDefault(it => it.StateId == stateId)?.StateReason?.Name ?? AppResources.NotSelected;

    public bool IsStateReasonDeleteButtonVisible(long stateId) => StateReasons.Items.Any(it => it.StateId == stateId);

    public string? StateReasonError(long stateId) => StateReasonErrors.TryGetValue(stateId, out var error) ? error : null;

    public bool IsExpectedReleaseDateVisible(long stateId) => GetState(stateId)?.RequiresReleaseDate ?? false;

    public string ExpectedReleaseDateName(long stateId) => $"{AppResources.ExpectedReleaseDateRequired} ({GetState(stateId)?.Name})";

    public DateTime? ExpectedReleaseDateValue(long stateId) =>
        ExpectedReleaseDates.Items.FirstOrDefault(it => it.StateId == stateId)?.Date;

    /// <summary>
    /// The delete button appears only once a date has been saved for the state.
    /// </summary>
    public bool IsExpectedReleaseDateDeleteButtonVisible(long stateId) => ExpectedReleaseDateValue(stateId).HasValue;

    public string? ExpectedReleaseDateError(long stateId) =>
        ExpectedReleaseDateErrors.TryGetValue(stateId, out var error) ? error : null;

    public void StartChangeMonitoring()
    {
        ChangeMonitor.BeginTransaction(true);
        // Null and empty count as the same description, so an untouched field that becomes empty
        // is not reported as a change.
        ChangeMonitor.TrackProperty(this, it => it.Description, EqualityComparers.StringNullEqualsEmpty).DisposeWith(Disposables);
        ChangeMonitor.TrackCollection(StateReasons).DisposeWith(Disposables);
        ChangeMonitor.TrackCollection(ExpectedReleaseDates).DisposeWith(Disposables);
        ChangeMonitor.EndTransaction(true);
        // Registered after the tracking subscriptions, so disposing the model also resets the
        // monitor.
        Disposable.Create(() => ChangeMonitor.Reset()).DisposeWith(Disposables);
    }

    public async Task<IEnumerable<string>> ValidateModelAsync(CancellationToken ct = default)
    {
        // Clears the per-state errors before validating, so errors from an earlier run do not
        // outlive it.
        StateReasonErrors.Clear();
        ExpectedReleaseDateErrors.Clear();
        var result = await new BulkActionUpdateDetailsModelValidator().ValidateAsync(this, ct);
        // A valid result sets an empty list, so the view drops earlier messages.
        ErrorMessages = result.IsValid ? [] : result.GetValidationErrors().ToArray();
        return ErrorMessages;
    }

    /// <summary>Flips a bool so that each call raises a property change the view reacts to.</summary>
    public void SetNeedsUiRefresh() => RefreshUiToggle = !RefreshUiToggle;

    /// <summary>
    /// Returns the first state with the id, or null; callers fall back through ?. and ?? so an
    /// unknown id gives false or a default label.
    /// </summary>
    EntityState? GetState(long stateId) => States.FirstOrDefault(it => it.Id == stateId);
}
