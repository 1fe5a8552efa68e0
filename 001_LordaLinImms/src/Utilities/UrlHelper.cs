/*
 * Builds an in-app fragment link to an entity's full-page view: type Asset and id 42 give the
 * session URI followed by #:AssetFullPage;viewModelId=42.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public static class UrlHelper
{
    public static string EntityDetailsUrl(IHasUserSession hasUserSession, string type, long id)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);

        if (string.IsNullOrWhiteSpace(type))
        {
            throw new ArgumentException(null, nameof(type));
        }

        return $"{hasUserSession.UserSession.Uri}#:{type}FullPage;viewModelId={id}";
    }
}
