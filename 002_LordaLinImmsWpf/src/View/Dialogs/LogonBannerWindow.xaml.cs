/*
 * Loads the logon banner when the modal window activates and shows it as HTML. Redirects are
 * followed by hand so that every target is first checked against the trusted server URI. The load
 * starts from OnActivated without being awaited. It stops quietly when either URI is missing or
 * the banner URI fails the check. Redirect and policy failures throw HttpRequestException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;

using LordaLin.Imms.Client;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs
{
    [WindowPresentation(WindowId = "LogonBannerWindowId", Modal = true)]
    public partial class LogonBannerWindow : WindowView<LogonBannerViewModel>
    {
        /// <summary>
        /// Most redirects followed. The loop makes at most 11 requests: the first plus 10
        /// redirects. An 11th redirect ends the loop and throws.
        /// </summary>
        private const int MaxRedirects = 10;

        #region Constructors
        public LogonBannerWindow()
        {
            this.InitializeComponent();
        }
        #endregion Constructors

        #region Overrides
        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            // Started without awaiting, so activation does not wait for the network.
            this.GetLogonBannerContentsAsync().RunAndForget(false);
        }
        #endregion Overrides

        #region Methods
        private async Task GetLogonBannerContentsAsync(CancellationToken ct = default)
        {
            // Both URIs are needed: one is fetched, the other is what every URI is checked
            // against.
            if (this.ViewModel?.LogonBannerUri is null || this.ViewModel.TrustedServerUri is null)
            {
                return;
            }

            // Automatic redirects are off, so SendTrustedBannerRequestAsync can check each hop
            // before following it.
            using var client = CreateTrustedBannerHttpClient();
            var requestHeaders = client.DefaultRequestHeaders;
            requestHeaders.UserAgent.TryParseAdd("LordaLin IMMS.NET Client");
            requestHeaders.Accept.TryParseAdd("*/*");
            // No-cache with max-age zero asks for a fresh copy on every load.
            requestHeaders.CacheControl = new CacheControlHeaderValue
            {
                NoCache = true,
                MaxAge = TimeSpan.Zero
            };
            requestHeaders.Add("X-IMMS-Schema-Version", ImmsClient.SchemaVersion);
            requestHeaders.Add("X-IMMS-Schema-Revision", ImmsClient.SchemaRevision);

            // The starting URI is checked before any request is sent; a redirected or final URI is
            // checked again inside the send loop.
            if (!TrustedServerUriPolicy.IsTrustedContentUri(
                this.ViewModel.LogonBannerUri,
                this.ViewModel.TrustedServerUri,
                BranchBehaviors.AllowExplicitDevelopmentHttpServerUris))
            {
                return;
            }
            // The returned response has passed the final trust check and has a success status. Its
            // body is read below, and the response is disposed at the end of this method.
            using var response = await SendTrustedBannerRequestAsync(client, this.ViewModel.LogonBannerUri, this.ViewModel.TrustedServerUri, ct);
            var contents = await response.Content.ReadAsStringAsync(ct);

            // The banner text is placed inside a body element and handed to the HTML control as
            // is.
            this.WpfHtmlControl.Html = $"<html><head></head><body>{contents}</body></html>";
        }

        private static HttpClient CreateTrustedBannerHttpClient()
        {
            // With auto-redirect off, a 3xx response comes back to the caller instead of being
            // followed.
            return new HttpClient(new HttpClientHandler
            {
                AllowAutoRedirect = false
            });
        }

        private static async Task<HttpResponseMessage> SendTrustedBannerRequestAsync(HttpClient client, Uri bannerUri, Uri trustedServerUri, CancellationToken ct)
        {
            var requestUri = bannerUri;

            // For example, with 10 redirects, the 11th request (redirectCount 10) returns the
            // banner. If that response is also a redirect, the loop ends and the exception below
            // is thrown.
            for (var redirectCount = 0; redirectCount <= MaxRedirects; redirectCount++)
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                // ResponseHeadersRead returns once headers arrive, so a redirect can be handled
                // without reading its body.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
                if (IsRedirectStatusCode(response.StatusCode))
                {
                    var location = response.Headers.Location;
                    // The redirect response is disposed here, because only its Location header is
                    // used.
                    response.Dispose();

                    if (location is null)
                    {
                        throw new HttpRequestException("Trusted logon banner redirect did not specify a location.");
                    }

                    requestUri = location.IsAbsoluteUri ? location : new Uri(requestUri, location);
                    if (!TrustedServerUriPolicy.IsTrustedContentUri(requestUri, trustedServerUri, BranchBehaviors.AllowExplicitDevelopmentHttpServerUris))
                    {
                        throw new HttpRequestException($"Trusted logon banner redirect target '{requestUri}' is not allowed.");
                    }

                    continue;
                }

                // Uses the URI the response reports and falls back to the one sent, then checks it
                // again.
                var finalUri = response.RequestMessage?.RequestUri ?? requestUri;
                if (!TrustedServerUriPolicy.IsTrustedContentUri(finalUri, trustedServerUri, BranchBehaviors.AllowExplicitDevelopmentHttpServerUris))
                {
                    response.Dispose();
                    throw new HttpRequestException($"Trusted logon banner final URI '{finalUri}' is not allowed.");
                }

                // Any non-2xx status throws here, including 3xx codes that are not followed.
                response.EnsureSuccessStatusCode();
                return response;
            }

            throw new HttpRequestException($"Trusted logon banner exceeded {MaxRedirects} redirects.");
        }

        /// <summary>
        /// True only for 301, 302, 303, 307 and 308; other 3xx codes such as 300 or 304 count as
        /// final responses.
        /// </summary>
        private static bool IsRedirectStatusCode(HttpStatusCode statusCode)
        {
            return statusCode is HttpStatusCode.Moved
                or HttpStatusCode.Found
                or HttpStatusCode.SeeOther
                or HttpStatusCode.TemporaryRedirect
                or HttpStatusCode.PermanentRedirect;
        }
        #endregion Methods
    }
}
