/*
 * Handles sign-in against a server, named by Uri in every call. It lists authentication providers,
 * reports whether a logon banner is configured, logs in directly or externally with a referer Uri,
 * logs out or invalidates the longest unused session, and reads or replaces that server's cookies.
 * The server calls are asynchronous and cancelable, while the cookie accessors are synchronous and
 * pass cookies as one string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Services
{
    public interface IAuthenticationService
    {
        Task<AuthenticationProvidersResult> GetAuthenticationProviders(Uri serverUri, CancellationToken ct = default);
        Task<bool> GetLogonBannerConfigured(Uri serverUri, CancellationToken ct = default);
        Task<AuthenticateResult> Login(Uri serverUri, LoginParameters parameters, CancellationToken ct = default);
        Task<AuthenticateResult> ExternalLogin(Uri serverUri, LoginParameters parameters, Uri referer, CancellationToken ct = default);
        Task<bool> InvalidateLongestNotUsedSession(Uri serverUri, CancellationToken ct = default);
        Task<LogoutResult> Logout(Uri serverUri, CancellationToken ct = default);
        string GetCookies(Uri serverUri);
        void SetCookies(Uri serverUri, string newCookies);
    }
}
