/*
 * Mutable login data handed to session creation. AuthenticationProviderProperties starts as an
 * empty array, so it is not null unless set to null.
 */
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Models;

public sealed class UserSessionData : IUserSessionData, IHasAuthenticationProviderProperties
{
    public long UserId { get; set; }
    public string Name { get; set; }
    public string UserName { get; set; }

    public IReadOnlyCollection<KeyValuePair<string, string>> AuthenticationProviderProperties { get; set; }
        = Array.Empty<KeyValuePair<string, string>>();

    public long AuthenticationProviderId { get; set; }
    public AuthScheme AuthScheme { get; set; }
    public ServerVersionData ServerVersionData { get; set; }

    public Uri Uri { get; set; }
}
