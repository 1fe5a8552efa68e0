/*
 * Activity list variant that overrides Billable to true. Its constructor only forwards
 * dependencies to the base, and it adds its own loading caption.
 */
namespace LordaLin.Imms.ViewModels
{
	public class CaseBillableActivityListViewModel: BaseCaseActivityListViewModel
	{
		public override bool Billable => true;

		public CaseBillableActivityListViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession, IAnalyticsManager analyticsManager, IDataActionExecutor dataActionExecutor)
			: base(navigator, hasUserSession, analyticsManager, dataActionExecutor) { }

        public static string LoadingText => AppResources.LoadingColonBillableActivities;
    }
}
