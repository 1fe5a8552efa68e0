namespace LordaLin.Imms.ViewModels;

/// <summary>
/// The screen the navigation menu has open. Stored in the user session as an int
/// (HasUserSessionExtensions.GetNavigationPoint), so the members run from zero without gaps and keep their order.
/// </summary>
public enum NavigationPoint
{
	None = 0,
	/// <summary>No screen opened yet since start-up (nothing stored).</summary>
	Beginning = None,
	Drawing,
	DrawingDevices,
	Devices,
	DrawingSelector,
	Cases,
	Assets,
	WorkTickets,
	Calendar,
	EntityTasks,
	SearchResults,
	LotoCases,
	PlansAndPermits,
	Issues,
	PreventiveMaintenance,
	HomeScreen,
	DeviceTasks,
	WorkPackages,
}
