/*
 * Join record pairing an EavAttribute_DTO with a TaskSetTemplate_DTO; the template lists these
 * under NoValueAttributes.
 */
#nullable disable

using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskSetTemplateNoValueAttribute_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("attribute")]
		public EavAttribute_DTO Attribute { get; set; }
		[JsonPropertyName ("taskSetTemplate")]
		public TaskSetTemplate_DTO TaskSetTemplate { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "e09cb1f3449bceb6039d982b57f669fb";
	}
}
