/*
 * Describes a refreshable view model with a settable loading-overlay flag.
 */
namespace LordaLin.Imms.ViewModels;

public interface IDeferredInitializationViewModel : IRefreshableViewModel
{
    bool DisplayLoadingOverlay { get; set; }
}
