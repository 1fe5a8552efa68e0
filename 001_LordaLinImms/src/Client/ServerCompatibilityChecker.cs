using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Client;

/// <summary>
/// Default implementation of <see cref="IServerCompatibilityChecker"/> that determines compatibility
/// by comparing the server version with the client schema version.
/// </summary>
public sealed class ServerCompatibilityChecker : IServerCompatibilityChecker
{
    /// <summary>
    /// The client factory for creating Immsapi clients.
    /// </summary>
    private readonly IImmsClientFactory clientFactory;

    /// <summary>
    /// The logger.
    /// </summary>
    private readonly ILogger logger;

    /// <summary>
    /// The minimum inclusive semantic version.
    /// </summary>
    private static readonly SemanticVersion MinVersion = SemanticVersion.Parse(ExtractVersion(ImmsClient.SchemaVersion));

    /// <summary>
    /// The maximum exclusive semantic version.
    /// </summary>
    private static readonly SemanticVersion MaxExclusiveVersion = new(MinVersion.Major, MinVersion.Minor + 1, 0);

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerCompatibilityChecker"/> class.
    /// </summary>
    /// <param name="clientFactory">The factory for creating Immsapi clients.</param>
    /// <exception cref="ArgumentNullException"><paramref name="clientFactory"/> is <see langword="null"/>.</exception>
    public ServerCompatibilityChecker(IImmsClientFactory clientFactory)
    {
        this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        logger = Logging.GetLogger<ServerCompatibilityChecker>();
    }

    /// <inheritdoc cref="IServerCompatibilityChecker.CheckCompatibility(string)"/>
    public ServerCompatibilityResult CheckCompatibility(string serverVersion)
    {
        // Unparsable or null server versions give Unknown, not Incompatible.
        if (!SemanticVersion.TryParse(serverVersion, out var version) || version == null)
        {
            return new ServerCompatibilityResult(ServerCompatibilityStatus.Unknown);
        }

        if (version < MinVersion || version >= MaxExclusiveVersion)
        {
            return new ServerCompatibilityResult(ServerCompatibilityStatus.Incompatible, serverVersion);
        }

        return new ServerCompatibilityResult(ServerCompatibilityStatus.Compatible, serverVersion);
    }

    /// <inheritdoc cref="IServerCompatibilityChecker.CheckCompatibility(Uri, CancellationToken)"/>
    public async Task<ServerCompatibilityResult> CheckCompatibility(Uri serverUri, CancellationToken ct = default)
    {
        logger.LogInformation(
            LoginDiagnosticLog.DetailEvent,
            "Compatibility provider request started: server={Server}",
            LoginDiagnosticFacts.GetServer(serverUri));
        try
        {
            // Get API version
            var apiVersionResult = await clientFactory.NewImmsClient(serverUri).AuthenticationProvider.AllEntities(ct);
            var result = CheckCompatibility(apiVersionResult.Content.ApiVersion);
            logger.LogInformation(
                LoginDiagnosticLog.DetailEvent,
                "Compatibility result: status={Status}",
                result.Status);
            return result;
        }
        catch (Exception ex)
        {
            logger.LogWarning(
                LoginDiagnosticLog.DetailEvent,
                "Compatibility request failed; returning Unknown: failure={Failure}",
                LoginDiagnosticFacts.GetFailure(ex));
            ExceptionHandler.OnIgnoredException(ex);
            return new ServerCompatibilityResult(ServerCompatibilityStatus.Unknown);
        }
    }

    /// <summary>
    /// Extracts the core semantic version by removing pre-release suffixes.
    /// </summary>
    /// <param name="version">The full semantic version string.</param>
    /// <returns>The core version without pre-release suffixes (e.g., "1.2.3" from "1.2.3-dev" or "1.2.3-dev-staging").</returns>
    private static string? ExtractVersion(string? version)
    {
        if (version == null)
        {
            return null;
        }

        // Cuts at the first dash, so "1.2.3-dev-staging" gives "1.2.3"; a string with no dash is
        // returned whole.
        var dashIndex = version.IndexOf('-');
        return dashIndex != -1 ? version.Substring(0, dashIndex) : version;
    }
}
