/*
 * Describes a template for task sets: its name and description, the state machine it uses, audit
 * fields and three collections of join records (attribute choices, no-value attributes and
 * per-state links). It also lists the TaskSet_DTO instances made from it. Each TaskSet_DTO points
 * back through its TaskSetTemplate property, as the join records do, so populated objects can
 * reference each other in cycles.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskSetTemplate_DTO : TemplateBasedEntity_DTO, INamed
	{
		[JsonPropertyName ("attributeChoices")]
		public ICollection<TaskSetTemplateAttributeChoice_DTO> AttributeChoices { get; set; }
		[JsonPropertyName ("created")]
		public System.Nullable<DateTime> Created { get; set; }
		[JsonPropertyName ("createdBy")]
		public User_DTO CreatedBy { get; set; }
		[JsonPropertyName ("description")]
		public string Description { get; set; }
		[JsonPropertyName ("entityStates")]
		public ICollection<TaskSetEntityStateLink_DTO> EntityStates { get; set; }
		[JsonPropertyName ("name")]
		public string Name { get; set; }
		[JsonPropertyName ("noValueAttributes")]
		public ICollection<TaskSetTemplateNoValueAttribute_DTO> NoValueAttributes { get; set; }
		[JsonPropertyName ("stateMachine")]
		public EntityStateMachine_DTO StateMachine { get; set; }
		[JsonPropertyName ("taskSetTemplateInstances")]
		public ICollection<TaskSet_DTO> TaskSetTemplateInstances { get; set; }
		[JsonPropertyName ("updated")]
		public System.Nullable<DateTime> Updated { get; set; }
		[JsonPropertyName ("updatedBy")]
		public User_DTO UpdatedBy { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "6bc617af01d8e90a7b7b9dc8123d7fda";
	}
}
