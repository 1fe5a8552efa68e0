/*
 * Holds the state of an asset lifetime job, built on JobState_DTO. It carries the job type, an
 * optional scan weekday number, asset and model counts, and the assets and models it covered.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetLifetimeJobLog_DTO
    : JobState_DTO,

      IDescribed,
      INamed
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "8f92dbae8c18ca3d12dfe4cc448b7e42";

	/// <summary>
	/// AssetCount and ModelCount are non-nullable ints, so they read as 0 when absent.
	/// </summary>
	[JsonPropertyName("assetCount")]
	public int AssetCount { get; set; }

	/// <summary>
	/// Unlike the collection-typed id filters elsewhere, asset ids here are one string. ModelIds
	/// and ModelNames are strings too.
	/// </summary>
	[JsonPropertyName("assetIds")]
	public string AssetIds { get; set; }

	[JsonPropertyName("description")]
	public string Description { get; set; }

	[JsonPropertyName("elapsedTimeMilliseconds")]
	public long ElapsedTimeMilliseconds { get; set; }

	[JsonPropertyName("jobType")]
	public AssetLifetimeJobType? JobType { get; set; }

	/// <summary>
	/// This is int? rather than int, so "no weekday set" is null and never 0.
	/// </summary>
	[JsonPropertyName("lifetimeFullScanDayOfWeekNumber")]
	public int? LifetimeFullScanDayOfWeekNumber { get; set; }

	[JsonPropertyName("modelCount")]
	public int ModelCount { get; set; }

	[JsonPropertyName("modelIds")]
	public string ModelIds { get; set; }

	[JsonPropertyName("modelNames")]
	public string ModelNames { get; set; }

	[JsonPropertyName("name")]
	public string Name { get; set; }
}
