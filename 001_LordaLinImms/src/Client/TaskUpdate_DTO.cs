/*
 * Carries a task update as JSON. Nullable progress and status stay null when omitted, while the
 * reset flag falls back to false.
 */
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// Update DTO for Tasks.
	/// </summary>
	public class TaskUpdate_DTO:ImmsEntityUpdate_DTO
	{
		[JsonPropertyName("progress")]
		public int? Progress { get; set; }
		[JsonPropertyName("taskReset")]
		public bool TaskReset { get; set; }
		/// <summary>
		/// Stays null when the update leaves the status unchanged.
		/// </summary>
		[JsonPropertyName("taskStatus")]
		public TaskStatus? TaskStatus { get; set; }
		[JsonPropertyName("taskStatusReason")]
		public TaskStatusReason_DTO TaskStatusReason { get; set; }
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "c4d6c1c6378cb9a4e1160640d15980e5";
	}
}
