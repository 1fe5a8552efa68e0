/*
 * Wraps an HTTP response's status, reason phrase, request URI, headers and parsed body in an
 * immutable result, and defines how a response becomes one. A parser first checks the status and
 * throws HttpStatusCodeException on failure, then delegates body reading to ParseContent.
 * ContentParserDelegate supplies that step as a function. AutoDisposeResponse tells the caller
 * whether the response may be disposed after parsing. Map swaps the body type while keeping the
 * metadata.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client
{
    public sealed class HttpResult<T> : IDisposable
    {
        public HttpStatusCode StatusCode { get; }
        public string Message { get; }
        public Uri Uri { get; }
        public HttpResponseHeaders Headers { get; }
        public T? Content { get; }

        private HttpResult(HttpStatusCode statusCode, string? message, Uri uri, HttpResponseHeaders headers, T? content)
        {
            StatusCode = statusCode;
            Message = message!;
            Uri = uri;
            Headers = headers;
            Content = content;
        }


        /// <summary>
        /// Disposes only Content, and only when it is IDisposable, such as a Stream from a
        /// download; headers and URI are left alone.
        /// </summary>
        public void Dispose()
        {
            (Content as IDisposable)?.Dispose();
        }

        /// <summary>
        /// The mapper receives Content even when it is null; the new result shares this one's
        /// Headers and Uri instances.
        /// </summary>
        public HttpResult<TR> Map<TR>(Func<T?, TR> mapper)
        {
            if (mapper is null) throw new ArgumentNullException(nameof(mapper));

            return new HttpResult<TR>(StatusCode, Message, Uri, Headers, mapper(Content));
        }

        public static HttpResult<T> CreateFrom(HttpResponseMessage response, T? content)
        {
            if (response is null) throw new ArgumentNullException(nameof(response));

            // Uses the URI of the request that was actually sent, taken from the response's
            // RequestMessage.
            return new HttpResult<T>(response.StatusCode, response.ReasonPhrase, response.RequestMessage!.RequestUri!, response.Headers, content);
        }

        public interface IParser
        {
            bool AutoDisposeResponse { get; }

            Task<HttpResult<T>> Parse(HttpResponseMessage response, CancellationToken ct = default);
        }

        public abstract class ContentParser : IParser
        {
            public bool AutoDisposeResponse { get; }


            protected ContentParser(bool autoDisposeResponse = true)
            {
                AutoDisposeResponse = autoDisposeResponse;
            }


            /// <summary>
            /// The status is checked before the content, so an error response becomes an exception
            /// instead of reaching ParseContent.
            /// </summary>
            public async Task<HttpResult<T>> Parse(HttpResponseMessage response, CancellationToken ct = default)
            {
                if (response is null) throw new ArgumentNullException(nameof(response));

                if (!IsSuccess(response))
                {
                    throw await HttpStatusCodeException.CreateFromAsync(response, ct).ConfigureAwait(false);
                }
                else if (response.Content is null)
                {
                    throw new IOException("Content is null");
                }

                T? res = await ParseContent(response, ct).ConfigureAwait(false);
                return CreateFrom(response, res);
            }

            /// <summary>
            /// Any 2xx status passes. When T is AuthenticateResult, 401 also passes, so a rejected
            /// login is parsed rather than thrown. For example, a 401 with T = string throws, but
            /// with T = AuthenticateResult it is parsed.
            /// </summary>
            protected virtual bool IsSuccess(HttpResponseMessage response)
            {
                return response.IsSuccessStatusCode
                       || (typeof(T) == typeof(AuthenticateResult)
                           && response.StatusCode == HttpStatusCode.Unauthorized);
            }

            protected abstract Task<T?> ParseContent(HttpResponseMessage response, CancellationToken ct = default);
        }

        public sealed class ContentParserDelegate : ContentParser
        {
            private readonly Func<HttpResponseMessage, CancellationToken, Task<T?>> parser;


            /// <summary>
            /// The parser function is required; autoDisposeResponse is passed through to the base
            /// class.
            /// </summary>
            public ContentParserDelegate(Func<HttpResponseMessage, CancellationToken, Task<T?>> parser, bool autoDisposeResponse = true) : base(autoDisposeResponse)
            {
                this.parser = parser ?? throw new ArgumentNullException(nameof(parser));
            }


            protected override Task<T?> ParseContent(HttpResponseMessage response, CancellationToken ct = default)
            {
                return parser(response, ct);
            }
        }
    }
}
