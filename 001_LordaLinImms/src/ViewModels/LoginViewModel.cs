/*
 * Drives the login screen. The typed server address is validated, and after a one-second pause a
 * compatibility check and authentication-provider discovery run, which fill the provider list the
 * view binds to. A login goes through RunLoginAsync, which picks a provider, passes a
 * compatibility gate and calls DoLoginUserAsync. That method may pass through an OAuth browser
 * flow, an external web page or an oldest-session prompt before OnLoginSuccessAsync builds the
 * session, closes the view and starts the session. Two cancellation sources are shared state:
 * oAuthLoginCts marks the pending login and authProviderRefreshTokenSource the current provider
 * preparation, and editing the address, clearing the provider or disposing cancels both. Most
 * awaits are followed by a check that the login still targets the address in the field, and for
 * Google-domain servers failures show as numbered diagnostic codes instead of free text.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Unit = System.Reactive.Unit;

namespace LordaLin.Imms.ViewModels;

public sealed partial class LoginViewModel : ViewModel, IViewModelWithRequest
{
    /// <summary>
    /// Placeholder text the address field starts with; IsDefaultUri reports whether the field still
    /// holds exactly this text.
    /// </summary>
    private const string DefaultUri = "https://";

    /// <summary>
    /// Seconds a non-blank error message stays before ResetErrorMessageAsync clears it; each new
    /// error restarts the count.
    /// </summary>
    private const double ErrorMessageResetTimeout = 10;
    /// <summary>
    /// Seconds allowed for the compatibility check plus provider discovery on Android Google
    /// servers; the logon banner step that follows discovery is not counted.
    /// </summary>
    private const int GoogleProviderDiscoveryTimeoutSeconds = 60;

    private readonly AppModel             appModel;
    private readonly ILogger              logger = Logging.GetLogger<LoginViewModel>();
    private readonly IEventBus            eventBus;
    private readonly IServerCompatibilityChecker serverCompatibilityChecker;
    private readonly IAuthenticationService authService;
    private readonly IViewModelNavigator  navigator;
    private readonly IOAuthProvider       oAuthProvider;
    private readonly IOAuthSecureStorage  oAuthSecureStorage;
    private readonly IInternalSecureStorageService internalSecureStorageService;
    private readonly IUserSessionManager  userSessionManager;
    private readonly INetworkManager      networkManager;
    private readonly IFilePicker          filePicker;
    private readonly IUserProfileImporter userProfileImporter;
    /// <summary>
    /// Providers found for the current address; emptied on every address edit and whenever a new
    /// preparation or Google sign-in starts.
    /// </summary>
    private readonly SourceList<AuthenticationProvider> authenticationProviders = new();
    private readonly IExceptionFeedbackGenerator exceptionFeedbackGenerator;
    private readonly LoginDiagnosticLog?  diagnosticLog;
    private readonly IImmsClientFactory?  clientFactory;

    /// <summary>
    /// Cancels the current provider preparation; CancelProviderPreparation clears it together with
    /// authProviderReadiness and authProviderReadinessUri.
    /// </summary>
    private CancellationTokenSource? authProviderRefreshTokenSource;
    /// <summary>
    /// Task of the current provider preparation. EnsureAuthenticationProvidersAsync hands it out
    /// again while it runs, or after it ended with true, for the same address.
    /// </summary>
    private Task<bool>? authProviderReadiness;
    private Uri? authProviderReadinessUri;
    private CancellationTokenSource? errorMessageDelayTokenSource;
    /// <summary>
    /// Absolute URI of the last address for which discovery was started; OnServerUriChanged
    /// compares against it so discovery does not run twice for one value.
    /// </summary>
    private string? lastUsedServerUri;
    /// <summary>
    /// Both this and the compatibility result are committed only after providers load, so a failed
    /// discovery leaves them unset; the version data is copied into the new session.
    /// </summary>
    private ServerVersionData? serverVersionData;
    private ServerCompatibilityResult lastServerCompatibilityResult;
    /// <summary>
    /// Non-null while a login runs; RunLoginAsync and DoGoogleLogin refuse to start another while
    /// it is set, and only the owning run or CancelOAuthLogin clears it.
    /// </summary>
    private CancellationTokenSource? oAuthLoginCts;
    /// <summary>
    /// Address for which the Google sign-in finished; an OpenID Connect login to that same address
    /// then skips the initial backend challenge and sends stored tokens.
    /// </summary>
    private Uri? googleSignInServerUri;
    /// <summary>
    /// Provider id and address restored from a previous session; the id is used for preselection
    /// only while the current address parses to the same URI as the saved one.
    /// </summary>
    private readonly long? authProviderId;
    private readonly string? authProviderServerUri;

    [Reactive]
    private AuthScheme authScheme;

    public bool IsDefaultUri { get; private set; } = true;

    [Reactive]
    private string serverUri = DefaultUri;

    [Reactive]
    private string username;

    [Reactive]
    private string password;

    [Reactive]
    private AuthenticationProvider authenticationProvider;

    [Reactive]
    private bool displayLoginWithGoogle;

    [Reactive]
    private string errorMessage;

    [Reactive]
    private LoginDiagnosticCode diagnosticCode;

    [Reactive]
    private string userMessage = AppResources.PleaseEnterTheServerAddress;

    [Reactive]
    private string tipText = AppResources.LoginTipText;

    [Reactive]
    private string redirectUrl;

    public ReactiveCommand<Unit, Unit> LoginUser { get; }

    public ReactiveCommand<Unit, Unit> ClearSelectedProviderCommand { get; }

    public bool ReAuthenticating { get; }

    public bool Authenticated { get; private set; }

    public IObservableList<AuthenticationProvider> AuthenticationProviders => authenticationProviders;

    public ReactiveCommand<Unit, Unit> ShowDiagnosticCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public ReactiveCommand<Unit, Unit> ImportUserProfileCommand { get; }

    public LoginViewModel(
        AppModel  appModel,
        IEventBus eventBus,
        IServerCompatibilityChecker serverCompatibilityChecker,
        IAuthenticationService authService,
        IViewModelNavigator      navigator,
        IOAuthProvider           oAuthProvider,
        IOAuthSecureStorage      oAuthSecureStorage,
        IInternalSecureStorageService internalSecureStorageService,
        IUserSessionManager      userSessionManager,
        INetworkManager          networkManager,
        IFilePicker              filePicker,
        IUserProfileImporter     userProfileImporter,
        IExceptionFeedbackGenerator exceptionFeedbackGenerator,
        LoginDiagnosticLog?      diagnosticLog  = null,
        IImmsClientFactory?      clientFactory  = null)
    {
        this.appModel                   = appModel ?? throw new ArgumentNullException(nameof(appModel));
        this.eventBus                   = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.authService                = authService ?? throw new ArgumentNullException(nameof(authService));
        this.serverCompatibilityChecker  = serverCompatibilityChecker
                                          ?? throw new ArgumentNullException(nameof(serverCompatibilityChecker));
        this.navigator                  = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.oAuthProvider              = oAuthProvider ?? throw new ArgumentNullException(nameof(oAuthProvider));
        this.oAuthSecureStorage         = oAuthSecureStorage ?? throw new ArgumentNullException(nameof(oAuthSecureStorage));
        this.internalSecureStorageService = internalSecureStorageService ?? throw new ArgumentNullException(nameof(internalSecureStorageService));
        this.userSessionManager         = userSessionManager ?? throw new ArgumentNullException(nameof(userSessionManager));
        this.networkManager             = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
        this.filePicker                 = filePicker ?? throw new ArgumentNullException(nameof(filePicker));
        this.userProfileImporter        = userProfileImporter ?? throw new ArgumentNullException(nameof(userProfileImporter));
        this.exceptionFeedbackGenerator = exceptionFeedbackGenerator ?? throw new ArgumentNullException(nameof(exceptionFeedbackGenerator));
        this.diagnosticLog              = diagnosticLog;
        this.clientFactory              = clientFactory;

        logger.LogInformation(LoginDiagnosticLog.DetailEvent,
            "Login view opened: appVersion={Version} platform={Platform}",
            typeof(LoginViewModel).Assembly.GetName().Version, App.Essentials.Get<IDeviceInfo>().Platform);

        // A live session means this screen was opened to renew it; that relaxes the compatibility
        // gate for Unknown results, skips the logon banner and makes Dispose report a cancelled
        // renewal.
        ReAuthenticating = appModel.UserSession is not null;

        // Enabled only while IsLoginEnabled holds for the four inputs; for example a valid address
        // plus a selected provider with an external user system and empty credentials still
        // enables it.
        LoginUser = ReactiveCommand.CreateFromTask(
                DoDefaultLoginAsync,
                this.WhenAnyValue(
                        vm => vm.ServerUri,
                        vm => vm.Username,
                        vm => vm.Password,
                        vm => vm.AuthenticationProvider,
                        (serverUriValue, usernameValue, passwordValue, authenticationProviderValue) =>
                            IsLoginEnabled(
                                serverUriValue,
                                usernameValue,
                                passwordValue,
                                authenticationProviderValue))
                    .ObserveOn(RxApp.MainThreadScheduler));

        ClearSelectedProviderCommand = ReactiveCommand.Create(DoClearSelectedProvider);

        // ReAuthenticating is set once in the constructor, so closing is possible only on a
        // renewal screen.
        CloseCommand = ReactiveCommand.CreateFromTask(
                FuncDecorator.SynchronizedTaskNoWait(DoCloseAsync),
                this.WhenAnyValue(vm => vm.ReAuthenticating)
                    .ObserveOn(RxApp.MainThreadScheduler));

        ImportUserProfileCommand = LockableReactiveCommand.CreateFromTask(DoImportUserProfileAsync);

        ShowDiagnosticCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoShowDiagnosticAsync));

        // An explicit switch request wins and is consumed by setting it to null, so a later login
        // screen falls back to the session rules below.
        var sessionModel = appModel.LoginSwitchSessionModel;

        if (sessionModel is not null)
        {
            ServerUri          = sessionModel.ServerUri;
            AuthScheme         = sessionModel.AuthScheme;
            Username           = sessionModel.Username;
            authProviderId     = sessionModel.AuthenticationProviderId;
            // Remembers which address the saved provider id belongs to, for
            // MatchesSavedProviderServer.
            authProviderServerUri = ServerUri;
            appModel.LoginSwitchSessionModel = null;
        }
        else if ((appModel.UserSession ??
                  appModel.UserProfile.Sessions
                          .MaxBy(x => x.LastActive ?? DateTime.MinValue)) is { } userSession)
        {
            // Otherwise the current session, or else the saved session with the latest LastActive
            // (missing times rank lowest), prefills the form; the username is restored only for
            // the default scheme.
            authProviderId     = userSession.AuthenticationProviderId;
            ServerUri          = userSession.Uri.ToString();
            authProviderServerUri = ServerUri;
            AuthScheme         = userSession.AuthScheme;
            if (AuthScheme is AuthScheme.Default)
            {
                Username = userSession.UserName;
            }
        }
    }

    /// <summary>
    /// Takes the optional diagnostic code from the navigation options; missing or other option
    /// types reset the code to None.
    /// </summary>
    public void SetRequest(ViewModelRequest request)
    {
        var options = request.Options as LoginViewOptions;
        SetDiagnostic(options?.DiagnosticCode ?? LoginDiagnosticCode.None);
    }

    /// <summary>
    /// The code is mapped through GetDisplayCode first, so the stored and logged code can differ
    /// from the argument. ProviderChoiceRequired is a prompt, so its text goes to UserMessage and
    /// the error line is emptied; any other code's message becomes the error message, which starts
    /// the auto-clear timer when non-blank.
    /// </summary>
    private void SetDiagnostic(LoginDiagnosticCode code)
    {
        DiagnosticCode = LoginDiagnosticMessages.GetDisplayCode(code);
        logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Diagnostic code set: {Code}", (int)DiagnosticCode);
        var message = LoginDiagnosticMessages.GetMessage(DiagnosticCode);
        if (DiagnosticCode == LoginDiagnosticCode.ProviderChoiceRequired)
        {
            SetUserMessage(message);
            SetErrorMessage(string.Empty);
        }
        else
        {
            SetErrorMessage(message);
        }
    }

    /// <summary>
    /// The guard avoids re-running SetDiagnostic, which would also overwrite ErrorMessage, when no
    /// code is set.
    /// </summary>
    private void ClearDiagnostic()
    {
        if (DiagnosticCode != LoginDiagnosticCode.None)
        {
            SetDiagnostic(LoginDiagnosticCode.None);
        }
    }

    private static bool IsGoogleServer(Uri uri)
        => AppConstants.GoogleDomains.Any(pattern => pattern.IsMatch(uri.Host));

    /// <summary>
    /// Android plus a Google-domain host needs a Google sign-in before provider discovery; on other
    /// platforms discovery comes first.
    /// </summary>
    private static bool RequiresGoogleSignInFirst(Uri uri)
        => App.Essentials.Get<IDeviceInfo>().Platform == DevicePlatform.Android && IsGoogleServer(uri);

    /// <summary>
    /// Numbered diagnostics are used only for Google-domain servers; a false result tells callers
    /// to show their plain error text instead.
    /// </summary>
    private bool TrySetDiagnostic(Uri uri, LoginDiagnosticCode code)
    {
        if (!IsGoogleServer(uri))
        {
            return false;
        }
        SetDiagnostic(code);
        return true;
    }

    /// <summary>
    /// Builds one text from the current code and message (or a no-error line), a note about the
    /// log, and the recent activity snapshot from the optional diagnostic log, then shows it in a
    /// scrollable message view and waits for that view's result.
    /// </summary>
    private async Task DoShowDiagnosticAsync(CancellationToken ct)
    {
        if (DisposeToken.IsCancellationRequested || ct.IsCancellationRequested)
        {
            return;
        }

        var code    = LoginDiagnosticMessages.GetDisplayCode(DiagnosticCode);
        var snapshot = diagnosticLog?.GetSnapshot();
        var text    = (code == LoginDiagnosticCode.None
                        ? AppResources.LoginDiagnosticNoError
                        : string.Format(CultureInfo.InvariantCulture, AppResources.LoginDiagnosticDetailFormat,
                            ((int)code).ToString(CultureInfo.InvariantCulture),
                            LoginDiagnosticMessages.GetMessage(code))) +
                    "\n\n" + AppResources.LoginDiagnosticLogNote +
                    "\n\n" + AppResources.LoginDiagnosticRecentActivity + "\n" +
                   (string.IsNullOrEmpty(snapshot) ? AppResources.LoginDiagnosticNoActivity : snapshot);

        try
        {
            // Navigation and waiting use DisposeToken rather than ct; cancellation is swallowed
            // only when one of the two tokens is actually cancelled.
            var vm = await navigator.NavigateMessage(
                new MessageViewModel.Parameter
                {
                    MessageTitle    = AppResources.LoginDiagnosticTitle,
                    IsScrollableLog = true,
                    MessageText     = text,
                }, ct: DisposeToken);
            if (vm is not null)
            {
                await vm.Result.WaitAsync(DisposeToken);
            }
        }
        catch (OperationCanceledException) when (DisposeToken.IsCancellationRequested || ct.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// A renewal screen closed without success posts ReAuthenticationCanceledEvent for the session
    /// being renewed. Pending login, provider preparation and the error-reset timer are then
    /// cancelled before the base disposal.
    /// </summary>
    public override void Dispose()
    {
        if (ReAuthenticating && !Authenticated)
        {
            eventBus.Post(new ReAuthenticationCanceledEvent(appModel.UserSession)).RunAndForget();
        }

        CancelOAuthLogin();
        CancelProviderPreparation();
        errorMessageDelayTokenSource?.Cancel();
        errorMessageDelayTokenSource?.Dispose();
        errorMessageDelayTokenSource = null;
        base.Dispose();
    }

    private void CancelOAuthLogin()
    {
        // The field is detached before cancelling, so RunLoginAsync's finally block sees it no
        // longer owns the source and does not dispose it again, and a new login may start at once.
        var loginCancellationTokenSource = oAuthLoginCts;
        oAuthLoginCts = null;
        if (loginCancellationTokenSource is not null)
        {
            logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Pending login cancellation requested");
        }
        loginCancellationTokenSource?.Cancel(false);
        loginCancellationTokenSource?.Dispose();
    }

    /// <summary>
    /// Entry for the Google button. It does nothing while disposed or while another login is
    /// pending, and an invalid address sets InvalidServerInput. The login task is not awaited and
    /// gets no own token, so only DisposeToken and CancelOAuthLogin can stop it.
    /// </summary>
    public void DoGoogleLogin()
    {
        var ct = DisposeToken;
        if (ct.IsCancellationRequested || oAuthLoginCts is not null)
        {
            return;
        }

        if (!TryGetValidatedServerUri(out var uri, out _))
        {
            Logger.LogError("Failed to validate server URI for Google login: {ServerUri}", ServerUri);
            SetDiagnostic(LoginDiagnosticCode.InvalidServerInput);
            return;
        }

        logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Google login requested: server={Server}", LoginDiagnosticFacts.GetServer(uri));
        RunLoginAsync(uri, googleEntry: true).RunAndForget();
    }

    /// <summary>
    /// A different provider instance clears the diagnostic; credentials are cleared on every call.
    /// A provider that asks for no username or password field runs LoginUser at once, so picking it
    /// is the login action.
    /// </summary>
    public void SetSelectedAuthenticationProvider(AuthenticationProvider? selectedAuthenticationProvider)
    {
        if (!ReferenceEquals(AuthenticationProvider, selectedAuthenticationProvider))
        {
            ClearDiagnostic();
        }

        Username = default!;
        Password = default!;

        AuthenticationProvider = selectedAuthenticationProvider!;
        UserMessage            = selectedAuthenticationProvider?.GetProviderDisplayText()!;

        if (selectedAuthenticationProvider is not null
            && !selectedAuthenticationProvider.ShouldDisplayUsernameOrPasswordField())
        {
            LoginUser.Execute()
                     .SubscribeOn(RxApp.MainThreadScheduler)
                     .Subscribe();
        }
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        ShowDiagnosticCommand
            .ThrownExceptions
            .Subscribe(ExceptionHandler.OnIgnoredException)
            .DisposeWith(disposables);

        // WhenAnyValue emits the current value on subscription, so IsDefaultUri is correct from
        // activation on.
        this.WhenAnyValue(x => x.ServerUri)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(
                newServerUri =>
                {
                    IsDefaultUri = newServerUri == DefaultUri;
                })
            .DisposeWith(disposables);

        // Skip(1) ignores that first value so a prefilled address keeps its state; each later edit
        // at once cancels the login and preparation and empties the provider list.
        this.WhenAnyValue(x => x.ServerUri)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ResetAuthenticationProvidersForServerChangeInternal())
            .DisposeWith(disposables);

        // Discovery waits for one second without edits; the first, prefilled value also arrives
        // here after that second, which starts discovery for a restored address.
        this.WhenAnyValue(x => x.ServerUri)
            .Throttle(TimeSpan.FromSeconds(1))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(HandleServerUriChanged)
            .DisposeWith(disposables);

        // Each non-blank error cancels the previous timer and starts a new one, so only the newest
        // error's ten seconds count; blank values are filtered out so clearing does not restart
        // the timer.
        this.WhenAnyValue(x => x.ErrorMessage)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                errorMessageDelayTokenSource?.Cancel();
                errorMessageDelayTokenSource?.Dispose();

                errorMessageDelayTokenSource = new CancellationTokenSource();
                ResetErrorMessageAsync(ErrorMessageResetTimeout, errorMessageDelayTokenSource.Token).RunAndForget();
            })
            .DisposeWith(disposables);
    }

    private void SetErrorMessage(string message)
    {
        ErrorMessage = message;
    }

    /// <summary>
    /// The address must pass TrustedServerUriPolicy with the branch's development-HTTP setting, and
    /// a provider must be chosen. A blank username or password is accepted only when the provider
    /// has an ExternalUserSystem; for example username "a", empty password and no external system
    /// gives false.
    /// </summary>
    private static bool IsLoginEnabled(
        string?                  serverUri,
        string?                  username,
        string?                  password,
        AuthenticationProvider? authenticationProvider)
    {
        if (!TrustedServerUriPolicy.TryCreateServerUri(
                serverUri,
                BranchBehaviors.AllowExplicitDevelopmentHttpServerUris,
                out _,
                out _)
            || authenticationProvider is null)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(username) ||
            string.IsNullOrWhiteSpace(password))
        {
            if (authenticationProvider.ExternalUserSystem is null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Runs after the one-second throttle. Blank and invalid addresses reset the providers and show
    /// a prompt or the validator's message; a valid address goes on to OnServerUriChanged.
    /// </summary>
    private void HandleServerUriChanged(string? serverUri)
    {
        if (string.IsNullOrWhiteSpace(serverUri))
        {
            ResetAuthenticationProvidersForServerChangeInternal();
            SetUserMessage(AppResources.PleaseEnterTheServerAddress);
        }
        else if (!TryGetValidatedServerUri(out var parsedServerUri, out var validationError))
        {
            ResetAuthenticationProvidersForServerChangeInternal();
            SetUserMessage(validationError!);
        }
        else
        {
            OnServerUriChanged();
        }
    }

    /// <summary>
    /// Scheme used for building request parameters. OAuth becomes Default on an initial login, so
    /// the backend is asked without tokens and can answer with OAuth redirect parameters; any
    /// unlisted value is treated as OAuth.
    /// </summary>
    private static AuthScheme ResolveAuthScheme(AuthScheme scheme, bool initialLogin)
        => scheme switch
        {
            AuthScheme.Default => AuthScheme.Default,
            AuthScheme.Pki     => AuthScheme.Pki,
            AuthScheme.OAuth   => initialLogin ? AuthScheme.Default : AuthScheme.OAuth,
            _                  => AuthScheme.OAuth,
        };

    /// <summary>
    /// When both username and password are non-blank they are sent with only the provider name,
    /// whatever the scheme; otherwise the parameters follow the resolved scheme.
    /// </summary>
    private async Task<LoginParameters> GenerateLoginParametersAsync(
        Uri                    uri,
        AuthenticationProvider provider,
        AuthScheme             scheme,
        bool                   initialLogin,
        CancellationToken      ct)
    {
        var username = Username;
        var password = Password;

        if (!string.IsNullOrWhiteSpace(username) &&
            !string.IsNullOrWhiteSpace(password))
        {
            return await UpdateDeviceNotificationSpecificInfoAsync(
                new LoginParameters
                {
                    Username = username,
                    Password = password,
                    Provider = provider.Name,
                });
        }

        // Cancellation is checked once here, before the token reads and device lookups.
        ct.ThrowIfCancellationRequested();
        var effectiveScheme = ResolveAuthScheme(scheme, initialLogin);
        LoginParameters loginParameters;
        switch (effectiveScheme)
        {
            case AuthScheme.Default:
                {
                    loginParameters = await UpdateDeviceNotificationSpecificInfoAsync(
                        new LoginParameters
                        {
                            Username     = string.IsNullOrWhiteSpace(username) ? null : username,
                            Provider     = provider.Name,
                            ProviderType = provider.Type,
                            ClientType   = LoginParametersClientTypeExtensions.GetClientType(),
                        });
                    break;
                }

            case AuthScheme.OAuth:
                loginParameters = await UpdateDeviceNotificationSpecificInfoAsync(
                    new LoginParameters
                    {
                        OidcIDToken     = initialLogin ? null : await oAuthSecureStorage.GetIdTokenAsync(uri.Authority),
                        OidcAccessToken = initialLogin ? null : await oAuthSecureStorage.GetAccessTokenAsync(uri.Authority),
                        OidcRedirectUri = oAuthProvider.RedirectUri,
                        ProviderType    = AuthenticationType.OpenidConnect,
                        Provider        = provider.Name,
                        ClientType      = LoginParametersClientTypeExtensions.GetClientType(),
                    });
                break;

            case AuthScheme.Pki:
                loginParameters = await UpdateDeviceNotificationSpecificInfoAsync(
                    new LoginParameters
                    {
                        ProviderType = AuthenticationType.Pki,
                        Provider     = provider.Name,
                    });
                break;

            default:
                throw new ArgumentOutOfRangeException("authScheme", effectiveScheme, null);
        }

        return loginParameters;
    }

    /// <summary>
    /// Only on iOS are the push token and bundle identifier added from MAUI secure storage;
    /// elsewhere the object is returned unchanged.
    /// </summary>
    private static async Task<LoginParameters> UpdateDeviceNotificationSpecificInfoAsync(LoginParameters loginParameters)
    {
        if (App.Essentials.Get<IDeviceInfo>().Platform == DevicePlatform.iOS)
        {
            loginParameters.MobileDeviceToken =
                await SecureStorage.GetAsync("DeviceNotificationTokenKey");

            loginParameters.MobileApplicationId =
                await SecureStorage.GetAsync("DeviceBundleIdentifierKey");
        }

        return loginParameters;
    }

    /// <summary>
    /// Full reset of the selection: stops a pending login and provider preparation too, then passes
    /// null to SetSelectedAuthenticationProvider so credentials and prompt are cleared.
    /// </summary>
    private void DoClearSelectedProvider()
    {
        ClearDiagnostic();
        CancelOAuthLogin();
        CancelProviderPreparation();
        SetSelectedAuthenticationProvider(null);
    }

    /// <summary>
    /// Shared login path for both buttons. A source linked to ct and DisposeToken is published in
    /// oAuthLoginCts, marking this run as the pending one; phase records which diagnostic fits if
    /// an unexpected exception escapes.
    /// </summary>
    private async Task RunLoginAsync(Uri uri, bool googleEntry, CancellationToken ct = default)
    {
        if (DisposeToken.IsCancellationRequested || ct.IsCancellationRequested || oAuthLoginCts is not null)
        {
            logger.LogInformation(LoginDiagnosticLog.DetailEvent,
                "Login entry ignored: disposed={Disposed} cancelled={Cancelled} pending={Pending}",
                DisposeToken.IsCancellationRequested, ct.IsCancellationRequested, oAuthLoginCts is not null);
            return;
        }
        // On a Google server the previous diagnostic is cleared, because the handlers below set a
        // code only while none is set.
        if (IsGoogleServer(uri))
        {
            SetDiagnostic(LoginDiagnosticCode.None);
        }
        var owner                = CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken);
        oAuthLoginCts           = owner;
        var token               = owner.Token;
        var phase               = LoginDiagnosticCode.UnexpectedFailure;

        try
        {
            AuthenticationProvider? provider;
            if (googleEntry)
            {
                if (RequiresGoogleSignInFirst(uri))
                {
                    // While the Google sign-in runs, failures map to OAuthAuthorization; after it
                    // succeeds the phase goes back to UnexpectedFailure.
                    phase = LoginDiagnosticCode.OAuthAuthorization;
                    if (!await SignInToGoogleFirstAsync(uri, token))
                    {
                        return;
                    }

                    phase = LoginDiagnosticCode.UnexpectedFailure;
                }

                logger.LogInformation(LoginDiagnosticLog.DetailEvent,
                    "Google login waiting for provider readiness");
                // Reuses a running or successfully finished preparation for this address,
                // otherwise starts one; false means discovery failed or was cancelled, and any
                // message was set there.
                if (!await EnsureAuthenticationProvidersAsync(uri))
                {
                    logger.LogInformation(LoginDiagnosticLog.DetailEvent,
                        "Google login stopped: providers not ready");
                    return;
                }

                // Discovery may have taken a while; if the address changed or the login was
                // cancelled meanwhile, the throw ends the run through the quiet cancellation
                // handler.
                ThrowIfLoginObsolete(uri, token);
                if (!await CanProceedWithCompatibilityAsync(uri, token))
                {
                    return;
                }

                var selected           = AuthenticationProvider;
                var eligibleProviders  = authenticationProviders.Items.Where(IsEligibleGoogleProvider).ToArray();
                logger.LogInformation(LoginDiagnosticLog.DetailEvent,
                    "Google provider selection: discovered={Total} eligible={Eligible}",
                    authenticationProviders.Count, eligibleProviders.Length);
                // Choice order: the selected provider if eligible (same instance or same SyncId),
                // then the saved provider id when the address matches the saved server, then the
                // only eligible provider. For example, eligible A and B with nothing selected and
                // a saved id matching B picks B; without a saved id it picks nothing.
                provider               = eligibleProviders.FirstOrDefault(item =>
                                             ReferenceEquals(item, selected) ||
                                             (selected?.SyncId is { } selectedId &&
                                             item.SyncId == selectedId))
                                         ?? (MatchesSavedProviderServer(uri)
                                             ? eligibleProviders.FirstOrDefault(item =>
                                                 authProviderId.HasValue && item.SyncId == authProviderId)
                                             : null);
                provider ??= eligibleProviders.Length is 1 ? eligibleProviders[0] : null;
                // With no choice the selection is cleared; Google servers get NoEligibleProvider
                // or ProviderChoiceRequired, while other servers see an error only when no
                // provider is eligible.
                if (provider is null)
                {
                    AuthenticationProvider = null!;
                    if (!TrySetDiagnostic(uri, eligibleProviders.Length == 0
                            ? LoginDiagnosticCode.NoEligibleProvider
                            : LoginDiagnosticCode.ProviderChoiceRequired)
                        && eligibleProviders.Length == 0)
                    {
                        SetErrorMessage(AppResources.NoAvailableProviders);
                    }
                    return;
                }

                // Credentials are cleared so GenerateLoginParametersAsync does not take the
                // username/password branch.
                Username               = default!;
                Password               = default!;
                AuthenticationProvider = provider;
                SetUserMessage(provider.GetProviderDisplayText());
            }
            else
            {
                // The default button uses the provider already selected and does not wait for
                // discovery.
                provider = AuthenticationProvider;
                if (provider is null)
                {
                    if (!TrySetDiagnostic(uri, LoginDiagnosticCode.NoEligibleProvider))
                    {
                        SetErrorMessage(AppResources.NoAvailableProviders);
                    }
                    return;
                }
                if (!await CanProceedWithCompatibilityAsync(uri, token))
                {
                    return;
                }
            }

            // Provider type picks the scheme: PKI to Pki, OpenID Connect to OAuth, any other type
            // to Default.
            var scheme = provider.Type switch
            {
                AuthenticationType.Pki            => AuthScheme.Pki,
                AuthenticationType.OpenidConnect  => AuthScheme.OAuth,
                _                                 => AuthScheme.Default,
            };
            AuthScheme = scheme;
            logger.LogInformation(LoginDiagnosticLog.DetailEvent,
                "Provider selected: type={Type} scheme={Scheme}",
                provider.Type, scheme);

            // initialLogin is false only for OAuth after a Google sign-in on this same address, so
            // the stored tokens are sent at once; every other case starts with the backend
            // challenge.
            await DoLoginUserAsync(uri, provider, scheme,
                                   initialLogin: scheme != AuthScheme.OAuth || googleSignInServerUri != uri, token);
        }
        // A login made obsolete, or cancelled by the user (the smart-card certificate dialog closed), ends quietly;
        // a request's timeout is an error.
        catch (OperationCanceledException ex) when (!IsLoginCurrent(uri, token) || ex.InnerException is not TimeoutException)
        {
            return;
        }
        catch (OAuthSecureStorageUnavailableException ex)
        {
            // Storage failures are handled before the general handler so they get their own
            // diagnostic or message rather than the generic error text; an obsolete login still
            // ends quietly.
            if (!IsLoginCurrent(uri, token))
            {
                return;
            }

            logger.LogWarning(ex, "OAuth login could not continue because secure storage is unavailable");
            if (!TrySetDiagnostic(uri, LoginDiagnosticCode.SecureStorageUnavailable))
            {
                SetErrorMessage(AppResources.OAuthSecureStorageUnavailableMessage);
            }
        }
        catch (Exception ex)
        {
            if (!IsLoginCurrent(uri, token))
            {
                return;
            }

            // For Google servers the phase becomes the diagnostic unless DoLoginUserAsync already
            // set one; other servers see the root exception's message. Feedback is generated for
            // the root exception in both cases.
            ExceptionHandler.OnIgnoredException(ex);

            if (IsGoogleServer(uri))
            {
                if (DiagnosticCode == LoginDiagnosticCode.None)
                {
                    SetDiagnostic(phase);
                }
            }
            else
            {
                SetErrorMessage("Error while attempting to login user. Please try again.\n" +
                                ex.FlattenException().GetRootException().Message);
            }
            exceptionFeedbackGenerator.CreateFeedbackIfNeeded(
                ex.FlattenException().GetRootException(),
                uri.AbsoluteUri,
                Username,
                token).RunAndForget();
        }
        finally
        {
            // Only the run that still owns the source clears and disposes it; a source already
            // detached by CancelOAuthLogin, or replaced by a newer run, is left alone.
            if (ReferenceEquals(oAuthLoginCts, owner))
            {
                oAuthLoginCts = null;
                owner.Dispose();
            }
        }
    }

    /// <summary>
    /// Runs the Google OpenID sign-in before any provider discovery. The sign-in marker,
    /// preparation, provider list and selection are cleared first, so nothing from an earlier
    /// discovery carries over.
    /// </summary>
    private async Task<bool> SignInToGoogleFirstAsync(Uri uri, CancellationToken ct)
    {
        googleSignInServerUri = null;
        CancelProviderPreparation();
        authenticationProviders.Clear();
        AuthenticationProvider = null!;
        logger.LogInformation(LoginDiagnosticLog.DetailEvent,
            "Google OAuth started before provider discovery");

        var result = await oAuthProvider.LoginUserAsync(
            uri,
            new OAuthParameterModel
            {
                MetaDataUrl  = "https://accounts.google.com",
                RequestScope = "openid https://www.googleapis.com/auth/userinfo.profile https://www.googleapis.com/auth/userinfo.email",
            },
            ct);
        ThrowIfLoginObsolete(uri, ct);
        logger.LogInformation(LoginDiagnosticLog.DetailEvent,
            "Google OAuth returned: resultPresent={Present} error={Error} userCancelled={Cancelled}",
            result is not null, result?.IsError, IsOAuthUserCancellationResult(result));
        // A missing or error result stops the login; a browser flow the user cancelled stops it
        // quietly, while other errors set OAuthAuthorization.
        if (result is null || result.IsError)
        {
            if (!IsOAuthUserCancellationResult(result))
            {
                SetDiagnostic(LoginDiagnosticCode.OAuthAuthorization);
            }
            return false;
        }

        // The sign-in counts only when a subject claim and both tokens are present.
        var subject = result.User?.FindFirst("sub")?.Value;
        if (string.IsNullOrWhiteSpace(subject) ||
            string.IsNullOrWhiteSpace(result.IdentityToken) ||
            string.IsNullOrWhiteSpace(result.AccessToken))
        {
            logger.LogWarning(LoginDiagnosticLog.DetailEvent, "Google OAuth returned no usable subject or tokens");
            SetDiagnostic(LoginDiagnosticCode.OAuthAuthorization);
            return false;
        }

        // The subject becomes the client certificate alias and the client factory is reset before
        // discovery starts; googleSignInServerUri marks this address as signed in for the
        // initialLogin decision.
        appModel.Settings.ClientCertificateAlias = subject;
        clientFactory?.Reset();
        googleSignInServerUri = uri;
        logger.LogInformation(LoginDiagnosticLog.DetailEvent,
            "Google subject selected as client certificate alias; provider discovery can start");
        return true;
    }

    /// <summary>
    /// Eligible for the automatic Google path: enabled, visible OpenID Connect providers that need
    /// no username or password field.
    /// </summary>
    private static bool IsEligibleGoogleProvider(AuthenticationProvider? provider)
        => provider is not null
           && provider.Type is AuthenticationType.OpenidConnect
           && !provider.Disabled
           && !provider.Invisible
           && !provider.ShouldDisplayUsernameOrPasswordField();

    /// <summary>
    /// The saved text goes through the same URI policy as the field, so the comparison is between
    /// two Uri values rather than raw strings.
    /// </summary>
    private bool MatchesSavedProviderServer(Uri uri)
        => TrustedServerUriPolicy.TryCreateServerUri(
               authProviderServerUri,
               BranchBehaviors.AllowExplicitDevelopmentHttpServerUris,
               out var savedUri,
               out _)
           && savedUri == uri;

    /// <summary>
    /// A login is current while neither its token nor DisposeToken is cancelled and the address
    /// field still validates to the same URI, so any edit to the field makes in-flight work
    /// obsolete.
    /// </summary>
    private bool IsLoginCurrent(Uri uri, CancellationToken ct)
        => !ct.IsCancellationRequested
           && !DisposeToken.IsCancellationRequested
           && TryGetValidatedServerUri(out var current, out _)
           && current == uri;

    /// <summary>
    /// Throws a plain OperationCanceledException without an inner exception, which RunLoginAsync's
    /// first handler ends quietly.
    /// </summary>
    private void ThrowIfLoginObsolete(Uri uri, CancellationToken ct)
    {
        if (!IsLoginCurrent(uri, ct))
        {
            throw new OperationCanceledException(ct);
        }
    }

    /// <summary>
    /// Passes when the check is switched off for this branch, the last result was Compatible, or a
    /// renewal met an Unknown result. Otherwise it posts an interactive ServerCompatibilityEvent,
    /// awaits it, and lets the login go on only if the branch allows dismissing.
    /// </summary>
    private async Task<bool> CanProceedWithCompatibilityAsync(Uri uri, CancellationToken ct)
    {
        ThrowIfLoginObsolete(uri, ct);
        logger.LogInformation(LoginDiagnosticLog.DetailEvent,
            "Compatibility gate: status={Status} enabled={Enabled} reauthenticating={Reauth}",
            lastServerCompatibilityResult.Status, BranchBehaviors.IsServerCompatibilityEnabled, ReAuthenticating);
        if (!BranchBehaviors.IsServerCompatibilityEnabled ||
            lastServerCompatibilityResult.Status == ServerCompatibilityStatus.Compatible ||
            (ReAuthenticating && lastServerCompatibilityResult.Status == ServerCompatibilityStatus.Unknown))
        {
            return true;
        }

        PublishBlockingCompatibilityDiagnostic(uri);
        await eventBus.Post(new ServerCompatibilityEvent(lastServerCompatibilityResult, interactive: true));
        ThrowIfLoginObsolete(uri, ct);
        return BranchBehaviors.IsServerCompatibilityDismissAble;
    }

    /// <summary>
    /// Same conditions as the gate plus non-dismissable. On Google servers it sets
    /// IncompatibleServer, or CompatibilityCheck for any other non-compatible status. It also runs
    /// right after discovery, so the code shows before any login is tried.
    /// </summary>
    private void PublishBlockingCompatibilityDiagnostic(Uri uri)
    {
        if (BranchBehaviors.IsServerCompatibilityEnabled &&
            !BranchBehaviors.IsServerCompatibilityDismissAble &&
            lastServerCompatibilityResult.Status != ServerCompatibilityStatus.Compatible &&
            !(ReAuthenticating && lastServerCompatibilityResult.Status == ServerCompatibilityStatus.Unknown))
        {
            _ = TrySetDiagnostic(uri, lastServerCompatibilityResult.Status == ServerCompatibilityStatus.Incompatible
                ? LoginDiagnosticCode.IncompatibleServer
                : LoginDiagnosticCode.CompatibilityCheck);
        }
    }

    /// <summary>
    /// All three preparation fields are cleared before cancelling, so
    /// EnsureAuthenticationProvidersAsync cannot reuse a task whose token is being cancelled.
    /// </summary>
    private void CancelProviderPreparation()
    {
        var refreshCancellationTokenSource = authProviderRefreshTokenSource;
        authProviderRefreshTokenSource = null;
        authProviderReadiness      = null;
        authProviderReadinessUri   = null;
        if (refreshCancellationTokenSource is not null)
        {
            logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Provider preparation cancellation requested");
        }
        refreshCancellationTokenSource?.Cancel();
        refreshCancellationTokenSource?.Dispose();
    }

    /// <summary>
    /// Runs on every address edit and for blank or invalid addresses. It drops everything tied to
    /// the previous server, including the Google sign-in marker, version data and compatibility
    /// result, so none of it reaches a login to the new address.
    /// </summary>
    private void ResetAuthenticationProvidersForServerChangeInternal()
    {
        ClearDiagnostic();
        CancelOAuthLogin();
        CancelProviderPreparation();
        googleSignInServerUri            = null;
        lastUsedServerUri      = null;
        serverVersionData      = null;
        lastServerCompatibilityResult = default;

        authenticationProviders.Clear();
        AuthenticationProvider = null!;

        SetUserMessage(string.Empty);
    }

    /// <summary>
    /// Command handler for LoginUser; an address that fails validation shows the validator's
    /// message instead of starting a login.
    /// </summary>
    private Task DoDefaultLoginAsync(CancellationToken ct = default)
    {
        if (!TryGetValidatedServerUri(out var validatedUri, out var error))
        {
            SetErrorMessage(error!);
            return Task.CompletedTask;
        }

        return RunLoginAsync(validatedUri!, googleEntry: false, ct: ct);
    }

    /// <summary>
    /// One backend round. The server answers with success, OAuth redirect parameters, an external
    /// redirect URL or a failure. The method recurses for the OAuth continuation and for a retry
    /// after an old session is ended, and phase follows the step so a Google-server failure can
    /// carry a matching code.
    /// </summary>
    private async Task DoLoginUserAsync(
        Uri                    uri,
        AuthenticationProvider provider,
        AuthScheme             scheme,
        bool                   initialLogin,
        CancellationToken      ct)
    {
        var phase = initialLogin ? LoginDiagnosticCode.InitialBackendChallenge : LoginDiagnosticCode.ExternalLoginContinuation;
        try
        {
            ThrowIfLoginObsolete(uri, ct);
            // Checks run before and after building the parameters, because the secure-storage
            // reads await.
            var loginParameters = await GenerateLoginParametersAsync(uri, provider, scheme, initialLogin, ct);
            ThrowIfLoginObsolete(uri, ct);
            logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Backend login started: phase={Phase} type={Type}", phase, provider.Type);
            var result = await authService.Login(uri, loginParameters, ct);
            logger.LogInformation(LoginDiagnosticLog.DetailEvent,
                "Backend login returned: success={Success} oauthRedirect={OAuthRedirect} externalRedirect={ExternalRedirect}",
                result?.Success, !string.IsNullOrWhiteSpace(result?.RedirectParametersJSON), !string.IsNullOrWhiteSpace(result?.RedirectUrl));
            ThrowIfLoginObsolete(uri, ct);
            if (result is null)
            {
                throw new LoginException("User authentication failed");
            }

            if (result.Success)
            {
                phase = LoginDiagnosticCode.SessionAcceptance;
                // Internal-provider credentials are stored only when the session was actually
                // accepted, meaning OnLoginSuccessAsync did not stop at the compatibility gate;
                // the write is not tied to the login token.
                if (await OnLoginSuccessAsync(result, uri, provider, scheme, ct)
                    && provider.Type == AuthenticationType.Internal)
                {
                    await internalSecureStorageService.SetLoginParameterAsync(uri.Authority, loginParameters, CancellationToken.None);
                }
            }
            else if (!string.IsNullOrWhiteSpace(result.RedirectParametersJSON))
            {
                // The backend's redirect parameters become the OAuth request. For example, an
                // initial OpenID Connect login sends no tokens, receives this JSON, runs the
                // browser flow and, on success, recurses with initialLogin false, which reads
                // tokens from OAuth secure storage.
                var parameters = JsonSerializer.Deserialize<OAuthParameterModel>(result.RedirectParametersJSON);
                if (parameters is null)
                {
                    throw new LoginException("OAuth authentication failed");
                }

                phase = LoginDiagnosticCode.OAuthAuthorization;
                logger.LogInformation(LoginDiagnosticLog.DetailEvent, "OAuth authorization started");
                LoginResult? loginResult;
                // Cancellations of an obsolete login and storage failures pass through; any other
                // failure is logged and turned into an error LoginResult, so it is reported the
                // same way as a browser error.
                try
                {
                    loginResult = await oAuthProvider.LoginUserAsync(uri, parameters, ct);
                }
                catch (OperationCanceledException) when (!IsLoginCurrent(uri, ct))
                {
                    throw;
                }
                catch (OAuthSecureStorageUnavailableException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    ThrowIfLoginObsolete(uri, ct);
                    logger.LogError(ex, "Failed OAuth Login");
                    CrashHelper.TrackError(ex);
                    loginResult = new LoginResult("Failed OAuth Login", ex.Message);
                }

                ThrowIfLoginObsolete(uri, ct);
                logger.LogInformation(LoginDiagnosticLog.DetailEvent,
                    "OAuth authorization returned: resultPresent={Present} error={Error} userCancelled={Cancelled}",
                    loginResult is not null, loginResult?.IsError, IsOAuthUserCancellationResult(loginResult));
                if (loginResult is null)
                {
                    throw new LoginException("OAuth authentication failed");
                }

                // A user-cancelled browser result ends the login without any message.
                if (!loginResult.IsError)
                {
                    await DoLoginUserAsync(uri, provider, scheme, false, ct);
                }
                else if (!IsOAuthUserCancellationResult(loginResult))
                {
                    throw new LoginException($"OAuth authentication failed: {loginResult.Error}");
                }
            }
            else if (!string.IsNullOrWhiteSpace(result.RedirectUrl))
            {
                // ExternalLoginViewModel receives this view model as its parameter, with
                // RedirectUrl set just before; a non-empty result string is passed on as the
                // referer.
                phase = LoginDiagnosticCode.ExternalLoginContinuation;
                RedirectUrl = result.RedirectUrl;

                var redirectVm = await navigator.Navigate<ExternalLoginViewModel, LoginViewModel>(this, ct: ct);
                ThrowIfLoginObsolete(uri, ct);
                if (redirectVm is null)
                {
                    // Without a view there is nothing to wait for, and the login ends without a
                    // message.
                    return;
                }

                var redirectedUrl = await redirectVm.Result;
                ThrowIfLoginObsolete(uri, ct);
                if (!string.IsNullOrEmpty(redirectedUrl))
                {
                    await DoLoginExternalUserAsync(uri, provider, scheme, redirectedUrl, ct);
                }
            }
            else
            {
                // SessionMaxExceeded asks to end the oldest session; a confirmed and successful
                // invalidation retries the same round, and anything else shows the failure. Other
                // reasons go straight to the message, with the current phase as the Google
                // diagnostic.
                if (result.Reason == LoginFailed.SessionMaxExceeded)
                {
                    phase = LoginDiagnosticCode.SessionAcceptance;
                }
                bool? shouldRetry = result.Reason == LoginFailed.SessionMaxExceeded
                                       ? await TerminateOldestSession(uri, ct)
                                       : null;

                if (shouldRetry is true)
                {
                    await DoLoginUserAsync(uri, provider, scheme, initialLogin, ct);
                }
                else
                {
                    ThrowIfLoginObsolete(uri, ct);
                    if (!TrySetDiagnostic(uri, phase))
                    {
                        SetErrorMessage(result.ErrorMessage ?? "User authentication failed");
                    }
                }
            }
        }
        catch (Exception ex) when (IsLoginCurrent(uri, ct) && IsGoogleServer(uri))
        {
            // Reached only for current Google-server logins. The innermost failing step's phase
            // wins, because SetDiagnostic runs only while no code is set, and the exception is
            // rethrown for RunLoginAsync to finish handling.
            logger.LogWarning(LoginDiagnosticLog.DetailEvent, "Login failed: phase={Phase} failure={Failure}", phase, LoginDiagnosticFacts.GetFailure(ex));
            if (DiagnosticCode == LoginDiagnosticCode.None)
            {
                SetDiagnostic(ex is OAuthSecureStorageUnavailableException ? LoginDiagnosticCode.SecureStorageUnavailable : phase);
            }
            throw;
        }
    }

    /// <summary>
    /// A browser flow the user closed is recognised by comparing the error text with the UserCancel
    /// result name, ignoring case.
    /// </summary>
    private static bool IsOAuthUserCancellationResult(LoginResult? loginResult)
        => loginResult is { IsError: true }
           && string.Equals(loginResult.Error, BrowserResultType.UserCancel.ToString(), StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Second backend round for the external page flow, sending the returned URL as referer. Unlike
    /// DoLoginUserAsync, failures are handled here and not rethrown; obsolete logins end quietly.
    /// </summary>
    private async Task DoLoginExternalUserAsync(Uri uri, AuthenticationProvider provider, AuthScheme scheme, string referer, CancellationToken ct)
    {
        var phase = LoginDiagnosticCode.ExternalLoginContinuation;
        try
        {
            ThrowIfLoginObsolete(uri, ct);
            var loginParameters = new LoginParameters { Username = Username, Provider = provider.Name };
            // A malformed referer makes the Uri constructor throw, which ends in the handler
            // below.
            var result = await authService.ExternalLogin(uri, loginParameters, new Uri(referer), ct);
            ThrowIfLoginObsolete(uri, ct);
            if (result is null)
            {
                throw new LoginException("User authentication failed");
            }

            if (result.Success)
            {
                phase = LoginDiagnosticCode.SessionAcceptance;
                await OnLoginSuccessAsync(result, uri, provider, scheme, ct);
            }
            else
            {
                if (result.Reason == LoginFailed.SessionMaxExceeded)
                {
                    phase = LoginDiagnosticCode.SessionAcceptance;
                }
                // Same oldest-session retry as DoLoginUserAsync, reusing the same referer.
                bool? shouldRetry = result.Reason == LoginFailed.SessionMaxExceeded
                                       ? await TerminateOldestSession(uri, ct)
                                       : null;

                if (shouldRetry is true)
                {
                    await DoLoginExternalUserAsync(uri, provider, scheme, referer, ct);
                }
                else
                {
                    ThrowIfLoginObsolete(uri, ct);
                    if (!TrySetDiagnostic(uri, phase))
                    {
                        SetErrorMessage(result.ErrorMessage ?? "User authentication failed");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            if (!IsLoginCurrent(uri, ct))
            {
                return;
            }
            logger.LogWarning(LoginDiagnosticLog.DetailEvent, "Login operation failed: failure={Failure}", LoginDiagnosticFacts.GetFailure(ex));
            ExceptionHandler.OnIgnoredException(ex);
            if (!TrySetDiagnostic(uri, ex is OAuthSecureStorageUnavailableException ? LoginDiagnosticCode.SecureStorageUnavailable : phase))
            {
                SetErrorMessage("Error logging in external user account. Please try again.");
            }
        }
    }

    /// <summary>
    /// Turns a successful backend answer into a session. It returns false when the compatibility
    /// gate stops it, and true once the session has been initialized.
    /// </summary>
    private async Task<bool> OnLoginSuccessAsync(
        AuthenticateResult     result,
        Uri                    uri,
        AuthenticationProvider provider,
        AuthScheme             scheme,
        CancellationToken      ct)
    {
        ThrowIfLoginObsolete(uri, ct);
        if (!await CanProceedWithCompatibilityAsync(uri, ct))
        {
            return false;
        }

        if (result.Entity?.AuthenticationProvider is null)
        {
            throw new LoginException("User authentication failed");
        }

        var user = result.Entity;

        // Properties from the discovered provider take precedence when non-empty; otherwise the
        // ones on the user's provider in the answer are used. user is already non-null here, so
        // the guard alone decides.
        IEnumerable<KeyValuePair<string, string>>? providerConfigurationProperties = user switch
        {
            { } when provider.Properties is {Count: > 0} =>
                provider.Properties.Select(property => KeyValuePair.Create(property.Name, property.Value)).ToArray(),
            _ => user.AuthenticationProvider.Properties,
        };

        // Only OAuth sessions store a provider name, keyed by authority; the discovered provider's
        // name wins over the one in the answer.
        string? clientCertificateAlias = scheme switch
        {
            AuthScheme.OAuth => provider.Name ?? user.AuthenticationProvider.Name,
            _                => null,
        };

        // The display name falls back to FullName, then to the id: a blank Name, null FullName and
        // Id 42 give uid-42, and the session Name becomes uid-42@host.
        var displayName = string.IsNullOrWhiteSpace(user.Name)
                             ? user.FullName ?? $"uid-{user.Id}"
                             : user.Name;

        var sessionData = new UserSessionData
        {
            UserId                         = user.Id,
            Name                           = displayName + "@" + uri.Host,
            UserName                       = displayName,
            AuthenticationProviderId       = user.AuthenticationProvider.Id,
            AuthenticationProviderProperties = providerConfigurationProperties?.ToArray() ?? Array.Empty<KeyValuePair<string, string>>(),
            AuthScheme                     = scheme,
            ServerVersionData              = serverVersionData,
            Uri                            = uri,
        };

        if (!string.IsNullOrWhiteSpace(clientCertificateAlias))
        {
            await oAuthSecureStorage.SaveProviderNameAsync(uri.Authority, clientCertificateAlias);
            ThrowIfLoginObsolete(uri, ct);
        }

        // When renewing, the live session takes the auth service's cookies for this address.
        if (appModel.UserSession is {} session)
        {
            await session.SetCookiesAsync(authService.GetCookies(uri));
            ThrowIfLoginObsolete(uri, ct);
        }

        // Authenticated is set before the view closes, so Dispose does not post a
        // renewal-cancelled event. Session initialization runs after the close with
        // CancellationToken.None, so it is not tied to this view's tokens.
        ClearDiagnostic();
        Authenticated = true;
        await navigator.Close(this);

        logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Session initialization started");
        await userSessionManager.InitializeSessionAsync(sessionData, user, CancellationToken.None);
        logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Session initialization completed");
        return true;
    }

    /// <summary>
    /// Both the raw text and the absolute URI are compared with the last address used. The reset
    /// subscription clears that value on each edit, so this only skips a second run when nothing
    /// was reset in between.
    /// </summary>
    private void OnServerUriChanged()
    {
        if (ServerUri == lastUsedServerUri ||
            !TryGetValidatedServerUri(out var uri, out _))
        {
            return;
        }

        var absoluteUri = uri.AbsoluteUri;
        if (absoluteUri == lastUsedServerUri)
        {
            return;
        }

        lastUsedServerUri = absoluteUri;
        IsDefaultUri      = absoluteUri == DefaultUri;
        // The Google button appears for hosts matching the Google domain list.
        DisplayLoginWithGoogle = AppConstants.GoogleDomains.Any(it => it.IsMatch(uri.Host));

        // Android Google servers wait for the sign-in inside RunLoginAsync, which starts discovery
        // itself.
        if (RequiresGoogleSignInFirst(uri))
        {
            return;
        }

        // The task is not awaited here; its results reach the view through the provider list and
        // messages.
        EnsureAuthenticationProvidersAsync(uri).RunAndForget();
    }

    /// <summary>
    /// Reuse needs the same address, an uncancelled source, and a task still running or finished
    /// with true; a false, faulted or cancelled attempt is replaced. A new start cancels the
    /// previous preparation, empties the list and selection, and links the new source to
    /// DisposeToken.
    /// </summary>
    private Task<bool> EnsureAuthenticationProvidersAsync(Uri uri)
    {
        if (authProviderReadiness is not null &&
            authProviderReadinessUri == uri &&
            authProviderRefreshTokenSource is { IsCancellationRequested: false } &&
            (!authProviderReadiness.IsCompleted ||
             authProviderReadiness is { Status: System.Threading.Tasks.TaskStatus.RanToCompletion, Result: true }))
        {
            logger.LogInformation(LoginDiagnosticLog.DetailEvent,
                "Provider preparation reused: completed={Completed} server={Server}",
                authProviderReadiness.IsCompleted, LoginDiagnosticFacts.GetServer(uri));
            return authProviderReadiness;
        }

        logger.LogInformation(LoginDiagnosticLog.DetailEvent,
            "Provider preparation started: server={Server}", LoginDiagnosticFacts.GetServer(uri));
        CancelProviderPreparation();

        var cts = CancellationTokenSource.CreateLinkedTokenSource(DisposeToken);
        authProviderRefreshTokenSource = cts;
        authProviderReadinessUri       = uri;

        authenticationProviders.Clear();
        AuthenticationProvider = null!;

        authProviderReadiness = RefreshAuthenticationProvidersAsync(uri, cts.Token);
        return authProviderReadiness;
    }

    /// <summary>
    /// Three steps: compatibility check, provider discovery and, when configured, the logon banner.
    /// It returns true only when all of them finish for the address still in the field; failures
    /// are handled here and yield false.
    /// </summary>
    private async Task<bool> RefreshAuthenticationProvidersAsync(Uri uri, CancellationToken ct)
    {
        var phase = LoginDiagnosticCode.CompatibilityCheck;
        // Only Android Google servers get a deadline linked to ct. It covers the compatibility
        // check and discovery, and an infinite delay disarms it once providers arrive, so the
        // banner wait is never timed out.
        using var discoveryDeadline = RequiresGoogleSignInFirst(uri) ? CancellationTokenSource.CreateLinkedTokenSource(ct) : null;
        discoveryDeadline?.CancelAfter(TimeSpan.FromSeconds(GoogleProviderDiscoveryTimeoutSeconds));
        var discoveryToken = discoveryDeadline?.Token ?? ct;
        try
        {
            if (discoveryDeadline is not null)
            {
                logger.LogInformation(LoginDiagnosticLog.DetailEvent,
                    "Google provider discovery deadline started: timeoutSeconds={Timeout}", GoogleProviderDiscoveryTimeoutSeconds);
            }
            logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Login compatibility check started");
            // WaitAsync stops waiting when the token fires even if the service ignores it; the
            // ThrowIfCancellationRequested after it catches a deadline that fired just as the call
            // finished.
            var compatibility = await serverCompatibilityChecker.CheckCompatibility(uri, discoveryToken)
                .WaitAsync(discoveryToken);
            discoveryToken.ThrowIfCancellationRequested();
            logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Login compatibility check returned: status={Status}", compatibility.Status);
            ThrowIfLoginObsolete(uri, ct);

            phase = LoginDiagnosticCode.ProviderDiscovery;
            logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Login provider discovery started");
            var result = await authService.GetAuthenticationProviders(uri, discoveryToken).WaitAsync(discoveryToken);
            discoveryDeadline?.CancelAfter(Timeout.InfiniteTimeSpan);
            discoveryToken.ThrowIfCancellationRequested();
            ThrowIfLoginObsolete(uri, ct);

            // An answer without a provider list is treated as a non-server address and reported
            // through the general handler below.
            if (result?.AuthenticationProviders is null)
            {
                throw new LoginException(AppResources.TheAddressEnteredIsNotAnZenviVanServer);
            }

            var serverVersionDataCandidate = new ServerVersionData
            {
                Version     = result.ServerVersion,
                LastUpdate  = DateTime.Now,
            };

            // Compatibility result and version data are committed together, only after discovery
            // succeeded.
            lastServerCompatibilityResult = compatibility;
            serverVersionData             = serverVersionDataCandidate;

            authenticationProviders.Set(result.AuthenticationProviders);
            logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Login providers published: count={Count}", result.AuthenticationProviders.Count());

            // The saved provider is preselected only when it is still enabled and visible and the
            // address is the one it was saved for; otherwise the selection stays empty.
            if (authProviderId.HasValue && MatchesSavedProviderServer(uri))
            {
                AuthenticationProvider = result.AuthenticationProviders.FirstOrDefault(
                    item => item.SyncId == authProviderId && !item.Disabled && !item.Invisible);
            }

            SetUserMessage(string.Empty);
            // Blocking compatibility codes are shown right after discovery, before any login
            // attempt.
            PublishBlockingCompatibilityDiagnostic(uri);

            phase = LoginDiagnosticCode.LogonBannerPreparation;
            logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Login banner preparation started");
            // The banner uses ct rather than the discovery token, so it lies outside the deadline.
            await DoDisplayLoginBannerIfNeededAsync(uri, ct);
            ThrowIfLoginObsolete(uri, ct);
            logger.LogInformation(LoginDiagnosticLog.DetailEvent, "Provider preparation completed");
            return true;
        }
        catch (OperationCanceledException) when (discoveryDeadline?.IsCancellationRequested == true && IsLoginCurrent(uri, ct))
        {
            // Reached when the deadline, not the caller, ended a preparation that is still
            // current; the phase reached becomes the diagnostic and the prompt names the timeout
            // in seconds.
            logger.LogWarning(LoginDiagnosticLog.DetailEvent,
                "Google provider discovery timed out: phase={Phase} timeoutSeconds={Timeout}", phase, GoogleProviderDiscoveryTimeoutSeconds);
            TrySetDiagnostic(uri, phase);
            SetUserMessage(string.Format(CultureInfo.CurrentCulture,
                AppResources.LoginServerRequestTimedOutFormat, GoogleProviderDiscoveryTimeoutSeconds));
            return false;
        }
        catch (OperationCanceledException) when (!IsLoginCurrent(uri, ct) || !IsGoogleServer(uri))
        {
            // Reached for obsolete preparations and for cancellations on non-Google servers, which
            // end silently; a cancellation on a current Google server falls through to the last
            // handler and is reported.
            return false;
        }
        catch (HttpRequestException httpRequestException)
            when (httpRequestException.Message == "An SSL error has occurred and a secure connection to the server cannot be made.")
        {
            // Matched by the exact message text of the TLS failure. Google servers get a
            // diagnostic and the not-a-server prompt; others get a network error message and, when
            // known, the network name in the log.
            logger.LogWarning(LoginDiagnosticLog.DetailEvent, "Provider preparation TLS failure: phase={Phase} failure={Failure}", phase, LoginDiagnosticFacts.GetFailure(httpRequestException));
            if (!IsLoginCurrent(uri, ct))
            {
                return false;
            }
            if (TrySetDiagnostic(uri, phase))
            {
                SetUserMessage(AppResources.TheAddressEnteredIsNotAnZenviVanServer);
                return false;
            }

            // Each await is followed by a currency check, so an edited address stops the handler
            // without further UI.
            await navigator.NavigateMessage(
                AppResources.ANetworkErrorHasOccured,
                ct: ct);
            if (!IsLoginCurrent(uri, ct))
            {
                return false;
            }

            var networkName = await networkManager.GetNetworkName(ct);
            if (!IsLoginCurrent(uri, ct))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(networkName))
            {
                logger.LogWarning("Device is connected to wifi: {NetworkName}", networkName);
            }

            return false;
        }
        catch (Exception ex)
        {
            // Any other failure, including a cancellation on a current Google server, sets the
            // phase or storage diagnostic on Google servers and the not-a-server prompt for every
            // server.
            if (!IsLoginCurrent(uri, ct))
            {
                return false;
            }
            logger.LogWarning(LoginDiagnosticLog.DetailEvent, "Provider preparation failed: phase={Phase} failure={Failure}", phase, LoginDiagnosticFacts.GetFailure(ex));
            TrySetDiagnostic(uri, ex is OAuthSecureStorageUnavailableException ? LoginDiagnosticCode.SecureStorageUnavailable : phase);
            SetUserMessage(AppResources.TheAddressEnteredIsNotAnZenviVanServer);
            ExceptionHandler.OnIgnoredException(ex);
            return false;
        }
    }

    private void SetUserMessage(string text)
    {
        UserMessage = text;
    }

    /// <summary>
    /// A cancelled token makes Task.Delay throw, so a newer error stops this timer before it clears
    /// the text; the check after the delay covers disposal.
    /// </summary>
    private async Task ResetErrorMessageAsync(double timeSpan = ErrorMessageResetTimeout, CancellationToken ct = default)
    {
        await Task.Delay(TimeSpan.FromSeconds(timeSpan), ct);
        if (ct.IsCancellationRequested || DisposeToken.IsCancellationRequested)
        {
            return;
        }

        SetErrorMessage(string.Empty);
    }

    /// <summary>
    /// Skipped when renewing a session. The banner is shown only if the server reports one as
    /// configured and both the server URI and the banner URI pass the trusted-URI policy; failing
    /// either check skips it without a message.
    /// </summary>
    private async Task DoDisplayLoginBannerIfNeededAsync(Uri uri, CancellationToken ct)
    {
        if (ReAuthenticating)
        {
            return;
        }

        bool logonBannerConfigured = await authService.GetLogonBannerConfigured(uri, ct);
        ThrowIfLoginObsolete(uri, ct);
        if (!logonBannerConfigured)
        {
            return;
        }

        if (!TrustedServerUriPolicy.TryCreateServerUri(
                uri,
                BranchBehaviors.AllowExplicitDevelopmentHttpServerUris,
                out var trustedServerUri,
                out _) ||
            !TrustedServerUriPolicy.TryCreateLogonBannerUri(
                trustedServerUri,
                BranchBehaviors.AllowExplicitDevelopmentHttpServerUris,
                out var logonUri,
                out _))
        {
            return;
        }

        // Duplicates are allowed, so a banner view opens even if one is already shown.
        await navigator.Navigate<LogonBannerViewModel, LogonBannerViewModel.Parameter>(
            new LogonBannerViewModel.Parameter
            {
                ServerUri      = trustedServerUri,
                LogonBannerUri = logonUri,
            },
            options: ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct: ct);
    }

    private Task DoCloseAsync(CancellationToken ct = default)
        => navigator.Close(this, ct: ct);

    private async Task DoImportUserProfileAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ImportUserProfile", nameof(DoImportUserProfileAsync));
    }

    /// <summary>
    /// Asks the user to confirm ending the oldest session. The result is true only when the user
    /// confirmed and the server reports the invalidation succeeded; no message view counts as a
    /// refusal.
    /// </summary>
    private async Task<bool> TerminateOldestSession(Uri uri, CancellationToken ct)
    {
        var confirmModel = await navigator.NavigateMessage(
            new MessageViewModel.Parameter
            {
                MessageText     = AppConstants.Strings.OldestSessionDropConfirmation,
                HasConfirmButton = true,
            }, ct: ct);
        ThrowIfLoginObsolete(uri, ct);

        if (confirmModel is null)
        {
            return false;
        }

        bool confirmedAction = await confirmModel.Result;
        ThrowIfLoginObsolete(uri, ct);

        return confirmedAction
            && await authService.InvalidateLongestNotUsedSession(uri, ct);
    }

    /// <summary>
    /// Reads the live ServerUri on every call, which is how IsLoginCurrent notices edits.
    /// </summary>
    private bool TryGetValidatedServerUri(out Uri? serverUri, out string? validationError)
    {
        return TrustedServerUriPolicy.TryCreateServerUri(
            ServerUri,
            BranchBehaviors.AllowExplicitDevelopmentHttpServerUris,
            out serverUri,
            out validationError);
    }
}
