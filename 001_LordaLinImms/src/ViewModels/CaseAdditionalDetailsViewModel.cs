/*
 * Holds a case's additional details. RefreshAsync replaces Model with the action's result for the
 * current CaseId, so CaseId must be set before any refresh.
 */
namespace LordaLin.Imms.ViewModels
{
    public sealed partial class CaseAdditionalDetailsViewModel: ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
    {
        public static string LoadingText => AppResources.LoadingColonAdditionalDetails;
		public long CaseId { get; set;  }

        [Reactive] private bool dataLoadTimedOut;

        [Reactive] private CaseAdditionalDetailsModel model;

        public async Task RefreshAsync(DataContext dc, CancellationToken ct = default) => 
            Model = await new GetCaseAdditionalDetailsModelAction(CaseId).Execute(dc, ct);
    }
}
