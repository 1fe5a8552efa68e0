/*
 * A datetime EAV value that belongs to an asset history record through History.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetHistoryDatetime_DTO
    : EavDatetime_DTO
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "b9c7332fb3c1d71c9cf75aea6c99334c";

	[JsonPropertyName("history")]
	public AssetHistory_DTO History { get; set; }
}
