using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

/// <summary>
/// System.Text.Json serializer of the wire format: camelCase names, enums as their EnumMember
/// strings, dates as Unix epoch milliseconds, and each DTO written with its classCode and read
/// back as the concrete type that ClassCodeFactory registers for that code.
/// </summary>
public sealed class JsonDtoSerializer : ImmsDtoSerializer
{
    private readonly JsonSerializerOptions options;

    /// <summary>
    /// Null options take <see cref="CreateDefaultSettings"/>.
    /// </summary>
    public JsonDtoSerializer(JsonSerializerOptions? options)
    {
        this.options = options ?? CreateDefaultSettings();
    }

    public JsonSerializerOptions Options => options;

    /// <summary>
    /// A new, still writable set of options each call, so a caller may change it (e.g. WriteIndented).
    /// </summary>
    public static JsonSerializerOptions CreateDefaultSettings()
    {
        var settings = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
        };
        settings.Converters.Add(new EnumMemberConverter());
        settings.Converters.Add(new EpochDateTimeConverter());
        settings.Converters.Add(new ClassCodeConverterFactory());
        return settings;
    }

    public static long ToEpochMilliseconds(DateTime value) =>
        new DateTimeOffset(value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime()).ToUnixTimeMilliseconds();

    public override Task Serialize(object value, Stream stream, CancellationToken ct = default) =>
        JsonSerializer.SerializeAsync(stream, value, value?.GetType() ?? typeof(object), options, ct);

    public override async Task<object?> Deserialize(Type type, Stream stream, CancellationToken ct = default)
    {
        // An empty body reads as null rather than as a JSON error.
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer, ct).ConfigureAwait(false);
        if (buffer.Length == 0)
            return null;
        return JsonSerializer.Deserialize(buffer.GetBuffer().AsSpan(0, (int)buffer.Length), type, options);
    }

    public byte[] SerializeToUtf8Bytes(object value) =>
        JsonSerializer.SerializeToUtf8Bytes(value, value?.GetType() ?? typeof(object), options);

    /// <summary>
    /// Reads a mobile list reply ({apiVersion, data, ids, ...}) and hands each item of "data" to
    /// onItem in order; the numbers of "ids" go to idsOut, and metadata records whether the reply
    /// had an "ids" property at all.
    /// </summary>
    public async Task DeserializeDataAndIdsFromStreamAsync<T>(Stream stream, Func<T, Task> onItem,
                                                              ICollection<long>? idsOut = null,
                                                              MobileListStreamMetadata? metadata = null,
                                                              CancellationToken cancellationToken = default)
    {
        using JsonDocument document = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false);
        JsonElement root = document.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
            throw new JsonException($"Expected a JSON object, got {root.ValueKind}");

        foreach (JsonProperty property in root.EnumerateObject())
        {
            if (property.NameEquals("data") && property.Value.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement element in property.Value.EnumerateArray())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    T? item = element.Deserialize<T>(options);
                    if (item is not null)
                        await onItem(item).ConfigureAwait(false);
                }
            }
            else if (property.NameEquals("ids"))
            {
                if (metadata is not null)
                    metadata.IdsPropertySeen = true;
                if (idsOut is not null && property.Value.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement id in property.Value.EnumerateArray())
                        idsOut.Add(id.GetInt64());
                }
            }
        }
    }

    /// <summary>
    /// Reads a StaticData reply and hands each entity of "entities" to onItem with the name of the
    /// list it came in; each is read as the concrete DTO of its class code.
    /// </summary>
    public async Task DeserializeStaticDataEntitiesFromStreamAsync(Stream stream, Func<string, IModelId, Task> onItem,
                                                                   CancellationToken cancellationToken = default)
    {
        using JsonDocument document = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false);
        if (!document.RootElement.TryGetProperty("entities", out JsonElement entities)
            || entities.ValueKind != JsonValueKind.Object)
            return;

        foreach (JsonProperty list in entities.EnumerateObject())
        {
            if (list.Value.ValueKind != JsonValueKind.Array)
                continue;
            foreach (JsonElement element in list.Value.EnumerateArray())
            {
                cancellationToken.ThrowIfCancellationRequested();
                IModelId? item = element.Deserialize<IModelId>(options);
                if (item is not null)
                    await onItem(list.Name, item).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Filled in while a mobile list reply is read.
    /// </summary>
    public sealed class MobileListStreamMetadata
    {
        public bool IdsPropertySeen { get; set; }
    }
}
