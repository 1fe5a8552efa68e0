/*
 * Holds an asset condition code as it goes over JSON. Every property maps to a camel-case key
 * through JsonPropertyName. The class adds compliance and usability enums, audit fields, and links
 * to a disposal condition code and a supply condition code. It also fills in the members declared
 * by its naming, describing, disabling and last-modified interfaces.
 */
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetConditionCode_DTO
    : EntityWithId_DTO,

      ICanBeDisabled,
      IDescribed,
      IHasLastModified,
      INamed,
      ITitled
{
	/// <summary>
	/// Overrides the base class code with this type's own fixed default, so an instance made with
	/// new carries it before any JSON is read.
	/// </summary>
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "03ade70c682ecbcf631c3dea398929db";

	[JsonPropertyName("compliance")]
	public AssetConditionCompliance? Compliance { get; set; }

	[JsonPropertyName("created")]
	public DateTime? Created { get; set; }

	[JsonPropertyName("createdBy")]
	public User_DTO CreatedBy { get; set; }

	[JsonPropertyName("description")]
	public string Description { get; set; }

	/// <summary>
	/// This is a plain bool rather than bool?, so a payload with no "disabled" key reads as false,
	/// not as unknown.
	/// </summary>
	[JsonPropertyName("disabled")]
	public bool Disabled { get; set; }

	[JsonPropertyName("disposalConditionCode")]
	public DisposalConditionCode_DTO DisposalConditionCode { get; set; }

	[JsonPropertyName("lastModified")]
	public DateTime? LastModified { get; set; }

	[JsonPropertyName("name")]
	public string Name { get; set; }

	[JsonPropertyName("supplyConditionCode")]
	public SupplyConditionCode_DTO SupplyConditionCode { get; set; }

	[JsonPropertyName("title")]
	public string Title { get; set; }

	[JsonPropertyName("updated")]
	public DateTime? Updated { get; set; }

	[JsonPropertyName("updatedBy")]
	public User_DTO UpdatedBy { get; set; }

	[JsonPropertyName("usability")]
	public AssetConditionUsability? Usability { get; set; }
}
