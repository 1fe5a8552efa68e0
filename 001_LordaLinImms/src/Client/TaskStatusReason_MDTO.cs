/*
 * Subclass of TaskStatusReason_DTO that only replaces the inherited ClassCode default with its own
 * string.
 */
#nullable disable

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskStatusReason_MDTO : TaskStatusReason_DTO
	{
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "c95c3027293ea43668cd503a8f861ca8";
	}
}
