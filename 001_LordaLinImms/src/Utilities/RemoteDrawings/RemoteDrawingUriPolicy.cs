/*
 * Accepts a remote drawing URL only if it is absolute https without user info and its normalized
 * host and port appear in the given allowed list. The normalized URI is returned for later use.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed class RemoteDrawingUriPolicy
{
	public static RemoteDrawingUriPolicyResult TryCreate(
		string? remoteUrl,
		IReadOnlyCollection<RemoteDrawingAllowedHost> allowedHosts)
	{
		// Malformed or non-https input is reported as InvalidRemoteUri; a well-formed URL whose
		// host is not listed is reported as NoConnector instead.
		if (!Uri.TryCreate(remoteUrl, UriKind.Absolute, out Uri? uri)
			|| uri.Scheme != Uri.UriSchemeHttps
			|| !string.IsNullOrEmpty(uri.UserInfo))
		{
			return RemoteDrawingUriPolicyResult.Failure(RemoteDrawingErrorCode.InvalidRemoteUri);
		}

		var normalizedUri = new UriBuilder(uri)
		{
			Host = uri.Host.TrimEnd('.').ToLowerInvariant(),
			Port = uri.IsDefaultPort ? -1 : uri.Port
		}.Uri;

		if (!RemoteDrawingUriPolicy.IsAllowed(normalizedUri, allowedHosts))
		{
			return RemoteDrawingUriPolicyResult.Failure(RemoteDrawingErrorCode.NoConnector);
		}

		return new RemoteDrawingUriPolicyResult(normalizedUri, RemoteDrawingErrorCode.None);
	}

	private static bool IsAllowed(Uri uri, IEnumerable<RemoteDrawingAllowedHost> allowedHosts)
	{
		string host = uri.Host.TrimEnd('.').ToLowerInvariant();
		// A default port is compared as 443, the port the SharePoint resolver records; hosts are
		// compared with exact string equality.
		int port = uri.IsDefaultPort ? 443 : uri.Port;

		return allowedHosts.Any(allowed => allowed.Host == host && allowed.Port == port);
	}
}
