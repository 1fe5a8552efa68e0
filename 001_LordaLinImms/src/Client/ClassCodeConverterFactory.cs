/*
 * One factory instance serves every IClassCode type. CreateConverter builds a Converter<T> for
 * each declared type, and each converter hands back to the factory's Read and Write, so all of
 * them share one property cache and one metadata options object. Reading buffers the value as a
 * JsonDocument, picks the concrete type, creates it and sets the properties that match. Writing
 * walks the properties of the value's runtime type.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace LordaLin.Imms.Client;

/// <summary>
/// Reads and writes every IClassCode type by its class code: a reader takes the type that
/// ClassCodeFactory registers for the object's "classCode" (when it fits the declared type),
/// and a writer writes the runtime type with its classCode first. Property names and accessors
/// come from a converter-free copy of the options, values go through the full options, so
/// nested DTOs, enums and dates follow the same rules.
/// </summary>
internal sealed class ClassCodeConverterFactory : JsonConverterFactory
{
    private const string ClassCodeName = "classCode";

    /// <summary>
    /// These options have no converters, so GetTypeInfo returns object contracts with their
    /// property lists. JsonPropertyName attributes take precedence over the CamelCase policy.
    /// </summary>
    private readonly JsonSerializerOptions metadataOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver(),
    };

    /// <summary>
    /// Holds one map per type, built on first use. A ConcurrentDictionary lets converters run on
    /// several threads at once.
    /// </summary>
    private readonly ConcurrentDictionary<Type, Dictionary<string, JsonPropertyInfo>> properties = new();

    /// <summary>
    /// Value types are excluded, which matches the class constraint on Converter&lt;T&gt;.
    /// </summary>
    public override bool CanConvert(Type typeToConvert) =>
        !typeToConvert.IsValueType && typeof(IClassCode).IsAssignableFrom(typeToConvert);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(typeof(Converter<>).MakeGenericType(typeToConvert), this)!;

    private Dictionary<string, JsonPropertyInfo> GetProperties(Type type) =>
        properties.GetOrAdd(type, t =>
        {
            // Lookups ignore case, so "ClassCode" in the JSON matches too. TryAdd keeps the first
            // property when two names differ only by case.
            var map = new Dictionary<string, JsonPropertyInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (JsonPropertyInfo property in metadataOptions.GetTypeInfo(t).Properties)
                map.TryAdd(property.Name, property);
            return map;
        });

    private object Read(JsonElement element, Type declaredType, JsonSerializerOptions options)
    {
        // Only JSON objects are read here; with default handling, a JSON null does not reach a
        // reference-type converter.
        if (element.ValueKind != JsonValueKind.Object)
            throw new JsonException($"Expected an object for {declaredType.Name}, got {element.ValueKind}");

        // The declared type is the fallback when classCode is missing, empty, not a string,
        // unregistered, or registered to a type the declared type cannot hold. For example, a
        // registered subtype of the declared type is used instead of it.
        Type type = declaredType;
        if (element.TryGetProperty(ClassCodeName, out JsonElement code)
            && code.ValueKind == JsonValueKind.String
            && !string.IsNullOrEmpty(code.GetString())
            && ClassCodeFactory.TryGetType(code.GetString()!, out Type registered)
            && declaredType.IsAssignableFrom(registered))
        {
            type = registered;
        }
        // If the fallback type is abstract or an interface and no usable code was found, reading
        // stops with a JsonException.
        if (type.IsAbstract || type.IsInterface)
            throw new JsonException($"No concrete type for {declaredType.Name} (classCode '{(code.ValueKind == JsonValueKind.String ? code.GetString() : null)}')");

        // Requires a parameterless constructor. Properties absent from the JSON keep their
        // constructor defaults, including the class code initializer.
        object result = Activator.CreateInstance(type)!;
        Dictionary<string, JsonPropertyInfo> map = GetProperties(type);
        foreach (JsonProperty property in element.EnumerateObject())
        {
            // Unknown JSON properties and properties without a setter are skipped. Each value is
            // read with the full options, so nested IClassCode values pass through this factory
            // again.
            if (map.TryGetValue(property.Name, out JsonPropertyInfo? info) && info.Set is not null)
                info.Set(result, property.Value.Deserialize(info.PropertyType, options));
        }
        return result;
    }

    private void Write(Utf8JsonWriter writer, IClassCode value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        // The class code is written first; a null code writes no classCode at all.
        if (value.ClassCode is not null)
            writer.WriteString(ClassCodeName, value.ClassCode);

        foreach (JsonPropertyInfo property in GetProperties(value.GetType()).Values)
        {
            // classCode was written above, so it is skipped here to avoid writing it twice.
            // Properties without a getter are skipped too.
            if (property.Get is null || string.Equals(property.Name, ClassCodeName, StringComparison.OrdinalIgnoreCase))
                continue;
            object? propertyValue = property.Get(value);
            // Null properties are omitted rather than written as null.
            if (propertyValue is null)
                continue;
            writer.WritePropertyName(property.Name);
            // A property typed object is serialized as its runtime type so its content is written
            // in full. Other properties use their declared type, and an IClassCode value still
            // writes its runtime properties through Write.
            Type type = property.PropertyType == typeof(object) ? propertyValue.GetType() : property.PropertyType;
            JsonSerializer.Serialize(writer, propertyValue, type, options);
        }
        writer.WriteEndObject();
    }

    private sealed class Converter<T> : JsonConverter<T> where T : class, IClassCode
    {
        private readonly ClassCodeConverterFactory factory;

        public Converter(ClassCodeConverterFactory factory)
        {
            this.factory = factory;
        }

        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            return (T)factory.Read(document.RootElement, typeToConvert, options);
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
            factory.Write(writer, value, options);
    }
}
