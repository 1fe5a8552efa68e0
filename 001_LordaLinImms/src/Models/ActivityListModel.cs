/*
 * Builds one activity row for a list, either from a saved Activity or from an ActivityUpdateModel
 * that is being edited. The saved-activity constructor copies the stored ids and links; the edit
 * constructor takes the related case, work ticket and task ids from its caller. Formatted
 * properties turn the raw values into display text, with NotSet for anything missing.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Utilities;
using System;
using System.Linq;

namespace LordaLin.Imms.Models;

public sealed class ActivityListModel : IHasUUID {
	/// <summary>
	/// This is a 24-hour format, unlike the 12-hour format with AM/PM that ActivityDetailsModel
	/// uses.
	/// </summary>
	internal const string
		DateTimeFormat = "MM/dd/yy HH:mm";

	public long Id {
		get;
	}

	public string Uuid {
		get;
		set;
	}
	
	public long? SyncId { get; }

	public bool Disabled {
		get;
	}

	public string Description {
		get;
	}

	public User Assignee {
		get;
	}

	public BillableLaborModel BillableLaborModel {
		get;
	}

	public ActivityCategory Category {
		get;
	}

	public Contract Contract {
		get;
	}

	public TimeSpan? Duration {
		get;
	}

	public DateTime? EndDate {
		get;
	}

	public int? Mileage {
		get;
	}

	public long? SrId {
		get;
	}

	public DateTime? StartDate {
		get;
	}

	public long? TaskId {
		get;
	}

	public ImmsEntityUpdate Update {
		get;
	}

	public long? WtId {
		get;
	}

	public bool IsEditable {
		get;
	}

	public ActivityListModel(Activity activity, User currentUser, bool canUpdate) {
		Id = activity.Id;
		Uuid = activity.Uuid;
		SyncId = activity.SyncId;
		Disabled = activity.Disabled;
		Description = activity.Description;
		Assignee = activity.Assignee;
		BillableLaborModel = new(activity.BillableLabor);
		Category = activity.Category;
		Contract = activity.Contract;
		// A missing stored duration becomes TimeSpan.Zero rather than null, so rows from this
		// constructor always have a duration.
		Duration = activity.Duration.HasValue ? TimeSpan.FromMinutes(activity.Duration.Value) : TimeSpan.Zero;
		EndDate = activity.EndDate;
		Mileage = activity.Mileage;
		StartDate = activity.StartDate;
		Update = activity.Update;
		SrId = activity.Sr?.Id;
		WtId = activity.Wt?.Id;
		TaskId = activity.Task?.Id;
		// Editing needs both the caller's canUpdate flag and the activity's own rule for this
		// user.
		IsEditable = canUpdate && activity.CanEdit(currentUser);
	}

	/// <summary>
	/// Id, SyncId and Update stay at their defaults here, because the row describes an unsaved
	/// edit.
	/// </summary>
	public ActivityListModel(ActivityUpdateModel model, long? srId = null, long? wtId = null, long? taskId = null) {
		Uuid = model.Uuid;
		Disabled = model.Disabled;
		Description = model.Description;
		// Only the first assignee is shown, and billable labor is looked up for that user; an
		// empty list leaves both null.
		Assignee = model.Assignees.Items.FirstOrDefault();
		BillableLaborModel = model.GetLaborForUser(Assignee);
		Category = model.Category;
		Contract = model.Contract;
		Duration = model.Duration;
		EndDate = model.EndDate;
		Mileage = model.Mileage;
		StartDate = model.StartDate;
		SrId = srId;
		WtId = wtId;
		TaskId = taskId;
		IsEditable = true;
	}

	// Formatted props
	public string AssigneeName => Assignee?.FullName ?? AppResources.NotSet;

	public string CategoryName => Category?.Name ?? AppResources.NotSet;

	public string StartDateString => StartDate?.ToString(DateTimeFormat) ?? AppResources.NotSet;

	public string DurationString => Duration.GetTimeSpanStringFromDuration(AppResources.NotSet);

	public bool IsWorkTicketActivity => WtId != null;

	public bool IsTaskActivity => TaskId != null;

	/// <summary>
	/// Work ticket and task links take priority: a row with both SrId and TaskId set counts as a
	/// task activity, not a case activity.
	/// </summary>
	public bool IsCaseActivity => !IsWorkTicketActivity && !IsTaskActivity && SrId != null;
	
	public string BillableLaborCategoryName => BillableLaborModel?.Category?.Name ?? AppResources.NotSet;
	
	public string BillableLaborRateTermName =>
		BillableLaborModel?.Rate?.GetEnumMemberAttributeValue() ?? AppResources.NotSet;

	/// <summary>
	/// The labor model already holds the duration as a TimeSpan.
	/// </summary>
	public string BillableLaborTimeSpentString =>
		BillableLaborModel?.Duration != null
			? BillableLaborModel.Duration.Value.GetTimeSpanStringFromDuration()
			: AppResources.NotSet;
}
