/*
 * Links a task set template to an entity state, with an auto-transition flag and the task template
 * links used in that state. TaskTemplates holds TaskSetEntityStateTaskTemplateLink_DTO items that
 * point back here, forming a two-way reference.
 */
#nullable disable

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskSetEntityStateLink_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("autoTransition")]
		public bool AutoTransition { get; set; }
		[JsonPropertyName ("scopeState")]
		public EntityState_DTO ScopeState { get; set; }
		[JsonPropertyName ("taskSetTemplate")]
		public TaskSetTemplate_DTO TaskSetTemplate { get; set; }
		[JsonPropertyName ("taskTemplates")]
		public ICollection<TaskSetEntityStateTaskTemplateLink_DTO> TaskTemplates { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "d8c6c9becfcf056a50778451a01bcdc5";
	}
}
