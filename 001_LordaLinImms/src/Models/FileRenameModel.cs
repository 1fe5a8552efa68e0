/*
 * Holds a file name being edited for a rename, tracks whether it changed once monitoring starts,
 * and validates it. RestoreOriginalExtensionIfNeeded re-appends the old extension when the edited
 * name no longer ends with it.
 */
using System.Reactive.Disposables;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public partial class FileRenameModel: ReactiveObject, IDisposable
{
  readonly CompositeDisposable disposables = [];
  readonly ChangeMonitor changeMonitor = new();

  [Reactive] 
  string fileName = null!;
  
  [Reactive] 
  string? fileNameError;
  
  [Reactive] 
  IEnumerable<string> errorMessages = [];

  public bool IsModified => changeMonitor.HasChanges;

  public string? OriginalFileExtension { get; set; }

  public void Dispose()
  {
    disposables.Dispose();
  }

  public void StartChangeMonitoring()
  {
    changeMonitor.BeginTransaction();
    changeMonitor.TrackProperty(this, m => m.FileName).DisposeWith(disposables);
    changeMonitor.EndTransaction();

    // Disposing the model resets the tracked state through this registration.
    Disposable.Create(() =>
    {
      changeMonitor.Reset(); 

    }).DisposeWith(disposables);
  }

  public void RestoreOriginalExtensionIfNeeded()
  {
    if (string.IsNullOrWhiteSpace(FileName))
    {
      return;
    }
    
    // With extension ".pdf", "report" becomes "report.pdf" and "report.pdf" is left alone. The
    // comparison is case-sensitive, so "report.PDF" becomes "report.PDF.pdf". Blank names stay
    // untouched.
    if (!string.IsNullOrWhiteSpace(OriginalFileExtension) && !FileName.EndsWith(OriginalFileExtension))
    {
      FileName += OriginalFileExtension;
    }
  }
  
  private void ResetErrors()
  {
    FileNameError = null;
  }
  
  public IEnumerable<string> ValidateModel()
  {
    ResetErrors();
    
    var validationResult = new FileRenameModelValidator().Validate(this);

    validationResult.SetErrors(this);

    // Valid input yields an empty sequence, clearing messages from an earlier failed check.
    ErrorMessages = !validationResult.IsValid ? validationResult.GetValidationErrors() : [];
    return ErrorMessages;
  }
}
