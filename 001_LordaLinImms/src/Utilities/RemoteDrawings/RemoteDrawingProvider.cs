namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Connector-neutral configuration for a remote drawing provider.
/// </summary>
/// <param name="ProviderName">User-facing provider name.</param>
/// <param name="ConnectorName">Stable internal connector name.</param>
/// <param name="Authority">OIDC authority.</param>
/// <param name="ClientId">OAuth client identifier.</param>
/// <param name="Scope">Requested scopes.</param>
/// <param name="RedirectUri">Platform-bound callback URI.</param>
/// <param name="AllowedHosts">Exact host/scope allowlist.</param>
public sealed record RemoteDrawingProviderConfiguration(string ProviderName,
    string ConnectorName,
    Uri Authority,
    string ClientId,
    string Scope,
    string RedirectUri,
    IReadOnlyCollection<RemoteDrawingAllowedHost> AllowedHosts);

/// <summary>
/// Configuration result. Invalid/no-provider configurations are represented
/// explicitly so callers can explain configuration failure without consulting a
/// concrete provider class.
/// </summary>
/// <param name="Configuration">Validated configuration when <see cref="IsSuccess"/> is true.</param>
/// <param name="ErrorCode">Failure category when configuration cannot be used.</param>
/// <param name="ErrorMessage">Diagnostic message for developers/logs.</param>
public sealed record RemoteDrawingProviderConfigurationResult(RemoteDrawingProviderConfiguration? Configuration,
    RemoteDrawingErrorCode ErrorCode = RemoteDrawingErrorCode.None,
    string? ErrorMessage = null)
{
    /// <summary>
    /// True when <see cref="ErrorCode"/> is None.
    /// </summary>
    public bool IsSuccess => ErrorCode == RemoteDrawingErrorCode.None;

    /// <summary>Creates a no-provider result without exposing configuration details.</summary>
    public static RemoteDrawingProviderConfigurationResult Failure(string message) =>
        new(null, RemoteDrawingErrorCode.NoProviderConfiguration, message);
}
