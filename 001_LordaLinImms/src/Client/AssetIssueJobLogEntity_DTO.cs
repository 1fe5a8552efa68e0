/*
 * Ties an asset issue job log to one entity, given as a bare long id together with a type enum.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetIssueJobLogEntity_DTO
    : IClassCode
{
	[JsonPropertyName("classCode")]
	public virtual string ClassCode { get; set; } = "91cd998cea57b1ea634bce9cfefa8d1e";

	[JsonPropertyName("assetIssueJobLog")]
	public AssetIssueJobLog_DTO AssetIssueJobLog { get; set; }

	/// <summary>
	/// This is a raw numeric id, not a DTO reference. Its meaning depends on EntityType, and both
	/// are nullable.
	/// </summary>
	[JsonPropertyName("entity")]
	public long? Entity { get; set; }

	[JsonPropertyName("entityType")]
	public AssetIssueJobEntityType? EntityType { get; set; }
}
