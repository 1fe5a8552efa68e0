/*
 * Links a symptom to a contract and a device type with an integer occurrence count and a disabled
 * flag; Occurrences is a plain int and reads as 0 when the JSON omits it.
 */
#nullable disable

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class SymptomOccurrences_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("contract")]
		public Contract_DTO Contract { get; set; }
		[JsonPropertyName ("deviceType")]
		public DeviceType_DTO DeviceType { get; set; }
		[JsonPropertyName ("disabled")]
		public bool Disabled { get; set; }
		[JsonPropertyName ("occurrences")]
		public int Occurrences { get; set; }
		[JsonPropertyName ("symptom")]
		public Symptom_DTO Symptom { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "12edc75b862956772e04eae980cd68b1";
	}
}
