/*
 * Holds a captured signature and signer name together with reactive error state. ValidateModel
 * clears old errors, runs SignatureModelValidator and publishes the resulting messages.
 */
using System.Collections.Generic;
using System.IO;

using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;

using LordaLin.Imms.Models.Validators;

using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class SignatureModel : BaseShouldReloadModel {

  public Stream Bitmap { get; set; }

  public bool IsSignatureBlank { get; set; } = true;

  public byte[] Hash { get; set; }

  /// <summary>
  /// The source generator turns each [Reactive] field into a change-notifying property, such as
  /// IsEditable and Name.
  /// </summary>
  [Reactive]
  private bool isEditable = true;

  [Reactive]
  private string name;

  [Reactive]
  private string nameError;

  [Reactive]
  private string signatureError;

  [Reactive]
  private IEnumerable<string> errorMessages = [];

  /// <summary>
  /// Only the name is checked, so a drawn signature with an empty name reports no changes.
  /// </summary>
  public bool HasChanges => this.IsEditable && !string.IsNullOrEmpty(this.Name);

  public IEnumerable<string> ValidateModel() {
    // Clearing first keeps errors from an earlier run from lingering on fields that now pass.
    this.ResetErrorMessages();

    ValidationResult results = new SignatureModelValidator().Validate(this);
    results.SetErrors(this);
    // A valid result gives an empty list rather than null.
    ErrorMessages = results.IsValid ? [] : results.GetValidationErrors();
    return ErrorMessages;
  }

  private void ResetErrorMessages() {
    this.NameError = null;
    this.SignatureError = null;
  }
}
