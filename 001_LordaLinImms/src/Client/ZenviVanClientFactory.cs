/*
 * Builds the IMMS client settings for a server. It starts from the base settings and logs which
 * handler they chose. It then applies the user agent, Basic HTTP logging routed into the logger,
 * the request timeout and the shared retry policy. A diagnostic handler goes into the pipeline,
 * and OAuth is wired with the injected storage, provider and token filter. UserAgent and
 * RequestTimeout are read each time settings are built, so later changes affect only clients
 * created afterwards.
 */
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Client;

public sealed class ZenviVanClientFactory : ImmsClientFactory, IZenviVanClientFactory
{
    /// <summary>
    /// The default timeout is 30 minutes. The RequestTimeout property is what gets applied; the
    /// constructor starts it at this value.
    /// </summary>
    private static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromMinutes(30);

    private readonly ILogger clientLogger;
    private readonly LordaLin.Imms.Services.IInternalSecureStorageService internalSecureStorageService;
    private readonly IOAuthProvider oAuthProvider;
    private readonly IOAuthSecureStorage oAuthSecureStorage;
    private readonly IOAuthTokenHandlerFilter oAuthTokenHandlerFilter;

    public string UserAgent { get; set; }
    public TimeSpan RequestTimeout { get; set; }

    public ZenviVanClientFactory(ILogger<ZenviVanClientFactory> clientLogger,
                                 LordaLin.Imms.Services.IInternalSecureStorageService internalSecureStorageService,
                                 IOAuthProvider oAuthProvider,
                                 IOAuthSecureStorage oAuthSecureStorage,
                                 IOAuthTokenHandlerFilter oAuthTokenHandlerFilter)
    {
        this.clientLogger = clientLogger;
        this.internalSecureStorageService = internalSecureStorageService;
        this.oAuthProvider = oAuthProvider;
        this.oAuthSecureStorage = oAuthSecureStorage;
        this.oAuthTokenHandlerFilter = oAuthTokenHandlerFilter;
        RequestTimeout = DefaultRequestTimeout;
    }

    protected override ImmsClientSettings NewImmsClientSettings(Uri serverUri)
    {
        var settings = base.NewImmsClientSettings(serverUri);

        // Logged with the login diagnostic event, naming the server and the type of handler the
        // base settings supplied.
        clientLogger.LogInformation(
            LoginDiagnosticLog.DetailEvent,
            "HTTP client created: server={Server} handler={Handler}",
            LoginDiagnosticFacts.GetServer(serverUri),
            settings.HttpMessageHandler.GetType().Name);

        settings.UserAgent = UserAgent;
        settings.LogLevel = HttpLogLevel.Basic;
        // HTTP log lines at Basic level are forwarded to the logger at Information level.
        settings.Log = msg =>
        {
            clientLogger.LogInformation("{Message}", msg);
        };
        settings.RequestTimeout = RequestTimeout;
        // Every client built here shares the single static retry policy instance.
        settings.HttpRequestExecutionPolicy = HttpRetryPolicy.Default;
        // Each client's handler chain wraps the next handler in a LoginDiagnosticHttpHandler.
        settings.HttpPipeline = next => new LoginDiagnosticHttpHandler(next);

        settings.WithOAuth(
            oAuthSecureStorage,
            oAuthProvider,
            oAuthTokenHandlerFilter);

        return settings;
    }
}
