/*
 * Picks the connector for a drawing URI. Share links that the SharePoint connector can route are
 * checked first, and they are configured from the first instance-settings row's Microsoft client
 * id and tenant plus the URI host. For other URIs, Autodesk ACC settings come from the user
 * session store, get the default hosts merged in and written back, take their client id from the
 * instance settings, and are resolved into a provider configuration. That connector is returned
 * only if it can handle the URI. A configuration failure is reported only for URIs that look like
 * ACC hosts; other URIs end as not remote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;
using LordaLin.Imms.Utilities.RemoteDrawings.SharePoint;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed class UserSessionRemoteDrawingConnectorRegistry : IRemoteDrawingConnectorRegistry
{
    /// <summary>
    /// Hosts that always count as ACC: they are merged into stored allowed hosts and are matched
    /// first in IsPotentialAutodeskAccUri.
    /// </summary>
    private static readonly string[] DefaultAutodeskAccAllowedHosts =
    [
        "developer.api.autodesk.com",
        "acc.autodesk.com"
    ];

    /// <summary>
    /// This field and the next are optional; when either is null, CreateConnector creates a new
    /// default instance for each ACC connector it builds.
    /// </summary>
    private readonly IAutodeskAccDataManagementClientFactory? _autodeskAccDataManagementClientFactory;
    private readonly AutodeskAccRemoteDrawingAuthorizationService? _autodeskAccAuthorizationService;
    /// <summary>
    /// Optional; without it the Autodesk client id and the Microsoft client id and tenant are read
    /// as null.
    /// </summary>
    private readonly IDataActionExecutor? _dataActionExecutor;
    private readonly IHasUserSession? _hasUserSession;

    public UserSessionRemoteDrawingConnectorRegistry(
        IHasUserSession hasUserSession,
        IAutodeskAccDataManagementClientFactory? autodeskAccDataManagementClientFactory = null,
        AutodeskAccRemoteDrawingAuthorizationService? autodeskAccAuthorizationService = null,
        IDataActionExecutor? dataActionExecutor = null)
    {
        _autodeskAccDataManagementClientFactory = autodeskAccDataManagementClientFactory;
        _autodeskAccAuthorizationService = autodeskAccAuthorizationService;
        _dataActionExecutor = dataActionExecutor;
        _hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    }

    public async Task<IRemoteDrawingConnector?> GetConnectorAsync(
        Uri uri,
        CancellationToken ct = default)
    {
        // Only the connector is kept; any error code or message in the resolution result is
        // dropped here.
        var result = await ResolveConnectorAsync(uri, ct);
        return result.Connector;
    }

    public async Task<RemoteDrawingConnectorResolutionResult> ResolveConnectorAsync(
        Uri uri,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(uri);

        // This check runs before the session lookup, so share links resolve even with no session
        // or with ACC disabled.
        if (SharePointRemoteDrawingConnector.CanRouteShareLink(uri))
        {
            var microsoftSettings = await GetMicrosoftSettingsAsync(ct);
            var microsoftConfiguration = RemoteDrawingProviderConfigurationResolver.ResolveSharePoint(
                microsoftSettings.ClientId,
                microsoftSettings.Tenant,
                uri.IdnHost);
            if (!microsoftConfiguration.IsSuccess)
            {
                return RemoteDrawingConnectorResolutionResult.Failure(
                    microsoftConfiguration.ErrorCode,
                    microsoftConfiguration.ErrorMessage);
            }

            return RemoteDrawingConnectorResolutionResult.Success(CreateConnector(microsoftConfiguration.Configuration!));
        }

        // A null session gives null settings and so ends as not remote below.
        var storedSettings = GetAutodeskAccRemoteDrawingSettings(_hasUserSession?.UserSession);

        if (storedSettings is null || !storedSettings.Enabled)
        {
            return RemoteDrawingConnectorResolutionResult.NotRemote();
        }

        var autodeskSettings = storedSettings;
        var autodeskClientId = await GetAutodeskClientIdAsync(ct);
        // A copy is built rather than the stored object being changed, so the instance-wide client
        // id is not written into the session.
        var settings = CreateEffectiveAutodeskAccSettings(autodeskSettings, autodeskClientId);

        var configuration = RemoteDrawingProviderConfigurationResolver.Resolve(settings);
        if (!configuration.IsSuccess)
        {
            // Only URIs that look like ACC hosts surface the configuration error; any other URI is
            // returned as not remote.
            if (IsPotentialAutodeskAccUri(uri, settings))
            {
                return RemoteDrawingConnectorResolutionResult.Failure(
                    configuration.ErrorCode,
                    configuration.ErrorMessage);
            }

            return RemoteDrawingConnectorResolutionResult.NotRemote();
        }

        var connector = CreateConnector(configuration.Configuration!);

        // An unsupported connector always answers false here, so an unknown connector name also
        // ends as not remote.
        return connector.CanHandle(uri)
            ? RemoteDrawingConnectorResolutionResult.Success(connector)
            : RemoteDrawingConnectorResolutionResult.NotRemote();
    }

    private static AutodeskAccRemoteDrawingSettings? GetAutodeskAccRemoteDrawingSettings(UserSession? userSession)
    {
        if (userSession is null)
        {
            return null;
        }

        // With no stored key, a fresh enabled object with a copy of the default hosts is returned
        // without being stored, so each call builds a new one.
        if (!userSession.Store.ContainsKey("AutodeskAccRemoteDrawingSettings"))
        {
           return new AutodeskAccRemoteDrawingSettings{  Enabled = true, 
               AllowedHosts = DefaultAutodeskAccAllowedHosts.ToArray()};
        }
        // The read passes null as the default; a null value goes through the next call and comes
        // back null, which the caller treats as not remote.
        var storedSettings = userSession.Store.Get<AutodeskAccRemoteDrawingSettings>("AutodeskAccRemoteDrawingSettings", null);
        return EnsureDefaultAutodeskAccAllowedHosts(userSession, storedSettings);
    }

    private static AutodeskAccRemoteDrawingSettings? EnsureDefaultAutodeskAccAllowedHosts(
        UserSession userSession,
        AutodeskAccRemoteDrawingSettings? settings)
    {
        if (settings is null)
        {
            return null;
        }

        // Blank entries are dropped only when a default host is also missing, because otherwise
        // the original settings are returned unchanged. Example: ["", "a.example.com"] becomes
        // ["a.example.com", "developer.api.autodesk.com", "acc.autodesk.com"].
        var allowedHosts = (settings.AllowedHosts ?? [])
            .Where(host => !string.IsNullOrWhiteSpace(host))
            .ToList();
        var hasChanges = false;

        foreach (var host in DefaultAutodeskAccAllowedHosts)
        {
            // Entries are compared whole and case-insensitively, so "ACC.autodesk.com" counts as
            // present, but "acc.autodesk.com:443" or a comma-separated entry does not, and the
            // default is appended.
            if (allowedHosts.Contains(host, StringComparer.OrdinalIgnoreCase))
            {
                continue;
            }

            allowedHosts.Add(host);
            hasChanges = true;
        }

        if (!hasChanges)
        {
            return settings;
        }

        settings.AllowedHosts = allowedHosts.ToArray();
        // Writing the merged list back lets later calls find every default present and skip this
        // write.
        userSession.Store.Set("AutodeskAccRemoteDrawingSettings", settings);
        return settings;
    }

    private async Task<string?> GetAutodeskClientIdAsync(CancellationToken ct)
    {
        if (_dataActionExecutor is null)
        {
            return null;
        }

        // Takes the lowest-Id row; if there are no rows, the result is null.
        return await _dataActionExecutor.Run(async (dc, ct2) =>
            await dc.Set<Data.Entities.InstanceSetting>()
                .AsNoTracking()
                .OrderBy(instanceSetting => instanceSetting.Id)
                .Select(instanceSetting => instanceSetting.AutodeskClientId)
                .FirstOrDefaultAsync(ct2),
            ct);
    }

    private async Task<MicrosoftRemoteDrawingSettings> GetMicrosoftSettingsAsync(CancellationToken ct)
    {
        if (_dataActionExecutor is null)
        {
            return new MicrosoftRemoteDrawingSettings(null, null);
        }

        // An empty table gives null from the query, which falls back to a pair of null values.
        return await _dataActionExecutor.Run(async (dc, ct2) =>
            await dc.Set<Data.Entities.InstanceSetting>()
                .AsNoTracking()
                .OrderBy(instanceSetting => instanceSetting.Id)
                .Select(instanceSetting => new MicrosoftRemoteDrawingSettings(
                    instanceSetting.MicrosoftClientId,
                    instanceSetting.MicrosoftTenant))
                .FirstOrDefaultAsync(ct2),
            ct) ?? new MicrosoftRemoteDrawingSettings(null, null);
    }

    private static AutodeskAccRemoteDrawingSettings CreateEffectiveAutodeskAccSettings(
        AutodeskAccRemoteDrawingSettings settings,
        string? autodeskClientId)
    {
        // Every field but ClientId is copied; the instance-settings client id replaces the
        // session's value, even when it is null.
        return new AutodeskAccRemoteDrawingSettings
        {
            Enabled = settings.Enabled,
            Authority = settings.Authority,
            ClientId = autodeskClientId,
            RedirectUri = settings.RedirectUri,
            Scope = settings.Scope,
            AllowedHosts = settings.AllowedHosts
        };
    }

    private static bool IsPotentialAutodeskAccUri(Uri uri, AutodeskAccRemoteDrawingSettings settings)
    {
        // Example: "ACC.Autodesk.com." becomes "acc.autodesk.com" before it is compared.
        var uriHost = uri.Host.TrimEnd('.').ToLowerInvariant();
        if (DefaultAutodeskAccAllowedHosts.Contains(
                uriHost,
                StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }

        // One allowed-hosts entry may hold several hosts with ports. Example: "A.example.com:443;
        // b.example.com" yields "a.example.com" and "b.example.com".
        return (settings.AllowedHosts ?? [])
            .Where(host => !string.IsNullOrWhiteSpace(host))
            .SelectMany(SplitAllowedHostValues)
            .Select(GetAllowedHostName)
            .Any(host => string.Equals(host, uriHost, StringComparison.OrdinalIgnoreCase));
    }

    private static IEnumerable<string> SplitAllowedHostValues(string value)
    {
        return value.Split(
            [',', ';'],
            StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
    }

    private static string GetAllowedHostName(string value)
    {
        // Splitting at the first colon only drops a trailing port and keeps just the host part.
        return value.Split([':'], 2, StringSplitOptions.TrimEntries)[0]
            .Trim()
            .TrimEnd('.')
            .ToLowerInvariant();
    }

    private IRemoteDrawingConnector CreateConnector(RemoteDrawingProviderConfiguration configuration)
    {
        // The name comes from the resolved configuration. In the SharePoint branch the result is
        // returned as a success without a CanHandle check, even when it is the unsupported
        // connector.
        return configuration.ConnectorName switch
        {
            "autodesk-acc" => new AutodeskAccRemoteDrawingConnector(
                configuration,
                _autodeskAccDataManagementClientFactory ?? new AutodeskAccDataManagementClientFactory(),
                _autodeskAccAuthorizationService ?? new AutodeskAccRemoteDrawingAuthorizationService()),
            "http" => new HttpRemoteDrawingConnector(configuration),
            "sharepoint" => new SharePointRemoteDrawingConnector(configuration),
            _ => new UnsupportedRemoteDrawingConnector(configuration)
        };
    }

    /// <summary>
    /// Serves as the query projection; a pair of null values stands for no Microsoft settings.
    /// </summary>
    private sealed record MicrosoftRemoteDrawingSettings(string? ClientId, string? Tenant);
}
