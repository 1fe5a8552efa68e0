/*
 * Stores update snapshots as gzip-compressed JSON. One shared Newtonsoft serializer writes $type
 * names where needed and reads sets and immutable collections through the two converters below.
 * Serialize writes everything in one synchronous pass. Deserialize first streams the JSON straight
 * into the requested type. If that raises a JsonSerializationException, it rewinds, loads the
 * whole document as a token tree, rewrites immutable-collection wrapper objects and retries from
 * the tree. When the rewrite finds nothing to change, it rethrows the first error. Non-seekable
 * input is buffered in memory first so that the rewind is possible.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// Serializes and deserializes server update snapshots.
/// </summary>
public sealed class ServerUpdateSnapshotSerializer : IServerUpdateSnapshotSerializer
{
    /// <summary>
    /// DefaultValueHandling.Ignore leaves default-valued members out of the JSON.
    /// TypeNameHandling.Auto writes a $type property only where the runtime type differs from the
    /// declared one, and this can also wrap collections as {"$type", "$values"} objects, which the
    /// converters and the normalizer must accept on read.
    /// </summary>
    private readonly JsonSerializer jsonSerializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        DefaultValueHandling = DefaultValueHandling.Ignore,
        TypeNameHandling = TypeNameHandling.Auto,
        SerializationBinder = new SerializationBinder(),
        Converters =
        {
            new SetConverter<EntityUpdateRecord>(),
            new ImmutableHashSetConverter(),
        },
    });

    /// <inheritdoc />
    public Task Serialize(IServerUpdateSnapshot snapshot, Stream stream, CancellationToken ct = default)
    {
        if (snapshot == null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        if (stream == null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        // Cancellation is checked only once, before writing; the serialization itself cannot be
        // interrupted.
        ct.ThrowIfCancellationRequested();

        using GZipStream gzipStream = new GZipStream(stream, CompressionMode.Compress, leaveOpen: true);
        using StreamWriter writer = new StreamWriter(gzipStream);
        // The using declarations dispose the writer and then the gzip stream when the method
        // returns, which flushes the compressed trailer. leaveOpen keeps the caller's stream
        // usable afterwards.
        jsonSerializer.Serialize(writer, snapshot);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<IServerUpdateSnapshot> Deserialize(Type snapshotType, Stream stream, CancellationToken ct = default)
    {
        if (snapshotType == null)
        {
            throw new ArgumentNullException(nameof(snapshotType));
        }

        if (!typeof(IServerUpdateSnapshot).IsAssignableFrom(snapshotType))
        {
            throw new ArgumentException(nameof(snapshotType));
        }

        if (stream == null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        // For a seekable stream, the current position is remembered so the fallback path can
        // re-read from where this call started rather than from offset zero.
        if (stream.CanSeek)
        {
            return Deserialize(snapshotType, stream, stream.Position);
        }

        using MemoryStream bufferedStream = new MemoryStream();
        // Non-seekable input is copied in full into memory. The private overload completes
        // synchronously, so the buffer has been fully read before it is disposed here.
        stream.CopyTo(bufferedStream);
        bufferedStream.Position = 0;

        return Deserialize(snapshotType, bufferedStream, rewindPosition: 0);
    }

    private Task<IServerUpdateSnapshot> Deserialize(Type snapshotType, Stream stream, long rewindPosition)
    {
        try
        {
            // The fast path deserializes directly from the decompressed stream without building a
            // token tree.
            return Task.FromResult(DeserializeStreaming(snapshotType, stream));
        }
        catch (JsonSerializationException)
        {
            // The failed attempt consumed part of the stream, so it is rewound before the whole
            // payload is read again as a token tree.
            stream.Position = rewindPosition;
            JToken token = NormalizeImmutableCollections(ReadToken(stream), out bool changed);
            if (!changed)
            {
                // A bare rethrow keeps the original exception and stack when the token tree holds
                // no immutable-collection wrapper, since retrying would fail the same way.
                throw;
            }
            return Task.FromResult(DeserializeToken(snapshotType, token));
        }
    }

    private IServerUpdateSnapshot DeserializeStreaming(Type snapshotType, Stream stream)
    {
        using GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true);
        using StreamReader textReader = new StreamReader(gzipStream);
        using JsonTextReader jsonReader = new JsonTextReader(textReader);
        return (IServerUpdateSnapshot)jsonSerializer.Deserialize(jsonReader, snapshotType)!;
    }

    private static JToken ReadToken(Stream stream)
    {
        using GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true);
        using StreamReader textReader = new StreamReader(gzipStream);
        using JsonTextReader jsonReader = new JsonTextReader(textReader);
        return JToken.ReadFrom(jsonReader);
    }

    private IServerUpdateSnapshot DeserializeToken(Type snapshotType, JToken token)
    {
        using JsonReader jsonReader = token.CreateReader();
        return (IServerUpdateSnapshot)jsonSerializer.Deserialize(jsonReader, snapshotType)!;
    }

    /// <summary>
    /// Builds a rewritten copy of the tree and never mutates the input; changed reports whether any
    /// wrapper was rewritten anywhere beneath the token. Arrays and ordinary objects are rebuilt
    /// child by child, and any other token is deep-cloned unchanged.
    /// </summary>
    private static JToken NormalizeImmutableCollections(JToken token, out bool changed)
    {
        if (token is JArray array)
        {
            JArray normalized = new JArray();
            changed = false;

            foreach (JToken item in array)
            {
                normalized.Add(NormalizeImmutableCollections(item, out bool itemChanged));
                changed |= itemChanged;
            }

            return normalized;
        }

        if (token is not JObject obj)
        {
            changed = false;
            return token.DeepClone();
        }

        // A wrapper is recognised only when $type is a string naming an immutable collection and
        // $values is an array or object; any other object, including one with a $type of another
        // kind, is treated as ordinary.
        JToken? typeToken = obj["$type"];
        JToken? valuesToken = obj["$values"];
        if (typeToken?.Type == JTokenType.String
            && valuesToken is { Type: JTokenType.Array or JTokenType.Object }
            && IsImmutableCollectionType(typeToken.Value<string>()))
        {
            if (IsImmutableDictionaryType(typeToken.Value<string>()))
            {
                // Dictionary wrappers keep their shape, so only the contents are normalized. The
                // nested change flag is discarded because changed is already true.
                JToken values = NormalizeImmutableCollections(valuesToken, out _);
                changed = true;
                return new JObject
                {
                    ["$type"] = typeToken.DeepClone(),
                    ["$values"] = values,
                };
            }

            // Existing local databases may contain immutable collection wrappers.
            changed = true;
            // Other immutable collections are unwrapped to their normalized $values. For example,
            // {"$type": "...ImmutableList...", "$values": [1, 2]} becomes [1, 2], which the set
            // and immutable converters read as a plain array.
            return NormalizeImmutableCollections(valuesToken, out _);
        }

        JObject normalizedObject = new JObject();
        changed = false;

        // Property order and names are preserved. The object is marked changed if any property
        // value changed.
        foreach (JProperty property in obj.Properties())
        {
            JToken value = NormalizeImmutableCollections(property.Value, out bool valueChanged);
            changed |= valueChanged;
            normalizedObject[property.Name] = value;
        }

        return normalizedObject;
    }

    /// <summary>
    /// An ordinal substring test, so the generic arguments and the assembly suffix in a $type value
    /// do not affect the match. The seven names correspond to the generic definitions handled by
    /// ImmutableHashSetConverter.
    /// </summary>
    private static bool IsImmutableCollectionType(string? typeName)
    {
        return typeName != null
            && (typeName.Contains("System.Collections.Immutable.ImmutableHashSet", StringComparison.Ordinal)
                || typeName.Contains("System.Collections.Immutable.ImmutableList", StringComparison.Ordinal)
                || typeName.Contains("System.Collections.Immutable.ImmutableArray", StringComparison.Ordinal)
                || typeName.Contains("System.Collections.Immutable.ImmutableDictionary", StringComparison.Ordinal)
                || typeName.Contains("System.Collections.Immutable.IImmutableSet", StringComparison.Ordinal)
                || typeName.Contains("System.Collections.Immutable.IImmutableList", StringComparison.Ordinal)
                || typeName.Contains("System.Collections.Immutable.IImmutableDictionary", StringComparison.Ordinal));
    }

    /// <summary>
    /// Called only after IsImmutableCollectionType has matched, to pick out the two dictionary
    /// forms that keep their wrapper.
    /// </summary>
    private static bool IsImmutableDictionaryType(string? typeName)
    {
        return typeName != null
            && (typeName.Contains("System.Collections.Immutable.ImmutableDictionary", StringComparison.Ordinal)
                || typeName.Contains("System.Collections.Immutable.IImmutableDictionary", StringComparison.Ordinal));
    }

    private sealed class SerializationBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string? assemblyName, string typeName)
        {
            // Type names written with the .NET Framework core assembly name are redirected to the
            // .NET core library so that they still resolve.
            if (assemblyName == "mscorlib")
            {
                assemblyName = "System.Private.CoreLib";
            }

            return base.BindToType(assemblyName, typeName)!;
        }
    }
}

/// <summary>
/// Writes any ISet&lt;T&gt; as a plain JSON array. On read it accepts a plain array, a {"$values":
/// [...]} wrapper or null, and always returns a HashSet&lt;T&gt;. In the settings above it is
/// registered only for EntityUpdateRecord.
/// </summary>
sealed class SetConverter<T> : JsonConverter<ISet<T>>
{
    public override void WriteJson(JsonWriter writer, ISet<T>? value, JsonSerializer serializer)
    {
        writer.WriteStartArray();
        if (value is not null)
        {
            foreach (T item in value)
            {
                serializer.Serialize(writer, item);
            }
        }
        writer.WriteEndArray();
    }

    public override ISet<T>? ReadJson(JsonReader reader, Type objectType, ISet<T>? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            // A JSON null becomes an empty set rather than null, so consumers never see a missing
            // set.
            return new HashSet<T>();
        }

        if (reader.TokenType == JsonToken.StartArray)
        {
            return ReadFromArray(reader, serializer);
        }

        if (reader.TokenType == JsonToken.StartObject)
        {
            // JObject.Load consumes the whole wrapper object, leaving the reader on its closing
            // token as a converter must. A missing or null $values also yields an empty set.
            JToken? values = JObject.Load(reader)["$values"];
            if (values == null || values.Type == JTokenType.Null)
            {
                return new HashSet<T>();
            }

            if (values is not JArray array)
            {
                throw new JsonSerializationException("Expected $values to be an array.");
            }

            return ReadFromArray(array, serializer);
        }

        throw new JsonSerializationException($"Expected StartArray or StartObject, got {reader.TokenType}");
    }

    private static ISet<T> ReadFromArray(JsonReader reader, JsonSerializer serializer)
    {
        HashSet<T> result = new HashSet<T>();
        // The reader starts on StartArray. Each Read moves to the next element, which Deserialize
        // consumes, and the loop ends with the reader on EndArray. Null items are skipped, and
        // duplicates collapse into one HashSet entry.
        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
        {
            T? item = serializer.Deserialize<T>(reader);
            if (item != null)
            {
                result.Add(item);
            }
        }

        return result;
    }

    private static ISet<T> ReadFromArray(JArray array, JsonSerializer serializer)
    {
        HashSet<T> result = new HashSet<T>();
        foreach (JToken token in array)
        {
            T? item = token.ToObject<T>(serializer);
            if (item != null)
            {
                result.Add(item);
            }
        }

        return result;
    }
}

/// <summary>
/// Read-only converter for seven immutable generic collection definitions. Because CanWrite is
/// false, writing falls back to Newtonsoft's default handling. ReadJson closes one of the generic
/// static readers below over the target's type arguments and invokes it through reflection.
/// </summary>
sealed class ImmutableHashSetConverter : JsonConverter
{
    private static readonly ISet<Type> SupportedGenericTypeDefinitions = new HashSet<Type>
    {
        typeof(ImmutableHashSet<>),
        typeof(IImmutableSet<>),
        typeof(ImmutableList<>),
        typeof(IImmutableList<>),
        typeof(ImmutableArray<>),
        typeof(ImmutableDictionary<,>),
        typeof(IImmutableDictionary<,>),
    };

    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType)
    {
        return objectType is { IsGenericType: true }
            && SupportedGenericTypeDefinitions.Contains(objectType.GetGenericTypeDefinition());
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException("This converter is read-only.");
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        Type genericDefinition = objectType.GetGenericTypeDefinition();
        Type[] genericArguments = objectType.GetGenericArguments();

        if (TryGetSingleArgumentReader(genericDefinition, out var readerMethod))
        {
            // DoNotWrapExceptions lets a JsonSerializationException from the reader surface as
            // itself rather than inside a TargetInvocationException, so the fallback in
            // Deserialize can still catch it.
            return readerMethod.MakeGenericMethod(genericArguments[0]).Invoke(null, System.Reflection.BindingFlags.DoNotWrapExceptions, null, [reader, serializer], null);
        }

        if (TryGetDictionaryReader(genericDefinition, out var dictionaryReaderMethod))
        {
            return dictionaryReaderMethod.MakeGenericMethod(genericArguments).Invoke(null, System.Reflection.BindingFlags.DoNotWrapExceptions, null, [reader, serializer], null);
        }

        throw new JsonSerializationException($"Unsupported immutable collection type: {objectType}");
    }

    private static bool TryGetSingleArgumentReader(Type genericDefinition, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out System.Reflection.MethodInfo? reader)
    {
        // Interface and concrete definitions share a reader. For example, IImmutableSet<string> is
        // read as an ImmutableHashSet<string>, which is assignable to it.
        reader = genericDefinition == typeof(ImmutableHashSet<>) || genericDefinition == typeof(IImmutableSet<>)
            ? typeof(ImmutableHashSetConverter).GetMethod(nameof(ReadImmutableHashSet), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
            : genericDefinition == typeof(ImmutableList<>) || genericDefinition == typeof(IImmutableList<>)
                ? typeof(ImmutableHashSetConverter).GetMethod(nameof(ReadImmutableList), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                : genericDefinition == typeof(ImmutableArray<>)
                    ? typeof(ImmutableHashSetConverter).GetMethod(nameof(ReadImmutableArray), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                    : null;
        return reader != null;
    }

    private static bool TryGetDictionaryReader(Type genericDefinition, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out System.Reflection.MethodInfo? reader)
    {
        reader = genericDefinition == typeof(ImmutableDictionary<,>) || genericDefinition == typeof(IImmutableDictionary<,>)
            ? typeof(ImmutableHashSetConverter).GetMethod(nameof(ReadImmutableDictionary), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
            : null;
        return reader != null;
    }

    private static ImmutableHashSet<T> ReadImmutableHashSet<T>(JsonReader reader, JsonSerializer serializer)
    {
        var token = ReadCollectionToken(reader);
        if (token == null)
        {
            return ImmutableHashSet<T>.Empty;
        }

        // Unlike the list and array readers, the set reader drops null items, like SetConverter
        // does. A $values that is an object rather than an array is rejected.
        return token is JArray array
            ? ImmutableHashSet.ToImmutableHashSet(ReadNonNullItems<T>(array, serializer))
            : throw new JsonSerializationException("Expected $values to be an array.");
    }

    private static ImmutableList<T> ReadImmutableList<T>(JsonReader reader, JsonSerializer serializer)
    {
        var token = ReadCollectionToken(reader);
        if (token == null)
        {
            return ImmutableList<T>.Empty;
        }

        // Null items are kept so element positions and count match the JSON.
        return token is JArray array
            ? ImmutableList.ToImmutableList(ReadItemsPreservingNulls<T>(array, serializer))
            : throw new JsonSerializationException("Expected $values to be an array.");
    }

    private static ImmutableArray<T> ReadImmutableArray<T>(JsonReader reader, JsonSerializer serializer)
    {
        var token = ReadCollectionToken(reader);
        if (token == null)
        {
            return ImmutableArray<T>.Empty;
        }

        // AsImmutableArray wraps the freshly built array without copying it. This relies on no
        // other code holding a reference to that array.
        return token is JArray array
            ? ImmutableCollectionsMarshal.AsImmutableArray(ReadItemsPreservingNulls<T>(array, serializer).ToArray())
            : throw new JsonSerializationException("Expected $values to be an array.");
    }

    private static IImmutableDictionary<TKey, TValue> ReadImmutableDictionary<TKey, TValue>(JsonReader reader, JsonSerializer serializer)
    {
        return ReadDictionaryToken<TKey, TValue>(reader, serializer);
    }

    private static IEnumerable<T> ReadNonNullItems<T>(JArray array, JsonSerializer serializer)
    {
        foreach (JToken token in array)
        {
            T? item = token.ToObject<T>(serializer);
            if (item != null)
            {
                yield return item;
            }
        }
    }

    private static IEnumerable<T?> ReadItemsPreservingNulls<T>(JArray array, JsonSerializer serializer)
    {
        foreach (JToken token in array)
        {
            yield return token.ToObject<T>(serializer);
        }
    }

    /// <summary>
    /// Returns null, which callers map to an empty collection, for a JSON null or for a wrapper
    /// whose $values is missing or null. It returns a plain array as is, and otherwise returns the
    /// wrapper's $values. That may be an object, which the set, list and array readers reject.
    /// </summary>
    private static JToken? ReadCollectionToken(JsonReader reader)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        if (reader.TokenType == JsonToken.StartArray)
        {
            return JArray.Load(reader);
        }

        if (reader.TokenType != JsonToken.StartObject)
        {
            throw new JsonSerializationException($"Expected StartArray or StartObject, got {reader.TokenType}");
        }

        JToken? values = JObject.Load(reader)["$values"];
        if (values == null || values.Type == JTokenType.Null)
        {
            return null;
        }

        return values;
    }

    /// <summary>
    /// Accepts four shapes: null becomes an empty dictionary; an object without $values is read as
    /// a plain key/value object; $values null becomes empty; and $values as an object or as an
    /// array of key/value pair objects is read as entries.
    /// </summary>
    private static IImmutableDictionary<TKey, TValue> ReadDictionaryToken<TKey, TValue>(JsonReader reader, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return ImmutableDictionary<TKey, TValue>.Empty;
        }

        if (reader.TokenType != JsonToken.StartObject)
        {
            throw new JsonSerializationException($"Expected StartObject, got {reader.TokenType}");
        }

        JObject obj = JObject.Load(reader);
        JToken? values = obj["$values"];
        if (values == null)
        {
            return ReadDictionaryObject<TKey, TValue>(obj, serializer);
        }

        if (values.Type == JTokenType.Null)
        {
            return ImmutableDictionary<TKey, TValue>.Empty;
        }

        if (values is JObject dictionaryObj)
        {
            return ReadDictionaryObject<TKey, TValue>(dictionaryObj, serializer);
        }

        if (values is not JArray array)
        {
            throw new JsonSerializationException("Expected $values to be an array or object.");
        }

        // Each array element is converted to a KeyValuePair, and entries whose key is null are
        // dropped before the immutable dictionary is built.
        var entries = array
            .Select(token => token.ToObject<KeyValuePair<TKey, TValue>>(serializer))
            .Where(pair => pair.Key != null)!;

        return ImmutableDictionary.ToImmutableDictionary(entries!, pair => pair.Key!, pair => pair.Value);
    }

    private static IImmutableDictionary<TKey, TValue> ReadDictionaryObject<TKey, TValue>(JObject obj, JsonSerializer serializer)
    {
        // The JSON object is read through an ordinary Dictionary, whose conversion of property
        // names into TKey values does the key parsing. A null result becomes an empty dictionary.
        return ImmutableDictionary.ToImmutableDictionary(
            obj.ToObject<Dictionary<TKey, TValue>>(serializer) ?? new Dictionary<TKey, TValue>());
    }
}
