/*
 * Wraps System.Text.Json so that every call shares one options instance with three custom
 * converters. Type values are written as assembly-qualified names and read back only when the name
 * matches a type in a fixed list. DeviceContainer values are written as a flat object with eight
 * named properties and rebuilt through its constructor. PaperSize values are written as Id and
 * Title and rebuilt by PaperSizes.Resolve. A PaperSize token that is not an object falls back to
 * Letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.Utilities.PdfGenerator;
using MappingDrawingNavigator = LordaLin.Imms.Utilities.DrawingNavigator;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Composite JSON serializer isolating platform reflection constraints.
/// </summary>
internal static class SimpleCoreJsonSerializer
{
    public static string Serialize<T>(T value)
    {
        return JsonSerializer.Serialize(value, Options);
    }

    public static string Serialize(object value)
    {
        // The runtime type is used rather than the static one, so properties of a derived type are
        // written too; a null value falls back to typeof(object) and serializes as the JSON
        // literal null.
        return JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), Options);
    }

    public static object Deserialize(string json, Type type)
    {
        return JsonSerializer.Deserialize(json, type, Options);
    }

    public static T Deserialize<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, Options);
    }

    public static string SerializeOrderedDigestMap(IDictionary<long, byte[]> idToDigestMap)
    {
        // Sorting by key makes the text the same for equal maps whatever their insertion order.
        // Because an ordered sequence of pairs is passed rather than a dictionary, the output is a
        // JSON array of {"Key":…,"Value":…} objects, with each byte array written as a base64
        // string.
        return Serialize(idToDigestMap.OrderBy(kvp => kvp.Key));
    }

    /// <summary>
    /// Allowlist for TypeNameJsonConverter.Read: a type name that resolves to none of these types
    /// makes deserialization throw instead of loading an arbitrary type.
    /// </summary>
    private static readonly Type[] KnownDeviceContainerDisplayEventSenderTypes =
    [
        typeof(BaseContractDataLoader),
        typeof(LordaLin.Imms.Actions.DeleteLocalContractDataAction),
        typeof(LordaLin.Imms.ViewModels.DeviceListViewModel),
        typeof(LordaLin.Imms.ViewModels.DeviceTaskListViewModel),
        typeof(LordaLin.Imms.ViewModels.DrawingDeviceListViewModel),
        typeof(LordaLin.Imms.ViewModels.DrawingListViewModel),
        typeof(MappingDrawingNavigator),
        typeof(LordaLin.Imms.ViewModels.DrawingViewModel),
        typeof(LordaLin.Imms.ViewModels.MainViewModel),
        typeof(LordaLin.Imms.ViewModels.NavigationViewModel),
        typeof(LordaLin.Imms.ViewModels.ProjectListViewModel)
    ];

    /// <summary>
    /// Declared after the allowlist, so static initialization in textual order builds the allowlist
    /// first.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        Converters =
        {
            new TypeNameJsonConverter(),
            new DeviceContainerJsonConverter(),
            new PaperSizeJsonConverter()
        }
    };

    private sealed class TypeNameJsonConverter : JsonConverter<Type>
    {
        public override Type Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A JSON null or a blank string both read as a null Type; any other non-string token
            // is rejected.
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException($"Expected a type-name string, got {reader.TokenType}.");
            }

            var typeName = reader.GetString();
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return null;
            }

            // The first allowlisted type that matches in any accepted form wins; no match throws
            // JsonException naming the unresolved string.
            return KnownDeviceContainerDisplayEventSenderTypes
                .FirstOrDefault(type => MatchesTypeName(type, typeName))
                ?? throw new JsonException($"Could not resolve type '{typeName}'.");
        }

        public override void Write(Utf8JsonWriter writer, Type value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Writes the full assembly-qualified name, which is one of the forms MatchesTypeName
            // accepts on the way back.
            writer.WriteStringValue(value.AssemblyQualifiedName);
        }

        /// <summary>
        /// Four forms are accepted, compared case-sensitively: the exact assembly-qualified name,
        /// the bare full name, "FullName, AssemblyName", and the looser legacy form below.
        /// </summary>
        private static bool MatchesTypeName(Type type, string typeName)
        {
            return string.Equals(type.AssemblyQualifiedName, typeName, StringComparison.Ordinal)
                || string.Equals(type.FullName, typeName, StringComparison.Ordinal)
                || string.Equals(type.FullName + ", " + type.Assembly.GetName().Name, typeName, StringComparison.Ordinal)
                || MatchesLegacyAssemblyQualifiedName(type, typeName);
        }

        private static bool MatchesLegacyAssemblyQualifiedName(Type type, string typeName)
        {
            var separatorIndex = typeName.IndexOf(',');
            if (separatorIndex < 0)
            {
                return false;
            }

            var typeFullName = typeName[..separatorIndex].Trim();
            var assemblyTail = typeName[(separatorIndex + 1)..];
            var nextFieldIndex = assemblyTail.IndexOf(',');
            var assemblyName = (nextFieldIndex >= 0
                ? assemblyTail[..nextFieldIndex]
                : assemblyTail).Trim();

            return string.Equals(type.FullName, typeFullName, StringComparison.Ordinal)
                && string.Equals(type.Assembly.GetName().Name, assemblyName, StringComparison.Ordinal);
        }
    }

    private sealed class DeviceContainerJsonConverter : JsonConverter<DeviceContainer>
    {
        public override DeviceContainer Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return default;
            }

            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected a DeviceContainer object, got {reader.TokenType}.");
            }

            // Parsing the whole object into a document consumes it from the reader, as a converter
            // must, and lets the properties arrive in any order.
            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;

            // Property names must match the member names exactly, since TryGetProperty is
            // case-sensitive. A missing or null property yields null for numbers and strings and
            // false for booleans.
            return new DeviceContainer(
                GetNullableInt64(root, nameof(DeviceContainer.SystemId)),
                GetNullableInt64(root, nameof(DeviceContainer.SystemSyncId)),
                GetString(root, nameof(DeviceContainer.SystemName)),
                GetBoolean(root, nameof(DeviceContainer.HasDrawings)),
                GetNullableInt64(root, nameof(DeviceContainer.DrawingId)),
                GetNullableInt64(root, nameof(DeviceContainer.DrawingSyncId)),
                GetString(root, nameof(DeviceContainer.DrawingName)),
                GetBoolean(root, nameof(DeviceContainer.AllowDefaultSystem)));
        }

        public override void Write(Utf8JsonWriter writer, DeviceContainer value, JsonSerializerOptions options)
        {
            // Every property is always written; null numbers appear as an explicit null rather
            // than being omitted.
            writer.WriteStartObject();
            WriteNullableNumber(writer, nameof(DeviceContainer.SystemId), value.SystemId);
            WriteNullableNumber(writer, nameof(DeviceContainer.SystemSyncId), value.SystemSyncId);
            writer.WriteString(nameof(DeviceContainer.SystemName), value.SystemName);
            writer.WriteBoolean(nameof(DeviceContainer.HasDrawings), value.HasDrawings);
            WriteNullableNumber(writer, nameof(DeviceContainer.DrawingId), value.DrawingId);
            WriteNullableNumber(writer, nameof(DeviceContainer.DrawingSyncId), value.DrawingSyncId);
            writer.WriteString(nameof(DeviceContainer.DrawingName), value.DrawingName);
            writer.WriteBoolean(nameof(DeviceContainer.AllowDefaultSystem), value.AllowDefaultSystem);
            writer.WriteEndObject();
        }

        private static long? GetNullableInt64(JsonElement element, string propertyName)
        {
            // A present, non-null value that is not a number, or one outside the long range, makes
            // GetInt64 throw, so malformed ids fail the read instead of becoming null.
            return element.TryGetProperty(propertyName, out var property) && property.ValueKind != JsonValueKind.Null
                ? property.GetInt64()
                : null;
        }

        private static string GetString(JsonElement element, string propertyName)
        {
            return element.TryGetProperty(propertyName, out var property) && property.ValueKind != JsonValueKind.Null
                ? property.GetString()
                : null;
        }

        private static bool GetBoolean(JsonElement element, string propertyName)
        {
            // Short-circuits to false for a missing or null property; any other non-boolean kind
            // makes GetBoolean throw.
            return element.TryGetProperty(propertyName, out var property)
                && property.ValueKind != JsonValueKind.Null
                && property.GetBoolean();
        }

        private static void WriteNullableNumber(Utf8JsonWriter writer, string propertyName, long? value)
        {
            if (value.HasValue)
            {
                writer.WriteNumber(propertyName, value.Value);
                return;
            }

            writer.WriteNull(propertyName);
        }
    }

    private sealed class PaperSizeJsonConverter : JsonConverter<PaperSize>
    {
        public override PaperSize Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            // Reading is lenient: a number, string or array here is consumed and replaced by
            // Letter rather than failing the whole document.
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                SkipValue(ref reader);
                return PaperSizes.Letter;
            }

            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;
            // The id and title are passed as read; either may be null when absent or of the wrong
            // kind, and PaperSizes.Resolve decides the result.
            return PaperSizes.Resolve(
                GetNullableInt64(root, nameof(PaperSize.Id)),
                GetString(root, nameof(PaperSize.Title)));
        }

        public override void Write(Utf8JsonWriter writer, PaperSize value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(nameof(PaperSize.Id), value.Id);
            writer.WriteString(nameof(PaperSize.Title), value.Title);
            writer.WriteEndObject();
        }

        private static long? GetNullableInt64(JsonElement element, string propertyName)
        {
            // Unlike the DeviceContainer helper, this never throws. A string, a fraction or an
            // out-of-range number all read as null; for example, "Id":"3" gives null, not 3.
            return element.TryGetProperty(propertyName, out var property) && property.ValueKind != JsonValueKind.Null
                ? property.ValueKind == JsonValueKind.Number && property.TryGetInt64(out var value)
                    ? value
                    : null
                : null;
        }

        private static string GetString(JsonElement element, string propertyName)
        {
            // Only a genuine JSON string counts; a number or boolean in Title reads as null.
            return element.TryGetProperty(propertyName, out var property) && property.ValueKind == JsonValueKind.String
                ? property.GetString()
                : null;
        }

        private static void SkipValue(ref Utf8JsonReader reader)
        {
            // Parsing and disposing consumes the current value in full, whatever its shape, so the
            // reader is left at the value's end as Read requires.
            using var discard = JsonDocument.ParseValue(ref reader);
        }
    }
}
