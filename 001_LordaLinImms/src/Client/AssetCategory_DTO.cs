/*
 * Describes the JSON form of an asset category. It extends EntityCategory_DTO with its own class
 * code, an optional asset class and an attached state machine.
 */
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetCategory_DTO
    : EntityCategory_DTO
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "0e0f37b29d062e72e530f212baf752bf";

	[JsonPropertyName("type")]
	public AssetClass? Type { get; set; }

	[JsonPropertyName("machine")]
	public AssetStateMachine_DTO Machine { get; set; }
}
