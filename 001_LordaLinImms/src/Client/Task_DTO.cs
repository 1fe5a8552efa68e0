/*
 * Describes one task: its text and color, its template and task set, scheduling dates and
 * durations, progress and completion, a status with a reason, form data and a UUID, plus audit
 * fields for creation and updates. TaskTemplate and TaskSet point to the template it came from and
 * the set it belongs to, and both of those list their tasks in return. The class implements the
 * colored, described, last-modified, UUID and named interfaces through the matching properties.
 */
#nullable disable

using System;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client
{
	public class Task_DTO : EntityWithId_DTO, IColored, IDescribed, IHasLastModified, IHasUUID, INamed
	{
		[JsonPropertyName ("allowOverride")]
		public bool AllowOverride { get; set; }
		/// <summary>
		/// The counts and durations (CalendarDurationDays, EstimatedMinutes, OrderNum,
		/// TimesCompleted, WorkDurationMinutes) are plain ints and the flags are bools, so keys
		/// missing from the JSON read as 0 or false; dates, Color and Progress are nullable and
		/// stay null.
		/// </summary>
		[JsonPropertyName ("calendarDurationDays")]
		public int CalendarDurationDays { get; set; }
		[JsonPropertyName ("color")]
		public System.Nullable<int> Color { get; set; }
		[JsonPropertyName ("completed")]
		public System.Nullable<DateTime> Completed { get; set; }
		[JsonPropertyName ("completedBy")]
		public User_DTO CompletedBy { get; set; }
		[JsonPropertyName ("created")]
		public System.Nullable<DateTime> Created { get; set; }
		[JsonPropertyName ("createdBy")]
		public User_DTO CreatedBy { get; set; }
		[JsonPropertyName ("description")]
		public string Description { get; set; }
		[JsonPropertyName ("dueDate")]
		public System.Nullable<DateTime> DueDate { get; set; }
		[JsonPropertyName ("estimatedMinutes")]
		public int EstimatedMinutes { get; set; }
		[JsonPropertyName ("externalNumber")]
		public string ExternalNumber { get; set; }
		[JsonPropertyName ("firstProgress")]
		public System.Nullable<DateTime> FirstProgress { get; set; }
		[JsonPropertyName ("form")]
		public WorkForm_DTO Form { get; set; }
		[JsonPropertyName ("formData")]
		public WorkFormData_DTO FormData { get; set; }
		[JsonPropertyName ("formImage")]
		public WorkFormImage_DTO FormImage { get; set; }
		[JsonPropertyName ("lastCompletionUpdate")]
		public TaskUpdate_DTO LastCompletionUpdate { get; set; }
		[JsonPropertyName ("lastModified")]
		public System.Nullable<DateTime> LastModified { get; set; }
		[JsonPropertyName ("moved")]
		public bool Moved { get; set; }
		[JsonPropertyName ("name")]
		public string Name { get; set; }
		[JsonPropertyName ("optional")]
		public bool Optional { get; set; }
		[JsonPropertyName ("orderNum")]
		public int OrderNum { get; set; }
		[JsonPropertyName ("orphaned")]
		public bool Orphaned { get; set; }
		[JsonPropertyName ("plannedStart")]
		public System.Nullable<DateTime> PlannedStart { get; set; }
		[JsonPropertyName ("progress")]
		public System.Nullable<int> Progress { get; set; }
		[JsonPropertyName ("repeating")]
		public bool Repeating { get; set; }
		/// <summary>
		/// TaskStatus is looked up in LordaLin.Imms.Client before the System.Threading.Tasks
		/// import, so the imported type applies only when the namespace has no type of that name.
		/// </summary>
		[JsonPropertyName ("status")]
		public System.Nullable<TaskStatus> Status { get; set; }
		[JsonPropertyName ("statusReason")]
		public TaskStatusReason_DTO StatusReason { get; set; }
		[JsonPropertyName ("taskSet")]
		public TaskSet_DTO TaskSet { get; set; }
		[JsonPropertyName ("taskTemplate")]
		public TaskTemplate_DTO TaskTemplate { get; set; }
		[JsonPropertyName ("timesCompleted")]
		public int TimesCompleted { get; set; }
		[JsonPropertyName ("unitOfMeasure")]
		public System.Nullable<MeasureUnit> UnitOfMeasure { get; set; }
		/// <summary>
		/// UnitsEstimate is a plain double while UnitOfMeasure is a nullable enum, so the unit can
		/// be absent while the estimate still reads 0.
		/// </summary>
		[JsonPropertyName ("unitsEstimate")]
		public double UnitsEstimate { get; set; }
		[JsonPropertyName ("updated")]
		public System.Nullable<DateTime> Updated { get; set; }
		[JsonPropertyName ("updatedBy")]
		public User_DTO UpdatedBy { get; set; }
		[JsonPropertyName ("uuid")]
		public string Uuid { get; set; }
		[JsonPropertyName ("workDurationMinutes")]
		public int WorkDurationMinutes { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "3907066f2ff6f6a03bc38ea54bdf1dcc";
	}
}
