/*
 * Turns an Activity and the current user into display strings for a details view. Values shown
 * only through formatted properties are kept in private fields, and each missing value falls back
 * to the NotAvailable text. Billable labor fields are filled only when the activity has enabled
 * billable labor. The related case, task and work ticket models are left for callers to set.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;
using System;

namespace LordaLin.Imms.Models;

public sealed partial class ActivityDetailsModel : BaseShouldReloadModel {
	private readonly Contract
		contract;

	private readonly ActivityCategory
		category;

	private readonly User
		assignee;

	private readonly DateTime?
		startDate;

	private readonly TimeSpan?
		duration;

	private readonly LaborCategory
		laborCategory;

	private readonly RateTerm?
		rateTerm;

	private readonly int?
		billableLaborDuration,
		mileage;

	/// <summary>
	/// The ReactiveUI source generator turns this field into the RelatedObjectType property that
	/// the constructor assigns.
	/// </summary>
	[Reactive]
	private ActivityRelatedObjectType relatedObjectType;

	public long? SyncId { get; }

	public bool Disabled {
		get;
	}

	public string Description {
		get;
	}

	public CaseListModel CaseListModel {
		get;
		set;
	}

	public EntityTaskListModel.Model TaskModel {
		get;
		set;
	}

	public WorkTicketListModel WorkTicketListModel {
		get;
		set;
	}

	public string BillableLaborDescription {
		get;
	}

	public bool IsEditable {
		get;
	}

	public string ContractString => contract?.Name ?? AppResources.NotAvailable;

	public string CategoryString => category?.Name ?? AppResources.NotAvailable;

	public string AssigneeString => assignee?.FullName ?? AppResources.NotAvailable;

	public string StartDateString => startDate?.ToString("MM/dd/yy hh:mm tt") ?? AppResources.NotAvailable;

	public string DurationString => duration.GetTimeSpanStringFromDuration(AppResources.NotAvailable);

	public string LaborCategoryString => laborCategory?.Name;

	public string RateTermString => rateTerm?.GetEnumMemberAttributeValue();

	/// <summary>
	/// The stored minutes become a TimeSpan, so 90 is formatted from 1:30:00; without billable
	/// labor this is null.
	/// </summary>
	public string BillableLaborDurationString =>
		billableLaborDuration.HasValue ? TimeSpan.FromMinutes(billableLaborDuration.Value).GetTimeSpanStringFromDuration() : null;

	/// <summary>
	/// Only Travel categories that have a mileage give a string, such as 42 becoming "42"; every
	/// other category gives null.
	/// </summary>
	public string MileageString => category.Type switch {
		ActivityCategoryType.Travel when mileage.HasValue => mileage.Value.ToString(),
		_ => null
	};

	public ActivityDetailsModel(Activity activity, User currentUser) {
		SyncId = activity.SyncId;
		Disabled = activity.Disabled;
		contract = activity.Contract;
		category = activity.Category;
		assignee = activity.Assignee;
		startDate = activity.StartDate;
		mileage = activity.Mileage;
		Description = activity.Description;
		// Duration is stored in minutes and is converted here through seconds, so 90 minutes gives
		// 5400 seconds, which is 1 h 30 min.
		duration = activity.Duration.HasValue ? TimeSpan.FromSeconds(activity.Duration.Value * 60) : null;
		RelatedObjectType = ActivityRelatedObjectType.Unknown;
		// A null current user always makes the activity read-only.
		IsEditable = currentUser != null && activity.CanEdit(currentUser);
		// A missing or disabled billable labor leaves the labor fields unset, so the labor strings
		// return null.
		if (activity.BillableLabor == null || activity.BillableLabor.Disabled) {
			return;
		}

		laborCategory = activity.BillableLabor.Category;
		rateTerm = activity.BillableLabor.Rate;
		billableLaborDuration = activity.BillableLabor.Duration;
		BillableLaborDescription = activity.BillableLabor.Description;
	}
}
