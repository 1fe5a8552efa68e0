/*
 * Carries a set of asset ids, a set of metadata timestamp strings and a flag to skip dependencies.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetIdsData_Dto
{
	/// <summary>
	/// System.Text.Json reads an ISet&lt;long&gt; into a HashSet, so duplicate ids in the JSON
	/// array collapse to one and their order is not kept.
	/// </summary>
	[JsonPropertyName("assetIds")]
	public ISet<long> AssetIds { get; set; }

	[JsonPropertyName("metadataLastModified")]
	public ISet<string> MetadataLastModified { get; set; }

	[JsonPropertyName("skipDependencies")]
	public bool SkipDependencies { get; set; }
}
