/*
 * Shows the update form for a work ticket, using the model and the parent update view model that
 * the navigation parameter carries. Most behaviour comes from the base form view model. This class
 * only wires its collaborators through and marks activities as related to a work ticket.
 * SetParameter must run before anything reads Model, because GetActivityRelatedObjectModel uses
 * it.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class WorkTicketUpdateFormViewModel : BaseUpdateFormViewModel<WorkTicketUpdateModel, WorkTicketUpdateViewModel, WorkTicketUpdateFormViewModel.Parameter>
{
	public WorkTicketUpdateFormViewModel(IViewModelNavigator navigator,
		IFormFileManager formFileManager,
		ICustomFieldFileManager customFieldFileManager,
		IFileManager fileManager,
		ITimeZoneOffsetProvider timeZoneOffsetProvider,
		IAutoCompleteProvider autoCompleteProvider,
		IWorkTicketActionManager workTicketActionManager,
		IDeviceActionManager deviceActionManager,
		IDataActionExecutor dataActionExecutor,
		IHasUserSession hasUserSession,
		IEventBus eventBus,
		IAnalyticsManager analyticsManager,
		IBarcodeScanner barcodeScanner)
		: base(navigator, formFileManager, customFieldFileManager, fileManager,
			  timeZoneOffsetProvider, autoCompleteProvider, workTicketActionManager,
			  deviceActionManager, dataActionExecutor, hasUserSession, eventBus, analyticsManager, barcodeScanner)
	{
	}

	public override void SetParameter(Parameter parameter)
	{
		// The base call runs first so that the shared back-stack handling is done before the
		// work-ticket fields are set.
		base.SetParameter(parameter);
		Model = parameter.Model;
		BaseUpdateViewModel = parameter.WorkTicketUpdateViewModel;
	}

	protected override ActivityRelatedObjectModel GetActivityRelatedObjectModel()
	{
		// The activity is tagged as related to a work ticket and carries the ticket's list model
		// taken from the form model.
		return new ActivityRelatedObjectModel
		{
			RelatedObjectType = ActivityRelatedObjectType.WorkTicket,
			WorkTicketListModel = Model.WorkTicketListModel,
		};
	}

	/// <summary>
	/// Both properties are declared non-null but start as null!. The caller must set them before
	/// SetParameter copies them.
	/// </summary>
	public sealed class Parameter : ViewModelBackStackParameter
	{
		public WorkTicketUpdateModel Model { get; set; } = null!;
		public WorkTicketUpdateViewModel WorkTicketUpdateViewModel { get; set; } = null!;
	}
}
