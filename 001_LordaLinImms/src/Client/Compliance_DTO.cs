/*
 * Holds a compliance message and a non-compliant flag, which reads false whenever the JSON omits
 * it.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class Compliance_DTO : IClassCode
{
	[JsonPropertyName("classCode")]
	public virtual string? ClassCode {get; set;} = "1d6996fa8c5e538410fe275980db4e69";

	[JsonPropertyName("complianceMessage")]
	public string? ComplianceMessage {get; set;}

	[JsonPropertyName("nonCompliant")]
	public bool NonCompliant {get; set;}
}
