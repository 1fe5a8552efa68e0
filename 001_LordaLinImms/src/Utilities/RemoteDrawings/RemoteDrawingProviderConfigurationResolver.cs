/*
 * Turns raw provider settings into a SharePoint or Autodesk ACC configuration, or into a failure
 * naming the bad setting. Each resolver checks its inputs in a fixed order and returns at the
 * first problem, so only one failure is reported. Absent values go through Missing, which wraps
 * the key in a message; malformed values pass the bare key. Both paths share the fixed redirect
 * URI and end with a list of allowed host and port pairs.
 */
using LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

public static class RemoteDrawingProviderConfigurationResolver
{
	/// <summary>
	/// Used when no tenant is given; it then passes IsValidMicrosoftTenant like any supplied value.
	/// </summary>
	private const string DefaultMicrosoftTenant = "organizations";

	private const string MicrosoftGraphScope = "Files.ReadWrite.All";

	private static readonly Uri AutodeskAccAuthority = new("https://developer.api.autodesk.com");

	/// <summary>
	/// SharePoint stores this value as its redirect URI as is; ACC must supply a redirect URI that
	/// IsAllowedRedirectUri matches against it.
	/// </summary>
	private static readonly Uri RemoteDrawingRedirectUri = new("zenvivan://remote-drawing");

	public static RemoteDrawingProviderConfigurationResult ResolveSharePoint(
		string? clientId,
		string? tenant,
		string sharePointHost)
	{
		if (string.IsNullOrWhiteSpace(clientId))
		{
			return RemoteDrawingProviderConfigurationResolver.Missing(
				"oauth:clientId");
		}

		clientId = clientId.Trim();
		// After trimming, the client id must be a hyphenated GUID of 8-4-4-4-12 hex digits, with
		// no braces or parentheses.
		if (!Guid.TryParseExact(clientId, "D", out _))
		{
			return RemoteDrawingProviderConfigurationResult.Failure(
				"oauth:clientId");
		}

		// A blank tenant falls back to the default. The tenant is checked before it is placed in
		// the authority path, so only letters, digits, hyphens and dots reach the URL.
		tenant = string.IsNullOrWhiteSpace(tenant)
			? RemoteDrawingProviderConfigurationResolver.DefaultMicrosoftTenant
			: tenant.Trim();
		if (!RemoteDrawingProviderConfigurationResolver.IsValidMicrosoftTenant(tenant))
		{
			return RemoteDrawingProviderConfigurationResult.Failure(
				"oauth:authority");
		}

		RemoteDrawingAllowedHost allowedHost;
		try
		{
			// SharePoint always gets exactly one allowed host, on port 443; any ArgumentException
			// raised while building it becomes an allowedHosts failure.
			allowedHost = new RemoteDrawingAllowedHost(sharePointHost, 443);
		}
		catch (ArgumentException)
		{
			return RemoteDrawingProviderConfigurationResult.Failure(
				"oauth:allowedHosts");
		}

		Uri authority = new($"https://login.microsoftonline.com/{tenant}/v2.0");

		RemoteDrawingProviderConfiguration configuration = new(
			ProviderName: "sharepoint",
			ConnectorName: "sharepoint",
			Authority: authority,
			ClientId: clientId,
			Scope: RemoteDrawingProviderConfigurationResolver.MicrosoftGraphScope,
			RedirectUri: RemoteDrawingRedirectUri.OriginalString,
			AllowedHosts: new[] { allowedHost });

		return new RemoteDrawingProviderConfigurationResult(configuration);
	}

	public static RemoteDrawingProviderConfigurationResult Resolve(
		AutodeskAccRemoteDrawingSettings settings)
	{
		ArgumentNullException.ThrowIfNull(settings);

		if (!settings.Enabled)
		{
			return RemoteDrawingProviderConfigurationResult.Failure(
				"Missing remote drawing provider property: remote:connector");
		}

		// The parsed authority only decides whether to continue; the configuration always uses the
		// fixed authority constant.
		if (!Uri.TryCreate(settings.Authority, UriKind.Absolute, out Uri? authority)
			|| !RemoteDrawingProviderConfigurationResolver.IsTrustedAutodeskAccAuthority(authority))
		{
			return RemoteDrawingProviderConfigurationResult.Failure(
				"oauth:authority");
		}

		if (string.IsNullOrWhiteSpace(settings.ClientId))
		{
			return RemoteDrawingProviderConfigurationResolver.Missing(
				"oauth:clientId");
		}

		if (string.IsNullOrWhiteSpace(settings.Scope))
		{
			return RemoteDrawingProviderConfigurationResolver.Missing(
				"oauth:scope");
		}

		if (string.IsNullOrWhiteSpace(settings.RedirectUri))
		{
			return RemoteDrawingProviderConfigurationResolver.Missing(
				"oauth:redirectUri");
		}

		if (!RemoteDrawingProviderConfigurationResolver.IsAllowedRedirectUri(settings.RedirectUri))
		{
			return RemoteDrawingProviderConfigurationResult.Failure(
				"oauth:redirectUri");
		}

		if (settings.AllowedHosts is null || settings.AllowedHosts.Length == 0)
		{
			return RemoteDrawingProviderConfigurationResult.Failure(
				"oauth:allowedHosts");
		}

		if (!RemoteDrawingProviderConfigurationResolver.TryParseAllowedHosts(
			settings.AllowedHosts,
			out RemoteDrawingAllowedHost[] allowedHosts,
			out RemoteDrawingProviderConfigurationResult? failure))
		{
			return failure!;
		}

		// Input like [" , ; "] passes the earlier length check but yields no hosts once blank
		// pieces are dropped.
		if (allowedHosts.Length == 0)
		{
			return RemoteDrawingProviderConfigurationResult.Failure(
				"oauth:allowedHosts");
		}

		RemoteDrawingProviderConfiguration configuration = new(
			ProviderName: "autodesk-acc",
			ConnectorName: "autodesk-acc",
			Authority: RemoteDrawingProviderConfigurationResolver.AutodeskAccAuthority,
			ClientId: settings.ClientId.Trim(),
			Scope: settings.Scope.Trim(),
			RedirectUri: settings.RedirectUri.Trim(),
			AllowedHosts: allowedHosts);

		return new RemoteDrawingProviderConfigurationResult(configuration);
	}

	private static bool IsTrustedAutodeskAccAuthority(Uri authority)
	{
		return authority.Scheme == Uri.UriSchemeHttps
			&& authority.IsDefaultPort
			&& string.IsNullOrEmpty(authority.UserInfo)
			&& authority.AbsolutePath == "/"
			&& string.IsNullOrEmpty(authority.Query)
			&& string.IsNullOrEmpty(authority.Fragment)
			&& string.Equals(
				authority.IdnHost.TrimEnd('.'),
				RemoteDrawingProviderConfigurationResolver.AutodeskAccAuthority.IdnHost,
				StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The whole value may be at most 256 characters. Each dot-separated label must be 1 to 63
	/// characters, start and end with an ASCII letter or digit, and hold only those or hyphens.
	/// "contoso.onmicrosoft.com" passes, "a..b" fails on the empty label and "-x" fails on the
	/// leading hyphen.
	/// </summary>
	private static bool IsValidMicrosoftTenant(string tenant)
	{
		return tenant.Length <= 256
			&& tenant.Split('.').All(static segment =>
				segment is { Length: > 0 and <= 63 }
				&& RemoteDrawingProviderConfigurationResolver.IsAsciiLetterOrDigit(segment[0])
				&& RemoteDrawingProviderConfigurationResolver.IsAsciiLetterOrDigit(segment[^1])
				&& segment.All(static character =>
					RemoteDrawingProviderConfigurationResolver.IsAsciiLetterOrDigit(character)
					|| character == '-'));
	}

	/// <summary>
	/// Unlike char.IsLetterOrDigit, this rejects non-ASCII letters and digits.
	/// </summary>
	private static bool IsAsciiLetterOrDigit(char character) =>
		character is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z') or (>= '0' and <= '9');

	private static RemoteDrawingProviderConfigurationResult Missing(string key)
	{
		return RemoteDrawingProviderConfigurationResult.Failure(
			$"Missing remote drawing provider property: {key}");
	}

	/// <summary>
	/// Unparseable or relative values fail. A value that matches the fixed endpoint still fails if
	/// it has any query or fragment.
	/// </summary>
	private static bool IsAllowedRedirectUri(string? value)
	{
		return Uri.TryCreate(value, UriKind.Absolute, out Uri? redirectUri)
			&& OAuthRedirectUriValidator.HasExpectedEndpoint(
				redirectUri,
				RemoteDrawingProviderConfigurationResolver.RemoteDrawingRedirectUri)
			&& string.IsNullOrEmpty(redirectUri.Query)
			&& string.IsNullOrEmpty(redirectUri.Fragment);
	}

	/// <summary>
	/// Each non-blank entry may hold several hosts separated by commas or semicolons, each
	/// optionally followed by :port. "a.example:8443; b.example" yields (a.example, 8443) and
	/// (b.example, null). The first bad piece stops parsing and returns false with the failure set.
	/// </summary>
	private static bool TryParseAllowedHosts(
		IEnumerable<string> values,
		out RemoteDrawingAllowedHost[] allowedHosts,
		out RemoteDrawingProviderConfigurationResult? failure)
	{
		var parsed = new List<RemoteDrawingAllowedHost>();
		foreach (string value in values
			.Where(static it => !string.IsNullOrWhiteSpace(it))
			.SelectMany(RemoteDrawingProviderConfigurationResolver.SplitAllowedHostValues))
		{
			// Splitting into at most two parts keeps everything after the first colon as the port
			// text, so "h:1:2" fails int.TryParse.
			string[] parts = value.Split(
				':',
				2,
				StringSplitOptions.TrimEntries);
			try
			{
				if (parts.Length == 1)
				{
					parsed.Add(new RemoteDrawingAllowedHost(parts[0], null));
					continue;
				}

				if (!int.TryParse(parts[1], out int port))
				{
					return RemoteDrawingProviderConfigurationResolver.InvalidAllowedHosts(out allowedHosts, out failure);
				}

				parsed.Add(new RemoteDrawingAllowedHost(parts[0], port));
			}
			catch (ArgumentException)
			{
				return RemoteDrawingProviderConfigurationResolver.InvalidAllowedHosts(out allowedHosts, out failure);
			}
		}

		// The array can be empty when every piece was blank; Resolve checks for that case
		// afterwards.
		allowedHosts = parsed.ToArray();
		failure = null;

		return true;
	}

	/// <summary>
	/// Sets both out values and returns false, so callers can exit with a single return statement.
	/// </summary>
	private static bool InvalidAllowedHosts(
		out RemoteDrawingAllowedHost[] allowedHosts,
		out RemoteDrawingProviderConfigurationResult? failure)
	{
		allowedHosts = Array.Empty<RemoteDrawingAllowedHost>();
		failure = RemoteDrawingProviderConfigurationResult.Failure(
			"oauth:allowedHosts");

		return false;
	}

	private static IEnumerable<string> SplitAllowedHostValues(string value)
	{
		return value.Split(
			new[] { ',', ';' },
			StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
	}
}
