/*
 * Base class for REST resources bound to an ImmsClient; it builds request bodies and turns
 * responses into HttpResult values. Send<T> hands a request factory, not a request, to
 * Client.HttpRequestExecutionPolicy. Inside, it sends the request, reads headers first, parses the
 * response, and disposes it unless the parser keeps it. Call deserializes JSON through the
 * client's DtoSerializer, CallVoid reads the body as a string, and Download returns the response
 * stream still open. Helper methods build JSON, stream, file and multipart bodies.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text.Json;

namespace LordaLin.Imms.Client;

public abstract class RestResource
{
    /// <summary>
    /// Reads the whole body as a string and ignores the cancellation token.
    /// </summary>
    private static readonly HttpResult<string>.IParser DefaultParser =
        new HttpResult<string>.ContentParserDelegate((r, _) => r.Content.ReadAsStringAsync()!);

    /// <summary>
    /// Passes false for AutoDisposeResponse, because the returned stream reads from the live
    /// response; disposing the HttpResult disposes that stream.
    /// </summary>
    private static readonly HttpResult<Stream>.IParser StreamParser =
        new HttpResult<Stream>.ContentParserDelegate((r, _) => r.Content.ReadAsStreamAsync()!, false);


    protected ImmsClient Client { get; }


    protected RestResource(ImmsClient client)
    {
        Client = client ?? throw new ArgumentNullException(nameof(client));
    }


    protected async Task<HttpResponseMessage> Send(HttpRequestMessage request, CancellationToken ct = default)
    {
        try
        {
            // ResponseHeadersRead returns once headers arrive, so the body is read later by the
            // parser; that is why the response must stay undisposed until parsing ends.
            return await Client.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct)
                               .ConfigureAwait(false);
        }
        catch (OperationCanceledException e) when (!ct.IsCancellationRequested)
        {
            throw new TimeoutException($"HTTP request timeout ({Client.HttpClient.Timeout}) " +
                                       $"-- {request.Method} {request.RequestUri}", e);
        }
    }

    protected Task<HttpResult<T>> Send<T>(Func<HttpRequestMessage> requestFactory, HttpResult<T>.IParser parser,
                                          CancellationToken ct = default)
    {
        return Client.HttpRequestExecutionPolicy.SendAsync(requestFactory, async (request, _) =>
        {
            HttpResponseMessage response = await Send(request, ct).ConfigureAwait(false);
            try
            {
                return await parser.Parse(response, ct).ConfigureAwait(false);
            }
            finally
            {
                // Runs whether Parse returns or throws, including when it throws
                // HttpStatusCodeException for a non-success status.
                if (parser.AutoDisposeResponse)
                    response?.Dispose();
            }
        }, ct);
    }

    protected Task<HttpResult<Stream>> Download(Func<HttpRequestMessage> requestFactory, CancellationToken ct = default)
    {
        return Send(requestFactory, StreamParser, ct);
    }

    protected Task<HttpResult<string>> CallVoid(Func<HttpRequestMessage> requestFactory, CancellationToken ct = default)
    {
        return Send(requestFactory, DefaultParser, ct);
    }

    protected Task<HttpResult<T>> Call<T>(Func<HttpRequestMessage> requestFactory, CancellationToken ct = default)
    {
        return Send(requestFactory, NewJsonParser<T>(), ct);
    }

    /// <summary>
    /// The stream is disposed after deserialization; a null stream yields default(T).
    /// </summary>
    protected async Task<T?> ParseJson<T>(HttpResponseMessage response, CancellationToken ct = default)
    {
        Stream? stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        await using (stream)
        {
            return stream is not null
                            ? await Client.DtoSerializer.Deserialize<T>(stream, ct).ConfigureAwait(false)
                            : default;
        }
    }


    protected HttpResult<T>.IParser NewJsonParser<T>()
    {
        // Creates a new parser on each call, with the default AutoDisposeResponse of true.
        return new HttpResult<T>.ContentParserDelegate(ParseJson<T>);
    }


    protected internal HttpContent NewJsonContent(object value)
    {
        // With JsonDtoSerializer the body is serialized straight to bytes; any other serializer
        // writes to a MemoryStream, blocking until done.
        if (Client.DtoSerializer is JsonDtoSerializer jsonSerializer)
        {
            return new ByteArrayContent(jsonSerializer.SerializeToUtf8Bytes(value))
            {
                Headers = { ContentType = new("application/json") { CharSet = "utf-8" } }
            };
        }
        else
        {
            MemoryStream ms = new();
            Client.DtoSerializer.Serialize(value, ms).GetAwaiter().GetResult();
            // Rewinds to the start so StreamContent sends what was just written; without this the
            // body would be empty.
            ms.Position = 0;
            return new StreamContent(ms)
            {
                Headers = { ContentType = new("application/json") { CharSet = "utf-8" } }
            };
        }
    }

    protected internal HttpContent NewStreamContent(Stream stream, string? contentType = default,
                                                    int bufferSize = 4 * 1024)
    {
        if (stream is null) throw new ArgumentNullException(nameof(stream));

        StreamContent content = new(stream, bufferSize);
        // The content type is set only when one is given. MediaTypeHeaderValue.Parse throws
        // FormatException for an invalid string.
        if (!string.IsNullOrEmpty(contentType))
        {
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
        }

        return content;
    }


    protected internal HttpContent NewFileContent(string filePath, string? contentType = default,
                                                  int bufferSize = 4 * 1024)
    {
        if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));

        // Opens the file read-only while allowing other readers, and reads it sequentially and
        // asynchronously when the content is sent.
        FileStream stream = new(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize,
                                FileOptions.Asynchronous | FileOptions.SequentialScan);
        StreamContent content = new(stream, bufferSize);
        if (!string.IsNullOrEmpty(contentType))
        {
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
        }
        else
        {
            // The extension is matched case-insensitively; for example, "Report.PDF" gives ".pdf"
            // and application/pdf. Extensions not listed, such as ".docx", leave the Content-Type
            // unset.
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            switch (extension)
            {
                // Image (common)
                case ".jpg":
                case ".jpeg":
                    content.Headers.ContentType = new("image/jpeg");
                    break;
                case ".png":
                    content.Headers.ContentType = new("image/png");
                    break;
                case ".pdf":
                    content.Headers.ContentType = new("application/pdf");
                    break;
                case ".json":
                    content.Headers.ContentType = new("application/json");
                    break;
                case ".xml":
                    content.Headers.ContentType = new("application/xml");
                    break;
                case ".txt":
                    content.Headers.ContentType = new("text/plain");
                    break;
            }
        }

        return content;
    }


    protected MultipartFormDataContentBuilder NewMultipartFormData()
    {
        // The builder creates its parts through this resource's content helpers.
        return new MultipartFormDataContentBuilder(this);
    }
}
