/*
 * Ties a task template into a TaskSetEntityStateLink_DTO, marking it optional or repeating and
 * listing its preconditions. Each precondition's Link refers back to this type, so the parent
 * link, this item and its preconditions can reference one another in a serialized graph.
 */
#nullable disable

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskSetEntityStateTaskTemplateLink_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("optional")]
		public bool Optional { get; set; }
		[JsonPropertyName ("preconditions")]
		public ICollection<TaskToTaskTemplatePrecondition_DTO> Preconditions { get; set; }
		[JsonPropertyName ("repeating")]
		public bool Repeating { get; set; }
		[JsonPropertyName ("taskSetEntityState")]
		public TaskSetEntityStateLink_DTO TaskSetEntityState { get; set; }
		[JsonPropertyName ("taskTemplate")]
		public ImmsTaskTemplate_DTO TaskTemplate { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "50d908683aea9ae51f38084816da6b17";
	}
}
