/*
 * Join record pairing an EavAttribute_DTO with a TaskTemplate_DTO; the template lists these under
 * NoValueAttributes.
 */
#nullable disable

using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskTemplateNoValueAttribute_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("attribute")]
		public EavAttribute_DTO Attribute { get; set; }
		[JsonPropertyName ("taskTemplate")]
		public TaskTemplate_DTO TaskTemplate { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "0c800356f2ac2029672a785d706e2763";
	}
}
