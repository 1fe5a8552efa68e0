/*
 * Holds the options a client is built from. The base URI is required and the innermost handler
 * falls back to a default. Everything else, such as the pipeline wrapper, serializer, logging,
 * concurrency cap, execution policy, timeout and user agent, can be set afterwards.
 */
using System;
using System.Net;
using System.Net.Http;

namespace LordaLin.Imms.Client;

public sealed class ImmsClientSettings
{

    public ImmsClientSettings(Uri baseUri, HttpMessageHandler? httpMessageHandler = null)
    {
        // A null base URI throws immediately instead of failing at the first request.
        BaseUri = baseUri ?? throw new ArgumentNullException(nameof(baseUri));
        // The default handler decompresses every supported encoding and keeps cookies in its own
        // container across requests.
        httpMessageHandler ??= new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All, CookieContainer = new CookieContainer(), UseCookies = true };
        HttpMessageHandler = httpMessageHandler;
    }

    public Uri BaseUri { get; }

    public HttpMessageHandler HttpMessageHandler { get; }

    public Func<HttpMessageHandler, HttpMessageHandler>? HttpPipeline { get; set; }

    public ImmsDtoSerializer DtoSerializer { get; set; } = ImmsDtoSerializer.Default;
    public Action<string> Log { get; set; } = static it => { };
    public HttpLogLevel LogLevel { get; set; }

    public int? MaxConcurrentRequests { get; set; }

    public HttpRequestExecutionPolicy HttpRequestExecutionPolicy { get; set; } = HttpRequestExecutionPolicy.Default;

    /// <summary>
    /// Default is 30 minutes.
    /// </summary>
    public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromMinutes(30);

    /// <summary>
    /// The user agent is built from the assembly version, runtime version and OS platform and
    /// version.
    /// </summary>
    public string UserAgent { get; set; } = $"ZenviVan/{typeof(ImmsClient).Assembly.GetName().Version} " +
        $"(.NET/{Environment.Version}; {Environment.OSVersion.Platform}/{Environment.OSVersion.Version})";

    internal IImmsClientFactory? ClientFactory { get; set; }
}
