/*
 * Wraps the sign-in calls to an IMMS server: provider discovery, the logon banner check, login,
 * external login, evicting an old session, logout, and moving cookies in and out. Each method gets
 * a client for the given server URI from the factory and usually returns the response content. The
 * class keeps no state of its own besides the factory, the PKI setup service and the logger. Only
 * provider discovery logs, catches, and sorts or shapes its result; the other calls return or
 * throw whatever the client gives them. PKI login prepares a certificate before calling the PKI
 * endpoint.
 */
using System.Collections.Immutable;
using System.Linq;
using LordaLin.Imms.Data;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Services
{
    public sealed class AuthenticationService : IAuthenticationService
    {
        private readonly LordaLin.Imms.Client.IImmsClientFactory clientFactory;
        private readonly IPkiAuthenticationSetup pkiAuthenticationSetup;
        private readonly Microsoft.Extensions.Logging.ILogger logger = LordaLin.Imms.Diagnostics.Logging.GetLogger<AuthenticationService>();

        public AuthenticationService(
            LordaLin.Imms.Client.IImmsClientFactory clientFactory,
            IPkiAuthenticationSetup pkiAuthenticationSetup)
        {
            this.clientFactory = clientFactory ?? throw new System.ArgumentNullException(nameof(clientFactory));
            this.pkiAuthenticationSetup = pkiAuthenticationSetup ??
                throw new System.ArgumentNullException(nameof(pkiAuthenticationSetup));
        }

        public async System.Threading.Tasks.Task<LordaLin.Imms.Models.AuthenticationProvidersResult>
            GetAuthenticationProviders(
                System.Uri serverUri,
                System.Threading.CancellationToken ct = default)
        {
            logger.LogInformation(
                LordaLin.Imms.Diagnostics.LoginDiagnosticLog.DetailEvent,
                "Provider discovery started: server={Server}",
                LordaLin.Imms.Diagnostics.LoginDiagnosticFacts.GetServer(serverUri));

            try
            {
                var response = await this.clientFactory.NewImmsClient(serverUri)
                    .AuthenticationProvider
                    .AllEntities(ct);
                // Even if the call finished despite cancellation, this throws
                // OperationCanceledException, which the catch logs with cancellationRequested=true
                // and then rethrows.
                ct.ThrowIfCancellationRequested();

                // A null response, null content or null Data gives an empty array instead of an
                // exception. Otherwise the DTOs are mapped and sorted by Order, then Name. For
                // example, (1,"B"), (1,"A"), (0,"C") comes out as C, A, B.
                System.Collections.Immutable.ImmutableArray<LordaLin.Imms.Data.Entities.AuthenticationProvider>
                    providers = response?.Content?.Data is
                        System.Collections.Generic.IEnumerable<LordaLin.Imms.Client.AuthenticationProvider_DTO> data
                    ? data.Map<LordaLin.Imms.Data.Entities.AuthenticationProvider>(
                        new LordaLin.Imms.Data.DataMapper())
                        .OrderBy(authenticationProvider => authenticationProvider.Order)
                        .ThenBy(authenticationProvider => authenticationProvider.Name)
                        .ToImmutableArray()
                    : System.Collections.Immutable.ImmutableArray<LordaLin.Imms.Data.Entities.AuthenticationProvider>.Empty;

                // The counts are taken from the mapped array. payloadPresent separates a server
                // that sent an empty list from one that sent no Data at all.
                logger.LogInformation(
                    LordaLin.Imms.Diagnostics.LoginDiagnosticLog.DetailEvent,
                    "Provider discovery completed: count={Count} enabled={Enabled} visible={Visible} openIdConnect={OpenIdConnect} payloadPresent={Payload}",
                    providers.Length,
                    providers.Count(p => !p.Disabled),
                    providers.Count(p => !p.Invisible),
                    providers.Count(
                        p => p.Type == LordaLin.Imms.Client.AuthenticationType.OpenidConnect),
                    response?.Content?.Data != null);

                // The null-conditional covers both a null response and null content, so the
                // version falls back to the localized Unknown text.
                return new LordaLin.Imms.Models.AuthenticationProvidersResult
                {
                    ServerVersion = response?.Content != null ? response.Content.ApiVersion : AppResources.Unknown,
                    AuthenticationProviders = providers
                };
            }
            catch (System.Exception ex)
            {
                logger.LogWarning(
                    LordaLin.Imms.Diagnostics.LoginDiagnosticLog.DetailEvent,
                    "Provider discovery failed: server={Server} cancellationRequested={Cancelled} failure={Failure}",
                    LordaLin.Imms.Diagnostics.LoginDiagnosticFacts.GetServer(serverUri),
                    ct.IsCancellationRequested,
                    LordaLin.Imms.Diagnostics.LoginDiagnosticFacts.GetFailure(ex));
                // A bare throw keeps the original exception and stack, so callers see the same
                // failure, cancellation included, after it has been logged.
                throw;
            }
        }

        public async System.Threading.Tasks.Task<bool> GetLogonBannerConfigured(
            System.Uri serverUri,
            System.Threading.CancellationToken ct = default)
        {
            var response = await clientFactory.NewImmsClient(serverUri).InstanceSetting.LogonBanner(ct);
            ct.ThrowIfCancellationRequested();

            // A missing Result in the content counts as "no banner configured".
            return response.Content.Result ?? false;
        }

        public async System.Threading.Tasks.Task<LordaLin.Imms.Client.AuthenticateResult> Login(
            System.Uri serverUri,
            LordaLin.Imms.Client.LoginParameters parameters,
            System.Threading.CancellationToken ct = default)
        {
            LordaLin.Imms.Client.HttpResult<LordaLin.Imms.Client.AuthenticateResult> response;
            switch (parameters.ProviderType)
            {
                case LordaLin.Imms.Client.AuthenticationType.Pki:
                    // The certificate setup must finish before the PKI login request, so the two
                    // awaits run in sequence.
                    await this.pkiAuthenticationSetup.SetupCertificate(serverUri, ct);
                    response = await this.clientFactory.NewImmsClient(serverUri).Authentication.LoginPki(parameters, ct);
                    break;
                default:
                    // Every provider type other than Pki goes through the plain Login endpoint,
                    // with no request customizer (null).
                    response = await this.clientFactory.NewImmsClient(serverUri).Authentication.Login(parameters, null, ct);
                    break;
            }

            return response.Content;
        }

        public async System.Threading.Tasks.Task<LordaLin.Imms.Client.AuthenticateResult> ExternalLogin(
            System.Uri serverUri,
            LordaLin.Imms.Client.LoginParameters parameters,
            System.Uri referer,
            System.Threading.CancellationToken ct = default)
        {
            var response = await this.clientFactory
                .NewImmsClient(serverUri)
                .Authentication
                .Login(
                    parameters,
                    req => req.Headers.Referrer = referer,
                    ct);
            return response.Content;
        }

        public async System.Threading.Tasks.Task<bool> InvalidateLongestNotUsedSession(
            System.Uri serverUri,
            System.Threading.CancellationToken ct = default)
        {
            try
            {
                var response = await this.clientFactory.NewImmsClient(serverUri).Authentication
                    .InvalidateLongestNotUsedSession(ct);
                // Only 200 counts as success, so any other status code that comes back without
                // throwing yields false.
                return response.StatusCode == System.Net.HttpStatusCode.OK;
            }
            catch (LordaLin.Imms.Client.HttpStatusCodeException)
            {
                // A status-code failure is turned into false, while other exceptions, including
                // cancellation, still propagate.
                return false;
            }
        }

        public async System.Threading.Tasks.Task<LordaLin.Imms.Client.LogoutResult> Logout(
            System.Uri serverUri,
            System.Threading.CancellationToken ct = default)
        {
            var response = await clientFactory.NewImmsClient(serverUri).Authentication.Logout(ct);

            return response.Content;
        }

        public string? GetCookies(System.Uri serverUri)
        {
            // Returns null when the client exposes no cookie container.
            return clientFactory.NewImmsClient(serverUri).Cookies?.GetCookieHeader(serverUri);
        }

        public void SetCookies(
            System.Uri serverUri,
            string newCookies)
        {
            // Empty or whitespace input does nothing, so existing cookies stay in place.
            if (string.IsNullOrWhiteSpace(newCookies))
                return;

            var client = clientFactory.NewImmsClient(serverUri);
            // Each ';'-separated piece is handed over on its own and is not trimmed. For example,
            // "a=1; b=2" gives "a=1" and " b=2".
            foreach (var cookie in newCookies.Split(";", System.StringSplitOptions.RemoveEmptyEntries))
                client.Cookies?.SetCookies(serverUri, cookie);
        }
    }
}
