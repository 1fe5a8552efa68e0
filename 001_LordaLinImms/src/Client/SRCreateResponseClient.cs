/*
 * Sends a create request for service requests and turns the JSON reply into read-only result
 * objects. CreateAsync builds the request through client.SR and sends it with the shared
 * HttpClient under the client's execution policy. It maps non-success status codes and timeouts to
 * exceptions and passes the body stream to ParseAsync. Parsing walks the JsonDocument with
 * tolerant helpers, so an absent or wrongly typed property yields null, an empty list or an id of
 * 0 rather than an error. Each nested collection is copied with ToArray before the document is
 * disposed, because JsonElement values become unusable once it is.
 */
using System.IO;
using System.Text.Json;

namespace LordaLin.Imms.Client;

internal static class SRCreateResponseClient
{
    /// <summary>
    /// Compared verbatim with each custom field's classCode to choose which file DTO ParseEavValue
    /// builds; any other code, or none, gives a plain EavValue_DTO.
    /// </summary>
    private const string EavFileClassCode = "adc90d2e4017f1e67913b93cfa30a598";
    private const string SrAttributeFileClassCode = "41532e6fe6dd095023b376d52356ed0f";
    /// <summary>
    /// Both arguments are checked up front; the request itself is built by a factory delegate
    /// handed to the policy rather than built here.
    /// </summary>
    public static async Task<HttpResult<SRCreateResponse>> CreateAsync(ImmsClient client, SRCreate action, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(action);
        // The policy receives the caller's token and passes its own token, requestCt, to the send
        // delegate, which uses only requestCt for sending and reading.
        return await client.HttpRequestExecutionPolicy.SendAsync(
            () => client.SR.NewCreateRequest(action),
            async (HttpRequestMessage request, CancellationToken requestCt) =>
            {
                HttpResponseMessage response;
                try
                {
                    // ResponseHeadersRead returns once headers arrive, so the body is streamed
                    // into the parser instead of being buffered first.
                    response = await client.HttpClient
                        .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, requestCt)
                        .ConfigureAwait(false);
                }
                catch (OperationCanceledException oce) when (!requestCt.IsCancellationRequested)
                {
                    // The filter lets a cancellation from requestCt propagate as is; a
                    // cancellation without it is taken as HttpClient's own Timeout elapsing and
                    // rethrown with the method and URI.
                    throw new TimeoutException($"HTTP request timeout ({client.HttpClient.Timeout}) -- {request.Method} {request.RequestUri}", oce);
                }

                // Disposes the response after parsing or after any exception below, so the error
                // path and the result are both built while the response is still open.
                using (response)
                {
                    // A failing status is turned into an exception from the response before any
                    // JSON is read, so error bodies never reach ParseAsync.
                    if (!response.IsSuccessStatusCode)
                        throw await HttpStatusCodeException.CreateFromAsync(response, requestCt).ConfigureAwait(false);
                    if (response.Content == null)
                        throw new IOException("Content is null");

                    // The stream is disposed when this block ends, after ParseAsync has fully
                    // consumed it.
                    await using Stream stream = await response.Content.ReadAsStreamAsync(requestCt).ConfigureAwait(false);
                    SRCreateResponse data = await ParseAsync(stream, requestCt).ConfigureAwait(false);
                    return HttpResult<SRCreateResponse>.CreateFrom(response, data);
                }
            },
            ct
        ).ConfigureAwait(false);
    }
    /// <summary>
    /// The reply is expected to be a JSON object with a "data" array of cases; if "data" is missing
    /// or is not an array, Data is empty. A root that is not an object makes TryGetProperty throw.
    /// </summary>
    private static async Task<SRCreateResponse> ParseAsync(Stream stream, CancellationToken ct)
    {
        using JsonDocument document = await JsonDocument.ParseAsync(stream, cancellationToken: ct).ConfigureAwait(false);
        // Elements are copied out before the document's disposal at method end; ParseCase still
        // runs inside the method because of the ToArray on the Select.
        JsonElement[] caseElements = document.RootElement.TryGetProperty("data", out JsonElement data) && data.ValueKind == JsonValueKind.Array
            ? data.EnumerateArray().ToArray()
            : [];

        return new SRCreateResponse
        {
            Data = caseElements.Select(ParseCase).ToArray(),
        };
    }
    /// <summary>
    /// Each case element must be a JSON object. For ids, GetInt64 yields null when a value is
    /// absent or unparsable, and ?? 0 turns that into 0, so 0 means "no usable id". Related objects
    /// such as drawingPin keep only their id.
    /// </summary>
    private static SRCreateCaseResult ParseCase(JsonElement element)
    {
        return new SRCreateCaseResult
        {
            Id = GetInt64(element, "id") ?? 0,
            Uuid = GetString(element, "uuid"),
            Number = GetString(element, "number"),
            Created = GetDateTime(element, "created"),
            Updated = GetDateTime(element, "updated"),
            LastModified = GetDateTime(element, "lastModified"),
            InitialEstimatedCost = TryGetObject(element, "initialEstimatedCost", out JsonElement initialEstimatedCost) ? ParsePrice(initialEstimatedCost) : null,
            EstimatedCost = TryGetObject(element, "estimatedCost", out JsonElement estimatedCost) ? ParsePrice(estimatedCost) : null,
            AllUpdates = GetArray(element, "allUpdates").Select(ParseUpdate).ToArray(),
            CustomFieldValues = GetArray(element, "customFieldValues").Select(ParseEavValue).ToArray(),
            Devices = GetArray(element, "devices").Select(ParseDeviceIssue).ToArray(),
            Symptoms = GetArray(element, "symptoms").Select(ParseSymptom).ToArray(),
            Assigned = GetArray(element, "assigned").Select(ParseAssignee).ToArray(),
            DrawingPin = TryGetObject(element, "drawingPin", out JsonElement drawingPin) ? new SRCreateDrawingPinResult { Id = GetInt64(drawingPin, "id") ?? 0 } : null,
            FormTasks = GetArray(element, "formTasks").Select(ParseFormTask).ToArray(),
        };
    }
    /// <summary>
    /// A stateUpdate that is missing or not an object leaves StateUpdate null; otherwise only its
    /// id is kept.
    /// </summary>
    private static ImmsEntityUpdate_DTO ParseUpdate(JsonElement element)
    {
        return new ImmsEntityUpdate_DTO
        {
            Id = GetInt64(element, "id") ?? 0,
            Uuid = GetString(element, "uuid"),
            Created = GetDateTime(element, "created"),
            EffectiveTime = GetDateTime(element, "effectiveTime"),
            Description = GetString(element, "description"),
            Changes = GetString(element, "changes"),
            Files = GetArray(element, "files").Select(ParseUpdateFile).ToArray(),
            StateUpdate = TryGetObject(element, "stateUpdate", out JsonElement stateUpdate) ? new StateUpdateRecord_DTO { Id = GetInt64(stateUpdate, "id") ?? 0 } : null,
        };
    }
    /// <summary>
    /// The file's metadata keeps just its id and the digest bytes decoded by
    /// GetBytesFromBase64OrHex.
    /// </summary>
    private static UpdateFile_DTO ParseUpdateFile(JsonElement element)
    {
        return new UpdateFile_DTO
        {
            Id = GetInt64(element, "id") ?? 0,
            Uuid = GetString(element, "uuid"),
            MetaData = TryGetObject(element, "metaData", out JsonElement metaData) ? new FileMetaData_DTO
            {
                Id = GetInt64(metaData, "id") ?? 0,
                Digest = GetBytesFromBase64OrHex(metaData, "digest"),
            } : null,
        };
    }
    /// <summary>
    /// The DTO type is chosen first, because a file value needs its subtype at construction; id,
    /// uuid and attribute are set afterwards for every branch, so those members must be settable
    /// after construction.
    /// </summary>
    private static EavValue_DTO ParseEavValue(JsonElement element)
    {
        EavValue_DTO result = GetString(element, "classCode") switch
        {
            EavFileClassCode => CreateFileEavValue<EavFile_DTO>(element),
            SrAttributeFileClassCode => CreateFileEavValue<SRAttributeFile_DTO>(element),
            _ => new EavValue_DTO(),
        };
        result.Id = GetInt64(element, "id") ?? 0;
        result.Uuid = GetString(element, "uuid");
        result.Attribute = TryGetObject(element, "attribute", out JsonElement attribute)
            ? new EavAttribute_DTO { Id = GetInt64(attribute, "id") ?? 0 }
            : null;
        return result;
    }
    /// <summary>
    /// FileName and value are read from the same element as the EAV value itself, not from a nested
    /// object.
    /// </summary>
    private static TFileDto CreateFileEavValue<TFileDto>(JsonElement element) where TFileDto : EavFile_DTO, new()
    {
        return new TFileDto
        {
            FileName = GetString(element, "fileName"),
            Value = TryGetObject(element, "value", out JsonElement value) ? ParseFileMetaData(value) : null,
        };
    }
    private static FileMetaData_DTO ParseFileMetaData(JsonElement element)
    {
        return new FileMetaData_DTO
        {
            Id = GetInt64(element, "id") ?? 0,
            Digest = GetBytesFromBase64OrHex(element, "digest"),
        };
    }
    /// <summary>
    /// Amount and Currency may each be null independently when absent or unparsable.
    /// </summary>
    private static Price_DTO ParsePrice(JsonElement element)
    {
        return new Price_DTO
        {
            Amount = GetDecimal(element, "amount"),
            Currency = GetEnum<InternationalCurrency>(element, "currency"),
        };
    }
    /// <summary>
    /// Only the device's id is kept; a missing device object gives a null DeviceId, while a device
    /// object without a usable id also gives null.
    /// </summary>
    private static SRCreateDeviceIssueResult ParseDeviceIssue(JsonElement element)
    {
        return new SRCreateDeviceIssueResult
        {
            Id = GetInt64(element, "id") ?? 0,
            Uuid = GetString(element, "uuid"),
            DeviceId = TryGetObject(element, "device", out JsonElement device) ? GetInt64(device, "id") : null,
            Symptoms = GetArray(element, "symptoms").Select(ParseSymptom).ToArray(),
        };
    }
    private static SRCreateSymptomResult ParseSymptom(JsonElement element)
    {
        return new SRCreateSymptomResult
        {
            Id = GetInt64(element, "id") ?? 0,
            Uuid = GetString(element, "uuid"),
            SymptomId = TryGetObject(element, "symptom", out JsonElement symptom) ? GetInt64(symptom, "id") : null,
        };
    }
    private static SRCreateAssigneeResult ParseAssignee(JsonElement element)
    {
        return new SRCreateAssigneeResult
        {
            Id = GetInt64(element, "id") ?? 0,
            UserId = TryGetObject(element, "user", out JsonElement user) ? GetInt64(user, "id") : null,
        };
    }
    private static SRCreateFormTaskResult ParseFormTask(JsonElement element)
    {
        return new SRCreateFormTaskResult
        {
            Id = GetInt64(element, "id") ?? 0,
            Uuid = GetString(element, "uuid"),
            TaskTemplateId = TryGetObject(element, "taskTemplate", out JsonElement taskTemplate) ? GetInt64(taskTemplate, "id") : null,
            FormId = TryGetObject(element, "form", out JsonElement form) ? GetInt64(form, "id") : null,
        };
    }
    /// <summary>
    /// Returns a lazy enumeration over the document, so callers must materialize it before the
    /// document is disposed.
    /// </summary>
    private static IEnumerable<JsonElement> GetArray(JsonElement element, string propertyName) =>
        element.TryGetProperty(propertyName, out JsonElement property) && property.ValueKind == JsonValueKind.Array
            ? property.EnumerateArray()
            : Array.Empty<JsonElement>().AsEnumerable();
    /// <summary>
    /// The out value is only meaningful when this returns true.
    /// </summary>
    private static bool TryGetObject(JsonElement element, string propertyName, out JsonElement property) =>
        element.TryGetProperty(propertyName, out property) && property.ValueKind == JsonValueKind.Object;
    private static string? GetString(JsonElement element, string propertyName) =>
        element.TryGetProperty(propertyName, out JsonElement property) && property.ValueKind == JsonValueKind.String
            ? property.GetString()
            : null;
    /// <summary>
    /// Accepts integers as numbers or numeric strings: 42 and "42" both give 42, while 4.5 or "abc"
    /// give null. The string path parses with the current culture.
    /// </summary>
    private static long? GetInt64(JsonElement element, string propertyName)
    {
        if (!element.TryGetProperty(propertyName, out JsonElement property))
            return null;
        return property.ValueKind switch
        {
            JsonValueKind.Number when property.TryGetInt64(out long value) => value,
            JsonValueKind.String when long.TryParse(property.GetString(), out long value) => value,
            _ => null,
        };
    }
    /// <summary>
    /// Strings use the invariant culture with NumberStyles.Number, so "1,234.50" gives 1234.50
    /// regardless of the machine's locale.
    /// </summary>
    private static decimal? GetDecimal(JsonElement element, string propertyName)
    {
        if (!element.TryGetProperty(propertyName, out JsonElement property))
            return null;
        return property.ValueKind switch
        {
            JsonValueKind.Number when property.TryGetDecimal(out decimal value) => value,
            JsonValueKind.String when decimal.TryParse(property.GetString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal value) => value,
            _ => null,
        };
    }
    /// <summary>
    /// Names match case-insensitively. Numbers are cast with Enum.ToObject, which accepts any int,
    /// including values with no named member.
    /// </summary>
    private static T? GetEnum<T>(JsonElement element, string propertyName) where T : struct, Enum
    {
        if (!element.TryGetProperty(propertyName, out JsonElement property))
            return null;
        return property.ValueKind switch
        {
            JsonValueKind.String when Enum.TryParse(property.GetString(), ignoreCase: true, out T value) => value,
            JsonValueKind.Number when property.TryGetInt32(out int value) => (T)Enum.ToObject(typeof(T), value),
            _ => null,
        };
    }
    /// <summary>
    /// Numbers are read as Unix milliseconds, so 0 gives the epoch converted to local time, with an
    /// unspecified Kind. Values outside DateTimeOffset's range make FromUnixTimeMilliseconds throw.
    /// Strings are parsed with the current culture.
    /// </summary>
    private static DateTime? GetDateTime(JsonElement element, string propertyName)
    {
        if (!element.TryGetProperty(propertyName, out JsonElement property))
            return null;
        if (property.ValueKind == JsonValueKind.Number && property.TryGetInt64(out long unixMilliseconds))
            return DateTimeOffset.FromUnixTimeMilliseconds(unixMilliseconds).ToLocalTime().DateTime;
        if (property.ValueKind == JsonValueKind.String && DateTime.TryParse(property.GetString(), out DateTime value))
            return value;
        return null;
    }
    /// <summary>
    /// Hex is tried before Base64, since a hex digest of a length divisible by four is also valid
    /// Base64: "abcd" gives the 2 bytes of hex, not the 3 of Base64.
    /// </summary>
    private static byte[]? GetBytesFromBase64OrHex(JsonElement element, string propertyName)
    {
        // Blank or whitespace digests give null before any decoding is tried.
        string? value = GetString(element, propertyName);
        if (string.IsNullOrWhiteSpace(value))
            return null;
        try
        {
            return Convert.FromHexString(value);
        }
        catch (FormatException)
        {
            try
            {
                return Convert.FromBase64String(value);
            }
            catch (FormatException)
            {
                // A value that is neither valid hex nor valid Base64 yields null instead of
                // failing the whole parse.
                return null;
            }
        }
    }
}
/// <summary>
/// An empty array is the default, so Data is never null, even when the object is built without the
/// initializer.
/// </summary>
internal sealed class SRCreateResponse
{
    public IReadOnlyList<SRCreateCaseResult> Data { get; init; } = Array.Empty<SRCreateCaseResult>();
}
/// <summary>
/// One created case; every list property defaults to an empty array, so consumers never need null
/// checks on collections.
/// </summary>
internal sealed class SRCreateCaseResult
{
    public long Id { get; init; }
    public string? Uuid { get; init; }
    public string? Number { get; init; }
    public DateTime? Created { get; init; }
    public DateTime? Updated { get; init; }
    public DateTime? LastModified { get; init; }
    public Price_DTO? InitialEstimatedCost { get; init; }
    public Price_DTO? EstimatedCost { get; init; }
    public SRCreateDrawingPinResult? DrawingPin { get; init; }
    public IReadOnlyList<ImmsEntityUpdate_DTO> AllUpdates { get; init; } = Array.Empty<ImmsEntityUpdate_DTO>();
    public IReadOnlyList<EavValue_DTO> CustomFieldValues { get; init; } = Array.Empty<EavValue_DTO>();
    public IReadOnlyList<SRCreateDeviceIssueResult> Devices { get; init; } = Array.Empty<SRCreateDeviceIssueResult>();
    public IReadOnlyList<SRCreateSymptomResult> Symptoms { get; init; } = Array.Empty<SRCreateSymptomResult>();
    public IReadOnlyList<SRCreateAssigneeResult> Assigned { get; init; } = Array.Empty<SRCreateAssigneeResult>();
    public IReadOnlyList<SRCreateFormTaskResult> FormTasks { get; init; } = Array.Empty<SRCreateFormTaskResult>();
}
/// <summary>
/// Holds a device entry on a case, with its own symptom list separate from the case-level Symptoms.
/// </summary>
internal sealed class SRCreateDeviceIssueResult
{
    public long Id { get; init; }
    public string? Uuid { get; init; }
    public long? DeviceId { get; init; }
    public IReadOnlyList<SRCreateSymptomResult> Symptoms { get; init; } = Array.Empty<SRCreateSymptomResult>();
}
/// <summary>
/// SymptomId is the id of the referenced symptom object, distinct from this entry's own Id.
/// </summary>
internal sealed class SRCreateSymptomResult
{
    public long Id { get; init; }
    public string? Uuid { get; init; }
    public long? SymptomId { get; init; }
}
/// <summary>
/// UserId is null when the "user" object is absent or carries no usable id.
/// </summary>
internal sealed class SRCreateAssigneeResult
{
    public long Id { get; init; }
    public long? UserId { get; init; }
}
internal sealed class SRCreateDrawingPinResult
{
    public long Id { get; init; }
}
/// <summary>
/// TaskTemplateId and FormId each come from a nested object and are null independently of each
/// other.
/// </summary>
internal sealed class SRCreateFormTaskResult
{
    public long Id { get; init; }
    public string? Uuid { get; init; }
    public long? TaskTemplateId { get; init; }
    public long? FormId { get; init; }
}
