/*
 * Runs a dialog for entering a torque value and unit, returned as a BteManualTorqueEntryResult
 * through the Result task. SetParameter either locks the unit to a given target unit and prefills
 * the target value, or offers the caller's list of units. Every change to the text or unit reruns
 * Validate, which only checks that the text parses and that a unit is selected, and its result
 * gates CompleteCommand. Complete or cancel stages the outcome and closes the dialog through the
 * navigator, and Dispose then completes Result with it, giving null after a cancel.
 */
using System.Reactive;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Pairs the text shown for a unit with the unit itself, and that text is copied into the result.
/// </summary>
public sealed record BteManualTorqueUnitChoice(string Text, SnapOnTorqueUnit Unit);

public sealed record BteManualTorqueEntryResult(decimal Value, SnapOnTorqueUnit Unit, string UnitText);

public sealed partial class BteManualTorqueEntryViewModel
    : ViewModel,
        IViewModel<BteManualTorqueEntryViewModel.Parameter, BteManualTorqueEntryResult>
{
    private readonly IViewModelNavigator navigator;
    /// <summary>
    /// Completed only in Dispose, with continuations run asynchronously rather than inline.
    /// </summary>
    private readonly TaskCompletionSource<BteManualTorqueEntryResult> result = new(
        TaskCreationOptions.RunContinuationsAsynchronously
    );
    private BteManualTorqueEntryResult? resultValue;

    public Task<BteManualTorqueEntryResult> Result => result.Task;

    public IReadOnlyList<BteManualTorqueUnitChoice> Units { get; private set; } =
        Array.Empty<BteManualTorqueUnitChoice>();

    public string? TargetText { get; private set; }

    /// <summary>
    /// True only when the parameter supplied a target unit, in which case Units holds that unit
    /// alone.
    /// </summary>
    public bool IsUnitLocked { get; private set; }

    [Reactive] private string valueText = string.Empty;
    [Reactive] private BteManualTorqueUnitChoice selectedUnit;
    [Reactive] private string? validationMessage;
    [Reactive] private bool canComplete;

    public BteManualTorqueEntryViewModel(IViewModelNavigator navigator)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));

        this.WhenAnyValue(vm => vm.ValueText, vm => vm.SelectedUnit)
            .Subscribe(_ => Validate());

        CompleteCommand = ReactiveCommand.CreateFromTask(DoCompleteAsync, this.WhenAnyValue(vm => vm.CanComplete));
        CancelCommand = ReactiveCommand.CreateFromTask(DoCancelAsync);
    }

    public ReactiveCommand<Unit, Unit> CompleteCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    public sealed class Parameter
    {
        public decimal? TargetValue { get; init; }

        public SnapOnTorqueUnit? TargetUnit { get; init; }

        public IReadOnlyList<BteManualTorqueUnitChoice> Units { get; init; } =
            Array.Empty<BteManualTorqueUnitChoice>();
    }

    public void SetParameter(Parameter parameter)
    {
        ArgumentNullException.ThrowIfNull(parameter);

        // A target unit takes priority, and Parameter.Units is ignored in this branch. For
        // example, TargetValue 25 with a target unit prefills 25 and sets TargetText to 25, a
        // space and the unit's display text.
        if (parameter.TargetUnit is { } targetUnit)
        {
            string targetUnitText = SnapOnTorqueUnitParser.ToDisplayString(targetUnit);
            IsUnitLocked = true;
            Units = [new BteManualTorqueUnitChoice(targetUnitText, targetUnit)];
            TargetText = parameter.TargetValue is { } targetValue
                ? targetValue.ToString(System.Globalization.CultureInfo.CurrentCulture) + " " + targetUnitText
                : null;
            SelectedUnit = Units[0];
            ValueText = parameter.TargetValue?.ToString(System.Globalization.CultureInfo.CurrentCulture)
                ?? string.Empty;
        }
        else
        {
            IsUnitLocked = false;
            // Any TargetValue is ignored here because no target unit was given.
            Units = parameter.Units;
            TargetText = null;
            // An empty list leaves SelectedUnit null despite the null-forgiving operator, so
            // Complete stays disabled.
            SelectedUnit = Units.FirstOrDefault()!;
            ValueText = string.Empty;
        }

        // Explicit call because when neither property changed value, the setters would not trigger
        // the subscription.
        Validate();
    }

    public override void Dispose()
    {
        // A cancel, or a close without completing, delivers null to callers awaiting Result.
        result.TrySetResult(resultValue!);
        base.Dispose();
    }

    private void Validate()
    {
        if (string.IsNullOrWhiteSpace(ValueText))
        {
            ValidationMessage = null;
            CanComplete = false;
            return;
        }

        if (!TryParseValue(out decimal value))
        {
            ValidationMessage = AppResources.BteManualTorqueInvalidValue;
            CanComplete = false;
            return;
        }

        // Unlike the expected-torque dialog, there is no range check here: any value that parses
        // is accepted.
        ValidationMessage = null;
        CanComplete = SelectedUnit is not null;
    }

    private bool TryParseValue(out decimal value)
        => SnapOnTorqueValueParser.TryParsePositive(ValueText, out value);

    private async Task DoCompleteAsync(CancellationToken ct)
    {
        // Rechecks both conditions instead of relying on CanComplete, and leaves the dialog open
        // if either fails.
        if (!TryParseValue(out decimal value) || SelectedUnit is null)
        {
            return;
        }

        // The chosen unit's display text is carried along with the value and unit.
        resultValue = new BteManualTorqueEntryResult(value, SelectedUnit.Unit, SelectedUnit.Text);
        await navigator.Close(this, null, ct);
    }

    private async Task DoCancelAsync(CancellationToken ct)
    {
        // Clears any staged result so that Dispose reports the cancel as null.
        resultValue = null;
        await navigator.Close(this, null, ct);
    }
}
