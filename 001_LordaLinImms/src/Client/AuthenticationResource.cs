/*
 * Builds the requests for the auth endpoints under BaseUri and sends them through the inherited
 * Call or CallVoid. The test, introspection, session invalidation and token calls use CallVoid,
 * whose result is typed HttpResult<string>. Login, PKI login and logout use Call and are read into
 * AuthenticateResult or LogoutResult. Request bodies are either form fields from
 * FormContentBuilder or JSON from NewJsonContent, depending on the endpoint.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using static System.FormattableString;

namespace LordaLin.Imms.Client
{
    public sealed class AuthenticationResource : RestResource
    {
        internal AuthenticationResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewTestRequest()
        {
            var uri = new Uri(Client.BaseUri, Invariant($"auth/test"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        public Task<HttpResult<string>> Test(CancellationToken ct = default)
            => CallVoid(() => NewTestRequest(), ct);


        /// <summary>
        /// The token is sent as a form field in the POST body, not in the URL.
        /// </summary>
        public HttpRequestMessage NewTokenInfoRequest(string token)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"auth/introspect"));

            var contentBuilder = new FormContentBuilder();
            contentBuilder.Add("token", token);
            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = contentBuilder.ToContent(),
                };
        }
        public Task<HttpResult<string>> TokenInfo(string token, CancellationToken ct = default)
            => CallVoid(() => NewTokenInfoRequest(token), ct);


        /// <summary>
        /// A POST with no body, where only the path selects the action.
        /// </summary>
        public HttpRequestMessage NewInvalidateLongestNotUsedSessionRequest()
        {
            var uri = new Uri(Client.BaseUri, Invariant($"auth/invalidateLongestNotUsedSession"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                };
        }
        public Task<HttpResult<string>> InvalidateLongestNotUsedSession(CancellationToken ct = default)
            => CallVoid(() => NewInvalidateLongestNotUsedSessionRequest(), ct);


        public HttpRequestMessage NewLoginRequest(LoginParameters body)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"auth/login"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        /// <summary>
        /// configure runs on each newly built message before Call receives it, so a caller can add
        /// headers or change the message. Because it sits inside the factory, it runs every time
        /// the factory runs. A null configure is skipped by the ?. operator.
        /// </summary>
        public Task<HttpResult<AuthenticateResult>> Login(LoginParameters body, Action<HttpRequestMessage> configure = null, CancellationToken ct = default)
            => Call<AuthenticateResult>(() => { var requestMessage = NewLoginRequest(body); configure?.Invoke(requestMessage); return requestMessage; }, ct);


        public HttpRequestMessage NewLogoutRequest()
        {
            var uri = new Uri(Client.BaseUri, Invariant($"auth/logout"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                };
        }
        public Task<HttpResult<LogoutResult>> Logout(CancellationToken ct = default)
            => Call<LogoutResult>(() => NewLogoutRequest(), ct);


        /// <summary>
        /// Takes the same LoginParameters body and result type as Login, but posts to auth/pkilogin
        /// and has no configure hook.
        /// </summary>
        public HttpRequestMessage NewLoginPkiRequest(LoginParameters body)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"auth/pkilogin"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        public Task<HttpResult<AuthenticateResult>> LoginPki(LoginParameters body, CancellationToken ct = default)
            => Call<AuthenticateResult>(() => NewLoginPkiRequest(body), ct);


        public HttpRequestMessage NewTokenRequest(string audience, string issuer = null)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"auth/token"));

            // issuer defaults to null and is still passed to Add; FormContentBuilder decides
            // whether a null field appears in the form.
            var contentBuilder = new FormContentBuilder();
            contentBuilder.Add("audience", audience);
            contentBuilder.Add("issuer", issuer);
            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = contentBuilder.ToContent(),
                };
        }
        public Task<HttpResult<string>> Token(string audience, string issuer = null, CancellationToken ct = default)
            => CallVoid(() => NewTokenRequest(audience, issuer), ct);


    }
}
