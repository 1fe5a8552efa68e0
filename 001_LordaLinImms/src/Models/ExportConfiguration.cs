/*
 * Abstract export settings that subclasses persist and restore through a user session, tied to an
 * exportable view model.
 */
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Models;

public abstract class ExportConfiguration: BaseShouldReloadModel
{
  public IExportableListViewModel? ViewModel { get; set; } 
  
  public abstract void Save(IHasUserSession hasUserSession);
  public abstract void Restore(IHasUserSession hasUserSession);
}
