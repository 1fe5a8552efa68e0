/*
 * Loads and holds the additional details of one work ticket and lets the user open the related
 * case. RefreshAsync reads the model for WorkTicketId from the given data context, so WorkTicketId
 * must be set before a refresh. ShowCaseDetailsCommand then records an analytics event with the
 * case sync id and navigates to the case details container, passing along the current back stack.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class WorkTicketAdditionalDetailsViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
{
	private readonly IViewModelNavigator navigator;
	private readonly IAnalyticsManager analyticsManager;
	[Reactive] private bool dataLoadTimedOut;
	[Reactive] private WorkTicketAdditionalDetailsModel? model;

	public long WorkTicketId { get; set; }

	public static string LoadingText => AppResources.LoadingColonAdditionalDetails;

	public ReactiveCommand<Unit, Unit> ShowCaseDetailsCommand { get; }

	public WorkTicketAdditionalDetailsViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager)
	{
		this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

		ShowCaseDetailsCommand = ReactiveCommand.CreateFromTask(DoShowCaseDetails);
	}

	public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
	{
		// Assigning through the generated Model property replaces the previous model and raises a
		// change notification for bound views.
		Model = await new GetWorkTicketAdditionalDetailsModelAction(WorkTicketId).Execute(dc, ct);
	}

	private async Task DoShowCaseDetails(CancellationToken ct)
	{
		// Reads the backing field directly. Until a refresh has set a model, the command returns
		// without recording analytics or navigating.
		if (model is not { } additionalDetailsModel)
		{
			return;
		}

		await analyticsManager.Add(GetType(), "ViewCaseDetails", "DoShowCaseDetails", AnalyticsEventProperties.WithId(additionalDetailsModel.CaseSyncId, "SyncId"));

		await navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(
			new CaseDetailsTabContainerViewModel.Parameter
			{
				EntityId = additionalDetailsModel.CaseId,
				BackStack = BackStack,
			},
			ViewPresenterOptionsProvider.GetOptions(),
			ct: ct);
	}

	/// <summary>
	/// Passed unchanged to the case details screen, so back navigation from there follows the same
	/// stack.
	/// </summary>
	public IImmutableStack<ViewModelBackStackEntry>? BackStack { get; set; }
}
