/*
 * Activity is an Entity Framework Core entity that records work with start and end dates, duration
 * and mileage. It can link to an assignee, category, contract, billable labor record, SR, WT, task
 * and update, and it configures its own mapping. Each value is set through SetProperty on a
 * backing field, while the foreign-key ids are plain auto-properties. CanEdit first lets the
 * owning SR's state deny an edit, then leaves the decision to the user's activity permission or to
 * the attached update.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Extensions.Permissions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data.Entities
{
public class Activity
: EntityWithId,
IHasUUID,
IDescribed,
ICanBeDisabled,
IEntityTypeConfiguration<Activity>
{
	public long? AssigneeId { get; set; }
	public User Assignee {
		get => assignee;
		set => SetProperty(ref assignee, value);
	}
	User assignee;

	public long? BillableLaborId { get; set; }
	public BillableLabor BillableLabor {
		get => billableLabor;
		set => SetProperty(ref billableLabor, value);
	}
	BillableLabor billableLabor;

	public long? CategoryId { get; set; }
	public ActivityCategory Category {
		get => category;
		set => SetProperty(ref category, value);
	}
	ActivityCategory category;

	public long? ContractId { get; set; }
	public Contract Contract {
		get => contract;
		set => SetProperty(ref contract, value);
	}
	Contract contract;

	[MaxLength(8000)]
	public string Description {
		get => description;
		set => SetProperty(ref description, value);
	}
	string description;

	public bool Disabled {
		get => disabled;
		set => SetProperty(ref disabled, value);
	}
	bool disabled;

	public int? Duration {
		get => duration;
		set => SetProperty(ref duration, value);
	}
	int? duration;

	public DateTime? EndDate {
		get => endDate;
		set => SetProperty(ref endDate, value);
	}
	DateTime? endDate;

	[MaxLength(10485760)]
	public string IntegrationError
	{
		get => integrationError;
		set
		{
			SetProperty(ref integrationError, value);
		}
	}
	string integrationError;

	public ActivityIntegrationResult? IntegrationResult
	{
		get => integrationResult;
		set
		{
			SetProperty(ref integrationResult, value);
		}
	}
	ActivityIntegrationResult? integrationResult;

	public int? Mileage {
		get => mileage;
		set => SetProperty(ref mileage, value);
	}
	int? mileage;

	public long? SrId { get; set; }
	public SR Sr {
		get => sr;
		set => SetProperty(ref sr, value);
	}
	SR sr;

	public DateTime? StartDate {
		get => startDate;
		set => SetProperty(ref startDate, value);
	}
	DateTime? startDate;

	public long? TaskId { get; set; }
	public ImmsTask Task {
		get => task;
		set => SetProperty(ref task, value);
	}
	ImmsTask task;

	public long? UpdateId { get; set; }
	public ImmsEntityUpdate Update {
		get => update;
		set => SetProperty(ref update, value);
	}
	ImmsEntityUpdate update;

	[MaxLength(36)]
	public string Uuid {
		get => uuid;
		set => SetProperty(ref uuid, value);
	}
	string uuid;

	public long? WtId { get; set; }
	public WT Wt {
		get => wt;
		set => SetProperty(ref wt, value);
	}
	WT wt;

	/// <summary>
	/// Runs the shared base configuration first, then maps the relations. Deleting any related row
	/// other than billable labor only nulls the foreign key here and keeps the activity.
	/// </summary>
	public void Configure(EntityTypeBuilder<Activity> entity)
	{
		Configure<Activity>(entity);

		// The nullable integration result is stored in its string form rather than as a number.
		entity.Property(p => p.IntegrationResult)
				.HasConversion<string>();

		entity
			.HasOne(p => p.Assignee)
			.WithMany()
			.HasForeignKey(p => p.AssigneeId)
			.OnDelete(DeleteBehavior.SetNull);

		// This is a one-to-one link with the foreign key held on the activity, so under cascade,
		// deleting the billable labor record deletes this activity as well.
		entity
			.HasOne(p => p.BillableLabor)
			.WithOne(p => p.Activity)
			.HasForeignKey<Activity>(p => p.BillableLaborId)
			.OnDelete(DeleteBehavior.Cascade);

		entity
			.HasOne(p => p.Category)
			.WithMany()
			.HasForeignKey(p => p.CategoryId)
			.OnDelete(DeleteBehavior.SetNull);

		entity
			.HasOne(p => p.Contract)
			.WithMany()
			.HasForeignKey(p => p.ContractId)
			.OnDelete(DeleteBehavior.SetNull);

		entity
			.HasOne(p => p.Sr)
			.WithMany(p => p.Activities)
			.HasForeignKey(p => p.SrId)
			.OnDelete(DeleteBehavior.SetNull);

		entity
			.HasOne(p => p.Task)
			.WithMany(p => p.Activities)
			.HasForeignKey(p => p.TaskId)
			.OnDelete(DeleteBehavior.SetNull);

		entity
			.HasOne(p => p.Update)
			.WithMany(p => p.Activities)
			.HasForeignKey(p => p.UpdateId)
			.OnDelete(DeleteBehavior.SetNull);

		entity
			.HasOne(p => p.Wt)
			.WithMany(p => p.Activities)
			.HasForeignKey(p => p.WtId)
			.OnDelete(DeleteBehavior.SetNull);

		// Uuid must be unique across activities. The composite index below, over assignee and then
		// start date, is not unique.
		entity.HasIndex(p => p.Uuid)
			.IsUnique();

		entity.HasIndex(p => new { p.AssigneeId, p.StartDate });
	}

/// <summary>
/// Returns false when the SR state forbids the edit. The state comes from the WT's SR if there is
/// one, otherwise from the activity's own SR, and with no state this check is skipped. For example,
/// a state that allows activity edits but not billable labor actions still blocks an activity that
/// has billable labor attached.
/// </summary>
public bool CanEdit(User currentUser)
{
if ((Wt?.Sr?.State ?? Sr?.State) is SRState srState)
{
if (!srState.AllowsActivityEdit || BillableLabor != null && !srState.AllowsBillableLaborActions)
{
return false;
}
}

// Without an update, the user's activity permission decides; with one, the update's own edit rule
// decides. The state check above can therefore only deny an edit, never grant one.
if (Update == null)
{
return currentUser.CanUpdateActivity(this);
}

return Update.CanEdit(currentUser);
}
}
}
