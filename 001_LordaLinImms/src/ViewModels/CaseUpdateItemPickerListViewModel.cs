/*
 * Picker list for case updates: on Android phones it closes the view through the navigator, and on
 * every device it then returns a null result.
 */
namespace LordaLin.Imms.ViewModels;

public sealed class CaseUpdateItemPickerListViewModel : ItemPickerListViewModel {
	
	public CaseUpdateItemPickerListViewModel(
		IViewModelNavigator navigator,
		IAnalyticsManager analyticsManager)
		: base(navigator, analyticsManager) {
	}
	
	public override void CloseWindow() {
		
		if (AppDeviceIdiom.IsAndroidPhone) {
			Navigator.Close(this).RunAndForget();
		}
		
		ReturnNullResult();
	}
	
}
