/*
 * Leaves redirect-callback recognition entirely to the validator's supported-callback check.
 */
namespace LordaLin.Imms.Utilities;

public static class UriExtensions
{
    public static bool IsZenviVanOAuthRedirectUri(this Uri uri) =>
        OAuthRedirectUriValidator.IsSupportedCallback(uri);
}
