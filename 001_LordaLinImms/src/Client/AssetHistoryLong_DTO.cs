/*
 * A long-type EAV value that belongs to an asset history record through History.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetHistoryLong_DTO
    : EavLong_DTO
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "e0ecb1d8ec5710d84affadfb60dfd7a2";

	[JsonPropertyName("history")]
	public AssetHistory_DTO History { get; set; }
}
