/*
 * Precondition on a task template link that names a task template which comes before it; Link
 * refers back to the owning TaskSetEntityStateTaskTemplateLink_DTO.
 */
#nullable disable

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskToTaskTemplatePrecondition_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("link")]
		public TaskSetEntityStateTaskTemplateLink_DTO Link { get; set; }
		[JsonPropertyName ("precedingTaskTemplate")]
		public TaskTemplate_DTO PrecedingTaskTemplate { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "940f6c6b9fab092aca24912e72e0ec74";
	}
}
