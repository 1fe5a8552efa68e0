/*
 * Join record pairing an AttributeChoice_DTO with a TaskTemplate_DTO; the template's
 * AttributeChoices collection holds these items.
 */
#nullable disable

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskTemplateAttributeChoice_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("attributeChoice")]
		public AttributeChoice_DTO AttributeChoice { get; set; }
		[JsonPropertyName ("taskTemplate")]
		public TaskTemplate_DTO TaskTemplate { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "89da2f6095eeb61535a8b04d494d5b4a";
	}
}
