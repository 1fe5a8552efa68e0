/*
 * Holds the state and results of an asset issue job, built on JobState_DTO. It carries the job
 * type and state, a time range, elapsed milliseconds, and a group of counters. It also holds the
 * per-entity link records that point back to it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetIssueJobLog_DTO
    : JobState_DTO,

      IDescribed,
      IHasUUID,
      INamed
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "abc77212169b76541cf0f19fb4670679";

	/// <summary>
	/// The counters below are all non-nullable longs, so any key missing from the payload reads as
	/// 0. A zero therefore cannot tell "none" apart from "not reported".
	/// </summary>
	[JsonPropertyName("assetCountUnique")]
	public long AssetCountUnique { get; set; }

	[JsonPropertyName("assetIssueCreatedCount")]
	public long AssetIssueCreatedCount { get; set; }

	[JsonPropertyName("assetIssueDeletedCount")]
	public long AssetIssueDeletedCount { get; set; }

	[JsonPropertyName("assetModelCountUnique")]
	public long AssetModelCountUnique { get; set; }

	[JsonPropertyName("assetModelManufacturerCountUnique")]
	public long AssetModelManufacturerCountUnique { get; set; }

	[JsonPropertyName("assetOwnerCountUnique")]
	public long AssetOwnerCountUnique { get; set; }

	[JsonPropertyName("assetTypeCountUnique")]
	public long AssetTypeCountUnique { get; set; }

	[JsonPropertyName("description")]
	public string Description { get; set; }

	[JsonPropertyName("deviceCountUnique")]
	public long DeviceCountUnique { get; set; }

	[JsonPropertyName("deviceIssueCountTotal")]
	public long DeviceIssueCountTotal { get; set; }

	[JsonPropertyName("deviceTypeCountUnique")]
	public long DeviceTypeCountUnique { get; set; }

	/// <summary>
	/// This is measured in milliseconds, unlike the minute-based durations on AssetIssue_DTO.
	/// </summary>
	[JsonPropertyName("elapsedTimeMilliseconds")]
	public long ElapsedTimeMilliseconds { get; set; }

	/// <summary>
	/// Each AssetIssueJobLogEntity_DTO in this collection has an AssetIssueJobLog property of this
	/// type, so the two can refer to each other.
	/// </summary>
	[JsonPropertyName("entities")]
	public ICollection<AssetIssueJobLogEntity_DTO> Entities { get; set; }

	[JsonPropertyName("jobState")]
	public AssetIssueJobState? JobState { get; set; }

	[JsonPropertyName("jobType")]
	public AssetIssueJobType? JobType { get; set; }

	[JsonPropertyName("locationCountUnique")]
	public long LocationCountUnique { get; set; }

	[JsonPropertyName("name")]
	public string Name { get; set; }

	[JsonPropertyName("problemCauseCountUnique")]
	public long ProblemCauseCountUnique { get; set; }

	/// <summary>
	/// RangeEnd and RangeStart are both nullable and are not checked against each other here.
	/// </summary>
	[JsonPropertyName("rangeEnd")]
	public DateTime? RangeEnd { get; set; }

	[JsonPropertyName("rangeStart")]
	public DateTime? RangeStart { get; set; }

	[JsonPropertyName("resolutionCountUnique")]
	public long ResolutionCountUnique { get; set; }

	[JsonPropertyName("srContractCountUnique")]
	public long SrContractCountUnique { get; set; }

	[JsonPropertyName("srCountIssues")]
	public long SrCountIssues { get; set; }

	[JsonPropertyName("srCountTotal")]
	public long SrCountTotal { get; set; }

	[JsonPropertyName("symptomCountUnique")]
	public long SymptomCountUnique { get; set; }

	[JsonPropertyName("uuid")]
	public string Uuid { get; set; }
}
