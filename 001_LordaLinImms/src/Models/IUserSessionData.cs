/*
 * Carries what a session needs: the user's id and names, the authentication provider and scheme,
 * the server version data and the server Uri.
 */
using System;

namespace LordaLin.Imms.Models
{
    public interface IUserSessionData
    {
        long UserId { get; }
        string Name { get; }
        string UserName { get; }
        long AuthenticationProviderId { get; }
        AuthScheme AuthScheme { get; }
        ServerVersionData ServerVersionData { get; }
        Uri Uri { get; }
    }
}
