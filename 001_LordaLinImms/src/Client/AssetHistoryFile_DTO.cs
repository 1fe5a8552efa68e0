/*
 * A file-type EAV value that belongs to an asset history record through History.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetHistoryFile_DTO
    : EavFile_DTO
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "9e74babc7fececce13a2659fc5baad3e";

	[JsonPropertyName("history")]
	public AssetHistory_DTO History { get; set; }
}
