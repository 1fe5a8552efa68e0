/*
 * Runs a dialog that collects an expected torque value and unit and hands it back through the
 * Result task. SetParameter seeds the wrench range, message, unit and starting text. Every change
 * to the text or unit reruns Validate, which parses the value, checks it against the wrench range
 * converted into the chosen unit, and enables or disables PushCommand. Push or cancel stores the
 * outcome in resultValue and closes the dialog through the navigator. Dispose then completes
 * Result with that stored value, which is null after a cancel or when nothing was pushed.
 */
using System.Reactive;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class BteManualExpectedTorqueViewModel
    : ViewModel,
        IViewModel<BteManualExpectedTorqueViewModel.Parameter, SnapOnManualExpectedTorque>
{
    /// <summary>
    /// Static and shared by every instance, so each dialog offers the same seven units.
    /// </summary>
    public static IReadOnlyList<SnapOnTorqueUnit> Units { get; } =
    [
        SnapOnTorqueUnit.FootPound,
        SnapOnTorqueUnit.InchPound,
        SnapOnTorqueUnit.NewtonMeter,
        SnapOnTorqueUnit.InchOunce,
        SnapOnTorqueUnit.KilogramCentimeter,
        SnapOnTorqueUnit.KilogramMeter,
        SnapOnTorqueUnit.CentiNewtonMeter,
    ];

    private readonly IViewModelNavigator navigator;
    /// <summary>
    /// Completed only in Dispose, and continuations run asynchronously so code awaiting Result does
    /// not run inline inside Dispose.
    /// </summary>
    private readonly TaskCompletionSource<SnapOnManualExpectedTorque> result = new(
        TaskCreationOptions.RunContinuationsAsynchronously
    );
    /// <summary>
    /// Outcome staged by push or cancel and read by Dispose; it stays null unless a push succeeds.
    /// </summary>
    private SnapOnManualExpectedTorque? resultValue;
    /// <summary>
    /// Range of the wrench, or null. WhenAnyValue does not observe it, so a change to it needs an
    /// explicit Validate call.
    /// </summary>
    private SnapOnWrenchRangeInfo? wrenchRange;

    public Task<SnapOnManualExpectedTorque> Result => result.Task;

    public string Message { get; private set; } = AppResources.BteManualTorqueMessage;

    [Reactive]
    private string valueText = string.Empty;

    [Reactive]
    private SnapOnTorqueUnit selectedUnit;

    [Reactive]
    private string? validationMessage;

    [Reactive]
    private bool canPush;

    public BteManualExpectedTorqueViewModel(IViewModelNavigator navigator)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));

        // WhenAnyValue also emits the starting values, so validation runs once at construction as
        // well as on every later edit.
        this.WhenAnyValue(vm => vm.ValueText, vm => vm.SelectedUnit)
            .Subscribe(_ => Validate());

        // Push is enabled only while CanPush is true, which Validate sets for a parseable value
        // with no range complaint.
        PushCommand = ReactiveCommand.CreateFromTask(DoPushAsync, this.WhenAnyValue(vm => vm.CanPush));
        CancelCommand = ReactiveCommand.CreateFromTask(DoCancelAsync);
    }

    public ReactiveCommand<Unit, Unit> PushCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    public void SetParameter(Parameter parameter)
    {
        ArgumentNullException.ThrowIfNull(parameter);
        // Stored before the unit and text are set, so the Validate runs triggered by those setters
        // already use the new range.
        wrenchRange = parameter.WrenchRange;
        Message = parameter.ReplacesExpectedTorque
            ? AppResources.BteManualTorqueOverrideMessage
            : AppResources.BteManualTorqueMessage;
        // The unit comes from the initial value first, then from the wrench's native unit if it
        // parses, and otherwise is FootPound. For example, with no initial value and an
        // unparseable native unit, FootPound is selected.
        SelectedUnit = parameter.InitialValue?.Unit
            ?? (
                SnapOnTorqueUnitParser.TryParse(parameter.WrenchRange?.NativeUnit, out SnapOnTorqueUnit toolUnit)
                    ? toolUnit
                    : SnapOnTorqueUnit.FootPound
            );
        // With no initial value the field starts blank, which leaves Push disabled until the user
        // types.
        ValueText = parameter.InitialValue?.Value.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;
        // Explicit call because the range may have changed while the text and unit stayed the
        // same, and that would not trigger the subscription.
        Validate();
    }

    public static string GetUnitDisplayName(SnapOnTorqueUnit unit) => SnapOnTorqueUnitParser.ToDisplayString(unit);

    public override void Dispose()
    {
        // Completes Result with the staged outcome, so a cancel delivers null despite the
        // null-forgiving operator. TrySetResult makes a repeated Dispose harmless.
        result.TrySetResult(resultValue!);
        base.Dispose();
    }

    private void Validate()
    {
        // Blank input shows no error message but still disables Push.
        if (string.IsNullOrWhiteSpace(ValueText))
        {
            ValidationMessage = null;
            CanPush = false;
            return;
        }

        if (!TryParseValue(out decimal value))
        {
            ValidationMessage = AppResources.BteManualTorqueInvalidValue;
            CanPush = false;
            return;
        }

        // Null means the value is in range or there is no usable range, and only then is Push
        // enabled.
        ValidationMessage = FormatOutsideWrenchRange(value, SelectedUnit, wrenchRange);
        CanPush = ValidationMessage is null;
    }

    private bool TryParseValue(out decimal value)
        => SnapOnTorqueValueParser.TryParsePositive(ValueText, out value);

    private static string? FormatOutsideWrenchRange(
        decimal value,
        SnapOnTorqueUnit unit,
        SnapOnWrenchRangeInfo? range
    )
    {
        // The range check is skipped when there is no range, when its maximum is missing or not
        // above zero, or when its native unit cannot be parsed.
        if (
            range?.MaxTorque is not > 0m
            || !SnapOnTorqueUnitParser.TryParse(range.NativeUnit, out SnapOnTorqueUnit nativeUnit)
        )
        {
            return null;
        }

        // Both bounds are converted from the wrench's native unit into the user's unit, and a
        // missing minimum counts as zero.
        decimal minimum = SnapOnTorqueUnitConverter.Convert(range.MinTorque ?? 0m, nativeUnit, unit);
        decimal maximum = SnapOnTorqueUnitConverter.Convert(range.MaxTorque.Value, nativeUnit, unit);
        // Both ends are inclusive: with converted bounds of 5 and 50, a value of 50 passes, while
        // 50.5 returns the message.
        if (value >= minimum && value <= maximum)
        {
            return null;
        }

        string unitText = GetUnitDisplayName(unit);
        // The message shows quantized bounds, while the comparison above used the unquantized
        // ones.
        return string.Format(
            AppResources.BteManualTorqueOutsideToolRangeFormat,
            SnapOnWrenchTorqueQuantizer.Format(value),
            unitText,
            SnapOnWrenchTorqueQuantizer.Format(
                SnapOnWrenchTorqueQuantizer.QuantizeWrenchBound(minimum)
            ),
            SnapOnWrenchTorqueQuantizer.Format(
                SnapOnWrenchTorqueQuantizer.QuantizeWrenchBound(maximum)
            ),
            unitText
        );
    }

    private async Task DoPushAsync(CancellationToken ct)
    {
        // Parses again rather than trusting CanPush, and leaves the dialog open if parsing fails.
        if (!TryParseValue(out decimal value))
        {
            return;
        }

        resultValue = new SnapOnManualExpectedTorque(value, SelectedUnit);
        await navigator.Close(this, null, ct);
    }

    private async Task DoCancelAsync(CancellationToken ct)
    {
        // Clears any staged value so that Dispose reports the cancel as null.
        resultValue = null;
        await navigator.Close(this, null, ct);
    }

    /// <summary>
    /// ReplacesExpectedTorque only selects which message text is shown.
    /// </summary>
    public sealed class Parameter
    {
        public SnapOnManualExpectedTorque? InitialValue { get; init; }
        public SnapOnWrenchRangeInfo? WrenchRange { get; init; }
        public bool ReplacesExpectedTorque { get; init; }
    }
}
