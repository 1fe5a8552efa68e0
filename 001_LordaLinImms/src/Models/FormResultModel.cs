/*
 * Reactive form model holding a result, its validation messages and a result error, with change
 * tracking on the result. IsModified only reflects edits once StartChangeMonitoring has registered
 * the result with the monitor. ValidateModel clears the error, runs the validator, pushes its
 * errors onto the model, and then stores and returns the messages.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

[SuppressMessage("Design", "MA0048:File name must match type name",
    Justification =
        "ReactiveUI Generator uses the class name concatenated with Generated e.g. FormResultModel.Generated.cs")]
public partial class FormResultModel : UpdateModel
{
    /// <summary>
    /// The [Reactive] source generator turns these fields into notifying public properties: Result,
    /// ErrorMessages and ResultError.
    /// </summary>
    [Reactive] private FormResult result;
    [Reactive] private IEnumerable<string> errorMessages = [];
    [Reactive] private string resultError;

    public bool IsModified => ChangeMonitor.HasChanges;

    public void StartChangeMonitoring()
    {
        ChangeMonitor.BeginTransaction();
        // Registers Result with the change monitor, between the transaction calls, and ties the
        // registration to the model's Disposables.
        ChangeMonitor.TrackProperty(this, model => model.Result).DisposeWith(Disposables);
        ChangeMonitor.EndTransaction();

        // When Disposables is disposed, the monitor is reset as well.
        Disposable.Create(ChangeMonitor.Reset)
            .DisposeWith(Disposables);
    }

    private void ResetErrors()
    {
        ResultError = null;
    }

    public IEnumerable<string> ValidateModel()
    {
        ResetErrors();

        var validationResult = new FormResultModelValidator()
            .Validate(this);

        validationResult.SetErrors(this);

        // A valid result stores an empty list, so messages from an earlier run don't remain.
        ErrorMessages = validationResult.IsValid ? [] : validationResult.GetValidationErrors();

        return ErrorMessages;
    }
}
