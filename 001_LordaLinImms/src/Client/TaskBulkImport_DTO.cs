/*
 * A BulkImport_DTO subclass whose only change is its own ClassCode value.
 */
#nullable disable

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskBulkImport_DTO : BulkImport_DTO
	{
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "797dfe79dd9dcbf87a4ca347a3c507d7";
	}
}
