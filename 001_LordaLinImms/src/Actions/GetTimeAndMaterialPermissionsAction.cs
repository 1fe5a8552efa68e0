using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Get permissions for adding and editing activities in case and work ticket apps
/// </summary>
public partial class GetTimeAndMaterialPermissionsAction( IActivityActionDataProvider activityActionDataProvider ) : IDataAction<TimeAndMaterialPermissions>
{
	private readonly IActivityActionDataProvider activityActionDataProvider = activityActionDataProvider ?? throw new ArgumentNullException(nameof(activityActionDataProvider));

	private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<GetTimeAndMaterialPermissionsAction>();

	private const string TypeName = nameof(GetTimeAndMaterialPermissionsAction);

	#region Properties

	public long CaseId { get; init; }

	public long WorkTicketId { get; init; }

	/// <summary>
	/// Optional. When set to a state flagged SrAllowActivityCreate, activity creation can be
	/// allowed even if the case's current state forbids it.
	/// </summary>
	public long? CaseTargetStateId { get; init; }

	public long UserId { get; init; }

	#endregion

	#region Functionality

	public async Task<TimeAndMaterialPermissions> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		if ( this.UserId == 0 )
			throw new InvalidOperationException($"{nameof(this.UserId)}");
		// At least one of the two ids must be non-zero. Zero means "not set" for both.
		if ( this.CaseId == 0 && this.WorkTicketId == 0 )
			throw new InvalidOperationException($"{nameof(this.CaseId)} && {nameof(this.WorkTicketId)}");

		ct.ThrowIfCancellationRequested();

		// Taken before any query, so the logged elapsed time covers the contract, user and
		// permission lookups. Early returns log no completion.
		var totalStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

		this.logger.LogInformation("Executing {TypeName} ...", TypeName);

		#region Determine Contract from Case or Work Ticket

		// When both ids are set, CaseId wins, and the case path is used throughout. A missing row
		// and a row with a null ContractId both give null here.
		var contractId = this.CaseId != 0
			? await dc.Set<SR>().Where(it => it.Id == this.CaseId).Select(it => it.ContractId).FirstOrDefaultAsync(ct)
			: await dc.Set<WT>().Where(it => it.Id == this.WorkTicketId).Select(it => it.ContractId).FirstOrDefaultAsync(ct);
		// An unknown case or ticket, or one without a contract, yields the default permissions
		// instead of an exception.
		if ( (contractId.HasValue) is false )
		{
			this.logger.LogError("Contract not found. Case ID: '{CaseId}', Work Ticket ID: '{WorkTicketId}'", this.CaseId, this.WorkTicketId);

			return TimeAndMaterialPermissions.Default;
		}

		#endregion

		// Unlike a missing contract, a user with no record for this contract is treated as a
		// caller error and throws.
		var user = await dc.GetUserForSyncIdContractAsync(this.UserId, contractId.Value, ct) ?? throw new InvalidOperationException("user");

		TimeAndMaterialPermissions permissions = this.CaseId != 0
			? await this.GetCaseTimeAndMaterialPermissionsAsync(dc, user, ct)
			: await this.GetWorkTicketTimeAndMaterialPermissionsAsync(dc, user, ct);

		this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, Utilities.StopwatchUtils.GetElapsedTime(totalStartTimestamp));

		return permissions;
	}

	/// <summary>
	/// Mirror of the <c>SkCaseDetailPgVm</c> permissions / record existence
	/// derivation for the Case Detail Time &amp; Material page.
	/// </summary>
	private async Task<TimeAndMaterialPermissions> GetCaseTimeAndMaterialPermissionsAsync(
		DataContext dc,
		User user,
		CancellationToken ct)
	{
		var @case = await this.GetCaseAsync(dc, ct);
		if ( @case is null )
		{
			return TimeAndMaterialPermissions.Default;
		}

		var canCreateActivity = await this.GetCanCreateActivityAsync(dc, @case, user, ct);
		var canUpdateCase = user.CanUpdateCase(@case);

		var permissions = new TimeAndMaterialPermissions
		{
			//
			// Activity
			//
			CanUpdateActivity = CalculateCanUpdateCaseActivity(canUpdateCase, @case),
			CanUpdateBillableActivity = CalculateCanUpdateCaseBillableActivity(canUpdateCase, @case),
			CanCreateActivity = CalculateCanCreateCaseActivity(canUpdateCase, canCreateActivity),
			CanCreateBillableActivity = CalculateCanCreateCaseBillableActivity(canUpdateCase, canCreateActivity, @case),
			//
			// Material Usage and Misc. Expenses
			//
			TracksMaterialUsage = CalculateTracksCaseMaterialUsage(@case),
			TracksBillableLabor = CalculateTracksCaseBillableLabor(@case),
			TracksMiscellaneousExpenses = CalculateTracksCaseMiscellaneousExpenses(@case),
			CanUpdateMaterialUsage = CalculateCanUpdateCaseMaterialUsage(canUpdateCase, @case),
			CanUpdateMiscellaneousExpenses = CalculateCanUpdateCaseMiscellaneousExpenses(canUpdateCase, @case),
			//
			// Case-only
			//
			AreActivitiesForTargetState = CalculateAreActivitiesForTargetState(canUpdateCase, canCreateActivity, @case)
		};

		// The existence flags are filled after the permissions, so they are reported even when
		// every permission is false.
		var records = await this.GetCaseRecordExistenceAsync(dc, ct);
		permissions.HasMaterialUsageRecords = records.HasMaterialUsageRecords;
		permissions.HasActivityRecords = records.HasActivityRecords;
		permissions.HasBillableActivityRecords = records.HasBillableActivityRecords;
		permissions.HasMiscellaneousUsageRecords = records.HasMiscellaneousUsageRecords;

		return permissions;
	}

	/// <summary>
	/// Mirror of the <c>SkWorkTicketDetailPgVm</c> permissions / record
	/// existence derivation for the Work Ticket Detail Time &amp; Material page.
	/// </summary>
	private async Task<TimeAndMaterialPermissions> GetWorkTicketTimeAndMaterialPermissionsAsync(
		DataContext dc,
		User user,
		CancellationToken ct)
	{
		var workTicket = await this.GetWorkTicketAsync(dc, ct);
		// The ticket must have a loaded Sr and a SrId. The case is then fetched separately so its
		// own Allows* flags are combined with the ticket's.
		if ( workTicket is null || workTicket.Sr is null || workTicket.SrId.HasValue is false )
		{
			return TimeAndMaterialPermissions.Default;
		}

		var @case = await CaseQueries.GetCaseAsync(dc, workTicket.SrId.Value, ct);
		if ( @case is null )
		{
			return TimeAndMaterialPermissions.Default;
		}

		// Activity creation is checked against the ticket's loaded Sr, while the billable and
		// tracking checks below use the separately fetched case.
		var canCreateActivity = await this.GetCanCreateActivityAsync(dc, workTicket.Sr, user, ct);
		var canUpdateWorkTicket = user.CanUpdateWorkTicket(workTicket);

		var permissions = new TimeAndMaterialPermissions
		{
			//
			// Activity
			//
			CanUpdateActivity = canUpdateWorkTicket,
			CanUpdateBillableActivity = CalculateCanUpdateWtBillableActivity(canUpdateWorkTicket, workTicket),
			CanCreateActivity = CalculateCanCreateWtActivity(canUpdateWorkTicket, canCreateActivity),
			CanCreateBillableActivity = CalculateCanCreateWtBillableActivity(canUpdateWorkTicket, canCreateActivity, workTicket, @case),
			//
			// Material Usage and Misc. Expenses
			//
			TracksMaterialUsage = CalculateTracksWtMaterialUsage(workTicket, @case),
			TracksBillableLabor = CalculateTracksWtBillableLabor(workTicket, @case),
			TracksMiscellaneousExpenses = CalculateTracksWtMiscellaneousExpenses(workTicket, @case),
			CanUpdateMaterialUsage = CalculateCanUpdateWtMaterialUsage(canUpdateWorkTicket, workTicket, @case),
			CanUpdateMiscellaneousExpenses = CalculateCanUpdateWtMiscellaneousExpenses(canUpdateWorkTicket, workTicket, @case)
		};

		// NOTE: work ticket has no target-state option
		//       (see SkWorkTicketDetailPgVm and WorkTicketDetailPgVm).
		var records = await this.GetWorkTicketRecordExistenceAsync(dc, ct);
		// The ticket's own records are reported here, not the case's.
		permissions.HasMaterialUsageRecords = records.HasMaterialUsageRecords;
		permissions.HasActivityRecords = records.HasActivityRecords;
		permissions.HasBillableActivityRecords = records.HasBillableActivityRecords;
		permissions.HasMiscellaneousUsageRecords = records.HasMiscellaneousUsageRecords;

		return permissions;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Mirror of the activity-category check in <c>SkCaseDetailPgVm</c>'s
	/// <c>private static bool GetCanCreateActivity(User, SR?, SRState?)</c>:
	/// the user CAN create activity only if the user has create-activity
	/// permission for at least one activity category.
	/// </summary>
	private async Task<bool> GetCanCreateActivityAsync(DataContext dc, SR? @case, User user, CancellationToken ct)
	{
		// Passing null asks for the create-activity permission without restricting contracts. The
		// count check then requires at least one enabled category; with none, activity can never
		// be created.
		var canCreateActivity = user.CanCreateActivity(contractId: null)
			&& await this.GetActivityCategoryCountAsync(ct) > 0;

		// Without a case, only the user-level check and the category count apply.
		if ( @case is null )
		{
			return canCreateActivity;
		}

		// NOTE from SkCaseDetailPgVm:
		//
		// SR doesn't allow activity or we allow the target state to,
		// SR has a contract which the user has permission to create activity for.
		if ( @case.Contract is null )
		{
			// A case whose Contract is not loaded or is absent never allows activity creation,
			// whatever the user's rights.
			return false;
		}

		// The state table is queried only when a target state was supplied. An id that matches no
		// state counts as "does not allow".
		var targetStateAllowsActivity = this.CaseTargetStateId.HasValue
			&& await GetCaseStateAllowsActivityAsync(dc, this.CaseTargetStateId.Value, ct);

		// The case's current state or the requested target state is enough. Either one lets
		// activity creation through.
		var doesCaseOrTargetStateAllowActivity = @case.AllowsActivity() || targetStateAllowsActivity;

		return canCreateActivity
			&& doesCaseOrTargetStateAllowActivity
			&& @case.ContractId.HasValue
			&& user.CanCreateActivity(@case.ContractId.Value);
	}

	/// <summary>
	/// Execution-time count of the enabled activity categories that go with a case, billable or
	/// not, mirroring <c>SkCaseDetailPgVm.GetActivityCategoryCount()</c>.
	/// </summary>
	private Task<int> GetActivityCategoryCountAsync(CancellationToken ct)
	{
		return this.activityActionDataProvider.GetActivityCategoriesCountAsync(
			showActivityContract: false,
			billableOnly: false,
			ct);
	}

	private Task<SR?> GetCaseAsync(DataContext dc, CancellationToken ct)
	{
		return CaseQueries.GetCaseAsync(dc, this.CaseId, ct);
	}

	private Task<WT?> GetWorkTicketAsync(DataContext dc, CancellationToken ct)
	{
		return WorkTicketQueries.GetWorkTicketAsync(dc, this.WorkTicketId, ct);
	}

	/// <summary>
	/// Mirror of <c>View/States/LogicalStates.cs</c>
	/// <c>CaseTargetStateSQL()</c>:
	/// SRStates.Any(it ⇒ it.Id == ID && it.Logicals.Any(it ⇒ it.Kind == SRAllowActivityCreate)).
	/// </summary>
	private static Task<bool> GetCaseStateAllowsActivityAsync(DataContext dc, long id, CancellationToken ct)
	{
		// Kind is stored as the enum's EnumMember string, so the comparison is against that
		// string, not the enum value. A state with null Logicals never matches.
		return dc.Set<SRState>().AnyAsync(
			it => it.Id == id
			&& it.Logicals != null
			&& it.Logicals.Any(logicalState => logicalState.Kind == SRLogicalStateType.SrAllowActivityCreate.GetEnumMemberAttributeValue()),
			ct);
	}

	private Task<TimeAndMaterialRecordExistence> GetCaseRecordExistenceAsync(DataContext dc, CancellationToken ct)
	{
		return GetRecordExistenceAsync(dc, update => update.SrId == this.CaseId, activity => activity.SrId == this.CaseId, ct);
	}

	private Task<TimeAndMaterialRecordExistence> GetWorkTicketRecordExistenceAsync(DataContext dc, CancellationToken ct)
	{
		return GetRecordExistenceAsync(dc, update => update.WtId == this.WorkTicketId, activity => activity.WtId == this.WorkTicketId, ct);
	}

	/// <summary>
	/// The same records the case and work ticket containers count: enabled usages on the entity's
	/// case or ticket updates, enabled activities, and activities whose billable labor is enabled.
	/// </summary>
	private static async Task<TimeAndMaterialRecordExistence> GetRecordExistenceAsync(
		DataContext dc,
		Expression<Func<ImmsEntityUpdate, bool>> updateFilter,
		Expression<Func<Activity, bool>> activityFilter,
		CancellationToken ct)
	{
		var updates = dc.Set<ImmsEntityUpdate>()
			.Where(it => it.GetType() == typeof(SRUpdate) || it.GetType() == typeof(WTUpdate))
			.Where(updateFilter);
		var activities = dc.Set<Activity>().Where(activityFilter);

		return new TimeAndMaterialRecordExistence
		{
			HasMaterialUsageRecords = await updates
				.Join(dc.Set<MaterialUsage>().Where(it => !it.Disabled), update => update.Id, usage => usage.UpdateId, (_, usage) => usage.Id)
				.AnyAsync(ct),
			HasMiscellaneousUsageRecords = await updates
				.Join(dc.Set<MiscellaneousUsage>().Where(it => !it.Disabled), update => update.Id, usage => usage.UpdateId, (_, usage) => usage.Id)
				.AnyAsync(ct),
			HasActivityRecords = await activities.Where(it => !it.Disabled).AnyAsync(ct),
			HasBillableActivityRecords = await activities
				.Where(it => it.BillableLaborId.HasValue)
				.Join(dc.Set<BillableLabor>().Where(it => !it.Disabled), activity => activity.BillableLaborId, billableLabor => billableLabor.Id, (activity, _) => activity.Id)
				.AnyAsync(ct),
		};
	}

	#endregion

	#region Permission Calculations

	// NOTE(port): the derivations below are verbatim ports of the
	//             SkCaseDetailPgVm / SkWorkTicketDetailPgVm page-property
	//             expressions. Parenthesized `&`/`||` mixes are transcribed
	//             exactly as written upstream.

	//
	// Case
	//

	private static bool CalculateCanUpdateCaseActivity(bool canUpdateCase, SR @case)
	{
		return canUpdateCase && @case.AllowsActivity();
	}

	private static bool CalculateCanUpdateCaseBillableActivity(bool canUpdateCase, SR @case)
	{
		return canUpdateCase && @case.AllowsBillableLaborActions;
	}

	private static bool CalculateCanCreateCaseActivity(bool canUpdateCase, bool canUserCreateActivity)
	{
		// Non-short-circuit `&` on two bools already computed gives the same result as `&&`.
		// Because `&` binds tighter than `&&`, the other expressions below read as (a & b) && c.
		return canUpdateCase & canUserCreateActivity;
	}

	private static bool CalculateCanCreateCaseBillableActivity(bool canUpdateCase, bool canUserCreateActivity, SR @case)
	{
		return canUpdateCase & canUserCreateActivity
			&& @case.AllowsBillableLaborActions;
	}

	private static bool CalculateTracksCaseMaterialUsage(SR @case)
	{
		// A case without a loaded contract tracks nothing. The same applies to the two checks
		// below.
		return @case.Contract?.TrackMaterialUsage ?? false;
	}

	private static bool CalculateTracksCaseBillableLabor(SR @case)
	{
		return @case.Contract?.TrackBillableLabor ?? false;
	}

	private static bool CalculateTracksCaseMiscellaneousExpenses(SR @case)
	{
		return @case.Contract?.TrackMiscellaneousExpenses ?? false;
	}

	private static bool CalculateCanUpdateCaseMaterialUsage(bool canUpdateCase, SR @case)
	{
		// A case closed under T&M with enforced funding blocks material usage edits, even when
		// consumable actions are allowed.
		return canUpdateCase
			&& @case.AllowsConsumableActions
			&& (@case.IsClosedStatusTmAndEnforcedFunding is false);
	}

	private static bool CalculateCanUpdateCaseMiscellaneousExpenses(bool canUpdateCase, SR @case)
	{
		// The same closed-with-enforced-funding rule as for material usage applies to misc.
		// expenses.
		return canUpdateCase
			&& @case.AllowsMiscExpenseActions
			&& (@case.IsClosedStatusTmAndEnforcedFunding is false);
	}

	/// <summary>
	/// True only when the user could create activity but the case itself does not allow it. In that
	/// case creation depends on the target state passed in CaseTargetStateId.
	/// </summary>
	private static bool CalculateAreActivitiesForTargetState(bool canUpdateCase, bool canUserCreateActivity, SR @case)
	{
		return canUpdateCase & canUserCreateActivity
			&& (@case.AllowsActivity() is false);
	}

	//
	// Work Ticket
	//

	private static bool CalculateCanUpdateWtBillableActivity(bool canUpdateWorkTicket, WT workTicket)
	{
		// NOTE from SkWorkTicketDetailPgVm: workTicket.AllowsBillableLaborActions
		return canUpdateWorkTicket && workTicket.AllowsBillableLaborActions;
	}

	private static bool CalculateCanCreateWtActivity(bool canUpdateWorkTicket, bool canUserCreateActivity)
	{
		return canUpdateWorkTicket & canUserCreateActivity;
	}

	/// <summary>
	/// Billable creation needs billable labor allowed on both the ticket and its case, plus the
	/// user-level and activity checks.
	/// </summary>
	private static bool CalculateCanCreateWtBillableActivity(bool canUpdateWorkTicket, bool canUserCreateActivity, WT workTicket, SR @case)
	{
		// NOTE from SkWorkTicketDetailPgVm: [AT] && CaseDtl?.AllowsBillableLaborActions ?? false
		return canUpdateWorkTicket & canUserCreateActivity
			&& (workTicket.AllowsBillableLaborActions && @case.AllowsBillableLaborActions);
	}

	/// <summary>
	/// Tracking on a ticket needs the contract flag and the allow flag on both the ticket and its
	/// case. A ticket therefore never tracks more than its case permits.
	/// </summary>
	private static bool CalculateTracksWtMaterialUsage(WT workTicket, SR @case)
	{
		// NOTE from SkWorkTicketDetailPgVm:
		//
		// if case `AllowsConsumableActions` was false then so should a work ticket
		return (workTicket.Contract?.TrackMaterialUsage ?? false)
			&& (workTicket.AllowsConsumableActions && @case.AllowsConsumableActions);
	}

	private static bool CalculateTracksWtBillableLabor(WT workTicket, SR @case)
	{
		// NOTE from SkWorkTicketDetailPgVm:
		//
		// if case `AllowsBillableLaborActions` was false then so should a work ticket
		return (workTicket.Contract?.TrackBillableLabor ?? false)
			&& (workTicket.AllowsBillableLaborActions && @case.AllowsBillableLaborActions);
	}

	private static bool CalculateTracksWtMiscellaneousExpenses(WT workTicket, SR @case)
	{
		// NOTE from SkWorkTicketDetailPgVm:
		//
		// if case `AllowsMiscExpenseActions` was false then so should a work ticket
		return (workTicket.Contract?.TrackMiscellaneousExpenses ?? false)
			&& (workTicket.AllowsMiscExpenseActions && @case.AllowsMiscExpenseActions);
	}

	/// <summary>
	/// Both the ticket and its case must allow consumables. The closed-with-enforced-funding check
	/// applies only to the ticket's own status.
	/// </summary>
	private static bool CalculateCanUpdateWtMaterialUsage(bool canUpdateWorkTicket, WT workTicket, SR @case)
	{
		// NOTE from SkWorkTicketDetailPgVm: [AT] && CaseDtl?.AllowsConsumableActions ?? false
		return canUpdateWorkTicket
			&& workTicket.AllowsConsumableActions
			&& (workTicket.IsClosedStatusTmAndEnforcedFunding is false)
			&& @case.AllowsConsumableActions;
	}

	/// <summary>
	/// This follows the same pattern as material usage, using the misc-expense flags.
	/// </summary>
	private static bool CalculateCanUpdateWtMiscellaneousExpenses(bool canUpdateWorkTicket, WT workTicket, SR @case)
	{
		return canUpdateWorkTicket
			&& workTicket.AllowsMiscExpenseActions
			&& (workTicket.IsClosedStatusTmAndEnforcedFunding is false)
			&& @case.AllowsMiscExpenseActions;
	}

	#endregion

	/// <summary>
	/// Carries the four existence flags that are copied onto the returned permissions.
	/// </summary>
	private sealed class TimeAndMaterialRecordExistence
	{
		public bool HasMaterialUsageRecords { get; init; }

		public bool HasActivityRecords { get; init; }

		public bool HasBillableActivityRecords { get; init; }

		public bool HasMiscellaneousUsageRecords { get; init; }
	}
}
