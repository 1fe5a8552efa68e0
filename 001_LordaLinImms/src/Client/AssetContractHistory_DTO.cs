/*
 * Records one period in which an asset was tied to a contract. The start and end times each come
 * with the AssetUpdate_DTO that opened or closed the period.
 */
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetContractHistory_DTO
    : EntityWithId_DTO
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "79e9bca9e10aa11e0a9e93972cbbdff9";

	[JsonPropertyName("asset")]
	public Asset_DTO Asset { get; set; }

	[JsonPropertyName("contract")]
	public Contract_DTO Contract { get; set; }

	[JsonPropertyName("end")]
	public DateTime? End { get; set; }

	[JsonPropertyName("endUpdate")]
	public AssetUpdate_DTO EndUpdate { get; set; }

	/// <summary>
	/// Ended is non-nullable and separate from End, so a missing "ended" key reads as false even
	/// when End holds a value.
	/// </summary>
	[JsonPropertyName("ended")]
	public bool Ended { get; set; }

	[JsonPropertyName("start")]
	public DateTime? Start { get; set; }

	[JsonPropertyName("startUpdate")]
	public AssetUpdate_DTO StartUpdate { get; set; }
}
