/*
 * Holds an authorization flag plus optional token and scope strings, all freely settable.
 */
namespace LordaLin.Imms.Utilities;

public sealed class AuthInfo
{
    public bool IsAuthorized { get; set; }

    public string? AccessToken { get; set; }

    public string? RefreshToken { get; set; }

    public string? Scope { get; set; }

    public string? IdToken { get; set; }
}
