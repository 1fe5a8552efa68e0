namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Why a view state is reported: replayed to bring a view-model level with its view (ViewStateSync),
/// or because the platform is changing configuration (e.g. rotation).
/// </summary>
[Flags]
public enum ViewStateFlags
{
	None = 0,
	ViewStateSync = 1,
	ChangingConfigurations = 2,
}
