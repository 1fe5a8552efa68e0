/*
 * Join record that includes an EavAttribute_DTO in a TaskTemplate_DTO with a nullable
 * FieldBehavior; a null Behavior means the JSON gave no value, not a default enum member.
 */
#nullable disable

using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskTemplateEavInclude_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("attribute")]
		public EavAttribute_DTO Attribute { get; set; }
		[JsonPropertyName ("behavior")]
		public System.Nullable<FieldBehavior> Behavior { get; set; }
		[JsonPropertyName ("taskTemplate")]
		public TaskTemplate_DTO TaskTemplate { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "2ccbaed90b6b6f56180208b617b27b76";
	}
}
