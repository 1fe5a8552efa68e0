/*
 * Describes a named reason tied to a task status, with a disabled flag and audit fields for
 * creation, update and last modification.
 */
#nullable disable

using System;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client
{
	public class TaskStatusReason_DTO : EntityWithId_DTO, ICanBeDisabled, IHasLastModified, INamed
	{
		[JsonPropertyName ("created")]
		public System.Nullable<DateTime> Created { get; set; }
		[JsonPropertyName ("createdBy")]
		public User_DTO CreatedBy { get; set; }
		[JsonPropertyName ("disabled")]
		public bool Disabled { get; set; }
		[JsonPropertyName ("lastModified")]
		public System.Nullable<DateTime> LastModified { get; set; }
		[JsonPropertyName ("name")]
		public string Name { get; set; }
		/// <summary>
		/// Because the enclosing namespace is searched before using directives, TaskStatus resolves
		/// to a type in LordaLin.Imms.Client if one exists, and otherwise to
		/// System.Threading.Tasks.TaskStatus.
		/// </summary>
		[JsonPropertyName ("status")]
		public System.Nullable<TaskStatus> Status { get; set; }
		[JsonPropertyName ("updated")]
		public System.Nullable<DateTime> Updated { get; set; }
		[JsonPropertyName ("updatedBy")]
		public User_DTO UpdatedBy { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "414571712f356397d736fda611169169";
	}
}
