/*
 * Symptom picker list for case updates; it passes its three services to the base class and adds
 * nothing else.
 */
namespace LordaLin.Imms.ViewModels;

public sealed class CaseUpdateSymptomPickerListViewModel : SymptomPickerListViewModel {
	
	public CaseUpdateSymptomPickerListViewModel(
		IDataActionExecutor dataActionExecutor,
		IViewModelNavigator navigator,
		IAnalyticsManager analyticsManager
	) : base(
		dataActionExecutor,
		navigator,
		analyticsManager
	) {
	}
	
}
