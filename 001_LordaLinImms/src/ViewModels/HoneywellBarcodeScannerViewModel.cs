/*
 * A scanner view model that adds nothing to its base, only forwarding the navigator.
 */
namespace LordaLin.Imms.ViewModels;

public class HoneywellBarcodeScannerViewModel : BaseBarcodeScannerViewModel
{
	public HoneywellBarcodeScannerViewModel(IViewModelNavigator navigator) : base(navigator) { }
}
