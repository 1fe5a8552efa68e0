/*
 * Wraps a list of Asset_PDTO under the "assets" key.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetList_PDTO
{
	[JsonPropertyName("assets")]
	public IList<Asset_PDTO> Assets { get; set; }
}
