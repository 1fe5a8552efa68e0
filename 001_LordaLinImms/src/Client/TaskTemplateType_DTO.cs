/*
 * Entity type that groups task templates; each TaskTemplate_DTO in Templates points back to its
 * type through Type.
 */
#nullable disable

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskTemplateType_DTO : EntityType_DTO
	{
		[JsonPropertyName ("templates")]
		public ICollection<TaskTemplate_DTO> Templates { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "cd39fafbe2e05b2a5927433aacc56d75";
	}
}
