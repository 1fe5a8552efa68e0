/*
 * A double-type EAV value that belongs to an asset history record through History.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetHistoryDouble_DTO
    : EavDouble_DTO
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "9341ecf47c0f49f41fd3089a3f8d669b";

	[JsonPropertyName("history")]
	public AssetHistory_DTO History { get; set; }
}
