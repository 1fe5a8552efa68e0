/*
 * Builds Autodesk ACC remote drawing settings from a provider's key-value properties. It applies
 * only when the connector property names this connector. It fills the settings from the OAuth keys
 * and returns them only if the shared configuration resolver accepts them.
 */
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

public sealed class AutodeskAccRemoteDrawingSettings
{
    public bool Enabled { get; set; }

    public string Authority { get; set; } = "https://developer.api.autodesk.com";

    public string? ClientId { get; set; }

    public string RedirectUri { get; set; } = "zenvivan://remote-drawing";

    public string Scope { get; set; } = "data:read";

    public string[] AllowedHosts { get; set; } = ["developer.api.autodesk.com"];

    public static bool TryCreateFromProviderProperties(
        IEnumerable<KeyValuePair<string, string>>? properties,
        out AutodeskAccRemoteDrawingSettings? settings)
    {
        // Keys match case-sensitively; blank keys are dropped and a repeated key keeps its last
        // value.
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        if (properties is not null)
        {
            foreach (var property in properties)
            {
                if (!string.IsNullOrWhiteSpace(property.Key))
                {
                    values[property.Key] = property.Value;
                }
            }
        }

        // The connector value itself is compared ignoring case, so "Autodesk-ACC" also qualifies.
        if (!values.TryGetValue(
                "remote:connector",
                out var connector)
            || !string.Equals(
                connector,
                "autodesk-acc",
                StringComparison.OrdinalIgnoreCase))
        {
            settings = null;
            return false;
        }

        string? GetValue(string key)
        {
            return values.GetValueOrDefault(key);
        }

        // Enabled is set to true for any matching connector. Allowed hosts are split on commas or
        // semicolons with trimming, so "x; y,," becomes two hosts, and a missing key yields an
        // empty array.
        settings = new AutodeskAccRemoteDrawingSettings
        {
            Enabled = true,
            Authority = GetValue("oauth:authority"),
            ClientId = GetValue("oauth:clientId"),
            Scope = GetValue("oauth:scope"),
            RedirectUri = GetValue("oauth:redirectUri"),
            AllowedHosts = GetValue("oauth:allowedHosts")?
                .Split(
                    [',', ';'],
                    StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) ?? []
        };

        // Settings rejected by the resolver are discarded, so a caller never receives a populated
        // object alongside false.
        if (!RemoteDrawingProviderConfigurationResolver.Resolve(settings).IsSuccess)
        {
            settings = null;
            return false;
        }

        return true;
    }
}
