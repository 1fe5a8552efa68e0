/*
 * A string-type EAV value that belongs to an asset history record through History.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetHistoryString_DTO
    : EavString_DTO
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "b1d1ff32c365cf788d8763a3a1867a44";

	[JsonPropertyName("history")]
	public AssetHistory_DTO History { get; set; }
}
