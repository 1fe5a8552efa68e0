/*
 * Groups Task_DTO items under the TaskSetTemplate_DTO they come from; Task_DTO refers back through
 * its TaskSet property.
 */
#nullable disable

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskSet_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("taskSetTemplate")]
		public TaskSetTemplate_DTO TaskSetTemplate { get; set; }
		[JsonPropertyName ("tasks")]
		public ICollection<Task_DTO> Tasks { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "3dbf30a73356c80b4c3434ac97af551f";
	}
}
