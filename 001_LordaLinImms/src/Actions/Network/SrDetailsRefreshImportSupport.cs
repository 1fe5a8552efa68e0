/*
 * Prepares and applies a targeted refresh of service request details in the local EF Core
 * database. BuildEssentialSrRelationCleanupPlan reads the mobile payload and records which child
 * collections each case, work ticket and device issue actually carries, so
 * RemoveEssentialRelationsPresentInPayloadAsync deletes only those local child rows before fresh
 * ones are written. DetachUnsupportedTargetedRelations takes other nested relations out of the DTO
 * graph, setting them to null in the payload, and keeps them in dictionaries keyed by owner sync
 * id. RemoveUnsupportedTargetedRelationsAsync clears the matching link rows, and
 * RestoreUnsupportedTargetedRelationsAsync imports the referenced entities and rebuilds the links
 * for owners already stored locally. Every database step maps server sync ids to local primary
 * keys through ResolveLocalIdMapAsync and works in chunks of AppConstants.SqliteInChunkSize ids.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using System.Linq.Expressions;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Stateless: every member is static, and all data passes through the plan record, the
/// detached-relations record and the DataContext argument.
/// </summary>
internal static class SrDetailsRefreshImportSupport
{
	/// <summary>
	/// Each collection holds distinct positive server sync ids of owners whose payload carried that
	/// child collection, even as an empty list. A listed owner has its local rows of that kind
	/// deleted. An owner that is left out keeps its rows untouched.
	/// </summary>
	internal sealed record EssentialSrRelationCleanupPlan(
		IReadOnlyCollection<long> CaseSyncIdsWithDeviceIssues,
		IReadOnlyCollection<long> CaseSyncIdsWithFormTasks,
		IReadOnlyCollection<long> CaseSyncIdsWithSymptoms,
		IReadOnlyCollection<long> CaseSyncIdsWithInitialSymptoms,
		IReadOnlyCollection<long> CaseSyncIdsWithAssignees,
		IReadOnlyCollection<long> CaseSyncIdsWithSubscribers,
		IReadOnlyCollection<long> CaseSyncIdsWithChoiceFields,
		IReadOnlyCollection<long> CaseSyncIdsWithDoubleFields,
		IReadOnlyCollection<long> CaseSyncIdsWithFileFields,
		IReadOnlyCollection<long> CaseSyncIdsWithLongFields,
		IReadOnlyCollection<long> CaseSyncIdsWithStringFields,
		IReadOnlyCollection<long> CaseSyncIdsWithTimeFields,
		IReadOnlyCollection<long> WorkTicketSyncIdsWithAssignees,
		IReadOnlyCollection<long> WorkTicketSyncIdsWithTasks,
		IReadOnlyCollection<long> WorkTicketSyncIdsWithFormTasks,
		IReadOnlyCollection<long> DeviceIssueSyncIdsWithSymptoms,
		IReadOnlyCollection<long> InitialDeviceIssueSyncIdsWithSymptoms);

	/// <summary>
	/// Each map is keyed by the sync id of the owning row. The two location type maps hold one type
	/// per key, while the others hold lists deduplicated by item sync id.
	/// </summary>
	internal sealed record DetachedRelations(
		IReadOnlyDictionary<long, IReadOnlyCollection<Person_DTO>> PersonNotificationSubscribersByCaseSyncId,
		IReadOnlyDictionary<long, LocationType_DTO> LocationTypesByLocationSyncId,
		IReadOnlyDictionary<long, LocationType_DTO> SourceRuleLocationTypesByCaseSyncId,
		IReadOnlyDictionary<long, IReadOnlyCollection<Location_DTO>> PmRuleLocationsByRuleSyncId,
		IReadOnlyDictionary<long, IReadOnlyCollection<Contract_DTO>> WorkFormContractsByWorkFormSyncId,
		IReadOnlyDictionary<long, IReadOnlyCollection<WorkFormCategory_DTO>> WorkFormCategoriesByWorkFormSyncId,
		IReadOnlyDictionary<long, IReadOnlyCollection<DeviceType_DTO>> WorkFormDeviceTypesByWorkFormSyncId);

	/// <summary>
	/// True when at least one of the seven maps has an entry. With all maps empty, both removal and
	/// restore have nothing to do.
	/// </summary>
	internal static bool HasDetachedRelations(DetachedRelations detachedRelations) =>
		detachedRelations.PersonNotificationSubscribersByCaseSyncId.Count > 0 ||
		detachedRelations.LocationTypesByLocationSyncId.Count > 0 ||
		detachedRelations.SourceRuleLocationTypesByCaseSyncId.Count > 0 ||
		detachedRelations.PmRuleLocationsByRuleSyncId.Count > 0 ||
		detachedRelations.WorkFormContractsByWorkFormSyncId.Count > 0 ||
		detachedRelations.WorkFormCategoriesByWorkFormSyncId.Count > 0 ||
		detachedRelations.WorkFormDeviceTypesByWorkFormSyncId.Count > 0;

	internal static EssentialSrRelationCleanupPlan BuildEssentialSrRelationCleanupPlan(
		MobileListResult<SR_MDTO> result,
		bool treatAllCaseRelationsAsPresent = false)
	{
		// A blank result yields seventeen empty lists, so the later removal step deletes nothing.
		if (SrDetailsRefreshPayloadSanitizer.IsBlank(result))
		{
			return new EssentialSrRelationCleanupPlan(
				[],
				[],
				[],
				[],
				[],
				[],
				[],
				[],
				[],
				[],
				[],
				[],
				[],
				[],
				[],
				[],
				[]);
		}

		var caseSyncIdsWithDeviceIssues = new HashSet<long>();
		var caseSyncIdsWithFormTasks = new HashSet<long>();
		var caseSyncIdsWithSymptoms = new HashSet<long>();
		var caseSyncIdsWithInitialSymptoms = new HashSet<long>();
		var caseSyncIdsWithAssignees = new HashSet<long>();
		var caseSyncIdsWithSubscribers = new HashSet<long>();
		var caseSyncIdsWithChoiceFields = new HashSet<long>();
		var caseSyncIdsWithDoubleFields = new HashSet<long>();
		var caseSyncIdsWithFileFields = new HashSet<long>();
		var caseSyncIdsWithLongFields = new HashSet<long>();
		var caseSyncIdsWithStringFields = new HashSet<long>();
		var caseSyncIdsWithTimeFields = new HashSet<long>();
		var workTicketSyncIdsWithAssignees = new HashSet<long>();
		var workTicketSyncIdsWithTasks = new HashSet<long>();
		var workTicketSyncIdsWithFormTasks = new HashSet<long>();
		var deviceIssueSyncIdsWithSymptoms = new HashSet<long>();
		var initialDeviceIssueSyncIdsWithSymptoms = new HashSet<long>();

		// Null entries, entries with Id <= 0 and reference-only entries are skipped, so they never
		// cause local rows to be deleted.
		foreach (var serviceRequest in result.Data.Where(it => it != null && it.Id > 0 && !it.ReferenceOnly))
		{
			// The test is null versus non-null, not empty versus non-empty. A null collection
			// leaves stored rows alone, while an empty list still schedules deletion and so clears
			// the relation. treatAllCaseRelationsAsPresent forces only these case-level lists; the
			// work ticket and device issue lists below ignore it.
			if (treatAllCaseRelationsAsPresent || serviceRequest.Devices != null)
				caseSyncIdsWithDeviceIssues.Add(serviceRequest.Id);

			if (treatAllCaseRelationsAsPresent || serviceRequest.FormTasks != null)
				caseSyncIdsWithFormTasks.Add(serviceRequest.Id);

			if (treatAllCaseRelationsAsPresent || serviceRequest.Symptoms != null)
				caseSyncIdsWithSymptoms.Add(serviceRequest.Id);

			if (treatAllCaseRelationsAsPresent || serviceRequest.InitialSymptoms != null)
				caseSyncIdsWithInitialSymptoms.Add(serviceRequest.Id);

			if (treatAllCaseRelationsAsPresent || serviceRequest.Assigned != null)
				caseSyncIdsWithAssignees.Add(serviceRequest.Id);

			if (treatAllCaseRelationsAsPresent || serviceRequest.PersonNotificationSubscribers != null)
				caseSyncIdsWithSubscribers.Add(serviceRequest.Id);

			// A non-null CustomFieldValues marks all six typed attribute kinds as present. For
			// example, case 42 with CustomFieldValues = [] and StringFields = null is still added
			// to every attribute list, and all of its attribute rows are cleared.
			var hasAttributePayload = serviceRequest.CustomFieldValues != null;
			if (treatAllCaseRelationsAsPresent || hasAttributePayload || serviceRequest.ChoiceFields != null)
				caseSyncIdsWithChoiceFields.Add(serviceRequest.Id);

			if (treatAllCaseRelationsAsPresent || hasAttributePayload || serviceRequest.DoubleFields != null)
				caseSyncIdsWithDoubleFields.Add(serviceRequest.Id);

			if (treatAllCaseRelationsAsPresent || hasAttributePayload || serviceRequest.FileFields != null)
				caseSyncIdsWithFileFields.Add(serviceRequest.Id);

			if (treatAllCaseRelationsAsPresent || hasAttributePayload || serviceRequest.LongFields != null)
				caseSyncIdsWithLongFields.Add(serviceRequest.Id);

			if (treatAllCaseRelationsAsPresent || hasAttributePayload || serviceRequest.StringFields != null)
				caseSyncIdsWithStringFields.Add(serviceRequest.Id);

			if (treatAllCaseRelationsAsPresent || hasAttributePayload || serviceRequest.TimeFields != null)
				caseSyncIdsWithTimeFields.Add(serviceRequest.Id);

			// Only issues that carry a Symptoms collection are listed, so issues without one keep
			// their stored symptoms.
			foreach (var issue in serviceRequest.Devices?.Where(it => it != null && it.Id > 0 && it.Symptoms != null) ?? [])
				deviceIssueSyncIdsWithSymptoms.Add(issue.Id);

			// Initial device issues go into their own set, because their symptoms are removed from
			// a different table by a different foreign key.
			foreach (var issue in serviceRequest.InitialDeviceIssues?.Where(it => it != null && it.Id > 0 && it.Symptoms != null) ?? [])
				initialDeviceIssueSyncIdsWithSymptoms.Add(issue.Id);

			// Nested tickets use the same filter as cases: a positive Id and not reference-only.
			foreach (var workTicket in serviceRequest.WorkTickets?.Where(it => it != null && it.Id > 0 && !it.ReferenceOnly) ?? [])
			{
				if (workTicket.Assigned != null)
					workTicketSyncIdsWithAssignees.Add(workTicket.Id);

				if (workTicket.Tasks != null)
					workTicketSyncIdsWithTasks.Add(workTicket.Id);

				// Only the WT_MDTO subtype exposes FormTasks, so tickets of any other runtime type
				// never enter the form-task list.
				if (workTicket is WT_MDTO { FormTasks: not null })
					workTicketSyncIdsWithFormTasks.Add(workTicket.Id);

				// Issues reached through a ticket's devices share the case-level issue set. The
				// HashSet stores an issue id once even when it appears both under the case and
				// under a ticket.
				foreach (var issue in workTicket.Devices?
					.Select(it => it?.DeviceIssue)
					.Where(it => it != null && it.Id > 0 && it.Symptoms != null)
					?? [])
				{
					deviceIssueSyncIdsWithSymptoms.Add(issue.Id);
				}
			}
		}

		// The HashSets are copied into arrays, so the plan is detached from later changes to the
		// sets.
		return new EssentialSrRelationCleanupPlan(
			caseSyncIdsWithDeviceIssues.ToArray(),
			caseSyncIdsWithFormTasks.ToArray(),
			caseSyncIdsWithSymptoms.ToArray(),
			caseSyncIdsWithInitialSymptoms.ToArray(),
			caseSyncIdsWithAssignees.ToArray(),
			caseSyncIdsWithSubscribers.ToArray(),
			caseSyncIdsWithChoiceFields.ToArray(),
			caseSyncIdsWithDoubleFields.ToArray(),
			caseSyncIdsWithFileFields.ToArray(),
			caseSyncIdsWithLongFields.ToArray(),
			caseSyncIdsWithStringFields.ToArray(),
			caseSyncIdsWithTimeFields.ToArray(),
			workTicketSyncIdsWithAssignees.ToArray(),
			workTicketSyncIdsWithTasks.ToArray(),
			workTicketSyncIdsWithFormTasks.ToArray(),
			deviceIssueSyncIdsWithSymptoms.ToArray(),
			initialDeviceIssueSyncIdsWithSymptoms.ToArray());
	}

	/// <summary>
	/// This method changes the payload: every relation it records is set to null on its DTO. Only
	/// null entries are filtered here, and the helpers skip owners with Id &lt;= 0.
	/// </summary>
	internal static DetachedRelations DetachUnsupportedTargetedRelations(MobileListResult<SR_MDTO> result)
	{
		if (SrDetailsRefreshPayloadSanitizer.IsBlank(result))
		{
			return new DetachedRelations(
				new Dictionary<long, IReadOnlyCollection<Person_DTO>>(),
				new Dictionary<long, LocationType_DTO>(),
				new Dictionary<long, LocationType_DTO>(),
				new Dictionary<long, IReadOnlyCollection<Location_DTO>>(),
				new Dictionary<long, IReadOnlyCollection<Contract_DTO>>(),
				new Dictionary<long, IReadOnlyCollection<WorkFormCategory_DTO>>(),
				new Dictionary<long, IReadOnlyCollection<DeviceType_DTO>>());
		}

		var personNotificationSubscribersByCaseSyncId = new Dictionary<long, IReadOnlyCollection<Person_DTO>>();
		var locationTypesByLocationSyncId = new Dictionary<long, LocationType_DTO>();
		var sourceRuleLocationTypesByCaseSyncId = new Dictionary<long, LocationType_DTO>();
		var pmRuleLocationsByRuleSyncId = new Dictionary<long, IReadOnlyCollection<Location_DTO>>();
		var workFormContractsByWorkFormSyncId = new Dictionary<long, IReadOnlyCollection<Contract_DTO>>();
		var workFormCategoriesByWorkFormSyncId = new Dictionary<long, IReadOnlyCollection<WorkFormCategory_DTO>>();
		var workFormDeviceTypesByWorkFormSyncId = new Dictionary<long, IReadOnlyCollection<DeviceType_DTO>>();

		foreach (var serviceRequest in result.Data.Where(it => it != null))
		{
			// The top-level location and source rule type are detached explicitly. Detaching sets
			// Type or SourceRuleLocationType to null, so if the walker reaches the same object
			// again, the guard returns early and the stored entry is not overwritten.
			DetachLocationType(locationTypesByLocationSyncId, serviceRequest.Location);
			DetachSourceRuleLocationType(sourceRuleLocationTypesByCaseSyncId, serviceRequest);
			foreach (var workTicket in serviceRequest.WorkTickets ?? [])
				DetachLocationType(locationTypesByLocationSyncId, workTicket?.Location);

			// The callback gets each value the walker yields and returns true for every node. The
			// if/else chain and the switch are independent, so a value can match one branch in
			// each.
			DataModelWalker.Walk(serviceRequest, (value, _) =>
			{
				if (value is SR_MDTO caseDto && caseDto.Id > 0 && caseDto.PersonNotificationSubscribers != null)
				{
					// If the same case sync id turns up in more than one place, the subscriber
					// lists are united by person Id, and entries already stored win.
					MergeBySyncId(personNotificationSubscribersByCaseSyncId, caseDto.Id, caseDto.PersonNotificationSubscribers);
					caseDto.PersonNotificationSubscribers = null;
				}
				else if (value is SR_DTO targetedCaseDto && targetedCaseDto.Id > 0 && targetedCaseDto.SourceRuleLocationType != null)
				{
					DetachSourceRuleLocationType(sourceRuleLocationTypesByCaseSyncId, targetedCaseDto);
				}

				switch (value)
				{
					case Location_DTO locationDto:
						DetachLocationType(locationTypesByLocationSyncId, locationDto);
						break;
					case PMRule_DTO pmRuleDto:
						if (pmRuleDto.Id > 0 && pmRuleDto.Locations != null)
						{
							MergeBySyncId(pmRuleLocationsByRuleSyncId, pmRuleDto.Id, pmRuleDto.Locations);
							pmRuleDto.Locations = null;
						}
						break;
					case WorkForm_DTO workFormDto:
						if (workFormDto.Id > 0)
						{
							if (workFormDto.Contracts != null)
							{
								// Contract links are unwrapped to their Contract, and links with a
								// null contract or Id <= 0 are dropped. Contracts is set to null
								// even when nothing valid was kept.
								MergeBySyncId(
									workFormContractsByWorkFormSyncId,
									workFormDto.Id,
									workFormDto.Contracts
										.Where(it => it?.Contract is { Id: > 0 })
										.Select(it => it.Contract!));
								workFormDto.Contracts = null;
							}

							if (workFormDto.Categories != null)
							{
								MergeBySyncId(workFormCategoriesByWorkFormSyncId, workFormDto.Id, workFormDto.Categories);
								workFormDto.Categories = null;
							}

							if (workFormDto.DeviceTypes != null)
							{
								// Device type links are unwrapped the same way as contracts, so
								// only DeviceType DTOs with a positive Id are stored.
								MergeBySyncId(
									workFormDeviceTypesByWorkFormSyncId,
									workFormDto.Id,
									workFormDto.DeviceTypes
										.Where(it => it?.DeviceType is { Id: > 0 })
										.Select(it => it.DeviceType!));
								workFormDto.DeviceTypes = null;
							}
						}
						break;
				}

				return true;
			});
		}

		return new DetachedRelations(
			personNotificationSubscribersByCaseSyncId,
			locationTypesByLocationSyncId,
			sourceRuleLocationTypesByCaseSyncId,
			pmRuleLocationsByRuleSyncId,
			workFormContractsByWorkFormSyncId,
			workFormCategoriesByWorkFormSyncId,
			workFormDeviceTypesByWorkFormSyncId);
	}

	/// <summary>
	/// Unlike MergeBySyncId, the indexer overwrites the entry, so the last location seen with a
	/// given sync id decides its type.
	/// </summary>
	private static void DetachLocationType(IDictionary<long, LocationType_DTO> locationTypesByLocationSyncId, Location_DTO? locationDto)
	{
		if (locationDto == null || locationDto.Id <= 0 || locationDto.Type == null)
			return;

		locationTypesByLocationSyncId[locationDto.Id] = locationDto.Type;
		locationDto.Type = null;
	}

	/// <summary>
	/// Keyed by the case's sync id; a case with Id &lt;= 0 or no source rule type is left
	/// untouched.
	/// </summary>
	private static void DetachSourceRuleLocationType(IDictionary<long, LocationType_DTO> sourceRuleLocationTypesByCaseSyncId, SR_DTO? srDto)
	{
		if (srDto == null || srDto.Id <= 0 || srDto.SourceRuleLocationType == null)
			return;

		sourceRuleLocationTypesByCaseSyncId[srDto.Id] = srDto.SourceRuleLocationType;
		srDto.SourceRuleLocationType = null;
	}

	/// <summary>
	/// Deletes every stored link row for the PM rules and work forms that appear as keys in the
	/// detached maps. Owners not stored locally are skipped. Subscribers and location types are not
	/// touched here; their restore methods handle them.
	/// </summary>
	internal static async Task RemoveUnsupportedTargetedRelationsAsync(
		DataContext dc,
		DetachedRelations detachedRelations,
		CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(detachedRelations);

		await RemoveCompositeRelationsAsync<PMRule, PMRuleLocation>(
			dc,
			detachedRelations.PmRuleLocationsByRuleSyncId.Keys,
			it => it.RuleId,
			ct);

		await RemoveCompositeRelationsAsync<WorkForm, ContractWorkForm>(
			dc,
			detachedRelations.WorkFormContractsByWorkFormSyncId.Keys,
			it => it.WorkFormId,
			ct);

		await RemoveCompositeRelationsAsync<WorkForm, WorkFormCategoryLink>(
			dc,
			detachedRelations.WorkFormCategoriesByWorkFormSyncId.Keys,
			it => it.FormId,
			ct);

		await RemoveCompositeRelationsAsync<WorkForm, WorkFormDeviceType>(
			dc,
			detachedRelations.WorkFormDeviceTypesByWorkFormSyncId.Keys,
			it => it.WorkFormId,
			ct);
	}

	/// <summary>
	/// All four sync-id-to-local-id maps are resolved before any delete runs. As a result, device
	/// issue ids are still found even though the DeviceIssue delete below may already have removed
	/// those issues.
	/// </summary>
	internal static async Task RemoveEssentialRelationsPresentInPayloadAsync(
		DataContext dc,
		EssentialSrRelationCleanupPlan cleanupPlan,
		CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(cleanupPlan);

		// The case lists are united and deduplicated, so one lookup covers them. For example, sync
		// id 42 listed for both symptoms and assignees is resolved once.
		var caseSyncIds = cleanupPlan.CaseSyncIdsWithDeviceIssues.Concat(cleanupPlan.CaseSyncIdsWithFormTasks)
			.Concat(cleanupPlan.CaseSyncIdsWithSymptoms)
			.Concat(cleanupPlan.CaseSyncIdsWithInitialSymptoms)
			.Concat(cleanupPlan.CaseSyncIdsWithAssignees)
			.Concat(cleanupPlan.CaseSyncIdsWithSubscribers)
			.Concat(cleanupPlan.CaseSyncIdsWithChoiceFields)
			.Concat(cleanupPlan.CaseSyncIdsWithDoubleFields)
			.Concat(cleanupPlan.CaseSyncIdsWithFileFields)
			.Concat(cleanupPlan.CaseSyncIdsWithLongFields)
			.Concat(cleanupPlan.CaseSyncIdsWithStringFields)
			.Concat(cleanupPlan.CaseSyncIdsWithTimeFields)
			.Distinct()
			.ToArray();
		// An empty id list skips the query and uses an empty map, which makes every case removal
		// below return at once.
		var caseIdBySyncId = caseSyncIds.Length == 0
			? new Dictionary<long, long>()
			: await ResolveLocalIdMapAsync<SR>(dc, caseSyncIds, ct);

		var workTicketSyncIds = cleanupPlan.WorkTicketSyncIdsWithAssignees
			.Concat(cleanupPlan.WorkTicketSyncIdsWithTasks)
			.Concat(cleanupPlan.WorkTicketSyncIdsWithFormTasks)
			.Distinct()
			.ToArray();
		var workTicketIdBySyncId = workTicketSyncIds.Length == 0
			? new Dictionary<long, long>()
			: await ResolveLocalIdMapAsync<WT>(dc, workTicketSyncIds, ct);

		var deviceIssueSyncIds = cleanupPlan.DeviceIssueSyncIdsWithSymptoms.Distinct().ToArray();
		var deviceIssueIdBySyncId = deviceIssueSyncIds.Length == 0
			? new Dictionary<long, long>()
			: await ResolveLocalIdMapAsync<DeviceIssue>(dc, deviceIssueSyncIds, ct);

		var initialDeviceIssueSyncIds = cleanupPlan.InitialDeviceIssueSyncIdsWithSymptoms.Distinct().ToArray();
		var initialDeviceIssueIdBySyncId = initialDeviceIssueSyncIds.Length == 0
			? new Dictionary<long, long>()
			: await ResolveLocalIdMapAsync<InitialDeviceIssue>(dc, initialDeviceIssueSyncIds, ct);

		// Device issues are deleted for every planned case, local-only rows included, because
		// preserveLocalPendingRows is false.
		await RemoveCaseRelationsAsync<DeviceIssue>(
			dc,
			cleanupPlan.CaseSyncIdsWithDeviceIssues,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);
		// Form tasks keep local rows whose SyncId is null and whose status is still Default.
		// TaskWT and WTFormTask below use the same rule.
		await RemoveCaseRelationsAsync<SRFormTask>(
			dc,
			cleanupPlan.CaseSyncIdsWithFormTasks,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: true,
			ct);
		await RemoveCaseRelationsAsync<SRSymptom>(
			dc,
			cleanupPlan.CaseSyncIdsWithSymptoms,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);
		await RemoveCaseRelationsAsync<SRInitialSymptom>(
			dc,
			cleanupPlan.CaseSyncIdsWithInitialSymptoms,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);
		await RemoveCaseRelationsAsync<SRAssignee>(
			dc,
			cleanupPlan.CaseSyncIdsWithAssignees,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);
		await RemoveCaseRelationsAsync<SRSubscriptionMobile>(
			dc,
			cleanupPlan.CaseSyncIdsWithSubscribers,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);
		await RemoveCaseRelationsAsync<SRAttributeChoice>(
			dc,
			cleanupPlan.CaseSyncIdsWithChoiceFields,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);
		await RemoveCaseRelationsAsync<SRAttributeDouble>(
			dc,
			cleanupPlan.CaseSyncIdsWithDoubleFields,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);
		await RemoveCaseRelationsAsync<SRAttributeFile>(
			dc,
			cleanupPlan.CaseSyncIdsWithFileFields,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);
		await RemoveCaseRelationsAsync<SRAttributeLong>(
			dc,
			cleanupPlan.CaseSyncIdsWithLongFields,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);
		await RemoveCaseRelationsAsync<SRAttributeString>(
			dc,
			cleanupPlan.CaseSyncIdsWithStringFields,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);
		await RemoveCaseRelationsAsync<SRAttributeDatetime>(
			dc,
			cleanupPlan.CaseSyncIdsWithTimeFields,
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);

		// Work ticket relations use the local ticket ids resolved above. Tickets not stored
		// locally are skipped.
		await RemoveWorkTicketRelationsAsync<WTAssignee>(
			dc,
			cleanupPlan.WorkTicketSyncIdsWithAssignees,
			workTicketIdBySyncId,
			it => it.WtId,
			preserveLocalPendingRows: false,
			ct);
		await RemoveWorkTicketRelationsAsync<TaskWT>(
			dc,
			cleanupPlan.WorkTicketSyncIdsWithTasks,
			workTicketIdBySyncId,
			it => it.WtId,
			preserveLocalPendingRows: true,
			ct);
		await RemoveWorkTicketRelationsAsync<WTFormTask>(
			dc,
			cleanupPlan.WorkTicketSyncIdsWithFormTasks,
			workTicketIdBySyncId,
			it => it.WtId,
			preserveLocalPendingRows: true,
			ct);

		// Device issue symptoms are matched by DeviceIssueId, not SrId, so only symptoms attached
		// to listed issues are removed. There is no option to keep pending rows for this table.
		await RemoveDeviceIssueRelationsAsync<SRSymptom>(
			dc,
			cleanupPlan.DeviceIssueSyncIdsWithSymptoms,
			deviceIssueIdBySyncId,
			it => it.DeviceIssueId,
			ct);

		// Initial symptoms are keyed by InitialDeviceIssueId and use the map resolved from the
		// initial issue sync ids.
		await RemoveInitialDeviceIssueRelationsAsync<SRInitialSymptom>(
			dc,
			cleanupPlan.InitialDeviceIssueSyncIdsWithSymptoms,
			initialDeviceIssueIdBySyncId,
			it => it.InitialDeviceIssueId,
			ct);
	}

	/// <summary>
	/// The referenced entities are imported first so that each link restore can resolve their sync
	/// ids to local ids. Links whose owner or target is still missing locally are dropped.
	/// </summary>
	internal static async Task RestoreUnsupportedTargetedRelationsAsync(
		DataContext dc,
		DetachedRelations detachedRelations,
		CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(detachedRelations);

		await ImportDetachedReferencesAsync(dc, detachedRelations, ct);
		await RestorePersonNotificationSubscribersAsync(dc, detachedRelations.PersonNotificationSubscribersByCaseSyncId, ct);
		await RestoreLocationTypesAsync(dc, detachedRelations.LocationTypesByLocationSyncId, ct);
		await RestoreSourceRuleLocationTypesAsync(dc, detachedRelations.SourceRuleLocationTypesByCaseSyncId, ct);
		await RestorePmRuleLocationsAsync(dc, detachedRelations.PmRuleLocationsByRuleSyncId, ct);
		await RestoreContractWorkFormsAsync(dc, detachedRelations.WorkFormContractsByWorkFormSyncId, ct);
		await RestoreWorkFormCategoriesAsync(dc, detachedRelations.WorkFormCategoriesByWorkFormSyncId, ct);
		await RestoreWorkFormDeviceTypesAsync(dc, detachedRelations.WorkFormDeviceTypesByWorkFormSyncId, ct);
	}

	/// <summary>
	/// Null input gives an empty array. Null items and items with Id &lt;= 0 are removed, and the
	/// first item per Id is kept in order of first appearance. For example, [A(5), B(7), A2(5),
	/// C(0)] becomes [A, B].
	/// </summary>
	private static IReadOnlyCollection<TDto> DistinctBySyncId<TDto>(IEnumerable<TDto>? values)
		where TDto : class, IModelId =>
		values?
			.Where(it => it != null && it.Id > 0)
			.GroupBy(it => it.Id)
			.Select(it => it.First())
			.ToArray()
		?? [];

	/// <summary>
	/// An owner whose incoming list is null or filters down to nothing gets no key. A stored key
	/// therefore always has at least one value, and owners without a key keep their stored links.
	/// </summary>
	private static void MergeBySyncId<TDto>(
		IDictionary<long, IReadOnlyCollection<TDto>> target,
		long ownerSyncId,
		IEnumerable<TDto>? values)
		where TDto : class, IModelId
	{
		var incoming = DistinctBySyncId(values);
		if (incoming.Count == 0)
			return;

		if (!target.TryGetValue(ownerSyncId, out var existing))
		{
			target[ownerSyncId] = incoming;
			return;
		}

		// Existing items come before incoming ones in the concatenation, so when Ids clash the
		// item stored earlier is kept.
		target[ownerSyncId] = existing
			.Concat(incoming)
			.Where(it => it != null && it.Id > 0)
			.GroupBy(it => it.Id)
			.Select(it => it.First())
			.ToArray();
	}

	/// <summary>
	/// Maps parent sync ids to local ids, then deletes the TRelation rows whose parent id is in
	/// each chunk. The selector is an expression so EF Core can turn the filter into SQL.
	/// </summary>
	private static async Task RemoveCompositeRelationsAsync<TParent, TRelation>(
		DataContext dc,
		IEnumerable<long>? parentSyncIds,
		Expression<Func<TRelation, long>> parentIdSelector,
		CancellationToken ct)
		where TParent : DataEntity
		where TRelation : DataEntity
	{
		var syncIds = (parentSyncIds ?? []).Distinct().ToArray();
		if (syncIds.Length == 0)
			return;

		// Sync ids with no local parent drop out here. If none resolve, nothing is deleted.
		var parentIdBySyncId = await ResolveLocalIdMapAsync<TParent>(dc, syncIds, ct);
		var parentIds = parentIdBySyncId.Values.ToArray();
		if (parentIds.Length == 0)
			return;

		foreach (var parentIdChunk in parentIds.Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();
			var chunkIds = parentIdChunk.ToArray();

			await dc.Set<TRelation>()
				.Where(BuildContainsExpression(parentIdSelector, chunkIds))
				.ExecuteDeleteWithBackoffAsync(ct);
		}
	}

	/// <summary>
	/// Location types are upserted and saved straight away through their own path. The other five
	/// kinds are pooled across all owners, deduplicated by Id, and handed to the import builder.
	/// </summary>
	private static async Task ImportDetachedReferencesAsync(
		DataContext dc,
		DetachedRelations detachedRelations,
		CancellationToken ct)
	{
		var builder = DataImport.NewTargetedDeviceRefreshImport(dc, "detached SR refresh references");

		var hasData = false;

		await UpsertDetachedLocationTypesAsync(
			dc,
			detachedRelations.LocationTypesByLocationSyncId.Values
				.Concat(detachedRelations.SourceRuleLocationTypesByCaseSyncId.Values),
			ct);

		var subscribers = detachedRelations.PersonNotificationSubscribersByCaseSyncId.Values
			.SelectMany(it => it ?? [])
			.Where(it => it != null && it.Id > 0)
			.GroupBy(it => it.Id)
			.Select(it => it.First())
			.ToArray();
		if (subscribers.Length > 0)
		{
			// AddRange returns the builder to use next, so its result is stored back in builder.
			builder = builder.AddRange(subscribers, ct);
			hasData = true;
		}

		var locations = detachedRelations.PmRuleLocationsByRuleSyncId.Values
			.SelectMany(it => it ?? [])
			.Where(it => it != null && it.Id > 0)
			.GroupBy(it => it.Id)
			.Select(it => it.First())
			.ToArray();
		if (locations.Length > 0)
		{
			builder = builder.AddRange(locations, ct);
			hasData = true;
		}

		var contracts = detachedRelations.WorkFormContractsByWorkFormSyncId.Values
			.SelectMany(it => it ?? [])
			.Where(it => it != null && it.Id > 0)
			.GroupBy(it => it.Id)
			.Select(it => it.First())
			.ToArray();
		if (contracts.Length > 0)
		{
			builder = builder.AddRange(contracts, ct);
			hasData = true;
		}

		var categories = detachedRelations.WorkFormCategoriesByWorkFormSyncId.Values
			.SelectMany(it => it ?? [])
			.Where(it => it != null && it.Id > 0)
			.GroupBy(it => it.Id)
			.Select(it => it.First())
			.ToArray();
		if (categories.Length > 0)
		{
			builder = builder.AddRange(categories, ct);
			hasData = true;
		}

		var deviceTypes = detachedRelations.WorkFormDeviceTypesByWorkFormSyncId.Values
			.SelectMany(it => it ?? [])
			.Where(it => it != null && it.Id > 0)
			.GroupBy(it => it.Id)
			.Select(it => it.First())
			.ToArray();
		if (deviceTypes.Length > 0)
		{
			builder = builder.AddRange(deviceTypes, ct);
			hasData = true;
		}

		// When no data was added, the builder is never built and no import runs.
		if (!hasData)
			return;

		var result = builder.Build(ct);
		await result.RunImport(dc, ct);
	}

	/// <summary>
	/// Each DTO is matched to a stored type by sync id first, then by normalized name, and a new
	/// row is created only if both miss. For example, " Floor  plan " normalizes to "FLOOR PLAN"
	/// and matches a stored "floor plan".
	/// </summary>
	private static async Task UpsertDetachedLocationTypesAsync(
		DataContext dc,
		IEnumerable<LocationType_DTO?> locationTypeValues,
		CancellationToken ct)
	{
		var locationTypes = locationTypeValues
			.Where(it => it != null && it.Id > 0)
			.GroupBy(it => it.Id)
			.Select(it => it.First())
			.ToArray();
		if (locationTypes.Length == 0)
			return;

		var existingBySyncId = await LoadLocationTypesBySyncIdAsync(
			dc,
			locationTypes.Select(it => it.Id).ToArray(),
			ct);

		var normalizedNames = locationTypes
			.Select(it => NormalizeNameKey(it.Name))
			.Where(it => !string.IsNullOrWhiteSpace(it))
			.Distinct()
			.ToArray();
		// NormalizeNameKey cannot run in SQL, so every named LocationType row is loaded and
		// filtered in memory. When several rows share a normalized name, the first one is used.
		var existingByNormalizedName = normalizedNames.Length == 0
			? new Dictionary<string, LocationType>(StringComparer.Ordinal)
			: (await dc.Set<LocationType>()
				.Where(it => it.Name != null)
				.ToListAsync(ct))
				.Where(it => normalizedNames.Contains(NormalizeNameKey(it.Name)))
				.GroupBy(it => NormalizeNameKey(it.Name)!, StringComparer.Ordinal)
				.ToDictionary(it => it.Key, it => it.First(), StringComparer.Ordinal);

		foreach (var locationTypeDto in locationTypes)
		{
			var normalizedName = NormalizeNameKey(locationTypeDto.Name);
			var created = false;
			// The first failed TryGetValue leaves entity null. The name lookup runs only when the
			// name key is not blank, and when it misses too a new synchronized row is added.
			if (!existingBySyncId.TryGetValue(locationTypeDto.Id, out var entity) &&
				(string.IsNullOrWhiteSpace(normalizedName) || !existingByNormalizedName.TryGetValue(normalizedName, out entity)))
			{
				entity = new LocationType
				{
					SyncId = locationTypeDto.Id,
					SyncStatus = DataSyncStatus.Synchronized,
				};
				dc.Set<LocationType>().Add(entity);
				created = true;
			}

			// SyncId is filled only when it is null, as for a row matched by name alone. A row
			// matched by name that already has another SyncId keeps its own.
			entity.SyncId ??= locationTypeDto.Id;
			entity.SyncStatus = DataSyncStatus.Synchronized;

			// Reference-only DTOs update only rows created in this call. A blank Name never
			// overwrites a stored name.
			if (!locationTypeDto.ReferenceOnly || created)
			{
				entity.CanBeRoot = locationTypeDto.CanBeRoot;
				entity.Description = locationTypeDto.Description;
				entity.GeolocationType = locationTypeDto.GeolocationType;
				entity.LastModified = locationTypeDto.LastModified;
				if (!string.IsNullOrWhiteSpace(locationTypeDto.Name))
					entity.Name = locationTypeDto.Name;
			}
		}

		// One SaveChangesAsync writes all creations and updates, so RestoreLocationTypesAsync can
		// resolve the new types.
		await dc.SaveChangesAsync(ct);
	}

	/// <summary>
	/// Sync ids are deduplicated and queried in chunks, and the results are merged into one map.
	/// ToDictionaryAsync expects at most one row per SyncId in a chunk and throws on a duplicate.
	/// </summary>
	private static async Task<Dictionary<long, LocationType>> LoadLocationTypesBySyncIdAsync(
		DataContext dc,
		IReadOnlyCollection<long> syncIds,
		CancellationToken ct)
	{
		if (syncIds.Count == 0)
			return new Dictionary<long, LocationType>();

		var result = new Dictionary<long, LocationType>();

		foreach (var chunk in syncIds.Distinct().Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();

			var entities = await dc.Set<LocationType>()
				.Where(it => chunk.Contains(it.SyncId!.Value))
				.ToDictionaryAsync(it => it.SyncId!.Value, ct);

			foreach (var entity in entities)
				result[entity.Key] = entity.Value;
		}

		return result;
	}

	/// <summary>
	/// Rebuilds the subscriber links for each stored case. Cases or persons not found locally are
	/// dropped, and the anonymous-type pairs are deduplicated by value.
	/// </summary>
	private static async Task RestorePersonNotificationSubscribersAsync(
		DataContext dc,
		IReadOnlyDictionary<long, IReadOnlyCollection<Person_DTO>> subscribersByCaseSyncId,
		CancellationToken ct)
	{
		if (subscribersByCaseSyncId == null || subscribersByCaseSyncId.Count == 0)
			return;

		var caseIdBySyncId = await ResolveLocalIdMapAsync<SR>(
			dc,
			subscribersByCaseSyncId.Keys,
			ct);
		var personIdBySyncId = await ResolveLocalIdMapAsync<Person>(
			dc,
			subscribersByCaseSyncId.Values
				.SelectMany(it => it ?? [])
				.Select(it => it.Id)
				.Distinct()
				.ToArray(),
			ct);
		var links = subscribersByCaseSyncId
			.SelectMany(pair =>
			{
				if (!caseIdBySyncId.TryGetValue(pair.Key, out var srId))
					return [];

				return pair.Value
					.Where(it => personIdBySyncId.ContainsKey(it.Id))
					.Select(it => new
					{
						srId,
						personId = personIdBySyncId[it.Id],
					});
			})
			.Distinct()
			.ToArray();

		// The delete and the inserts below run inside this transaction and are committed together.
		await using var tx = await dc.BeginTransactionAsync(ct);

		// The delete covers only the stored cases that were resolved from these keys.
		await RemoveCaseRelationsAsync<SRSubscriptionMobile>(
			dc,
			subscribersByCaseSyncId.Keys.ToArray(),
			caseIdBySyncId,
			it => it.SrId,
			preserveLocalPendingRows: false,
			ct);

		if (links.Length > 0)
		{
			int synchronizedStatus = 1;
			foreach (var link in links)
			{
				ct.ThrowIfCancellationRequested();

				// Each pair is inserted with raw SQL with a null SyncId. ON CONFLICT makes a pair
				// already present a no-op instead of an error.
				await SqliteRetryPolicy.Default.ExecuteAsync(
					() => dc.Database.ExecuteSqlInterpolatedAsync($"""
						INSERT INTO "SRSubscriptionMobile" ("PersonId", "SrId", "SyncId", "SyncStatus")
						VALUES ({link.personId}, {link.srId}, NULL, {synchronizedStatus})
						ON CONFLICT ("SrId", "PersonId") DO NOTHING;
						""", ct),
					ct);
			}
		}

		await tx.CommitAsync(ct);
	}

	/// <summary>
	/// The links are built before the delete so that they use the ids resolved up front. Then all
	/// stored links for these rules are removed and the new set is added.
	/// </summary>
	private static async Task RestorePmRuleLocationsAsync(
		DataContext dc,
		IReadOnlyDictionary<long, IReadOnlyCollection<Location_DTO>> locationsByRuleSyncId,
		CancellationToken ct)
	{
		if (locationsByRuleSyncId == null || locationsByRuleSyncId.Count == 0)
			return;

		var ruleIdBySyncId = await ResolveLocalIdMapAsync<PMRule>(
			dc,
			locationsByRuleSyncId.Keys,
			ct);
		var locationIdBySyncId = await ResolveLocalIdMapAsync<Location>(
			dc,
			locationsByRuleSyncId.Values
				.SelectMany(it => it ?? [])
				.Select(it => it.Id)
				.Distinct()
				.ToArray(),
			ct);
		var links = locationsByRuleSyncId
			.SelectMany(pair =>
			{
				if (!ruleIdBySyncId.TryGetValue(pair.Key, out var ruleId))
					return [];

				return pair.Value
					.Where(it => locationIdBySyncId.ContainsKey(it.Id))
					.Select(it => new PMRuleLocation
					{
						RuleId = ruleId,
						LocationId = locationIdBySyncId[it.Id],
						SyncId = default(long?),
						SyncStatus = DataSyncStatus.Synchronized,
					});
			})
			.ToArray();

		// The delete runs even when links is empty, so a rule whose locations all failed to
		// resolve ends up with no stored links.
		await RemoveCompositeRelationsAsync<PMRule, PMRuleLocation>(
			dc,
			locationsByRuleSyncId.Keys,
			it => it.RuleId,
			ct);

		if (links.Length == 0)
			return;

		dc.Set<PMRuleLocation>().AddRange(links);
		await dc.SaveChangesAsync(ct);
	}

	/// <summary>
	/// Sets Location.TypeId for each stored location. The type is found by its sync id, or else by
	/// normalized name; a location whose type matches neither is left unchanged.
	/// </summary>
	private static async Task RestoreLocationTypesAsync(
		DataContext dc,
		IReadOnlyDictionary<long, LocationType_DTO> locationTypesByLocationSyncId,
		CancellationToken ct)
	{
		if (locationTypesByLocationSyncId == null || locationTypesByLocationSyncId.Count == 0)
			return;

		var localIdBySyncId = await ResolveLocalIdMapAsync<Location>(
			dc,
			locationTypesByLocationSyncId.Keys,
			ct);
		// If none of the locations are stored locally, the type lookups are skipped.
		if (localIdBySyncId.Count == 0)
			return;

		var localTypeIdBySyncId = await ResolveLocalIdMapAsync<LocationType>(
			dc,
			locationTypesByLocationSyncId.Values
				.Where(it => it != null)
				.Select(it => it.Id)
				.Where(it => it > 0)
				.Distinct()
				.ToArray(),
			ct);

		var normalizedNames = locationTypesByLocationSyncId.Values
			.Where(it => it != null)
			.Select(it => NormalizeNameKey(it.Name))
			.Where(it => !string.IsNullOrWhiteSpace(it))
			.Distinct()
			.ToArray();
		var normalizedNameToLocalTypeId = normalizedNames.Length == 0
			? new Dictionary<string, long>(StringComparer.Ordinal)
			: (await dc.Set<LocationType>()
				.Where(it => it.Name != null)
				.Select(it => new
				{
					it.Id,
					it.Name,
				})
				.ToListAsync(ct))
				.Select(it => new
				{
					it.Id,
					NormalizedName = NormalizeNameKey(it.Name),
				})
				.Where(it => !string.IsNullOrWhiteSpace(it.NormalizedName) && normalizedNames.Contains(it.NormalizedName))
				.GroupBy(it => it.NormalizedName!, StringComparer.Ordinal)
				.ToDictionary(it => it.Key, it => it.First().Id, StringComparer.Ordinal);

		foreach (var pair in locationTypesByLocationSyncId)
		{
			if (!localIdBySyncId.ContainsKey(pair.Key) || pair.Value == null)
				continue;

			long? typeId = null;
			if (pair.Value.Id > 0 && localTypeIdBySyncId.TryGetValue(pair.Value.Id, out var localTypeId))
			{
				typeId = localTypeId;
			}
			else
			{
				var normalizedTypeName = NormalizeNameKey(pair.Value.Name);
				if (!string.IsNullOrWhiteSpace(normalizedTypeName) &&
					normalizedNameToLocalTypeId.TryGetValue(normalizedTypeName, out var resolvedTypeId))
				{
					typeId = resolvedTypeId;
				}
			}

			if (!typeId.HasValue)
				continue;

			// A separate UPDATE runs for each location and matches on SyncId, so the local id map
			// above is used only as a membership check.
			await dc.Set<Location>()
				.Where(it => it.SyncId == pair.Key)
				.ExecuteUpdateAsync(setters => setters.SetProperty(it => it.TypeId, typeId.Value), ct);
		}
	}

	/// <summary>
	/// Unlike location types, the source rule type is resolved by sync id only, with no name
	/// fallback.
	/// </summary>
	private static async Task RestoreSourceRuleLocationTypesAsync(
		DataContext dc,
		IReadOnlyDictionary<long, LocationType_DTO> locationTypesByCaseSyncId,
		CancellationToken ct)
	{
		if (locationTypesByCaseSyncId == null || locationTypesByCaseSyncId.Count == 0)
			return;

		var caseIdBySyncId = await ResolveLocalIdMapAsync<SR>(
			dc,
			locationTypesByCaseSyncId.Keys,
			ct);
		if (caseIdBySyncId.Count == 0)
			return;

		var localTypeIdBySyncId = await ResolveLocalIdMapAsync<LocationType>(
			dc,
			locationTypesByCaseSyncId.Values
				.Where(it => it != null)
				.Where(it => it.Id > 0)
				.Select(it => it.Id)
				.Distinct()
				.ToArray(),
			ct);

		foreach (var pair in locationTypesByCaseSyncId)
		{
			if (!caseIdBySyncId.ContainsKey(pair.Key) || pair.Value == null)
				continue;

			// Type DTOs with Id <= 0, or whose sync id is not stored locally, leave
			// SourceRuleLocationTypeId as it is.
			if (pair.Value.Id <= 0 || !localTypeIdBySyncId.TryGetValue(pair.Value.Id, out var typeId))
				continue;

			await dc.Set<SR>()
				.Where(it => it.SyncId == pair.Key)
				.ExecuteUpdateAsync(setters => setters.SetProperty(it => it.SourceRuleLocationTypeId, typeId), ct);
		}
	}

	/// <summary>
	/// Deletes TEntity rows whose nullable case foreign key is in the resolved local ids. Sync ids
	/// missing from the map are dropped before the chunked deletes.
	/// </summary>
	private static async Task RemoveCaseRelationsAsync<TEntity>(
		DataContext dc,
		IReadOnlyCollection<long> caseSyncIds,
		IReadOnlyDictionary<long, long> caseIdBySyncId,
		Expression<Func<TEntity, long?>> caseIdSelector,
		bool preserveLocalPendingRows,
		CancellationToken ct)
		where TEntity : DataEntity
	{
		if (caseSyncIds.Count == 0 || caseIdBySyncId.Count == 0)
			return;

		var caseIds = caseSyncIds
			.Where(caseIdBySyncId.ContainsKey)
			.Select(it => caseIdBySyncId[it])
			.Distinct()
			.ToArray();
		if (caseIds.Length == 0)
			return;

		foreach (var caseIdChunk in caseIds.Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();
			var chunkIds = caseIdChunk.ToArray();

			var query = dc.Set<TEntity>()
				.Where(BuildNullableContainsExpression(caseIdSelector, chunkIds));
			// This filter keeps rows that have no SyncId and still Default status; every other
			// matching row is deleted.
			if (preserveLocalPendingRows)
				query = query.Where(it => it.SyncId != null || it.SyncStatus != DataSyncStatus.Default);

			await query.ExecuteDeleteWithBackoffAsync(ct);
		}
	}

	/// <summary>
	/// Same pattern as RemoveCaseRelationsAsync, keyed by local work ticket id.
	/// </summary>
	private static async Task RemoveWorkTicketRelationsAsync<TEntity>(
		DataContext dc,
		IReadOnlyCollection<long> workTicketSyncIds,
		IReadOnlyDictionary<long, long> workTicketIdBySyncId,
		Expression<Func<TEntity, long?>> workTicketIdSelector,
		bool preserveLocalPendingRows,
		CancellationToken ct)
		where TEntity : DataEntity
	{
		if (workTicketSyncIds.Count == 0 || workTicketIdBySyncId.Count == 0)
			return;

		var workTicketIds = workTicketSyncIds
			.Where(workTicketIdBySyncId.ContainsKey)
			.Select(it => workTicketIdBySyncId[it])
			.Distinct()
			.ToArray();
		if (workTicketIds.Length == 0)
			return;

		foreach (var workTicketIdChunk in workTicketIds.Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();
			var chunkIds = workTicketIdChunk.ToArray();

			var query = dc.Set<TEntity>()
				.Where(BuildNullableContainsExpression(workTicketIdSelector, chunkIds));
			if (preserveLocalPendingRows)
				query = query.Where(it => it.SyncId != null || it.SyncStatus != DataSyncStatus.Default);

			await query.ExecuteDeleteWithBackoffAsync(ct);
		}
	}

	/// <summary>
	/// Same chunked delete, keyed by local device issue id, with no option to keep pending rows.
	/// </summary>
	private static async Task RemoveDeviceIssueRelationsAsync<TEntity>(
		DataContext dc,
		IReadOnlyCollection<long> deviceIssueSyncIds,
		IReadOnlyDictionary<long, long> deviceIssueIdBySyncId,
		Expression<Func<TEntity, long?>> deviceIssueIdSelector,
		CancellationToken ct)
		where TEntity : DataEntity
	{
		if (deviceIssueSyncIds.Count == 0 || deviceIssueIdBySyncId.Count == 0)
			return;

		var deviceIssueIds = deviceIssueSyncIds
			.Where(deviceIssueIdBySyncId.ContainsKey)
			.Select(it => deviceIssueIdBySyncId[it])
			.Distinct()
			.ToArray();
		if (deviceIssueIds.Length == 0)
			return;

		foreach (var deviceIssueIdChunk in deviceIssueIds.Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();

			var chunkIds = deviceIssueIdChunk.ToArray();
			await dc.Set<TEntity>()
				.Where(BuildNullableContainsExpression(deviceIssueIdSelector, chunkIds))
				.ExecuteDeleteWithBackoffAsync(ct);
		}
	}

	/// <summary>
	/// Same chunked delete, keyed by local initial device issue id.
	/// </summary>
	private static async Task RemoveInitialDeviceIssueRelationsAsync<TEntity>(
		DataContext dc,
		IReadOnlyCollection<long> initialDeviceIssueSyncIds,
		IReadOnlyDictionary<long, long> initialDeviceIssueIdBySyncId,
		Expression<Func<TEntity, long?>> initialDeviceIssueIdSelector,
		CancellationToken ct)
		where TEntity : DataEntity
	{
		if (initialDeviceIssueSyncIds.Count == 0 || initialDeviceIssueIdBySyncId.Count == 0)
			return;

		var initialDeviceIssueIds = initialDeviceIssueSyncIds
			.Where(initialDeviceIssueIdBySyncId.ContainsKey)
			.Select(it => initialDeviceIssueIdBySyncId[it])
			.Distinct()
			.ToArray();
		if (initialDeviceIssueIds.Length == 0)
			return;

		foreach (var initialDeviceIssueIdChunk in initialDeviceIssueIds.Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();

			var chunkIds = initialDeviceIssueIdChunk.ToArray();
			await dc.Set<TEntity>()
				.Where(BuildNullableContainsExpression(initialDeviceIssueIdSelector, chunkIds))
				.ExecuteDeleteWithBackoffAsync(ct);
		}
	}

	/// <summary>
	/// Rebuilds contract links for each work form: resolve ids, build the links, delete all stored
	/// links for the forms, then add the new ones in one save.
	/// </summary>
	private static async Task RestoreContractWorkFormsAsync(
		DataContext dc,
		IReadOnlyDictionary<long, IReadOnlyCollection<Contract_DTO>> contractsByWorkFormSyncId,
		CancellationToken ct)
	{
		if (contractsByWorkFormSyncId == null || contractsByWorkFormSyncId.Count == 0)
			return;

		var workFormIdBySyncId = await ResolveLocalIdMapAsync<WorkForm>(
			dc,
			contractsByWorkFormSyncId.Keys,
			ct);
		var contractIdBySyncId = await ResolveLocalIdMapAsync<Contract>(
			dc,
			contractsByWorkFormSyncId.Values
				.SelectMany(it => it ?? [])
				.Select(it => it.Id)
				.Distinct()
				.ToArray(),
			ct);
		var links = contractsByWorkFormSyncId
			.SelectMany(pair =>
			{
				if (!workFormIdBySyncId.TryGetValue(pair.Key, out var workFormId))
					return [];

				return pair.Value
					.Where(it => contractIdBySyncId.ContainsKey(it.Id))
					.Select(it => new ContractWorkForm
					{
						WorkFormId = workFormId,
						ContractId = contractIdBySyncId[it.Id],
						SyncId = default(long?),
						SyncStatus = DataSyncStatus.Synchronized,
					});
			})
			.ToArray();

		await RemoveCompositeRelationsAsync<WorkForm, ContractWorkForm>(
			dc,
			contractsByWorkFormSyncId.Keys,
			it => it.WorkFormId,
			ct);

		if (links.Length == 0)
			return;

		dc.Set<ContractWorkForm>().AddRange(links);
		await dc.SaveChangesAsync(ct);
	}

	/// <summary>
	/// Category links follow the same order as contracts but use FormId as the work form key.
	/// </summary>
	private static async Task RestoreWorkFormCategoriesAsync(
		DataContext dc,
		IReadOnlyDictionary<long, IReadOnlyCollection<WorkFormCategory_DTO>> categoriesByWorkFormSyncId,
		CancellationToken ct)
	{
		if (categoriesByWorkFormSyncId == null || categoriesByWorkFormSyncId.Count == 0)
			return;

		var workFormIdBySyncId = await ResolveLocalIdMapAsync<WorkForm>(
			dc,
			categoriesByWorkFormSyncId.Keys,
			ct);
		var categoryIdBySyncId = await ResolveLocalIdMapAsync<WorkFormCategory>(
			dc,
			categoriesByWorkFormSyncId.Values
				.SelectMany(it => it ?? [])
				.Select(it => it.Id)
				.Distinct()
				.ToArray(),
			ct);
		var links = categoriesByWorkFormSyncId
			.SelectMany(pair =>
			{
				if (!workFormIdBySyncId.TryGetValue(pair.Key, out var workFormId))
					return [];

				return pair.Value
					.Where(it => categoryIdBySyncId.ContainsKey(it.Id))
					.Select(it => new WorkFormCategoryLink
					{
						FormId = workFormId,
						CategoryId = categoryIdBySyncId[it.Id],
						SyncId = default(long?),
						SyncStatus = DataSyncStatus.Synchronized,
					});
			})
			.ToArray();

		await RemoveCompositeRelationsAsync<WorkForm, WorkFormCategoryLink>(
			dc,
			categoriesByWorkFormSyncId.Keys,
			it => it.FormId,
			ct);

		if (links.Length == 0)
			return;

		dc.Set<WorkFormCategoryLink>().AddRange(links);
		await dc.SaveChangesAsync(ct);
	}

	/// <summary>
	/// Device type links follow the same resolve, build, delete and add order, keyed by WorkFormId.
	/// </summary>
	private static async Task RestoreWorkFormDeviceTypesAsync(
		DataContext dc,
		IReadOnlyDictionary<long, IReadOnlyCollection<DeviceType_DTO>> deviceTypesByWorkFormSyncId,
		CancellationToken ct)
	{
		if (deviceTypesByWorkFormSyncId == null || deviceTypesByWorkFormSyncId.Count == 0)
			return;

		var workFormIdBySyncId = await ResolveLocalIdMapAsync<WorkForm>(
			dc,
			deviceTypesByWorkFormSyncId.Keys,
			ct);
		var deviceTypeIdBySyncId = await ResolveLocalIdMapAsync<DeviceType>(
			dc,
			deviceTypesByWorkFormSyncId.Values
				.SelectMany(it => it ?? [])
				.Select(it => it.Id)
				.Distinct()
				.ToArray(),
			ct);
		var links = deviceTypesByWorkFormSyncId
			.SelectMany(pair =>
			{
				if (!workFormIdBySyncId.TryGetValue(pair.Key, out var workFormId))
					return [];

				return pair.Value
					.Where(it => deviceTypeIdBySyncId.ContainsKey(it.Id))
					.Select(it => new WorkFormDeviceType
					{
						WorkFormId = workFormId,
						DeviceTypeId = deviceTypeIdBySyncId[it.Id],
						SyncId = default(long?),
						SyncStatus = DataSyncStatus.Synchronized,
					});
			})
			.ToArray();

		await RemoveCompositeRelationsAsync<WorkForm, WorkFormDeviceType>(
			dc,
			deviceTypesByWorkFormSyncId.Keys,
			it => it.WorkFormId,
			ct);

		if (links.Length == 0)
			return;

		dc.Set<WorkFormDeviceType>().AddRange(links);
		await dc.SaveChangesAsync(ct);
	}

	/// <summary>
	/// Returns a map from sync id to local Id. Non-positive sync ids are ignored, rows with a null
	/// SyncId never match, and ids not stored locally are absent, which callers treat as skip.
	/// </summary>
	private static async Task<Dictionary<long, long>> ResolveLocalIdMapAsync<TEntity>(
		DataContext dc,
		IEnumerable<long>? syncIds,
		CancellationToken ct)
		where TEntity : DataEntity
	{
		var requestedSyncIds = (syncIds ?? [])
			.Where(it => it > 0)
			.Distinct()
			.ToArray();
		if (requestedSyncIds.Length == 0)
			return new Dictionary<long, long>();

		var result = new Dictionary<long, long>();

		foreach (var syncIdChunk in requestedSyncIds.Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();

			var chunk = syncIdChunk.ToArray();

			// The null-forgiving Value only satisfies the compiler; EF Core translates
			// chunk.Contains into an SQL IN list bounded by the chunk size.
			var entities = await dc.Set<TEntity>()
				.Where(it => chunk.Contains(it.SyncId!.Value))
				.Select(it => new
			{
				SyncId = it.SyncId!.Value,
				Id = it.Id,
			})
				.ToDictionaryAsync(it => it.SyncId, it => it.Id, ct);

			foreach (var entity in entities)
				result[entity.Key] = entity.Value;
		}

		return result;
	}

	/// <summary>
	/// Builds entity =&gt; values.Contains(selector(entity)), reusing the selector's own parameter
	/// so EF Core can translate the result to SQL IN.
	/// </summary>
	private static Expression<Func<TEntity, bool>> BuildContainsExpression<TEntity>(
		Expression<Func<TEntity, long>> selector,
		IReadOnlyCollection<long> values)
	{
		var parameter = selector.Parameters[0];
		var body = Expression.Call(
			typeof(Enumerable),
			nameof(Enumerable.Contains),
			[typeof(long)],
			Expression.Constant(values),
			selector.Body);
		return Expression.Lambda<Func<TEntity, bool>>(body, parameter);
	}

	/// <summary>
	/// Builds entity =&gt; selector(entity).HasValue &amp;&amp;
	/// values.Contains(selector(entity).Value), so rows with a null foreign key never match.
	/// </summary>
	private static Expression<Func<TEntity, bool>> BuildNullableContainsExpression<TEntity>(
		Expression<Func<TEntity, long?>> selector,
		IReadOnlyCollection<long> values)
	{
		var parameter = selector.Parameters[0];
		var hasValue = Expression.Property(selector.Body, nameof(Nullable<long>.HasValue));
		var valueProperty = Expression.Property(selector.Body, nameof(Nullable<long>.Value));
		var containsCall = Expression.Call(
			typeof(Enumerable),
			nameof(Enumerable.Contains),
			[typeof(long)],
			Expression.Constant(values),
			valueProperty);
		var body = Expression.AndAlso(hasValue, containsCall);
		return Expression.Lambda<Func<TEntity, bool>>(body, parameter);
	}

	/// <summary>
	/// Null or whitespace gives null. Otherwise the value is split on spaces only, with empty parts
	/// dropped, joined with single spaces, trimmed and upper-cased, so "  Main   hall " becomes
	/// "MAIN HALL", while a tab inside the name is kept.
	/// </summary>
	private static string? NormalizeNameKey(string? value) =>
		string.IsNullOrWhiteSpace(value)
			? null
			: string.Join(" ", value.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Trim().ToUpperInvariant();
}
