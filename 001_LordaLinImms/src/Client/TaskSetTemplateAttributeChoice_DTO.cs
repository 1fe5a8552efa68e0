/*
 * Join record pairing an AttributeChoice_DTO with a TaskSetTemplate_DTO; the template's
 * AttributeChoices collection holds these items.
 */
#nullable disable

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskSetTemplateAttributeChoice_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("attributeChoice")]
		public AttributeChoice_DTO AttributeChoice { get; set; }
		[JsonPropertyName ("taskSetTemplate")]
		public TaskSetTemplate_DTO TaskSetTemplate { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "83b2ee2b3c8191cf27451e61e4ef288c";
	}
}
