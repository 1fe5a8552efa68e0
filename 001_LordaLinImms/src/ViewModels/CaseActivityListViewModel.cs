/*
 * Supplies the case activity list screen: all list behaviour comes from the shared base class, and
 * this type only adds its loading caption.
 */
namespace LordaLin.Imms.ViewModels
{
    public sealed class CaseActivityListViewModel :BaseCaseActivityListViewModel
    {
        public CaseActivityListViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession, IAnalyticsManager analyticsManager, IDataActionExecutor dataActionExecutor)
	        :base(navigator, hasUserSession, analyticsManager, dataActionExecutor) 
        { }

        public static string LoadingText => AppResources.LoadingColonActivities;
    }
}
