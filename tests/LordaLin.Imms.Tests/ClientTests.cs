/*
 * Tests the client library without a real network: JsonDtoSerializer's DTO round trips, and the
 * requests ImmsClient builds and the replies it parses. Most tests build the client through
 * NewClient with a RecordingHandler. The handler captures each request's method, URI, headers,
 * content type and body, then answers with a fixed reply made by Json. The retry theory instead
 * starts a local server from StandIn.Build and fails its first login with middleware. The
 * case-create test reaches SRCreateResponseClient by name through reflection and reads its reply
 * the same way.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using ImmsServer;
using LordaLin.Imms.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;

namespace LordaLin.Imms.Tests;

public class ClientTests
{
    /// <summary>
    /// Class code that serialized User_MDTO objects carry, as the round-trip test asserts; the
    /// hand-written replies below use it so the deserializer builds a User_MDTO.
    /// </summary>
    private const string UserMdtoCode = "3419dcce1eec43e195cec33d0354d9de";

    /// <summary>
    /// One serializer shared by all tests; tests that call JsonSerializer directly pass its Options
    /// so they read JSON with the same settings.
    /// </summary>
    private static readonly JsonDtoSerializer Serializer = new(null);

    [Fact]
    public async Task DtoRoundTripKeepsConcreteTypeEnumsAndDates()
    {
        // Has 250 milliseconds, so the round trip shows that the millisecond timestamp keeps
        // sub-second precision; DateTime equality compares ticks only.
        var created = new DateTime(2024, 3, 5, 14, 30, 15, 250, DateTimeKind.Local);
        // Typed as IList<IModelId>, so only the classCode written into the JSON lets
        // deserialization rebuild the concrete User_MDTO.
        IList<IModelId> sent = new List<IModelId>
        {
            new User_MDTO
            {
                Id = 7,
                Name = "tech",
                Created = created,
                AuthenticationProvider = new AuthenticationProvider_DTO { Id = 2, Type = AuthenticationType.OpenidConnect },
            },
        };

        using var stream = new MemoryStream();
        await Serializer.Serialize(sent, stream);
        string json = Encoding.UTF8.GetString(stream.ToArray());
        // Serialize leaves the stream at its end; without rewinding, Deserialize would read
        // nothing.
        stream.Position = 0;
        var read = await Serializer.Deserialize<IList<IModelId>>(stream);

        Assert.Contains($"\"classCode\":\"{UserMdtoCode}\"", json);
        Assert.Contains("\"type\":\"OPENID_CONNECT\"", json);
        // The expected value goes through DateTimeOffset, which applies the machine's offset to
        // the local time, so the assertion holds in any time zone.
        Assert.Contains($"\"created\":{new DateTimeOffset(created).ToUnixTimeMilliseconds()}", json);
        // Assert.Single requires exactly one item, and IsType requires that exact type rather than
        // a base type.
        var user = Assert.IsType<User_MDTO>(Assert.Single(read));
        Assert.Equal(7, user.Id);
        Assert.Equal(created, user.Created);
        Assert.Equal(AuthenticationType.OpenidConnect, user.AuthenticationProvider.Type);
        Assert.IsType<AuthenticationProvider_DTO>(user.AuthenticationProvider);
    }

    [Fact]
    public void UnknownEnumValueIsAJsonError()
    {
        // An enum string with no matching member throws instead of falling back to a default
        // value.
        Assert.Throws<JsonException>(() =>
            JsonSerializer.Deserialize<AuthenticationProvider_DTO>("{\"type\":\"NO_SUCH_TYPE\"}", Serializer.Options));
    }

    [Fact]
    public async Task EnvelopeGivesDataAndIdsAsCallersReadThem()
    {
        // One envelope read two ways: by the streaming reader and as a whole MobileListResult.
        string json = $"{{\"apiVersion\":\"3.5.54\",\"data\":[{{\"classCode\":\"{UserMdtoCode}\",\"id\":5,\"name\":\"a\"}}]," +
                      "\"ids\":[5,6],\"dependencies\":{},\"metadata\":[]}";

        var items = new List<User_MDTO>();
        var ids = new List<long>();
        var metadata = new JsonDtoSerializer.MobileListStreamMetadata();
        // The streaming reader calls the callback once per data item, appends the ids to the given
        // list and flags in metadata that an ids property was present.
        await Serializer.DeserializeDataAndIdsFromStreamAsync<User_MDTO>(
            new MemoryStream(Encoding.UTF8.GetBytes(json)),
            item => { items.Add(item); return Task.CompletedTask; },
            ids, metadata);
        // A fresh stream, because the first one was consumed by the streaming read.
        var list = await Serializer.Deserialize<MobileListResult<User_MDTO>>(new MemoryStream(Encoding.UTF8.GetBytes(json)));

        Assert.Equal("a", Assert.Single(items).Name);
        Assert.Equal(new long[] { 5, 6 }, ids);
        Assert.True(metadata.IdsPropertySeen);
        Assert.Equal("3.5.54", list.ApiVersion);
        Assert.Equal(5, Assert.Single(list.Data).Id);
        Assert.Equal(new HashSet<long> { 5, 6 }, list.Ids);
    }

    [Fact]
    public async Task LoginSendsTheResourceRequestAndParsesTheReply()
    {
        // Every request gets this reply, whatever its URI.
        var handler = new RecordingHandler(_ => Json(HttpStatusCode.OK,
            $"{{\"success\":true,\"entity\":{{\"classCode\":\"{UserMdtoCode}\",\"id\":9,\"name\":\"tech\"}}}}"));
        using var client = NewClient(handler);

        var result = await client.Authentication.Login(new LoginParameters { Username = "tech", Password = "pw", Provider = "Internal" });

        var request = Assert.Single(handler.Requests);
        Assert.Equal(HttpMethod.Post, request.Method);
        // The login path is appended to the base URI that NewClient passes.
        Assert.Equal("http://imms.test/app/resources/auth/login", request.Uri);
        Assert.Equal(ImmsClient.SchemaVersion, request.Headers["X-IMMS-Schema-Version"]);
        Assert.Equal("application/json; charset=utf-8", request.ContentType);
        using var body = JsonDocument.Parse(request.Body);
        Assert.Equal("tech", body.RootElement.GetProperty("username").GetString());
        Assert.Equal("pw", body.RootElement.GetProperty("password").GetString());
        // The envelope's entity is read through its classCode, so it comes back as a User_MDTO
        // with id 9.
        Assert.True(result.Content.Success);
        Assert.Equal(9, Assert.IsType<User_MDTO>(result.Content.Entity).Id);
    }

    [Fact]
    public async Task UnauthorizedIsAResultForLoginAndAnErrorElsewhere()
    {
        // Both calls get the same 401 reply with a reason and a message.
        var handler = new RecordingHandler(_ => Json(HttpStatusCode.Unauthorized,
            "{\"success\":false,\"reason\":\"SessionMaxExceeded\",\"errorMessage\":\"too many\"}"));
        using var client = NewClient(handler);

        var login = await client.Authentication.Login(new LoginParameters { Username = "tech", Password = "pw" });
        // Login turns a 401 into a result that carries the parsed reason, while Logout throws for
        // the same status.
        var error = await Assert.ThrowsAsync<HttpStatusCodeException>(() => client.Authentication.Logout());

        Assert.False(login.Content.Success);
        Assert.Equal(LoginFailed.SessionMaxExceeded, login.Content.Reason);
        Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
    }

    /// <summary>
    /// The client as the program builds it (ZenviVanClientFactory: its timeout, logging, diagnostics,
    /// OAuth and retry policy) against the stand-in server, whose first answers to a login are the
    /// given status.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.ServiceUnavailable, 2, true)]
    [InlineData(HttpStatusCode.InternalServerError, 1, false)]
    public async Task AFailedLoginIsSentAgainOnlyWhenThePolicyCallsTheStatusRetryable(HttpStatusCode failure, int expectedSends, bool loggedIn)
    {
        // Port 0 lets the system pick a free port; StandIn.Address then gives the address actually
        // bound.
        await using var app = StandIn.Build(["--Port=0"]);
        var bodies = new List<string>();
        app.Use(async (context, next) =>
        {
            // Only login requests are intercepted; every other path passes straight to the server.
            if (context.Request.Path.Value!.EndsWith("/auth/login"))
            {
                using var reader = new StreamReader(context.Request.Body);
                bodies.Add(await reader.ReadToEndAsync());
                // The body was read to the end, so it is replaced with a copy that later handlers
                // can still read.
                context.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes(bodies[^1]));
                // Only the first login gets the failure status; a resent login reaches the real
                // handler and succeeds.
                if (bodies.Count == 1)
                {
                    context.Response.StatusCode = (int)failure;
                    // Returning without calling next ends the response with just the status code
                    // and no body.
                    return;
                }
            }
            await next(context);
        });
        await app.StartAsync();
        var storage = new InMemoryOAuthStorage();
        using var factory = new ZenviVanClientFactory(NullLogger<ZenviVanClientFactory>.Instance, null,
            new NoSignOnProvider(storage), storage, OAuthTokenHandlerFilter.Unrestricted);
        var client = factory.NewImmsClient(StandIn.Address(app));
        var parameters = new LoginParameters { Username = "tech", Password = "tech-pass", Provider = "Internal" };

        if (loggedIn)
        {
            using var login = await client.Authentication.Login(parameters);
            Assert.True(login.Content.Success);
        }
        else
        {
            var error = await Assert.ThrowsAsync<HttpStatusCodeException>(() => client.Authentication.Login(parameters));
            Assert.Equal(failure, error.StatusCode);
        }
        // With 503 the policy sends the login again, 2 sends in all; with 500 it gives up after 1
        // and the error surfaces.
        Assert.Equal(expectedSends, bodies.Count);
        // A resent login must repeat the first body exactly.
        Assert.All(bodies, body => Assert.Equal(bodies[0], body));
    }

    [Fact]
    public void CallersParameterNamesReachTheQueryKeysTheServerReads()
    {
        // Nothing is sent here; the test only inspects the request messages the client builds.
        using var client = NewClient(new RecordingHandler(_ => Json(HttpStatusCode.OK, "{}")));

        var updates = client.SRUpdate.NewEntitiesRequest(caseSyncIds: new HashSet<long> { 4 }, includeCitations: true);
        var asset = client.Asset.NewEntityByIdRequest(3, cacheControl: true);

        // The caller's caseSyncIds value 4 appears under the query key srId, and includeCitations
        // true appears as skipDependencies=true.
        Assert.Contains("srId=4", updates.RequestUri!.Query);
        Assert.Contains("skipDependencies=true", updates.RequestUri.Query);
        // cacheControl true turns into a no-cache Cache-Control header.
        Assert.True(asset.Headers.CacheControl!.NoCache);
    }

    /// <summary>
    /// The case-create reply as CreateCaseServerAction reads it: a file digest the server writes
    /// in hex and one it writes in Base64 both come back as the digest's own bytes.
    /// </summary>
    [Fact]
    public async Task CaseCreateReplyReadsHexAndBase64FileDigests()
    {
        // A 32-byte SHA-256 digest sent as hex and a 64-byte SHA-512 digest sent as Base64 check
        // both encodings and both lengths.
        byte[] hexDigest = System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes("seal.jpg"));
        byte[] base64Digest = System.Security.Cryptography.SHA512.HashData(Encoding.UTF8.GetBytes("pump.pdf"));
        var handler = new RecordingHandler(_ => Json(HttpStatusCode.OK,
            $"{{\"data\":[{{\"id\":5,\"allUpdates\":[{{\"id\":8,\"files\":[{{\"id\":9,\"metaData\":{{\"id\":10,\"digest\":\"{Convert.ToHexString(hexDigest)}\"}}}}]}}]," +
            $"\"customFieldValues\":[{{\"classCode\":\"adc90d2e4017f1e67913b93cfa30a598\",\"id\":11,\"value\":{{\"id\":12,\"digest\":\"{Convert.ToBase64String(base64Digest)}\"}}}}]}}]}}"));
        using var client = NewClient(handler);
        // Looked up by name and invoked as a static method with the client, the request and a
        // token.
        var create = typeof(ImmsClient).Assembly.GetType("LordaLin.Imms.Client.SRCreateResponseClient")!.GetMethod("CreateAsync")!;

        var call = (Task)create.Invoke(null, [client, new SRCreate { ActionId = Guid.NewGuid().ToString(), Entity = new SR_MDTO { Uuid = Guid.NewGuid().ToString() } }, CancellationToken.None])!;
        await call;
        // The task's Result is read through reflection after the await; the reply is disposable,
        // so it is disposed at the end.
        using var reply = (IDisposable)call.GetType().GetProperty("Result")!.GetValue(call)!;
        object content = reply.GetType().GetProperty("Content")!.GetValue(reply)!;
        object created = Assert.Single((IEnumerable<object>)content.GetType().GetProperty("Data")!.GetValue(content)!);
        var updates = (IReadOnlyList<ImmsEntityUpdate_DTO>)created.GetType().GetProperty("AllUpdates")!.GetValue(created)!;
        var fields = (IReadOnlyList<EavValue_DTO>)created.GetType().GetProperty("CustomFieldValues")!.GetValue(created)!;

        Assert.Equal(hexDigest, Assert.Single(Assert.Single(updates).Files).MetaData.Digest);
        // The custom field's classCode makes it read back as EavFile_DTO, whose value holds the
        // decoded digest.
        Assert.Equal(base64Digest, Assert.IsType<EavFile_DTO>(Assert.Single(fields)).Value.Digest);
    }

    /// <summary>
    /// An update with subscriber changes, sent with a case update, names its own type on the wire
    /// (not the plain update's) and is read back as that type with the changes.
    /// </summary>
    [Fact]
    public async Task CaseUpdateWithSubscriberChangesIsSentAsItsOwnType()
    {
        var handler = new RecordingHandler(_ => Json(HttpStatusCode.OK, "{\"apiVersion\":\"3.5.54\",\"data\":[]}"));
        using var client = NewClient(handler);

        using var sent = await client.SR.Update(300, new SRUpdate
        {
            ActionId = Guid.NewGuid().ToString(),
            EntityUpdate = new SRUpdate_MDTO { Uuid = Guid.NewGuid().ToString(), AddNotificationSubscribers = [new Person_DTO { Id = 11 }] },
        });

        using var body = JsonDocument.Parse(Assert.Single(handler.Requests).Body);
        JsonElement update = body.RootElement.GetProperty("entityUpdate");
        // The classCode must differ from the one a plain SRUpdate_DTO writes.
        Assert.NotEqual(new SRUpdate_DTO().ClassCode, update.GetProperty("classCode").GetString());
        // Read back through the base update type with the shared options, the classCode picks
        // SRUpdate_MDTO.
        var read = Assert.IsType<SRUpdate_MDTO>(update.Deserialize<ImmsEntityUpdate_DTO>(Serializer.Options));
        Assert.Equal(11, Assert.Single(read.AddNotificationSubscribers).Id);
    }

    /// <summary>
    /// Every client gets the same handler instance, and the configurator sets the execution policy
    /// to the argument, which is null unless a test passes one.
    /// </summary>
    private static ImmsClient NewClient(HttpMessageHandler handler, HttpRequestExecutionPolicy policy = null) =>
        new ImmsClientFactory(handlerProvider: () => handler,
                              configurator: settings => settings.HttpRequestExecutionPolicy = policy)
            .NewImmsClient(new Uri("http://imms.test/app/"));

    /// <summary>The platform's sign-on provider; a password login never reaches it.</summary>
    private sealed class NoSignOnProvider(IOAuthSecureStorage storage)
        : OAuthProvider("imms-test://oauth2redirect/", LoginParametersClientType.Windows, storage, () => null);

    /// <summary>
    /// Builds a reply whose content type is application/json with UTF-8.
    /// </summary>
    private static HttpResponseMessage Json(HttpStatusCode status, string body) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    private sealed record SeenRequest(HttpMethod Method, string Uri, Dictionary<string, string> Headers, string ContentType, string Body);

    private sealed class RecordingHandler(Func<HttpRequestMessage, HttpResponseMessage> reply) : HttpMessageHandler
    {
        public List<SeenRequest> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Multi-valued headers are joined with commas; content type and body stay null when
            // the request has no content.
            Requests.Add(new SeenRequest(
                request.Method,
                request.RequestUri!.ToString(),
                request.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value)),
                request.Content?.Headers.ContentType?.ToString(),
                request.Content is null ? null : await request.Content.ReadAsStringAsync(ct)));
            var response = reply(request);
            // Sets the originating request on the response, as a response from a real handler
            // would carry it.
            response.RequestMessage = request;
            return response;
        }
    }
}
