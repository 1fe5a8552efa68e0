/*
 * Brings a user session into use and sends the user to login when that does not finish.
 * InitializeSessionAsync runs DoInitializeSessionAsync on the thread pool. That method reuses the
 * current session if it has synchronized; otherwise it creates one and installs it through
 * appModel.ChangeUserSessionAsync, seeding the data store with the user when one is given. It then
 * reads the OAuth access token, refreshes session properties and posts an
 * AuthenticationCompletedEvent. The outcome is Completed, Failed or Superseded.
 * appModel.UserSession is the shared state, re-read after each await to detect that another
 * session has replaced this one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Utilities;

public sealed class UserSessionManager : IUserSessionManager
{
    private readonly AppModel appModel;
    private readonly IEventBus eventBus;
    private readonly IOAuthSecureStorage oAuthSecureStorage;
    private readonly IUserSessionCreator userSessionCreator;
    private readonly IViewModelNavigator navigator;

    public UserSessionManager(AppModel appModel, IEventBus eventBus, IOAuthSecureStorage oAuthSecureStorage,
        IUserSessionCreator userSessionCreator, IViewModelNavigator navigator)
    {
        this.appModel = appModel ?? throw new ArgumentNullException(nameof(appModel));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.oAuthSecureStorage = oAuthSecureStorage ?? throw new ArgumentNullException(nameof(oAuthSecureStorage));
        this.userSessionCreator = userSessionCreator ?? throw new ArgumentNullException(nameof(userSessionCreator));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    }

    public async Task InitializeSessionAsync(IUserSessionData sessionData, User_DTO? user = null, CancellationToken ct = default)
    {
        if (sessionData == null)
        {
            throw new ArgumentNullException(nameof(sessionData));
        }

        try
        {
            var outcome = await Task.Run(() => DoInitializeSessionAsync(sessionData, user, ct), ct);
            if (outcome != SessionInitializationOutcome.Completed)
            {
                // A diagnostic code is attached only to a Failed outcome whose host matches one of
                // the AppConstants.GoogleDomains patterns. A Superseded outcome, or any other
                // host, falls back to None and the plain login options.
                var loginCode = outcome == SessionInitializationOutcome.Failed &&
                    sessionData.Uri != null &&
                    AppConstants.GoogleDomains.Any(pattern => pattern.IsMatch(sessionData.Uri.Host))
                    ? LoginDiagnosticCode.SessionInitialization
                    : LoginDiagnosticCode.None;
                IViewPresenterOptions? options = ViewPresenterOptionsProvider.GetOptions();
                if (loginCode != LoginDiagnosticCode.None)
                {
                    // Wraps the default presenter options rather than replacing them, so the login
                    // view gets both the options and the code.
                    options = new LoginViewOptions(options, loginCode);
                }

                await navigator.NavigateLogin(options, ct);
            }
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation of the Task.Run itself, is swallowed and leads
            // to the login view without a diagnostic code.
            ex.OnIgnoredException();
            await navigator.NavigateLogin(ViewPresenterOptionsProvider.GetOptions(), ct);
        }
    }

    private async Task<SessionInitializationOutcome> DoInitializeSessionAsync(IUserSessionData sessionData,
        IModelId? user = null, CancellationToken ct = default)
    {
        // Kept so ReturnIfSuperseded can tell a third, unrelated session apart from the one that
        // was active on entry.
        var originalSession = appModel.UserSession;
        UserSession? session = originalSession;
        try
        {
            string? accessToken;
            // Covers both a null current session and one that has not synchronized; a synchronized
            // session skips creation and only gets its properties refreshed below.
            if (session?.HasSynchronized != true)
            {
                // The progress display lives only until the end of this block, so it closes before
                // the token lookup.
                await using var progress = await navigator.DisplayProgressAsync(ct: ct);
                progress.Report(AppResources.InitializingSession);

                session = await userSessionCreator.NewUserSessionAsync(sessionData, ct);
                if (user != null)
                {
                    // Mark the initial login time only if we're creating a new session from a user login/creation
                    session.InitialUserLoginDateTime ??= DateTime.Now;
                }

                // Only a login or creation with a user seeds the data store. The import adds that
                // user and runs against the DataContext that ChangeUserSessionAsync supplies.
                var dbInit = user != null
                    ? (Func<DataContext, CancellationToken, Task>)((dc, ct2) =>
                        DataImport.NewDataModelImport(dc).Add(user).Build(ct).RunImport(dc, ct2))
                    : null;

                if (!await appModel.ChangeUserSessionAsync(session, dbInit, ct))
                {
                    return ReturnIfSuperseded(ref session);
                }

                // The installed session is re-read instead of trusting the created instance; null
                // means another change cleared it meanwhile.
                var changedSession = appModel.UserSession;
                if (changedSession == null)
                {
                    return SessionInitializationOutcome.Superseded;
                }

                session = changedSession;
            }

            // A null Uri throws here and is classified by the catch block below.
            accessToken = await oAuthSecureStorage.GetAccessTokenAsync(session.Uri!.Authority);

            // Another session may have been installed during the await, and it must not be updated
            // as if it were the current one.
            if (!ReferenceEquals(appModel.UserSession, session))
            {
                return SessionInitializationOutcome.Superseded;
            }

            // Update any properties that may have changed since last sync
            session.AuthScheme = sessionData.AuthScheme;
            session.ServerVersionData = sessionData.ServerVersionData;

            // True only when an access token is stored for the session's authority.
            session.Store.Set("CanAccessPublicApi", accessToken != null);
            UpdateAutodeskAccRemoteDrawingSettings(session, sessionData);

            eventBus.Post(new AuthenticationCompletedEvent(session)).RunAndForget();
            return SessionInitializationOutcome.Completed;
        }
        catch (Exception ex)
        {
            ex.OnIgnoredException();
            return ReturnIfSuperseded(ref session);
        }

        // Returns Superseded when cancellation was requested. It also returns Superseded when the
        // session is initialized but no longer current, or when a session other than both this one
        // and the original is now current. The same holds when its profile differs from the app's
        // profile; otherwise it returns Failed. For example, if A was active, B was created and C
        // is now current, the result is Superseded. If A is still current, B is uninitialized and
        // the profile matches, the result is Failed.
        SessionInitializationOutcome ReturnIfSuperseded(ref UserSession? session)
        {
            // Check if supersede was based on cancellation
            if (ct.IsCancellationRequested)
            {
                return SessionInitializationOutcome.Superseded;
            }

            // Check if supersede was for another session
            if ((session != null &&
                 session.Initialized &&
                 !ReferenceEquals(appModel.UserSession, session)) ||
                (appModel.UserSession != null &&
                 !ReferenceEquals(appModel.UserSession, session) &&
                 !ReferenceEquals(appModel.UserSession, originalSession)) ||
                (session != null && session.UserProfile != appModel.UserProfile))
            {
                return SessionInitializationOutcome.Superseded;
            }

            return SessionInitializationOutcome.Failed;
        }
    }

    /// <summary>
    /// Session data without provider properties leaves the store untouched. Otherwise the settings
    /// are either set or removed, so values from an earlier login do not linger.
    /// </summary>
    private static void UpdateAutodeskAccRemoteDrawingSettings(UserSession session, IUserSessionData sessionData)
    {
        if (sessionData is not IHasAuthenticationProviderProperties authenticationProviderProperties)
        {
            return;
        }

        if (AutodeskAccRemoteDrawingSettings.TryCreateFromProviderProperties(
                authenticationProviderProperties.AuthenticationProviderProperties,
                out AutodeskAccRemoteDrawingSettings? settings))
        {
            session.Store.Set("AutodeskAccRemoteDrawingSettings", settings);
        }
        else
        {
            session.Store.Remove("AutodeskAccRemoteDrawingSettings");
        }
    }

    private enum SessionInitializationOutcome
    {
        Completed,
        Failed,
        Superseded
    }
}
