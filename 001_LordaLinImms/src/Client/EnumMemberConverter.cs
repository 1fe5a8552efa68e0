/*
 * Converts every enum type to and from its wire text. For each enum type, one pair of lookup maps
 * is built on first use and cached: text to value for reading, and value to wire name for writing.
 * KeyValueArgs also uses ToWireName, so query values match JSON. For example,
 * InventoryLogicalStateType.DisposeTarget is written as "DISPOSE_TARGET". It is read back from
 * "DISPOSE_TARGET", "disposetarget", "DisposeTarget" or 2.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Writes an enum as its [EnumMember] value (its name when it has none) and reads that value, an
/// [Alt] code, the member name in any letter case, or a number.
/// </summary>
internal sealed class EnumMemberConverter : JsonConverterFactory
{
    /// <summary>
    /// Cache with one entry per enum type. GetOrAdd may run the builder twice when two threads
    /// race, but only one result is kept.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, (Dictionary<string, object> ByName, Dictionary<object, string> ToName)> Maps = new();

    public override bool CanConvert(Type typeToConvert) => typeToConvert.IsEnum;

    /// <summary>
    /// CanConvert lets only enum types through, so the struct, Enum constraint of
    /// Converter&lt;T&gt; always holds here.
    /// </summary>
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(typeof(Converter<>).MakeGenericType(typeToConvert))!;

    /// <summary>
    /// A value with no field, such as an undefined number, falls back to ToString: 7 gives "7".
    /// </summary>
    public static string ToWireName(Enum value) =>
        GetMap(value.GetType()).ToName.TryGetValue(value, out string? name) ? name : value.ToString();

    private static (Dictionary<string, object> ByName, Dictionary<object, string> ToName) GetMap(Type enumType) =>
        Maps.GetOrAdd(enumType, type =>
        {
            // Case-insensitive, so a reply may use any letter case for a wire name, a field name
            // or an alt code.
            var byName = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var toName = new Dictionary<object, string>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                object value = field.GetValue(null)!;
                // Without EnumMember the wire name is the field name itself.
                string wireName = field.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? field.Name;
                // TryAdd keeps the first field met for each value, so when two fields share a
                // number, the first one's wire name is written.
                toName.TryAdd(value, wireName);
                // Order of precedence: the wire name is added before the field name and the alt
                // codes. On a clash, the text keeps the value it was first given.
                byName.TryAdd(wireName, value);
                byName.TryAdd(field.Name, value);
                foreach (AltAttribute alt in field.GetCustomAttributes<AltAttribute>())
                    byName.TryAdd(alt.Value, value);
            }
            return (byName, toName);
        });

    private sealed class Converter<T> : JsonConverter<T> where T : struct, Enum
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Any number is accepted, even one with no field, because Enum.ToObject does not check
            // that the value is defined.
            if (reader.TokenType == JsonTokenType.Number)
                return (T)Enum.ToObject(typeof(T), reader.GetInt64());

            // A JSON null gives null text, which ends in the JsonException below.
            string? text = reader.GetString();
            if (text is not null && GetMap(typeof(T)).ByName.TryGetValue(text, out object? value))
                return (T)value;
            throw new JsonException($"'{text}' is not a value of {typeof(T).Name}");
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
            writer.WriteStringValue(ToWireName(value));
    }
}
