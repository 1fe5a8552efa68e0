/*
 * Holds an editable favorite-screen name, tracks whether it changed since monitoring began, and
 * validates it. Call StartChangeMonitoring before reading IsModified; Dispose ends tracking and
 * resets the change monitor.
 */
using System.Reactive.Disposables;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public partial class FavoriteScreenModel: ReactiveObject, IDisposable
{
  readonly CompositeDisposable disposables = [];
  readonly ChangeMonitor changeMonitor = new();

  [Reactive] 
  string name = null!;
  
  [Reactive] 
  string? nameError;
  
  [Reactive] 
  IEnumerable<string> errorMessages = [];

  public bool IsModified => changeMonitor.HasChanges;

  public void Dispose()
  {
    disposables.Dispose();
  }

  public void StartChangeMonitoring()
  {
    changeMonitor.BeginTransaction();
    changeMonitor.TrackProperty(this, m => m.Name).DisposeWith(disposables);
    changeMonitor.EndTransaction();

    // Registered so that disposing the model resets the monitor's tracked state.
    Disposable.Create(() =>
    {
      changeMonitor.Reset(); 

    }).DisposeWith(disposables);
  }

  private void ResetErrors()
  {
    NameError = null;
  }
  
  public IEnumerable<string> ValidateModel()
  {
    ResetErrors();
    
    var validationResult = new FavoriteScreenNameValidator().Validate(this);

    validationResult.SetErrors(this);

    // When validation passes, ErrorMessages is replaced with an empty sequence, clearing stale
    // messages.
    ErrorMessages = !validationResult.IsValid ? validationResult.GetValidationErrors() : [];
    return ErrorMessages;
  }
}
