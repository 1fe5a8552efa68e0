/*
 * A MachineTransition_DTO whose only change is this type's own class code.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetMachineTransition_DTO
    : MachineTransition_DTO
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "07fe8b70660d9ee9e0705a578780b35c";
}
