/*
 * Holds the editable details of a machine transition: the chosen state reason and an expected
 * release date. It derives labels, formatted strings and visibility flags from Transition.Target
 * and the two release-date flags. StartChangeMonitoring registers both editable values with the
 * inherited ChangeMonitor, so IsModified turns true once either differs from its tracked starting
 * value. ValidateModel clears the per-field errors, runs TransitionDetailsModelValidator, passes
 * the result to SetErrors with this model, and stores the resulting messages.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public partial class TransitionDetailsModel : UpdateModel
{
    public bool IsModified
    {
        get { return ChangeMonitor.HasChanges; }
    }

    public MachineTransition Transition { get; set; }
        = null!;

    [Reactive]
    private StateReason stateReason = null!;

    public bool IsExpectedReleaseDateVisible { get; set; }

    public bool IsExpectedReleaseDateRequired { get; set; }

    [Reactive]
    private DateTime? expectedReleaseDate;

    [Reactive]
    private IEnumerable<string> errorMessages
        = Array.Empty<string>();

    [Reactive]
    private string? stateReasonError;

    [Reactive]
    private string? expectedReleaseDateError;

    [SafeHtml]
    public string? Description { get; set; }

    public string TransitionName
    {
        get { return Transition.Name; }
    }

    public bool ShowTransitionDetailsForm
    {
        // With no target the form stays hidden even when the date field is visible; otherwise at
        // least one enabled reason or a visible date is enough.
        get { return Transition.Target != null && (Transition.Target.Reasons.Any(it => !it.Disabled) || IsExpectedReleaseDateVisible); }
    }

    public string ExpectedReleaseDateName
    {
        get { return !IsExpectedReleaseDateRequired ? AppResources.ExpectedReleaseDate : AppResources.ExpectedReleaseDateRequired; }
    }

    public string ExpectedReleaseDateString
    {
        get { return !ExpectedReleaseDate.HasValue ? string.Empty : ExpectedReleaseDate.Value.ToString("MM/dd/yy"); }
    }

    public string ExpectedReleaseTimeString
    {
        // The 12-hour pattern with a designator turns 14:05 into "02:05 PM" under an English
        // culture.
        get { return !ExpectedReleaseDate.HasValue ? string.Empty : ExpectedReleaseDate.Value.ToString("hh:mm tt"); }
    }

    public string StateReasonName
    {
        get { return StateReason?.Name ?? AppResources.NotSelected; }
    }

    public IEnumerable<StateReason> StateReasons
    {
        // A null target gives an empty sequence; disabled reasons are dropped and the rest sorted
        // by name on every read.
        get { return (Transition.Target?.Reasons ?? []).Where(it => !it.Disabled).OrderBy(it => it.Name); }
    }

    public bool IsStateReasonAvailable
    {
        get { return StateReasons.Any(); }
    }

    public bool IsStateReasonRequired
    {
        get { return Transition.Target?.RequiresReason ?? false; }
    }

    public bool IsStateReasonDeleteButtonVisible
    {
        get
        {
            return StateReason != null;
        }
    }

    public bool CanDeleteExpectedReleaseDate
    {
        // A required date can never be cleared, even when one is set.
        get { return ExpectedReleaseDate.HasValue && !IsExpectedReleaseDateRequired; }
    }

    public void StartChangeMonitoring()
    {
        // Reasons are compared by id, so another instance with the same id is no change; dates
        // ignore seconds. The trackings are disposed along with the model.
        ChangeMonitor.BeginTransaction(true);
        ChangeMonitor.TrackProperty(this, it => it.StateReason, EqualityComparers.IdComparer).DisposeWith(this.Disposables);
        ChangeMonitor.TrackProperty(this, it => it.ExpectedReleaseDate, EqualityComparers.DateTimeExceptSecondsNullable).DisposeWith(this.Disposables);
        ChangeMonitor.EndTransaction(true);

        // Disposing the model also resets the monitor, so no pending changes outlive it.
        Disposable.Create(() => ChangeMonitor.Reset()).DisposeWith(Disposables);
    }

    private void ResetErrors()
    {
        StateReasonError = null;
        ExpectedReleaseDateError = null;
    }

    public IEnumerable<string> ValidateModel()
    {
        // Errors are cleared first so that a field fixed since the last run loses its old message.
        ResetErrors();
        ValidationResult validationResult = new TransitionDetailsModelValidator().Validate(this);
        validationResult.SetErrors(this);
        ErrorMessages = validationResult.IsValid? [] : validationResult.GetValidationErrors();
        return ErrorMessages;
    }
}
