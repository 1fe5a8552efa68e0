/*
 * Activity list for a single work ticket, selected by WorkTicketId. The base class calls these
 * overrides to get the related ticket model, the ticket's contract id and its activities, each
 * read untracked through the given context.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public abstract class BaseWorkTicketActivityListViewModel : BaseActivityListViewModel, IRefreshableWorkTicketTimeAndMaterialsViewModel
{
	protected BaseWorkTicketActivityListViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession, IAnalyticsManager analyticsManager, IDataActionExecutor dataActionExecutor)
		: base(navigator, hasUserSession, analyticsManager, dataActionExecutor)
	{
	}

	public long WorkTicketId { get; set; }

	protected override async Task<ActivityRelatedObjectModel?> GetActivityRelatedObjectModel(DataContext dc, CancellationToken ct)
	{
		var result = new ActivityRelatedObjectModel { RelatedObjectType = ActivityRelatedObjectType.WorkTicket };

		// Looks up the ticket's list model; if no ticket has this id, WorkTicketListModel ends up
		// null while the related type stays WorkTicket.
		var workTicket = await dc!.Set<WT>().GetWorkTicketList().Where(it => it.Id == WorkTicketId).AsNoTrackingWithIdentityResolution().Select(it => new WorkTicketListModel(it)).FirstOrDefaultAsync(ct);

		result.WorkTicketListModel = workTicket;

		return result;
	}

	/// <summary>
	/// Reloads the activity models through the base class; only dc and ct are passed on.
	/// </summary>
	public Task RefreshAsync(DataContext dc, WT workTicket, User? currentUser, CancellationToken ct = default)
	{
		return UpdateActivityModelsForEntityAsync(dc, ct);
	}

	protected override Task<long> GetContractId(DbContext dc, CancellationToken ct)
	{
		// Tickets with no ContractId are filtered out, so both a missing ticket and a ticket
		// without a contract yield 0.
		return dc.Set<WT>().Where(it => it.Id == WorkTicketId && it.ContractId != null).Select(it => it.ContractId!.Value).FirstOrDefaultAsync(ct);
	}

	protected override Task<List<Activity>> GetActivitiesForEntity(DbContext dc, CancellationToken ct)
	{
		// Disabled activities are excluded; only activities whose WtId matches this ticket are
		// loaded.
		return dc.Set<Activity>()
			.GetActivityDetails().Where(it => it.WtId == WorkTicketId && !it.Disabled)
			.AsNoTrackingWithIdentityResolution()
			.ToListAsync(ct);
	}
}
