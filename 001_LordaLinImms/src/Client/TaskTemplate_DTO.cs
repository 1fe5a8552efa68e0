/*
 * Describes a task template: display fields, a TaskTemplateType_DTO type, a Permission_DTO,
 * scheduling numbers (durations, crew size, order), skip and percent-complete switches, audit
 * fields and three collections of join records. It also lists the Task_DTO instances made from it.
 * Those tasks, the join records and the type all point back to the template, so a populated graph
 * can contain cycles.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskTemplate_DTO : TemplateBasedEntity_DTO, IColored, INamed
	{
		[JsonPropertyName ("allowPercentComplete")]
		public bool AllowPercentComplete { get; set; }
		[JsonPropertyName ("allowSkip")]
		public bool AllowSkip { get; set; }
		[JsonPropertyName ("attributeChoices")]
		public ICollection<TaskTemplateAttributeChoice_DTO> AttributeChoices { get; set; }
		[JsonPropertyName ("color")]
		public System.Nullable<int> Color { get; set; }
		[JsonPropertyName ("created")]
		public System.Nullable<DateTime> Created { get; set; }
		[JsonPropertyName ("createdBy")]
		public User_DTO CreatedBy { get; set; }
		/// <summary>
		/// The duration, crew size and order numbers are plain ints, so a missing JSON key yields 0
		/// rather than null; among the numbers, only Color is nullable.
		/// </summary>
		[JsonPropertyName ("defaultDurationMinutes")]
		public int DefaultDurationMinutes { get; set; }
		[JsonPropertyName ("description")]
		public string Description { get; set; }
		[JsonPropertyName ("eavIncludes")]
		public ICollection<TaskTemplateEavInclude_DTO> EavIncludes { get; set; }
		[JsonPropertyName ("minimumDurationMinutes")]
		public int MinimumDurationMinutes { get; set; }
		[JsonPropertyName ("name")]
		public string Name { get; set; }
		[JsonPropertyName ("noValueAttributes")]
		public ICollection<TaskTemplateNoValueAttribute_DTO> NoValueAttributes { get; set; }
		[JsonPropertyName ("normalCrewSize")]
		public int NormalCrewSize { get; set; }
		[JsonPropertyName ("orderNum")]
		public int OrderNum { get; set; }
		[JsonPropertyName ("permission")]
		public Permission_DTO Permission { get; set; }
		[JsonPropertyName ("taskInstances")]
		public ICollection<Task_DTO> TaskInstances { get; set; }
		[JsonPropertyName ("type")]
		public TaskTemplateType_DTO Type { get; set; }
		[JsonPropertyName ("updated")]
		public System.Nullable<DateTime> Updated { get; set; }
		[JsonPropertyName ("updatedBy")]
		public User_DTO UpdatedBy { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "d56f5088d39158ffa2c5ba87a1ce9aca";
	}
}
