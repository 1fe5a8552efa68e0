/*
 * A snapshot of an asset, built on AssetBase_DTO, that links back to its Asset and to a
 * Journal_DTO. It keeps custom field values in six typed collections whose element types each
 * point back through History. Previous points to another AssetHistory_DTO, so snapshots can chain
 * together.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetHistory_DTO
    : AssetBase_DTO
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "15550e70a3db54f515257da82c08b516";

	[JsonPropertyName("asset")]
	public Asset_DTO Asset { get; set; }

	/// <summary>
	/// Each element's History property refers back to a snapshot. A graph where that reference
	/// closes the loop cannot be written by the default System.Text.Json settings without reference
	/// handling.
	/// </summary>
	[JsonPropertyName("choiceFields")]
	public ICollection<AssetHistoryChoice_DTO> ChoiceFields { get; set; }

	/// <summary>
	/// A non-nullable flag that reads as false when the key is absent. It is kept apart from the
	/// six field collections, which may simply be null.
	/// </summary>
	[JsonPropertyName("customFieldsMissing")]
	public bool CustomFieldsMissing { get; set; }

	[JsonPropertyName("doubleFields")]
	public ICollection<AssetHistoryDouble_DTO> DoubleFields { get; set; }

	[JsonPropertyName("fileFields")]
	public ICollection<AssetHistoryFile_DTO> FileFields { get; set; }

	[JsonPropertyName("journal")]
	public Journal_DTO Journal { get; set; }

	[JsonPropertyName("longFields")]
	public ICollection<AssetHistoryLong_DTO> LongFields { get; set; }

	/// <summary>
	/// The property is self-typed, so each snapshot can nest an earlier one. Serializing a long
	/// chain gives nested JSON as deep as the chain.
	/// </summary>
	[JsonPropertyName("previous")]
	public AssetHistory_DTO Previous { get; set; }

	[JsonPropertyName("stringFields")]
	public ICollection<AssetHistoryString_DTO> StringFields { get; set; }

	[JsonPropertyName("timeFields")]
	public ICollection<AssetHistoryDatetime_DTO> TimeFields { get; set; }
}
