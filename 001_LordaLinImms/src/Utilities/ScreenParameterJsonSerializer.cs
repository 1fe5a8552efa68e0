/*
 * Saves screen parameter objects as JSON text and reads them back. On write, each parameter is
 * wrapped in an object whose "screenType" holds its type's full name and whose "payload" holds the
 * parameter serialized by its runtime type. On read, that shape is tried first, then an object
 * carrying a "$type" name; both resolve only against one fixed table of parameter types. All paths
 * share one options instance, whose converters give Type values, device containers, sidebar tuples
 * and viewport tuples a stable JSON form. DeserializeList also reports, through an out flag,
 * whether any element needed the "$type" path.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Serializes screen parameters into a discriminator/payload envelope built from a fixed
/// list of supported types, and still reads the legacy "$type" format.
/// </summary>
internal static class ScreenParameterJsonSerializer
{
    /// <summary>
    /// These two names also appear in the envelope record's attributes, so renaming one changes
    /// both the JSON that is written and the JSON that is accepted.
    /// </summary>
    private const string ScreenTypePropertyName = "screenType";
    private const string PayloadPropertyName = "payload";
    private const string LegacyTypePropertyName = "$type";

    /// <summary>
    /// Lookups against this list use exact type equality, so a subclass of a listed type is neither
    /// written nor resolved.
    /// </summary>
    private static readonly Type[] SupportedTypes =
    [
        typeof(AssetListViewModel.Parameter),
        typeof(BaseCaseListParameter),
        typeof(BaseTaskListViewModel.Parameter),
        typeof(CalendarViewModel.Parameter),
        typeof(CaseListViewModel.Parameter),
        typeof(DatabaseRecoveryViewModel.Parameter),
        typeof(DeviceDetailsContainerViewModel.ScreenParameter),
        typeof(DeviceListViewModel.Parameter),
        typeof(DeviceTaskListViewModel.Parameter),
        typeof(DrawingCaseListViewModel.Parameter),
        typeof(DrawingDeviceListViewModel.Parameter),
        typeof(DrawingListViewModel.Parameter),
        typeof(DrawingViewModel.Parameter),
        typeof(HomeScreenViewModel.Parameter),
        typeof(IssuesListViewModel.Parameter),
        typeof(LotoCaseListViewModel.Parameter),
        typeof(PlansAndPermitsListViewModel.Parameter),
        typeof(PreventiveMaintenanceListViewModel.Parameter),
        typeof(SearchResultsViewModel.Parameter),
        typeof(WorkPackageListViewModel.Parameter),
        typeof(WorkTicketListViewModel.Parameter)
    ];

    /// <summary>
    /// This wider list is read only by TypeNameJsonConverter when it turns a stored type name back
    /// into a Type; a name that matches none of these entries reads as null.
    /// </summary>
    private static readonly Type[] SupportedValueTypes =
    [
        .. SupportedTypes,
        typeof(AssetSearchListModel),
        typeof(CaseSearchListModel),
        typeof(DeviceSearchListModel),
        typeof(DeviceTaskSearchListModel),
        typeof(DrawingSearchListModel),
        typeof(DrawingSetSearchListModel),
        typeof(LocationSearchListModel),
        typeof(PmTaskSearchListModel),
        typeof(TaskSearchListModel),
        typeof(WorkTicketSearchListModel)
    ];

    /// <summary>
    /// ToDictionary throws if two entries share a full name, and that exception would surface when
    /// the class is first used, making every member unusable.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Type> TypeByDiscriminator =
        SupportedTypes.ToDictionary(type => type.FullName!);

    private static readonly IReadOnlyDictionary<string, Type> ValueTypeByDiscriminator =
        SupportedValueTypes.ToDictionary(type => type.FullName!);

    /// <summary>
    /// This is the inverse map, used on write to find the "screenType" string for a parameter's
    /// runtime type.
    /// </summary>
    private static readonly IReadOnlyDictionary<Type, string> DiscriminatorByType =
        TypeByDiscriminator.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

    // Converters for the nested values used by some parameters: type names,
    // device containers, sidebar items and drawing viewports.
    private static readonly JsonSerializerOptions Options = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters =
        {
            new TypeNameJsonConverter(),
            new DeviceContainerJsonConverter(),
            new SidebarItemJsonConverter(),
            new ViewportJsonConverter()
        }
    };

    /// <summary>
    /// Throws ArgumentNullException for null and InvalidOperationException for a runtime type
    /// missing from SupportedTypes; both are thrown by CreateEnvelope.
    /// </summary>
    public static string Serialize(BaseScreenParameter value)
    {
        return JsonSerializer.Serialize(CreateEnvelope(value), Options);
    }

    /// <summary>
    /// The cast only selects the non-generic overload; the discriminator still comes from the
    /// runtime type, not from T.
    /// </summary>
    public static string Serialize<T>(T value) where T : BaseScreenParameter
    {
        return Serialize((BaseScreenParameter)value);
    }

    /// <summary>
    /// This copies through JSON using the runtime type and no envelope, so any type these options
    /// can handle works, not only the listed ones. Only what the serializer writes is carried into
    /// the new object.
    /// </summary>
    public static T? Clone<T>(T? value)
    {
        if (value is null)
        {
            return default;
        }

        var type = value.GetType();
        var json = JsonSerializer.Serialize(value, type, Options);
        return (T?)JsonSerializer.Deserialize(json, type, Options);
    }

    /// <summary>
    /// Passing typeof(T) means a stored parameter of any other type, including a subclass, resolves
    /// to nothing; the cast of that null then returns null despite the non-nullable signature.
    /// </summary>
    public static T Deserialize<T>(string json) where T : BaseScreenParameter
    {
        return (T)Deserialize(json, typeof(T))!;
    }

    /// <summary>
    /// JsonDocument.Parse throws JsonException on malformed text. The envelope format is tried
    /// first, so an object carrying both shapes is read as an envelope whenever its discriminator
    /// resolves.
    /// </summary>
    public static BaseScreenParameter? Deserialize(string json, Type? expectedType = null)
    {
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;

        if (TryDeserializeCurrent(root, expectedType, out var parameter))
        {
            return parameter;
        }

        if (TryDeserializeLegacy(root, expectedType, out parameter))
        {
            return parameter;
        }

        return null;
    }

    /// <summary>
    /// Envelopes are built eagerly by ToList, so one unsupported element throws before any text is
    /// produced.
    /// </summary>
    public static string SerializeList(IEnumerable<BaseScreenParameter> parameters)
    {
        return JsonSerializer.Serialize(parameters.Select(CreateEnvelope).ToList(), Options);
    }

    /// <summary>
    /// Null, whitespace or a non-array root yields an empty list, while malformed text still
    /// throws. Elements matching neither format are dropped without notice.
    /// </summary>
    public static IReadOnlyList<BaseScreenParameter> DeserializeList(string? json, out bool readLegacyFormat)
    {
        readLegacyFormat = false;

        if (string.IsNullOrWhiteSpace(json))
        {
            return [];
        }

        using var document = JsonDocument.Parse(json);
        if (document.RootElement.ValueKind != JsonValueKind.Array)
        {
            return [];
        }

        var parameters = new List<BaseScreenParameter>();

        // Example: [{"screenType":…,"payload":{…}}, {"$type":…}, 42] yields two parameters with
        // readLegacyFormat set to true, and the 42 is skipped.
        foreach (var element in document.RootElement.EnumerateArray())
        {
            if (TryDeserializeCurrent(element, null, out var parameter))
            {
                parameters.Add(parameter!);
            }
            else if (TryDeserializeLegacy(element, null, out parameter))
            {
                readLegacyFormat = true;
                parameters.Add(parameter!);
            }
        }

        return parameters;
    }

    /// <summary>
    /// The payload is serialized with the runtime type rather than the base type, so properties
    /// declared only on the concrete parameter class are written too.
    /// </summary>
    private static ScreenParameterEnvelope CreateEnvelope(BaseScreenParameter parameter)
    {
        ArgumentNullException.ThrowIfNull(parameter);

        var type = parameter.GetType();
        if (!DiscriminatorByType.TryGetValue(type, out var discriminator))
        {
            throw new InvalidOperationException(
                $"Screen parameter type '{type.FullName}' is not supported for JSON persistence.");
        }

        return new ScreenParameterEnvelope(
            discriminator,
            JsonSerializer.SerializeToElement(parameter, type, Options));
    }

    /// <summary>
    /// The payload may be any JSON kind. A JSON null payload deserializes to null and returns
    /// false, which lets the caller fall back to the legacy path. A payload whose shape does not
    /// fit the type throws from Deserialize, and that exception is not caught here.
    /// </summary>
    private static bool TryDeserializeCurrent(
        JsonElement element,
        Type? expectedType,
        out BaseScreenParameter? parameter)
    {
        parameter = null;

        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(ScreenTypePropertyName, out var discriminatorElement) ||
            discriminatorElement.ValueKind != JsonValueKind.String ||
            !element.TryGetProperty(PayloadPropertyName, out var payload))
        {
            return false;
        }

        if (!TryResolveCurrentType(discriminatorElement.GetString(), expectedType, out var type))
        {
            return false;
        }

        // type is non-null here because TryResolveCurrentType returned true.
        parameter = (BaseScreenParameter?)JsonSerializer.Deserialize(payload, type!, Options);
        return parameter is not null;
    }

    /// <summary>
    /// In this format the type name sits beside the data, so the whole element, "$type" included,
    /// is deserialized as the parameter.
    /// </summary>
    private static bool TryDeserializeLegacy(
        JsonElement element,
        Type? expectedType,
        out BaseScreenParameter? parameter)
    {
        parameter = null;

        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(LegacyTypePropertyName, out var typeNameElement) ||
            typeNameElement.ValueKind != JsonValueKind.String ||
            !TryResolveLegacyType(typeNameElement.GetString(), expectedType, out var type))
        {
            return false;
        }

        parameter = (BaseScreenParameter?)JsonSerializer.Deserialize(element, type!, Options);
        return parameter is not null;
    }

    /// <summary>
    /// The dictionary uses the default ordinal, case-sensitive comparer. An expected type must be
    /// the exact same type; an assignable base type is not accepted.
    /// </summary>
    private static bool TryResolveCurrentType(
        string? discriminator,
        Type? expectedType,
        out Type? type)
    {
        type = null;

        if (string.IsNullOrWhiteSpace(discriminator) ||
            !TypeByDiscriminator.TryGetValue(discriminator, out var resolvedType))
        {
            return false;
        }

        if (expectedType is not null && resolvedType != expectedType)
        {
            return false;
        }

        type = resolvedType;
        return true;
    }

    /// <summary>
    /// This is a linear scan of the parameter types, and the first candidate whose name matches in
    /// any accepted form wins.
    /// </summary>
    private static bool TryResolveLegacyType(
        string? typeName,
        Type? expectedType,
        out Type? type)
    {
        type = null;

        if (string.IsNullOrWhiteSpace(typeName))
        {
            return false;
        }

        var resolvedType = TypeByDiscriminator.Values
            .FirstOrDefault(candidate => MatchesTypeName(candidate, typeName));

        if (resolvedType is null || (expectedType is not null && resolvedType != expectedType))
        {
            return false;
        }

        type = resolvedType;
        return true;
    }

    /// <summary>
    /// Four forms are accepted, in this order: the full assembly-qualified name of the loaded type,
    /// the bare full name, "FullName, AssemblyName", and any name whose first two comma-separated
    /// segments equal the full name and the assembly name, whatever identity details follow them.
    /// </summary>
    private static bool MatchesTypeName(Type type, string typeName)
    {
        return string.Equals(type.AssemblyQualifiedName, typeName, StringComparison.Ordinal) ||
               string.Equals(type.FullName, typeName, StringComparison.Ordinal) ||
               string.Equals($"{type.FullName}, {type.Assembly.GetName().Name}", typeName, StringComparison.Ordinal) ||
               MatchesLegacyAssemblyQualifiedName(type, typeName);
    }

    private static bool MatchesLegacyAssemblyQualifiedName(Type type, string typeName)
    {
        // With no comma there is no assembly part to compare, and the bare full name was already
        // checked by the caller.
        var separatorIndex = typeName.IndexOf(',');
        if (separatorIndex < 0)
        {
            return false;
        }

        // Trace: "A.B+Parameter, Asm, Culture=neutral" gives the full name "A.B+Parameter" and the
        // remainder " Asm, Culture=neutral". The remainder's first segment is trimmed to "Asm",
        // and the trailing details are ignored.
        var legacyFullName = typeName[..separatorIndex].Trim();
        var remainder = typeName[(separatorIndex + 1)..];
        var nextSeparatorIndex = remainder.IndexOf(',');
        var assemblyName = (nextSeparatorIndex >= 0 ? remainder[..nextSeparatorIndex] : remainder).Trim();

        return string.Equals(type.FullName, legacyFullName, StringComparison.Ordinal) &&
               string.Equals(type.Assembly.GetName().Name, assemblyName, StringComparison.Ordinal);
    }

    /// <summary>
    /// Payload is a JsonElement, so the already-serialized parameter is embedded as-is when the
    /// envelope is written.
    /// </summary>
    private sealed record ScreenParameterEnvelope(
        [property: JsonPropertyName(ScreenTypePropertyName)] string ScreenType,
        [property: JsonPropertyName(PayloadPropertyName)] JsonElement Payload);

    /// <summary>
    /// Type values are written as assembly-qualified names. On read they are resolved only by
    /// matching against SupportedValueTypes, and an unmatched name becomes null rather than an
    /// error. Any token other than null or a string throws.
    /// </summary>
    private sealed class TypeNameJsonConverter : JsonConverter<Type?>
    {
        public override Type? Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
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

            return ValueTypeByDiscriminator.Values.FirstOrDefault(type => MatchesTypeName(type, typeName));
        }

        public override void Write(Utf8JsonWriter writer, Type? value, JsonSerializerOptions options)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStringValue(value.AssemblyQualifiedName);
        }
    }

    /// <summary>
    /// A sidebar tuple is written as {"sidebarType":…,"sidebarId":…} with explicit nulls. Reading
    /// also accepts the tuple field names Item1/Item2, and falls back to a case-insensitive name
    /// match.
    /// </summary>
    private sealed class SidebarItemJsonConverter : JsonConverter<(Type? SidebarType, long? SidebarId)>
    {
        public override (Type? SidebarType, long? SidebarId) Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return default;
            }

            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected a sidebar item object, got {reader.TokenType}.");
            }

            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;
            // The ?? fallback also applies when "sidebarType" is present but null. Example:
            // {"Item1":"…","Item2":7} has no sidebarType or sidebarId, so the type comes from
            // Item1 and the id is 7.
            var type = GetType(root, "sidebarType", options)
                       ?? GetType(root, "Item1", options);
            var id = GetNullableInt64(root, "sidebarId")
                     ?? GetNullableInt64(root, "Item2");

            return (type, id);
        }

        public override void Write(
            Utf8JsonWriter writer,
            (Type? SidebarType, long? SidebarId) value,
            JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("sidebarType");
            // Serializing with the same options routes the Type through TypeNameJsonConverter, so
            // it is stored as an assembly-qualified name.
            JsonSerializer.Serialize(writer, value.SidebarType, options);
            writer.WritePropertyName("sidebarId");
            if (value.SidebarId.HasValue)
            {
                writer.WriteNumberValue(value.SidebarId.Value);
            }
            else
            {
                writer.WriteNullValue();
            }

            writer.WriteEndObject();
        }

        private static Type? GetType(JsonElement root, string propertyName, JsonSerializerOptions options)
        {
            if (!TryGetProperty(root, propertyName, out var element) ||
                element.ValueKind is JsonValueKind.Null)
            {
                return null;
            }

            // This goes back through TypeNameJsonConverter, so a name outside SupportedValueTypes
            // gives null here.
            return JsonSerializer.Deserialize<Type>(element, options);
        }

        private static long? GetNullableInt64(JsonElement element, string propertyName)
        {
            if (!TryGetProperty(element, propertyName, out var property) ||
                property.ValueKind is JsonValueKind.Null)
            {
                return null;
            }

            // GetInt64 throws InvalidOperationException for a non-number and FormatException for a
            // number that does not fit in a long.
            return property.GetInt64();
        }

        /// <summary>
        /// An exact match is tried first. Otherwise the first property whose name matches ignoring
        /// case, in document order, is used.
        /// </summary>
        private static bool TryGetProperty(JsonElement element, string propertyName, out JsonElement property)
        {
            if (element.TryGetProperty(propertyName, out property))
            {
                return true;
            }

            foreach (var candidate in element.EnumerateObject())
            {
                if (string.Equals(candidate.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    property = candidate.Value;
                    return true;
                }
            }

            property = default;
            return false;
        }
    }

    /// <summary>
    /// Names here are matched case-sensitively with exact PascalCase, unlike the sidebar converter.
    /// A missing number or string reads as null, and a missing boolean reads as false.
    /// </summary>
    private sealed class DeviceContainerJsonConverter : JsonConverter<DeviceContainer>
    {
        public override DeviceContainer Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                // This returns DeviceContainer's default value rather than reading an object.
                return default!;
            }

            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected a DeviceContainer object, got {reader.TokenType}.");
            }

            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;

            // Arguments are passed positionally. Write below emits the same eight names, so a
            // renamed or added field must change in both methods.
            return new DeviceContainer(
                GetNullableInt64(root, "SystemId"),
                GetNullableInt64(root, "SystemSyncId"),
                GetString(root, "SystemName"),
                GetBoolean(root, "HasDrawings"),
                GetNullableInt64(root, "DrawingId"),
                GetNullableInt64(root, "DrawingSyncId"),
                GetString(root, "DrawingName"),
                GetBoolean(root, "AllowDefaultSystem"));
        }

        public override void Write(
            Utf8JsonWriter writer,
            DeviceContainer value,
            JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            WriteNullableNumber(writer, "SystemId", value.SystemId);
            WriteNullableNumber(writer, "SystemSyncId", value.SystemSyncId);
            writer.WriteString("SystemName", value.SystemName);
            writer.WriteBoolean("HasDrawings", value.HasDrawings);
            WriteNullableNumber(writer, "DrawingId", value.DrawingId);
            WriteNullableNumber(writer, "DrawingSyncId", value.DrawingSyncId);
            writer.WriteString("DrawingName", value.DrawingName);
            writer.WriteBoolean("AllowDefaultSystem", value.AllowDefaultSystem);
            writer.WriteEndObject();
        }

        private static long? GetNullableInt64(JsonElement element, string propertyName)
        {
            if (!element.TryGetProperty(propertyName, out var property) ||
                property.ValueKind is JsonValueKind.Null)
            {
                return null;
            }

            return property.GetInt64();
        }

        private static string? GetString(JsonElement element, string propertyName)
        {
            if (!element.TryGetProperty(propertyName, out var property) ||
                property.ValueKind is JsonValueKind.Null)
            {
                return null;
            }

            return property.GetString();
        }

        private static bool GetBoolean(JsonElement element, string propertyName)
        {
            // A missing or null value is false. Any other non-boolean value, such as the string
            // "true", makes GetBoolean throw InvalidOperationException.
            return element.TryGetProperty(propertyName, out var property) &&
                   property.ValueKind is not JsonValueKind.Null &&
                   property.GetBoolean();
        }

        /// <summary>
        /// A null is written as an explicit property rather than omitted, so all eight names are
        /// always present.
        /// </summary>
        private static void WriteNullableNumber(
            Utf8JsonWriter writer,
            string propertyName,
            long? value)
        {
            if (value.HasValue)
            {
                writer.WriteNumber(propertyName, value.Value);
            }
            else
            {
                writer.WriteNull(propertyName);
            }
        }
    }

    /// <summary>
    /// This reads the stream token by token without building a document. Both the named fields and
    /// Item1–Item4 are matched case-sensitively, and a missing component stays 0. Unlike the other
    /// converters, a JSON null throws here.
    /// </summary>
    private sealed class ViewportJsonConverter : JsonConverter<(float Left, float Top, float Right, float Bottom)>
    {
        public override (float Left, float Top, float Right, float Bottom) Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected a viewport object, got {reader.TokenType}.");
            }

            float left = default;
            float top = default;
            float right = default;
            float bottom = default;

            // Every value is read as a scalar, so the first EndObject reached is the viewport's
            // own closing brace.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return (left, top, right, bottom);
                }

                if (reader.TokenType != JsonTokenType.PropertyName)
                {
                    throw new JsonException($"Expected a viewport property, got {reader.TokenType}.");
                }

                var propertyName = reader.GetString();
                reader.Read();
                // Every property value must be a number, including ones the switch ignores;
                // otherwise GetSingle throws.
                var value = reader.GetSingle();

                switch (propertyName)
                {
                    case "Left":
                    case "Item1":
                        left = value;
                        break;
                    case "Top":
                    case "Item2":
                        top = value;
                        break;
                    case "Right":
                    case "Item3":
                        right = value;
                        break;
                    case "Bottom":
                    case "Item4":
                        bottom = value;
                        break;
                }
            }

            // This is reached only when the reader runs out of data before the closing brace.
            throw new JsonException("Unexpected end of viewport JSON.");
        }

        public override void Write(
            Utf8JsonWriter writer,
            (float Left, float Top, float Right, float Bottom) value,
            JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // Only the named form is ever written; the Item names are accepted on read alone.
            writer.WriteNumber("Left", value.Left);
            writer.WriteNumber("Top", value.Top);
            writer.WriteNumber("Right", value.Right);
            writer.WriteNumber("Bottom", value.Bottom);
            writer.WriteEndObject();
        }
    }
}
