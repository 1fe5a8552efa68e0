/*
 * Builds a new UserSession from login data. It checks the input, reloads the profile's sessions,
 * and asks the profile for a new session for the Uri and the provider and user ids. It then copies
 * the display names and saves the auth service's cookies for that Uri into the session's secure
 * storage.
 */
using LordaLin.Imms.Services;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Models;

public sealed class UserSessionCreator : IUserSessionCreator
{
    private readonly AppModel appModel;
    private readonly IAuthenticationService authService;

    public UserSessionCreator(AppModel appModel, IAuthenticationService authService)
    {
        this.appModel = appModel ?? throw new System.ArgumentNullException(nameof(appModel));
        this.authService = authService ?? throw new System.ArgumentNullException(nameof(authService));
    }

    public async Task<UserSession> NewUserSessionAsync(IUserSessionData sessionData, CancellationToken ct = default)
    {
        if (sessionData is null)
        {
            throw new System.ArgumentNullException(nameof(sessionData));
        }
        else if (sessionData.Uri == null)
        {
            throw new System.ArgumentException(nameof(sessionData.Uri));
        }

        appModel.UserProfile.ReloadSessions();
        var session = appModel.UserProfile.NewSession(sessionData.Uri, sessionData.AuthenticationProviderId, sessionData.UserId);
        // Only Name and UserName are copied here; AuthScheme and ServerVersionData in sessionData
        // are not applied to the session by this method.
        session.Name = sessionData.Name;
        session.UserName = sessionData.UserName;

        // An empty or null cookie string makes SetCookiesAsync delete any stored cookies rather
        // than save them.
        var cookies = authService.GetCookies(sessionData.Uri);
        await session.SetCookiesAsync(cookies);

        return session;
    }
}
