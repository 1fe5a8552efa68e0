namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Gives the view-model kept under a key, creating it on first use.
/// </summary>
public interface IViewModelProvider
{
	IViewModel Get(
		[System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All)]
		Type viewModelType,
		string key);

	TViewModel Get<
		[System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All)]
		TViewModel>(string key)
		where TViewModel : IViewModel;
}
