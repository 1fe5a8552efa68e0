/*
 * Decides for each request URI whether an access token should be supplied.
 */
namespace LordaLin.Imms.Client;

public interface IOAuthTokenHandlerFilter
{
    bool ShouldProvideAccessToken(Uri uri);
}
