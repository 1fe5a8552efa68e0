/*
 * A choice-type EAV value that belongs to an asset history record through History.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetHistoryChoice_DTO
    : EavChoiceValue_DTO
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "dc4d19d16e85d95a2f4a488a00e82c7d";

	[JsonPropertyName("history")]
	public AssetHistory_DTO History { get; set; }
}
