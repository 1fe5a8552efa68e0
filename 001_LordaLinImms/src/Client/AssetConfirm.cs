/*
 * An edit action on Asset_MDTO that adds a confirmation flag and an optional effective time.
 */
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetConfirm
    : EntityEditAction<Asset_MDTO>
{
	[JsonPropertyName("confirmed")]
	public bool Confirmed { get; set; }

	[JsonPropertyName("effectiveTime")]
	public DateTime? EffectiveTime { get; set; }
}
