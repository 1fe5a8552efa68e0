/*
 * Pairs an asset with a contract. It implements IClassCode directly, with a virtual default class
 * code that subclasses can override.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetContract_DTO
    : IClassCode
{
	[JsonPropertyName("classCode")]
	public virtual string ClassCode { get; set; } = "75b3bec5c3691b94258e7104fe43c892";

	[JsonPropertyName("asset")]
	public Asset_DTO Asset { get; set; }

	[JsonPropertyName("contract")]
	public Contract_DTO Contract { get; set; }
}
