/*
 * Decides whether a device issue can be cleared and builds device-issue queries with their related
 * data loaded. Clearability is checked in memory over work ticket DTOs or as a database query over
 * work-ticket/device-issue links; both skip reference tickets and require every linking ticket to
 * be canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Extensions;

public static class DeviceIssueExtensions
{
	public static bool IsDeviceIssueClearable(this IEnumerable<WT_DTO> workTickets, long deviceIssueId)
	{
		ArgumentNullException.ThrowIfNull(workTickets);
		// Materialized once so the completeness check and the final filter see the same tickets.
		List<WT_DTO> nonReferenceWorkTickets = [.. workTickets.Where(workTicket => workTicket.ReferenceOnly == false)];
		// A non-reference ticket without a device list can't be judged, so it throws rather than
		// count as unlinked.
		if (nonReferenceWorkTickets.Any(workTicket => workTicket.Devices == null))
		{
			throw new InvalidOperationException("The server did not return complete work ticket system element scope.");
		}
		string canceledStateKind = WTLogicalStateType.WtCanceled.GetEnumMemberAttributeValue();
		// All returns true when no ticket links the issue. Example: two linking tickets, one
		// canceled, gives false.
		return nonReferenceWorkTickets
			.Where(workTicket => workTicket.Devices?.Any(link => link.DeviceIssue?.Id == deviceIssueId) == true)
			.All(workTicket => workTicket.State?.Logicals?.Any(logical => logical.Kind == canceledStateKind) == true);
	}

	public static Task<bool> IsDeviceIssueClearableAsync(this DbContext dc, long deviceIssueId, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);
		string canceledStateKind = WTLogicalStateType.WtCanceled.GetEnumMemberAttributeValue();
		// AllAsync also returns true when no non-reference link row exists.
		return dc.Set<WTDeviceIssue>()
			.Where(it => it.DeviceIssueId == deviceIssueId && !it.Wt.SyncStatus.HasFlag(DataSyncStatus.IsReference))
			.AllAsync(it => it.Wt.State.Logicals
				.Any(logical => logical.Kind == canceledStateKind), ct);
	}

	public static IQueryable<DeviceIssue> GetDeviceIssues(this IQueryable<DeviceIssue> query)
	{
		return query
			.Include(it => it.Sr)
			.Include(it => it.Device.Type)
			.Include(it => it.Device.Location)
			.Include(it => it.Device.State)
			.Include(it => it.ResolveBefore)
			.Include(it => it.Symptoms)
			.ThenInclude(it => it.Symptom)
			.Include(it => it.Cause)
			.Include(it => it.Resolution);
	}

	/// <summary>
	/// A null categories set applies no category filter; with a set, issues whose category has no
	/// type are excluded.
	/// </summary>
	public static IQueryable<DeviceIssue> GetDeviceIssues(this IQueryable<DeviceIssue> query, long deviceId, ISet<MaintenanceCategoryType>? categories = null, bool onlyManuallyCreated = false)
	{
		return query
			.Include(it => it.Sr.State.Logicals)
			.Include(it => it.Sr.Category)
			.Include(it => it.Sr.Symptoms)
			.ThenInclude(it => it.Symptom)
			.Include(it => it.Symptoms)
			.ThenInclude(it => it.Symptom)
			.Where(it => it.Device.Id == deviceId && !it.Disabled && (categories == null || it.Sr.Category.Type != null && categories.Contains(it.Sr.Category.Type.Value)) && (!onlyManuallyCreated || it.Sr.Category.CreatedManually))
			.OrderBy(it => it.Sr.State.Order)
			.ThenBy(it => it.Sr.Created)
			.ThenBy(it => it.Sr.Number);
	}
}
