using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Model containing the OAuth parameters.
/// </summary>
public sealed class OAuthParameterModel
{
	/// <summary>
	/// Gets or sets the identity provider hint value.
	/// </summary>
	[JsonPropertyName("idp_hint_value")]
	public string? IdpHintValue { get; set; }

	/// <summary>
	/// Gets or sets the metadata URL.
	/// </summary>
	[JsonPropertyName("metadata_url")]
	public string? MetaDataUrl { get; set; }

	/// <summary>
	/// Gets or sets the request scope.
	/// </summary>
	[JsonPropertyName("request_scope")]
	public string? RequestScope { get; set; }

	/// <summary>
	/// Gets or sets the client identifier.
	/// </summary>
	[JsonPropertyName("client_id")]
	public string? ClientId { get; set; }

	/// <summary>
	/// Gets or sets the iOS client identifier.
	/// </summary>
	[JsonPropertyName("ios_client_id")]
	public string? IosClientId { get; set; }

	/// <summary>
	/// Gets or sets the Android client identifier.
	/// </summary>
	[JsonPropertyName("android_client_id")]
	public string? AndroidClientId { get; set; }

	/// <summary>
	/// Gets or sets the Windows client identifier.
	/// </summary>
	[JsonPropertyName("win_client_id")]
	public string? WinClientId { get; set; }

	/// <summary>
	/// Gets or sets the identity provider hint name.
	/// </summary>
	[JsonPropertyName("idp_hint_name")]
	public string? IdpHintName { get; set; }

	/// <summary>
	/// Gets or sets the login hint.
	/// </summary>
	[JsonPropertyName("login_hint")]
	public string? LoginHint { get; set; }

	/// <summary>
	/// Gets a value indicating whether the request uses the Google hosted endpoint.
	/// </summary>
	[JsonIgnore]
	public bool IsUsingGoogle
	{
		// A missing or relative MetaDataUrl yields false here rather than throwing.
		get
		{
			if (Uri.TryCreate(this.MetaDataUrl, UriKind.Absolute, out var uri))
			{
				// This is an ordinal, case-sensitive suffix test with a leading dot, so a bare
				// google.com host is not matched, while a subdomain such as accounts.google.com
				// is.
				return uri.Host.EndsWith(".google.com");
			}

			return false;
		}
	}
}
