/*
 * Turns autosave records into JSON and back, reading only types that are on an allowlist. A single
 * shared options instance drives every call: null members are left out when writing, values typed
 * as Object go through the nested primitive converter, and a resolver modifier lets classes from
 * the models assembly be built through a parameterless constructor even when that constructor is
 * not public. Deserialize returns null for a type that is not allowed instead of throwing.
 * CanDeserialize wraps it so that empty input, rejected types and parse failures all come back as
 * false.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

internal static class FormAutoSaveJsonSerializer {

    /// <summary>
    /// Built once and reused by every call, so all four members serialize and deserialize with the
    /// same converter and resolver settings.
    /// </summary>
    private static readonly JsonSerializerOptions Options = CreateOptions();

    /// <summary>
    /// The default allowlist checked by IsAllowedType and by the two-argument Deserialize.
    /// </summary>
    private static readonly ImmutableHashSet<Type> AllowedTypes = ImmutableHashSet.Create(
        typeof(NativeFormAutoSave),
        typeof(PdfFormAutoSave),
        typeof(FeedbackAutoSave),
        typeof(CaseCreateAutoSave)
    );

    /// <summary>
    /// Passing the runtime type writes every member of the concrete record, not only the members
    /// declared on IAutoSave.
    /// </summary>
    public static String Serialize(IAutoSave autoSave) {
        return JsonSerializer.Serialize(autoSave, autoSave.GetType(), Options);
    }

    public static Boolean IsAllowedType(Type? type) {
        return type != null && AllowedTypes.Contains(type);
    }

    /// <summary>
    /// Uses the caller's allowlist in place of the built-in one, and returns null when the
    /// requested type is missing from it.
    /// </summary>
    public static IAutoSave? Deserialize(String json, Type type, ImmutableHashSet<Type> allowedTypes) {
        if(allowedTypes.Contains(type) == false) {
            return null;
        }

        return (IAutoSave?)JsonSerializer.Deserialize(json, type, Options);
    }

    public static IAutoSave? Deserialize(String json, Type type) {
        if(IsAllowedType(type) == false) {
            return null;
        }

        return (IAutoSave?)JsonSerializer.Deserialize(json, type, Options);
    }

    /// <summary>
    /// Returns false for blank JSON, for a disallowed type, for the three caught exception types,
    /// and for a null result such as the literal "null".
    /// </summary>
    public static Boolean CanDeserialize(String json, Type type) {
        if(String.IsNullOrWhiteSpace(json) == true || IsAllowedType(type) == false) {
            return false;
        }

        try {
            return Deserialize(json, type) != null;
        } catch(JsonException) {
            return false;
        } catch(NotSupportedException) {
            return false;
        } catch(InvalidOperationException) {
            return false;
        }
    }

    private static JsonSerializerOptions CreateOptions() {
        return new JsonSerializerOptions() {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = {
                new PrimitiveObjectJsonConverter()
            },
            TypeInfoResolver = new DefaultJsonTypeInfoResolver() {
                Modifiers = {
                    ConfigureCreateObject
                }
            }
        };
    }

    [UnconditionalSuppressMessage("Trimming", "IL2075", Justification = "Autosave JSON supports only Core model DTOs referenced by allowlisted autosave roots.")]
    private static void ConfigureCreateObject(JsonTypeInfo typeInfo) {
        if(typeInfo.Kind != JsonTypeInfoKind.Object || typeInfo.Type.IsAbstract == true || typeInfo.Type.IsInterface == true) {
            return;
        }
        if(typeInfo.Type.Assembly != typeof(IAutoSave).Assembly) {
            return;
        }
        if(typeInfo.CreateObject != null) {
            return;
        }

        ConstructorInfo? constructor = typeInfo.Type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, binder: null, types: Type.EmptyTypes, modifiers: null);
        if(constructor == null) {
            return;
        }

        typeInfo.CreateObject = () => constructor.Invoke(null);
    }

    /// <summary>
    /// Turns JSON values read into Object-typed members into plain CLR values rather than leaving
    /// them as raw elements.
    /// </summary>
    private sealed class PrimitiveObjectJsonConverter : JsonConverter<Object> {
        public override Object? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
            switch(reader.TokenType) {
                case JsonTokenType.Null:
                    return null;
                case JsonTokenType.True:
                    return true;
                case JsonTokenType.False:
                    return false;
                case JsonTokenType.String:
                    return reader.GetString();
                case JsonTokenType.Number:
                    // A number that fits in Int64 becomes a long, and any other number becomes a
                    // double. For example, 3 gives 3L and 3.5 gives 3.5.
                    return reader.TryGetInt64(out Int64 longValue) ? (Object)longValue : reader.GetDouble();
                case JsonTokenType.StartObject:
                    // Objects and arrays are kept as JsonElement trees.
                    return JsonSerializer.Deserialize<JsonElement>(ref reader, options);
                case JsonTokenType.StartArray:
                    return JsonSerializer.Deserialize<JsonElement>(ref reader, options);
            }
            throw new JsonException($"Unsupported object token type {reader.TokenType}.");
        }

        public override void Write(Utf8JsonWriter writer, Object? value, JsonSerializerOptions options) {
            if(value == null) {
                writer.WriteNullValue();
                return;
            }
            // Serializes by the value's runtime type, so the contract for that concrete type is
            // used.
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
