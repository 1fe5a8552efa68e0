/*
 * Filter criteria for a paged asset query, built on PublishPaging_PIDTO. Each list criterion is a
 * collection of ids, UUIDs, serial numbers, models or tags. Two nullable numeric thresholds limit
 * results by creation or update.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetFilters_PIDTO
    : PublishPaging_PIDTO
{
	[JsonPropertyName("assetIds")]
	public ICollection<long> AssetIds { get; set; }

	[JsonPropertyName("assetModel")]
	public ICollection<string> AssetModel { get; set; }

	[JsonPropertyName("assetUuids")]
	public ICollection<string> AssetUuids { get; set; }

	[JsonPropertyName("contractIds")]
	public ICollection<long> ContractIds { get; set; }

	/// <summary>
	/// This is long? rather than long, so the lack of a threshold is null and stays distinct from
	/// zero.
	/// </summary>
	[JsonPropertyName("createdAfter")]
	public long? CreatedAfter { get; set; }

	[JsonPropertyName("locationIds")]
	public ICollection<long> LocationIds { get; set; }

	[JsonPropertyName("serialNums")]
	public ICollection<string> SerialNums { get; set; }

	[JsonPropertyName("statusIds")]
	public ICollection<long> StatusIds { get; set; }

	[JsonPropertyName("tags")]
	public ICollection<string> Tags { get; set; }

	/// <summary>
	/// Like CreatedAfter, this is nullable so that leaving it unset differs from passing zero.
	/// </summary>
	[JsonPropertyName("updatedAfter")]
	public long? UpdatedAfter { get; set; }
}
